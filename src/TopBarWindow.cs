/*
 * Fills the three optional text fields from AccountManager.main.accountData when Awake runs, again
 * on each dataChangedEvent of that object, and again on Reset, so the bar shows whatever the
 * latest change left there. The constructor records the most recently built window for the static
 * instance property. Awake also captures the piggy bank's resting position, which ShakePiggyBank
 * offsets from while shaking and restores at the end.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top bar: balance, XP and level follow the account data; the piggy bank shakes after spins.
/// </summary>
public class TopBarWindow : GenericWindow
{
	private static TopBarWindow _instance;

	public Text balanceText;
	public Text xpText;
	public Text levelText;
	public ParticleSystem xpParticles;
	public GameObject piggyBankButton;
	public float piggyBankShakeDistance = 5f;

	/// <summary>
	/// Captured once in Awake; every shake is added to this position and ends by snapping back to
	/// it, so a move of the button made after Awake is undone by the next shake.
	/// </summary>
	private Vector3 piggyBankLocalPosition;

	public TopBarWindow() : base()
	{
		_instance = this;
	}

	public static TopBarWindow instance
	{
		get
		{
			return _instance;
		}
	}

	public override void Awake()
	{
		base.Awake();

		if(piggyBankButton != null)
		{
			piggyBankLocalPosition = piggyBankButton.transform.localPosition;
		}

		// Subscribing and then applying the current data once fills the fields at start even if no
		// change event fires afterwards.
		AccountManager.main.accountData.dataChangedEvent += OnAccountDataChanged;
		OnAccountDataChanged(AccountManager.main.accountData);
	}

	public override void Reset()
	{
		base.Reset();

		OnAccountDataChanged(AccountManager.main.accountData);
	}

	private void OnAccountDataChanged(AccountData p_data)
	{
		if(balanceText != null)
		{
			// Default FormatCurrency options give full digits with separators, so a balance of
			// 1234567 shows "1,234,567", never an abbreviation.
			balanceText.text = Tools.FormatCurrency(p_data.balance);
		}

		if(xpText != null)
		{
			xpText.text = p_data.xp.ToString() + "/" + p_data.xpForNextLevel.ToString();
		}

		if(levelText != null)
		{
			levelText.text = p_data.level.ToString();
		}
	}

	/// <summary>
	/// Shakes the piggy bank sideways for p_time seconds, fading out, then calls p_callback (may be
	/// null).
	/// </summary>
	public void ShakePiggyBank(float p_time, System.Action p_callback)
	{
		LeanTween.value(gameObject, 0f, 1f, p_time)
			.setOnUpdate((float p_value) =>
			{
				if(piggyBankButton != null)
				{
					// The phase runs up to 8π·p_time, which gives four full sideways swings per
					// second of duration (p_time 0.5 gives two). The amplitude falls linearly from
					// piggyBankShakeDistance to 0, so halfway through it is 2.5 with the default
					// 5.
					float offset = Mathf.Sin(p_value * Mathf.PI * 8f * p_time) * piggyBankShakeDistance * (1f - p_value);
					piggyBankButton.transform.localPosition = piggyBankLocalPosition + new Vector3(offset, 0f, 0f);
				}
			})
			.setOnComplete(() =>
			{
				if(piggyBankButton != null)
				{
					// The last update may not land exactly on p_value 1, so the resting position
					// is restored explicitly instead of relying on the offset reaching zero.
					piggyBankButton.transform.localPosition = piggyBankLocalPosition;
				}

				if(p_callback != null)
				{
					p_callback();
				}
			});
	}
}
