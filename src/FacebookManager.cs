/*
 * Wraps Facebook SDK initialization, login and profile fetching, and links the Facebook account to
 * the game server. Everything is static, and Init must have completed before LoginToFacebook or
 * RefreshUserData is called, because both throw otherwise. A successful login parses the raw
 * result into facebookUserData, posts the access token to the server, then asks for /me, whose
 * success posts the token again and raises the logged-in event. Outcomes reach listeners through
 * static events, and StandardLoginToFacebook adds AppsFlyer tracking on top of the login.
 */
using Facebook.Unity;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class FacebookManager {
	/// <summary>
	/// Callers must read the public message field, because the base Exception.Message keeps its
	/// default text.
	/// </summary>
	public class FacebookException : System.Exception {
		public string message = string.Empty;
	}

	public class NotInitializedException : FacebookException {}
	public class AlreadyConnectedException : FacebookException {}
	public class NotConnectedException : FacebookException {}

	public delegate void FacebookInitEventHandler();
	public delegate void FirstTimeConnectedEventHandler();
	private delegate void NoParamsDelegate();


	/// <summary>
	/// Read permissions requested by LoginToFacebook.
	/// </summary>
	static private List<string> permissions = new List<string>() {"public_profile", "email", "user_friends", "user_birthday"};
	public FacebookData facebookData = new FacebookData();
	public static JObject facebookUserData = new JObject();

	/// <summary>
	/// Becomes true only inside FB.Init's completion callback, so Init returns early only after an
	/// earlier initialization has finished.
	/// </summary>
	private static bool isInit = false;

	public static event FirstTimeConnectedEventHandler firstTimeConnectedEvent;
	public static void RaiseFirstTimeConnectedEvent () {
		if (firstTimeConnectedEvent != null) {
			firstTimeConnectedEvent();
		}
	}

	public static event FirstTimeConnectedEventHandler loggedInEvent;
	public static void RaiseLoggedInEvent () {
		if (loggedInEvent != null) {
			loggedInEvent();
		}
	}
	
	public static event FirstTimeConnectedEventHandler loginCanceledEvent;
	public static void RaiseLoginCanceledEvent () {
		if (loginCanceledEvent != null) {
			loginCanceledEvent();
		}
	}
	
	public static event FirstTimeConnectedEventHandler loginFailedEvent;
	public static void RaiseLoginFailedEvent () {
		if (loginFailedEvent != null) {
			loginFailedEvent();
		}
	}

	// Store individual values to PlayerPrefs
	private static void StoreData(string p_key, string p_value) {
		PlayerPrefs.SetString("FacebookManager." + p_key, p_value);
	}
	
	// Load individual values from PlayerPrefs
	private static string GetData(string p_key) {
		return PlayerPrefs.GetString("FacebookManager." + p_key);
	}
	
	/// <summary>
	/// The second delegate ignores the SDK's Unity visibility changes, and the listener is
	/// registered before FB.Init is called.
	/// </summary>
	public static void Init(FacebookInitEventHandler p_initCallback = null) {
		// Return if it's already initialized
		if(isInit) {
			return;
		}
		
		// Setup listeners
		ComDataManager.main.ListenTo<ConnectToFacebookData>("connectToFacebook");
		
		FB.Init(
			delegate() {
				isInit = true;
				if(p_initCallback != null) {
					p_initCallback();
				}
				return;
			},
			delegate(bool isUnityShown) {
				return;
			}
		);
	}
	
	public static void StandardLoginToFacebook() {
		LoginToFacebook(delegate(ILoginResult p_loginResult) {
			// A null result comes back with no tracking and no events.
			if(p_loginResult == null) {
				return;
			}
			
			// DISPLAY ERROR (LoginToFacebook raised the failed event)
			if (!string.IsNullOrEmpty(p_loginResult.Error)) {
				Dictionary<string, string> eventParams = new Dictionary<string, string>();
				eventParams.Add("link", "StandardLoginToFacebook");
				AppsFlyer.trackRichEvent( "facebook_connect_error", eventParams );
			}
			// CANCELLED (LoginToFacebook raised the canceled event)
			else if (p_loginResult.Cancelled) {
				Dictionary<string, string> eventParams = new Dictionary<string, string>();
				eventParams.Add("link", "StandardLoginToFacebook");
				AppsFlyer.trackRichEvent( "facebook_connect_canceled", eventParams );
			}
			// SUCCESS
			else {
				// LoginToFacebook's success branch also starts RefreshUserData, which raises
				// loggedInEvent again when /me succeeds. As a result, listeners can receive it
				// twice for one login.
				if(FB.IsLoggedIn) {
					RaiseLoggedInEvent();
					
					Dictionary<string, string> eventParams = new Dictionary<string, string>();
					eventParams.Add("link", "StandardLoginToFacebook");
					AppsFlyer.trackRichEvent( "facebook_connect_success", eventParams );
				} else {
				}
			}
		});
	}
	
	public static void LoginToFacebook(FacebookDelegate<ILoginResult> p_loginCallback = null) {
		// The initialization check comes first, so an uninitialized SDK reports
		// NotInitializedException even if some other state is also wrong.
		if(!FB.IsInitialized) {
			throw new NotInitializedException { message = "FacebookManager.LoginToFacebook: Not initialized" };
		}
		
		if(FB.IsLoggedIn) {
			throw new AlreadyConnectedException { message = "FacebookManager.LoginToFacebook: Already logged in" };
		}
		
		FB.LogInWithReadPermissions(
			permissions,
			delegate(ILoginResult p_result)
			{
				if(p_result == null) {
					return;
				}
				
				// ERROR
				if (!string.IsNullOrEmpty(p_result.Error)) {
					RaiseLoginFailedEvent();
				}
				// CANCELLED
				else if (p_result.Cancelled) {
					RaiseLoginCanceledEvent();
				}
				// SUCCESS
				else if (!string.IsNullOrEmpty(p_result.RawResult)) {
					// Success needs a non-empty raw result. When the result has no error, no
					// cancellation and no raw result, no event fires, but the callback still runs.
					facebookUserData = JObject.Parse(p_result.RawResult);
					
					UpdateAccountManager();
					RefreshUserData();
				}
				
				// The callback runs after the events have been raised and after RefreshUserData
				// has been started, but before the /me response arrives.
				if(p_loginCallback != null) {
					p_loginCallback(p_result);
				}
			}
		);
	}

	public static void RefreshUserData(FacebookDelegate<IGraphResult> p_userDataCallback = null) {
		if(!FB.IsInitialized) {
			throw new NotInitializedException { message = "FacebookManager.RefreshUserData: Not initialized" };
		}
		
		if(!FB.IsLoggedIn) {
			throw new NotConnectedException { message = "FacebookManager.RefreshUserData: Not logged in" };
		}

		FB.API(
			"/me", HttpMethod.GET,
			delegate(IGraphResult p_result) {
				if(p_result == null) {
					return;
				}
				
				// ERROR
				if (!string.IsNullOrEmpty(p_result.Error)) {
				}
				// CANCELLED
				else if (p_result.Cancelled) {
				}
				// SUCCESS
				else if (!string.IsNullOrEmpty(p_result.RawResult)) {
					// Replaces the login result with the /me profile, which later
					// UpdateAccountManager calls read.
					facebookUserData = JObject.Parse(p_result.RawResult);

					UpdateAccountManager();
					RaiseLoggedInEvent();
				}
				
				if(p_userDataCallback != null) {
					p_userDataCallback(p_result);
				}
			}
		);
	}
	
	private static void UpdateAccountManager() {
		// The token comes from AccessToken.CurrentAccessToken, while facebookUserData is used only
		// for the id that is stored afterwards.
		if(facebookUserData == null) {
			return;
		}
		
		// Connect to facebook
		Dictionary<string,object> requestBodyDictionary = new Dictionary<string,object>();
		requestBodyDictionary.Add("fbAccessToken", AccessToken.CurrentAccessToken.TokenString);
		requestBodyDictionary.Add("fbId", AccessToken.CurrentAccessToken.UserId);
		
		ComManager.RequestConfig facebookConnectRequestConfig = new ComManager.RequestConfig();
		facebookConnectRequestConfig.requestBodyDictionary = requestBodyDictionary;
		facebookConnectRequestConfig.requestType = ComManager.RequestConfig.RequestType.POST;
		facebookConnectRequestConfig.handleErrorObject = false;
		facebookConnectRequestConfig.afterHandlersDelegate = delegate(JToken p_responseData, ComManager.RequestConfig p_config) {
			// UpdateAccountManager runs after both login and /me. The PlayerPrefs flag makes the
			// first-time engagement request and event happen only once for stored preferences,
			// however many connect responses arrive.
			if(PlayerPrefs.GetInt("FacebookManager.FirstTimeConnected", 0) == 0) {
				PlayerPrefs.SetInt("FacebookManager.FirstTimeConnected", 1);
				DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_Facebook_Connected_FirstTime", null);
				RaiseFirstTimeConnectedEvent();
			}
		};
		
		ComManager.main.SendRequest("/mine/actions/connect-to-facebook", facebookConnectRequestConfig);
		// Set right after the request is sent, without waiting for the server's answer.
		AccountManager.main.accountData.facebookId = (string) facebookUserData["id"];
	}
}
