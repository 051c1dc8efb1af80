using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SlotMachineInstructions {
	public class ReelStopsData : InstructionData<ReelStopsData> {
		/// <summary>
		/// Slows or speeds one reel before it stops: each step spins it at speedRatio for time seconds.
		/// </summary>
		public class Anticipation {
			public class Step {
				public float speedRatio = 1f;
				public float time = 0f;
			}
			public int reel = 0;
			public Step[] steps = new Step[0];
		}

		/// <summary>
		/// Per reel, the strip index of the top visible row.
		/// </summary>
		public int[] stops = new int[0];
		public Anticipation[] anticipation = new Anticipation[0];
	}

	/// <summary>
	/// In the init state sets the reels up from the machine prefab on their stops; on a spin stops each
	/// reel in turn and completes once all have stopped, ending the SPINNING state.
	/// </summary>
	public class ReelStops : Instruction<ReelStopsData> {
		private int stoppedReels = 0;

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			if (p_isInitState) {
				InitReels();
				RaiseInstructionCompleteEvent();
				yield break;
			}

			stoppedReels = 0;
			for (int i = 0; i < slotMachine.reels.Count; i++) {
				SlotMachineReel reel = slotMachine.reels[i];
				SlotReelData reelData = slotMachine.gameData.reels[slotMachine.reelsName][i];
				if (reel.reelData != reelData) {
					reel.SwitchReel(reelData);
				}
				reel.preStopEvent -= OnReelPreStop;
				reel.preStopEvent += OnReelPreStop;
				reel.stoppedEvent -= OnReelStopped;
				reel.stoppedEvent += OnReelStopped;
			}

			for (int i = 0; i < slotMachine.reels.Count; i++) {
				SlotMachineReel reel = slotMachine.reels[i];
				// With a delay between reel starts a forced stop can come before the reel spins.
				while (!reel.isSpinning) {
					yield return null;
				}

				ReelStopsData.Anticipation anticipation = GetAnticipation(i);
				if (anticipation != null && !isForceStopping) {
					reel.anticipation = anticipation;
					SetAnticipating(reel, true);
					foreach (ReelStopsData.Anticipation.Step step in anticipation.steps) {
						reel.anticipationStep = step;
						reel.speedRatio = step.speedRatio;
						float endTime = Time.time + step.time;
						while (Time.time < endTime && !isForceStopping) {
							yield return null;
						}
					}
				}

				reel.StopOn(i < data.stops.Length ? data.stops[i] : 0);

				if (slotMachine.delayBetweenReelStops > 0f && !isForceStopping) {
					yield return new WaitForSeconds(slotMachine.delayBetweenReelStops);
				}
			}

			while (stoppedReels < slotMachine.reels.Count) {
				yield return null;
			}

			slotMachine.stateMachine.RemoveState(SlotMachine.State.SPINNING.ToString());
			RaiseInstructionCompleteEvent();
		}

		public override void ClearInstruction() {
			base.ClearInstruction();

			foreach (SlotMachineReel reel in slotMachine.reels) {
				reel.preStopEvent -= OnReelPreStop;
				reel.stoppedEvent -= OnReelStopped;
			}
		}

		private bool isForceStopping {
			get { return slotMachine.stateMachine.HasState(SlotMachine.State.FORCE_STOPPING.ToString()); }
		}

		/// <summary>
		/// Reels are the objects under the machine named "Reel0", "Reel1"..., found breadth first up
		/// to the first missing index.
		/// </summary>
		private void InitReels() {
			if (slotMachine.reels.Count == 0 && slotMachine.machineGameObject != null) {
				Transform reelTransform;
				while ((reelTransform = slotMachine.machineGameObject.transform.FindDeepBreadthFirst("Reel" + slotMachine.reels.Count)) != null) {
					SlotMachineReel reel = reelTransform.GetComponent<SlotMachineReel>();
					if (reel == null) {
						reel = reelTransform.gameObject.AddComponent<SlotMachineReel>();
					}
					slotMachine.reels.Add(reel);
				}
			}

			List<SlotReelData> reelsData = slotMachine.gameData.reels[slotMachine.reelsName];
			for (int i = 0; i < slotMachine.reels.Count; i++) {
				slotMachine.reels[i].Init(slotMachine, reelsData[i], i < data.stops.Length ? data.stops[i] : 0, i);
			}
		}

		private ReelStopsData.Anticipation GetAnticipation(int p_reel) {
			foreach (ReelStopsData.Anticipation anticipation in data.anticipation) {
				if (anticipation.reel == p_reel && anticipation.steps.Length > 0) {
					return anticipation;
				}
			}
			return null;
		}

		/// <summary>
		/// An anticipating reel shows its symbols in the ANTICIPATING state until it stops, those it
		/// spawns meanwhile included.
		/// </summary>
		private void SetAnticipating(SlotMachineReel p_reel, bool p_anticipating) {
			p_reel.symbolSpawnedEvent -= OnAnticipatingSymbolSpawned;
			if (p_anticipating) {
				p_reel.symbolSpawnedEvent += OnAnticipatingSymbolSpawned;
			}

			string state = (p_anticipating ? SlotMachineSymbol.State.ANTICIPATING : SlotMachineSymbol.State.IDLE).ToString();
			foreach (SlotMachineSymbol symbol in p_reel.displayReel) {
				symbol.state.ReplaceState(state);
			}
		}

		private void OnAnticipatingSymbolSpawned(SlotMachineReel p_reel, SlotMachineSymbol p_symbol) {
			p_symbol.state.ReplaceState(SlotMachineSymbol.State.ANTICIPATING.ToString());
		}

		private void OnReelPreStop(SlotMachineReel p_reel) {
			slotMachine.RaiseReelPreStopEvent(p_reel);
		}

		private void OnReelStopped(SlotMachineReel p_reel) {
			p_reel.preStopEvent -= OnReelPreStop;
			p_reel.stoppedEvent -= OnReelStopped;

			if (p_reel.anticipation != null) {
				SetAnticipating(p_reel, false);
				p_reel.anticipation = null;
				p_reel.anticipationStep = null;
			}

			stoppedReels++;
			slotMachine.RaiseReelStoppedEvent(p_reel);
		}
	}
}
