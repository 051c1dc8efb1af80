/*
 * Boots the app: Awake optionally wipes PlayerPrefs and initializes Tools, and Start sets frame
 * rate, resolution and localization hooks. CoStart then registers the startup steps with
 * AppLoadingWindow and starts them. Each step is a coroutine that starts a service or waits for it
 * to be ready, and later steps read results of earlier ones, such as the server data from
 * StepConfig and the analytics user and session ids from StepDDNA. Core also pulls the screen back
 * to landscape every frame.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Fabric;
using Fabric.Crashlytics;
using I2.Loc;
using Newtonsoft.Json;
using UTNotifications;

public class Core : MonoBehaviour
{
    public static string companyId = "taldelin";
    public static string gameId = "slotsville";

    static private Core _instance;

    public Transform gameCanvas;
    public bool clearLocalData = false;

    /// <summary>
    /// The static instance is set at construction, so instance points to the most recently built
    /// Core.
    /// </summary>
    public Core()
    {
        _instance = this;
    }

    static public Core instance { get { return _instance; } }

    public void Awake()
    {
        // Clearing deletes every PlayerPrefs key, including the stored access token and the
        // lifetime ad count.
        if (clearLocalData)
        {
            PlayerPrefs.DeleteAll();
        }

        Tools.Init();
    }

    public void Update()
    {
        // Runs every frame, so a turn to either portrait orientation is switched back to
        // landscape-left on the next Update.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public void Start()
    {
        LeanTween.init(99999);

        ComDataManager.main.ListenTo<LocalizationData>("Localization");

        LocalizationManager.OnLocalizeEvent += OnLocalizeEvent;

        Application.targetFrameRate = 60;
        // Renders at 75% of the current size in full screen, e.g. 1920x1080 becomes 1440x810; the
        // int cast drops any fraction.
        Screen.SetResolution((int)(Screen.width * 0.75f), (int)(Screen.height * 0.75f), true, 60);

        Debug.Log("-----------------------------------------------------------------------------");
        Debug.Log("STARTING GAME as " + (GlobalFlags.isDebug ? "DEBUG" : "LIVE") + " " + GlobalFlags.isDebug + " " + Tools.uniqueDeviceId);

        Debug.Log("Core.Start: SystemInfo.deviceUniqueIdentifier: " + SystemInfo.deviceUniqueIdentifier);

        AppLoadingWindow.instance.Open("AppStart");
        
        IAPManager.Init();

        StartCoroutine(CoStart());
    }

    public IEnumerator CoStart()
    {
        Crashlytics.SetDebugMode(GlobalFlags.isDebug);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Register steps
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepConfig));
        // Steps are registered in this order, and the ones that read results of earlier steps rely
        // on PlaySteps running them in sequence.
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepUTNotifications));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepDDNA));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepAppsFlyer));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepFacebook));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepLogin));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepIAP));
        AppLoadingWindow.instance.loadingSteps.Add(new AppLoadingWindow.LoadingStep(StepLobby));

        // Begin to play
        AppLoadingWindow.instance.PlaySteps();

        yield return 0;
    }

    private void OnLocalizeEvent()
    {
        StartCoroutine(CoOnLocalizeEvent());
    }

    private IEnumerator CoOnLocalizeEvent()
    {
        // Waits frame by frame for the analytics SDK to start before recording; a language code
        // such as en-US is reported as en, and a code shorter than two characters throws.
        while (!DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.HasStarted)
        {
            yield return 0;
        }

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("userLanguage", LocalizationManager.CurrentLanguageCode.Substring(0, 2));
        ReportingManager.instance.RecordEvent("clientDevice", data);
    }


    public IEnumerator StepConfig()
    {
        ConfigManager.instance.Init();

        // Values are copied into ComManager's server data and the global flags only after
        // initialization, so a request sent before then builds its URI from whatever serverData
        // held.
        while (!ConfigManager.instance.isInitialized)
        {
            yield return new WaitForEndOfFrame();
        }

        ConfigManager.instance.GetObjectConfig(ComManager.main.serverData);
        ConfigManager.instance.GetObjectConfig(GlobalFlags.instance);
    }

    public IEnumerator StepIAP()
    {
        // IAPManager.Init is called in Start; this step only waits for it to finish.
        while (!IAPManager.IsInitialized())
        {
            yield return new WaitForEndOfFrame();
        }

        yield return 0;
    }

    IEnumerator StepUTNotifications()
    {
        UTNotifications.Manager.Instance.Initialize(true, 0, false);
        UTNotifications.Manager.Instance.CancelAllNotifications();
        UTNotifications.Manager.Instance.OnSendRegistrationId += OnNotificationsRegistrationId;

        yield return 0;
    }

    private IEnumerator StepLobby()
    {
        while (!LobbyWindow.instance.isReady)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator StepDDNA()
    {
        string ddnaKey = GlobalFlags.isDebug ? "YOUR_DDNA_DEV_KEY" : "YOUR_DDNA_LIVE_KEY";
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.ClientVersion = Application.version;
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.StartSDK(
            ddnaKey,
            "YOUR_DDNA_COLLECT_URL",
            "YOUR_DDNA_ENGAGE_URL"
        );

        // The push callbacks are attached before RegisterForPushNotifications, so its outcome
        // handlers are already in place.
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidReceivePushNotification += AndroidNotifications_OnDidReceivePushNotification;
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidLaunchWithPushNotification += AndroidNotifications_OnDidLaunchWithPushNotification;
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidFailToRegisterForPushNotifications += AndroidNotifications_OnDidFailToRegisterForPushNotifications;
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.OnDidRegisterForPushNotifications += AndroidNotifications_OnDidRegisterForPushNotifications;
        
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.AndroidNotifications.RegisterForPushNotifications();

        yield return 0;
    }

    IEnumerator StepAppsFlyer()
    {
        AppsFlyer.setCustomerUserID(DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID);
        AppsFlyer.setCustomerUserID(DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID);
        AppsFlyer.setGCMProjectNumber("YOUR_GCM_PROJECT_NUMBER");
        AppsFlyerManager.Init();

        yield return 0;
    }

    IEnumerator StepFacebook()
    {
        // The callback refreshes user data only when a Facebook login already exists.
        FacebookManager.Init(() =>
        {
            if (Facebook.Unity.FB.IsLoggedIn)
            {
                FacebookManager.RefreshUserData();
            }
        });

        yield return 0;
    }

    public IEnumerator StepLogin()
    {
        // Login the user
        AccountManager.main.Start(DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.SessionID);

        // The session id comes from the analytics SDK, so that SDK must be started first; a
        // registered account logs in, otherwise a new one is registered, and either way the step
        // waits until isLoggedIn.
        if (AccountManager.main.isRegistered)
        {
            AccountManager.main.Login();
        }
        else
        {
            AccountManager.main.Register();
        }

        while (!AccountManager.main.isLoggedIn)
        {
            yield return new WaitForEndOfFrame();
        }
        
        // Level and XP are sent as strings in the login event once the account data is loaded.
        Dictionary<string, string> eventData = new Dictionary<string, string>();
        eventData.Add("af_level", AccountManager.main.accountData.level.ToString());
        eventData.Add("af_score", AccountManager.main.accountData.xp.ToString());
        AppsFlyer.trackRichEvent("af_login", eventData);

        yield return 0;
    }

    /// <summary>
    /// The four push callbacks only log the payload they are given.
    /// </summary>
    void AndroidNotifications_OnDidReceivePushNotification(string obj)
    {
        Debug.Log("DDNA: SUCCESS TO RECEIVE PUSH NOTIFICATIONS: " + obj);
    }

    void AndroidNotifications_OnDidLaunchWithPushNotification(string obj)
    {
        Debug.Log("DDNA: SUCCESS TO LAUNCH PUSH NOTIFICATIONS: " + obj);
    }

    void AndroidNotifications_OnDidRegisterForPushNotifications(string obj)
    {
        Debug.Log("DDNA: SUCCESS TO REGISTER PUSH NOTIFICATIONS: " + obj);
    }

    void AndroidNotifications_OnDidFailToRegisterForPushNotifications(string obj)
    {
        Debug.Log("DDNA: FAILED TO REGISTER PUSH NOTIFICATIONS: " + obj);
    }

    void OnNotificationsRegistrationId(string p_providerName, string p_registrationId)
    {
        Debug.Log("Core.OnNotificationsRegistrationId: " + p_providerName + " " + p_registrationId);
    }
}
