/*
 * Holds a win display panel. Awake records its starting position and scale and calls Reset, which
 * shows the normal background fully opaque, hides the special one at alpha 0, and restores that
 * position and scale.
 */
using UnityEngine.UI;
using UnityEngine;
public class WinBox : MonoBehaviour
{
    public static WinBox instance = null;

    public Image BackgroundNormal;
    public Image BackgroundSpecial;
    public ParticleSystem blastParticlSystem;
   
    public Text outcomeValueText;
    public Text outcomeTitleText;

    private Vector3 containerInitLocalPosition;
    private Vector3 containerInitLocalScale;

    public WinBox()
    {
        // The first WinBox constructed becomes instance, and later ones leave it unchanged.
        if (instance == null)
            instance = this;
    }

    // Use this for initialization
    public void Awake ()
    {
        containerInitLocalPosition = transform.localPosition;
        containerInitLocalScale = transform.localScale;
        Reset();
    }

    public void Reset()
    {
        BackgroundNormal.color = new Color(1, 1, 1, 1);
        BackgroundSpecial.color = new Color(1, 1, 1, 0);

        transform.localPosition = containerInitLocalPosition;
        transform.localScale = containerInitLocalScale;
    }
}
