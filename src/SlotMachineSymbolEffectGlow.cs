/*
 * Ensures a _2dxFX_FireAdditive component and copies speed, intensity and fadeInside into its
 * _Value1, _Value2 and _Value3; destroying this component removes the effect immediately.
 */
using UnityEngine;

public class SlotMachineSymbolEffectGlow : SlotMachineSymbolEffect {
    _2dxFX_FireAdditive effect;

    public float speed = 70;
    public float intensity = .35f;
    public float fadeInside = 1;

    public override void Commit() {
		base.Commit();

		effect = GetComponent<_2dxFX_FireAdditive>();
        if (effect == null) {
            effect = gameObject.AddComponent<_2dxFX_FireAdditive>();
        }

        effect._Value1 = speed;
        effect._Value2 = intensity;
        effect._Value3 = fadeInside;
    }

    public void OnDestroy() {
        DestroyImmediate(effect);
    }
}
