using System.Collections;
using UnityEngine;

namespace SlotMachineInstructions {
	/// <summary>
	/// Added in debug builds: logs each reel's visible symbols with their strip indices before every
	/// playback.
	/// </summary>
	public class DebugSymbols : Instruction<DebugSymbolsData>, IStaticInstruction {
		public IEnumerator CoLoadStaticInstruction() {
			for (int i = 0; i < slotMachine.reels.Count; i++) {
				SlotMachineReel reel = slotMachine.reels[i];
				string line = "DebugSymbols: Reel" + i + ":";
				for (int j = 0; j < reel.numSymbols; j++) {
					SlotMachineSymbol symbol = reel.GetSymbolByGridIndex(j);
					line += " " + symbol.symbolName + "[" + symbol.reelIndex + "]";
				}
				Debug.Log(line);
			}
			yield break;
		}

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			yield return CoLoadStaticInstruction();
			RaiseInstructionCompleteEvent();
		}
	}
}
