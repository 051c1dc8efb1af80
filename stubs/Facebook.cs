// Stand-in for the Facebook Unity SDK (Facebook.Unity), written from the game's calls: login answers Cancelled unless a test set an answer (FB.SetLoginAnswer).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }

    class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; internal set; }
        public string UserId { get; internal set; }
    }

    public static class FB
    {
        static string answerUserId, answerName, answerToken, answerError;
        static string userName;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        // Test hook: the next logins succeed as this user (or fail with p_error when given).
        public static void SetLoginAnswer(string p_userId, string p_name, string p_token, string p_error = null)
        {
            answerUserId = p_userId;
            answerName = p_name;
            answerToken = p_token;
            answerError = p_error;
        }

        // Test hook: logs out and forgets the login answer (stays initialised).
        public static void Reset()
        {
            answerUserId = answerName = answerToken = answerError = userName = null;
            AccessToken.CurrentAccessToken = null;
        }

        public static void Init(InitDelegate p_onInitComplete = null, HideUnityDelegate p_onHideUnity = null)
        {
            // Init completes at once and never calls p_onHideUnity, unlike the SDK, which
            // initialises asynchronously before calling back.
            IsInitialized = true;
            p_onInitComplete?.Invoke();
        }

        static string Me()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, string> { { "id", AccessToken.CurrentAccessToken.UserId }, { "name", userName } });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> p_permissions = null, FacebookDelegate<ILoginResult> p_callback = null)
        {
            Result result = new Result();
            if (answerError != null) result.Error = answerError;
            else if (answerUserId == null) { result.Cancelled = true; result.RawResult = "{\"cancelled\":true}"; }
            else
            {
                AccessToken.CurrentAccessToken = new AccessToken { TokenString = answerToken, UserId = answerUserId };
                userName = answerName;
                result.AccessToken = AccessToken.CurrentAccessToken;
                result.RawResult = Me();
            }
            p_callback?.Invoke(result);
        }

        public static void API(string p_query, HttpMethod p_method, FacebookDelegate<IGraphResult> p_callback = null, IDictionary<string, string> p_formData = null)
        {
            Result result = new Result();
            if (!IsLoggedIn) result.Error = "Not logged in";
            else result.RawResult = Me();
            p_callback?.Invoke(result);
        }
    }
}
