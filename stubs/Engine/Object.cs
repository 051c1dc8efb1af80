// Stands in for the Unity engine (not rebuilt; plain stand-in): Object with its null-on-destroy equality, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

#pragma warning disable 660, 661
public class Object
{
    internal bool destroyed, destroying;

    public virtual string name { get; set; } = string.Empty;
    public override string ToString() => name + " (" + GetType().FullName + ")";

    static bool IsNull(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    public static void Destroy(Object obj, float delay = 0f) { if (!IsNull(obj)) EngineHost.ScheduleDestroy(obj, delay); }
    /// <summary>
    /// allowDestroyingAssets is ignored in this stub; in Unity it decides whether asset objects may
    /// be destroyed.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { if (!IsNull(obj)) EngineHost.DestroyNow(obj); }
    /// <summary>
    /// In this stub the body is empty, so nothing is marked to survive a scene load, as Unity's
    /// DontDestroyOnLoad would do.
    /// </summary>
    public static void DontDestroyOnLoad(Object obj) { }

    public static T FindObjectOfType<T>() where T : Object { T[] all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        List<T> found = new List<T>();
        foreach (GameObject g in EngineHost.scene.ToArray())
        {
            if (g.destroyed || !g.activeInHierarchy) continue;
            if (g is T) found.Add(g as T);
            foreach (Component c in g.components) if (c is T) found.Add(c as T);
        }
        return found.ToArray();
    }

    public static Object Instantiate(Object original) => Clone(original, null, false, null, Quaternion.identity);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, Quaternion.identity);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Clone(original, parent, worldPositionStays, null, Quaternion.identity);

    // Clones the whole hierarchy with its components; references into it are remapped to the copies.
    static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
    {
        if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject root = original as GameObject ?? (original as Component)?.gameObject;
        if (root is null)
        {
            Object copy = (Object)original.MemberwiseClone();
            copy.destroyed = copy.destroying = false;
            return copy;
        }
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject clone = CloneTree(root, map, null);
        foreach (KeyValuePair<object, object> pair in map) if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
        clone.name = root.name + "(Clone)";
        Transform t = clone.transform, s = root.transform;
        if (position.HasValue) { t.localPosition = position.Value; t.localRotation = rotation; }
        else if (!(parent is null))
        {
            t.Link(parent);
            // Only the world position is carried over here. With worldPositionStays true, Unity
            // also keeps the clone's world rotation and scale.
            if (worldStays) t.position = s.position;
        }
        else { t.localPosition = s.position; t.localRotation = s.rotation; }
        EngineHost.AwakeTree(clone);
        return (Object)map[original];
    }

    static GameObject CloneTree(GameObject source, Dictionary<object, object> map, Transform parent)
    {
        GameObject g = new GameObject(source.name) { activeSelf = source.activeSelf, layer = source.layer, tag = source.tag };
        Transform s = source.transform, t = g.transform;
        map[source] = g;
        map[s] = t;
        (t.localPosition, t.localRotation, t.localScale, t.size) = (s.localPosition, s.localRotation, s.localScale, s.size);
        if (!(parent is null)) t.Link(parent);
        foreach (Component c in source.components)
        {
            if (c is Transform) continue;
            try
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
            }
            catch (Exception e) { Debug.LogException(e); }
        }
        foreach (Transform child in s.children.ToArray()) CloneTree(child.gameObject, map, t);
        return g;
    }

    static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    // Field values are copied as the engine does: lists, arrays and [Serializable] classes are copied, while
    // delegates, dictionaries and other plain classes keep the value the copy's constructor gave them.
    static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
    {
        if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
        for (Type t = source.GetType(); t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(EngineHost.Members))
            {
                object value = CopyValue(f.GetValue(source), map, depth, out bool copied);
                if (copied) f.SetValue(target, value);
            }
        }
    }

    static object CopyValue(object value, Dictionary<object, object> map, int depth, out bool copied)
    {
        copied = true;
        if (value == null || value is string || value.GetType().IsValueType) return value;
        if (value is Object) return map.TryGetValue(value, out object mapped) ? mapped : value;
        copied = false;
        Type type = value.GetType();
        if (value is Delegate || value is IDictionary || depth > 8) return null;
        copied = true;
        if (value is Array array)
        {
            Array copy = (Array)array.Clone();
            for (int i = 0; i < array.Length; i++) { object v = CopyValue(array.GetValue(i), map, depth + 1, out bool c); if (c) copy.SetValue(v, i); }
            return copy;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList copy = (IList)Activator.CreateInstance(type);
            foreach (object item in (IList)value) { object v = CopyValue(item, map, depth + 1, out bool c); copy.Add(c ? v : item); }
            return copy;
        }
        if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
        {
            object copy = memberwiseClone.Invoke(value, null);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
        copied = false;
        return null;
    }
}
