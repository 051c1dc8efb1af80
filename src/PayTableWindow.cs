using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Shows the pay table of the opened machine: one line per symbol with its multiplier per count.
/// </summary>
public class PayTableWindow : GenericWindow
{
	private static PayTableWindow _instance;

	public Text payTableText;

	private SlotMachine slotMachine;

	public PayTableWindow() : base()
	{
		_instance = this;
	}

	public static PayTableWindow instance
	{
		get
		{
			return _instance;
		}
	}

	public SlotMachine currentSlotMachine
	{
		get
		{
			return slotMachine;
		}
	}

	public void Init(SlotMachine p_slotMachine)
	{
		slotMachine = p_slotMachine;

		if(payTableText == null || slotMachine.gameData == null || slotMachine.gameData.symbols == null)
		{
			return;
		}

		// Example line: "A: 3 x5, 4 x10".
		StringBuilder text = new StringBuilder();
		foreach(GameData.SymbolData symbolData in slotMachine.gameData.symbols)
		{
			List<string> entries = new List<string>();
			if(symbolData.paytable != null)
			{
				foreach(KeyValuePair<int, double> pair in symbolData.paytable)
				{
					entries.Add(pair.Key + " x" + pair.Value);
				}
			}
			text.AppendLine(symbolData.id + ": " + string.Join(", ", entries));
		}

		payTableText.text = text.ToString();
	}
}
