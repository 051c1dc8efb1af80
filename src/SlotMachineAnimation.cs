using UnityEngine;

namespace SlotMachineAnimation {
	/// <summary>
	/// A symbol state's look; SlotMachineSymbolAnimator adds it by type name and plays it while the
	/// symbol is in that state.
	/// </summary>
	public abstract class Animation : MonoBehaviour {
		protected SlotMachineSymbol symbol;

		public virtual void Init(SlotMachineSymbol p_symbol) {
			symbol = p_symbol;
		}

		public abstract void Play();
		public abstract void Clear();
	}

	/// <summary>
	/// Pulses the symbol's scale and adds an effect until cleared.
	/// </summary>
	public abstract class Highlight : Animation {
		public float pulseScale = 1.1f;
		public float pulseTime = 0.35f;

		private int tweenId = -1;
		private Vector3 initialScale;
		private SlotMachineSymbolEffect effect;

		protected abstract SlotMachineSymbolEffect AddEffect();

		public override void Play() {
			Clear();
			initialScale = transform.localScale;
			tweenId = LeanTween.scale(gameObject, initialScale * pulseScale, pulseTime)
				.setEase(LeanTweenType.easeInOutSine)
				.setLoopType(LeanTweenType.pingPong).id;
			effect = AddEffect();
		}

		public override void Clear() {
			StopPulse();
			// At once: a new effect added in the same frame would otherwise share the old one's
			// 2dxFX component, which the old one removes when destroyed.
			if (effect != null) {
				DestroyImmediate(effect);
			}
			effect = null;
		}

		/// <summary>
		/// The effect removes itself on despawn.
		/// </summary>
		public void OnDespawned() {
			StopPulse();
			effect = null;
		}

		private void StopPulse() {
			if (tweenId >= 0) {
				LeanTween.cancel(tweenId);
				tweenId = -1;
				transform.localScale = initialScale;
			}
		}
	}

	public class HighlightWin : Highlight {
		protected override SlotMachineSymbolEffect AddEffect() {
			return gameObject.AddComponent<SlotMachineSymbolEffectGlow>();
		}
	}

	public class HighlightAnticipation : Highlight {
		protected override SlotMachineSymbolEffect AddEffect() {
			return gameObject.AddComponent<SlotMachineSymbolEffectOutlineGlow>();
		}
	}
}
