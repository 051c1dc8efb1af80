/*
 * Drives the game bar's bet controls on the pirates machine. It checks the bet value, the
 * interactivity of the three buttons, the max-bet sprite, the pay table texts and how often the
 * bet-changed event fires.
 */
using System.Linq;
using TextFx;
using UnityEngine;
using Xunit;

public class BetTests
{
	/// <summary>
	/// Opens pirates and returns both the bar and the machine, because the tests also need the
	/// machine's pay table and bets data.
	/// </summary>
	static GameBarWindow Bar(out SlotMachine p_machine)
	{
		p_machine = Play.Open("pirates");
		return GameBarWindow.instance;
	}

	[Fact]
	public void BetsRaiseLowerAndMaxWithTheMaxBetLookTheButtonsAndThePayTableFollowing()
	{
		GameBarWindow bar = Bar(out SlotMachine machine);
		TextFxTextMeshPro w3 = machine.transform.FindDeepBreadthFirst("W_3").GetComponent<TextFxTextMeshPro>();
		TextFxTextMeshPro j3 = machine.transform.FindDeepBreadthFirst("J_3").GetComponent<TextFxTextMeshPro>();
		// At the starting bet of 100 the W three-of-a-kind shows 1,000, so the table shows 10
		// times the bet; after raising to 500 it reads 5,000.
		Assert.Equal("1,000", w3.text);
		// 1.125 x 500 = 562.5: rounded half up.
		machine.gameData.symbols.Single(s => s.id == "J").paytable[3] = 1.125;

		bar.RaiseBet();
		bar.RaiseBet();
		Assert.Equal(500, bar.currentBet);
		Assert.Equal("500", bar.betValueText.text);
		Assert.Equal("5,000", w3.text);
		Assert.Equal("563", j3.text);
		Assert.True(bar.betUpButton.interactable && bar.betDownButton.interactable && bar.maxBetButton.interactable);
		Assert.Same(bar.maxBetButtonNormalSprite, bar.maxBetButton.image.sprite);

		bar.MaxBet();
		Assert.Equal("5,000", bar.betValueText.text);
		Assert.Equal("50,000", w3.text);
		Assert.Same(bar.maxBetButtonMaxSprite, bar.maxBetButton.image.sprite);
		Assert.False(bar.betUpButton.interactable || bar.maxBetButton.interactable);
		Assert.True(bar.betDownButton.interactable);

		bar.LowerBet();
		Assert.Equal(2000, bar.currentBet);
		Assert.Same(bar.maxBetButtonNormalSprite, bar.maxBetButton.image.sprite);
		Assert.True(bar.betUpButton.interactable && bar.maxBetButton.interactable);
	}

	[Fact]
	public void TheBetIndexStaysClampedAtBothEndsAndAnUnchangedBetRaisesNoChange()
	{
		GameBarWindow bar = Bar(out SlotMachine machine);
		int changes = 0;
		bar.betChangedEvent += delegate { changes++; };

		// The bet is already the lowest, 100, so lowering changes nothing and disables the down
		// button.
		bar.LowerBet();
		Assert.Equal(100, bar.currentBet);
		Assert.False(bar.betDownButton.interactable);

		bar.MaxBet();
		bar.RaiseBet();
		bar.RaiseBet();
		Assert.Equal(5000, bar.currentBet);
		Assert.Equal("5,000", bar.betValueText.text);
		bar.LowerBet();
		Assert.Equal(2000, bar.currentBet);
		// Only MaxBet (100 to 5000) and this LowerBet (5000 to 2000) changed the bet. The raises
		// at the top and the first lower at the bottom fired no event.
		Assert.Equal(2, changes);

		// Refreshes that leave the bet as it is: the account changes, the bar's interactivity is set again.
		AccountManager.main.accountData.Commit();
		bar.interactable = true;
		Assert.Equal(2, changes);

		// The server's bets shrink under the index: it is clamped to the new last bet.
		bar.MaxBet();
		// Three bets replace the list while the index still points at 5000, which is past the end
		// of the new list.
		machine.betsData.available = new long[] { 10, 20, 30 };
		machine.betsData.maxBet = 30;
		machine.betsData.Commit();
		Assert.Equal(30, bar.currentBet);
		Assert.Equal("30", bar.betValueText.text);
		Assert.Same(bar.maxBetButtonMaxSprite, bar.maxBetButton.image.sprite);
		Assert.False(bar.betUpButton.interactable);
	}
}
