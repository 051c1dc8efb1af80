/*
 * Checks per-game plugin behaviour by forcing reel stops or opening specific games. The plugins
 * covered are blackjack's card score, tic-tac-toe's replacement of strip symbols P and C by the
 * player's chosen X or O, and the wheel's payout labels and distance scaling. SpinOn records the
 * score text when the spin event fires and again after the spin completes. Its result therefore
 * reads as "score at spin start|top row of each reel=final score", one string per forced spin.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PluginTests
{
	/// <summary>
	/// Every expectation begins with "|", so the score captured at the spin event is either empty
	/// or was never set.
	/// </summary>
	static string SpinOn(SlotMachine p_machine, params int[] p_stops)
	{
		GlobalFlags.instance.useSpinForces = true;
		GlobalFlags.instance.forceServerReelStops = p_stops.ToList();
		string during = null;
		// The handler is detached after the spin so later spins in the same test do not overwrite
		// the captured text.
		SlotMachine.SlotMachineSpinEventHandler onSpin = (m, c) => during = Score(m);
		p_machine.spinEvent += onSpin;
		Play.Spin(p_machine);
		p_machine.spinEvent -= onSpin;
		// Only row 0 of each reel is joined. For example, stops 8, 8, 2, 0, 4 give "C2 C2 C3 C3
		// A", which scores 21 when each Cn is read as n and the ace as 11.
		return during + "|" + string.Join(" ", Play.Window(p_machine).Select(r => r[0])) + "=" + Score(p_machine);
	}

	static string Score(SlotMachine p_machine)
	{
		return p_machine.transform.FindDeepBreadthFirst("CardsScoreText").GetComponent<TextMeshPro>().text;
	}

	[Fact]
	public void BlackJackScoresTheTopCardsAfterEachReelStop()
	{
		SlotMachine machine = Play.Open("blackjack");
		Assert.Matches("^[0-9]+$", Score(machine));
		Assert.Equal("|C2 C2 C3 C3 A=21", SpinOn(machine, 8, 8, 2, 0, 4));
	}

	[Fact]
	public void BlackJackAcesCountElevenWhileTheHandStaysAtMostTwentyOneElseOne()
	{
		SlotMachine machine = Play.Open("blackjack");
		// A A C2 C2 C2: one ace as 11 and the other as 1 gives 11+1+6 = 18. C2 A A C3 C5: an ace
		// as 11 would give 22, so both aces count 1 and the hand is 2+1+1+3+5 = 12.
		Assert.Equal("|A A C2 C2 C2=18", SpinOn(machine, 17, 15, 8, 15, 10));
		Assert.Equal("|C2 A A C3 C5=12", SpinOn(machine, 8, 15, 1, 0, 1));
	}

	/// <summary>
	/// Selects the symbols in view whose strip entry is the given letter, so the checks see what
	/// the plugin drew in place of P or C.
	/// </summary>
	static IEnumerable<SlotMachineSymbol> Swapped(SlotMachine p_machine, string p_stripSymbol)
	{
		return p_machine.reels.SelectMany(r => r.displayReel.Where(s => r.reelData.symbols[s.reelIndex] == p_stripSymbol));
	}

	/// <summary>
	/// Works like Play.Open but boots with the device folder kept, so data saved by the previous
	/// run is loaded again.
	/// </summary>
	static SlotMachine OpenKept(string p_gameId)
	{
		Play.Boot(true);
		LobbyWindow.instance.OpenGame(p_gameId);
		Play.Until(() => GameBarWindow.instance.isOpen, "the game " + p_gameId);
		return LobbyWindow.instance.slotMachine;
	}

	[Fact]
	public void TicTacToeSwapsPAndCPausesUntilAPickAndKeepsTheChoice()
	{
		SlotMachine machine = Play.Open("tictactoe");
		Assert.All(Swapped(machine, "P"), s => Assert.Equal("X", s.symbolName));
		Assert.All(Swapped(machine, "C"), s => Assert.Equal("O", s.symbolName));
		// Until a pick is made, the machine stays paused and the game bar ignores input.
		Assert.True(machine.paused);
		Assert.False(GameBarWindow.instance.interactable);

		// Choosing O reverses the mapping: after the next spin, P shows O and C shows X.
		Input.PressMouse(machine.transform.FindDeepBreadthFirst("PopupO_Off").position);
		Play.Until(() => !machine.paused, "the pick");
		Assert.True(GameBarWindow.instance.interactable);
		Play.Spin(machine);
		// NotEmpty stops the following All checks from passing on an empty set.
		Assert.NotEmpty(Swapped(machine, "P"));
		Assert.All(Swapped(machine, "P"), s => Assert.Equal("O", s.symbolName));
		Assert.All(Swapped(machine, "C"), s => Assert.Equal("X", s.symbolName));

		// Reopening with the kept device must restore the choice of O.
		machine = OpenKept("tictactoe");
		Assert.Equal(SlotMachinePluginTicTacToe.PlaySymbol.O, machine.GetComponent<SlotMachinePluginTicTacToe>().playerSymbol);
		Assert.All(Swapped(machine, "P"), s => Assert.Equal("O", s.symbolName));
	}

	static void AssertPayouts(SlotMachine p_machine, long p_bet)
	{
		Assert.Equal(p_bet, GameBarWindow.instance.currentBet);
		// WL symbols are skipped. Every other symbol must show the bet times its paytable[3]
		// entry, formatted as currency.
		foreach(SlotMachineSymbol symbol in p_machine.reels.SelectMany(r => r.displayReel).Where(s => s.symbolName != "WL"))
		{
			Assert.Equal(Tools.FormatCurrency(p_bet * (long)p_machine.gameData.symbols.Find(d => d.id == symbol.symbolName).paytable[3], true, true), symbol.GetComponentInChildren<TextMeshPro>(true).text);
		}
	}

	[Fact]
	public void WheelWritesEachSymbolsPayoutForTheBetAndSquashesSymbolsByDistance()
	{
		SlotMachine machine = Play.Open("wheel");
		EngineHost.RunFrames(30);
		SlotMachineReel reel = machine.reels[1];
		// Index 3 is the centre symbol at full scale, and scales shrink step by step on both sides
		// of it.
		float[] scales = reel.displayReel.Select(s => s.transform.localScale.y).ToArray();
		Assert.Equal(1f, scales[3]);
		Assert.True(scales[0] < scales[1] && scales[1] < scales[2] && scales[2] < 1 && scales[6] < scales[5] && scales[5] < scales[4] && scales[4] < 1);
		// Each scale must equal 1 minus wheelRatio times the symbol's vertical distance from the
		// reel centre, to three decimals.
		Assert.All(reel.displayReel, s => Assert.Equal(1 - reel.wheelRatio * Mathf.Abs(reel.transform.InverseTransformPoint(s.transform.position).y), s.transform.localScale.y, 3));
		AssertPayouts(machine, 100);
		// Raising the bet from 100 to 200 must rewrite the labels at once, and a later spin must
		// leave them as they are.
		GameBarWindow.instance.RaiseBet();
		AssertPayouts(machine, 200);
		Play.Spin(machine);
		AssertPayouts(machine, 200);
	}
}
