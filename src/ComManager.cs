/*
 * Sends HTTP requests to the server described by serverData and passes each top-level key of a
 * JSON reply to the listeners registered for that key. SendRequest fills a RequestConfig, builds a
 * BestHTTP request, pushes it onto requestsStack, and IgniteRequests sends it at once.
 * OnHTTPRequestResult gets the config back from the request Tag and retries through TryRetry when
 * no response came. Otherwise it parses the body and runs the before delegate, the key listeners
 * and the after delegate, in that order.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using BestHTTP;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json;
using UTNotifications;

public class ComManager : MonoBehaviour
{
    private static ComManager _main = null;

    public ServerData serverData = new ServerData();
    /// <summary>
    /// Maps a reply key such as accessToken to its handlers; a key stays mapped even after all its
    /// handlers are removed.
    /// </summary>
    public Dictionary<string, List<ObjectListenerEventHandler>> objectListeners = new Dictionary<string, List<ObjectListenerEventHandler>>();

    /// <summary>
    /// SendRequest and TryRetry push one config and drain the stack at once, so it is normally
    /// empty between calls.
    /// </summary>
    private Stack<RequestConfig> requestsStack = new Stack<RequestConfig>();
    private List<RequestConfig> activeRequests = new List<RequestConfig>();

    public delegate void ListenerEventHandler(JToken p_responseData, RequestConfig p_config);
    public delegate void ObjectListenerEventHandler(string p_object, JToken p_objectData, RequestConfig p_config);
    
    /// <summary>
    /// One instance follows a request through sending, every retry and the callback, where it comes
    /// back through the request Tag.
    /// </summary>
    public class RequestConfig
    {
        public enum ContentType
        {
            PLAIN_TEXT,
            JSON
        }

        public enum RequestType
        {
            AUTO,
            GET,
            POST
        }

        private static int lastRequestId = 0;

        public int requestId;
        public string function = string.Empty;
        public ContentType contentType = ContentType.JSON;
        public bool handleErrorObject = true;
        public string uri = string.Empty;
        public int timeOutSeconds = 20;
        public HTTPRequest httpRequest;
        public HTTPResponse httpResponse;
        public bool ignoreHandlers = false;
        /// <summary>
        /// This and afterHandlersDelegate get the parsed reply, which is null when the body is not
        /// JSON; neither runs on status 405 or when no response came.
        /// </summary>
        public ListenerEventHandler beforeHandlersDelegate = null;
        public ListenerEventHandler afterHandlersDelegate = null;
        /// <summary>
        /// Called with null data only once TryRetry has used up retriesLeft.
        /// </summary>
        public ListenerEventHandler timeoutDelegate = null;
        public object tag = null;
        public RequestType requestType = RequestType.AUTO;
        public float stackedTime = 0.0f;
        public float requestTime = 0.0f;
        public float responseTime = 0.0f;

        private JObject _requestBodyJObject;
        public string requestBody = string.Empty;

        /// <summary>
        /// A config built without setting retries starts with all 10 retries left.
        /// </summary>
        private int _retries = 10;
        private int _retriesLeft = 10;

        public RequestConfig()
        {
            requestId = lastRequestId;
            lastRequestId++;
        }

        /// <summary>
        /// Setting this rewrites requestBody as compact JSON, so both stay in step; a null value
        /// fails at ToString.
        /// </summary>
        public JObject requestBodyJObject { 
            get { return _requestBodyJObject; } 
            set 
            {
                _requestBodyJObject = value;
                requestBody = _requestBodyJObject.ToString(Formatting.None);
            } 
        }

        /// <summary>
        /// Write-only; it converts through requestBodyJObject, so requestBody is updated as well.
        /// </summary>
        public Dictionary<string, object> requestBodyDictionary
        {
            set {
                requestBodyJObject = JObject.FromObject(value);
            }
        }
        
        /// <summary>
        /// Setting retries refills retriesLeft, so counting restarts from the new value.
        /// </summary>
        public int retries {
            get { return _retries; }
            set 
            {
                _retries = value;
                _retriesLeft = _retries;
            }
        }

        public int retriesLeft 
        { 
            get { return _retriesLeft; }
            set { _retriesLeft = value; }
        }

        /// <summary>
        /// True when no request was built yet or the BestHTTP state is terminal; queued and
        /// processing states count as not complete.
        /// </summary>
        public bool isComplete {
            get {
                if (httpRequest == null) {
                    return true;
                }

                switch (httpRequest.State) {
                    case HTTPRequestStates.Finished:
                    case HTTPRequestStates.Error:
                    case HTTPRequestStates.Aborted:
                    case HTTPRequestStates.ConnectionTimedOut:
                    case HTTPRequestStates.TimedOut:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

    /// <summary>
    /// Each instance listens for the accessToken key, so any reply carrying it stores the value
    /// that later requests send as the Bearer token.
    /// </summary>
    public ComManager()
    {
        RegisterObjectListener("accessToken", AccessTokenObjectHandler);
    }

	public string accessToken
    {
        get
        {
            return PlayerPrefs.GetString("AccountManager.accessToken", string.Empty);
        }
        set
        {
            PlayerPrefs.SetString("AccountManager.accessToken", value);
        }
    }

    public static ComManager main
    {
        get
        {
            if (_main == null)
            {
                GameObject go = new GameObject("ComManager");
                _main = go.AddComponent<ComManager>();
            }
            return _main;
        }
    }

    private void AccessTokenObjectHandler(string p_object, JToken p_objectData, RequestConfig p_requestConfig)
    {
        accessToken = (string)p_objectData;
    }

    /// <summary>
    /// Creates the list on first use of a key; a handler added twice runs twice.
    /// </summary>
    public void RegisterObjectListener(string p_object, ObjectListenerEventHandler p_eventHandler)
    {
        if (!objectListeners.ContainsKey(p_object))
        {
            objectListeners.Add(p_object, new List<ObjectListenerEventHandler>());
        }

        objectListeners[p_object].Add(p_eventHandler);
    }

    public void UnregisterObjectListener(string p_object, ObjectListenerEventHandler p_eventHandler)
    {
        if (!objectListeners.ContainsKey(p_object))
        {
            return;
        }

        objectListeners[p_object].Remove(p_eventHandler);
    }

    /// <summary>
    /// Drops the error key when the config turns error handling off, and drops keys nobody
    /// registered, before starting the coroutine.
    /// </summary>
    public void HandleObjectEvent(string p_object, JToken p_objectData, RequestConfig p_requestConfig)
    {
        if (!p_requestConfig.handleErrorObject && p_object == "error")
        {
            return;
        }

        if (!objectListeners.ContainsKey(p_object))
        {
            return;
        }

        StartCoroutine(CoHandleObjectEvent(p_object, p_objectData, p_requestConfig));
    }

    /// <summary>
    /// Iterates the live list across frames, so handlers for this key must not be added or removed
    /// until the coroutine ends, or List&lt;T&gt; throws on the next step; null entries take no
    /// frame.
    /// </summary>
    public IEnumerator CoHandleObjectEvent(string p_object, JToken p_objectData, RequestConfig p_requestConfig)
    {
        foreach (ObjectListenerEventHandler eventHandler in objectListeners[p_object])
        {
            if (eventHandler != null)
            {
                eventHandler(p_object, p_objectData, p_requestConfig);

                // Give one frame time to each event subscriber
                yield return 0;
            }
        }
    }

    private void DebugRequestConfig(RequestConfig p_requestConfig, string p_message)
    {
    }

    private void DebugErrorRequestConfig(RequestConfig p_requestConfig, string p_message)
    { 
    }

    /// <summary>
    /// A null config is replaced by a default one; function, stackedTime and uri are overwritten,
    /// and the uri joins serverData's scheme, host and port with the function as path.
    /// </summary>
    public void SendRequest(string p_function, RequestConfig p_config)
    {
        if (p_config == null)
        {
            p_config = new RequestConfig();
        }

        p_config.function = p_function;
        p_config.stackedTime = Time.realtimeSinceStartup;

        UriBuilder uriBuilder = new UriBuilder();
        uriBuilder.Host = serverData.host;
        uriBuilder.Path = p_function;
        uriBuilder.Scheme = serverData.scheme;
        uriBuilder.Port = serverData.port;

        p_config.uri = uriBuilder.Uri.ToString();

        DebugRequestConfig(p_config, "ComManager.SendRequest: Stacking request");
      
        HTTPMethods httpMethod;
        if (p_config.requestType == RequestConfig.RequestType.GET)
        {
            httpMethod = HTTPMethods.Get;
        }
        else if (p_config.requestType == RequestConfig.RequestType.POST)
        {
            httpMethod = HTTPMethods.Post;
        }
        else // AUTO
        {
            // AUTO picks GET for an empty body and POST otherwise, e.g. POST after
            // requestBodyDictionary has been set.
            httpMethod = string.IsNullOrEmpty(p_config.requestBody) ? HTTPMethods.Get : HTTPMethods.Post;
        }

        HTTPRequest request = new HTTPRequest(uriBuilder.Uri, httpMethod, OnHTTPRequestResult);
        request.Tag = p_config;
        // Headers are cleared so only these go out; before any token is stored, the Authorization
        // value is just Bearer followed by a space.
        request.RemoveHeaders();
        request.AddHeader("Content-Type", p_config.contentType == RequestConfig.ContentType.JSON ? "application/json" : "text/plain");
        request.AddHeader("Authorization", "Bearer " + accessToken);
        request.AddHeader("Session-Id", AccountManager.main.sessionId);
        request.AddHeader("X-API-Version", Application.version);
        request.AddHeader("Request-Id", p_config.requestId.ToString());
        request.AddHeader("X-AF-User-Id", AppsFlyer.getAppsFlyerId());
        request.AddHeader("X-Store", "play.google.com");

        if (DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance != null)
        {
            request.AddHeader("X-DDNA-User-Id", DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.UserID);
            request.AddHeader("X-DDNA-Session-Id", DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.SessionID);
        }

        TimeSpan timeOutSpan = new TimeSpan(0, 0, p_config.timeOutSeconds);

        request.Timeout = timeOutSpan;
        request.ConnectTimeout = timeOutSpan;

        // The default requestBody is an empty string, which passes this check and sends zero
        // bytes.
        if (p_config.requestBody != null)
        {
            DebugRequestConfig(p_config, "ComManager.SendRequest: With body: " + p_config.requestBody);

            // JSON goes out as UTF-8.
            request.RawData = System.Text.Encoding.UTF8.GetBytes(p_config.requestBody);
        }

        // Kept on the config so TryRetry can abort and resend it and isComplete can read its
        // state.
        p_config.httpRequest = request;
        requestsStack.Push(p_config);
        IgniteRequests();
    }

    /// <summary>
    /// Pops until empty, sending each request and tracking it in activeRequests; with several
    /// waiting, the newest goes first.
    /// </summary>
    private void IgniteRequests()
    {
        while (requestsStack.Count > 0)
        {
            RequestConfig requestConfig = requestsStack.Pop();
            if (requestConfig != null)
            {
                requestConfig.httpRequest.Send();
                activeRequests.Add(requestConfig);
            }
        }
    }

    private void OnHTTPRequestResult(HTTPRequest p_request, HTTPResponse p_response)
    {
        RequestConfig config = (RequestConfig)p_request.Tag;
        config.httpResponse = p_response;
        config.responseTime = Time.realtimeSinceStartup;
        activeRequests.Remove(config);

        if (p_response == null)
        {
            TryRetry(config);

            return;
        }

        // Status 405 raises clientUpdate with an empty object and skips parsing and both
        // delegates.
        if (p_response.StatusCode == 405)
        {
            JObject errorObject = new JObject();
            HandleObjectEvent("clientUpdate", errorObject, config);

            return;
        }

        DebugRequestConfig(config, "ComManager.OnHTTPRequestResult: Got response: " + p_request.Response.StatusCode.ToString() + ": " + p_response.DataAsText);

        JObject responseObject = null;
        
        // A body that is not a JSON object leaves responseObject null; the delegates still run,
        // but the key listeners do not.
        try
        {
            responseObject = JObject.Parse(p_response.DataAsText);
        }
        catch (Exception)
        {
            DebugErrorRequestConfig(config, "ComManager.OnHTTPRequestResult:  The response data is not a JSON: " + p_response.DataAsText);
        }

        if (config.beforeHandlersDelegate != null)
        {
            config.beforeHandlersDelegate(responseObject, config);
        }

        // Handle every object
        if (responseObject != null && !config.ignoreHandlers)
        {
            // Each key starts its own coroutine, so listeners of different keys can run
            // interleaved across frames.
            foreach (KeyValuePair<string, JToken> pair in responseObject)
            {
                HandleObjectEvent(pair.Key, pair.Value, config);
            }
        }

        if (config.afterHandlersDelegate != null)
        {
            config.afterHandlersDelegate(responseObject, config);
        }
    }

    /// <summary>
    /// Counts down before checking: with the default 10, failures take retriesLeft to 9, 8 and so
    /// on, and the tenth failure reaches 0, so at most ten sends are made; retries of 1 gives no
    /// resend. Giving up raises connectionTimeout, then calls the timeout delegate.
    /// </summary>
    private void TryRetry(RequestConfig p_requestConfig)
    {
        p_requestConfig.retriesLeft--;

        if (p_requestConfig.retriesLeft <= 0)
        {
            JObject errorObject = new JObject();
            HandleObjectEvent("connectionTimeout", errorObject, p_requestConfig);

            if (p_requestConfig.timeoutDelegate != null)
            {
                p_requestConfig.timeoutDelegate(null, p_requestConfig);
            }

            return;
        }

        // The same request object is aborted and pushed back, keeping its headers and body.
        p_requestConfig.httpRequest.Abort();
        requestsStack.Push(p_requestConfig);
        IgniteRequests();
    }

    /// <summary>
    /// A null dictionary gives an empty string; anything else gives indented JSON.
    /// </summary>
    public static string DictionaryToJSON(Dictionary<string, object> p_message)
    {
        if (p_message == null)
        {
            return string.Empty;
        }

        return JsonConvert.SerializeObject(p_message, Formatting.Indented);
    }
}
