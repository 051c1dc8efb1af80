using UnityEngine;

/// <summary>
/// Base of every window: the canvas is shown while open and hidden when closed, while the window's
/// own GameObject stays active so its coroutines keep running. Each open window stacks its name on
/// the WindowsManager state machine.
/// </summary>
public class GenericWindow : MonoBehaviour
{
	public delegate void WindowEventHandler(GenericWindow p_window);

	public event WindowEventHandler openingEvent;
	public event WindowEventHandler openedEvent;
	public event WindowEventHandler closingEvent;
	public event WindowEventHandler closedEvent;

	public Canvas canvas;
	// Scaled in on opening; the canvas's object when not set.
	public GameObject content;
	public float openTweenTime = 0.3f;

	public string lastLink = string.Empty;

	private bool _isOpen = false;
	private int openTweenId = -1;

	public bool isOpen
	{
		get
		{
			return _isOpen;
		}
	}

	public void RaiseOpeningEvent()
	{
		if(openingEvent != null)
		{
			openingEvent(this);
		}
	}

	public void RaiseOpenedEvent()
	{
		if(openedEvent != null)
		{
			openedEvent(this);
		}
	}

	public void RaiseClosingEvent()
	{
		if(closingEvent != null)
		{
			closingEvent(this);
		}
	}

	public void RaiseClosedEvent()
	{
		if(closedEvent != null)
		{
			closedEvent(this);
		}
	}

	public virtual void Awake()
	{
		if(canvas == null)
		{
			canvas = GetComponent<Canvas>();
		}

		if(canvas == null)
		{
			canvas = gameObject.AddComponent<Canvas>();
		}

		if(content == null)
		{
			content = canvas.gameObject;
		}

		canvas.enabled = false;
	}

	public virtual void Start()
	{
	}

	/// <summary>
	/// Called before each opening.
	/// </summary>
	public virtual void Reset()
	{
	}

	/// <summary>
	/// p_link names what opened the window. Opening an open window does nothing.
	/// </summary>
	public virtual void Open(string p_link)
	{
		if(_isOpen)
		{
			return;
		}

		Reset();

		_isOpen = true;
		lastLink = p_link;

		if(WindowsManager.instance != null)
		{
			WindowsManager.instance.stateMachine.StackState(name);
		}

		RaiseOpeningEvent();

		canvas.enabled = true;

		LeanTween.cancel(openTweenId);

		if(openTweenTime > 0f)
		{
			content.transform.localScale = Vector3.zero;
			openTweenId = LeanTween.scale(content, Vector3.one, openTweenTime)
				.setEase(LeanTweenType.easeOutSine)
				.setOnComplete(OnOpenTweenComplete)
				.id;
		}
		else
		{
			content.transform.localScale = Vector3.one;
			RaiseOpenedEvent();
		}
	}

	private void OnOpenTweenComplete()
	{
		// A window closed during its tween does not report opened.
		if(_isOpen)
		{
			RaiseOpenedEvent();
		}
	}

	/// <summary>
	/// p_link names what closed the window. Closing a closed window does nothing.
	/// </summary>
	public virtual void Close(string p_link)
	{
		if(!_isOpen)
		{
			return;
		}

		_isOpen = false;
		lastLink = p_link;

		RaiseClosingEvent();

		LeanTween.cancel(openTweenId);
		content.transform.localScale = Vector3.one;
		canvas.enabled = false;

		if(WindowsManager.instance != null)
		{
			WindowsManager.instance.stateMachine.RemoveState(name);
		}

		RaiseClosedEvent();
	}

	/// <summary>
	/// For UI events (button onClick).
	/// </summary>
	public void Close()
	{
		Close("UI");
	}
}
