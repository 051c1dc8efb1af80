/*
 * Runs a pick-em bonus round whose outcomes come from a JSON-populated GameData rather than from
 * which tile the player clicks. CoInit spreads setup over frames: it registers audio clips, builds
 * PickemBonusGameTarget components from Target0, Target1… children, replaces Pick0, Pick1…
 * placeholders with clickable tiles, and opens the start window. The window events then drive the
 * flow: start opened brings the game into view, start closed unlocks clicks, end opened restores
 * the slot machine and destroys this object, and end closed raises completeEvent and sets
 * complete. Each accepted click consumes the next entry of data.picks, tracked by dataProgress.
 * The lockGame flag blocks clicks during setup and animations.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PickemBonusGame : MonoBehaviour
{
	#region Subclasses
	public class GameData : DataObject<GameData> {
		/// <summary>
		/// One scripted outcome. k is "x2" or "x3" for a multiplier, or a lowercase letter naming a
		/// target ("a" is targets[0]). A non-empty prizes replaces the target prize labels, and win
		/// above zero ends the round.
		/// </summary>
		public class Pick {
			public string k = string.Empty; // Key
			public Dictionary<string, long> prizes = new Dictionary<string, long>();
			public long win;
		}

		/// <summary>
		/// These are consumed strictly in order through dataProgress, whichever tile was clicked.
		/// </summary>
		public Pick[] picks;
		public string name = string.Empty;
		/// <summary>
		/// Initial prize per target, keyed by target letter ("a", "b", …); SetPrizes reads it in
		/// CoInit.
		/// </summary>
		public Dictionary<string, long> prizes = new Dictionary<string, long>();
		/// <summary>
		/// Passed unchanged to the end window when a winning pick ends the round.
		/// </summary>
		public GrantData grant = new GrantData();
	}

	/// <summary>
	/// Returned by Pick. target stays null for multiplier outcomes, and CoOnPicked branches on
	/// that.
	/// </summary>
	public class PickResult {
		public PickemBonusGameTarget target;
		public GameObject pickResultGameObject;
	}

	public delegate void PickemBonusGameEvent(PickemBonusGame p_game);
	#endregion

	// Instance
	public bool complete;
	public SlotMachine slotMachine;
	public List<PickemBonusGamePick> picks = new List<PickemBonusGamePick>();
	public List<PickemBonusGameTarget> targets = new List<PickemBonusGameTarget>();
	Dictionary<string, Transform> targetKeysPrefabs = new Dictionary<string, Transform>();
	SpriteRenderer gameLogoSprite;
	/// <summary>
	/// Product of every multiplier outcome passed to Pick, reset to 1 in CoInit; "x2" then "x3"
	/// gives 6.
	/// </summary>
	long multiplier = 1;
	GameData data = new GameData();
	/// <summary>
	/// Index into data.picks of the next outcome to reveal.
	/// </summary>
	int dataProgress;
	string summaryText = string.Empty;

	/// <summary>
	/// Name of the audio category the bonus clips are registered under; OnDestroy removes it.
	/// </summary>
	string musicCategory = "SlotMachine_BonusGame_Music";

	/// <summary>
	/// Occurs when complete event.
	/// </summary>
	public event PickemBonusGameEvent completeEvent;

	/// <summary>
	/// Raises the complete event event.
	/// </summary>
	public void RaiseCompleteEvent(){
		if (completeEvent != null) {
			completeEvent(this);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="PickemBonusGame"/> game is animating.
	/// </summary>
	/// <value><c>true</c> if is animating; otherwise, <c>false</c>.</value>
	bool isAnimating;
	/// <summary>
	/// While true, OnPicked ignores clicks. It is set in CoInit and at the start of each pick, and
	/// cleared when the start window closes and after a non-winning pick.
	/// </summary>
	bool _lockGame;
	bool lockGame {
		get { return _lockGame; }
		set { _lockGame = value; }
	}

	/// <summary>
	/// Init the specified p_slotMachine and p_data.
	/// </summary>
	/// <param name="p_slotMachine">P slot machine.</param>
	/// <param name="p_data">P data.</param>
	public void Init(SlotMachine p_slotMachine, JObject p_data) {
		// Setup runs as a coroutine over several frames, so it is not finished when Init returns.
		StartCoroutine(CoInit(p_slotMachine, p_data));
	}

	/// <summary>
	/// Letter to index.
	/// </summary>
	/// <returns>The to index.</returns>
	/// <param name="p_letter">P letter.</param>
	int LetterToIndex(string p_letter) {
		// Only the first character counts; 97 is 'a', so "a" gives 0 and "c" gives 2. An empty
		// string throws on the index.
		int index = (int)p_letter[0];
		return index-97;
	}

	/// <summary>
	/// Indexs to letter.
	/// </summary>
	/// <returns>The to letter.</returns>
	/// <param name="p_index">P index.</param>
	string IndexToLetter(int p_index) {
		// Inverse of LetterToIndex: 0 gives "a", 2 gives "c".
		return ((char)(p_index+97)).ToString();
	}

	/// <summary>
	/// Shows the interactivity.
	/// </summary>
	void ShowInteractivity() {
		foreach (PickemBonusGamePick pick in picks) {
			// Each tile pulses with a random start delay of up to 0.4 s, so the tiles do not move
			// in unison.
			LeanTween.scale(pick.gameObject, Vector3.one*1.2f, 0.2f).setEase(LeanTweenType.easeInOutSine).setLoopType(LeanTweenType.pingPong).setLoopCount(4).setDelay(UnityEngine.Random.Range(0f, 0.4f));
		}
	}

	/// <summary>
	/// Initializes the bonus game.
	/// </summary>
	public IEnumerator CoInit(SlotMachine p_slotMachine, JObject p_data) {

		// Resetting these lets the same component be initialized with fresh data.
		data.Populate(p_data);
		dataProgress = 0;
		complete = false;
		slotMachine = p_slotMachine;

		transform.position = slotMachine.transform.position;
		// Shifts the game far off to the side so it stays out of view;
		// OnGameBonusGameStartWindowOpened moves it back in front of the machine.
		transform.Translate(-100000f, -100000f, 0f);
		lockGame = true;
		multiplier = 1;

		// Clips are added one per frame into a category created just for this game.
		AudioCategory category = AudioController.NewCategory(musicCategory);
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameInstructions.wav"), "BonusGameInstructions");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameMultiplierUnlock.wav"), "BonusGameMultiplierUnlock");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameMultiplyerFly.wav"), "BonusGameMultiplyerFly");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameMusic.wav"), "BonusGameMusic");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGamePick.wav"), "BonusGamePick");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameStartedWindow.wav"), "BonusGameStartedWindow");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameTargetKeyFly.wav"), "BonusGameTargetKeyFly");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameTargetKeyUnlock.wav"), "BonusGameTargetKeyUnlock");
		yield return new WaitForEndOfFrame();
		AudioController.AddToCategory(category, slotMachine.assetsManager.GetAsset<AudioClip>("BonusGameWinMusic.wav"), "BonusGameWinMusic");
		yield return new WaitForEndOfFrame();

		Transform tmpTransform = null;
		tmpTransform = transform.FindDeepBreadthFirst("InstructionsText");
		if (tmpTransform == null) {
			// Each early exit in CoInit happens before the window handlers are attached and the
			// start window is opened, so none of the later flow runs.
			yield break;
		}

		String allTexts = I2.Loc.LocalizationManager.GetTermTranslation("BonusGame_InstructionsText_Pirates");
		// Each line of the localized term becomes one entry for SelfSwitchingText to cycle
		// through.
		List<string> allTextsList = new List<string>(allTexts.Split('\n'));
		if (allTextsList.Count > 0) {
			SelfSwitchingText selfSwitchingText = tmpTransform.gameObject.AddComponent<SelfSwitchingText>();
			selfSwitchingText.Init(allTextsList);
		}

		// Loaded before any tile exists, because CoOnPicked instantiates these on every pick.
		pickParticleSystemPrefab = slotMachine.assetsManager.GetAsset<GameObject>("PickParticleSystem.prefab");
		targetLockParticleSystemPrefab = slotMachine.assetsManager.GetAsset<GameObject>("TargetLockParticleSystem.prefab");

		int tmpTransformIndex = 0;
		// Targets are found by consecutive names, and the search stops at the first missing index.
		// Target Init reads slotMachine, so slotMachine must be assigned above first.
		while (true) {
			tmpTransform = transform.FindDeepBreadthFirst("Target"+tmpTransformIndex);
			if (tmpTransform == null) {
				break;
			}

			PickemBonusGameTarget target = tmpTransform.gameObject.AddComponent<PickemBonusGameTarget>();
			target.Init(this);
			targets.Add(target);

			tmpTransformIndex += 1;
			yield return new WaitForEndOfFrame();
		}
		// Requires a prize key for every target letter; a missing letter makes the dictionary
		// indexer throw.
		SetPrizes(data.prizes);
		if (targets.Count == 0) {
			yield break;
		}

		GameObject pickPrefab = slotMachine.assetsManager.GetAsset<GameObject>("PickButton.prefab");
		tmpTransformIndex = 0;
		// Each Pick placeholder is replaced by a PickButton instance with the same name, position
		// and parent, then hidden. The new tile's pickedEvent feeds OnPicked.
		while (true) {
			tmpTransform = transform.FindDeepBreadthFirst("Pick"+tmpTransformIndex);
			if (tmpTransform == null) {
				break;
			}

			GameObject newTarget = Instantiate(pickPrefab);
			newTarget.name = tmpTransform.name;
			newTarget.transform.position = tmpTransform.position;
			newTarget.transform.parent = tmpTransform.parent;

			tmpTransform.gameObject.SetActive(false);

			PickemBonusGamePick pick = newTarget.gameObject.AddComponent<PickemBonusGamePick>();
			pick.Init (this);
			pick.pickedEvent += OnPicked;
			picks.Add(pick);

			tmpTransformIndex += 1;
			yield return new WaitForEndOfFrame();
		}

		if (picks.Count == 0) {
			yield break;
		}

		GameObject gameLogoPrefab = slotMachine.assetsManager.GetAsset<GameObject>("BonusGameLogo.prefab");
		if (gameLogoPrefab == null) {
			yield break;
		}
		// This logo sprite is shown by both the start and end windows.
		gameLogoSprite = gameLogoPrefab.GetComponent<SpriteRenderer>();
		if (gameLogoSprite == null) {
			yield break;
		}
		// Handlers are attached before Open is called. The end window's opened handler is only
		// attached later, when the start window closes.
		GameBonusGameStartWindow.instance.openedEvent += new GenericWindow.WindowEventHandler(OnGameBonusGameStartWindowOpened);
		GameBonusGameStartWindow.instance.closedEvent += new GenericWindow.WindowEventHandler(OnGameBonusGameStartWindowClosed);
		GameBonusGameEndWindow.instance.closedEvent += new GenericWindow.WindowEventHandler(OnGameBonusGameEndWindowClosed);
		GameBonusGameStartWindow.instance.Init(gameLogoSprite.sprite);
		GameBonusGameStartWindow.instance.Open("PickemBonusGame");
		gameObject.SetActive(true);

	}

	public void SetPrizes(Dictionary<string, long> p_prizes) {
		for (int i = 0; i < targets.Count; i++) {
			// Target i reads the key for letter i; with {"a":500,"b":1000}, Target0 shows 500 and
			// Target1 shows 1000. Extra keys are ignored.
			targets[i].SetPrize(p_prizes[IndexToLetter(i)]);
		}
	}

	/// <summary>
	/// Called when this instance is picked.
	/// </summary>
	void OnPicked(PickemBonusGamePick p_pick){
		if (lockGame) {
			return;
		}
		// picked is set only for accepted clicks; the end-of-round reveal skips tiles marked
		// picked.
		p_pick.picked = true;
		StartCoroutine(CoOnPicked(p_pick));
	}

	GameObject pickParticleSystemPrefab;
	GameObject targetLockParticleSystemPrefab;

	/// <summary>
	/// Ons the picked.
	/// </summary>
	/// <param name="p_pick">P pick.</param>
	IEnumerator CoOnPicked(PickemBonusGamePick p_pick){
		lockGame = true;

		// break up the pick data and show pick specific effects
		GameData.Pick pickData = data.picks[dataProgress];
		// The shown outcome is the next scripted entry, not one tied to this tile. An index past
		// the array's end throws.
		PickResult pickResult = Pick(pickData, p_pick);

		// The real result is hidden while a grey copy is placed one unit further along z. The copy
		// stays on the tile after the real result flies away or fades.
		pickResult.pickResultGameObject.SetActive(false);

		GameObject newFadedPickResultGameObject = Instantiate(pickResult.pickResultGameObject);
		newFadedPickResultGameObject.name = pickResult.pickResultGameObject.name+"_Faded";
		newFadedPickResultGameObject.transform.parent = transform;
		newFadedPickResultGameObject.transform.position = pickResult.pickResultGameObject.transform.position+new Vector3(0, 0, 1);
		SpriteRenderer newFadedPickResultSpriteRenderer = newFadedPickResultGameObject.GetComponent<SpriteRenderer>();
		newFadedPickResultSpriteRenderer.color = new Color(0.6f, 0.6f, 0.6f, 1);
		newFadedPickResultGameObject.SetActive(true);

		GameObject newPickParticleSystem = Instantiate(pickParticleSystemPrefab);
		// The particle effect sits 10 units nearer on z than the tile.
		newPickParticleSystem.transform.position = p_pick.transform.position+new Vector3(0, 0, -10);
		newPickParticleSystem.transform.parent = transform;

		yield return new WaitForSeconds(0.1f);
		// After a 0.1 s pause the tile shrinks to zero and is deactivated when the tween ends.
		LeanTween.scale(p_pick.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => {
			p_pick.gameObject.SetActive(false);
		});
		pickResult.pickResultGameObject.SetActive(true);
		AudioController.Play("BonusGamePick", transform);

		if (pickResult.target != null) {
			// The coroutine spins on hold until the last tween callback clears it, which keeps the
			// game locked through the whole key animation.
			bool hold = true;
			LeanTween.scale(pickResult.pickResultGameObject, Vector3.one*1.5f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => {
				LeanTween.scale(pickResult.pickResultGameObject, Vector3.one*1f, 0.25f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
					if(pickResult.target.nextLock == null) { // target already has all the locks opened
						hold = false;
						return;
					}
					AudioController.Play("BonusGameTargetKeyFly", transform);
					// The key flies to the target's next closed lock, 10 units nearer on z.
					LeanTween.move(pickResult.pickResultGameObject, pickResult.target.nextLock.transform.position+new Vector3(0,0,-10), 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() => {
						AudioController.Play("BonusGameTargetKeyUnlock", transform);

						GameObject targetLockParticleSystem = Instantiate(targetLockParticleSystemPrefab);
						targetLockParticleSystem.transform.position = pickResult.target.nextLock.transform.position;
						targetLockParticleSystem.transform.parent = transform;
						Destroy(pickResult.pickResultGameObject);
						// The progress setter refreshes the lock symbols and may spawn the
						// target's completion effect.
						pickResult.target.progress += 1;
						hold = false;
					});
				});
			});
			while (hold) {
				yield return new WaitForEndOfFrame ();
			}
		} else {
			bool hold = true;
			// Multiplier branch: the result pulses, then grows to four times its size while moving
			// to the screen centre, then fades.
			LeanTween.scale(pickResult.pickResultGameObject, Vector3.one*1.5f, 0.25f).setEase(LeanTweenType.easeOutSine).setLoopType(LeanTweenType.pingPong).setLoopCount(2).setOnComplete(() => {
				AudioController.Play("BonusGameMultiplyerFly", transform);
				LeanTween.scale(pickResult.pickResultGameObject, Vector3.one*4f, 1f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => {
					AudioController.Play("BonusGameMultiplierUnlock", transform);
					// hold is released as soon as the fade starts, so the coroutine continues
					// while the fade is still running.
					LeanTween.color(pickResult.pickResultGameObject, new Color(1, 1, 1, 0f), 1f).setOnStart(() => {
						hold = false;
					}).setOnComplete(() => {
					});
				});
				// The world position of the screen centre, placed 20 units nearer than the game on
				// z.
				Vector3 center = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
				center.z = transform.position.z-20f;
					LeanTween.move(pickResult.pickResultGameObject, center, 0.5f).setEase(LeanTweenType.easeOutSine);
			});
			while (hold) {
				yield return new WaitForEndOfFrame ();
			}
		}
		if (pickData.prizes.Count > 0) {
			// Prize labels change only when this outcome carries its own prize table.
			SetPrizes(pickData.prizes);
		}
		dataProgress += 1;
		
		if(pickData.win > 0) {
			// Win music plays while the current music is ducked to zero volume.
			StartCoroutine(CoPlaySFXWithMusicVolume("BonusGameWinMusic", 0f));
			yield return new WaitForSeconds(3);
			foreach (PickemBonusGamePick pick in picks) {
				// Each unpicked tile is given the next unused outcome, shown desaturated, until
				// the outcomes run out. Pick also multiplies multiplier for any revealed x
				// outcome.
				if (!pick.picked && dataProgress < data.picks.Length) {
					LeanTween.scale(pick.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeOutSine);
					PickResult grayedOut = Pick(data.picks[dataProgress], pick);
					_2dxFX_ColorChange _2dxFX_ColorChange = grayedOut.pickResultGameObject.AddComponent<_2dxFX_ColorChange>();
					_2dxFX_ColorChange._Saturation = 0f;
					dataProgress += 1;
				}
			}

			yield return new WaitForSeconds(2);
			string summaryText = string.Empty;
			// The end window gets the logo, the grant and an empty summary.
			GameBonusGameEndWindow.instance.Init(gameLogoSprite.sprite, data.grant, summaryText);
			GameBonusGameEndWindow.instance.Open("BonusGame");
			// lockGame stays true, so no further picks are accepted.
			yield break;
		} else {
			lockGame = false;
		}
	}

	/// <summary>
	/// Pick the specified p_pick.
	/// </summary>
	/// <param name="p_pick">P pick.</param>
	public PickResult Pick(GameData.Pick p_pick, PickemBonusGamePick p_originalPick) {
		PickResult result = new PickResult();
		GameObject tmpPrefab;
		// "x2" and "x3" take the multiplier path; any other key is treated as a target letter,
		// e.g. "b" loads Target1Pick.prefab and targets[1].
		switch(p_pick.k){
		case "x2":
		case "x3":
			int multiply; 
			// The digit after the 'x' is the factor.
			multiply = int.Parse(p_pick.k[1].ToString());
				multiplier *= multiply;
				tmpPrefab = slotMachine.assetsManager.GetAsset<GameObject>("X"+multiply+"Pick.prefab");
			break;
		default:
			int targetIndex = LetterToIndex(p_pick.k);
			tmpPrefab = slotMachine.assetsManager.GetAsset<GameObject>("Target"+targetIndex+"Pick.prefab");
			// A letter beyond the number of targets makes the list indexer throw.
			result.target = targets[targetIndex];
			break;
		}

		// The result appears at the clicked tile's position and under the same parent.
		GameObject newPick = Instantiate(tmpPrefab);
		newPick.transform.position = p_originalPick.transform.position;
		newPick.transform.parent = p_originalPick.transform.parent;
		result.pickResultGameObject = newPick;
		return result;
	}

	/// <summary>
	/// Raises the game bonus game start window opened event.
	/// </summary>
	/// <param name="p_window">P window.</param>
	void OnGameBonusGameStartWindowOpened(GenericWindow p_window) {
		// The slot machine and bars are hidden while the bonus game is shown. The handler removes
		// itself, so it runs once.
		slotMachine.machineGameObject.SetActive(false);
		TopBarWindow.instance.Close("BonusGame");
		GameBarWindow.instance.Close("BonusGame");
		GameBonusGameStartWindow.instance.openedEvent -= new GenericWindow.WindowEventHandler(OnGameBonusGameStartWindowOpened);
		// Brings the game back from its off-screen offset to 100 units in front of the machine.
		transform.position = slotMachine.transform.position;
		transform.Translate(new Vector3(0f, 0f, -100f));

		// The bonus music loops until another music track replaces it.
		SingletonMonoBehaviour<AudioController>.Instance.musicCrossFadeTime = 0.5f;
		AudioObject bonusMusicAudioObject = AudioController.PlayMusic("BonusGameMusic", transform);
		if (bonusMusicAudioObject != null) {
			bonusMusicAudioObject.audioItem.Loop = AudioItem.LoopMode.LoopSequence;
		}
		// Uses the default duck of the music to 0.5 while the start sound plays.
		StartCoroutine (CoPlaySFXWithMusicVolume ("BonusGameStartedWindow"));
	}

	/// <summary>
	/// Cos the play sfx with music volume.
	/// </summary>
	/// <param name="p_audioId">P audio identifier.</param>
	/// <param name="p_musicVolume">P music volume.</param>
	/// <param name="p_delayAfterAudioFinished">P delay after audio finished.</param>
	IEnumerator CoPlaySFXWithMusicVolume(string p_audioId, float p_musicVolume = 0.5f, float p_delayAfterAudioFinished = 0.1f){
		// Plays a one-shot sound and lowers the current music to p_musicVolume for its duration.
		// If Play returns null, nothing else happens.
		AudioObject audioObject = AudioController.Play(p_audioId, transform);
		if (audioObject != null) {
			AudioObject musicAudioObject = AudioController.GetCurrentMusic();
			if(musicAudioObject != null) {
				LeanTween.value(musicAudioObject.gameObject, musicAudioObject.volume, p_musicVolume, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float p_value) => {
					musicAudioObject.volume = p_value;
				});
			}

			// Polls each frame until the sound stops, then waits the extra delay.
			while (audioObject.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForSeconds(p_delayAfterAudioFinished);

			if(musicAudioObject != null) {
				// Music is always brought back to 1.0, whatever its volume was before ducking.
				LeanTween.value(musicAudioObject.gameObject, musicAudioObject.volume, 1.0f, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float p_value) => {
					musicAudioObject.volume = p_value;
				});
			}
		}
	}

	/// <summary>
	/// Raises the game bonus game start window closed event.
	/// </summary>
	/// <param name="p_window">P window.</param>
	void OnGameBonusGameStartWindowClosed(GenericWindow p_window) {
		GameBonusGameStartWindow.instance.closedEvent -= new GenericWindow.WindowEventHandler(OnGameBonusGameStartWindowClosed);
		// The end window's opened handler is attached only now, once the round is under way.
		GameBonusGameEndWindow.instance.openedEvent += new GenericWindow.WindowEventHandler(OnGameBonusGameEndWindowOpened);
		// Clicks become possible only after the start window closes.
		lockGame = false;
		ShowInteractivity();
		StartCoroutine (CoPlaySFXWithMusicVolume ("BonusGameInstructions"));
	}

	/// <summary>
	/// Raises the game bonus game end window opened event.
	/// </summary>
	/// <param name="p_window">P window.</param>
	void OnGameBonusGameEndWindowOpened(GenericWindow p_window) {
		// Restores the slot machine and bars, then destroys this game. Destroying it triggers
		// OnDestroy, which removes the audio category.
		slotMachine.machineGameObject.SetActive(true);
		TopBarWindow.instance.Open("BonusGame");
		GameBarWindow.instance.Open("BonusGame");
		GameBonusGameEndWindow.instance.openedEvent -= new GenericWindow.WindowEventHandler(OnGameBonusGameEndWindowOpened);
		Destroy(gameObject);
	}

	/// <summary>
	/// Raises the game bonus game end window closed event.
	/// </summary>
	/// <param name="p_window">P window.</param>
	void OnGameBonusGameEndWindowClosed(GenericWindow p_window) {
		GameBonusGameEndWindow.instance.closedEvent -= new GenericWindow.WindowEventHandler(OnGameBonusGameEndWindowClosed);
		// Listeners run before complete is set. The BonusGame instruction polls complete to
		// continue.
		RaiseCompleteEvent();
		complete = true;
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy() {
		try {
			// A NullReferenceException during category removal is swallowed so OnDestroy does not
			// fail.
			AudioController.RemoveCategory(musicCategory);
		} catch(NullReferenceException) {}
	}
}
