using System.Collections;

namespace SlotMachineInstructions {
	public class InvalidData : InstructionData<InvalidData> {
	}

	/// <summary>
	/// Stands for an instruction type the client does not know; completes at once. Static too, so an
	/// unknown custom instruction in Machine.txt loads as a no-op.
	/// </summary>
	public class Invalid : Instruction<InvalidData>, IStaticInstruction {
		public override IEnumerator CoRunInstruction(bool p_isInitState) {
			RaiseInstructionCompleteEvent();
			yield break;
		}

		public IEnumerator CoLoadStaticInstruction() {
			yield break;
		}
	}
}
