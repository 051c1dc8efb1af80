// Stands in for the Unity engine (not rebuilt; plain stand-in): time, application, screen, device, input, log, player prefs, layers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine;

// Engine time: each frame adds a fixed deltaTime of 1/30 s.
public static class Time
{
    internal static double now;
    public static int frameCount;
    public static float timeScale = 1f;
    /// <summary>
    /// This is a fixed 1/30 s that ignores timeScale; in Unity, deltaTime varies by frame and is
    /// scaled by timeScale.
    /// </summary>
    public static float deltaTime => 1f / 30f;
    public static float time => (float)now;
    /// <summary>
    /// This is the same clock as time; in Unity, realtimeSinceStartup is real elapsed time,
    /// unaffected by timeScale.
    /// </summary>
    public static float realtimeSinceStartup => (float)now;
}

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Application
{
    static string dataPath;
    public static string version = "1.0.0", lastOpenedURL;
    public static int targetFrameRate = -1;
    public static event Action<string, string, LogType> logMessageReceived;

    /// <summary>
    /// This only stores the URL for checks; Unity would open it.
    /// </summary>
    public static void OpenURL(string url) => lastOpenedURL = url;

    // Defaults to a folder under the temp dir; setting it (again) makes PlayerPrefs read their file anew.
    public static string persistentDataPath
    {
        get => dataPath ?? (persistentDataPath = Path.Combine(Path.GetTempPath(), "slotsville-standin"));
        set { dataPath = value; Directory.CreateDirectory(value); PlayerPrefs.values = null; }
    }

    /// <summary>
    /// Listeners always get an empty stack trace here, where Unity passes the caller's stack.
    /// </summary>
    internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, string.Empty, type);
}

public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

public static class Screen
{
    public static int width = 1920, height = 1080, sleepTimeout = SleepTimeout.SystemSetting;
    public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0) { Screen.width = width; Screen.height = height; }
}

public static class SystemInfo
{
    public static readonly string deviceUniqueIdentifier = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
}

// Host side: PressMouse / ReleaseMouse make GetMouseButtonDown / Up(0) true during the next frame; a press sends
// OnMouseDown to the active object whose Collider2D holds the point.
public static class Input
{
    public static Vector3 mousePosition;
    static bool pendingDown, pendingUp, down, up, held;

    /// <summary>
    /// Only button 0 is tracked; Unity also reports buttons 1 and 2.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => button == 0 && down;
    public static bool GetMouseButtonUp(int button) => button == 0 && up;
    public static bool GetMouseButton(int button) => button == 0 && held;

    public static void PressMouse(Vector3 screen) { mousePosition = screen; pendingDown = true; }
    public static void ReleaseMouse() => pendingUp = true;

    internal static void BeginFrame()
    {
        (down, up, pendingDown, pendingUp) = (pendingDown, pendingUp, false, false);
        held = (held || down) && !up;
    }

    internal static void SendMouseEvents()
    {
        Collider2D hit = down ? Physics2D.OverlapPoint(mousePosition) : null;
        if (hit != null) hit.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
    }

    internal static void EndFrame() => down = up = false;
    internal static void Clear() => pendingDown = pendingUp = down = up = held = false;
}

public class Logger { public bool logEnabled = true; }

public static class Debug
{
    public static bool isDebugBuild;
    public static readonly Logger unityLogger = new Logger();

    static void Write(object message, LogType type)
    {
        string text = message == null ? "Null" : message.ToString();
        if (unityLogger.logEnabled) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
        Application.Log(text, type);
    }

    public static void Log(object message, Object context = null) => Write(message, LogType.Log);
    public static void LogWarning(object message, Object context = null) => Write(message, LogType.Warning);
    public static void LogError(object message, Object context = null) => Write(message, LogType.Error);
    public static void LogException(Exception exception) => Write(exception, LogType.Exception);
}

// Kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
public static class PlayerPrefs
{
    internal static Dictionary<string, object> values;
    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    static Dictionary<string, object> Values
    {
        get
        {
            if (values != null) return values;
            string path = FilePath;
            values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            foreach (KeyValuePair<string, JToken> pair in JObject.Parse(File.ReadAllText(path)))
            {
                JToken v = pair.Value;
                values[pair.Key] = v.Type == JTokenType.Integer ? (int)v : v.Type == JTokenType.Float ? (float)v : (object)(string)v;
            }
            return values;
        }
    }

    static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out object v) && v is T t ? t : fallback;
    static void Set(string key, object value) { Values[key] = value; Save(); }

    public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
    public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
    public static void SetInt(string key, int value) => Set(key, value);
    public static void SetFloat(string key, float value) => Set(key, value);
    public static void SetString(string key, string value) => Set(key, value ?? string.Empty);
    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    public static void DeleteAll() { Values.Clear(); Save(); }

    public static void Save()
    {
        JObject json = new JObject();
        foreach (KeyValuePair<string, object> pair in Values) json[pair.Key] = JToken.FromObject(pair.Value);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, json.ToString());
    }
}

public struct LayerMask
{
    static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };

    // Layers are project settings, not here: a name not seen before takes the next free layer from 8 on.
    public static int NameToLayer(string name)
    {
        if (string.IsNullOrEmpty(name)) return -1;
        // Unity returns -1 for a name the project does not define; here the name is added on first
        // use, and once 32 names exist, IndexOf gives -1 for a new one.
        if (!names.Contains(name) && names.Count < 32) names.Add(name);
        return names.IndexOf(name);
    }

    public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : string.Empty;
}
