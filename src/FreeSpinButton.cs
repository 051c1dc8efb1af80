/*
 * A UI Button subclass that only adds a public Text field, spinsLeftText.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeSpinButton : Button
{
	public Text spinsLeftText;
}
