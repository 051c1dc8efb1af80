using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a bonus game with the machine's logo; the start button closes it and the game begins.
/// </summary>
public class GameBonusGameStartWindow : GenericWindow
{
	private static GameBonusGameStartWindow _instance;

	public Image logoImage;

	public GameBonusGameStartWindow() : base()
	{
		_instance = this;
	}

	public static GameBonusGameStartWindow instance
	{
		get
		{
			return _instance;
		}
	}

	public void Init(Sprite p_logo)
	{
		if(logoImage != null)
		{
			logoImage.sprite = p_logo;
		}
	}

	public void OnStartButton()
	{
		Close("GameBonusGameStartWindow_StartButton");
	}
}
