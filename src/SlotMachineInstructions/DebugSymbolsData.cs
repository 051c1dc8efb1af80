using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace SlotMachineInstructions {
	/// <summary>
	/// Show the DebugSymbols window.
	/// </summary>
	public class DebugSymbolsData : InstructionData<DebugSymbolsData> {
	}
}
