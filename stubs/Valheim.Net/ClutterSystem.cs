// Stand-in for Valheim's ClutterSystem (global namespace): grass around the local player, kept as
// 4 m cells. A cell grows grass when GetGroundInfo finds ground there and no vegetation-clearing
// TerrainModifier covers it; ResetGrass drops the cells in a radius so they are evaluated again.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ClutterSystem : MonoBehaviour
{
    private const float CellSize = 4f;
    private const float GrassRadius = 40f;
    private static ClutterSystem s_instance;
    private readonly Dictionary<Vector2i, bool> m_cells = new Dictionary<Vector2i, bool>();

    public static ClutterSystem instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    private void Update()
    {
        if (Player.m_localPlayer == null) return;
        Vector3 centre = Player.m_localPlayer.transform.position;
        int range = Mathf.CeilToInt(GrassRadius / CellSize);
        int cx = Mathf.RoundToInt(centre.x / CellSize);
        int cz = Mathf.RoundToInt(centre.z / CellSize);
        for (int z = cz - range; z <= cz + range; z++)
        {
            for (int x = cx - range; x <= cx + range; x++)
            {
                Vector2i cell = new Vector2i(x, z);
                if (m_cells.ContainsKey(cell)) continue;
                Vector3 p = new Vector3(x * CellSize, 0f, z * CellSize);
                bool grass = GetGroundInfo(p, out Vector3 point, out Vector3 normal, out Heightmap hmap, out Heightmap.Biome biome) && !Cleared(point);
                m_cells[cell] = grass;
            }
        }
    }

    private static bool Cleared(Vector3 point)
    {
        foreach (TerrainModifier modifier in TerrainModifier.Active)
        {
            if (modifier != null && modifier.ClearsVegetation(point)) return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetGroundInfo(Vector3 p, out Vector3 point, out Vector3 normal, out Heightmap hmap, out Heightmap.Biome biome)
    {
        hmap = Heightmap.FindHeightmap(p);
        point = p;
        normal = Vector3.up;
        biome = Heightmap.Biome.None;
        if (hmap == null) return false;
        point.y = Heightmap.GetGroundHeight(p);
        biome = hmap.GetBiome(p);
        return true;
    }

    public void ResetGrass(Vector3 center, float radius)
    {
        List<Vector2i> drop = new List<Vector2i>();
        foreach (Vector2i cell in m_cells.Keys)
        {
            if (new Vector2(cell.x * CellSize - center.x, cell.y * CellSize - center.z).magnitude <= radius) drop.Add(cell);
        }
        foreach (Vector2i cell in drop) m_cells.Remove(cell);
    }
}
