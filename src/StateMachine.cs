using System.Collections.Generic;

/// <summary>
/// A stack of named states; the top one is the current state, or defaultState when the stack is
/// empty. Every change of the stack raises stateChangedEvent with the current state before and
/// after it, so listeners that read the whole stack (HasState) stay up to date.
/// </summary>
public class StateMachine
{
	public class State
	{
		public string name;

		public State(string p_name)
		{
			name = p_name;
		}
	}

	public delegate void StateChangedEventHandler(StateMachine p_stateMachine, State p_fromState, State p_toState);
	public event StateChangedEventHandler stateChangedEvent;
	public void RaiseStateChangedEvent(State p_fromState, State p_toState)
	{
		if(stateChangedEvent != null)
		{
			stateChangedEvent(this, p_fromState, p_toState);
		}
	}

	private string _defaultState = string.Empty;
	private State defaultStateObject = new State(string.Empty);
	private List<State> states = new List<State>();

	public string defaultState
	{
		get { return _defaultState; }
		set
		{
			_defaultState = value;
			defaultStateObject = new State(value);
		}
	}

	public State currentState
	{
		get
		{
			return states.Count > 0 ? states[states.Count - 1] : defaultStateObject;
		}
	}

	public void StackState(string p_name)
	{
		State fromState = currentState;
		states.Add(new State(p_name));
		RaiseStateChangedEvent(fromState, currentState);
	}

	/// <summary>
	/// Removes every entry named p_name, wherever it is in the stack.
	/// </summary>
	public void RemoveState(string p_name)
	{
		State fromState = currentState;
		if(states.RemoveAll(delegate(State p_state) { return p_state.name == p_name; }) > 0)
		{
			RaiseStateChangedEvent(fromState, currentState);
		}
	}

	/// <summary>
	/// Replaces the current state (stacks it when the stack is empty).
	/// </summary>
	public void ReplaceState(string p_name)
	{
		State fromState = currentState;
		if(states.Count > 0)
		{
			states.RemoveAt(states.Count - 1);
		}
		states.Add(new State(p_name));
		RaiseStateChangedEvent(fromState, currentState);
	}

	public void RemoveAllStates()
	{
		State fromState = currentState;
		if(states.Count > 0)
		{
			states.Clear();
			RaiseStateChangedEvent(fromState, currentState);
		}
	}

	public bool HasState(string p_name)
	{
		return states.Exists(delegate(State p_state) { return p_state.name == p_name; });
	}
}
