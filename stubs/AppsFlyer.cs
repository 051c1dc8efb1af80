// Stand-in for the AppsFlyer attribution SDK, written from the game's calls: records what it is told (trackedEvents).
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string customerUserID, gcmProjectNumber, appsFlyerKey, appID;
    public static int appLaunches;
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> trackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();
    static readonly string appsFlyerId = DateTime.UtcNow.Ticks + "-" + Guid.NewGuid().ToString("N").Substring(0, 12);

    public static void setCustomerUserID(string p_id) { customerUserID = p_id; }
    public static void setGCMProjectNumber(string p_number) { gcmProjectNumber = p_number; }
    public static void setAppsFlyerKey(string p_key) { appsFlyerKey = p_key; }
    public static void setAppID(string p_appID) { appID = p_appID; }
    public static void trackAppLaunch() { appLaunches++; }
    public static string getAppsFlyerId() { return appsFlyerId; }

    public static void trackRichEvent(string p_eventName, Dictionary<string, string> p_eventValues)
    {
        // Kept in memory only; the real SDK reports each event to AppsFlyer's servers.
        trackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(p_eventName,
            p_eventValues != null ? new Dictionary<string, string>(p_eventValues) : new Dictionary<string, string>()));
    }
}
