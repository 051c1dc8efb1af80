// Stands in for the Unity engine (not rebuilt; plain stand-in): MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal readonly List<Coroutine> routines = new List<Coroutine>();

    // Runs at once up to the first yield; refused (null) on an inactive object, as in the engine.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (destroyed) return null;
        if (go.activeInHierarchy) return EngineHost.StartRoutine(this, routine);
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
    }

    public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) EngineHost.StopRoutine(routine); }
    public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in routines.ToArray()) if (c.routine == routine) EngineHost.StopRoutine(c); }
    public void StopAllCoroutines() { foreach (Coroutine c in routines.ToArray()) EngineHost.StopRoutine(c); }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal bool finished, running;
    internal int resumeFrame;
    internal double resumeTime;
    internal Coroutine waitFor, child;
    internal readonly List<Coroutine> waiters = new List<Coroutine>();
    internal Coroutine() { }
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
}

public sealed class WaitUntil : CustomYieldInstruction
{
    readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
}
