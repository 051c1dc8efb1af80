/*
 * Runs one slot machine from loading to spin results. Init creates an instructions manager and
 * starts CoInit, which loads the game's asset bundle (local first, else downloaded with progress
 * sent through loadingEvent), parses Machine.txt, adds plugins, fills this object's fields from
 * the config's "machine" section, builds the prefab and plays the initial instructions. When those
 * first instructions finish, IDLE is stacked and initCompleteEvent fires; later completions raise
 * spinCompleteEvent instead. A spin skips playing instructions, checks state, bet and balance,
 * debits non-free bets locally, sends the spin request and starts the reels; the server reply is
 * held until minimumStopTimeSeconds has passed or Stop forces it, then its instructions play.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlotMachine : MonoBehaviour
{
	/// <summary>
	/// Receives download progress values exactly as the asset bundle download reports them.
	/// </summary>
	public delegate void LoadingEventHandler (float p_progress);
	public event LoadingEventHandler loadingEvent;
	/// <summary>
	/// Each Raise method checks for subscribers first, so raising an event nobody listens to does
	/// nothing.
	/// </summary>
	public void RaiseLoadingEvent (float p_progress)
	{
		if(loadingEvent != null)
		{
			loadingEvent(p_progress);
		}
	}

	/// <summary>
	/// Describes one spin: CoSpin overwrites free from the FREE_SPINS state and stamps
	/// startTimeMilliseconds, and OnSpinResult fills responseTimeMilliseconds.
	/// </summary>
	[Serializable]
	public class SpinConfig
	{
		public int lines;
		public long totalBet;
		public bool auto;
		public bool free;
		public string reel = string.Empty;
		public int startTimeMilliseconds;
		public int responseTimeMilliseconds;
	}
	public SpinConfig lastSpinConfig;

	/// <summary>
	/// Static, so it is shared by every SlotMachine instance and is not persisted, unlike
	/// totalSpinsInLifetime.
	/// </summary>
	public static int totalSpinsInSession = 0;
	/// <summary>
	/// Backed by PlayerPrefs, so each increment reads the stored count and writes it back.
	/// </summary>
	public static int totalSpinsInLifetime
	{
		get
		{
			return PlayerPrefs.GetInt("SlotMachine.totalSpinsInLifetime", 0);
		}

		set
		{
			PlayerPrefs.SetInt("SlotMachine.totalSpinsInLifetime", value);
		}
	}

	/// <summary>
	/// Used only as strings through ToString with stateMachine, and several can be held together,
	/// such as SPINNING with STOP_AVAILABLE, so code tests membership with HasState rather than
	/// comparing one current state.
	/// </summary>
	public enum State
	{
		IDLE,
		SPINNING,
		AUTO_SPIN,
		FREE_SPINS,
		WINNING_ALL,
		WINNING_SERIES,
		FORCE_STOPPING,
		STOP_AVAILABLE,
		SKIPPING
	}

	public delegate void SlotMachineReelEventHandler (SlotMachine p_slotMachine, SlotMachineReel p_reel);
	public event SlotMachineReelEventHandler reelPreStopEvent;
	public void RaiseReelPreStopEvent (SlotMachineReel p_reel)
	{
		if(reelPreStopEvent != null)
		{
			reelPreStopEvent(this, p_reel);
		}
	}


	public event SlotMachineReelEventHandler reelStoppedEvent;
	public void RaiseReelStoppedEvent (SlotMachineReel p_reel)
	{
		if(reelStoppedEvent != null)
		{
			reelStoppedEvent(this, p_reel);
		}
	}

	public delegate void SlotMachineSpinEventHandler (SlotMachine p_slotMachine, SpinConfig p_spinConfig);
	public event SlotMachineSpinEventHandler spinEvent;
	public void RaiseSpinEvent (SpinConfig p_spinConfig)
	{
		if(spinEvent != null)
		{
			spinEvent(this, p_spinConfig);
		}
	}

	public event SlotMachineSpinEventHandler spinCompleteEvent;
	public void RaiseSpinCompleteEvent (SpinConfig p_spinConfig)
	{
		if(spinCompleteEvent != null)
		{
			spinCompleteEvent(this, p_spinConfig);
		}
	}

	public StateMachine stateMachine = new StateMachine();

	public   List<SlotMachineReel> reels = new List<SlotMachineReel>();

	public OutcomeData lastOutcome = new OutcomeData();
	public SlotMachineInstructions.SetBetData betsData = new SlotMachineInstructions.SetBetData();

	/// <summary>
	/// These public fields may be overwritten by the config's "machine" section in CoInit; a JSON
	/// null leaves the default here.
	/// </summary>
	public string reelsName = "BG";
	/// <summary>
	/// Example: spin starts at 10.0 s, the reply arrives at 10.3 s, and with the default of 1 its
	/// instructions start at about 11.0 s unless Stop is called.
	/// </summary>
	public float minimumStopTimeSeconds = 1;
	/// <summary>
	/// Wait between starting each reel in CoSpin; at 0 all reels start in the same frame.
	/// </summary>
	public float delayBetweenReels 		= 0f;
	public float delayBetweenReelStops 	= 0f;
	public TextMesh spinButtonText;


	public Newtonsoft.Json.Linq.JToken machineConfigJson;

	public delegate void SlotMachineEventHandler (SlotMachine p_slotMachine);
	public event SlotMachineEventHandler initCompleteEvent;

	public void RaiseInitCompleteEvent ()
	{
		if(initCompleteEvent != null)
		{
			initCompleteEvent(this);
		}
	}

	public GameObject machineGameObject;

	public GameInstructionsManager instructionsManager;
	public List<SlotMachinePluginBase> plugins = new List<SlotMachinePluginBase>();
	/// <summary>
	/// Real time is used so the minimum stop wait is unaffected by Time.timeScale.
	/// </summary>
	private float spinStartTime;

	public AssetsManager assetsManager = new AssetsManager();

	private JArray lastInstructions;

	public bool isAutoSpinning
	{
		get
		{
			// Derived from the state stack rather than a flag, so it reads true while AUTO_SPIN or
			// FREE_SPINS is on the stack.
			return stateMachine.HasState(State.FREE_SPINS.ToString()) || stateMachine.HasState(State.AUTO_SPIN.ToString());
		}
	}

	public BundlesManager.BundleData bundleData;
	public bool paused;
	public GameData gameData;
	public LobbyGameData lobbyGameData;

	private SlotMachineData slotMachineData;

	private bool isStopping;

	private SlotMachineAudioEngine audioEngine;

	/// <summary>
	/// Set only when the press begins over SpinButton; a spin needs the release to land on
	/// SpinButton as well.
	/// </summary>
	private bool spinButtonDown;

	/// <summary>
	/// A 2D raycast with zero direction returns the collider under the point; the spin goes through
	/// GameBarWindow rather than calling Spin directly.
	/// </summary>
	public void Update ()
	{
		if (Input.GetMouseButtonDown(0))
		{
			Vector2 rayPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			RaycastHit2D hit2D = Physics2D.Raycast(rayPosition, Vector2.zero);
			if (hit2D && hit2D.transform.gameObject.name == "SpinButton")
			{
				spinButtonDown = true;
			}
		}
		if (spinButtonDown && Input.GetMouseButtonUp(0))
		{
			Vector2 rayPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			RaycastHit2D hit2D = Physics2D.Raycast(rayPosition, Vector2.zero);
			if (hit2D && hit2D.transform.gameObject.name == "SpinButton")
			{
				GameBarWindow.instance.Spin();
			}
			spinButtonDown = false;
		}
	}

	/// <summary>
	/// The instructions manager sits on its own GameObject created in Init, so it is not destroyed
	/// with this object and must be removed here.
	/// </summary>
	public void OnDestroy ()
	{
		assetsManager.Clear();

		if(instructionsManager != null)
		{
			DestroyImmediate(instructionsManager.gameObject);
		}
	}

	/// <summary>
	/// CoInit runs as a coroutine on the instructions manager's GameObject, not on this component.
	/// </summary>
	public void Init (GameData p_gameData, LobbyGameData p_lobbyGameData, JArray p_initInstructions, SlotMachineEventHandler p_initCompleteDelegate)
	{
		GameObject instructionsManagerGameObject = new GameObject("GameInstructionsManager");
		instructionsManager = instructionsManagerGameObject.AddComponent<GameInstructionsManager>();
		instructionsManager.Init(this);
		AllInWindow.instance.slotMachine = this;

		lobbyGameData = p_lobbyGameData;

		instructionsManager.StartCoroutine(CoInit(p_gameData, p_initInstructions, p_initCompleteDelegate));
	}

	/// <summary>
	/// If bundle data or Machine.txt is missing the coroutine ends quietly, and initCompleteEvent
	/// is never raised.
	/// </summary>
	public IEnumerator CoInit (GameData p_gameData, JArray p_initInstructions, SlotMachineEventHandler p_initCompleteDelegate)
	{
		gameData = p_gameData;
		
		bundleData = BundlesManager.instance.GetBundleDataByGameId(p_gameData.id);
		
		if(bundleData == null)
		{
		 	yield break;
		}
		assetsManager.Init(bundleData, "slotmachine");
		// A download is attempted only when no local bundle loaded.
		yield return assetsManager.LoadLocalAssetBundle(bundleData);

		if(assetsManager.assetBundle == null)
		{
			yield return assetsManager.DownloadAssetBundle
			(
				bundleData,
				delegate(AssetBundle p_assetBundle)
				{
		 			ComDataManager.main.GetDataObject<LobbyData>().Commit();
				},
				delegate (float p_progress) { RaiseLoadingEvent(p_progress); }
			);
		}

		TextAsset machineConfigTextAsset = assetsManager.GetAsset<TextAsset>("Machine.txt");

		if(machineConfigTextAsset == null)
		{
			yield break;
		}
		
		if(machineConfigTextAsset != null)
		{
			machineConfigJson = Newtonsoft.Json.Linq.JToken.Parse(machineConfigTextAsset.text);
		}
		
		// Run manual machine custom instructions
		Newtonsoft.Json.Linq.JArray customInstructionsJson = (Newtonsoft.Json.Linq.JArray)machineConfigJson["customInstructions"];

		if(customInstructionsJson == null)
		{
			customInstructionsJson = new JArray();
		}

		// Add debug
		if(GlobalFlags.isDebug)
		{
			JObject debugJson = new JObject();
			debugJson.Add("type", "DebugSymbols");
			customInstructionsJson.Add(debugJson);
		}
		
		instructionsManager.SetStaticInstructions(customInstructionsJson);

		// Add Plugins
		if(machineConfigJson["plugins"] != null)
		{
			// Each plugin "id" is resolved with Type.GetType; an unknown name yields null,
			// IsAssignableFrom(null) is false, and the entry is skipped. Valid plugins become
			// components on this GameObject.
			foreach(JObject pluginJson in machineConfigJson["plugins"])
			{
				string classId = (string)pluginJson["id"];
				Type classType = Type.GetType(classId);

				if(typeof(SlotMachinePluginBase).IsAssignableFrom(classType))
				{
					SlotMachinePluginBase plugin = (SlotMachinePluginBase)gameObject.AddComponent(classType);
					plugin.Init(this);
					plugins.Add(plugin);
				}
			}
		}
		
		JsonSerializer serializer = new JsonSerializer();
		serializer.NullValueHandling = NullValueHandling.Ignore;
		// Populate writes matching public fields of this object, and NullValueHandling.Ignore
		// keeps JSON nulls from clearing them.
		serializer.Populate(machineConfigJson["machine"].CreateReader(), this);

		GameObject machinePrefabAsset 	= assetsManager.GetAsset<GameObject>("Machine.prefab");
		if(machinePrefabAsset != null)
		{
			machineGameObject 					= GameObject.Instantiate(machinePrefabAsset);
			machineGameObject.transform.parent 	= transform;
			machineGameObject.transform.localPosition = Vector3.zero;
			
			// GameObject.Find searches the whole scene by name, not only the new machine.
			GameObject spinButtonTextGameObject = GameObject.Find("SpinButtonText");
			if(spinButtonTextGameObject != null)
			{
				spinButtonText = spinButtonTextGameObject.GetComponent<TextMesh>();
			}

			// Print out the init
			instructionsManager.PlayInstructions(p_initInstructions, true);

			// Subscribed only when the prefab exists, so without it the machine never reaches IDLE
			// or raises initCompleteEvent.
			instructionsManager.instructionsCompleteEvent += FirstInstructionsComplete;
		}

		// Setup payouts
		PayTableWindow.instance.Init(this);

		audioEngine = gameObject.AddComponent<SlotMachineAudioEngine>();
		audioEngine.Init(this);

		// The PlayerPrefs flag makes this first-entry analytics event fire once per device, not
		// once per game.
		if (PlayerPrefs.GetInt("SlotMachine.enterMachineFirstTime", 0) == 0)
		{
			Dictionary<string, string> eventParams = new Dictionary<string, string>();
			eventParams.Add("game", p_gameData.id);
			eventParams.Add("game_name", p_gameData.name);
			AppsFlyer.trackRichEvent("enter_machine_first_time", eventParams);
			PlayerPrefs.SetInt("SlotMachine.enterMachineFirstTime", 1);
		}

		Transform payTableTransform = transform.FindDeepBreadthFirst("PayTable");
		if(payTableTransform != null)
		{
			SlotMachinePayTable slotMachinePayTable = payTableTransform.gameObject.AddComponent<SlotMachinePayTable>();
			slotMachinePayTable.Init(this);
		}
	}

	/// <summary>
	/// One-shot handler: it swaps itself for OnInstructionsComplete, so every later completion is
	/// treated as the end of a spin.
	/// </summary>
	private void FirstInstructionsComplete (GameInstructionsManager p_instructionsManager)
	{
		instructionsManager.instructionsCompleteEvent -= FirstInstructionsComplete;
		instructionsManager.instructionsCompleteEvent += OnInstructionsComplete;
		GameBarWindow.instance.Init(this);
		
		stateMachine.StackState(State.IDLE.ToString());
		RaiseInitCompleteEvent();
	}

	/// <summary>
	/// Called when the instructions for the lastest spin have completed.
	/// </summary>
	/// <param name="p_instructionsManager">P instructions manager.</param>
	private void OnInstructionsComplete(GameInstructionsManager p_instructionsManager)
	{
		// Clears the stop-related states so the next spin's result is not released early by a
		// stale stop.
		stateMachine.RemoveState(State.FORCE_STOPPING.ToString());
		stateMachine.RemoveState(State.STOP_AVAILABLE.ToString());

		RaiseSpinCompleteEvent(lastSpinConfig);
	}

	public void Spin(SpinConfig p_spinConfig)
	{
		StartCoroutine(CoSpin(p_spinConfig));
	}

	/// <summary>
	/// Order matters: wait a frame, bail if paused or a skip is already running, skip current
	/// instructions, and only then test SPINNING. Pressing spin during a win presentation skips it
	/// and spins; if SPINNING is still held after the skip, no new spin starts.
	/// </summary>
	public IEnumerator CoSpin (SpinConfig p_spinConfig)
	{
		// Wait one frame in case we need to skip in current frame
		yield return new WaitForEndOfFrame();

		if (paused)
		{
			yield break;
		}
		if(stateMachine.HasState(State.SKIPPING.ToString()))
		{
			yield break;
		}

		stateMachine.StackState(State.SKIPPING.ToString());
		yield return instructionsManager.CoSkipInstructions();
		stateMachine.RemoveState(State.SKIPPING.ToString());

		// Cannot spin again until we skip or the reels have stopped
		if(stateMachine.HasState(State.SPINNING.ToString()))
		{
			yield break;
		}

		if(p_spinConfig.totalBet == 0)
		{
			yield break;
		}
		
		p_spinConfig.startTimeMilliseconds = Tools.CurrentUnixTimestampMilliseconds();
		// The caller's value is ignored; a spin is free exactly when FREE_SPINS is held.
		p_spinConfig.free = stateMachine.HasState(State.FREE_SPINS.ToString());

		// On insufficient balance every state, including AUTO_SPIN, is dropped and only IDLE is
		// stacked, which ends auto spinning.
		if(!p_spinConfig.free && AccountManager.main.accountData.balance < p_spinConfig.totalBet)
		{
			DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_SlotMachine_Spin_NoMoney", null);
			stateMachine.RemoveAllStates();
			stateMachine.StackState(State.IDLE.ToString());
			yield break;
		}
		
		// Stored before the request so OnInstructionsComplete and OnSpinResult can refer to it.
		lastSpinConfig = p_spinConfig;

		// Drops a FORCE_STOPPING left from the last spin so the new result waits the full minimum
		// time.
		stateMachine.RemoveState(State.FORCE_STOPPING.ToString());

		GameBarWindow.instance.winBox.outcomeValueText.text = string.Empty;
		instructionsManager.ClearInstructions();
		
		stateMachine.StackState(State.SPINNING.ToString());
		
		spinStartTime = Time.realtimeSinceStartup;

		ComManager.RequestConfig config = new ComManager.RequestConfig();
		Dictionary<string, object> configDict = new Dictionary<string, object>
		{
			{ "reelsName",  	reelsName },
			{ "numLines", 		p_spinConfig.lines },
			{ "totalBet", 		p_spinConfig.totalBet },
			{ "isMaxBet", 		p_spinConfig.totalBet == betsData.maxBet },
			{ "isAutoSpin", 	p_spinConfig.auto }
		};

		if(!p_spinConfig.free)
		{
			// The bet is debited before the server answers. XP rises by the bet and is capped: xp
			// 900, xpForNextLevel 1000, bet 250 gives 1000.
			AccountManager.main.accountData.balance -= p_spinConfig.totalBet;
			AccountManager.main.accountData.xp += p_spinConfig.totalBet;
			if(AccountManager.main.accountData.xp > AccountManager.main.accountData.xpForNextLevel)
			{
				AccountManager.main.accountData.xp = AccountManager.main.accountData.xpForNextLevel;
			}
			AccountManager.main.accountData.Commit();
		}
		// Set on every spin, free or not.
		AccountManager.main.accountData.lockDataChangedEvent = true;

		// The window force takes precedence; reel stops are sent only when no window is set.
		if(GlobalFlags.instance.useSpinForces)
		{
			Dictionary<string, object> forceDict = new Dictionary<string, object>
			{
				{ "win", 		GlobalFlags.instance.spinForceWin },
				{ "bigWin", 	GlobalFlags.instance.spinForceBigWin },
				{ "megaWin", 	GlobalFlags.instance.spinForceMegaWin },
				{ "freeSpins", 	GlobalFlags.instance.spinForceFreeSpins },
				{ "wild", 		GlobalFlags.instance.spinForceWilds },
				{ "bonus", 		GlobalFlags.instance.spinForceBonus }
			};
			configDict.Add("force", forceDict);

			if(GlobalFlags.instance.forceServerReelWindow.Count > 0)
			{
				forceDict.Add("window", GlobalFlags.instance.forceServerReelWindowAsDictionary);
			}
			else if(GlobalFlags.instance.forceServerReelStops.Count > 0)
			{
				forceDict.Add("reelStops", GlobalFlags.instance.forceServerReelStops);
			}
		}

		config.requestBodyDictionary = configDict;
		// The spin config travels as the tag so OnSpinResult can recover it.
		config.afterHandlersDelegate = OnSpinResult;
		config.tag = p_spinConfig;

		ComManager.main.SendRequest("games/" + gameData.id + "/actions/spin", config);

		//. Events
		RaiseSpinEvent (p_spinConfig);

		for (int i = 0; i < reels.Count; i++)
		{
			reels[i].Spin();

			if(delayBetweenReels > 0f)
			{
				yield return new WaitForSeconds(delayBetweenReels);
			}
		}

		// Counters advance only after every reel has been started, including any delays between
		// them.
		totalSpinsInLifetime++;
		totalSpinsInSession++;

		if(!p_spinConfig.free)
		{
			TopBarWindow.instance.xpParticles.Stop(true);
			TopBarWindow.instance.xpParticles.Play(true);
			TopBarWindow.instance.ShakePiggyBank(2f, null);
			LeanTween.scale(TopBarWindow.instance.piggyBankButton, Vector3.one * 1.2f, 1f)
				.setEase(LeanTweenType.easeInOutSine)
				.setLoopType(LeanTweenType.pingPong)
				.setLoopCount(2)
				.setDelay(1f);
		}
	}

	private void OnSpinResult (JToken p_data, ComManager.RequestConfig p_requestConfig)
	{
		// Unity's overloaded equality makes this true once the object was destroyed while the
		// request was in flight.
		if(this == null)
		{
			return;
		}

		if(gameObject == null)
		{
			return;
		}

		// Measured against the config stored at spin time, before lastSpinConfig is set from the
		// request tag.
		lastSpinConfig.responseTimeMilliseconds = Tools.CurrentUnixTimestampMilliseconds() - lastSpinConfig.startTimeMilliseconds;
		lastSpinConfig = (SpinConfig)p_requestConfig.tag;

		// The result coroutine runs on the instructions manager's GameObject, not on this
		// component.
		instructionsManager.StartCoroutine(CoOnSpinResult(p_data, p_requestConfig));
	}

	private IEnumerator CoOnSpinResult (JToken p_data, ComManager.RequestConfig p_requestConfig)
	{
		// Marks that the result has arrived and a stop can take effect.
		stateMachine.StackState(State.STOP_AVAILABLE.ToString());

		lastInstructions = (JArray)p_data["instructions"];

		// Polls once per frame until the minimum time has passed or Stop stacks FORCE_STOPPING.
		while (Time.realtimeSinceStartup - spinStartTime <= minimumStopTimeSeconds && !stateMachine.HasState(State.FORCE_STOPPING.ToString()))
		{
			yield return new WaitForEndOfFrame();
		}

		// Continue with instructions
		instructionsManager.PlayInstructions(lastInstructions);
	}
	
	/// <summary>
	/// Removing AUTO_SPIN ends auto spinning, and FORCE_STOPPING is stacked at most once; it lets
	/// the wait in CoOnSpinResult end early.
	/// </summary>
	public void Stop()
	{
		stateMachine.RemoveState(State.STOP_AVAILABLE.ToString());
		stateMachine.RemoveState(State.AUTO_SPIN.ToString());

		if (!(stateMachine.HasState(State.FORCE_STOPPING.ToString())))
		{
			stateMachine.StackState(State.FORCE_STOPPING.ToString());
		}
	}

	/// <summary>
	/// p_reel indexes reels, so an out-of-range value throws from the List indexer; p_inReel is
	/// passed to that reel.
	/// </summary>
	public SlotMachineSymbol GetSymbolByGridIndex (int p_reel, int p_inReel)
	{
		return reels[p_reel].GetSymbolByGridIndex(p_inReel);
	}
}
