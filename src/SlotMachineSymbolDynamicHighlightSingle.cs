/*
 * Moves its GameObject endlessly through localPositions: Init snaps it to the first point, and
 * each Step tweens to the next over 0.75 s, wrapping around, until OnDestroy cancels the tween.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotMachineSymbolDynamicHighlightSingle : MonoBehaviour {
    public int index;

    public List<Vector3> localPositions = new List<Vector3>();

    public void Init() {
        if (localPositions.Count == 0) {
            return;
        }

        transform.localPosition = localPositions[0];

        Step();
    }

    public void Step() {
        index++;

        if (index >= localPositions.Count) {
            index = 0;
        }

        LeanTween.moveLocal(gameObject, localPositions[index], .75f).setOnComplete(() => Step());
    }
    
    public void OnDestroy() {
        LeanTween.cancel(gameObject);
    }
}
