using System.Collections;
using Newtonsoft.Json.Linq;

namespace SlotMachineInstructions {
	public delegate void InstructionEventHandler(IInstruction p_instruction);

	/// <summary>
	/// One step of a playback, built by GameInstructionsManager from a JSON object whose "type" names
	/// the class.
	/// </summary>
	public interface IInstruction {
		string dataJson { get; set; }
		/// <summary>
		/// The class name without namespace, e.g. "ReelStops".
		/// </summary>
		string name { get; }
		event InstructionEventHandler instructionCompleteEvent;
		IEnumerator CoInit(GameInstructionsManager p_gameInstructionsManager, SlotMachine p_slotMachine, JToken p_dataJson);
		void RunInstruction(bool p_isInitState);
		IEnumerator SkipInstruction();
		void ClearInstruction();
	}

	/// <summary>
	/// Set from Machine.txt; loaded before every playback instead of being run.
	/// </summary>
	public interface IStaticInstruction : IInstruction {
		IEnumerator CoLoadStaticInstruction();
	}

	/// <summary>
	/// Marks the instructions that show a win.
	/// </summary>
	public interface IWinning {
	}
}
