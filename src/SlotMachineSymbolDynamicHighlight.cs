/*
 * Adds two copies of a highlight prefab as children of a symbol sprite and sends each one around
 * the sprite's four corners in a loop. Both go clockwise (top-left, top-right, bottom-right,
 * bottom-left) but start at opposite corners, so they stay half a lap apart. The sprite's local
 * bounds fit because the copies are children of this transform, and z -10 gives them a separate
 * depth from the sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotMachineSymbolDynamicHighlight : MonoBehaviour {
    SlotMachine slotMachine;
    SpriteRenderer spriteRenderer;
    List<SlotMachineSymbolDynamicHighlightSingle> highlighters = new List<SlotMachineSymbolDynamicHighlightSingle>();
    public void Init(SlotMachine p_slotMachine, string p_prefab) {
        slotMachine = p_slotMachine;

        spriteRenderer = GetComponent<SpriteRenderer>();

        // The prefab comes from the machine's assets manager, and the corner maths needs a
        // SpriteRenderer with a sprite on this GameObject.
        GameObject lDynamicHighlight = slotMachine.assetsManager.GetAsset<GameObject>(p_prefab);
        GameObject lHighlighterOne = Instantiate<GameObject>(lDynamicHighlight);
        lHighlighterOne.name = "SymbolDynamicHighlight1";
        lHighlighterOne.transform.parent = transform;
        
        SlotMachineSymbolDynamicHighlightSingle lHighlightSingleOne = lHighlighterOne.AddComponent<SlotMachineSymbolDynamicHighlightSingle>();
        lHighlightSingleOne.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.min.x, spriteRenderer.sprite.bounds.max.y, -10));
        lHighlightSingleOne.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.max.x, spriteRenderer.sprite.bounds.max.y, -10));
        lHighlightSingleOne.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.max.x, spriteRenderer.sprite.bounds.min.y, -10));
        lHighlightSingleOne.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.min.x, spriteRenderer.sprite.bounds.min.y, -10));
        highlighters.Add(lHighlightSingleOne);
        lHighlightSingleOne.Init();

        GameObject lHighlighterTwo = Instantiate<GameObject>(lDynamicHighlight);
        lHighlighterTwo.name = "SymbolDynamicHighlight2";
        SlotMachineSymbolDynamicHighlightSingle lHighlightSingleTwo = lHighlighterTwo.AddComponent<SlotMachineSymbolDynamicHighlightSingle>();
        lHighlighterTwo.transform.parent = transform;
        lHighlightSingleTwo.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.max.x, spriteRenderer.sprite.bounds.min.y, -10));
        lHighlightSingleTwo.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.min.x, spriteRenderer.sprite.bounds.min.y, -10));
        lHighlightSingleTwo.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.min.x, spriteRenderer.sprite.bounds.max.y, -10));
        lHighlightSingleTwo.localPositions.Add(new Vector3(spriteRenderer.sprite.bounds.max.x, spriteRenderer.sprite.bounds.max.y, -10));
        highlighters.Add(lHighlightSingleTwo);
        lHighlightSingleTwo.Init();
    }

    /// <summary>
    /// Removing this component on despawn runs OnDestroy, which destroys both highlight objects, so
    /// a pooled symbol comes back without them.
    /// </summary>
    public void OnDespawned() {
        DestroyImmediate(this);
    }

    public void OnDestroy() {
        foreach(SlotMachineSymbolDynamicHighlightSingle lDynamicHighlightSingle in highlighters) {
            if (lDynamicHighlightSingle != null) {
                DestroyImmediate(lDynamicHighlightSingle.gameObject);
            }
        }
    }
}
