using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Lists the games of the lobby data and opens the chosen one: the game's data comes from the
/// server, then a new SlotMachine is created under Core's game canvas and initialised.
/// </summary>
public class LobbyWindow : GenericWindow
{
	private static LobbyWindow _instance;

	public List<LobbyGameData> games = new List<LobbyGameData>();

	// The machine opened last.
	public SlotMachine slotMachine;

	private bool _isReady = false;

	public LobbyWindow() : base()
	{
		_instance = this;
	}

	public static LobbyWindow instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// True once the lobby data came from the server.
	/// </summary>
	public bool isReady
	{
		get
		{
			return _isReady;
		}
	}

	public override void Awake()
	{
		base.Awake();

		ComDataManager.main.ListenTo<LobbyData>("lobby").dataChangedEvent += OnLobbyDataChanged;
		// The bundles of the games come with the lobby: their listener must be there first.
		BundlesManager bundlesManager = BundlesManager.instance;
	}

	private void OnLobbyDataChanged(LobbyData p_data)
	{
		games.Clear();

		if(p_data.games != null)
		{
			games.AddRange(p_data.games);
		}

		_isReady = true;
	}

	/// <summary>
	/// Lobby button handler.
	/// </summary>
	public void OpenGame(string p_gameId)
	{
		ComManager.main.SendRequest("games/" + p_gameId, new ComManager.RequestConfig()
		{
			requestType = ComManager.RequestConfig.RequestType.GET,
			afterHandlersDelegate = OnGotGame,
		});
	}

	private void OnGotGame(JToken p_responseData, ComManager.RequestConfig p_config)
	{
		if(p_responseData == null || p_responseData["game"] == null || p_responseData["game"].Type != JTokenType.Object)
		{
			Debug.Log("LobbyWindow.OnGotGame: no game in the reply to " + p_config.function);
			return;
		}

		GameData gameData = new GameData();
		gameData.Populate(p_responseData["game"]);

		LobbyGameData lobbyGameData = games.Find(delegate(LobbyGameData p_game) { return p_game.id == gameData.id; });

		JArray initInstructions = p_responseData["instructions"] as JArray;
		if(initInstructions == null)
		{
			initInstructions = new JArray();
		}

		// Destroyed at once so its assets are cleared before the new machine loads its own.
		if(slotMachine != null)
		{
			DestroyImmediate(slotMachine.gameObject);
		}

		GameObject slotMachineGameObject = new GameObject("SlotMachine_" + gameData.id);
		if(Core.instance != null && Core.instance.gameCanvas != null)
		{
			slotMachineGameObject.transform.parent = Core.instance.gameCanvas;
			slotMachineGameObject.transform.localPosition = Vector3.zero;
		}

		slotMachine = slotMachineGameObject.AddComponent<SlotMachine>();
		// The machine raises initCompleteEvent; the same handler also goes to Init as its delegate,
		// and a second call changes nothing as the windows are then in place.
		slotMachine.initCompleteEvent += OnSlotMachineInitComplete;
		slotMachine.Init(gameData, lobbyGameData, initInstructions, OnSlotMachineInitComplete);
	}

	private void OnSlotMachineInitComplete(SlotMachine p_slotMachine)
	{
		p_slotMachine.initCompleteEvent -= OnSlotMachineInitComplete;

		if(p_slotMachine != slotMachine)
		{
			return;
		}

		Close("LobbyWindow_GameOpened");
		GameBarWindow.instance.Open("LobbyWindow_GameOpened");
		TopBarWindow.instance.Open("LobbyWindow_GameOpened");
	}
}
