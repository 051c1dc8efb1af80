/*
 * Queues game events of mixed priorities in a manager and checks that they run one at a time,
 * highest priority first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GameEventsTests
{
	/// <summary>
	/// A test event that logs its priority when it starts and can finish itself immediately.
	/// </summary>
	class LoggedEvent : GameEvent
	{
		public List<int> log;
		public bool finishAtOnce;

		public override void StartEvent()
		{
			base.StartEvent();
			log.Add(priority);
			if(finishAtOnce) FinishEvent();
		}
	}

	[Fact]
	public void QueuedEventsRunOneAtATimeHighestPriorityFirst()
	{
		Play.NewRun();
		List<int> log = new List<int>();
		List<GameEvent> started = new List<GameEvent>();
		GameEventsManager manager = new GameEventsManager();
		GameObject host = new GameObject("Events");
		Dictionary<int, LoggedEvent> events = new Dictionary<int, LoggedEvent>();
		foreach(int priority in new[] { 1, 5, 3, 4 })
		{
			LoggedEvent e = host.AddComponent<LoggedEvent>();
			e.priority = priority;
			e.log = log;
			e.finishAtOnce = priority == 4;
			e.startedEvent += started.Add;
			events[priority] = e;
			manager.AddEvent(e);
		}

		manager.RunNextEvent();
		Assert.Equal(new[] { 5 }, log);
		events[5].FinishEvent();
		// 4 finishes as it starts, so 3 follows at once.
		events[5].FinishEvent();
		// The repeated FinishEvent on 5 starts nothing more, so 1 still waits behind 3.
		Assert.Equal(new[] { 5, 4, 3 }, log);
		events[3].FinishEvent();
		Assert.Equal(new[] { 5, 4, 3, 1 }, log);
		Assert.Equal(4, started.Count);
		// Each event started exactly once, and the queue ends empty.
		Assert.Empty(manager.gameEvents);
	}
}
