// The start: plays the engine's part by building the scene's objects as the engine would load them.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
	/// <summary>
	/// Parent of every object Build makes; Add and Template fall back to it, so activating this one
	/// object activates the whole scene.
	/// </summary>
	static Transform root;
	/// <summary>
	/// Each component Add creates, plus those added to templates and registered by hand, in
	/// creation order; Build fills every entry before activation.
	/// </summary>
	static List<Component> built = new List<Component>();

	/// <summary>
	/// Creates an object holding one T under p_parent, or under the root when p_parent is null, and
	/// registers T in built so it gets filled.
	/// </summary>
	static T Add<T>(string p_name, Transform p_parent = null) where T : Component
	{
		GameObject gameObject = new GameObject(p_name);
		gameObject.transform.SetParent(p_parent != null ? p_parent : root, false);
		T component = gameObject.AddComponent<T>();
		built.Add(component);
		return component;
	}

	/// <summary>
	/// Makes an inactive object under the root without registering anything; callers add its
	/// components to built themselves when those need filling.
	/// </summary>
	static GameObject Template(string p_name)
	{
		GameObject gameObject = new GameObject(p_name);
		gameObject.transform.SetParent(root, false);
		gameObject.SetActive(false);
		return gameObject;
	}

	/// <summary>
	/// An inactive particle template, not registered in built.
	/// </summary>
	static GameObject Particles(string p_name)
	{
		GameObject gameObject = Template(p_name);
		gameObject.AddComponent<ParticleSystem>();
		return gameObject;
	}

	/// <summary>The port of the settings the game ships (Resources/Config.json beside the build).</summary>
	public static int ConfigPort()
	{
		// Reads the port from Resources/Config.json in the executable's folder, parsing the whole
		// file on every call.
		return (int)JObject.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Config.json")))["port"];
	}

	/// <summary>Builds every object of the scene inactive, sets the inspector references, then activates them.</summary>
	public static void Build()
	{
		// Emptying the list first means a second Build fills only its own components, not the
		// previous scene's.
		built.Clear();
		root = new GameObject("Scene").transform;
		// The root starts inactive so nothing under it activates until the references are set and
		// filled.
		root.gameObject.SetActive(false);

		Camera.main = Add<Camera>("Main Camera");
		Add<GlobalFlags>("GlobalFlags");
		Add<Core>("Core").gameCanvas = Add<Transform>("GameCanvas");
		Add<WindowsManager>("WindowsManager");
		Add<LoaderManager>("LoaderManager");
		GameObject coin = Template("Coin");
		coin.AddComponent<SpriteRenderer>();
		// The coin stays an inactive template; CoinsAnimatorManager instantiates copies of it.
		Add<CoinsAnimatorManager>("CoinsAnimatorManager").coinPrefab = coin;

		EffectsManager effects = Add<EffectsManager>("EffectsManager");
		effects.fallingBillsPrefab = Particles("FallingBills");
		effects.fallingCoinsPrefab = Particles("FallingCoins");
		effects.fireWorksGoldenPrefab = Particles("FireWorksGolden");
		effects.fireSticksPrefab = Particles("FireSticks");
		effects.godRaysPrefab = Particles("GodRays");
		effects.confettiRightPrefab = Particles("ConfettiRight");
		effects.confettiLeftPrefab = Particles("ConfettiLeft");
		// The test effect reuses the FireSticks object instead of building its own.
		effects.testPrefab = effects.fireSticksPrefab;
		// Seven title templates, WinEffectTitle0 to WinEffectTitle6, whose components are
		// registered by hand because Template does not do it.
		for(int i = 0; i < 7; i++)
		{
			GameObject title = Template("WinEffectTitle" + i);
			built.Add(title.AddComponent<WinEffectTitle>());
			effects.winEffectTitlesPrefabs.Add(title);
		}

		AudioCategory sounds = AudioController.NewCategory("Global");
		// Each id gives a one-second clip (44100 mono samples at 44100 Hz) and is used both as the
		// clip name and as its key in the category.
		foreach(string id in new string[] { "ReelStop", "WinMusic", "AutoSpinCharge", "GenericButton", "CountDown3", "CountDown2", "CountDown1", "CountDownGo" })
		{
			AudioController.AddToCategory(sounds, AudioClip.Create(id, 44100, 1, 44100, false), id);
		}

		AppLoadingWindow loading = Add<AppLoadingWindow>("AppLoadingWindow");
		// The progress bar is a child of the loading window's object rather than of the root.
		loading.progressBar = Add<GenericProgressBar>("ProgressBar", loading.transform);
		Add<LobbyWindow>("LobbyWindow");
		Add<TopBarWindow>("TopBarWindow");
		Add<PayTableWindow>("PayTableWindow");
		GameBarWindow gameBar = Add<GameBarWindow>("GameBarWindow");
		gameBar.maxBetButtonMaxSprite = new Sprite();
		gameBar.maxBetButtonNormalSprite = new Sprite();
		gameBar.winBox = Add<WinBox>("WinBox", gameBar.transform);
		gameBar.freeSpinButton = Add<FreeSpinButton>("FreeSpinButton", gameBar.transform);
		gameBar.freeSpinStopButton = Add<FreeSpinButton>("FreeSpinStopButton", gameBar.transform);
		Add<SpecialWinWindow>("SpecialWinWindow");
		Add<GameBigWinWindow>("GameBigWinWindow");
		Add<AllInWindow>("AllInWindow");
		Add<GameBonusGameStartWindow>("GameBonusGameStartWindow");
		Add<GameBonusGameEndWindow>("GameBonusGameEndWindow");
		Add<ClientUpdateWindow>("ClientUpdateWindow");
		Add<SettingsWindow>("SettingsWindow");
		SettingsWindowLanguagesWindow languages = Add<SettingsWindowLanguagesWindow>("SettingsWindowLanguagesWindow");
		// Both components of the language button template are registered, so they are filled like
		// the scene's own.
		languages.languageButtonTemplate = Template("LanguageButton");
		built.Add(languages.languageButtonTemplate.AddComponent<Button>());
		built.Add(languages.languageButtonTemplate.AddComponent<LanguagesWindowLanguageButton>());
		Add<FacebookConnectSuccessWindow>("FacebookConnectSuccessWindow");
		Add<FacebookConnectErrorWindow>("FacebookConnectErrorWindow");
		Add<PurchaseSuccessWindow>("PurchaseSuccessWindow");

		StoreWindow store = Add<StoreWindow>("StoreWindow");
		store.storeItemPrefab = Template("StoreItem");
		StoreWindowItem storeItem = store.storeItemPrefab.AddComponent<StoreWindowItem>();
		built.Add(storeItem);
		// Four coin icons for the store item template.
		storeItem.coinsIcons = new List<Sprite> { new Sprite(), new Sprite(), new Sprite(), new Sprite() };

		DailyMissionsWindow missions = Add<DailyMissionsWindow>("DailyMissionsWindow");
		missions.missionProgressPrefab = Template("MissionProgress");
		built.Add(missions.missionProgressPrefab.AddComponent<DailyMissionsWindowMission>());
		// The bound is inclusive, so four images are added, for indices 0 to 3.
		for(int i = 0; i <= 3; i++)
		{
			missions.progressImages.Add(new Sprite());
		}
		Add<DailyMissionsCompleteWindow>("DailyMissionsCompleteWindow");

		// The engagement actions, with the offer windows named after the offers they show.
		DeltaDNAAdAction offers = Add<DeltaDNAAdAction>("DeltaDNAAdAction");
		// The offer window is a child of the ad action; its only purchase button uses the same
		// item id, and its button and texts are children of the window.
		PurchaseOfferWindow offer = Add<PurchaseOfferWindow>("offer_1", offers.transform);
		offer.purchaseButtons.Add(new PurchaseOfferWindow.PurchaseButton
		{
			button = Add<Button>("BuyButton", offer.transform),
			coinsValueText = Add<Text>("CoinsValueText", offer.transform),
			priceText = Add<Text>("PriceText", offer.transform),
			itemId = "offer_1"
		});
		Add<DeltaDNAStoreAction>("DeltaDNAStoreAction");
		Add<DeltaDNALocalNotificationAction>("DeltaDNALocalNotificationAction");

		// Filling runs over every registered component in creation order while the root is still
		// inactive.
		foreach(Component component in built)
		{
			EngineHost.Fill(component);
		}
		// Activation comes last, after every reference is set and filled.
		root.gameObject.SetActive(true);
	}
}
