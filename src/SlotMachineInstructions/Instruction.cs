using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SlotMachineInstructions {
	/// <summary>
	/// Base of the instruction data classes; the public fields are filled from the instruction's JSON.
	/// </summary>
	public class InstructionData<T> : DataObject<T> where T : InstructionData<T>, new() {
	}

	public abstract class Instruction<T> : IInstruction where T : InstructionData<T>, new() {
		public T data = new T();
		public SlotMachine slotMachine;
		public GameInstructionsManager gameInstructionsManager;

		public string dataJson { get; set; }
		private Coroutine run;

		public string name {
			get { return GetType().Name; }
		}

		public event InstructionEventHandler instructionCompleteEvent;
		public void RaiseInstructionCompleteEvent() {
			if (instructionCompleteEvent != null) {
				instructionCompleteEvent(this);
			}
		}

		/// <summary>
		/// Index in the manager's instructions, -1 before the instruction is added.
		/// </summary>
		public int positionInInstructions {
			get { return gameInstructionsManager.instructions.IndexOf(this); }
		}

		/// <summary>
		/// Fills the data again on every call, so a reused instance takes the new JSON; static
		/// instructions are given an empty object and keep the JSON they were built from.
		/// </summary>
		public virtual IEnumerator CoInit(GameInstructionsManager p_gameInstructionsManager, SlotMachine p_slotMachine, JToken p_dataJson) {
			gameInstructionsManager = p_gameInstructionsManager;
			slotMachine = p_slotMachine;

			if (p_dataJson != null && p_dataJson.HasValues) {
				dataJson = p_dataJson.ToString();
			}

			data = new T();
			if (!string.IsNullOrEmpty(dataJson)) {
				data.Populate(JToken.Parse(dataJson));
			}
			yield break;
		}

		public virtual void RunInstruction(bool p_isInitState) {
			run = gameInstructionsManager.StartCoroutine(CoRunInstruction(p_isInitState));
		}

		public abstract IEnumerator CoRunInstruction(bool p_isInitState);

		public virtual IEnumerator SkipInstruction() {
			yield break;
		}

		/// <summary>
		/// Ends the run if it still goes on, such as WinningLines' highlight loop.
		/// </summary>
		public virtual void ClearInstruction() {
			if (run != null) {
				gameInstructionsManager.StopCoroutine(run);
				run = null;
			}
		}

		public void ReuseInstruction() {
			gameInstructionsManager.ReuseInstruction(this);
		}

		public void DismissInstructionReuse() {
			gameInstructionsManager.DismissInstructionReuse(this);
		}

		protected static GameObject Instantiate(GameObject p_original) {
			return GameObject.Instantiate(p_original);
		}
	}
}
