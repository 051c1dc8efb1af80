using System.Linq;
using SlotMachineInstructions;
using UnityEngine;
using Xunit;

public class FeatureTests
{
	static string States(SlotMachine p_machine, int p_pos)
	{
		return string.Concat(p_machine.reels.Select(r => r.GetSymbolByGridIndex(p_pos).state.currentState.name[0]));
	}

	[Fact]
	public void WinningLinesAreHighlightedInTurnButNotInAutoSpinAndClearedOnTheNextSpin()
	{
		SlotMachine m = Play.Open("pirates");
		// Top row K x3 and bottom row A x3 win; nothing else does.
		Play.Force("K PA A", "K SH A", "K B A", "J CH SH", "Q K Q");
		Play.Spin(m);
		Assert.Equal("WWWII", States(m, 0));
		Assert.Equal("IIIII", States(m, 2));
		EngineHost.RunFrames(100);
		Assert.Equal("IIIII", States(m, 0));
		Assert.Equal("WWWII", States(m, 2));
		EngineHost.RunFrames(90);
		Assert.Equal("WWWII", States(m, 0));

		Play.Force("A PA Q", "K PA J", "CH J A", "Q Q A", "K A CH");
		Play.Spin(m);
		EngineHost.RunFrames(200);
		Assert.All(Enumerable.Range(0, 3), p => Assert.Equal("IIIII", States(m, p)));

		// In auto spin TotalWin's highlight of every winning symbol stays: the lines don't cycle.
		Play.Force("K PA A", "K SH A", "K B A", "J CH SH", "Q K Q");
		bool lines = false;
		m.instructionsManager.instructionCompleteEvent += (g, i) => lines |= i is WinningLines;
		GameBarWindow.instance.OnSpinButtonDown();
		Play.Until(() => lines, "the auto spin's lines");
		Assert.True(m.stateMachine.HasState("AUTO_SPIN"));
		Assert.Equal("WWWII", States(m, 0));
		Assert.Equal("WWWII", States(m, 2));
		EngineHost.RunFrames(100);
		Assert.Equal("WWWII", States(m, 0));
		Assert.Equal("WWWII", States(m, 2));
	}

	[Fact]
	public void StickyWildsStayOnTheirCellsAcrossSpinsUntilReleased()
	{
		SlotMachine m = Play.Open("pirates");
		GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceWilds = true;
		bool landed = false;
		m.instructionsManager.instructionCompleteEvent += (g, i) => landed |= i is ReelStops;
		GameBarWindow.instance.Spin();
		Play.Until(() => landed, "the wild");
		GlobalFlags.instance.spinForceWilds = false;
		SymbolCoord cell = m.instructionsManager.GetInstructionOfType<StickyWilds>().data.coordinates[0].coord;
		SlotMachineSymbol wild = m.GetSymbolByGridIndex(cell.reel, cell.pos);
		Vector3 at = wild.transform.position;
		Assert.Equal("W", wild.symbolName);
		// No new wild, scatter or bonus lands, so the release comes on the 3rd spin after the wild's.
		Play.Force("A PA Q", "K PA J", "CH J A", "Q Q A", "K A CH");
		string[][] stops = GlobalFlags.instance.forceServerReelWindow.Select(r => r.reel.ToArray()).ToArray();
		for(int spin = 2; spin <= 5; spin++)
		{
			// Spin 2 is pressed during the 2 s pause that shows the new wild.
			EngineHost.RunFrames(10);
			GameBarWindow.instance.Spin();
			Play.Until(() => m.reels[cell.reel].isSpinning, "the reels");
			EngineHost.RunFrames(5);
			// Spins 2 to 4 hold the wild over the spinning reel; the 4th spin's reply released it.
			Assert.Equal(spin <= 4, wild.transform.parent == m.machineGameObject.transform);
			Assert.Equal(spin <= 4, wild.transform.position.y == at.y);
			Play.Until(() => m.stateMachine.currentState.name == "IDLE", "the spin");
			Assert.Equal(spin <= 4, m.GetSymbolByGridIndex(cell.reel, cell.pos) == wild && wild.gameObject.activeSelf);
			stops[cell.reel][cell.pos] = spin <= 4 ? "W" : GlobalFlags.instance.forceServerReelWindow[cell.reel].reel[cell.pos];
			Assert.Equal(stops, Play.Window(m));
		}
	}

	[Fact]
	public void TheSuperStackFadesInOverItsBlockIsHighlightedFadesOutAndIsCleared()
	{
		SlotMachine m = Play.Open("pirates");
		// SH over reels 0 to 2 also wins 10x: the stack shows the total win, TotalWin doesn't again.
		Play.Force("SH SH SH", "SH SH SH", "SH SH SH", "K A A", "J K J");
		bool done = false;
		m.spinCompleteEvent += (s, c) => done = true;
		GameBarWindow.instance.Spin();
		PathologicalGames.PrefabPool pool = null;
		Play.Until(() => m.assetsManager.GetSpawnPool().prefabPools.TryGetValue("SH_3x3", out pool) && pool.spawned.Count == 1, "the stack");
		SpriteRenderer stack = pool.spawned[0].GetComponent<SpriteRenderer>();
		Assert.Same(m.reels[0].transform, stack.transform.parent);
		Assert.True(stack.color.a < 0.2f);
		EngineHost.RunFrames(20);
		Assert.Equal(1f, stack.color.a);
		Assert.NotNull(stack.GetComponent<SlotMachineSymbolDynamicHighlight>());
		Assert.Equal(2, stack.transform.childCount);
		Play.Until(() => stack.color.a < 0.01f, "the fade out");
		Assert.False(done);
		Play.Until(() => done, "the spin");
		Assert.Empty(pool.spawned);
		Assert.Equal(Color.white, stack.color);
		Assert.Null(stack.GetComponent<SlotMachineSymbolDynamicHighlight>());
		Assert.Equal(0, stack.transform.childCount);
		SpecialWinWindow.instance.Close();
		Assert.Empty(SpecialWinWindow.instance.GetComponentsInChildren<WinBox>(true));
	}
}
