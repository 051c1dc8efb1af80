/*
 * Spins the blackjack game through the real spin path and compares the client with the test
 * server. It covers bet and experience accounting, reel stops matching the server's stored stops,
 * the minimum stop time and the stop button, auto spin from holding the button, spin music and the
 * reel stop sound, and forced debug logging. ServerAccount finds the server's record for the
 * logged-in client. ServerWindow rebuilds the three expected rows from the base game strips, so
 * each test can check that what is drawn is what the server decided.
 */
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class SpinTests
{
	/// <summary>
	/// Matches on the id as text. Single fails if the server holds no account, or more than one,
	/// with this id.
	/// </summary>
	static GameServer.Account ServerAccount()
	{
		return Play.server.accounts.Single(a => a.id.ToString() == AccountManager.main.accountData.id);
	}

	static string[][] ServerWindow(SlotMachine p_machine)
	{
		int[] stops = ServerAccount().plays[p_machine.gameData.id].stops;
		// Row pos of reel r is strip[(stop + pos) mod strip length], wrapping past the strip's
		// end. For a 20-symbol strip at stop 19, the rows are entries 19, 0 and 1.
		return p_machine.gameData.reels["BG"].Select((strip, r) => Enumerable.Range(0, 3).Select(pos => strip[(stops[r] + pos) % strip.Count]).ToArray()).ToArray();
	}

	[Fact]
	public void AClickOnTheSpinButtonSpendsTheBetAndStopsTheReelsOnTheServersStopsAfterTheMinimumTime()
	{
		SlotMachine machine = Play.Open("blackjack");
		AccountData account = AccountManager.main.accountData;
		GameBarWindow.instance.MaxBet();
		long balance = account.balance, spent = 0, xp = 0;
		float start = 0, firstStop = 0;
		// Sampled when the spin starts: spent is the bet already taken, and start is the reference
		// for timing the minimum wait.
		machine.spinEvent += delegate { spent = balance - account.balance; xp = account.xp; start = Time.realtimeSinceStartup; };
		machine.reels[0].stoppingEvent += delegate { firstStop = Time.realtimeSinceStartup; };
		Vector3 button = machine.transform.FindDeepBreadthFirst("SpinButton").position;

		// Pressing, stepping one frame and releasing makes a click rather than a hold, which would
		// start auto spin.
		Play.UntilSpinComplete(machine, () => { Input.PressMouse(button); EngineHost.Step(); Input.ReleaseMouse(); });

		Assert.Equal(2000, spent);
		Assert.Equal(1000, xp);
		// The server balance must equal the pre-spin balance, minus the 2000 bet, plus the total
		// win.
		Assert.Equal(balance - 2000 + machine.instructionsManager.GetInstructionOfType<TotalWin>().data.coins, ServerAccount().balance);
		Assert.True(firstStop - start >= machine.minimumStopTimeSeconds);
		Assert.Equal(ServerWindow(machine), Play.Window(machine));
		Assert.IsType<ReelStops>(machine.instructionsManager.instructions[0]);
		KeyValuePair<string, Dictionary<string, object>> report = Assert.Single(DDNA.Instance.recordedEvents, e => e.Key == "spinComplete");
		Assert.Equal(2000L, report.Value["bet"]);
		Assert.Equal("IDLE", machine.stateMachine.currentState.name);
	}

	[Fact]
	public void WithoutTheMoneyAnEngagementIsAskedAndTheAutoSpinEndsAndAZeroBetIsIgnored()
	{
		SlotMachine machine = Play.Open("blackjack");
		int spins = 0;
		machine.spinEvent += delegate { spins++; };
		// Only the client balance is lowered below the bet; the server account keeps its 100000.
		AccountManager.main.accountData.balance = 50;

		GameBarWindow.instance.OnSpinButtonDown();
		Play.Until(() => DDNA.Instance.requestedEngagements.Any(e => e.DecisionPoint == "Client_SlotMachine_Spin_NoMoney"), "the no money engagement");
		Assert.False(machine.stateMachine.HasState("AUTO_SPIN"));
		Assert.Equal("IDLE", machine.stateMachine.currentState.name);

		// A zero bet is ignored: no spin event, no charge and no second engagement.
		machine.Spin(new SlotMachine.SpinConfig { totalBet = 0, lines = 5 });
		EngineHost.RunFrames(30);
		Assert.Equal(0, spins);
		Assert.Single(DDNA.Instance.requestedEngagements, e => e.DecisionPoint == "Client_SlotMachine_Spin_NoMoney");
		Assert.Equal(50, AccountManager.main.accountData.balance);
		Assert.Equal(100000, ServerAccount().balance);
	}

	[Fact]
	public void TheStopButtonEndsTheMinimumWaitAndStopsAllReelsAtOnce()
	{
		SlotMachine machine = Play.Open("blackjack");
		GameBarWindow bar = GameBarWindow.instance;
		// A wait far longer than the server's answer takes in engine frames.
		machine.minimumStopTimeSeconds = 1000;
		float click = 0;
		List<float> stops = new List<float>();
		// Records the time each reel begins to stop.
		machine.reels.ForEach(r => r.stoppingEvent += delegate { stops.Add(Time.realtimeSinceStartup); });

		Play.UntilSpinComplete(machine, () =>
		{
			bar.Spin();
			// The stop button is clicked only once it shows and every reel is spinning.
			Play.Until(() => bar.spinStopButton.gameObject.activeSelf && machine.reels.All(r => r.isSpinning), "the stop button");
			bar.OnStopButtonClicked();
			click = Time.realtimeSinceStartup;
		});

		Assert.Equal(5, stops.Count);
		// All five reels must stop in the same frame, under half a second after the click, rather
		// than after the 1000-second wait.
		Assert.All(stops, t => Assert.Equal(stops[0], t));
		Assert.True(stops[0] - click < 0.5f);
		Assert.Equal(ServerWindow(machine), Play.Window(machine));
	}

	[Fact]
	public void HoldingSpinStartsAutoSpinsThatChainUntilStopped()
	{
		SlotMachine machine = Play.Open("blackjack");
		GameBarWindow bar = GameBarWindow.instance;
		List<SlotMachine.SpinConfig> spins = new List<SlotMachine.SpinConfig>();
		int done = 0;
		machine.spinEvent += (m, c) => spins.Add(c);
		machine.spinCompleteEvent += delegate { done++; };

		bar.OnSpinButtonDown();
		// Thirty frames of holding are not yet enough to start an auto spin.
		EngineHost.RunFrames(30);
		Assert.Empty(spins);
		Play.Until(() => spins.Count == 1, "the auto spin");
		// Releasing the button does not end auto spin; the spins keep chaining.
		bar.OnSpinButtonUp();
		Play.Until(() => done == 3 && bar.autoSpinStopButton.gameObject.activeSelf, "three auto spins");
		// After the stop, the spin in flight finishes and no new one starts. That makes four
		// spins, all flagged auto, with the AUTO_SPIN state gone.
		bar.OnStopButtonClicked();
		Play.Until(() => done == 4, "the last auto spin");
		EngineHost.RunFrames(150);

		Assert.Equal(4, spins.Count);
		Assert.True(spins.All(c => c.auto));
		Assert.False(machine.stateMachine.HasState("AUTO_SPIN"));
	}

	[Fact]
	public void SpinsPlayTheirMusicAndTheReelStopSoundThenFadeAndPauseItAndFreeSpinsPlayTheirOwn()
	{
		SlotMachine machine = Play.Open("blackjack");
		List<string> music = new List<string>();
		// Starts true and is ANDed at every reel pre-stop, so a single stop without the sound
		// makes it false.
		bool reelStop = true;
		machine.spinEvent += (m, c) =>
		{
			AudioObject current = AudioController.GetCurrentMusic();
			music.Add(current.audioID + (current.IsPlaying() ? " playing " : " paused ") + current.volume);
		};
		machine.reelPreStopEvent += delegate { reelStop &= AudioController.IsPlaying("ReelStop"); };

		Play.Spin(machine);
		AudioObject spinMusic = AudioController.GetCurrentMusic();
		Assert.True(spinMusic.IsPlaying());
		// After these frames the same music object is still current, but it has faded to volume 0
		// and is paused.
		EngineHost.RunFrames(30 * 6);
		Assert.Same(spinMusic, AudioController.GetCurrentMusic());
		Assert.False(spinMusic.IsPlaying());
		Assert.Equal(0f, spinMusic.volume);

		// Music is recorded at each spin event. The two normal spins play "Spin", and the free
		// spin triggered by the forced feature plays "FreeSpin".
		GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceFreeSpins = true;
		Play.Spin(machine);
		Play.Until(() => music.Count == 3, "a free spin");
		Assert.Equal(new[] { "Spin playing 1", "Spin playing 1", "FreeSpin playing 1" }, music);
		Assert.True(reelStop);
	}

	[Fact]
	public void SpinForcesReachTheServerAndDebugSymbolsRunWithEachPlayback()
	{
		Play.Boot();
		GlobalFlags flags = GlobalFlags.instance;
		// forceDebug makes each playback log one DebugSymbols line per reel.
		flags.forceDebug = flags.useSpinForces = true;
		flags.forceServerReelStops = new List<int> { 0, 5, 10, 15, 19 };
		List<string> lines = new List<string>();
		System.Action<string, string, LogType> log = (text, trace, type) => { if(text.StartsWith("DebugSymbols: Reel")) lines.Add(text); };
		SlotMachine machine;

		// The handler is removed in finally so that a failed wait does not leave it attached for
		// later tests.
		Application.logMessageReceived += log;
		try
		{
			LobbyWindow.instance.OpenGame("blackjack");
			Play.Until(() => GameBarWindow.instance.isOpen, "the game");
			machine = LobbyWindow.instance.slotMachine;
			Play.Spin(machine);
			flags.forceServerReelStops = new List<int> { 1, 6, 11, 16, 18 };
			Play.Spin(machine);
		}
		finally
		{
			Application.logMessageReceived -= log;
		}

		// The first playback and each spin log the symbols they leave in view.
		Assert.Equal(3 * machine.reels.Count, lines.Count);
		// Only the last batch, from the second spin, is compared. Each visible position appears as
		// " name[strip index]".
		Assert.Equal(machine.reels.Select((r, i) => "DebugSymbols: Reel" + i + ":" + string.Concat(Enumerable.Range(0, r.numSymbols).Select(p => " " + r.GetSymbolByGridIndex(p).symbolName + "[" + r.GetSymbolByGridIndex(p).reelIndex + "]"))), lines.Skip(2 * machine.reels.Count));
		// The server stored the second set of forced stops, replacing the first.
		Assert.Equal(new[] { 1, 6, 11, 16, 18 }, ServerAccount().plays["blackjack"].stops);
		Assert.Equal(ServerWindow(machine), Play.Window(machine));
	}
}
