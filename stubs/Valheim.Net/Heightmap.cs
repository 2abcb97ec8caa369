// Stand-in for Valheim's Heightmap (global namespace): one flat Meadows terrain patch per created
// 64 m zone. Ground lies at height 0, except where an active levelling TerrainModifier flattens it
// to its own height (with a smooth edge out to its smooth radius).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
        All = 895
    }

    [Flags]
    public enum BiomeArea
    {
        Edge = 1,
        Median = 2,
        Everything = 3
    }

    private const float FlatHeight = 0f;
    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();
    private bool m_dirty;
    private int m_rebuilds;

    private void Awake()
    {
        s_heightmaps.Add(this);
    }

    private void OnDestroy()
    {
        s_heightmaps.Remove(this);
    }

    private void Update()
    {
        // A poked heightmap rebuilds its terrain (here: only counts it) once per frame at most.
        if (m_dirty)
        {
            m_dirty = false;
            m_rebuilds++;
        }
    }

    public bool IsPointInside(Vector3 point, float radius = 0f)
    {
        Vector3 centre = transform.position;
        float half = ZoneSystem.ZoneSize / 2f + radius;
        return point.x >= centre.x - half && point.x <= centre.x + half && point.z >= centre.z - half && point.z <= centre.z + half;
    }

    public void Poke(bool delayed)
    {
        m_dirty = true;
        if (!delayed) Update();
    }

    public Biome GetBiome(Vector3 point)
    {
        return FindBiome(point);
    }

    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (Heightmap heightmap in s_heightmaps)
        {
            if (heightmap != null && heightmap.IsPointInside(point)) return heightmap;
        }
        return null;
    }

    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap heightmap in s_heightmaps)
        {
            if (heightmap != null && heightmap.IsPointInside(point, radius)) heightmaps.Add(heightmap);
        }
    }

    /// <summary>The whole stand-in world is Meadows.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        return Biome.Meadows;
    }

    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        if (FindHeightmap(worldPos) == null)
        {
            height = 0f;
            return false;
        }
        height = GetGroundHeight(worldPos);
        return true;
    }

    /// <summary>Ground height whether or not the zone exists: flat, shaped by levelling modifiers.</summary>
    internal static float GetGroundHeight(Vector3 point)
    {
        float height = FlatHeight;
        foreach (TerrainModifier modifier in TerrainModifier.Active)
        {
            if (modifier == null || !modifier.m_level) continue;
            Vector3 centre = modifier.transform.position;
            float distance = modifier.m_square
                ? Mathf.Max(Mathf.Abs(point.x - centre.x), Mathf.Abs(point.z - centre.z))
                : new Vector2(point.x - centre.x, point.z - centre.z).magnitude;
            float target = centre.y + modifier.m_levelOffset;
            if (distance <= modifier.m_levelRadius)
            {
                height = target;
            }
            else if (modifier.m_smooth && distance < modifier.m_smoothRadius)
            {
                float t = (distance - modifier.m_levelRadius) / Mathf.Max(0.001f, modifier.m_smoothRadius - modifier.m_levelRadius);
                height = Mathf.Lerp(target, height, Mathf.Pow(t, 1f / Mathf.Max(0.01f, modifier.m_smoothPower)));
            }
        }
        return height;
    }
}
