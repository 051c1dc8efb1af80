// Stand-in for 2DxFX (sprite shader effects), written from the game's calls: effect components as data holders.
using UnityEngine;

public class _2dxFX_ColorChange : MonoBehaviour
{
    public float _Saturation = 1f;
}

public class _2dxFX_Blood : MonoBehaviour
{
    public float TurnToLiquid;
    public float Heat;
}

public class _2dxFX_FireAdditive : MonoBehaviour
{
    public float _Value1, _Value2, _Value3;
}

public class _2dxFX_Outline : MonoBehaviour { }
