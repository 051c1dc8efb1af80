/*
 * Reports and presents the spin's total win. A run records the coins in reportingParams. With no
 * win it blanks the win box and unlocks account data events. Otherwise it shows the total, starts
 * win music if none is playing, and sets the winning symbols to WIN. During autospin, when more
 * instructions follow, it waits 3.5 s before completing. ShowTotalWin picks a tier from the
 * win-to-bet ratio. Tiers open SpecialWinWindow, and smaller wins play CoSimpleWin on the win box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SlotMachineInstructions {
	public class TotalWinData : InstructionData<TotalWinData> {
		public long coins = 0;
		public SymbolCoord[] winningSymbols = null;
		public string[] feedbacks = new string[0];
	}

    public class TotalWin : Instruction<TotalWinData> {
		public static int debugTier = 0;
		private AudioObject audioObject = null;
		private List<SlotMachineSymbol> affectedSymbols = new List<SlotMachineSymbol>();
		
		private bool totalWinShown = false;

        public override IEnumerator CoInit(GameInstructionsManager p_gameInstructionsManager, SlotMachine p_slotMachine, Newtonsoft.Json.Linq.JToken p_dataJson) {
            yield return base.CoInit(p_gameInstructionsManager, p_slotMachine, p_dataJson);
		}

		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			gameInstructionsManager.reportingParams.Add("totalWin", data.coins);

			// A zero or negative total completes at once and does the same account unlock
			// CoSimpleWin does at its end.
			if (data.coins <= 0) {
				RaiseInstructionCompleteEvent();
				GameBarWindow.instance.winBox.outcomeValueText.text = string.Empty;
				AccountManager.main.accountData.lockDataChangedEvent = false;
				yield break;
			}

			ShowTotalWin();

			if (!AudioController.IsPlaying("WinMusic")) {
				audioObject = AudioController.Play("WinMusic", slotMachine.transform);
				audioObject.audioItem.Loop = AudioItem.LoopMode.DoNotLoop;
			}

			foreach(SymbolCoord coord in data.winningSymbols) {
				SlotMachineSymbol currentSymbol = slotMachine.reels[coord.reel].GetSymbolByGridIndex(coord.pos);
				currentSymbol.state.ReplaceState(SlotMachineSymbol.State.WIN.ToString());
				// Kept so ClearInstruction can return exactly these symbols to idle.
				affectedSymbols.Add(currentSymbol);
			}

			// The pause applies only when this is not the last instruction, the machine is
			// autospinning and some symbol won, which leaves the win visible before the next step
			// runs.
			if ((positionInInstructions + 1) < gameInstructionsManager.instructions.Count && slotMachine.isAutoSpinning && (data.winningSymbols.Length > 0)) {
				yield return new WaitForSeconds(3.5f);
			}

			RaiseInstructionCompleteEvent();
		}

		public override void ClearInstruction() {
			base.ClearInstruction();

			foreach (SlotMachineSymbol symbol in affectedSymbols) {
				symbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
			}

			affectedSymbols.Clear();

			if (audioObject != null) {
				audioObject.Stop();
				audioObject = null;
			}
        }

		public override IEnumerator SkipInstruction() {
			ShowTotalWin();
			ClearInstruction();
			yield return 0;
		}

		public void ShowTotalWin() {
			// Runs at most once per instance, since it can be called both from SuperStack and
			// from this instruction.
			if (totalWinShown) {
				return;
			}
			totalWinShown = true;

			// Integer division truncates: 500 coins on a 20 bet gives 25, and 50 on 20 gives 2.
			long lastWinMultiplier = data.coins / slotMachine.lastSpinConfig.totalBet;

			int winTier = -1;
			// Thresholds are strict. A multiplier of 25 or more gives tier 6, 21–24 tier 5, 17–20
			// tier 4, 13–16 tier 3, 9–12 tier 2, 5–8 tier 1 and 3–4 tier 0. At 2 or less the tier
			// stays -1 and the simple win plays.
			if (lastWinMultiplier > 24) {
				winTier = 6;
			} else if (lastWinMultiplier > 20) {
				winTier = 5;
			} else if (lastWinMultiplier > 16) {
				winTier = 4;
			} else if (lastWinMultiplier > 12) {
				winTier = 3;
			} else if (lastWinMultiplier > 8) {
				winTier = 2;
			} else if (lastWinMultiplier > 4) {
				winTier = 1;
			} else if (lastWinMultiplier > 2) {
				winTier = 0;
			}

			if (winTier >= 0) {
				SpecialWinWindow.instance.Init(data, winTier);
				SpecialWinWindow.instance.Open("TotalWin");
			} else {
				// Started on the win box's MonoBehaviour, so the animation runs on that object.
				WinBox.instance.StartCoroutine(CoSimpleWin(data.coins));
			}
		}

		public IEnumerator CoSimpleWin(long p_coins) {
			if (p_coins <= 0) { yield break; } //Nothing to show, don't go through with the animation

			// The coin count is the fifth root of the win, truncated: 100000 gives 10, 32 gives 2
			// and 1 gives 1.
			CoinsAnimatorManager.instance.SprinkleCoins(WinBox.instance.outcomeValueText.transform.position, (int)System.Math.Pow(p_coins, 0.2), 10f);

			WinBox.instance.outcomeValueText.text = Tools.FormatCurrency(p_coins, true, false);
			float animationTime = 0.8f;
			// A copy flies off while the real text keeps the amount in the box.
			GameObject textCopy = GameObject.Instantiate(WinBox.instance.outcomeValueText.gameObject);
			textCopy.transform.SetParent(WinBox.instance.outcomeValueText.transform.parent);
			textCopy.transform.localScale = WinBox.instance.outcomeValueText.transform.localScale;
			textCopy.transform.localPosition = WinBox.instance.outcomeValueText.transform.localPosition;
			Text text = textCopy.GetComponent<Text>();

			// The target is the horizontal centre of the screen, one third up from the bottom. The
			// copy's z is kept so it stays in its own plane.
			Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 3, Camera.main.nearClipPlane));
			position.z = textCopy.transform.position.z;

			LeanTween.move(textCopy, position, animationTime).setEase(LeanTweenType.easeOutBack);
			LeanTween.scale(textCopy, Vector3.one, animationTime).setEase(LeanTweenType.easeOutBack);

			// Timing is 0.8 s move, 0.5 s hold, 0.4 s fade and 0.5 s more, about 2.2 s before the
			// copy is destroyed.
			yield return new WaitForSeconds(animationTime + 0.5f);

			LeanTween.value(textCopy, 1f, 0f, animationTime / 2f).setEase(LeanTweenType.easeOutBack).setOnUpdate((float p_value) => {
				Color textColor = text.color;
				textColor.a = p_value;
				text.color = textColor;
			});

			yield return new WaitForSeconds(animationTime / 2f + 0.5f);

			GameObject.Destroy(textCopy.gameObject);
			AccountManager.main.accountData.lockDataChangedEvent = false;
		}
	}
}
