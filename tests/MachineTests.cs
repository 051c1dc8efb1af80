/*
 * Opens slot machines through the lobby and drives their instruction manager and reels directly.
 * It checks a bundle's first download and its cached reopen, how unknown instructions and reused
 * instruction instances are handled, and how reel indices wrap and map onto the grid.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class MachineTests
{
	/// <summary>
	/// Waits for the lobby to swap in a new machine. It then listens to that machine's loading
	/// progress and waits until the machine is idle with the game bar open.
	/// </summary>
	static SlotMachine Open(string p_gameId, List<float> p_progress)
	{
		SlotMachine old = LobbyWindow.instance.slotMachine;
		LobbyWindow.instance.OpenGame(p_gameId);
		Play.Until(() => LobbyWindow.instance.slotMachine != old, "the machine");
		SlotMachine machine = LobbyWindow.instance.slotMachine;
		machine.loadingEvent += p_progress.Add;
		Play.Until(() => machine.stateMachine.HasState("IDLE") && GameBarWindow.instance.isOpen, "the game " + p_gameId);
		return machine;
	}

	static string[][] ServerWindow(SlotMachine p_machine)
	{
		// Gets the server-side stops for this account's play of the game, one stop per reel.
		int[] stops = Play.server.accounts.Single(a => a.id.ToString() == AccountManager.main.accountData.id).plays[p_machine.gameData.id].stops;
		// Rebuilds the three visible rows of each reel from the BG strips, wrapping with modulo.
		// On a 24-symbol strip, a stop of 23 gives indices 23, 0 and 1.
		return p_machine.gameData.reels["BG"].Select((strip, r) => Enumerable.Range(0, 3).Select(pos => strip[(stops[r] + pos) % strip.Count]).ToArray()).ToArray();
	}

	/// <summary>
	/// Plays a JSON instruction list and waits for its completion event. The handler is removed
	/// afterwards so that later playbacks do not find it still attached.
	/// </summary>
	static void Playback(GameInstructionsManager p_manager, string p_json)
	{
		bool done = false;
		GameInstructionsManager.InstructionManagerEventHandler handler = delegate { done = true; };
		p_manager.instructionsCompleteEvent += handler;
		p_manager.PlayInstructions(JArray.Parse(p_json), true);
		Play.Until(() => done, p_json);
		p_manager.instructionsCompleteEvent -= handler;
	}

	[Fact]
	public void OpeningAGameDownloadsItsBundleWithProgressSetsItUpAndASecondOpenTakesItFromTheCache()
	{
		Play.Boot();
		List<float> progress = new List<float>();
		SlotMachine machine = Open("blackjack", progress);

		Assert.NotEmpty(progress);
		// The download reports progress that ends at 1.
		Assert.Equal(1f, progress.Last());
		Assert.Equal(0.2f, machine.delayBetweenReelStops);
		Assert.IsType<SlotMachinePluginBlackJack>(Assert.Single(machine.plugins));
		Assert.Empty(machine.instructionsManager.staticInstructions);
		Assert.Equal(new long[] { 100, 200, 500, 1000, 2000 }, machine.betsData.available);
		Assert.Equal(100, GameBarWindow.instance.currentBet);
		Assert.Equal("100", GameBarWindow.instance.betValueText.text);
		// The reels show the window that the server's stops describe.
		Assert.Equal(ServerWindow(machine), Play.Window(machine));
		Assert.True(GameBarWindow.instance.spinButton.interactable);
		Assert.False(LobbyWindow.instance.isOpen);

		// The cached copy gets a Machine.txt of its own: the second open must show it, with no download.
		string path = Path.Combine(Application.persistentDataPath, "Bundles", "blackjack.1");
		JObject bundle = JObject.Parse(File.ReadAllText(path));
		bundle["assets"]["Machine.txt"] = "{\"machine\":{\"minimumStopTimeSeconds\":3},\"customInstructions\":[{\"type\":\"DebugSymbols\"}]}";
		File.WriteAllText(path, bundle.ToString());
		progress.Clear();
		SlotMachine second = Open("blackjack", progress);

		// Reopening destroyed the first machine, which Unity's == reports as null.
		Assert.True(machine == null);
		// No loading progress means the bundle came from the cache.
		Assert.Empty(progress);
		Assert.Equal(3f, second.minimumStopTimeSeconds);
		Assert.IsType<DebugSymbols>(Assert.Single(second.instructionsManager.staticInstructions));
		Assert.Empty(second.plugins);
		Assert.Equal(5, second.reels.Count);
	}

	[Fact]
	public void UnknownInstructionsPlayAsInvalidAndAReusedInstanceIsRefilledFromTheNewJson()
	{
		SlotMachine machine = Play.Open("pirates");
		GameInstructionsManager manager = machine.instructionsManager;

		// 'setBet' in lower camel case is still read as a SetBet. The unknown type becomes an
		// Invalid instruction, and the list plays on.
		Playback(manager, "[{type:'NoSuchInstruction'},{type:'setBet',available:[10,20],maxBet:20}]");
		Assert.IsType<Invalid>(manager.instructions[0]);
		Assert.Equal(new long[] { 10, 20 }, machine.betsData.available);

		manager.SetStaticInstructions(JArray.Parse("[{type:'NoSuchStatic'}]"));
		SetBet reused = (SetBet)manager.instructions[1];
		// Both the played instance and a new one are offered for reuse. The next SetBet is
		// expected to take the played instance and refill its data.
		reused.ReuseInstruction();
		manager.ReuseInstruction(new SetBet());
		Playback(manager, "[{type:'SetBet',available:[30,60,90],maxBet:90}]");
		Assert.IsType<Invalid>(Assert.Single(manager.staticInstructions));
		Assert.Same(reused, manager.instructions[0]);
		Assert.Equal(new long[] { 30, 60, 90 }, reused.data.available);
		Assert.Equal(90, machine.betsData.maxBet);

		reused.DismissInstructionReuse();
		// After DismissInstructionReuse, the next SetBet is a fresh instance.
		Playback(manager, "[{type:'SetBet',available:[5],maxBet:5}]");
		Assert.NotSame(reused, manager.instructions[0]);
		Assert.Equal(new long[] { 5 }, machine.betsData.available);
	}

	[Fact]
	public void ReelIndicesWrapBothWaysAndTheTopGridRowIsTheStripAtTheStop()
	{
		SlotMachine machine = Play.Open("pirates");
		SlotMachineReel reel = machine.reels[0];
		// Reel 0's strip has 24 symbols, so -1 wraps to 23, -47 + 48 to 1, 24 to 0 and 53 - 48 to
		// 5.
		Assert.Equal(23, reel.GetLimitedReelIndex(-1));
		Assert.Equal(1, reel.GetLimitedReelIndex(-47));
		Assert.Equal(0, reel.GetLimitedReelIndex(24));
		Assert.Equal(5, reel.GetLimitedReelIndex(53));

		int[] stops = { 0, 23, 22, 1, 12 };
		Playback(machine.instructionsManager, "[{type:'ReelStops',stops:[" + string.Join(",", stops) + "]}]");
		for(int r = 0; r < stops.Length; r++)
		{
			SlotReelData strip = machine.gameData.reels["BG"][r];
			// Grid row 1 is the reel's center symbol.
			Assert.Same(machine.reels[r].GetSymbolByGridIndex(1), machine.reels[r].centerSymbol);
			for(int pos = -1; pos <= 2; pos++)
			{
				// Adding the count keeps the index non-negative for pos -1: a stop of 0 on reel 0
				// gives (0 - 1 + 24) % 24 = 23.
				int index = (stops[r] + pos + strip.Count) % strip.Count;
				Assert.Equal(index, machine.reels[r].GetSymbolByGridIndex(pos).reelIndex);
				Assert.Equal(strip[index], machine.reels[r].GetSymbolByGridIndex(pos).symbolName);
			}
		}
	}
}
