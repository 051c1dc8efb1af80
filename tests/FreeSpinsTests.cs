/*
 * Forces a free-spins award and follows the chained spins: their count, their cost, their music
 * and the reel speed, then the return to IDLE.
 */
using System.Collections.Generic;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class FreeSpinsTests
{
	[Fact]
	public void TheFreeSpinsInstructionChainsFreeSpinsAtNoCostWithTheirSpeedAndMusicAndEndsThem()
	{
		SlotMachine m = Play.Open("pirates");
		GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceFreeSpins = true;
		Play.Spin(m);
		Assert.True(m.stateMachine.HasState("FREE_SPINS"));
		Assert.Equal("5", GameBarWindow.instance.freeSpinButton.spinsLeftText.text);

		AccountData account = AccountManager.main.accountData;
		long atComplete = account.balance;
		List<string> spins = new List<string>();
		m.spinCompleteEvent += (s, c) => atComplete = account.balance;
		// Each free spin logs its free flag, the coins taken since the last completed spin and the
		// current music id.
		m.spinEvent += (s, c) => spins.Add(c.free + " " + (atComplete - account.balance) + " " + AudioController.GetCurrentMusic().audioID);

		SlotMachineReel reel = m.reels[0];
		Play.Until(() => reel.isSpinning, "the first free spin");
		Transform symbols = reel.transform.FindChild("SymbolsContainer");
		float y = symbols.localPosition.y;
		EngineHost.Step();
		// One frame moves the symbols by (1 - spinMaxSpeed) x freeSpinsSpeedRatio x deltaTime,
		// compared to 4 decimals.
		Assert.Equal((1 - reel.spinMaxSpeed) * reel.freeSpinsSpeedRatio * Time.deltaTime, symbols.localPosition.y - y, 4);

		Play.Until(() => !m.stateMachine.HasState("FREE_SPINS"), "the free spins' end");
		EngineHost.RunFrames(90);
		Assert.Equal("IDLE", m.stateMachine.currentState.name);
		Assert.Equal("0", GameBarWindow.instance.freeSpinButton.spinsLeftText.text);
		Assert.Equal(m.instructionsManager.GetInstructionOfType<FreeSpins>().data.total, spins.Count);
		// Every spin must be free, take 0 coins and play the FreeSpin music.
		Assert.All(spins, s => Assert.Equal("True 0 FreeSpin", s));
	}
}
