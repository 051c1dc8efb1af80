/*
 * Checks how spin outcomes are shown in the pirates game. A losing forced window clears the win
 * box. A mega win opens the special win window with its title and particle effects and holds the
 * account's change event until collected. A small win uses the simple win display, after which the
 * top bar catches up. A table of win amounts against a bet of 100 checks which tier, if any,
 * ShowTotalWin picks.
 */
using System.Linq;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class WinTests
{
	[Fact]
	public void NoWinClearsTheWinBoxAndAMegaWinOpensTheSpecialWinWindowUntilCollected()
	{
		SlotMachine m = Play.Open("pirates");
		AccountData account = AccountManager.main.accountData;
		GlobalFlags flags = GlobalFlags.instance;
		Play.Force("A PA Q", "K PA J", "CH J A", "Q Q A", "K A CH");
		// A stale value is written first so the test can see the losing spin clear it.
		WinBox.instance.outcomeValueText.text = "500";
		Play.Spin(m);
		Assert.Equal(string.Empty, WinBox.instance.outcomeValueText.text);
		Assert.False(account.lockDataChangedEvent);

		// The forced window is cleared so that the mega-win flag decides the outcome.
		flags.forceServerReelWindow.Clear();
		flags.spinForceMegaWin = true;
		int changes = 0;
		account.dataChangedEvent += a => changes++;
		SpecialWinWindow window = SpecialWinWindow.instance;
		GameBarWindow.instance.Spin();
		Play.Until(() => window.isOpen, "the special win window");
		Assert.False(WinBox.instance.gameObject.activeSelf);
		Play.Until(() => EffectsManager.instance.GetComponentInChildren<WinEffectTitle>() != null, "the title");
		Assert.Equal("WinEffectTitle6(Clone)", EffectsManager.instance.GetComponentInChildren<WinEffectTitle>().name);
		string[] effects = EffectsManager.instance.GetComponentsInChildren<ParticleSystem>().Select(p => p.name).Distinct().OrderBy(n => n).ToArray();
		Assert.Equal(new[] { "ConfettiLeft(Clone)", "ConfettiRight(Clone)", "FallingBills(Clone)", "FallingCoins(Clone)", "FireSticks(Clone)", "FireWorksGolden(Clone)", "GodRays(Clone)" }, effects);

		// The window has its own WinBox, which counts up while the main WinBox is hidden.
		WinBox copy = window.GetComponentInChildren<WinBox>();
		string total = Tools.FormatCurrency(m.instructionsManager.GetInstructionOfType<TotalWin>().data.coins, true, false);
		EngineHost.RunFrames(60);
		Assert.NotEqual(total, copy.outcomeValueText.text);
		Assert.False(window.collectButton.activeSelf);
		// Skip jumps the count straight to the total and replaces the skip button with the collect
		// button.
		window.Skip();
		Assert.Equal(total, copy.outcomeValueText.text);
		Assert.True(window.collectButton.activeSelf);
		Assert.False(window.skipButton.activeSelf);

		// The change event is held while the window is open. Closing it must release exactly one
		// more change.
		int held = changes;
		Assert.True(account.lockDataChangedEvent);
		window.Close();
		Assert.Equal(20, CoinsAnimatorManager.instance.transform.childCount);
		Assert.True(WinBox.instance.gameObject.activeSelf);
		// Comparing with == null uses Unity's check, so it is true once the window's WinBox has
		// been destroyed on close.
		Assert.True(copy == null);
		Play.Until(() => !account.lockDataChangedEvent, "the account event's release");
		Assert.Equal(held + 1, changes);
		// Particle systems still present must no longer loop, so they end on their own.
		Assert.All(EffectsManager.instance.GetComponentsInChildren<ParticleSystem>(), p => Assert.False(p.loop));
	}

	[Fact]
	public void ASmallWinRunsTheSimpleWinThenTheTopBarShowsTheBalanceOfTheReply()
	{
		SlotMachine m = Play.Open("pirates");
		AccountData account = AccountManager.main.accountData;
		long before = account.balance;
		// The middle row's J x3 pays 2x the bet: no tier.
		Play.Force("A J Q", "K J J", "CH J A", "Q Q A", "K A CH");
		Play.Spin(m);
		long coins = m.instructionsManager.GetInstructionOfType<TotalWin>().data.coins;
		// The J_3 payline text must show the same amount as the TotalWin.
		Assert.Equal(m.transform.FindDeepBreadthFirst("J_3").GetComponent<TextFx.TextFxTextMeshPro>().text, Tools.FormatCurrency(coins));
		Assert.Equal(Tools.FormatCurrency(coins, true, false), WinBox.instance.outcomeValueText.text);
		Assert.False(SpecialWinWindow.instance.isOpen);
		Play.Until(() => !account.lockDataChangedEvent, "the simple win's end");
		// Once the lock ends, the top bar shows the old balance minus the bet plus the win.
		Assert.Equal(Tools.FormatCurrency(before - m.lastSpinConfig.totalBet + coins), TopBarWindow.instance.balanceText.text);
	}

	[Fact]
	public void TheWinMultiplierPicksTheTierAndBelowThreeTheSimpleWin()
	{
		SlotMachine m = Play.Open("pirates");
		// With a bet of 100, each pair probes both sides of a threshold. Below 300 uses the simple
		// win; 300 is tier 0, 500 tier 1, 900 tier 2, 1300 tier 3, 1700 tier 4, 2100 tier 5, and
		// 2500 or more tier 6.
		m.lastSpinConfig = new SlotMachine.SpinConfig { totalBet = 100 };
		foreach(long[] c in new[] { new long[] { 299, -1 }, new long[] { 300, 0 }, new long[] { 499, 0 }, new long[] { 500, 1 }, new long[] { 899, 1 },
			new long[] { 900, 2 }, new long[] { 1299, 2 }, new long[] { 1300, 3 }, new long[] { 1699, 3 }, new long[] { 1700, 4 }, new long[] { 2099, 4 },
			new long[] { 2100, 5 }, new long[] { 2499, 5 }, new long[] { 2500, 6 }, new long[] { 100000, 6 } })
		{
			new TotalWin { slotMachine = m, data = new TotalWinData { coins = c[0] } }.ShowTotalWin();
			// Allows 15 frames for the window to open. After each tier the window is closed and 20
			// frames run, so the next case starts with it shut.
			EngineHost.RunFrames(15);
			Assert.Equal(c[1] >= 0, SpecialWinWindow.instance.isOpen);
			if(c[1] < 0)
			{
				Assert.Equal(Tools.FormatCurrency(c[0], true, false), WinBox.instance.outcomeValueText.text);
				continue;
			}
			Assert.Equal("WinEffectTitle" + c[1] + "(Clone)", EffectsManager.instance.GetComponentInChildren<WinEffectTitle>().name);
			SpecialWinWindow.instance.Close();
			EngineHost.RunFrames(20);
		}
	}
}
