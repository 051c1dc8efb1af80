using UnityEngine;

/// <summary>
/// Holds the windows' state machine: each open window stacks its name, and game flows such as the
/// bonus game stack their own states.
/// </summary>
public class WindowsManager : MonoBehaviour
{
	private static WindowsManager _instance;

	public StateMachine stateMachine = new StateMachine();

	public WindowsManager()
	{
		_instance = this;
	}

	public static WindowsManager instance
	{
		get
		{
			return _instance;
		}
	}
}
