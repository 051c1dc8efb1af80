/*
 * Maps each symbol state to an animation component on the same GameObject. InitAnimationClass adds
 * a component by type name and records it. Init registers the WIN and ANTICIPATING highlights and
 * subscribes to the symbol's state changes. OnStateChanged clears the animation of the state being
 * left and plays the one for the state entered.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class SlotMachineSymbolAnimator : MonoBehaviour{
    private SlotMachineSymbol _symbol; 
    public SlotMachineSymbol symbol{
        get{
            if(_symbol == null){
                _symbol = GetComponent<SlotMachineSymbol>();
            }
            return _symbol;
        }
    }

	public string idleClass { set { InitAnimationClass(SlotMachineSymbol.State.IDLE, value); } }
	public string reelSpinClass { set { InitAnimationClass(SlotMachineSymbol.State.REEL_SPIN, value); } }
	public string reelStopClass { set { InitAnimationClass(SlotMachineSymbol.State.REEL_STOP, value); } }
	public string winClass { set { InitAnimationClass(SlotMachineSymbol.State.WIN, value); } }

	public Dictionary<SlotMachineSymbol.State, SlotMachineAnimation.Animation> animations = new Dictionary<SlotMachineSymbol.State, SlotMachineAnimation.Animation>();
	
	/// <summary>
	/// Type names are resolved with Type.GetType. If the animation recorded for p_type is already a
	/// component of that type, the call returns early, so repeated calls do not stack components.
	/// Otherwise the old one is destroyed and a new one added, and it is registered only if it is a
	/// SlotMachineAnimation.Animation.
	/// </summary>
	public void InitAnimationClass(SlotMachineSymbol.State p_type, string p_className) {
		Type lType = Type.GetType(p_className);
		Component[] lComponents = symbol.gameObject.GetComponents(lType);

		SlotMachineAnimation.Animation lCurrentAnimation;
		if (animations.TryGetValue(p_type, out lCurrentAnimation)) {
			foreach (Component lComponent in lComponents) {
				if(lComponent == lCurrentAnimation) {
					return;
				}
			}

			if (lCurrentAnimation != null) {
				Destroy(lCurrentAnimation);
				animations.Remove(p_type);
			}
		}


		lCurrentAnimation = symbol.gameObject.AddComponent(lType) as SlotMachineAnimation.Animation;
		if (lCurrentAnimation != null) {
			lCurrentAnimation.Init(symbol);
			animations.Add(p_type, lCurrentAnimation);
		}
	}

	public void Init(SlotMachineSymbol p_symbol) {
		InitAnimationClass(SlotMachineSymbol.State.WIN, "SlotMachineAnimation.HighlightWin");
		InitAnimationClass(SlotMachineSymbol.State.ANTICIPATING, "SlotMachineAnimation.HighlightAnticipation");

        // Removing before adding keeps a single subscription no matter how often Init runs, as it
        // does during pool preparation and on each spawn.
        symbol.state.stateChangedEvent -= OnStateChanged;
        symbol.state.stateChangedEvent += OnStateChanged;
    }

    private void OnDespawned() {
        symbol.state.stateChangedEvent -= OnStateChanged;
    }

    private void OnStateChanged(StateMachine p_stateMachine, StateMachine.State p_fromState, StateMachine.State p_newState) {
		// Enum.Parse throws for a state name that is not a State member, so the symbol's state
		// machine may only use those names.
		SlotMachineSymbol.State lPrevState = (SlotMachineSymbol.State)Enum.Parse(typeof(SlotMachineSymbol.State), p_fromState.name);

		SlotMachineAnimation.Animation lPrevAnimation;
		if (animations.TryGetValue(lPrevState, out lPrevAnimation) && lPrevAnimation != null) {
			lPrevAnimation.Clear();
		}

		SlotMachineSymbol.State lCurrentState = (SlotMachineSymbol.State)Enum.Parse(typeof(SlotMachineSymbol.State), p_newState.name);

		SlotMachineAnimation.Animation lCurrentAnimation;
		if (animations.TryGetValue(lCurrentState, out lCurrentAnimation) && lCurrentAnimation != null) {
			lCurrentAnimation.Play();
		}
	}
}
