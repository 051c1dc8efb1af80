/*
 * Keeps the pay table's labels matched to the current bet: Init renders them once and each bet
 * change re-renders them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlotMachinePayTable : MonoBehaviour
{
	private SlotMachine slotMachine;

	public void Init(SlotMachine p_slotMachine)
	{
		slotMachine = p_slotMachine;
		GameBarWindow.instance.betChangedEvent += OnBetChanged;
		UpdateBet(GameBarWindow.instance.currentBet);
	}

	private void OnBetChanged (GameBarWindow p_gameBarWindow)
	{
		UpdateBet(p_gameBarWindow.currentBet);
	}

	/// <summary>
	/// Labels are found by the name symbol id, underscore, paytable key. Each value is the
	/// multiplier times the bet rounded half up: 2.5 × 3 = 7.5, plus 0.5 floored gives 8.
	/// </summary>
	private void UpdateBet(long p_bet)
	{
		foreach(GameData.SymbolData symbolData in slotMachine.gameData.symbols)
		{
			foreach(KeyValuePair<int, double> pair in symbolData.paytable)
			{
				Transform textTransform = transform.FindDeepBreadthFirst(symbolData.id + "_" + pair.Key);
				if(textTransform != null)
				{
					TextFx.TextFxTextMeshPro text = textTransform.GetComponent<TextFx.TextFxTextMeshPro>();
					string value = Tools.FormatCurrency((long)Math.Floor(pair.Value * p_bet + 0.5));

					// The text and its animation are updated only when the formatted value
					// changes.
					if(text.text != value)
					{
						text.text = value;
						text.AnimationManager.PlayAnimation();
					}
				}
			}
		}
	}

	public void OnDestroy()
	{
		GameBarWindow.instance.betChangedEvent -= OnBetChanged;
	}
}
