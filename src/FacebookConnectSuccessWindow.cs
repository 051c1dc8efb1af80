/*
 * Rewards the first Facebook connection. On FacebookManager's firstTimeConnectedEvent it opens if
 * the grant has coins, and the opening text shows the amount and the player's Facebook name.
 * Collect disables the buttons under coinsOrigin, starts CoCollect on Core's runner, closes the
 * window and flies coins from coinsOrigin. Two seconds later CoCollect adds the grant to the
 * balance, commits it and posts the claim.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class FacebookConnectSuccessWindow : GenericWindow
{
	public GameObject coinsOrigin;
	public Text messageText;
	
	public FacebookConnectSuccessWindow() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ComManager.main.RegisterObjectListener("account", AccountHandler);

		FacebookManager.firstTimeConnectedEvent += OnFirstTimeConnected;
	
		openingEvent += OnOpening;
	}

	private void OnFirstTimeConnected()
	{
		if(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins > 0)
		{
			// The buttons are re-enabled here because Collect leaves them disabled after a
			// previous claim.
			Button[] buttons = coinsOrigin.GetComponentsInChildren<Button>(true);
			foreach(Button button in buttons)
			{
				button.interactable = true;
			}
			
			Open("FacebookManager_firstTimeConnectedEvent");
		}
	}

	private void AccountHandler(string p_object, JToken p_objectData, ComManager.RequestConfig p_requestConfig)
	{
	}

	public void Collect()
	{
		Button[] buttons = coinsOrigin.GetComponentsInChildren<Button>(true);
		foreach(Button button in buttons)
		{
			button.interactable = false;
		}

		Core.instance.StartCoroutine(CoCollect());

		Close();	
		
		if(coinsOrigin != null)
		{
			CoinsAnimatorManager.instance.AnimateCoins(coinsOrigin.transform.position, 20);
		}
	}

	public IEnumerator CoCollect()
	{
		yield return new WaitForSeconds(2.0f);

		// The flag is cleared before the balance change and Commit.
		AccountManager.main.accountData.lockDataChangedEvent = false;
		AccountManager.main.accountData.balance += ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins;
		AccountManager.main.accountData.Commit();
		
		ComManager.main.SendRequest("/bonuses/connect-to-facebook/actions/claim", new ComManager.RequestConfig{
			requestType = ComManager.RequestConfig.RequestType.POST,
			afterHandlersDelegate = delegate(Newtonsoft.Json.Linq.JToken p_responseData, ComManager.RequestConfig p_config) 
				{
					// Once the claim request's handlers have run, the window's canvas is turned
					// off.
					canvas.enabled = false;
				}
		});
	}

	public void OnOpening(GenericWindow p_window)
	{
		messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("FacebookConnectSuccessWindow_MessageText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins)).Replace("{PLAYER}", (string)FacebookManager.facebookUserData["name"]);
	}
}
