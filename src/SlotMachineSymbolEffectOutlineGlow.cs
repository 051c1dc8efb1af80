/*
 * Ensures a _2dxFX_Outline component exists when committed and removes it immediately when this
 * component is destroyed.
 */
using UnityEngine;

public class SlotMachineSymbolEffectOutlineGlow : SlotMachineSymbolEffect {
    _2dxFX_Outline effect;

    public float speed = 70;
    public float intensity = .35f;
    public float fadeInside = 1;

    public override void Commit() {
		base.Commit();

		effect = GetComponent<_2dxFX_Outline>();
        if (effect == null) {
            effect = gameObject.AddComponent<_2dxFX_Outline>();
        }
	}

    public void OnDestroy() {
        DestroyImmediate(effect);
    }
}
