using UnityEngine;

/// <summary>
/// Base for queued game events: StartEvent and FinishEvent raise the started and finished events.
/// An override must still lead to RaiseFinishedEvent, or GameEventsManager never moves on, and
/// priority sets the order in that queue.
/// </summary>
public abstract class GameEvent : MonoBehaviour {
	public delegate void EventHandler(GameEvent p_gameEvent);
	public event EventHandler startedEvent;
	public event EventHandler finishedEvent;
	public int priority = 0;

	public void RaiseStartedEvent() {
		if (startedEvent != null) {
			startedEvent(this);
		}
	}
	
	public void RaiseFinishedEvent() {
		if (finishedEvent != null) {
			finishedEvent(this);
		}
	}
	
	public virtual void StartEvent() {
		RaiseStartedEvent();
	}
	
	public virtual void FinishEvent() {
		RaiseFinishedEvent();
	}
}
