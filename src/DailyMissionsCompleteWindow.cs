/*
 * Shows a daily missions bonus and pays it out. The bonus text follows changes to
 * DailyMissionsData. CollectCoins plays a coin animation and starts CoCollectCoins on Core's
 * runner. That coroutine disables every button, waits two seconds, adds the grant to the balance,
 * commits it, posts the claim request and closes. Reset re-enables the buttons for the next
 * opening.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DailyMissionsCompleteWindow : GenericWindow
{
	public static DailyMissionsCompleteWindow instance = null;

	public Text bonusText;
	public Button collectButton;

	public DailyMissionsCompleteWindow() : base() 
	{
		instance = this;
	}

	public override void Awake()
	{
		base.Awake();

		ComDataManager.main.ListenTo<DailyMissionsData>("dailyMissions").dataChangedEvent += OnDailyMissionsDataChanged;
	}

	private void OnDailyMissionsDataChanged(DailyMissionsData p_data)
	{
		bonusText.text = I2.Loc.LocalizationManager.GetTermTranslation("DailyMissionsCompleteWindow_BonusText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<DailyMissionsData>().grant.coins, false));
	}

	public void CollectCoins()
	{
		CoinsAnimatorManager.instance.AnimateCoins(collectButton.transform.position, 50);
		
		// The coroutine runs on Core.instance rather than on this window, so it is not tied to
		// this window's own GameObject while the window closes.
		Core.instance.StartCoroutine(CoCollectCoins());
	}

	public IEnumerator CoCollectCoins()
	{
		Button[] buttons = GetComponentsInChildren<Button>(true);
		foreach(Button button in buttons)
		{
			button.interactable = false;
		}

		yield return new WaitForSeconds(2.0f);

		// The balance is updated and committed locally before the claim request is sent, so the
		// coins show without waiting for the server.
		AccountManager.main.accountData.balance += ComDataManager.main.GetDataObject<DailyMissionsData>().grant.coins;
		AccountManager.main.accountData.Commit();

		ComManager.main.SendRequest("bonuses/missions/actions/claim", new ComManager.RequestConfig{
			requestType = ComManager.RequestConfig.RequestType.POST,
			afterHandlersDelegate = delegate(Newtonsoft.Json.Linq.JToken p_responseData, ComManager.RequestConfig p_config) 
				{
					ReportingManager.instance.RecordEvent("dailyMissionsCollected", new System.Collections.Generic.Dictionary<string, object>{
						{"realtimeSinceStartup", (int)(Time.realtimeSinceStartup * 1000.0f)}
					});
				}
		});

		Close("DailyMissionsCompleteWindow_CollectCoinsButton");
	}

	public override void Reset()
	{
		base.Reset();

		Button[] buttons = GetComponentsInChildren<Button>(true);
		foreach(Button button in buttons)
		{
			button.interactable = true;
		}
	}
}
