using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// One reel strip: the symbol names in strip order.
/// </summary>
public class SlotReelData
{
	public List<string> symbols = new List<string>();

	public string this[int p_index]
	{
		get { return symbols[p_index]; }
	}

	[JsonIgnore]
	public int Count
	{
		get { return symbols.Count; }
	}
}
