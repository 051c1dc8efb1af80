// Stands in for the Unity engine (not rebuilt; plain stand-in): sprites, textures, text assets, clips, Resources and JSON asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine;

// Blank by default (1x1 pixels, 100 pixels per unit, pivot in the middle); a bundle may give it a rect.
public class Sprite : Object
{
    public Rect rect = new Rect(0, 0, 1, 1);
    public float pixelsPerUnit = 100;
    public Texture2D texture;
    Vector2 pivotRatio = new Vector2(0.5f, 0.5f);

    public Bounds bounds => new Bounds(new Vector3(rect.width * (0.5f - pivotRatio.x), rect.height * (0.5f - pivotRatio.y), 0) / pixelsPerUnit,
        new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
        new Sprite { texture = texture, rect = rect, pivotRatio = pivot, pixelsPerUnit = pixelsPerUnit };
}

public class Texture2D : Object
{
    public int width, height;
    public Texture2D(int width, int height) { this.width = width; this.height = height; }

    // Reads the size from a PNG's IHDR chunk; other data is refused as undecodable.
    public bool LoadImage(byte[] data)
    {
        // Only PNG is read here, and only its width and height from the header, so no pixels are
        // decoded and JPEG data gives false, unlike Unity, which decodes both PNG and JPEG into
        // the texture.
        if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })) return false;
        width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
        height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
        return true;
    }
}

public class TextAsset : Object
{
    public byte[] bytes { get; }
    public TextAsset() : this(string.Empty) { }
    public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
    internal TextAsset(byte[] data) { bytes = data; }
    public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8).ReadToEnd();
    public override string ToString() => text;
}

public class AudioClip : Object
{
    public int samples, channels = 1, frequency = 44100;
    public float length => frequency > 0 ? (float)samples / frequency : 0;
    /// <summary>
    /// The stream argument is ignored and the clip holds no sample data, only its length, channels
    /// and frequency.
    /// </summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
}

// Files shipped beside the build under Resources/, found by their path without extension.
public static class Resources
{
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    public static Object Load(string path, Type type = null)
    {
        // Any requested type that cannot hold a TextAsset gives null in this stub, unlike Unity,
        // which also loads sprites, textures, clips and prefabs from Resources.
        if (type != null && !type.IsAssignableFrom(typeof(TextAsset))) return null;
        string full = Path.Combine(AppContext.BaseDirectory, "Resources", path), folder = Path.GetDirectoryName(full), name = Path.GetFileName(full);
        string file = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
        return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
    }
}

// A bundle is one JSON file: { "assets": { "<name>": "<text>" | <prefab node> } } (see the shared contract).
public class AssetBundle : Object
{
    readonly JObject assets;
    readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static readonly JsonSerializer serializer = new JsonSerializer { ObjectCreationHandling = ObjectCreationHandling.Replace };

    AssetBundle(JObject assets) { this.assets = assets; }

    public static AssetBundle LoadFromFile(string path)
    {
        if (File.Exists(path)) return LoadFromMemory(File.ReadAllBytes(path));
        Debug.LogError("Unable to open archive file: " + path);
        return null;
    }

    public static AssetBundle LoadFromMemory(byte[] binary)
    {
        try { return new AssetBundle(JObject.Parse(new TextAsset(binary).text)["assets"] as JObject ?? new JObject()); }
        catch (Exception e) { Debug.LogError("Failed to read data for the AssetBundle: " + e.Message); return null; }
    }

    JProperty Find(string name) => assets.Property(name, StringComparison.OrdinalIgnoreCase) ??
        assets.Properties().FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p.Name), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));

    public bool Contains(string name) => !destroyed && Find(name) != null;
    public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

    // A missing GameObject is a placeholder prefab named after the asset holding a blank sprite, a missing
    // Sprite a blank sprite, a missing AudioClip a silent clip of 1 s; other missing assets are null.
    public Object LoadAsset(string name, Type type = null)
    {
        type = type ?? typeof(Object);
        if (destroyed) return null;
        JProperty asset = Find(name);
        string bare = Path.GetFileNameWithoutExtension(name);
        Type kind = asset == null ? type : asset.Value.Type == JTokenType.String ? typeof(TextAsset) : typeof(GameObject);
        if (!type.IsAssignableFrom(kind)) (asset, kind) = (null, type);
        string key = (asset?.Name ?? name).ToLowerInvariant() + "|" + kind.Name;
        if (loaded.TryGetValue(key, out Object result)) return result;
        if (asset != null) result = kind == typeof(TextAsset) ? new TextAsset((string)asset.Value) : Build(asset.Value as JObject, null, bare);
        else if (kind == typeof(GameObject))
        {
            // A missing name gives this placeholder instead of the null that Unity returns for an
            // asset a bundle lacks.
            GameObject placeholder = new GameObject(bare, true);
            placeholder.AddComponent<SpriteRenderer>().sprite = new Sprite { name = bare };
            result = placeholder;
        }
        else if (kind == typeof(Sprite)) result = new Sprite();
        else if (kind == typeof(AudioClip)) result = AudioClip.Create(bare, 44100, 1, 44100, false);
        if (result == null) return null;
        if (string.IsNullOrEmpty(result.name)) result.name = bare;
        return loaded[key] = result;
    }

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) EngineHost.DestroyNow(o);
        loaded.Clear();
        destroyed = true;
    }

    // A prefab node: { "name", "active", "position": [x,y,z], "scale", "components": [ "Type" | {"type": "Type", field: value...} ], "children": [...] }
    static GameObject Build(JObject node, Transform parent, string name)
    {
        if (node == null) return null;
        GameObject g = new GameObject((string)node["name"] ?? name, true) { activeSelf = (bool?)node["active"] ?? true };
        if (parent is not null) g.transform.Link(parent);
        if (node["position"] != null) g.transform.localPosition = node["position"].ToObject<Vector3>();
        if (node["scale"] != null) g.transform.localScale = node["scale"].ToObject<Vector3>();
        foreach (JToken spec in node["components"] ?? new JArray())
        {
            JObject values = spec is JObject ? (JObject)spec.DeepClone() : new JObject();
            string typeName = spec is JObject ? (string)values["type"] : (string)spec;
            values.Remove("type");
            Type type = FindType(typeName);
            Component c = type == null ? null : g.components.FirstOrDefault(x => x.GetType() == type) ?? g.AddComponent(type);
            if (c == null) Debug.LogWarning("AssetBundle: unknown component type " + typeName);
            else if (values.Count > 0)
            {
                try { serializer.Populate(values.CreateReader(), c); }
                catch (Exception e) { Debug.LogError("AssetBundle: " + typeName + ": " + e.Message); }
            }
        }
        foreach (JToken child in node["children"] ?? new JArray()) Build(child as JObject, g.transform, "GameObject");
        return g;
    }

    // Component types by short or full name over every loaded assembly (engine, packages, game); the engine's first.
    static Type FindType(string name)
    {
        Type type = null;
        if (name == null || types.TryGetValue(name, out type)) return type;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] all;
            try { all = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in all)
            {
                if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (t.Name == name || t.FullName == name) && (type == null || (t.Namespace ?? "").StartsWith("UnityEngine"))) type = t;
            }
        }
        if (type != null) types[name] = type;
        return type;
    }
}
