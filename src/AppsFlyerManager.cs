/// <summary>
/// Starts AppsFlyer attribution (keys are placeholders).
/// </summary>
public static class AppsFlyerManager
{
	public static void Init()
	{
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID("com." + Core.companyId + "." + Core.gameId);
		AppsFlyer.trackAppLaunch();
	}
}
