// Stand-in for Valheim's EffectArea (global namespace): a trigger sphere that marks an area with
// effect flags (no monsters, player base, ...). Points are tested against the sphere collider's
// world radius.
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    private static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public Type m_type = Type.None;
    public bool m_playerOnly;

    private void Awake()
    {
        s_allAreas.Add(this);
    }

    private void OnDestroy()
    {
        s_allAreas.Remove(this);
    }

    public float GetRadius()
    {
        SphereCollider sphere = GetComponent<SphereCollider>();
        if (sphere == null) return 0f;
        Vector3 scale = transform.lossyScale;
        return sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
    }

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (EffectArea area in s_allAreas)
        {
            if (area == null || !area.isActiveAndEnabled || (area.m_type & type) == Type.None) continue;
            if (Vector3.Distance(area.transform.position, p) <= area.GetRadius() + radius) return area;
        }
        return null;
    }
}
