/*
 * Checks symbol visuals in the pirates game and the effects manager. On the symbol side it covers
 * anticipation state and outline after scatters, win and idle state effects, the blood effect, the
 * dynamic highlight's path, and cleanup on despawn. On the effects side it covers particle effect
 * spawning with scaling, layer, looping and self-destruction.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VisualsTests
{
	[Fact]
	public void SymbolsShowTheirStateAnimationsAndEffectsUntilDespawnedAndTheHighlightCirclesThem()
	{
		SlotMachine m = Play.Open("pirates");
		// Scatters on reels 0 and 2: reels 3 and 4 anticipate.
		Play.Force("S A PA", "B Q K", "S PA A", "K A A", "J K J");
		// Reel 3 is one of the reels expected to anticipate.
		SlotMachineReel reel = m.reels[3];
		GameBarWindow.instance.Spin();
		Play.Until(() => reel.anticipation != null, "the anticipation");
		Assert.All(reel.displayReel, s => Assert.Equal("ANTICIPATING", s.state.currentState.name));
		Assert.All(reel.displayReel, s => Assert.NotNull(s.GetComponent<_2dxFX_Outline>()));
		Play.Until(() => m.stateMachine.currentState.name == "IDLE", "the spin");
		// The outline is removed once the machine returns to IDLE.
		Assert.All(reel.displayReel, s => Assert.Null(s.GetComponent<_2dxFX_Outline>()));

		SlotMachineSymbol symbol = reel.GetSymbolByGridIndex(1);
		// WIN adds a fire effect and grows the symbol. Returning to IDLE removes the effect and
		// restores unit scale.
		symbol.state.ReplaceState("WIN");
		Assert.Equal(70f, symbol.GetComponent<_2dxFX_FireAdditive>()._Value1);
		EngineHost.RunFrames(5);
		Assert.True(symbol.transform.localScale.x > 1f);
		symbol.state.ReplaceState("IDLE");
		Assert.Null(symbol.GetComponent<_2dxFX_FireAdditive>());
		Assert.Equal(Vector3.one, symbol.transform.localScale);

		symbol.state.ReplaceState("ANTICIPATING");
		symbol.gameObject.AddComponent<SlotMachineSymbolEffectBlood>();
		symbol.gameObject.AddComponent<SlotMachineSymbolDynamicHighlight>().Init(m, "SymbolHighlightSuperStack.prefab");
		Bounds bounds = symbol.GetComponent<SpriteRenderer>().sprite.bounds;
		Transform highlight = symbol.transform.FindChild("SymbolDynamicHighlight1");
		// The highlight starts at the sprite's top-left corner at z -10. It is at the top-right
		// after 23 frames and at the bottom-right after 23 more, so it circles the sprite's bounds
		// clockwise.
		Assert.Equal(new Vector3(bounds.min.x, bounds.max.y, -10), highlight.localPosition);
		EngineHost.RunFrames(23);
		Assert.True(symbol.GetComponent<_2dxFX_Blood>().Heat > 0f);
		Assert.Equal(new Vector3(bounds.max.x, bounds.max.y, -10), highlight.localPosition);
		EngineHost.RunFrames(23);
		Assert.Equal(new Vector3(bounds.max.x, bounds.min.y, -10), highlight.localPosition);

		// Despawning, then stepping one frame, must strip every added effect component and every
		// child.
		reel.assetsManager.Despawn(symbol.gameObject);
		EngineHost.Step();
		Assert.Null(symbol.GetComponent<SlotMachineSymbolEffect>());
		Assert.Null(symbol.GetComponent<_2dxFX_Outline>());
		Assert.Null(symbol.GetComponent<_2dxFX_Blood>());
		Assert.Null(symbol.GetComponent<SlotMachineSymbolDynamicHighlight>());
		Assert.Equal(0, symbol.transform.childCount);
	}

	[Fact]
	public void TheInspectorTestTriggerSpawnsAScaledSelfDestructingEffectOnItsLayer()
	{
		Play.NewRun();
		EffectsManager effects = EffectsManager.instance;
		// The manager reads doTest on the next frame, spawns one effect and clears the flag.
		effects.doTest = true;
		EngineHost.Step();
		ParticleSystem effect = effects.GetComponentsInChildren<ParticleSystem>().Single();
		Assert.False(effects.doTest);
		// The spawned effect is scaled: its particle limit and emission rate both carry a factor
		// of 100.
		Assert.Equal(1000 * 100 * 5, effect.maxParticles);
		Assert.Equal(100f, effect.emission.rateMultiplier);
		Assert.False(effect.loop);
		Assert.True(effect.isPlaying);
		Assert.Equal(LayerMask.NameToLayer("Camera2"), effect.gameObject.layer);
		// The effect's parent's parent is the manager, so the system sits one level down, inside a
		// holder object.
		Assert.Same(effects.transform, effect.transform.parent.parent);
		// The effect does not loop, so it must destroy itself within 400 frames. A destroyed Unity
		// object compares equal to null.
		Play.Until(() => effect == null, "the effect's end", 400);
	}

	[Fact]
	public void ALoopingEffectLoopsWithItsChildrenAndStays()
	{
		Play.NewRun();
		GameObject prefab = new GameObject("Prefab");
		prefab.AddComponent<ParticleSystem>();
		GameObject child = new GameObject("Child");
		child.transform.parent = prefab.transform;
		// The child is deliberately non-looping; instantiating with the loop flag must turn
		// looping on for the copy.
		child.AddComponent<ParticleSystem>().loop = false;
		prefab.SetActive(false);
		ParticleSystem effect = EffectsManager.instance.InstantiateParticleSystem(prefab, 2, true, false, "UI");
		ParticleSystem copy = effect.transform.GetChild(0).GetComponent<ParticleSystem>();
		Assert.True(copy.loop);
		Assert.True(copy.isPlaying);
		Assert.Equal(LayerMask.NameToLayer("UI"), copy.gameObject.layer);
		EngineHost.RunFrames(600);
		// With the loop flag set, the effect must still exist and be playing after 600 frames.
		Assert.True(effect != null && effect.isPlaying);
	}
}
