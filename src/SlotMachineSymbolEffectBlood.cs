/*
 * Drives a _2dxFX_Blood component, reusing or adding it, with a looping tween from minValue to
 * maxValue over time seconds that writes TurnToLiquid and Heat together; OnDestroy stops the tween
 * and removes the component.
 */
using UnityEngine;

public class SlotMachineSymbolEffectBlood : SlotMachineSymbolEffect {
    _2dxFX_Blood blood;
    int tweenId;

    public float minValue;
    public float maxValue = 1;

    public LeanTweenType easeType = LeanTweenType.easeInOutSine;
    public LeanTweenType loopType = LeanTweenType.pingPong;

    public float time = 3;

    public override void Commit() {
		base.Commit();

		blood = GetComponent<_2dxFX_Blood>();
        if (blood == null) {
            blood = gameObject.AddComponent<_2dxFX_Blood>();
        }        

        // Cancels earlier tweens on this object so repeated Commits do not stack.
        LeanTween.cancel(gameObject);
        tweenId = LeanTween
            .value(gameObject, minValue, maxValue, time)
            .setEase(easeType)
            .setLoopType(loopType)
            .setOnUpdate((p_value) => {
                blood.TurnToLiquid = p_value;
                blood.Heat = p_value;
            }).id;
    }

    public void OnDestroy() {
        LeanTween.cancel(tweenId);
        DestroyImmediate(blood);
    }
}
