// Stand-in for Valheim's TerrainModifier (global namespace): a placed terrain edit. Active
// modifiers level the ground (read by Heightmap) and clear vegetation (read by ClutterSystem);
// when one is placed while the static m_triggerOnPlaced is set, it refreshes the terrain around it.
using System.Collections.Generic;
using UnityEngine;

public class TerrainModifier : MonoBehaviour
{
    public enum PaintType
    {
        Dirt,
        Cultivate,
        Paved,
        Reset,
        ClearVegetation
    }

    private static bool m_triggerOnPlaced = false;
    private static readonly List<TerrainModifier> s_instances = new List<TerrainModifier>();

    public bool m_square = true;
    public bool m_level;
    public float m_levelRadius = 2f;
    public float m_levelOffset;
    public bool m_smooth;
    public float m_smoothRadius = 2f;
    public float m_smoothPower = 3f;
    public bool m_paintCleared = true;
    public bool m_paintHeightCheck;
    public PaintType m_paintType;
    public float m_paintRadius = 2f;
    public float m_paintStrength = 1f;

    internal static IReadOnlyList<TerrainModifier> Active => s_instances;

    private void Awake()
    {
        s_instances.Add(this);
        if (m_triggerOnPlaced) OnPlaced();
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private void OnPlaced()
    {
        float radius = Mathf.Max(m_levelRadius, m_smoothRadius, m_paintRadius);
        List<Heightmap> heightmaps = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, radius + 1f, heightmaps);
        foreach (Heightmap heightmap in heightmaps) heightmap.Poke(false);
        if (ClutterSystem.instance != null) ClutterSystem.instance.ResetGrass(transform.position, radius);
    }

    internal bool ClearsVegetation(Vector3 point)
    {
        if (!m_paintCleared || m_paintType != PaintType.ClearVegetation) return false;
        Vector3 centre = transform.position;
        float distance = m_square
            ? Mathf.Max(Mathf.Abs(point.x - centre.x), Mathf.Abs(point.z - centre.z))
            : new Vector2(point.x - centre.x, point.z - centre.z).magnitude;
        return distance <= m_paintRadius;
    }
}
