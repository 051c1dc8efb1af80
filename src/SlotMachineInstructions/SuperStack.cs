/*
 * Shows large symbols that cover a rectangle of reel cells after a win. Each data stack names a
 * symbol id and the upper-left and lower-right cells, and stackSymbolId derives the sized prefab
 * name from them. A run triggers TotalWin's total display, starts win music if none is playing,
 * and spawns each stack over its rectangle. Each stack fades in, gains a highlight, and fades out
 * after a delay. After one shared wait the instruction clears itself, which cancels tweens,
 * despawns the stacks and stops the music it started.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SlotMachineInstructions {
	public class SuperStackData : InstructionData<SuperStackData> {
		public class Stack {
			public class Pos {
				public int reel = 0;
				public int pos = 0;
			}
			public string symbolId = string.Empty;

			public Pos upperLeft = new Pos();
			public Pos lowerRight = new Pos();
			public string stackSymbolId {
				get {
					// Width comes from the reel span and height from the position span, both
					// inclusive; for example symbolId "W" from reel 1 pos 0 to reel 3 pos 2 gives
					// "W_3x3".
					return symbolId + "_" + (lowerRight.reel - upperLeft.reel + 1) + "x" + (lowerRight.pos - upperLeft.pos + 1);
				}
			}
		}
		/// <summary>
		/// With an empty array a run spawns nothing and skips the wait.
		/// </summary>
		public Stack[] stacks = new Stack[0];
	}

	public class SuperStack : Instruction<SuperStackData> {

		public class ActiveStack {
			public SuperStackData.Stack stack;
			public SlotMachineSymbol slotSymbol;
		}
		
		/// <summary>
		/// Set only when this instruction started the win music, so Clear stops only music it owns.
		/// </summary>
		private AudioObject audioObject;
		private float stackTweenTime = 0.5f;
		private float stackShowDelayTime = 2.5f;
		private List<ActiveStack> activeStacks = new List<ActiveStack>();

		public override IEnumerator CoInit(GameInstructionsManager p_gameInstructionsManager, SlotMachine p_slotMachine, JToken p_dataJson) {
            yield return base.CoInit(p_gameInstructionsManager, p_slotMachine, p_dataJson);
            foreach (var stack in data.stacks) {
				slotMachine.assetsManager.PoolPrefab(stack.symbolId + ".prefab", slotMachine.gameData.bundleName);
			}
		}

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
            // ShowTotalWin guards itself, so calling it here and again from TotalWin's own run
            // shows the win once.
            TotalWin totalWin = gameInstructionsManager.GetInstructionOfType<TotalWin>();
            if (totalWin != null)
                totalWin.ShowTotalWin();

			if (!AudioController.IsPlaying("WinMusic")) {
				audioObject = AudioController.Play("WinMusic", slotMachine.transform);
				audioObject.audioItem.Loop = AudioItem.LoopMode.DoNotLoop;
			}

			foreach(SuperStackData.Stack stack in data.stacks) {
				slotMachine.assetsManager.PoolPrefab(stack.stackSymbolId + ".prefab", slotMachine.gameData.bundleName);

				SlotMachineReel slotMachineReel = slotMachine.reels[stack.upperLeft.reel];

				// The top cell's sprite gives the size of a single cell, which is used below to
				// place the larger sprite.
				SpriteRenderer symbolSpriteRenderer = slotMachineReel.GetSymbolByGridIndex(0).GetComponent<SpriteRenderer>();
				// Spawned through the machine's assets manager, the same one Clear despawns it
				// with.
				SlotMachineSymbol stackSlotSymbol = SlotMachineSymbol.Spawn(stack.stackSymbolId, slotMachine.gameData.bundleName, slotMachine.assetsManager, slotMachine);

				stackSlotSymbol.transform.parent = slotMachineReel.transform;

				// The stack is anchored on its upper-left cell and moved 600 units to -z of that
				// cell.
				Vector3 newSymbolPosition = slotMachineReel.GetSymbolByGridIndex(stack.upperLeft.pos).transform.localPosition;
				newSymbolPosition.z -= 600;

				SpriteRenderer spriteRenderer = stackSlotSymbol.GetComponent<SpriteRenderer>();
				if (spriteRenderer != null) {
					// With centred pivots this aligns the left and top edges. A 3-unit-wide stack
					// over 1-unit cells moves right by 1.5 - 0.5 = 1, and the same difference in
					// height moves it down.
					newSymbolPosition.x += spriteRenderer.bounds.size.x / 2 - symbolSpriteRenderer.bounds.size.x / 2;
					newSymbolPosition.y -= spriteRenderer.bounds.size.y / 2 - symbolSpriteRenderer.bounds.size.y / 2;
				}

				stackSlotSymbol.transform.localPosition = newSymbolPosition;
				stackSlotSymbol.SetAlpha(0f);
				
				// Fades in over 0.5 s, then adds the highlight and schedules a 0.5 s fade-out that
				// starts after a 2.5 s delay.
				LeanTween.alpha(stackSlotSymbol.gameObject, 1f, stackTweenTime).setEase(LeanTweenType.easeInOutQuad).setOnCompleteParam(stackSlotSymbol.gameObject).setOnComplete((object p_gameObject) => {
					SlotMachineSymbolDynamicHighlight superStackHighlight = ((GameObject)p_gameObject).AddComponent<SlotMachineSymbolDynamicHighlight>();
					superStackHighlight.Init(slotMachine, "SymbolHighlightSuperStack.prefab");
					LeanTween.alpha(stackSlotSymbol.gameObject, 0f, stackTweenTime).setEase(LeanTweenType.easeInOutQuad).setDelay(stackShowDelayTime);
				});

				activeStacks.Add(new ActiveStack {
					stack = stack,
					slotSymbol = stackSlotSymbol,
				});
			}         

			if (data.stacks.Length > 0) {
                // Each stack takes 0.5 + 2.5 + 0.5 = 3.5 s and the stacks play at the same time, so
                // any number of stacks waits 3.75 s.
                yield return new WaitForSeconds(stackTweenTime * 2 + stackShowDelayTime + 0.25f);
            }

			// Clearing before completion removes the stacks and stops the music before the
			// completion event is raised.
			ClearInstruction();
			RaiseInstructionCompleteEvent();
		}

		public override void ClearInstruction() {
			base.ClearInstruction();
			
			foreach(ActiveStack stack in activeStacks) {
				// Pending tweens are cancelled so a fade or completion callback cannot act on the
				// object once it is back in the pool. Alpha is then reset to 1 so a later spawn is
				// visible.
				LeanTween.cancel(stack.slotSymbol.gameObject);
				stack.slotSymbol.SetColor(new Color(1, 1, 1, 1));
				slotMachine.assetsManager.Despawn(stack.slotSymbol.gameObject, 0);
			}

			activeStacks.Clear();

			if (audioObject != null) {
				audioObject.Stop();
				audioObject = null;
			}
        }

        /// <summary>
        /// Skipping shows no stacks and no total, and only clears anything already on screen.
        /// </summary>
        public override IEnumerator SkipInstruction() {
            ClearInstruction();
			yield return 0;
		}
	}
}
