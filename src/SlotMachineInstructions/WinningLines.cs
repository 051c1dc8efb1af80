/*
 * Highlights winning paths on the reels. WinningData keeps the paths in winningPaths, and the
 * set-only winningLines and winningWays fill the same array, so data under either name works.
 * WinningLines reports completion at once. Unless the machine is autospinning, it then cycles
 * forever, setting each path's symbols to WIN for three seconds before returning all of them to
 * idle. WinningPaths and WinningWays behave the same.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SlotMachineInstructions {
	public class WinningPath {
		public class SymbolPosition {
			public int reel = 0;
			public int pos = 0;
		}
		public long win = 0;
		public int? paylineIndex = null;
		public SymbolPosition[] path = new SymbolPosition[0];

		public string symbolId = string.Empty;
	}

    public class WinningData<T> : InstructionData<T> where T : InstructionData<T>, new() {
		public WinningPath[] winningPaths = new WinningPath[0];
        public WinningPath[] winningLines { set { winningPaths = value; } } //For backwards compatibility with 5.0.0
        public WinningPath[] winningWays { set { winningPaths = value; } } //For backwards compatibility with 5.0.0
    }

	/// <summary>
	/// Skipping a winning instruction only clears it.
	/// </summary>
	public abstract class Winning<T> : Instruction<T>, IWinning where T : WinningData<T>, new() {

        public override IEnumerator SkipInstruction() {
            ClearInstruction();
			yield return 0;
		}
	}

	public class WinningLinesData : WinningData<WinningLinesData> {}

	public class WinningLines : Winning<WinningLinesData> {
		private static string winSymbolEffectName = "WinningLineSymbolEffect";

		private static bool wasInit = false;
		private LTDescr quietWinningSoundTween = null;

		private float showTime = 3.0f;

		public override void ClearInstruction() {
			base.ClearInstruction();
			BringAllBackToIdle();

			if (quietWinningSoundTween != null) {
				LeanTween.cancel(quietWinningSoundTween.id);
				quietWinningSoundTween = null;
			}

			BringAllBackToIdle();
		}

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			// Completion is raised before any highlighting, so the completion event never waits
			// for the cycle below.
			RaiseInstructionCompleteEvent();
			if (slotMachine.isAutoSpinning) { yield break; }

            BringAllBackToIdle();
			// The loop has no exit of its own; it runs until its coroutine is stopped from
			// outside. With no paths, the trailing yield still makes each pass wait a frame.
			while (true) {
				foreach (WinningPath line in data.winningPaths) {
					foreach (WinningPath.SymbolPosition position in line.path) {
						SlotMachineSymbol currentSymbol = slotMachine.reels[position.reel].GetSymbolByGridIndex(position.pos);
						currentSymbol.state.ReplaceState(SlotMachineSymbol.State.WIN.ToString());
                    }
					
					yield return new WaitForSeconds(showTime);
					
					// Idles every path's symbols, not just this one, so cells shared between paths
					// are reset too.
					BringAllBackToIdle();
				}
				yield return 0;
                BringAllBackToIdle();
            }
		}


        public void BringAllBackToIdle() {
            foreach (WinningPath line in data.winningPaths) {
                foreach (WinningPath.SymbolPosition position in line.path) {
                    SlotMachineSymbol currentSymbol = slotMachine.reels[position.reel].GetSymbolByGridIndex(position.pos);
                    currentSymbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
                }
            }
        }
    }

	public class WinningPaths : WinningLines { }
	public class WinningWays : WinningLines { }
}
