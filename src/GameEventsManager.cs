/*
 * Runs GameEvents one at a time, highest priority first. AddEvent keeps the list sorted,
 * RunNextEvent removes the head and starts it, and that event's finish runs the next one until the
 * list is empty.
 */
using System.Collections.Generic;

public class GameEventsManager {
	public List<GameEvent> gameEvents = new List<GameEvent>();
	
	public GameEventsManager() {

	}

	public void AddEvent(GameEvent p_gameEvent) {
		gameEvents.Add(p_gameEvent);
		// Sorts in descending priority. List.Sort is not stable, so events with equal priority may
		// not keep the order they were added in.
		gameEvents.Sort(delegate(GameEvent x, GameEvent y) {
			return y.priority.CompareTo(x.priority);
		});
	}

	public void RunNextEvent() {
		if (gameEvents.Count > 0) {
			GameEvent gameEvent = gameEvents[0];
			gameEvents.RemoveAt(0);
			// Subscribing before StartEvent means an event that finishes during StartEvent still
			// starts the next one.
			gameEvent.finishedEvent += OnEventFinished;
			gameEvent.StartEvent();
		}
	}
	
	private void OnEventFinished(GameEvent p_gameEvent) {
		p_gameEvent.finishedEvent -= OnEventFinished;
		RunNextEvent();
	}
}
