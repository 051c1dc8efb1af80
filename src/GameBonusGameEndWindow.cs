using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ends a bonus game with the machine's logo, the coins won and a summary; collect closes it.
/// </summary>
public class GameBonusGameEndWindow : GenericWindow
{
	private static GameBonusGameEndWindow _instance;

	public Image logoImage;
	public Text coinsText;
	public Text summaryText;

	public GameBonusGameEndWindow() : base()
	{
		_instance = this;
	}

	public static GameBonusGameEndWindow instance
	{
		get
		{
			return _instance;
		}
	}

	public void Init(Sprite p_logo, GrantData p_grant, string p_summary)
	{
		if(logoImage != null)
		{
			logoImage.sprite = p_logo;
		}

		if(coinsText != null)
		{
			coinsText.text = Tools.FormatCurrency(p_grant != null ? p_grant.coins : 0, true, false);
		}

		if(summaryText != null)
		{
			summaryText.text = p_summary;
		}
	}

	public void OnCollectButton()
	{
		Close("GameBonusGameEndWindow_CollectButton");
	}
}
