/*
 * Builds slot-machine instructions from a JSON array by resolving each "type" to a class through
 * reflection, initializes them one per frame, then runs them in sequence, each completion starting
 * the next. Static instructions set by SetStaticInstructions are initialized again and loaded
 * after the per-spin ones on every play. Once the index passes the end, the manager raises
 * completion and, unless this is the initial state, records a spinComplete report with spin
 * statistics. Init must supply the slot machine before playing, because initialization, pausing
 * and reporting read it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;
using SlotMachineInstructions;

public class GameInstructionsManager : MonoBehaviour {
	public delegate void InstructionManagerEventHandler(GameInstructionsManager p_instructionsManager);
	public delegate void InstructionManagerInstructionEventHandler(GameInstructionsManager p_instructionsManager, IInstruction p_instruction);
	
	public List<IInstruction> staticInstructions = new List<IInstruction>();
	public List<IInstruction> instructions = new List<IInstruction>();
	public Dictionary<string, object> reportingParams = new Dictionary<string, object>();
	/// <summary>
	/// Keyed by concrete type. While an entry exists, GetInstructionClassInstance returns the
	/// stored object instead of a new one, and does not update that object's dataJson.
	/// </summary>
	public Dictionary<Type, IInstruction> preservedInstructions = new Dictionary<Type, IInstruction>();
	public bool isInitState = false;
	
	private JArray instructionsJson;
	/// <summary>
	/// Advanced only by OnInstructionComplete, reset by CoPlayInstructions, and moved to the end by
	/// CoSkipInstructions.
	/// </summary>
	private int currentInstructionIndex = 0;
	private SlotMachine slotMachine;
	
	public event InstructionManagerEventHandler instructionsCompleteEvent;
	public void RaiseInstructionsCompleteEvent() {
		if (instructionsCompleteEvent != null) {
			instructionsCompleteEvent(this);
		}
	}
	
	public event InstructionManagerInstructionEventHandler instructionCompleteEvent;
	public void RaiseInstructionCompleteEvent(IInstruction p_instruction) {
		if (instructionCompleteEvent != null) {
			instructionCompleteEvent(this, p_instruction);
		}
	}
	
	public void Init(SlotMachine p_slotMachine) {
		slotMachine = p_slotMachine;
	}
	
	public IEnumerator CoSkipInstructions() {
		// Starts at the current index, so the instruction that is running is skipped too, and each
		// SkipInstruction result is yielded in turn.
		for(int i = currentInstructionIndex; i < instructions.Count; i++) {
			yield return instructions[i].SkipInstruction();
		}
		// Once the index equals the count, the next CoRunNextInstruction pass takes the completion
		// branch.
		currentInstructionIndex = instructions.Count;
	}

	public void PlayInstructions(JArray p_instructionsJson, bool p_isInitState = false) {
		// Reset report params
		reportingParams.Clear();
		
		// Play instructions after cleared
		StartCoroutine(CoPlayInstructions(p_instructionsJson, p_isInitState));
	}

	public IEnumerator CoPlayInstructions(JArray p_instructionsJson, bool p_isInitState) {
		isInitState = p_isInitState;
		currentInstructionIndex = 0;
		instructionsJson = p_instructionsJson;
		instructions.Clear();
		
		foreach (JToken instructionJson in instructionsJson) {
			IInstruction instruction;
			if(instructionJson == null) {
				continue;
			}

			// An unrecognised type is replaced by the "Invalid" instruction, which still receives
			// the original JSON in CoInit.
			instruction = GetInstructionClassInstance(instructionJson);
			if(instruction == null) {
				JObject fakeInstructionJson = new JObject();
				fakeInstructionJson.Add("type", "Invalid");
				instruction = GetInstructionClassInstance(fakeInstructionJson);
			}
			yield return instruction.CoInit(this, slotMachine, instructionJson);
			instructions.Add(instruction);
			// Waits one frame after each instruction is initialized.
			yield return new WaitForEndOfFrame();
		}

		foreach (IStaticInstruction staticInstruction in staticInstructions) {
			if(staticInstruction == null) {
				continue;
			}

			// Static instructions are initialized again with an empty object on every play, then
			// loaded.
			yield return staticInstruction.CoInit(this, slotMachine, new JObject());
			yield return staticInstruction.CoLoadStaticInstruction();
			yield return new WaitForEndOfFrame();
		}
		
		RunNextInstruction();
	}

	public void SetStaticInstructions(JArray p_instructionsJson) {
		staticInstructions.Clear();

		foreach (JToken instructionJson in p_instructionsJson) {
			IInstruction instruction = GetInstructionClassInstance(instructionJson);
			if(instruction == null) {
				JObject fakeInstructionJson = new JObject();
				fakeInstructionJson.Add("type", "Invalid");
				instruction = GetInstructionClassInstance(fakeInstructionJson);
			}
			instruction.CoInit(this, slotMachine, instructionJson);
			staticInstructions.Add(instruction);
		}
	}
	
	public bool HasInstructionOfType(Type p_type) {
		// Position 0 counts as found; only -1 means absent.
		return GetInstructionPositionOfType(p_type) >= 0 ? true : false;
	}
	
	public int GetInstructionPositionOfType(Type p_type) {
		int pos = 0;
		foreach(IInstruction instruction in instructions) {
			// IsAssignableFrom also matches subclasses and implementers of p_type, and the first
			// match in list order wins.
			if(p_type.IsAssignableFrom(instruction.GetType())) {
				return pos;
			}
			pos++;
		}
		return -1;
	}
	
	public T GetInstructionOfType<T>() where T : IInstruction {
		int pos = GetInstructionPositionOfType(typeof(T));
		if(pos >= 0) {
			return (T) instructions[pos];
		} else {
			// For reference types default(T) is null.
			return default(T);
		}
	}
	
	public List<IInstruction> GetInstructionsOfType(Type p_type) {
		List<IInstruction> instructionsOut = new List<IInstruction>();
		foreach(IInstruction instruction in instructions) {
			if(p_type.IsAssignableFrom(instruction.GetType())) {
				instructionsOut.Add(instruction);
			}
		}
		return instructionsOut;
	}
	
	public List<T> GetInstructionsOfType<T>() where T : IInstruction {
		List<T> instructionsOut = new List<T>();
		foreach(IInstruction instruction in instructions) {
			if(typeof(T).IsAssignableFrom(instruction.GetType())) {
				instructionsOut.Add((T) instruction);
			}
		}
		return instructionsOut;
	}

	public IInstruction GetInstructionClassInstance(JToken p_instructionJson) {
		string instructionType = (string) p_instructionJson["type"];

		// Only the first character is upper-cased, so "freeSpins" resolves to
		// "SlotMachineInstructions.FreeSpins".
		instructionType = "SlotMachineInstructions."+char.ToUpper(instructionType[0])+instructionType.Substring(1);

		// Type.GetType with a name that has no assembly looks in the calling assembly and
		// mscorlib, and returns null when nothing matches.
		Type instructionTypeClass = Type.GetType(instructionType);

		if(instructionTypeClass == null) {
			return null;
		}

		IInstruction instruction;
		preservedInstructions.TryGetValue(instructionTypeClass, out instruction);
		if(instruction != null) {
			return instruction;
		}

		instruction = (IInstruction) Activator.CreateInstance(instructionTypeClass);
		// Only new instances get dataJson; preserved ones keep the JSON they already had.
		instruction.dataJson = p_instructionJson.ToString();
		return instruction;
	}

	private void RunNextInstruction() {
		// Find the current instruction
		// Stop if complete
		StartCoroutine(CoRunNextInstruction());
	}
	
	private IEnumerator CoRunNextInstruction() {
		// Waits while the machine is paused before each step, including the completion step.
		while(slotMachine.paused) {
			yield return null;
		}

		if (currentInstructionIndex >= instructions.Count) {
			RaiseInstructionsCompleteEvent();

			// Report spin duration time
			if(!isInitState) {
				reportingParams.Add("bet", slotMachine.lastSpinConfig.totalBet);
				reportingParams.Add("freeSpin", slotMachine.lastSpinConfig.free);
				reportingParams.Add("autoSpin", slotMachine.lastSpinConfig.auto);
				reportingParams.Add("lines", slotMachine.lastSpinConfig.lines);
				reportingParams.Add("serverResponseMilliseconds", slotMachine.lastSpinConfig.responseTimeMilliseconds);
				// Measures the total duration from the spin's start timestamp to now, in
				// milliseconds.
				reportingParams.Add("totalSpinMilliseconds", Tools.CurrentUnixTimestampMilliseconds() - slotMachine.lastSpinConfig.startTimeMilliseconds);
				reportingParams.Add("piggyBankBalance", AccountManager.main.accountData.balance);

				JObject metadata = new JObject();
				metadata.Add("lobbyGameData", JObject.FromObject(slotMachine.lobbyGameData));

				reportingParams.Add("metadata", metadata.ToString(Newtonsoft.Json.Formatting.None));
				ReportingManager.instance.RecordEvent("spinComplete", reportingParams);
			}

			// Flush reporting params
			reportingParams.Clear();

			// Clean up potential garbage
			System.GC.Collect();
			yield break;
		}

		IInstruction instruction = instructions[currentInstructionIndex];
		
		// Subscribing before RunInstruction lets an instruction that completes at once still
		// advance the sequence.
		instruction.instructionCompleteEvent += OnInstructionComplete;
		instruction.RunInstruction(isInitState);
		
	}

	private void OnInstructionComplete(IInstruction p_slotMachineInstruction) {
		RaiseInstructionCompleteEvent(p_slotMachineInstruction);
		
		// Unsubscribing keeps a preserved instance that runs again from calling this handler
		// twice.
		p_slotMachineInstruction.instructionCompleteEvent -= OnInstructionComplete;
		currentInstructionIndex++;
		RunNextInstruction();
	}
	
	public void ClearInstructions() {
		// Leaves currentInstructionIndex and the list unchanged.
		for(int i = 0; i < instructions.Count; i++) {
			instructions[i].ClearInstruction();
		}
	}

	public void ReuseInstruction(IInstruction p_instruction) {
		// The first instance registered for a type is kept, and later ones of that type are
		// ignored.
		if(!preservedInstructions.ContainsKey(p_instruction.GetType())) {
			preservedInstructions.Add(p_instruction.GetType(), p_instruction);
		}
	}

	public void DismissInstructionReuse(IInstruction p_instruction) {
		preservedInstructions.Remove(p_instruction.GetType());
	}
}
