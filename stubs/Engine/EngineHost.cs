// Stands in for the Unity engine (not rebuilt; plain stand-in): the frame loop that the host (example/, tests/) drives.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

public static class EngineHost
{
    internal static readonly List<GameObject> scene = new List<GameObject>();
    static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
    static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<(Object obj, double time)> destroyQueue = new List<(Object, double)>();
    static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
    static readonly AutoResetEvent postedSignal = new AutoResetEvent(false);
    static int external;

    // Wall-clock milliseconds a frame waits for a Post while background work (BeginExternal) is pending.
    public static int externalWaitMilliseconds = 20;

    public static event Action frameUpdate;
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static void Post(Action action) { posted.Enqueue(action); postedSignal.Set(); }

    // Background work (BestHTTP) between these: frames wait a little wall time for its Post, not to outrun a server.
    public static void BeginExternal() => Interlocked.Increment(ref external);
    public static void EndExternal() { if (Interlocked.Decrement(ref external) < 0) Interlocked.Exchange(ref external, 0); }

    public static void RunFrames(int frames) { for (int i = 0; i < frames; i++) Step(); }

    public static bool RunUntil(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Step(); }
        return condition();
    }

    // Start -> mouse events -> Update -> coroutines -> posted actions -> frameUpdate -> LateUpdate -> Destroy -> time.
    public static void Step()
    {
        Input.BeginFrame();
        List<MonoBehaviour> queue = startQueue;
        startQueue = new List<MonoBehaviour>();
        foreach (MonoBehaviour b in queue)
        {
            if (b.destroyed || b.started) continue;
            if (!b.enabled || !b.go.activeInHierarchy) { startQueue.Add(b); continue; }
            b.started = true;
            if (Info(b.GetType()).start is MethodInfo start && Call(start, b) is IEnumerator routine && b && b.go.activeInHierarchy) b.StartCoroutine(routine);
        }
        Input.SendMouseEvents();
        foreach (MonoBehaviour b in updaters.ToArray()) if (Runs(b) && Info(b.GetType()).update is MethodInfo update) Call(update, b);

        foreach (Coroutine c in coroutines.ToArray())
        {
            if (c.finished || c.running || c.waitFor != null || c.resumeFrame > Time.frameCount || c.resumeTime > Time.now + 1e-9) continue;
            Advance(c);
        }
        coroutines.RemoveAll(c => c.finished);

        int count = posted.Count;
        if (count == 0 && Volatile.Read(ref external) > 0 && externalWaitMilliseconds > 0 && postedSignal.WaitOne(externalWaitMilliseconds)) count = posted.Count;
        for (int i = 0; i < count && posted.TryDequeue(out Action action); i++) Guard(action);
        if (frameUpdate != null) foreach (Action handler in frameUpdate.GetInvocationList()) Guard(handler);

        foreach (MonoBehaviour b in updaters.ToArray()) if (Runs(b) && Info(b.GetType()).lateUpdate is MethodInfo lateUpdate) Call(lateUpdate, b);
        updaters.RemoveAll(b => b.destroyed);
        foreach ((Object obj, double time) entry in destroyQueue.ToArray())
        {
            if (entry.time > Time.now + 1e-9) continue;
            destroyQueue.Remove(entry);
            DestroyNow(entry.obj);
        }
        Input.EndFrame();
        Time.frameCount++;
        // Engine time moves by a fixed deltaTime each frame, unlike Unity, where it follows the
        // real time the frame took.
        Time.now = Time.frameCount * (double)Time.deltaTime;
    }

    static bool Runs(MonoBehaviour b) => b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy;

    static void Guard(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    // Destroys every scene object (OnDestroy runs) and clears the queues; time keeps running.
    public static void Reset()
    {
        for (int pass = 0; pass < 5 && scene.Count > 0; pass++) foreach (GameObject g in scene.ToArray()) DestroyNow(g);
        scene.Clear();
        startQueue.Clear();
        updaters.Clear();
        coroutines.Clear();
        destroyQueue.Clear();
        while (posted.TryDequeue(out Action _)) { }
        Input.Clear();
        Camera.main = null;
        Purchasing.UnityPurchasing.Clear();
    }

    // Fills null public / [SerializeField] fields whose type is GameObject or a concrete Component type of this
    // assembly with blank placeholder children named after the field, recursively for the components it makes.
    public static void Fill(Component component)
    {
        for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(Members))
            {
                Type type = f.FieldType;
                if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))) continue;
                if (type != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(EngineHost).Assembly && !type.IsAbstract)) continue;
                if ((Object)f.GetValue(component)) continue;
                GameObject g = new GameObject(f.Name);
                g.transform.SetParent(component.transform, false);
                object value = g;
                if (typeof(Transform).IsAssignableFrom(type)) value = g.transform;
                else if (type != typeof(GameObject))
                {
                    Component c = g.AddComponent(type);
                    if (c is UI.Selectable s && s.targetGraphic == null) s.targetGraphic = g.AddComponent<UI.Image>();
                    Fill(c);
                    value = c;
                }
                f.SetValue(component, value);
            }
        }
    }

    record TypeInfo(MethodInfo awake, MethodInfo start, MethodInfo update, MethodInfo lateUpdate, MethodInfo onDestroy);
    static readonly Dictionary<Type, TypeInfo> infos = new Dictionary<Type, TypeInfo>();
    static readonly Dictionary<(Type, string, bool), MethodInfo> messages = new Dictionary<(Type, string, bool), MethodInfo>();

    static TypeInfo Info(Type type)
    {
        if (!infos.TryGetValue(type, out TypeInfo info))
        {
            infos[type] = info = new TypeInfo(FindMethod(type, "Awake", 0), FindMethod(type, "Start", 0), FindMethod(type, "Update", 0),
                FindMethod(type, "LateUpdate", 0), FindMethod(type, "OnDestroy", 0));
        }
        return info;
    }

    static MethodInfo FindMethod(Type type, string name, int parameters)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(Members))
            {
                if (m.Name == name && !m.IsGenericMethod && m.GetParameters().Length == parameters) return m;
            }
        }
        return null;
    }

    internal static MethodInfo FindMessage(Type type, string name, bool withValue)
    {
        if (!messages.TryGetValue((type, name, withValue), out MethodInfo m))
        {
            messages[(type, name, withValue)] = m = FindMethod(type, name, withValue ? 1 : 0) ?? FindMethod(type, name, withValue ? 0 : 1);
        }
        return m;
    }

    // Exceptions are logged, as the engine does, so one failing script does not stop the others.
    internal static object Call(MethodInfo method, object target, object[] args = null)
    {
        try { return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
        catch (Exception e) { Debug.LogException(e); return null; }
    }

    internal static void DoAwake(MonoBehaviour b)
    {
        b.awoken = true;
        TypeInfo info = Info(b.GetType());
        if (info.start != null || info.update != null || info.lateUpdate != null) startQueue.Add(b);
        if (info.update != null || info.lateUpdate != null) updaters.Add(b);
        if (info.awake != null) Call(info.awake, b);
    }

    static void Walk(GameObject g, bool activeOnly, Action<Component> action)
    {
        foreach (Component c in g.components.ToArray()) action(c);
        foreach (Transform child in g.transform.children.ToArray()) if (!activeOnly || child.go.activeSelf) Walk(child.go, activeOnly, action);
    }

    internal static void AwakeTree(GameObject g)
    {
        if (!g.isAsset && !g.destroyed && g.activeInHierarchy) Walk(g, true, c => { if (c is MonoBehaviour b && !b.awoken && !b.destroyed) DoAwake(b); });
    }

    // Awake on activation; coroutines stop when their object goes inactive.
    internal static void ActivationChanged(GameObject g, bool wasActive)
    {
        if (g.isAsset || g.destroyed || g.activeInHierarchy == wasActive) return;
        if (wasActive) Walk(g, true, c => (c as MonoBehaviour)?.StopAllCoroutines());
        else AwakeTree(g);
    }

    internal static void ScheduleDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.now + Math.Max(0, delay)));

    internal static void DestroyNow(Object obj)
    {
        if (obj.destroyed || obj.destroying) return;
        if (obj is GameObject g)
        {
            Walk(g, false, c => c.destroying = c.go.destroying = true);
            g.transform.Link(null);
            Walk(g, false, c => { if (c is MonoBehaviour b && !b.destroyed) OnDestroy(b); });
            Walk(g, false, c =>
            {
                (c as MonoBehaviour)?.StopAllCoroutines();
                c.destroyed = true;
                if (c is Transform && scene.Remove(c.go)) c.go.destroyed = true;
            });
        }
        else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
        else if (obj is Component c)
        {
            c.destroying = true;
            c.go.components.Remove(c);
            if (c is MonoBehaviour b) OnDestroy(b);
            c.destroyed = true;
        }
        else obj.destroyed = true;
    }

    static void OnDestroy(MonoBehaviour b)
    {
        b.StopAllCoroutines();
        if (b.awoken && Info(b.GetType()).onDestroy is MethodInfo m) Call(m, b);
    }

    internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
    {
        Coroutine c = new Coroutine { owner = owner, routine = routine };
        owner.routines.Add(c);
        coroutines.Add(c);
        Advance(c);
        return c;
    }

    internal static void StopRoutine(Coroutine c)
    {
        if (c.finished) return;
        c.finished = true;
        c.owner.routines.Remove(c);
        if (c.child != null) StopRoutine(c.child);
    }

    // To the next yield: WaitForSeconds waits engine time; a yielded IEnumerator (started at once) or Coroutine
    // is waited for, resuming this one as it ends; anything else waits one frame.
    static void Advance(Coroutine c)
    {
        c.running = true;
        try
        {
            while (!c.finished)
            {
                bool more;
                try { more = c.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.finished) return;
                if (!more) { End(c); return; }
                object yielded = c.routine.Current;
                c.resumeFrame = Time.frameCount + 1;
                c.resumeTime = yielded is WaitForSeconds w ? Time.now + w.seconds : 0;
                c.child = yielded is IEnumerator e2 ? StartRoutine(c.owner, e2) : null;
                Coroutine wait = c.child ?? yielded as Coroutine;
                if (wait == null) return;
                if (wait.finished) continue;
                c.waitFor = wait;
                wait.waiters.Add(c);
                return;
            }
        }
        finally { c.running = false; }
    }

    static void End(Coroutine c)
    {
        c.finished = true;
        c.owner.routines.Remove(c);
        foreach (Coroutine w in c.waiters.ToArray())
        {
            if (w.finished || w.waitFor != c) continue;
            w.waitFor = w.child = null;
            if (!w.running) Advance(w);
        }
    }
}
