/*
 * Keeps wild symbols fixed in their reel cells across spins. Each run first puts the symbols it
 * already holds back into their cells. It then takes any new coordinates from the data. In the
 * init state it spawns the sticky symbol itself. Otherwise it adopts the symbol the spin landed
 * there and pauses two seconds. The held symbols stay in stickySymbols between runs.
 * ClearInstruction either lifts them off the reels onto the machine object, or, when
 * releaseStickies is set, idles them and empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SlotMachineInstructions {
	public class StickyWilds : Instruction<StickyWildsData> {
		/// <summary>
		/// Pairs a held symbol with the data position it was placed from, so later runs know which
		/// cell to restore it into.
		/// </summary>
		public class StickySymbol {
			public SlotMachineSymbol symbol = null;
			public StickyWildsData.SymbolPosition position = new StickyWildsData.SymbolPosition();
		}

		public List<StickySymbol> stickySymbols = new List<StickySymbol>();
	
		public override IEnumerator CoRunInstruction(bool p_isInitState) {
            ReuseInstruction();

			bool hasNewSymbols = false;

			// Puts each kept sticky back into its cell after the reels have spun, despawning
			// whatever symbol the spin left there (none when the sticky is still in its cell).
			foreach (StickySymbol stickySymbol in stickySymbols) {
				SlotMachineSymbol newSymbol = slotMachine.reels[stickySymbol.position.coord.reel].ReplaceSymbolInGridIndex(stickySymbol.position.coord.pos, stickySymbol.symbol);
				if (newSymbol != stickySymbol.symbol) { newSymbol.assetsManager.Despawn(newSymbol.gameObject); }
			}

			foreach (StickyWildsData.SymbolPosition coordToSemaphore in data.coordinates) {
				// A coordinate that is already held keeps its existing sticky, so the same
				// coordinate repeated in later runs never adds a second symbol to one cell.
				if (PositionAlreadyExists(coordToSemaphore)) { continue; }

				SlotMachineSymbol stickySymbol;

				if (p_isInitState) {					
					// The init path builds the symbol from the data's symbol id with the reel's
					// own assets manager, then despawns whatever occupied the cell.
					stickySymbol = SlotMachineSymbol.Spawn(coordToSemaphore.symbol, slotMachine.gameData.bundleName, slotMachine.reels[coordToSemaphore.coord.reel].assetsManager, slotMachine, slotMachine.reels[coordToSemaphore.coord.reel]);							
					SlotMachineSymbol symbolReplaced = slotMachine.reels[coordToSemaphore.coord.reel].ReplaceSymbolInGridIndex(coordToSemaphore.coord.pos, stickySymbol);
					symbolReplaced.assetsManager.Despawn(symbolReplaced.gameObject);
				} else {
					// Outside the init state the spin already shows the wild, so that symbol is
					// adopted as the sticky, and the flag makes the run wait before completing.
					stickySymbol = slotMachine.reels[coordToSemaphore.coord.reel].GetSymbolByGridIndex(coordToSemaphore.coord.pos);
					hasNewSymbols = true;

				}

				stickySymbols.Add(new StickySymbol { symbol = stickySymbol, position = coordToSemaphore });
				// Every sticky, new or adopted, is left in the WIN state after these two calls.
				stickySymbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
				stickySymbol.state.ReplaceState(SlotMachineSymbol.State.WIN.ToString());
			}

			if (hasNewSymbols) {
				yield return new WaitForSeconds(2.0f);
			}

			RaiseInstructionCompleteEvent();
		}

        public override void ClearInstruction() {
            base.ClearInstruction();

			// The held symbols are kept. Each cell is refilled with a freshly spawned copy of the
			// reel's first reelData entry. The sticky is reparented to the machine object and
			// shifted by -500 on z, and the next run's first loop puts it back into its cell.
			if (!data.releaseStickies) {
				foreach (StickySymbol stickySymbol in stickySymbols) {
					stickySymbol.symbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
					SlotMachineSymbol replacementSymbol = SlotMachineSymbol.Spawn(slotMachine.reels[stickySymbol.position.coord.reel].reelData[0], slotMachine.gameData.bundleName, slotMachine.reels[stickySymbol.position.coord.reel].assetsManager, slotMachine, slotMachine.reels[stickySymbol.position.coord.reel]);
					slotMachine.reels[stickySymbol.position.coord.reel].ReplaceSymbolInGridIndex(stickySymbol.position.coord.pos, replacementSymbol);
					stickySymbol.symbol.transform.parent = slotMachine.machineGameObject.transform;
					stickySymbol.symbol.transform.localPosition += new Vector3 { z = -500};
				}	
			} else {
				foreach (StickySymbol stickySymbol in stickySymbols) {
					stickySymbol.symbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
				}

				// Emptying the list means the next run restores nothing and treats every data
				// coordinate as new.
				stickySymbols.Clear();
				DismissInstructionReuse();
			}
		}

		/// <summary>
		/// Linear scan matching on reel and position only; the symbol id is ignored, so a different
		/// symbol at a held cell still counts as present.
		/// </summary>
		private bool PositionAlreadyExists(StickyWildsData.SymbolPosition p_position) {
			foreach (StickySymbol item in stickySymbols) {
				if (item.position.coord.pos == p_position.coord.pos && item.position.coord.reel == p_position.coord.reel) {
					return true;
				}
			}

			return false;
		}

		public override IEnumerator SkipInstruction() {
			// Skipping runs the init path so stickies are placed without the pause; the machine's
			// clear at the next spin lifts them as after a normal run.
			yield return CoRunInstruction(true);
			yield return 0;
		}
	}
}
