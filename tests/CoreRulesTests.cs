/*
 * Checks three core rules: the state machine's stack and its change events, the account data's
 * locked change event, and the clamping of the loading window's step and progress.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreRulesTests
{
	[Fact]
	public void StateMachineStacksRemovesReplacesFallsBackToItsDefaultAndReportsFromTo()
	{
		Play.NewRun();
		StateMachine machine = new StateMachine { defaultState = "IDLE" };
		List<string> changes = new List<string>();
		machine.stateChangedEvent += (m, from, to) => changes.Add(from.name + ">" + to.name);
		// A fresh machine already reports its default state, and no event fires for it, so the
		// first recorded change is IDLE>A.
		Assert.Equal("IDLE", machine.currentState.name);

		machine.StackState("A");
		machine.StackState("B");
		machine.StackState("A");
		// Removing A drops both copies from the stack but reports a single change, A>B. The later
		// removal of the absent X reports nothing.
		machine.RemoveState("A");
		Assert.Equal("B", machine.currentState.name);
		Assert.False(machine.HasState("A"));
		machine.RemoveState("X");
		machine.ReplaceState("C");
		Assert.False(machine.HasState("B"));
		// The first call falls back to the default and reports C>IDLE. The second call finds
		// nothing to remove and reports nothing.
		machine.RemoveAllStates();
		machine.RemoveAllStates();
		Assert.Equal("IDLE", machine.currentState.name);
		machine.ReplaceState("D");
		Assert.Equal(new[] { "IDLE>A", "A>B", "B>A", "A>B", "B>C", "C>IDLE", "IDLE>D" }, changes);
	}

	[Fact]
	public void LockedAccountDataHoldsItsEventUntilReleased()
	{
		Play.Open("pirates");
		GlobalFlags.instance.useSpinForces = GlobalFlags.instance.spinForceBigWin = true;
		AccountData data = AccountManager.main.accountData;
		long bet = GameBarWindow.instance.currentBet, before = data.balance;
		GameBarWindow.instance.Spin();
		Play.Until(() => SpecialWinWindow.instance.isOpen, "the special win");
		long balance = Play.server.accounts.Last().balance;
		Assert.Equal(balance, data.balance);
		Assert.True(balance > before);
		// The spin's reply is held: the top bar still shows the bet taken.
		Assert.Equal(Tools.FormatCurrency(before - bet), TopBarWindow.instance.balanceText.text);
		SpecialWinWindow.instance.Close();
		Play.Until(() => TopBarWindow.instance.balanceText.text == Tools.FormatCurrency(balance), "the released balance");

		int heard = 0;
		ComDataManager.main.GetDataObject<AccountData>().dataChangedEvent += d => heard++;
		data.lockDataChangedEvent = true;
		data.Commit();
		data.Commit();
		// Both commits are held while the event is locked.
		Assert.Equal(0, heard);
		data.lockDataChangedEvent = false;
		data.lockDataChangedEvent = false;
		// Releasing the lock fires the held event once, however many commits were held and however
		// many times false is set.
		Assert.Equal(1, heard);
		data.Commit();
		Assert.Equal(2, heard);
	}

	[Fact]
	public void LoadingProgressFollowsTheStepsAndTheStepIdIsClamped()
	{
		Play.NewRun();
		AppLoadingWindow loading = AppLoadingWindow.instance;
		// No steps yet: nothing moves.
		loading.currentStepId = 3;
		Assert.Equal(0, loading.currentStepId);
		Assert.Equal(0f, loading.progressBar.progress);

		HashSet<(int, float)> seen = new HashSet<(int, float)>();
		Play.Until(() =>
		{
			seen.Add((loading.currentStepId, loading.progressBar.progress));
			return loading.numActions > 0 && loading.currentStepId >= loading.numActions;
		}, "the loading steps");
		// Progress is the step divided by the 8 steps, so step 2 gives 0.25. Because the set keeps
		// only distinct (step, progress) pairs, 8 or 9 of them were observed.
		Assert.All(seen, s => Assert.Equal(s.Item1 / 8f, s.Item2));
		Assert.InRange(seen.Count, 8, 9);

		loading.currentStepId = 12;
		// Step ids past the last one are clamped to the step count.
		Assert.Equal(8, loading.currentStepId);
		loading.currentStepId = 2;
		Assert.Equal(0.25f, loading.progressBar.progress);
		// The fill reaches the new progress only over several frames, so the test polls for it.
		Play.Until(() => loading.progressBar.fill.fillAmount == 0.25f, "the bar's fill");
	}
}
