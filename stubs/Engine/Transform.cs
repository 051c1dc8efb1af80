// Stands in for the Unity engine (not rebuilt; plain stand-in): Transform hierarchy (positions and scales; rotations kept only) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    internal Vector2 size = new Vector2(100, 100);

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 position
    {
        get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
        set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
    }

    /// <summary>
    /// The parent's rotation is not combined here, unlike Unity, where rotation is the world
    /// rotation.
    /// </summary>
    public Quaternion rotation { get => localRotation; set => localRotation = value; }

    public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
    public Transform parent { get => parentTransform; set => SetParent(value, true); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    // Like the engine: keeps the world position and scale unless told not to.
    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (parent is not null && parent.destroyed) parent = null;
        if (ReferenceEquals(parent, parentTransform)) return;
        Vector3 worldPosition = position, worldScale = lossyScale;
        bool wasActive = go.activeInHierarchy;
        Link(parent);
        if (worldPositionStays)
        {
            position = worldPosition;
            Vector3 s = parent is null ? Vector3.one : parent.lossyScale, l = localScale;
            localScale = new Vector3(s.x != 0 ? worldScale.x / s.x : l.x, s.y != 0 ? worldScale.y / s.y : l.y, s.z != 0 ? worldScale.z / s.z : l.z);
        }
        EngineHost.ActivationChanged(go, wasActive);
    }

    internal void Link(Transform parent)
    {
        parentTransform?.children.Remove(this);
        parentTransform = parent;
        parent?.children.Add(this);
    }

    public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);
    public Vector3 InverseTransformPoint(Vector3 point) { Vector3 d = point - position, s = lossyScale; return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z); }

    public void Translate(Vector3 translation) => position += translation;
    public void Translate(float x, float y, float z) => position += new Vector3(x, y, z);

    // A direct child by name, or a path of names separated by '/'; inactive children count.
    public Transform Find(string name)
    {
        Transform current = this;
        foreach (string part in name.Split('/'))
        {
            current = current.children.Find(c => c.name == part);
            if (current is null) return null;
        }
        return current;
    }

    public Transform FindChild(string name) => Find(name);
}

// Every GameObject's transform is a RectTransform, so GetComponent<RectTransform>() works on any object.
public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta { get => size; set => size = value; }
    /// <summary>
    /// This equals localPosition here, ignoring anchors and pivot, unlike Unity, which measures it
    /// from the anchors.
    /// </summary>
    public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
}
