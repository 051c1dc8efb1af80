/*
 * Base for symbol effects: Awake runs Commit, and despawning removes this component.
 */
using UnityEngine;

public class SlotMachineSymbolEffect : MonoBehaviour {    
    public virtual void Awake() {
        Commit();
	}

	public virtual void Commit() {

	}

    public virtual void OnDespawned() {
        Destroy(this);
    }
}
