using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Registers the device on the first run and logs in with the kept access token afterwards. The
/// account data follows every reply's "account" key.
/// </summary>
public class AccountManager
{
	private static AccountManager _main = null;

	public string sessionId = string.Empty;

	private bool _isLoggedIn = false;

	public static AccountManager main
	{
		get
		{
			if(_main == null)
			{
				_main = new AccountManager();
			}
			return _main;
		}
	}

	/// <summary>
	/// Kept from every reply's "account" key: populated and committed, so a locked account data
	/// holds the event.
	/// </summary>
	public AccountData accountData
	{
		get { return ComDataManager.main.ListenTo<AccountData>("account"); }
	}

	/// <summary>
	/// A kept access token means this device registered before.
	/// </summary>
	public bool isRegistered
	{
		get { return !string.IsNullOrEmpty(ComManager.main.accessToken); }
	}

	/// <summary>
	/// True once the register or login reply came.
	/// </summary>
	public bool isLoggedIn
	{
		get { return _isLoggedIn; }
	}

	public void Start(string p_sessionId)
	{
		sessionId = p_sessionId == null ? string.Empty : p_sessionId;
		_isLoggedIn = false;

		// Listened before the first reply (the notification action reads the periodic bonus).
		ComDataManager.main.ListenTo<AccountData>("account");
		ComDataManager.main.ListenTo<PeriodicBonusData>("periodicBonus");
	}

	public void Register()
	{
		// The reply's accessToken is kept by ComManager.
		SendAccountRequest("accounts");
	}

	public void Login()
	{
		SendAccountRequest("mine/actions/login");
	}

	private void SendAccountRequest(string p_function)
	{
		ComManager.RequestConfig config = new ComManager.RequestConfig();
		config.requestType = ComManager.RequestConfig.RequestType.POST;
		config.requestBodyDictionary = new Dictionary<string, object> { { "deviceId", Tools.uniqueDeviceId } };
		config.afterHandlersDelegate = OnAccountReply;

		ComManager.main.SendRequest(p_function, config);
	}

	private void OnAccountReply(JToken p_responseData, ComManager.RequestConfig p_config)
	{
		if(p_responseData == null)
		{
			Debug.Log("AccountManager.OnAccountReply: no JSON in the reply to " + p_config.function);
			return;
		}

		JToken error = p_responseData["error"];
		if(error != null)
		{
			// The server no longer knows the kept token: start again as a new device.
			if(p_config.function == "mine/actions/login" && error.Type == JTokenType.Object && (string)error["code"] == "unauthorized")
			{
				Register();
			}
			else
			{
				Debug.Log("AccountManager.OnAccountReply: " + p_config.function + ": " + error.ToString());
			}
			return;
		}

		_isLoggedIn = true;
	}
}
