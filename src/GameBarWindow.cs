/*
 * Controls for one slot machine: bet selection, spin, auto-spin, stop and the all-in shortcut.
 * Init binds the bar to a SlotMachine and subscribes to its bet data, state machine and
 * spin-complete events. The bet is an index into betsData.available. The currentBetIndex setter
 * clamps it, updates the label and max-bet sprite, refreshes the buttons and raises
 * betChangedEvent. Several handlers assign the index to itself to re-clamp it against changed
 * data. State changes pick the visible spin button, and finished spins chain the next one while
 * free-spin or auto-spin states remain.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameBarWindow : GenericWindow
{
	public delegate void GameBarWindowEventHandler(GameBarWindow p_gameBarWindow);

	public WinBox winBox;

	public Text betValueText;
	public Button betUpButton;
	public Button betDownButton;
	public Button maxBetButton;
	public Button allInButton;
	public Sprite maxBetButtonMaxSprite;
	public Sprite maxBetButtonNormalSprite;

	public Button spinButton;
	public Button spinStopButton;
	public FreeSpinButton freeSpinButton;
	public FreeSpinButton freeSpinStopButton;
	public Button autoSpinButton;
	public Button autoSpinStopButton;

	public ParticleSystem autoSpinParticleSystem;

	public GameObject xpProjectilePrefab;
	public GameObject xpImpactPrefab;

	private SlotMachine slotMachine;
	/// <summary>
	/// Holds the last bet amount shown, so the setter can skip redundant UI updates.
	/// </summary>
	private long prevBet = 0;

	private int _currentBetIndex = 0;

	private bool _interactable = false;

	private static GameBarWindow _instance;

	public event GameBarWindowEventHandler betChangedEvent = null;

	public GameBarWindow() 
	{
		_instance = this;
	}

	public void RaiseBetChangedEvent()
	{
		if(betChangedEvent != null)
		{
			betChangedEvent(this);
		}
	}

	/// <summary>
	/// Clamps to 0 through available.Length - 1 and ignores the assignment while no machine is
	/// bound. Updates run only when the resulting bet amount differs from prevBet. Example: with
	/// five bets at index 4, RaiseBet sets 5, which clamps back to 4; the amount is unchanged, so
	/// nothing is redrawn and no event fires.
	/// </summary>
	private int currentBetIndex
	{
		get
		{
			return _currentBetIndex;
		}

		set
		{
			if(slotMachine == null)
			{
				return;
			}

			_currentBetIndex = value;

			if(_currentBetIndex >= slotMachine.betsData.available.Length - 1)
			{
				_currentBetIndex = slotMachine.betsData.available.Length - 1;
			}

			if(_currentBetIndex <= 0)
			{
				_currentBetIndex = 0;
			}

			if(currentBet == prevBet)
			{
				return;
			}

			prevBet = currentBet;
			
			if(slotMachine.betsData.maxBet == slotMachine.betsData.available[_currentBetIndex])
			{
				maxBetButton.image.sprite = maxBetButtonMaxSprite;
			}
			else
			{
				maxBetButton.image.sprite = maxBetButtonNormalSprite;
			}

			betValueText.text = Tools.FormatCurrency(currentBet);

			RefreshInteractivity();

			RaiseBetChangedEvent();
		}
	}

	/// <summary>
	/// Returns 0 when no machine is bound or the index is out of range.
	/// </summary>
	public long currentBet
	{
		get
		{
			if(slotMachine == null)
			{
				return 0;
			}

			if(currentBetIndex >= slotMachine.betsData.available.Length)
			{
				return 0;
			}
			else
			{
				return slotMachine.betsData.available[currentBetIndex];
			}
		}
	}

	/// <summary>
	/// Setting this also toggles the all-in button and re-runs the bet setter and
	/// RefreshInteractivity, both of which read the flag.
	/// </summary>
	public bool interactable
	{
		get
		{
			return _interactable;
		}
		
		set
		{
			_interactable = value;
			allInButton.interactable = value;
			currentBetIndex = currentBetIndex;
			RefreshInteractivity();
		}
	}

	/// <summary>
	/// All-in opens only when the balance covers the first available bet; otherwise the store opens
	/// instead.
	/// </summary>
	public void OnAllInButton()
	{
		if(AccountManager.main.accountData.balance >= slotMachine.betsData.available[0])
		{
			AllInWindow.instance.Open("GameBarWindow_AllInButton");
		}
		else
		{
			StoreWindow.instance.Open("GameBarWindow_AllInButton");
		}
	}

	/// <summary>
	/// Every bet button is disabled while the bar is not interactable. Otherwise raise is disabled
	/// at the last index, lower at index 0, and max-bet when the current bet already equals
	/// betsData.maxBet.
	/// </summary>
	public void RefreshInteractivity()
	{
		if(_currentBetIndex >= slotMachine.betsData.available.Length - 1 || !interactable)
		{
			betUpButton.interactable = false;
		}
		else
		{
			betUpButton.interactable = true;
		}

		if(_currentBetIndex <= 0 || !interactable)
		{
			betDownButton.interactable = false;
		}
		else
		{
			betDownButton.interactable = true;
		}

		if(slotMachine.betsData.maxBet == slotMachine.betsData.available[_currentBetIndex] || !interactable)
		{
			maxBetButton.interactable = false;
		}
		else
		{
			maxBetButton.interactable = true;
		}
	}

	public static GameBarWindow instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Must run before the bar is used, because the bet setter and RefreshInteractivity read
	/// slotMachine. prevBet is zeroed just before the default index is applied, so that assignment
	/// redraws unless the default bet amount is 0.
	/// </summary>
	public void Init(SlotMachine p_slotMachine)
	{
		slotMachine = p_slotMachine;
		slotMachine.betsData.dataChangedEvent += OnBetsDataChanged;
		interactable = true;
		prevBet = 0;
		
		// Register with state changed event //
		slotMachine.stateMachine.stateChangedEvent += OnSlotMachineStateChanged;
		slotMachine.spinCompleteEvent += OnSpinComplete;

		autoSpinParticleSystem.Stop();

		winBox.outcomeValueText.text = string.Empty;

		currentBetIndex = slotMachine.betsData.defaultBetIndex;
	}

	private void OnSpinComplete(SlotMachine p_slotMachine, SlotMachine.SpinConfig p_spinConfig)
	{
		if(p_slotMachine == null)
		{
			return;
		}
		
		StartCoroutine(CoOnSpinComplete());	
	}

	/// <summary>
	/// Half a second after each completed spin, another spin starts with the current bet: marked
	/// free while FREE_SPINS is stacked, otherwise marked auto while AUTO_SPIN is stacked. Plain
	/// spins chain nothing.
	/// </summary>
	private IEnumerator CoOnSpinComplete()
	{
		yield return new WaitForSeconds(0.5f);

		// TRIGGER FREESPINS AGAIN IF IN FREESPIN STATE //
		if(slotMachine.stateMachine.HasState(SlotMachine.State.FREE_SPINS.ToString()))
		{		
			slotMachine.Spin(
				new SlotMachine.SpinConfig
					{
						totalBet = currentBet,
						lines = slotMachine.gameData.numLines,
						reel = slotMachine.reelsName,
						free = true
					}
				);
		}
		// TRIGGER AUTOSPINS AGAIN IF IN AUTOSPIN STATE //
		else if(slotMachine.stateMachine.HasState(SlotMachine.State.AUTO_SPIN.ToString()))
		{
			slotMachine.Spin(
				new SlotMachine.SpinConfig
					{
						totalBet = currentBet,
						lines = slotMachine.gameData.numLines,
						reel = slotMachine.reelsName,
						auto = true
					}
				);
		}	
	}

	/// <summary>
	/// Hides all six spin and stop buttons, then shows exactly one, checking FREE_SPINS, AUTO_SPIN,
	/// SPINNING and then idle in that order. Only the idle branch makes the bet controls
	/// interactable again. Example: AUTO_SPIN with SPINNING and STOP_AVAILABLE shows an enabled
	/// auto-spin stop button.
	/// </summary>
	private void OnSlotMachineStateChanged(StateMachine p_stateMachine, StateMachine.State p_fromState, StateMachine.State p_newState)
	{
		spinButton.gameObject.SetActive(false);
		spinStopButton.gameObject.SetActive(false);
		freeSpinButton.gameObject.SetActive(false);
		freeSpinStopButton.gameObject.SetActive(false);
		autoSpinButton.gameObject.SetActive(false);
		autoSpinStopButton.gameObject.SetActive(false);

		currentBetIndex = currentBetIndex;

		// STATE MUST MATCH AS DEFINED IN SLOTMACHINE.CS -> FREE_SPINS ENUM //
		if(p_stateMachine.HasState(SlotMachine.State.FREE_SPINS.ToString()))
		{
			interactable = false; 
			freeSpinButton.gameObject.SetActive(true);
			freeSpinButton.interactable = !p_stateMachine.HasState(SlotMachine.State.SPINNING.ToString());
		}
		else if(p_stateMachine.HasState(SlotMachine.State.AUTO_SPIN.ToString()))
		{
			if(p_stateMachine.HasState(SlotMachine.State.SPINNING.ToString()) &&
				p_stateMachine.HasState(SlotMachine.State.STOP_AVAILABLE.ToString()))
			{
				interactable = false; 
				autoSpinStopButton.gameObject.SetActive(true);
				autoSpinStopButton.interactable = true;
			}
			else
			{
				interactable = false; 
				autoSpinButton.gameObject.SetActive(true);
				autoSpinButton.interactable = !p_stateMachine.HasState(SlotMachine.State.FORCE_STOPPING.ToString());
			}
		}
		else if(p_stateMachine.HasState(SlotMachine.State.SPINNING.ToString()))
		{
			if(p_stateMachine.HasState(SlotMachine.State.STOP_AVAILABLE.ToString()))
			{
				interactable = false; 
				spinStopButton.gameObject.SetActive(true);
				spinStopButton.interactable = !p_stateMachine.HasState(SlotMachine.State.FORCE_STOPPING.ToString());
			}
			else if(!p_stateMachine.HasState(SlotMachine.State.STOP_AVAILABLE.ToString()))
			{
				interactable = false; 
				spinButton.gameObject.SetActive(true);
				spinButton.interactable = false;
			}
		}
		else
		{
			interactable = true; 
			spinButton.gameObject.SetActive(true);
			spinButton.interactable = !p_stateMachine.HasState(SlotMachine.State.FORCE_STOPPING.ToString());
		}
	}

	public void OnBetsDataChanged(SlotMachineInstructions.SetBetData p_data)
	{
		currentBetIndex = currentBetIndex;
	}

	public override void Start()
	{
		base.Start();
		
		// Looks up the XP button by scene name only when none was assigned.
		if(xpButtonGameObject == null)
		{
			xpButtonGameObject = GameObject.Find("XPButton");
		}
	}
	
	/// <summary>
	/// Ignored while a spin is running; otherwise starts one manual spin with the current bet and
	/// gameData.numLines lines.
	/// </summary>
	public void Spin()
	{
		if(slotMachine.stateMachine.HasState(SlotMachine.State.SPINNING.ToString()))
		{
			return;
		}

		slotMachine.Spin(
			new SlotMachine.SpinConfig
				{
					totalBet = currentBet,
					lines = slotMachine.gameData.numLines,
					reel = slotMachine.reelsName,
					auto = false
				}
			);
	}

	public override void Awake()
	{
		base.Awake();

		// Awake subscribes to account changes and OnDestroy unsubscribes; each change re-runs the
		// bet setter.
		AccountManager.main.accountData.dataChangedEvent += OnAccountDataChanged;
	}

	private void OnDestroy()
	{
		AccountManager.main.accountData.dataChangedEvent -= OnAccountDataChanged;
	}

	private void OnAccountDataChanged(AccountData p_data)
	{
		currentBetIndex = currentBetIndex;
	}

	/// <summary>
	///  MAX RAISE LOWER ///
	/// </summary>

	public void MaxBet()
	{
		if(slotMachine == null)
		{
			return;
		}

		// With an empty bet list nothing changes.
		if(slotMachine.betsData.available.Length > 0)
		{
			currentBetIndex = slotMachine.betsData.available.Length - 1;
		}
	}

	public void RaiseBet()
	{
		currentBetIndex++;
	}
	
	public void LowerBet()
	{
		currentBetIndex--;
	}

	public void OnSpinButtonDown()
	{
		if(slotMachine.stateMachine.HasState(SlotMachine.State.SPINNING.ToString()))
		{
			return;
		}

		spinButtonDown = true;
		autoSpinCoRoutine = StartCoroutine(CoOnSpinButtonDown());
	}

	private bool spinButtonDown = false;
	private bool passAutoSpinTime = false;
	private Coroutine autoSpinCoRoutine = null;
	public GameObject xpButtonGameObject;
	private AudioObject audioObject;

	/// <summary>
	/// The hold must outlast 0.25 s before the charge effect and sound start, then one more second.
	/// If the button is still held at that point, AUTO_SPIN is stacked and an auto spin begins.
	/// </summary>
	private IEnumerator CoOnSpinButtonDown()
	{
		passAutoSpinTime = false;

		yield return new WaitForSeconds(0.25f);

		autoSpinParticleSystem.Play();

		audioObject = AudioController.Play("AutoSpinCharge");
		yield return new WaitForSeconds(1.0f);

		if(spinButtonDown)
		{
			passAutoSpinTime = true;

			autoSpinCoRoutine = null;

			autoSpinParticleSystem.Stop();

			slotMachine.stateMachine.StackState(SlotMachine.State.AUTO_SPIN.ToString());

			slotMachine.Spin(
				new SlotMachine.SpinConfig
					{
						totalBet = currentBet,
						lines = slotMachine.gameData.numLines,
						reel = slotMachine.reelsName,
						auto = true
					}
				);
		}

		spinButtonDown = false;
	}

	/// <summary>
	/// Releasing before the auto-spin point stops the charge and fires one plain spin. After auto
	/// spin has begun, autoSpinCoRoutine is already null, so release only clears the held flag.
	/// </summary>
	public void OnSpinButtonUp()
	{
		if(autoSpinCoRoutine != null)
		{
			autoSpinParticleSystem.Stop();

			if(audioObject != null)
			{
				audioObject.Stop();
			}

			StopCoroutine(autoSpinCoRoutine);
			if(!passAutoSpinTime)
			{
				slotMachine.Spin(
					new SlotMachine.SpinConfig
						{
							totalBet = currentBet,
							lines = slotMachine.gameData.numLines,
							reel = slotMachine.reelsName,
							auto = false
						}
					);
			}
			else
			{
				autoSpinCoRoutine = null;
			}
		}

		spinButtonDown = false;
	}
	

	public void OnStopButtonClicked()
	{
		slotMachine.Stop();
	}
}
