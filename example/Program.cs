// The start: runs the game server stand-in and the scene, boots to the lobby, opens a game and spins.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	static void Run(Func<bool> p_condition, string p_what)
	{
		if(!EngineHost.RunUntil(p_condition, 20000))
		{
			throw new TimeoutException(p_what);
		}
	}

	public static void Main(string[] p_args)
	{
		string gameId = p_args.Length > 0 ? p_args[0] : "pirates";
		GameServer.Server server = GameServer.Server.Start(Scene.ConfigPort());

		Scene.Build();
		AppLoadingWindow loading = AppLoadingWindow.instance;
		Run(() => loading.numActions > 0 && loading.currentStepId >= loading.numActions, "loading");
		Console.WriteLine("Loaded: balance " + AccountManager.main.accountData.balance + ", games " + string.Join(", ", LobbyWindow.instance.games.Select(g => g.id)));
		if(loading.facebookConnectPopup.activeSelf)
		{
			// The Facebook connect offer: the player answers it.
			AppLoadingWindow.instance.ConnectToFacebook();
			Run(() => LobbyWindow.instance.isOpen, "lobby");
		}

		LobbyWindow.instance.OpenGame(gameId);
		Run(() => GameBarWindow.instance.isOpen, "open " + gameId);
		SlotMachine machine = LobbyWindow.instance.slotMachine;
		Transform pick = machine.transform.FindDeepBreadthFirst("PopupX_Off");
		if(machine.paused && pick != null)
		{
			// TicTacToe waits for the player's pick of X or O.
			Input.PressMouse(pick.position);
			EngineHost.Step();
			Input.ReleaseMouse();
			Run(() => !machine.paused, "the pick");
		}
		GameBarWindow.instance.RaiseBet();
		Console.WriteLine("Opened " + gameId + ", bet " + GameBarWindow.instance.currentBet);

		for(int i = 0; i < 3; i++)
		{
			bool done = false;
			SlotMachine.SlotMachineSpinEventHandler onComplete = (m, c) => done = true;
			machine.spinCompleteEvent += onComplete;
			GameBarWindow.instance.Spin();
			Run(() => done, "spin");
			machine.spinCompleteEvent -= onComplete;
			SpecialWinWindow special = SpecialWinWindow.instance;
			if(special != null && special.isOpen)
			{
				// A special win covers the game bar: the player collects it as the button does.
				Run(() => special.collectButton.activeSelf, "the collect button");
				special.Close();
				Run(() => !special.isOpen, "the special win's close");
			}
			Console.WriteLine("Spin " + (i + 1) + ": balance " + AccountManager.main.accountData.balance + ", reels " +
				string.Join(" | ", machine.reels.Select(r => string.Join(" ", Enumerable.Range(0, r.numSymbols).Select(p => r.GetSymbolByGridIndex(p).symbolName)))));
		}
		server.Stop();
	}
}
