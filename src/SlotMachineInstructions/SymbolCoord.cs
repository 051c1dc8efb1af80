namespace SlotMachineInstructions {
	/// <summary>
	/// A grid cell: reel index and row, 0 being the top visible row.
	/// </summary>
	public class SymbolCoord {
		public int reel = 0;
		public int pos = 0;
	}
}
