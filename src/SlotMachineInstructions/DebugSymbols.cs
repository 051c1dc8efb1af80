using System.Collections;
using UnityEngine;

namespace SlotMachineInstructions {
	/// <summary>
	/// Added in debug builds: logs each reel's visible symbols with their strip indices once the
	/// reels of every playback have stopped.
	/// </summary>
	public class DebugSymbols : Instruction<DebugSymbolsData>, IStaticInstruction {
		public IEnumerator CoLoadStaticInstruction() {
			// Loaded before every playback on the same instance, so it listens once.
			gameInstructionsManager.instructionCompleteEvent -= OnInstructionComplete;
			gameInstructionsManager.instructionCompleteEvent += OnInstructionComplete;
			yield break;
		}

		private void OnInstructionComplete(GameInstructionsManager p_instructionsManager, IInstruction p_instruction) {
			if (p_instruction.name != "ReelStops") {
				return;
			}
			for (int i = 0; i < slotMachine.reels.Count; i++) {
				SlotMachineReel reel = slotMachine.reels[i];
				string line = "DebugSymbols: Reel" + i + ":";
				for (int j = 0; j < reel.numSymbols; j++) {
					SlotMachineSymbol symbol = reel.GetSymbolByGridIndex(j);
					line += " " + symbol.symbolName + "[" + symbol.reelIndex + "]";
				}
				Debug.Log(line);
			}
		}

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			yield return CoLoadStaticInstruction();
			RaiseInstructionCompleteEvent();
		}
	}
}
