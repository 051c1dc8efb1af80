/*
 * Drives one vertical slot reel. Init spawns a column of pooled symbols from a symbol strip into a
 * child container. While spinning, Update scrolls that container downward and RedrawDisplayReel
 * turns the bottom symbol into a new one at the top. StopOn marks an upcoming symbol; once it
 * reaches the row below the window, a two-stage LeanTween settles the container and the stopped
 * event fires. displayReel runs from bottom to top, grid indices count visible rows from the top,
 * and nextSymbolIndex and stopIndex are the state that StopOn, RedrawDisplayReel and Update share.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class SlotMachineReel : MonoBehaviour {
    public delegate void SlotReelEventHandler(SlotMachineReel p_reel);
    public delegate void SlotReelSymbolEventHandler(SlotMachineReel p_reel, SlotMachineSymbol p_symbol);

    public event SlotReelSymbolEventHandler symbolSpawnedEvent;
    public void RaiseSymbolSpawnedEvent(SlotMachineSymbol p_symbol) {
        if (symbolSpawnedEvent != null) {
            symbolSpawnedEvent(this, p_symbol);
        }
    }

    public event SlotReelEventHandler spinEvent;
    public void RaiseSpinEvent() {
        if (spinEvent != null) {
            spinEvent(this);
        }
    }

    public event SlotReelEventHandler stoppingEvent;
    public void RaiseStoppingEvent() {
        if (stoppingEvent != null) {
            stoppingEvent(this);
        }
    }

    public event SlotReelEventHandler preStopEvent;
    public void RaisePreStopEvent() {
        if (preStopEvent != null) {
            preStopEvent(this);
        }
    }

    public event SlotReelEventHandler stoppedEvent;
    public void RaiseStoppedEvent() {
        if (stoppedEvent != null) {
            stoppedEvent(this);
        }
    }

    /// <summary>
    /// Per-spin speed multiplier. Spin resets it to 0, and Update uses it only when it is above 0;
    /// otherwise Update uses 1, or freeSpinsSpeedRatio while a FREE_SPINS state is present.
    /// </summary>
    public float speedRatio;

    //How fast will the reel spin
    public float spinMaxSpeed = 55.0f;
    /// <summary>
    /// When above 0, the speed grows each frame by the ratio times this value, up to spinMaxSpeed;
    /// at 0 or below, the reel jumps straight to full speed.
    /// </summary>
    public float spinAcceleration;
    public GameObject effectsContainer;

    /// <summary>
    /// Stopping settles in two moves: an overshoot of stopMargin downward over stopFirstHalfTime,
    /// then a move that aligns the middle row over stopSecondHalfTime. Both times are divided by
    /// the speed ratio, so 0.1 s becomes about 0.083 s at the free-spins ratio of 1.2.
    /// </summary>
    public float stopMargin = .3f;
    public float stopFirstHalfTime = .1f;
    public float stopSecondHalfTime = .3f;
    public LeanTweenType stopFirstHalfTween = LeanTweenType.easeOutQuad;
    public LeanTweenType stopSecondHalfTween = LeanTweenType.easeInOutSine;
    public float freeSpinsSpeedRatio = 1.2f;
    /// <summary>
    /// Current speed in units per second, kept between frames for acceleration and zeroed when the
    /// reel stops.
    /// </summary>
    private float spinSpeed;
    public SlotMachine slotMachine;

    public SlotMachineInstructions.ReelStopsData.Anticipation.Step anticipationStep;
    public SlotMachineInstructions.ReelStopsData.Anticipation anticipation;

    /// <summary>
    /// When set, Update squashes symbols by their distance from the reel centre and re-stacks them
    /// every frame, whether the reel is spinning or not.
    /// </summary>
    public bool isWheel;

    //Current symbols to display in theReel
    public SlotReelData reelData;

    //The next symbol to spawn. The index of the reelData.symbols collection, not displayReel
    private int nextSymbolIndex = 0;

    //The initial position of the reel
    private Vector3 initialLocalPosition;
    public bool isSpinning = false;

    /// <summary>
    /// Is -1 while no stop is pending. StopOn stores the requested strip index, and the next symbol
    /// that RedrawDisplayReel spawns takes the stop flag and sets this back to -1.
    /// </summary>
    private int stopIndex = -1;

    //The SlotsMachineSymbols in the reels + those that will appear.
    public List<SlotMachineSymbol> displayReel = new List<SlotMachineSymbol>();
    /// <summary>
    /// Init builds 2 * (numExtraRender + numSymbols / 2) + 1 entries: 7 for 3 visible rows with 2
    /// extra, and 9 for an even numSymbols of 4.
    /// </summary>
    public int numSymbols = 3;
    public int numExtraRender = 2;
    public float symbolsHeight = 4.8f;

    SpriteMask spriteMask;

    /// <summary>
    /// Parent of all symbols; this is what scrolls and tweens, while the reel transform itself
    /// moves only in Init.
    /// </summary>
    private GameObject symbolsContainerGameObject;

    public AssetsManager assetsManager = new AssetsManager();

    public float wheelRatio = .2f;

    /// <summary>
    /// Guards the one-time work in Init (pool preparation and container creation), so later calls
    /// only rebuild the column.
    /// </summary>
    bool wasInit;

    public bool isStopping {
        get { return stopIndex >= 0; }
    }
    /// <summary>
    /// A reel whose stop symbol has spawned but not yet arrived is neither stopping nor stopped,
    /// because stopIndex is already back at -1 while isSpinning is still true.
    /// </summary>
    public bool isStopped {
        get { return !isSpinning && stopIndex == -1; }
    }

    /// <summary>
    /// With the default numExtraRender of 2 and numSymbols of 3, displayReel holds 7 entries and
    /// index 3 is the middle visible row.
    /// </summary>
    public SlotMachineSymbol centerSymbol {
        get {
            return displayReel[numExtraRender + numSymbols / 2];
        }
    }

    /// <summary>
    /// Wraps any index, negative ones included, into 0..Count-1 of the strip: with 20 symbols, 23
    /// gives 3, -1 gives 19 and -21 gives 19. An empty strip gives 0.
    /// </summary>
    public int GetLimitedReelIndex(int p_index) {
        if (reelData.symbols.Count == 0) {
            return 0;
        }

        int reelIndex = p_index % (reelData.symbols.Count);
        if (reelIndex < 0) {
            reelIndex += (reelData.symbols.Count);
        }
        return reelIndex;
    }

    // Use this for initialization
    public void Awake() {
        // The position is captured once, so Init applies its even-row offset from this base
        // instead of adding it again on each call.
        reelData = new SlotReelData();
        initialLocalPosition = this.transform.localPosition;
    }

	public void Init(SlotMachine p_slotMachine, SlotReelData p_reelData, int p_initialIndex, int p_reelIndex) {
        slotMachine = p_slotMachine;

		// Each reel gets its own named assets manager but shares the machine's loaded asset
		// bundle.
		assetsManager.Init(slotMachine.bundleData, "Reel" + p_reelIndex);
		assetsManager.assetBundle = slotMachine.assetsManager.assetBundle;

		spriteMask = gameObject.GetComponentInParents<SpriteMask>();
		if (spriteMask != null) {
			spriteMask.GetComponent<Renderer>().sortingOrder = -1;
			spriteMask.forceDefaultMaterialOnChilds = false;
			spriteMask.forceIndividualMaterialOnChilds = true;
        }

		if (!wasInit) {
			// Pools every symbol prefab of the game once per reel. With a mask present, each
			// pooled instance is registered with the mask, its particle systems get SkipMasking,
			// and it receives a SlotMachineSymbol named after its pool key; otherwise Spawn adds
			// that component on demand.
			foreach (GameData.SymbolData lData in slotMachine.gameData.symbols) {
				assetsManager.PoolPrefab(lData.id + ".prefab", slotMachine.gameData.bundleName, string.Empty, 12);
			}

			SpawnPool lPool = assetsManager.GetSpawnPool();

			if (spriteMask != null) {
				foreach (KeyValuePair<string, PrefabPool> lPoolPair in lPool.prefabPools) {
					List<Transform> lAvailable = new List<Transform>();
					lAvailable.AddRange(lPoolPair.Value.spawned);
					lAvailable.AddRange(lPoolPair.Value.despawned);

					foreach (Transform lSymbol in lAvailable) {
						spriteMask.maskedObjects.Add(lSymbol);

						MaskIngoreChildren(lSymbol.GetComponentsInChildren<ParticleSystem>());

						SlotMachineSymbol lSlotSymbol = lSymbol.gameObject.AddComponent<SlotMachineSymbol>();
						lSlotSymbol.symbolName = lPoolPair.Key;
						lSlotSymbol.slotMachine = p_slotMachine;
						lSlotSymbol.symbolAnimator.Init(lSlotSymbol);

						lSymbol.gameObject.MarkAsPooled(lPool);
                    }
                }
                spriteMask.updateMaskingComponents();
            }

			PathologicalGames.SpawnPool lAssetsPool = assetsManager.GetSpawnPool();
		}

        // Existing symbols go back to the pool, so a repeated Init rebuilds the column from
        // scratch.
        foreach(SlotMachineSymbol lSlotMachineSymbol in displayReel){
            assetsManager.Despawn(lSlotMachineSymbol.gameObject);
        }
		displayReel.Clear();

		reelData = p_reelData;

		if (!wasInit) {
			symbolsContainerGameObject = new GameObject("SymbolsContainer");
			symbolsContainerGameObject.transform.parent = transform;
			symbolsContainerGameObject.transform.localPosition = Vector3.zero;
		}
		// Rows are laid out bottom to top at i * symbolsHeight while the strip index counts down,
		// so higher rows show earlier strip entries. With the defaults, a 20-symbol strip and
		// p_initialIndex 0, the indices run 4, 3, 2, 1, 0, 19, 18 from bottom to top, the middle
		// row shows 1, and nextSymbolIndex ends at 17.
		int symbolIndex = (numExtraRender + numSymbols - 1) + p_initialIndex;
        for (int i = -numExtraRender - numSymbols / 2; i <= numExtraRender + numSymbols / 2; i++) {
            int limitedSymbolIndex = GetLimitedReelIndex(symbolIndex);
            SlotMachineSymbol lSlotSymbol = SlotMachineSymbol.Spawn(reelData.symbols[limitedSymbolIndex], slotMachine.gameData.bundleName, assetsManager, slotMachine, this);
			lSlotSymbol.transform.parent = symbolsContainerGameObject.transform;
			lSlotSymbol.transform.localPosition = new Vector3(0, i * symbolsHeight, 0);
			displayReel.Add(lSlotSymbol);
            lSlotSymbol.reelIndex = limitedSymbolIndex;
			lSlotSymbol.startPosition = lSlotSymbol.transform.position;
            symbolIndex--;
            nextSymbolIndex = GetLimitedReelIndex(symbolIndex); ;
            RaiseSymbolSpawnedEvent(lSlotSymbol);
        }

        // An even numSymbols has no middle row, so the reel is lowered by half a row: 4 rows of
        // 4.8 give -2.4, while 3 rows give 0.
        transform.localPosition = initialLocalPosition + new Vector3(0, -((numSymbols + 1) % 2) * symbolsHeight / 2, 0);

        if (effectsContainer == null) {
            effectsContainer = new GameObject("EffectsContainer");
            effectsContainer.transform.parent = transform;
            effectsContainer.transform.localPosition = new Vector3(0, -((numSymbols + 1) % 2) * symbolsHeight / 2, 0);
        }

		wasInit = true;
    }

    /// <summary>
    /// Adds a SkipMasking component to the GameObject of each given component; Init uses this on
    /// particle systems.
    /// </summary>
    private void MaskIngoreChildren(Component[] p_components) {
        foreach(Component lComponent in p_components) {
            lComponent.gameObject.AddComponent<SkipMasking>();
        }
    }

    /// <summary>
    /// Swaps the strip without respawning anything, so symbols already shown keep their images.
    /// nextSymbolIndex is clamped to reelData.Count - 1 when it would fall outside the new strip.
    /// </summary>
    public void SwitchReel(SlotReelData p_reelData) {
		reelData = p_reelData;
        if (nextSymbolIndex >= reelData.Count) {
            nextSymbolIndex = reelData.Count-1;
        }
    }

    //Starts spinning
    public void Spin() {
        // Clearing the ratio makes Update fall back to 1 or the free-spins ratio, unless a caller
        // sets speedRatio after Spin.
        speedRatio = 0;

        if(symbolsContainerGameObject != null) {
            // Stops any settle tween still running from the previous stop, so it cannot move the
            // container once the new spin starts.
            LeanTween.cancel(symbolsContainerGameObject);
        }

        isSpinning = true;
        RaiseSpinEvent();
    }

    // Update is called once per frame
    void Update() {
        // Nothing scrolls until Init has created the container, and a paused machine also freezes
        // the wheel layout below.
        if (symbolsContainerGameObject == null) {
            return;
        }

        if(slotMachine.paused){
            return;
        }
        
        if (symbolsContainerGameObject == null) {
            return;
        }
        
        if (isSpinning) {
            float lSpeedRatio = 1;
            if(speedRatio > 0) {
                lSpeedRatio = speedRatio;
            }else if(slotMachine.stateMachine.HasState(SlotMachine.State.FREE_SPINS.ToString())) {
                lSpeedRatio = freeSpinsSpeedRatio;
            }

            // Example: a spinAcceleration of 5 at ratio 1 takes 11 frames to reach 55. Without
            // acceleration, the speed is set outright every frame.
            if (spinAcceleration > 0) {
                spinSpeed += lSpeedRatio * spinAcceleration;

                if (spinSpeed >= spinMaxSpeed) {
                    spinSpeed = spinMaxSpeed;
                }
            }else{
                spinSpeed = lSpeedRatio * spinMaxSpeed;
            }

            //Move everything
            symbolsContainerGameObject.transform.Translate(0, -spinSpeed * Time.deltaTime, 0);
            // Recycles at most one symbol per call, after the move, so the stop check below sees
            // the updated list.
            RedrawDisplayReel();

            // The stop symbol is spawned at the top and stops the reel once it reaches grid row
            // numSymbols, the first hidden row below the window. With the defaults and StopOn(p),
            // the visible rows then hold strip entries p, p + 1 and p + 2 from top to bottom.
            if (GetSymbolByGridIndex(numSymbols).isStopSymbol) {

                GetSymbolByGridIndex(numSymbols).isStopSymbol = false;
                // State is cleared before the tweens, so isStopped is already true during the
                // settle animation. Clearing the flag keeps the same symbol from triggering a
                // second stop.
                isSpinning = false;
                stopIndex = -1;
                spinSpeed = 0;
                RaisePreStopEvent();

				LeanTween
					.moveLocalY(symbolsContainerGameObject, symbolsContainerGameObject.transform.localPosition.y - stopMargin, stopFirstHalfTime * (1 / lSpeedRatio))
					.setEase(stopFirstHalfTween)
					.setOnComplete(
						() => {                            
							// Moves the container by row numSymbols / 2's offset from the reel
							// origin, so that row ends exactly at the reel's local y 0.
							LeanTween.moveLocalY(symbolsContainerGameObject, symbolsContainerGameObject.transform.localPosition.y - transform.InverseTransformPoint(GetSymbolByGridIndex(numSymbols / 2).transform.position).y, stopSecondHalfTime * (1 / lSpeedRatio))
                            .setEase(stopSecondHalfTween)
							.setOnComplete(
								() => {                                    
									// Folds the container offset into the symbols before the
									// stopped event, so listeners see the container at zero.
									ResetContainerY();
                                    RaiseStoppedEvent();
                                }
                            );
                        }
                    );
            }else{
                symbolsContainerGameObject.transform.Translate(0, lSpeedRatio * Time.deltaTime, 0);
            }
        }


        // Each symbol is squashed vertically by its distance from the reel origin: with wheelRatio
        // 0.2, a symbol 2 units away gets a y scale of 0.6.
        if (isWheel) {
            foreach (SlotMachineSymbol lSlotSymbol in displayReel) {
                float lPositionY = lSlotSymbol.reel.transform.InverseTransformPoint(lSlotSymbol.transform.position).y;
                float lSpriteLocalSizeRatio = 1 / (Mathf.Abs(lPositionY) + 1);
                lSlotSymbol.transform.localScale = new Vector3(1, 1 - wheelRatio * Mathf.Abs(lPositionY), 1);
            }

            // Works outward from the middle entry, placing each neighbour against the one nearer
            // the middle so squashed symbols stay touching. With 7 entries the order is 4 and 2,
            // then 5 and 1, then 6 and 0.
            int lMAgicIndex = displayReel.Count / 2;
            for (int lCounter = 1; lCounter <= displayReel.Count / 2; lCounter++) {
                StickSymbols(displayReel[lMAgicIndex + lCounter], displayReel[lMAgicIndex + lCounter - 1], 1);
                StickSymbols(displayReel[lMAgicIndex - lCounter], displayReel[lMAgicIndex - lCounter + 1], -1);
            }
        }
    }

    /// <summary>
    /// Keeps every symbol's world position while returning the container to zero: a symbol at local
    /// 14.4 in a container at -9.6 ends at 4.8 in a container at 0.
    /// </summary>
    void ResetContainerY() {
        foreach (SlotMachineSymbol lSlotSymbol in displayReel) {
            lSlotSymbol.transform.localPosition += symbolsContainerGameObject.transform.localPosition;
        }

        symbolsContainerGameObject.transform.localPosition = Vector3.zero;
    }

    //This removed from the reel the symbols that won't be visible and spawn new ones
    private void RedrawDisplayReel() {
        if (displayReel.Count < numExtraRender) {
            return;
        }

        // Fires once the middle row has slid more than one row height below the reel origin. The
        // bottom entry is despawned and a symbol from nextSymbolIndex is placed one row above the
        // top entry, so each list entry moves down one slot.
        if (transform.InverseTransformPoint(GetSymbolByGridIndex(numSymbols/2).transform.position).y < -symbolsHeight) {
            SlotMachineSymbol lSlotSymbol = displayReel[0];
            displayReel.RemoveAt(0);
            assetsManager.Despawn(lSlotSymbol.gameObject);

			SlotMachineSymbol lNewSlotSymbol = SlotMachineSymbol.Spawn(reelData.symbols[nextSymbolIndex], "slotmachine." + slotMachine.gameData.id, assetsManager, slotMachine, this);
            // The first symbol spawned after StopOn becomes the stop symbol; it is strip entry
            // p_symbolIndex + numSymbols, which StopOn set.
            if (stopIndex >= 0) {
                lNewSlotSymbol.isStopSymbol = true;
                stopIndex = -1;
            }
			lNewSlotSymbol.reelIndex = nextSymbolIndex;
			// Parenting to the reel, positioning and then reparenting to the container keeps the
			// new symbol one row above the top entry while it ends up under the moving container.
			lNewSlotSymbol.transform.parent = transform;
			lNewSlotSymbol.transform.position = displayReel[displayReel.Count-1].transform.position + new Vector3(0, symbolsHeight, 0);
			lNewSlotSymbol.transform.parent = symbolsContainerGameObject.transform;
			lNewSlotSymbol.startPosition = lNewSlotSymbol.transform.position;
			displayReel.Add(lNewSlotSymbol);
            
			// Every entry gets a fresh local z of -100 plus its list index, so depth follows row
			// order after each shift, and startPosition is refreshed to match.
			int lCounter = 0;
			foreach (SlotMachineSymbol lSpr in displayReel) {
                lSpr.transform.parent = transform;
				lSpr.transform.localPosition = new Vector3(0, lSpr.transform.localPosition.y, lCounter - 100);
				lSpr.transform.parent = symbolsContainerGameObject.transform;
				lSpr.startPosition = lSpr.transform.position;
                lCounter++;
            }

            // The strip is walked downward, wrapping from 0 to the last entry, which matches
            // Init's descending order.
            nextSymbolIndex--;
            if (nextSymbolIndex < 0) {
                nextSymbolIndex = reelData.symbols.Count - 1;
            }
            RaiseSymbolSpawnedEvent(lNewSlotSymbol);
        }
    }

    /// <summary>
    /// Places p_stick directly above (direction 1) or below (-1) p_stickTo, spaced by half of each
    /// sprite's rendered height; two sprites 4.8 high end up 4.8 apart.
    /// </summary>
    void StickSymbols(SlotMachineSymbol p_stick, SlotMachineSymbol p_stickTo, int direction) {
        SpriteRenderer lStickSpriteRenderer = p_stick.GetComponent<SpriteRenderer>();
        SpriteRenderer lStickToSpriteRenderer = p_stickTo.GetComponent<SpriteRenderer>();

        float lHeightDif = lStickSpriteRenderer.bounds.size.y / 2 + lStickToSpriteRenderer.bounds.size.y / 2;

        p_stick.transform.localPosition = p_stickTo.transform.localPosition + new Vector3(0, direction * lHeightDif, 0);   
    }

    public void OnDestroy(){
        assetsManager.Clear();
    }

    /// <summary>
    /// Ignored unless the reel is spinning. Pointing nextSymbolIndex numSymbols entries past
    /// p_symbolIndex makes the rows spawned after the stop symbol count back down to p_symbolIndex
    /// by the time the stop symbol reaches the row below the window.
    /// </summary>
    public void StopOn(int p_symbolIndex){
        if (!isSpinning) {
            return;
        }
        nextSymbolIndex = GetLimitedReelIndex(p_symbolIndex+numSymbols);
        stopIndex = p_symbolIndex;
        RaiseStoppingEvent();
    }

    /// <summary>
    /// Grid index 0 is the top visible row and the count goes downward: with 7 entries and
    /// numExtraRender 2, indices 0, 1 and 2 map to list entries 4, 3 and 2, and numSymbols maps to
    /// entry 1.
    /// </summary>
    public SlotMachineSymbol GetSymbolByGridIndex(int p_gridIndex) {
        return displayReel[displayReel.Count - 1 - (numExtraRender + p_gridIndex)];
    }


    /// <summary>
    /// Puts p_slotSymbol at the old symbol's parent and position and returns the old one without
    /// despawning it. Unlike ReplaceSymbol, it does not carry over the stop flag, reelIndex or
    /// startPosition.
    /// </summary>
    public SlotMachineSymbol ReplaceSymbolInGridIndex(int p_gridIndex, SlotMachineSymbol p_slotSymbol) {
        SlotMachineSymbol lSlotSymbol = GetSymbolByGridIndex(p_gridIndex);
        if (lSlotSymbol != null) {
            p_slotSymbol.transform.parent = lSlotSymbol.transform.parent;
            p_slotSymbol.transform.position = lSlotSymbol.transform.position;
            displayReel[displayReel.Count - 1 - (numExtraRender + p_gridIndex)] = p_slotSymbol;
        }

        return lSlotSymbol;
    }

    /// <summary>
    /// Does nothing when p_oldSymbol is not in the column. Otherwise the new symbol takes over its
    /// placement and bookkeeping, and the old one is left for the caller to despawn.
    /// </summary>
    public void ReplaceSymbol(SlotMachineSymbol p_oldSymbol, SlotMachineSymbol p_newSymbol) {
        if (displayReel.Contains(p_oldSymbol)) {
            p_newSymbol.transform.parent = p_oldSymbol.transform.parent;
            p_newSymbol.transform.position = p_oldSymbol.transform.position;

            p_newSymbol.isStopSymbol = p_oldSymbol.isStopSymbol;
            p_newSymbol.reelIndex = p_oldSymbol.reelIndex;
            p_newSymbol.startPosition = p_oldSymbol.startPosition;
            p_newSymbol.reel = p_oldSymbol.reel;
            p_newSymbol.assetsManager = p_oldSymbol.assetsManager;
            p_newSymbol.slotMachine = p_oldSymbol.slotMachine;

            displayReel[displayReel.IndexOf(p_oldSymbol)] = p_newSymbol;
        }
    }
}
