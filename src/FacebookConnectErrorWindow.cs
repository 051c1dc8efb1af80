/*
 * Offers another chance to connect to Facebook after a login is cancelled. It opens on
 * FacebookManager's loginCanceledEvent, but only when the connect grant has coins, and fills the
 * message with that amount. ConnectToFacebook closes the window before retrying the login. It
 * reports the result as an error, cancel or success analytics event tagged with this window as the
 * link.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;
using Newtonsoft.Json.Linq;

public class FacebookConnectErrorWindow : GenericWindow
{
	public Text messageText;
	
	public FacebookConnectErrorWindow() : base() {}
	
	public override void Awake()
	{
		base.Awake();
		
		ComManager.main.RegisterObjectListener("account", AccountHandler);

		FacebookManager.loginCanceledEvent += OnLoginCanceled;
	}

	private void OnLoginCanceled()
	{
		// With no coins to offer, the cancellation is ignored and the window stays closed.
		if(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins > 0)
		{
			messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("FacebookConnectErrorWindow_MessageText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins));
			Open("FacebookManager_loginCanceledEvent");
		}
	}

	private void AccountHandler(string p_object, JToken p_objectData, ComManager.RequestConfig p_requestConfig)
	{
	}

	public void ConnectToFacebook()
	{
		Close("AttemptToConnect");

		FacebookManager.LoginToFacebook( delegate(ILoginResult p_loginResult) 
		{
			if(!string.IsNullOrEmpty(p_loginResult.Error))
			{
				Dictionary<string, string> eventValue = new Dictionary<string, string>();
				eventValue.Add("link", "FacebookConnectErrorWindow");
				AppsFlyer.trackRichEvent("facebook_connect_error", eventValue);
			}
			else if(p_loginResult.Cancelled)
			{
				Dictionary<string, string> eventValue = new Dictionary<string, string>();
				eventValue.Add("link", "FacebookConnectErrorWindow");
				AppsFlyer.trackRichEvent("facebook_connect_canceled", eventValue);
			}
			else if(FB.IsLoggedIn)
			{
				Dictionary<string, string> eventValue = new Dictionary<string, string>();
				eventValue.Add("link", "FacebookConnectErrorWindow");
				AppsFlyer.trackRichEvent("facebook_connect_successful", eventValue);
			}
		});
	}
}
