using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Win window whose coins text counts up from zero to the win once the window has opened.
/// </summary>
public class GenericGameWinWindow : GenericWindow
{
	public Text coinsText;
	public float countUpTime = 2f;

	private long coins = 0;

	public GenericGameWinWindow() : base() {}

	public override void Awake()
	{
		base.Awake();

		openedEvent += OnOpened;
	}

	/// <summary>
	/// Must run before Open.
	/// </summary>
	public void Init(long p_coins)
	{
		coins = p_coins;
	}

	public override void Reset()
	{
		base.Reset();

		if(coinsText != null)
		{
			coinsText.text = Tools.FormatCurrency(0, true, false);
		}
	}

	private void OnOpened(GenericWindow p_window)
	{
		LeanTween.value(gameObject, 0f, coins, countUpTime)
			.setEase(LeanTweenType.easeOutSine)
			.setOnUpdate((float p_value) => { SetCoinsText((long)p_value); })
			.setOnComplete(() => { SetCoinsText(coins); });
	}

	private void SetCoinsText(long p_coins)
	{
		if(coinsText != null)
		{
			coinsText.text = Tools.FormatCurrency(p_coins, true, false);
		}
	}

	public void OnCollectButton()
	{
		Close("GenericGameWinWindow_CollectButton");
	}
}
