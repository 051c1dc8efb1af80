// Stands in for the Unity engine (not rebuilt; plain stand-in): GameObject, Component, Behaviour, component lookup and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool isAsset;
    public int layer;
    public string tag = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, false) { }
    internal GameObject(string name, bool asset)
    {
        this.name = name;
        isAsset = asset;
        // Every object gets a RectTransform, even outside UI, unlike Unity, where a plain object
        // gets a Transform.
        components.Add(new RectTransform { go = this });
        if (!asset) EngineHost.scene.Add(this);
    }

    public GameObject gameObject => this;
    public Transform transform => (Transform)components[0];
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = transform; !(t is null); t = t.parentTransform) if (!t.go.activeSelf) return false;
            return true;
        }
    }

    public void SetActive(bool value)
    {
        if (activeSelf == value) return;
        bool was = activeInHierarchy;
        activeSelf = value;
        // Only Awake runs on activation here, and deactivation stops coroutines; Unity also calls
        // OnEnable and OnDisable, which this stub never calls.
        EngineHost.ActivationChanged(this, was);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    // Required components first, then the constructor, then Awake when the object is active in the scene.
    public Component AddComponent(Type type)
    {
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            Debug.LogError("AddComponent asking for invalid type " + type);
            return null;
        }
        if (typeof(Transform).IsAssignableFrom(type)) return transform;
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 }) if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
        }
        Component c;
        try { c = (Component)Activator.CreateInstance(type, true); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        c.go = this;
        components.Add(c);
        if (c is MonoBehaviour b && !isAsset && activeInHierarchy) EngineHost.DoAwake(b);
        return c;
    }

    public T GetComponent<T>() { foreach (Component c in components) if (c is T t) return t; return default(T); }
    public Component GetComponent(Type type) => type == null ? null : components.Find(type.IsInstanceOfType);
    public T[] GetComponents<T>() => GetComponentsInChildren<T>(true, false);
    public Component[] GetComponents(Type type) => type == null ? new Component[0] : components.FindAll(type.IsInstanceOfType).ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) { T[] all = GetComponentsInChildren<T>(includeInactive); return all.Length > 0 ? all[0] : default(T); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive, true);

    T[] GetComponentsInChildren<T>(bool includeInactive, bool children)
    {
        List<T> found = new List<T>();
        Collect(this, includeInactive, children, found);
        return found.ToArray();
    }

    static void Collect<T>(GameObject g, bool includeInactive, bool children, List<T> found)
    {
        if (!includeInactive && !g.activeInHierarchy) return;
        foreach (Component c in g.components) if (c is T t) found.Add(t);
        if (children) foreach (Transform child in g.transform.children.ToArray()) Collect(child.go, includeInactive, true, found);
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; !(t is null); t = t.parentTransform) { T c = t.go.GetComponent<T>(); if (c != null) return c; }
        return default(T);
    }

    public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        if (!Deliver(method, value, false) && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
    }
    public void SendMessage(string method, SendMessageOptions options) => SendMessage(method, null, options);

    public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        if (!Deliver(method, value, true) && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver!");
    }
    public void BroadcastMessage(string method, SendMessageOptions options) => BroadcastMessage(method, null, options);

    // Calls the method (public or not) on every MonoBehaviour of the object, and of its children when broadcasting.
    bool Deliver(string method, object value, bool children)
    {
        bool received = false;
        foreach (Component c in components.ToArray())
        {
            MethodInfo m = c is MonoBehaviour && !c.destroyed ? EngineHost.FindMessage(c.GetType(), method, value != null) : null;
            if (m == null) continue;
            received = true;
            EngineHost.Call(m, c, m.GetParameters().Length == 1 ? new[] { value } : null);
        }
        if (children) foreach (Transform child in transform.children.ToArray()) received |= child.go.Deliver(method, value, true);
        return received;
    }

    /// <summary>
    /// Matches the exact name only, unlike Unity, which also accepts a hierarchy path with '/'
    /// separators.
    /// </summary>
    public static GameObject Find(string name) => EngineHost.scene.Find(g => !g.destroyed && g.name == name && g.activeInHierarchy);
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public Component[] GetComponents(Type type) => go.GetComponents(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(method, value, options);
    public void SendMessage(string method, SendMessageOptions options) => go.SendMessage(method, options);
}

public class Behaviour : Component
{
    /// <summary>
    /// Changing enabled here calls neither OnEnable nor OnDisable, unlike Unity.
    /// </summary>
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && go.activeInHierarchy;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type type, Type type1 = null, Type type2 = null) { m_Type0 = type; m_Type1 = type1; m_Type2 = type2; }
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
