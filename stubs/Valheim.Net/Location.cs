// Stand-in for Valheim's Location (global namespace): a spawned location's area. Active locations
// are listed so a point can be tested against their exterior (and no-build) radius.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Location : MonoBehaviour
{
    private static readonly List<Location> s_allLocations = new List<Location>();

    public float m_exteriorRadius = 20f;
    public bool m_noBuild = true;
    public float m_noBuildRadiusOverride;
    public bool m_clearArea = true;
    public string m_discoverLabel = "";

    private void Awake()
    {
        s_allLocations.Add(this);
    }

    private void OnDestroy()
    {
        s_allLocations.Remove(this);
    }

    public bool IsInside(Vector3 point, float radius, bool buildCheck = false)
    {
        float range = buildCheck && m_noBuildRadiusOverride > 0f ? m_noBuildRadiusOverride : m_exteriorRadius;
        Vector3 centre = transform.position;
        return new Vector2(point.x - centre.x, point.z - centre.z).magnitude <= range + radius;
    }

    public static Location GetLocation(Vector3 point, bool checkDungeons = true)
    {
        foreach (Location location in s_allLocations)
        {
            if (location != null && location.isActiveAndEnabled && location.IsInside(point, 0f)) return location;
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in s_allLocations)
        {
            if (location != null && location.isActiveAndEnabled && location.m_noBuild && location.IsInside(point, 0f, true)) return true;
        }
        return false;
    }
}
