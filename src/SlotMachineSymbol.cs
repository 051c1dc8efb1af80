/*
 * A symbol instance on a reel. Spawn takes an instance from an AssetsManager pool and adds this
 * component if the prefab lacks it. It then links the symbol to its machine and reel, prepares its
 * animator and replaces its state with IDLE. The state machine's state names are the State enum
 * names, which the animator parses on each change, and the empty virtual hooks are there for
 * subclasses.
 */
using UnityEngine;

using System.Collections.Generic;
using PathologicalGames;

/// <summary>
/// RequireComponent makes Unity add the animator whenever this component is added, so
/// symbolAnimator has a component to find.
/// </summary>
[RequireComponent(typeof(SlotMachineSymbolAnimator))]
public class SlotMachineSymbol : MonoBehaviour {
    public enum State {
        IDLE,
        REEL_SPIN,
        REEL_STOP,
        WIN,
        ANTICIPATING
    }

    public delegate void FacebookCallback(bool p_success);

    /// <summary>
    /// Marks the symbol whose arrival ends a spin; the reel's Update reads it and clears it.
    /// </summary>
    public bool isStopSymbol;

    public Vector3 startPosition;

    public SlotMachineReel reel;
    public AssetsManager assetsManager;
    public SlotMachine slotMachine;

    public StateMachine state = new StateMachine() { defaultState = SlotMachineSymbol.State.IDLE.ToString() };

    /// <summary>
    /// Is -1 when the symbol has no strip position; otherwise it holds the index into the reel
    /// strip this symbol was spawned from.
    /// </summary>
    public int reelIndex = -1;
    public string symbolName = string.Empty;

    public static SlotMachineSymbol Spawn(string p_symbolName, string p_bundleName, AssetsManager p_assetsManager, SlotMachine p_slotMachine, SlotMachineReel p_slotMachineReel = null) {
        Transform lInstance = p_assetsManager.SpawnPrefab(p_symbolName, p_bundleName);
        SlotMachineSymbol lSlotMachineSymbol = lInstance.GetComponent<SlotMachineSymbol>();
        if (lSlotMachineSymbol == null) {
            lSlotMachineSymbol = lInstance.gameObject.AddComponent<SlotMachineSymbol>();
        }

        lSlotMachineSymbol.assetsManager = p_assetsManager;
        lSlotMachineSymbol.symbolName = p_symbolName;
        lSlotMachineSymbol.reel = p_slotMachineReel;
        lSlotMachineSymbol.slotMachine = p_slotMachine;

        lSlotMachineSymbol.symbolAnimator.Init(lSlotMachineSymbol);
        // Forces IDLE so a recycled instance does not keep the state it had before it was
        // despawned.
        lSlotMachineSymbol.state.ReplaceState(SlotMachineSymbol.State.IDLE.ToString());
        return lSlotMachineSymbol;
    }

    private SlotMachineSymbolAnimator _symbolAnimator;
    public SlotMachineSymbolAnimator symbolAnimator {
        get {
            if (_symbolAnimator == null) {
                _symbolAnimator = GetComponent<SlotMachineSymbolAnimator>();
            }
            return _symbolAnimator;
        }
    }

    public virtual void OnMachineStopped() {
    }

    public virtual void OnReelStopped() {
    }

    public virtual void OnLined() {
    }

    public void SetColor(Color p_color) {
        List<SpriteRenderer> lSpriteList = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
        lSpriteList.Add(GetComponent<SpriteRenderer>());
        foreach (SpriteRenderer lSpriteRenderer in lSpriteList) {
            lSpriteRenderer.color = p_color;
        }
    }

    /// <summary>
    /// Keeps each renderer's RGB and changes only alpha, unlike SetColor, which overwrites the
    /// whole color.
    /// </summary>
    public void SetAlpha(float p_alpha) {
        List<SpriteRenderer> lSpriteList = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>());
        lSpriteList.Add(GetComponent<SpriteRenderer>());
        foreach (SpriteRenderer lSpriteRenderer in lSpriteList) {
            Color lColor = lSpriteRenderer.color;
            lColor.a = p_alpha;
            lSpriteRenderer.color = lColor;
        }
    }

    /// <summary>
    /// Clears the stop flag and strip index so a pooled instance carries neither into its next
    /// spawn.
    /// </summary>
    public void OnDespawned() {
        isStopSymbol = false;
        reelIndex = -1;
    }
}
