using System.Collections;

namespace SlotMachineInstructions {
	public class FreeSpinsData : InstructionData<FreeSpinsData> {
		public int spinsLeft = 0;
		public int total = 0;
	}

	/// <summary>
	/// Keeps the FREE_SPINS state stacked while spins are left, which makes GameBarWindow chain the
	/// next free spin; a spinsLeft of 0 ends them.
	/// </summary>
	public class FreeSpins : Instruction<FreeSpinsData> {
		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			Apply();
			RaiseInstructionCompleteEvent();
			yield break;
		}

		public override IEnumerator SkipInstruction() {
			Apply();
			yield break;
		}

		private void Apply() {
			string freeSpinsState = SlotMachine.State.FREE_SPINS.ToString();
			if (data.spinsLeft > 0) {
				if (!slotMachine.stateMachine.HasState(freeSpinsState)) {
					slotMachine.stateMachine.StackState(freeSpinsState);
				}
			} else {
				slotMachine.stateMachine.RemoveState(freeSpinsState);
			}

			if (GameBarWindow.instance != null) {
				SetSpinsLeftText(GameBarWindow.instance.freeSpinButton);
				SetSpinsLeftText(GameBarWindow.instance.freeSpinStopButton);
			}
		}

		private void SetSpinsLeftText(FreeSpinButton p_button) {
			if (p_button != null && p_button.spinsLeftText != null) {
				p_button.spinsLeftText.text = data.spinsLeft.ToString();
			}
		}
	}
}
