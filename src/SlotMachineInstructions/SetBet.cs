using System.Collections;

namespace SlotMachineInstructions {
	public class SetBetData : InstructionData<SetBetData> {
		public long[] available = new long[0];
		public long maxBet = 0;
		public int defaultBetIndex = 0;
	}

	/// <summary>
	/// Sets the machine's available bets.
	/// </summary>
	public class SetBet : Instruction<SetBetData> {
		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			// GameBarWindow listens to the machine's own betsData object, so the values are copied
			// into it rather than replacing it.
			slotMachine.betsData.available = data.available;
			slotMachine.betsData.maxBet = data.maxBet;
			slotMachine.betsData.defaultBetIndex = data.defaultBetIndex;
			slotMachine.betsData.Commit();

			RaiseInstructionCompleteEvent();
			yield break;
		}
	}
}
