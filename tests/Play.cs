using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the start does: one game server stand-in for the run, and for each test a
/// fresh app run (statics back to their first values, a new device folder), the scene of example/
/// booted to the lobby.
/// </summary>
public static class Play
{
	public static readonly GameServer.Server server = GameServer.Server.Start(Scene.ConfigPort());
	static readonly List<KeyValuePair<FieldInfo, object>> statics = new List<KeyValuePair<FieldInfo, object>>();
	static readonly List<ICollection> emptyCollections = new List<ICollection>();

	static Play()
	{
		foreach(Assembly assembly in new Assembly[] { typeof(Core).Assembly, typeof(LeanTween).Assembly })
		{
			foreach(Type type in assembly.GetTypes())
			{
				if(type.ContainsGenericParameters || type.Namespace == "UnityEngine" || type.Namespace == "UnityEngine.UI" || type.IsEnum)
				{
					continue;
				}
				foreach(FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(field.IsLiteral)
					{
						continue;
					}
					object value = field.GetValue(null);
					if(value is ICollection collection && collection.Count == 0 && (value is IList || value is IDictionary))
					{
						emptyCollections.Add(collection);
					}
					if(!field.IsInitOnly)
					{
						statics.Add(new KeyValuePair<FieldInfo, object>(field, value));
					}
				}
			}
		}
	}

	/// <summary>A new app run: the engine's scene, the game's statics and (unless kept) the device's data start anew.</summary>
	public static void NewRun(bool p_keepDevice = false)
	{
		EngineHost.Reset();
		foreach(KeyValuePair<FieldInfo, object> pair in statics)
		{
			pair.Key.SetValue(null, pair.Value);
		}
		foreach(ICollection collection in emptyCollections)
		{
			if(collection is IList list) list.Clear(); else ((IDictionary)collection).Clear();
		}
		Facebook.Unity.FB.Reset();
		Application.version = "1.0.0";
		server.minimumClientVersion = "1.0.0";
		server.random = new System.Random(1);
		Application.persistentDataPath = p_keepDevice ? Application.persistentDataPath : Directory.CreateTempSubdirectory("slots-test").FullName;
		Scene.Build();
	}

	public static void Until(Func<bool> p_condition, string p_what, int p_maxFrames = 20000)
	{
		Assert.True(EngineHost.RunUntil(p_condition, p_maxFrames), "timed out waiting for " + p_what);
	}

	/// <summary>Boots to the lobby, answering the Facebook connect offer (cancelled) when it shows.</summary>
	public static void Boot(bool p_keepDevice = false)
	{
		NewRun(p_keepDevice);
		AppLoadingWindow loading = AppLoadingWindow.instance;
		Until(() => loading.numActions > 0 && loading.currentStepId >= loading.numActions, "the loading steps");
		if(loading.facebookConnectPopup.activeSelf)
		{
			loading.ConnectToFacebook();
		}
		Until(() => LobbyWindow.instance.isOpen, "the lobby");
	}

	/// <summary>Boots and opens a game from the lobby, as its button does, until the game bar is ready.</summary>
	public static SlotMachine Open(string p_gameId)
	{
		Boot();
		LobbyWindow.instance.OpenGame(p_gameId);
		Until(() => GameBarWindow.instance.isOpen, "the game " + p_gameId);
		return LobbyWindow.instance.slotMachine;
	}

	/// <summary>Runs frames until the machine reports its next spin complete.</summary>
	public static void UntilSpinComplete(SlotMachine p_machine, Action p_start)
	{
		bool done = false;
		SlotMachine.SlotMachineSpinEventHandler handler = delegate { done = true; };
		p_machine.spinCompleteEvent += handler;
		p_start();
		Until(() => done, "the spin");
		p_machine.spinCompleteEvent -= handler;
	}

	/// <summary>Asks the server for this window, reel by reel, top row first.</summary>
	public static void Force(params string[] p_reels)
	{
		GlobalFlags.instance.useSpinForces = true;
		GlobalFlags.instance.forceServerReelWindow = p_reels.Select(r => new GlobalFlags.Reel { reel = r.Split(' ').ToList() }).ToList();
	}

	public static void Spin(SlotMachine p_machine)
	{
		UntilSpinComplete(p_machine, GameBarWindow.instance.Spin);
	}

	/// <summary>The symbols in view, reel by reel, top row first.</summary>
	public static string[][] Window(SlotMachine p_machine)
	{
		return p_machine.reels.ConvertAll(r => new string[] { r.GetSymbolByGridIndex(0).symbolName, r.GetSymbolByGridIndex(1).symbolName, r.GetSymbolByGridIndex(2).symbolName }).ToArray();
	}
}
