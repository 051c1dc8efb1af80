using System.Collections.Generic;

/// <summary>
/// A game as the server sends it: its symbols with their pay tables and its reel strips by reels
/// name ("BG", "FS", ...).
/// </summary>
public class GameData : DataObject<GameData>
{
	public class SymbolData
	{
		public string id = string.Empty;
		/// <summary>
		/// Multiplier of the bet keyed by the number of symbols in a win.
		/// </summary>
		public Dictionary<int, double> paytable = new Dictionary<int, double>();
	}

	public string id = string.Empty;
	public string name = string.Empty;
	public string bundleName = string.Empty;
	public int numLines;
	public List<SymbolData> symbols = new List<SymbolData>();
	public Dictionary<string, List<SlotReelData>> reels = new Dictionary<string, List<SlotReelData>>();
}
