// Stands in for the Unity engine's UI module (not rebuilt; plain stand-in): graphics and selectables as data holders.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour { public Color color = Color.white; }

public class Text : Graphic
{
    public string text = string.Empty;
    public int fontSize = 14;
}

public class Image : Graphic
{
    public Sprite sprite;
    public float fillAmount = 1;
}

public class Selectable : UIBehaviour
{
    public bool interactable = true;
    public Graphic targetGraphic;
    public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
}

public class Toggle : Selectable
{
    public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged = new ToggleEvent();
    bool isOnValue = true;

    public bool isOn
    {
        get => isOnValue;
        set { if (isOnValue != value) { isOnValue = value; onValueChanged.Invoke(value); } }
    }
}
