// Stands in for the Unity engine (not rebuilt; plain stand-in): renderers, particles, animator, canvas, camera, audio and 2D physics as data holders.
using System.Collections.Generic;

namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled = true;
    public int sortingOrder;
    /// <summary>
    /// A zero-size box at the object's position here, unlike Unity, which bounds what the renderer
    /// draws.
    /// </summary>
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
}

public class SpriteRenderer : Renderer
{
    public Sprite sprite;
    public Color color = Color.white;

    // The sprite's bounds scaled by the object's world scale, around its world position.
    public override Bounds bounds
    {
        get
        {
            if (sprite == null) return base.bounds;
            // Rotation is left out here, unlike Unity, whose bounds enclose the rotated sprite.
            Vector3 scale = transform.lossyScale, size = Vector3.Scale(sprite.bounds.size, scale);
            return new Bounds(transform.position + Vector3.Scale(sprite.bounds.center, scale), new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
        }
    }
}

public class TextMesh : Component
{
    public string text = string.Empty;
    public Color color = Color.white;
    public int fontSize;
}

// Emits from Play until Stop, or for duration when not looping; alive while emitting and startLifetime after.
public class ParticleSystem : Component
{
    public bool loop = true;
    public float duration = 5, startLifetime = 5;
    public int maxParticles = 1000;
    float rate = 1;
    bool emitting;
    double start, end = double.NegativeInfinity;

    public struct EmissionModule
    {
        internal ParticleSystem system;
        public float rateMultiplier { get => system.rate; set => system.rate = value; }
    }

    public EmissionModule emission => new EmissionModule { system = this };
    double EmissionEnd => emitting ? (loop ? double.PositiveInfinity : start + duration) : end;
    public bool isPlaying => emitting && Time.now < EmissionEnd;
    public bool IsAlive(bool withChildren = true)
    {
        if (Time.now < EmissionEnd + startLifetime) return true;
        if (withChildren) foreach (ParticleSystem ps in Children()) if (ps.IsAlive(false)) return true;
        return false;
    }

    public void Play(bool withChildren = true)
    {
        if (!isPlaying) (emitting, start) = (true, Time.now);
        if (withChildren) foreach (ParticleSystem ps in Children()) ps.Play(false);
    }

    public void Stop(bool withChildren = true)
    {
        if (emitting) (end, emitting) = (System.Math.Min(Time.now, EmissionEnd), false);
        if (withChildren) foreach (ParticleSystem ps in Children()) ps.Stop(false);
    }

    public void Clear(bool withChildren = true)
    {
        if (!emitting) end = double.NegativeInfinity;
        if (withChildren) foreach (ParticleSystem ps in Children()) ps.Clear(false);
    }

    IEnumerable<ParticleSystem> Children()
    {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) if (!ReferenceEquals(ps, this)) yield return ps;
    }
}

public class Animator : Behaviour
{
    public string currentStateName;
    /// <summary>
    /// Only the state name is recorded here, and layer and normalizedTime are ignored, unlike
    /// Unity, which starts the state playing.
    /// </summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = 0) => currentStateName = stateName;
}

public class Canvas : Behaviour { }

public class Camera : Behaviour
{
    static Camera mainCamera;

    /// <summary>
    /// This can be set here and gives back whatever was set, unlike Unity, where main is read-only
    /// and looks up the enabled camera tagged MainCamera.
    /// </summary>
    public static Camera main { get => mainCamera != null ? mainCamera : null; set => mainCamera = value; }
    public float nearClipPlane = 0.3f;

    // Screen and world points are the same numbers here.
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

// Plays for its clip's length in engine time (or until stopped when looping).
public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1;
    public bool loop;
    double start = double.NegativeInfinity, stop;

    public bool isPlaying => Time.now < stop && (loop || Time.now - start < (clip != null ? clip.length : 0));
    public void Play() => (start, stop) = (Time.now, double.PositiveInfinity);
    public void Stop() => stop = Time.now;
    /// <summary>
    /// Pause is the same as Stop here, unlike Unity, where a paused source keeps its place for
    /// UnPause.
    /// </summary>
    public void Pause() => Stop();
}

public class AudioListener : Behaviour { public static float volume = 1; }

public class Collider2D : Behaviour
{
    public Vector2 offset;
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    public bool OverlapPoint(Vector2 p) { Bounds b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = Vector2.one;
    public override Bounds bounds
    {
        get
        {
            Vector3 scale = transform.lossyScale, s = Vector3.Scale(size, scale);
            return new Bounds(transform.position + Vector3.Scale(offset, scale), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0));
        }
    }
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public Vector2 point;
    public Transform transform => collider != null ? collider.transform : null;
    public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
}

public static class Physics2D
{
    // Only the origin is tested: the hit is the enabled collider of an active object holding it, smallest z first.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity) => new RaycastHit2D { collider = OverlapPoint(origin), point = origin };

    public static Collider2D OverlapPoint(Vector2 point)
    {
        Collider2D best = null;
        foreach (GameObject g in EngineHost.scene.ToArray())
        {
            if (g.destroyed || !g.activeInHierarchy) continue;
            foreach (Component component in g.components)
            {
                if (component is Collider2D c && c.enabled && c.OverlapPoint(point) && (best is null || g.transform.position.z < best.transform.position.z)) best = c;
            }
        }
        return best;
    }
}
