namespace SlotMachineInstructions {
	public class StickyWildsData : InstructionData<StickyWildsData> {
		public class SymbolPosition {
			public SymbolCoord coord = new SymbolCoord();
			public string symbol = string.Empty;
		}

		public SymbolPosition[] coordinates = new SymbolPosition[0];
		/// <summary>
		/// When set, ClearInstruction lets the stickies go.
		/// </summary>
		public bool releaseStickies = false;
	}
}
