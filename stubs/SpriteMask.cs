// Stand-in for the Sprite Mask asset (SpriteMask, SkipMasking), written from the game's calls: data holders.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteMask : MonoBehaviour
{
    public List<Transform> maskedObjects = new List<Transform>();
    public bool forceDefaultMaterialOnChilds = true;
    public bool forceIndividualMaterialOnChilds;
    public int updateCount;

    public void updateMaskingComponents() { updateCount++; }
}

public class SkipMasking : MonoBehaviour { }
