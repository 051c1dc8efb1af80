// Stand-in for LeanTween (tween engine asset), written from the game's calls: real tweens stepped once per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens sit in one static list that StepAll advances by Time.deltaTime on each EngineHost frame
/// update. Each Add removes the handler and adds it again, so it stays hooked only once. Start
/// values are read through begin when a tween first runs after its delay, not when it is created,
/// and begin returns the setter that the eased ratio drives. A tween that is cancelled, or whose
/// GameObject is destroyed, is flagged done and removed from the list at the end of the next step.
/// </summary>
public enum LeanTweenType { notUsed, linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine, easeOutBack, clamp, once, pingPong }

public class LTDescr
{
    public int id;
    internal GameObject obj;
    internal float time, delay, passed;
    internal LeanTweenType ease = LeanTweenType.linear, loopType = LeanTweenType.once;
    internal int loopCount;
    internal bool started, backwards, done;
    internal Func<Action<float>> begin; // captures the start values, returns the setter of the eased ratio
    Action<float> apply;
    Action<float> onUpdate;
    Action<float, object> onUpdateObj;
    object onUpdateParam, onCompleteParam;
    Action onStart, onComplete;
    Action<object> onCompleteObj;
    internal float from, to;

    public LTDescr setEase(LeanTweenType p_ease) { ease = p_ease; return this; }
    public LTDescr setDelay(float p_delay) { delay = p_delay; return this; }
    public LTDescr setLoopType(LeanTweenType p_type) { loopType = p_type; return this; }
    public LTDescr setLoopCount(int p_count) { loopCount = p_count; if (loopType == LeanTweenType.once) loopType = LeanTweenType.clamp; return this; }
    public LTDescr setOnStart(Action p_action) { onStart = p_action; return this; }
    public LTDescr setOnUpdate(Action<float> p_action) { onUpdate = p_action; return this; }
    public LTDescr setOnUpdate(Action<float, object> p_action, object p_param = null) { onUpdateObj = p_action; onUpdateParam = p_param; return this; }
    public LTDescr setOnComplete(Action p_action) { onComplete = p_action; return this; }
    public LTDescr setOnComplete(Action<object> p_action) { onCompleteObj = p_action; return this; }
    public LTDescr setOnCompleteParam(object p_param) { onCompleteParam = p_param; return this; }

    internal void Step(float p_dt)
    {
        if (delay > 0) { delay -= p_dt; if (delay > 0) return; p_dt = -delay; }
        if (!started)
        {
            started = true;
            apply = begin();
            onStart?.Invoke();
            if (done) return;
        }
        passed += p_dt;
        bool end = passed >= time;
        float r = time <= 0 ? 1 : Math.Min(passed / time, 1f);
        Set(backwards ? 1 - r : r);
        if (!end || done) return;
        if (loopType == LeanTweenType.once || loopType == LeanTweenType.linear || loopCount == 1)
        {
            done = true;
            onComplete?.Invoke();
            onCompleteObj?.Invoke(onCompleteParam);
            return;
        }
        if (loopCount > 1) loopCount--;
        passed = 0;
        if (loopType == LeanTweenType.pingPong) backwards = !backwards;
    }

    void Set(float p_ratio)
    {
        float t = LeanTween.Ease(ease, p_ratio);
        apply(t);
        float v = from + (to - from) * t;
        onUpdate?.Invoke(v);
        onUpdateObj?.Invoke(v, onUpdateParam);
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;

    /// <summary>
    /// The body is empty, so this stub puts no cap on the number of live tweens, unlike LeanTween,
    /// where init sets the maximum number of simultaneous tweens.
    /// </summary>
    public static void init(int p_maxTweens) { }

    static void Hook() { EngineHost.frameUpdate -= StepAll; EngineHost.frameUpdate += StepAll; }

    static void StepAll()
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (tween.done) continue;
            if (tween.obj == null) { tween.done = true; continue; }
            tween.Step(Time.deltaTime);
        }
        tweens.RemoveAll(t => t.done);
    }

    static LTDescr Add(GameObject p_obj, float p_time, Func<Action<float>> p_begin)
    {
        Hook();
        LTDescr tween = new LTDescr { id = ++lastId, obj = p_obj, time = p_time, begin = p_begin, from = 0, to = 1 };
        tweens.Add(tween);
        return tween;
    }

    static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
    static Color Lerp(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

    public static LTDescr scale(GameObject p_obj, Vector3 p_to, float p_time)
    {
        return Add(p_obj, p_time, () => { Vector3 f = p_obj.transform.localScale; return t => p_obj.transform.localScale = Lerp(f, p_to, t); });
    }

    public static LTDescr move(GameObject p_obj, Vector3 p_to, float p_time)
    {
        return Add(p_obj, p_time, () => { Vector3 f = p_obj.transform.position; return t => p_obj.transform.position = Lerp(f, p_to, t); });
    }

    public static LTDescr moveLocal(GameObject p_obj, Vector3 p_to, float p_time)
    {
        return Add(p_obj, p_time, () => { Vector3 f = p_obj.transform.localPosition; return t => p_obj.transform.localPosition = Lerp(f, p_to, t); });
    }

    public static LTDescr moveLocalY(GameObject p_obj, float p_to, float p_time)
    {
        return Add(p_obj, p_time, () =>
        {
            float f = p_obj.transform.localPosition.y;
            return t => { Vector3 p = p_obj.transform.localPosition; p.y = f + (p_to - f) * t; p_obj.transform.localPosition = p; };
        });
    }

    public static LTDescr alpha(GameObject p_obj, float p_to, float p_time)
    {
        return Add(p_obj, p_time, () =>
        {
            SpriteRenderer[] renderers = p_obj.GetComponentsInChildren<SpriteRenderer>(true);
            float f = renderers.Length > 0 ? renderers[0].color.a : 1f;
            return t => { foreach (SpriteRenderer r in renderers) { if (r == null) continue; Color c = r.color; c.a = f + (p_to - f) * t; r.color = c; } };
        });
    }

    public static LTDescr color(GameObject p_obj, Color p_to, float p_time)
    {
        return Add(p_obj, p_time, () =>
        {
            SpriteRenderer[] renderers = p_obj.GetComponentsInChildren<SpriteRenderer>(true);
            Color f = renderers.Length > 0 ? renderers[0].color : new Color(1, 1, 1, 1);
            return t => { foreach (SpriteRenderer r in renderers) if (r != null) r.color = Lerp(f, p_to, t); };
        });
    }

    public static LTDescr value(GameObject p_obj, float p_from, float p_to, float p_time)
    {
        LTDescr tween = Add(p_obj, p_time, () => t => { });
        tween.from = p_from;
        tween.to = p_to;
        return tween;
    }

    public static void cancel(GameObject p_obj)
    {
        foreach (LTDescr tween in tweens) if (tween.obj == p_obj) tween.done = true;
    }

    public static void cancel(int p_id)
    {
        foreach (LTDescr tween in tweens) if (tween.id == p_id) tween.done = true;
    }

    internal static float Ease(LeanTweenType p_ease, float t)
    {
        const float s = 1.70158f;
        switch (p_ease)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2;
            case LeanTweenType.easeInSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
            case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case LeanTweenType.easeInOutSine: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
            case LeanTweenType.easeOutBack: return 1 + (s + 1) * (t - 1) * (t - 1) * (t - 1) + s * (t - 1) * (t - 1);
            default: return t;
        }
    }
}
