// Stand-in for the DeltaDNA analytics SDK, written from the game's calls: records events, answers engagements with what a test set (SetEngagementResponse).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null) instance = this as T;
        }
    }

    public class AndroidNotifications
    {
        public event Action<string> OnDidReceivePushNotification;
        public event Action<string> OnDidLaunchWithPushNotification;
        public event Action<string> OnDidRegisterForPushNotifications;
        public event Action<string> OnDidFailToRegisterForPushNotifications;

        public void RegisterForPushNotifications()
        {
            // Raised at once with a generated id, and the fail event is never raised; the SDK gets
            // the id from the push service later on.
            OnDidRegisterForPushNotifications?.Invoke("stand-in-push-id-" + Guid.NewGuid().ToString("N"));
        }
    }

    public class Engagement
    {
        public string DecisionPoint;
        public Dictionary<string, object> parameters = new Dictionary<string, object>();

        public Engagement(string p_decisionPoint) { DecisionPoint = p_decisionPoint; }

        public Engagement AddParam(string p_key, object p_value)
        {
            parameters[p_key] = p_value;
            return this;
        }
    }

    public class DDNA : Singleton<DDNA>
    {
        public string ClientVersion;
        public bool HasStarted { get; private set; }
        public string SessionID { get; private set; }
        public AndroidNotifications AndroidNotifications = new AndroidNotifications();
        public List<KeyValuePair<string, Dictionary<string, object>>> recordedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();
        public List<Engagement> requestedEngagements = new List<Engagement>();
        readonly Dictionary<string, Dictionary<string, object>> engagementResponses = new Dictionary<string, Dictionary<string, object>>();

        public string UserID
        {
            get
            {
                string id = PlayerPrefs.GetString("DDSDK_USER_ID", string.Empty);
                if (id.Length == 0) { id = Guid.NewGuid().ToString(); PlayerPrefs.SetString("DDSDK_USER_ID", id); }
                return id;
            }
        }

        public void StartSDK(string p_envKey, string p_collectURL, string p_engageURL)
        {
            SessionID = Guid.NewGuid().ToString();
            HasStarted = true;
        }

        public void RecordEvent(string p_eventName, Dictionary<string, object> p_params = null)
        {
            recordedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(p_eventName,
                p_params != null ? new Dictionary<string, object>(p_params) : new Dictionary<string, object>()));
        }

        // Test hook: the answer to give a decision point (the game expects { "parameters": { "action": ... } }).
        public void SetEngagementResponse(string p_decisionPoint, Dictionary<string, object> p_response)
        {
            if (p_response == null) engagementResponses.Remove(p_decisionPoint);
            else engagementResponses[p_decisionPoint] = p_response;
        }

        public void RequestEngagement(Engagement p_engagement, Action<Dictionary<string, object>> p_onCompleted, Action<Exception> p_onError = null)
        {
            requestedEngagements.Add(p_engagement);
            Dictionary<string, object> response;
            response = engagementResponses.TryGetValue(p_engagement.DecisionPoint, out response)
                ? new Dictionary<string, object>(response) : new Dictionary<string, object>();
            EngineHost.Post(() => p_onCompleted?.Invoke(response));
        }
    }
}
