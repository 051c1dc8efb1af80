/*
 * Runs the app's startup work as an ordered list of coroutine steps while a progress bar tracks
 * how many have finished. Callers fill loadingSteps and call PlaySteps, which resets the counter,
 * sets numActions to the list count and starts PlayCurrentStep. That coroutine runs the current
 * step, advances currentStepId, and yields itself again until every step is done. At the end it
 * either shows a Facebook connect offer or waits for the bar's tween and closes. Closing opens the
 * lobby with the same link before the base close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class AppLoadingWindow : GenericWindow
{
	public delegate IEnumerator LoadingStep();

	private static AppLoadingWindow _instance;

	public Animator loadingAnimation;
	public Text facebookConnectMessageText;
	public GameObject facebookConnectPopup;
	public GenericProgressBar progressBar;

	public List<LoadingStep> loadingSteps = new List<LoadingStep>();
	
	public int numActions = 0;
	private int _currentAction = 0;

	public AppLoadingWindow() 
	{
		_instance = this;
	}

	public static AppLoadingWindow instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// The setter clamps values above numActions down to numActions. It moves the bar only when
	/// numActions is positive and the value actually changes, so with numActions 0 the bar never
	/// updates. Example: with 4 steps, setting 3 gives progress 3/4 = 0.75.
	/// </summary>
	public int currentStepId
	{
		set 
		{
			int v = value;
			if(v > numActions) v = numActions;

			if(numActions > 0 && v != _currentAction)
			{
				_currentAction = v;
				float progress = (float)_currentAction / (float)numActions;
				progressBar.SetProgress(progress);
			}
		}
		
		get
		{
			return _currentAction;
		}
	}

	public override void Awake()
	{
		base.Awake();
		
		ComDataManager.main.GetDataObject<ConnectToFacebookData>().dataChangedEvent += OnFacebookConnectDataChanged;
	}

	public override void Close(string p_link)
	{
		LobbyWindow.instance.Open(p_link);
		base.Close(p_link);
	}

	private void OnFacebookConnectDataChanged(ConnectToFacebookData p_data)
	{
		facebookConnectMessageText.text = I2.Loc.LocalizationManager.GetTermTranslation("AppLoadingWindow_FacebookConnect_MessageText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins));
	}

	public void PlaySteps()
	{
		if(facebookConnectPopup != null)
		{
			facebookConnectPopup.SetActive(false);
		}

		progressBar.gameObject.SetActive(true);

		// This reset is checked against the previous run's numActions: on a rerun it returns the
		// counter and bar to zero, and on a first run the counter is already 0.
		currentStepId = 0;

		numActions = loadingSteps.Count;

		StartCoroutine(PlayCurrentStep());
	}

	public IEnumerator PlayCurrentStep()
	{	
		loadingAnimation.gameObject.SetActive(true);
		loadingAnimation.Play("Loader");

		// Each step is awaited to completion before the counter advances, so steps run strictly
		// one after another.
		yield return loadingSteps[currentStepId]();
		currentStepId++;
		if(currentStepId >= numActions)
		{
			// The offer appears only when the player is not logged in and the connect grant has
			// coins. It replaces the progress bar and leaves the window open until
			// ConnectToFacebook closes it.
			if(facebookConnectPopup != null && !Facebook.Unity.FB.IsLoggedIn && ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins > 0)
			{
				progressBar.gameObject.SetActive(false);
				facebookConnectPopup.SetActive(true);
				facebookConnectMessageText.text = I2.Loc.LocalizationManager.GetTermTranslation("AppLoadingWindow_FacebookConnect_MessageText").Replace("{COINS}", Tools.FormatCurrency(ComDataManager.main.GetDataObject<ConnectToFacebookData>().grant.coins));
			}
			else
			{
				yield return new WaitForSeconds(progressBar.tweenTime);
				Close("AppLoadingWindow_LoadingComplete");
			}

			loadingAnimation.gameObject.SetActive(false);
			
			// Trigger Event //			
			DeltaDNAActionsManager.instance.RequestEngagementPointAction("Client_App_Load_Complete");
		}
		else
		{
			yield return PlayCurrentStep();
		}
	}

	/// <summary>
	/// Logs the login outcome as an analytics event, then closes whatever the outcome was, using a
	/// link that marks the offer as dismissed.
	/// </summary>
	public void ConnectToFacebook()
	{
		FacebookManager.LoginToFacebook( delegate(Facebook.Unity.ILoginResult p_loginResult) 
			{
				if(!string.IsNullOrEmpty(p_loginResult.Error))
				{
					Dictionary<string, string> eventValue = new Dictionary<string, string>();
					eventValue.Add("link", "AppLoadingScreen");
					AppsFlyer.trackRichEvent("facebook_connect_error", eventValue);
				}
				else if(p_loginResult.Cancelled)
				{
					Dictionary<string, string> eventValue = new Dictionary<string, string>();
					eventValue.Add("link", "AppLoadingScreen");
					AppsFlyer.trackRichEvent("facebook_connect_canceled", eventValue);
				}
				else if(Facebook.Unity.FB.IsLoggedIn)
				{
					Dictionary<string, string> eventValue = new Dictionary<string, string>();
					eventValue.Add("link", "AppLoadingScreen");
					AppsFlyer.trackRichEvent("facebook_connect_successful", eventValue);
				}

				Close("AppLoadingWindow_LoadingComplete_FacebookDismiss");
			});
	}
}
