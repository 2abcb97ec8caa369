// Stand-in for Valheim's ZoneSystem (global namespace): the world's 64 m zones and its locations.
// On the first frame every enabled location is placed by its own rules (biome, distance from the
// centre, altitude, terrain delta, distance from similar locations, one per zone), seeded by the
// world seed; zones around the local player are then created (flat Meadows heightmaps) and the
// locations in them spawned as they come within range.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SoftReferenceableAssets;
using UnityEngine;

public struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other) { return x == other.x && y == other.y; }
    public override bool Equals(object obj) { return obj is Vector2i other && Equals(other); }
    public override int GetHashCode() { return HashCode.Combine(x, y); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

public class ZoneSystem : MonoBehaviour
{
    public enum SpawnMode
    {
        Full,
        Client,
        Ghost
    }

    [Serializable]
    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName = "";
        public SoftReference<GameObject> m_prefab;
        public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public int m_quantity = 1;
        public bool m_prioritized;
        public bool m_unique;
        public string m_group = "";
        public float m_minDistanceFromSimilar;
        public float m_minDistanceFromCenter;
        public float m_maxDistanceFromCenter;
        public float m_minDistance;
        public float m_maxDistance;
        public float m_exteriorRadius = 10f;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        public bool m_inForest;
        public float m_forestTresholdMin;
        public float m_forestTresholdMax = 1f;
        public float m_minimumVegetation;
        public float m_maximumVegetation = 1f;
        public bool m_surroundCheckVegetation;
        public float m_minTerrainDelta;
        public float m_maxTerrainDelta = 2f;
        public bool m_iconAlways;
        public bool m_iconPlaced;
        public bool m_clearArea = true;
        public bool m_randomRotation = true;

        public ZoneLocation Clone()
        {
            return (ZoneLocation)MemberwiseClone();
        }
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    internal const float ZoneSize = 64f;
    private const int ActiveArea = 2;
    private const float WorldRadius = 10000f;
    private const int PlacementAttempts = 20000;
    private static ZoneSystem s_instance;

    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public Dictionary<Vector2i, LocationInstance> m_locationInstances = new Dictionary<Vector2i, LocationInstance>();
    public float m_waterLevel = -2f;
    private readonly Dictionary<Vector2i, Heightmap> m_zones = new Dictionary<Vector2i, Heightmap>();
    private bool m_locationsGenerated;
    private readonly HashSet<ZoneLocation> m_generated = new HashSet<ZoneLocation>();

    public static ZoneSystem instance => s_instance;

    public bool LocationsGenerated => m_locationsGenerated;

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
        // Locations are placed once the session knows its world (a client after its handshake);
        // a location registered later is placed when it arrives.
        if (ZNet.instance == null || ZNet.instance.GetWorld() == null) return;
        if (!m_locationsGenerated || m_locations.Exists(l => l != null && !m_generated.Contains(l))) GenerateLocations();
        foreach (Vector3 point in ReferencePoints())
        {
            Vector2i centre = GetZone(point);
            for (int dy = -ActiveArea; dy <= ActiveArea; dy++)
            {
                for (int dx = -ActiveArea; dx <= ActiveArea; dx++)
                {
                    CreateZone(new Vector2i(centre.x + dx, centre.y + dy));
                }
            }
        }
    }

    private static IEnumerable<Vector3> ReferencePoints()
    {
        if (Player.m_localPlayer != null) yield return Player.m_localPlayer.transform.position;
    }

    public static Vector2i GetZone(Vector3 point)
    {
        return new Vector2i(Mathf.FloorToInt((point.x + ZoneSize / 2f) / ZoneSize), Mathf.FloorToInt((point.z + ZoneSize / 2f) / ZoneSize));
    }

    public static Vector3 GetZonePos(Vector2i id)
    {
        return new Vector3(id.x * ZoneSize, 0f, id.y * ZoneSize);
    }

    private void CreateZone(Vector2i id)
    {
        if (m_zones.ContainsKey(id)) return;
        GameObject root = new GameObject("Zone " + id);
        root.transform.position = GetZonePos(id);
        Heightmap heightmap = root.AddComponent<Heightmap>();
        m_zones.Add(id, heightmap);
        if (m_locationInstances.TryGetValue(id, out LocationInstance location) && !location.m_placed)
        {
            location.m_placed = true;
            m_locationInstances[id] = location;
            float yaw = location.m_location.m_randomRotation ? new System.Random(GetSeed() + id.x * 7919 + id.y).Next(0, 16) * 22.5f : 0f;
            try
            {
                SpawnLocation(location.m_location, GetSeed(), location.m_position, Quaternion.Euler(0f, yaw, 0f), SpawnMode.Full, new List<GameObject>());
            }
            catch (Exception e)
            {
                Debug.LogError("Could not spawn location " + location.m_location.m_prefabName + ": " + e);
            }
        }
    }

    private static int GetSeed()
    {
        return ZNet.instance != null && ZNet.instance.GetWorld() != null ? ZNet.instance.GetWorld().m_seed : 0;
    }

    /// <summary>Places every enabled location not placed yet (prioritized ones first) by its own rules.</summary>
    public void GenerateLocations()
    {
        m_locationsGenerated = true;
        List<ZoneLocation> order = new List<ZoneLocation>();
        foreach (ZoneLocation location in m_locations) if (location != null && location.m_prioritized && m_generated.Add(location)) order.Add(location);
        foreach (ZoneLocation location in m_locations) if (location != null && !location.m_prioritized && m_generated.Add(location)) order.Add(location);
        foreach (ZoneLocation location in order)
        {
            if (!location.m_enable) continue;
            int placed = PlaceLocation(location);
            Debug.Log("ZoneSystem: placed " + placed + " of " + location.m_quantity + " " + location.m_prefabName);
        }
    }

    private int PlaceLocation(ZoneLocation location)
    {
        System.Random random = new System.Random(GetSeed() ^ ZRpcArgs.StableHash(location.m_prefabName));
        float minDistance = Mathf.Max(location.m_minDistance, location.m_minDistanceFromCenter);
        float maxDistance = WorldRadius;
        if (location.m_maxDistance > 0f) maxDistance = Mathf.Min(maxDistance, location.m_maxDistance);
        if (location.m_maxDistanceFromCenter > 0f) maxDistance = Mathf.Min(maxDistance, location.m_maxDistanceFromCenter);
        int quantity = location.m_unique ? Mathf.Min(1, location.m_quantity) : location.m_quantity;
        int placed = CountInstances(location.m_prefabName);
        float margin = Mathf.Clamp(ZoneSize / 2f - location.m_exteriorRadius, 0f, ZoneSize / 2f);
        for (int attempt = 0; attempt < PlacementAttempts && placed < quantity; attempt++)
        {
            float cx = (float)(random.NextDouble() * 2.0 - 1.0) * maxDistance;
            float cz = (float)(random.NextDouble() * 2.0 - 1.0) * maxDistance;
            Vector2i zone = GetZone(new Vector3(cx, 0f, cz));
            if (m_locationInstances.ContainsKey(zone)) continue;
            Vector3 zonePos = GetZonePos(zone);
            Vector3 point = new Vector3(zonePos.x + (float)(random.NextDouble() * 2.0 - 1.0) * margin, 0f, zonePos.z + (float)(random.NextDouble() * 2.0 - 1.0) * margin);
            float distance = new Vector2(point.x, point.z).magnitude;
            if (distance < minDistance || distance > maxDistance) continue;
            // Only the biome, distance, altitude, terrain delta and spacing rules are tested here;
            // m_biomeArea and the forest and vegetation bounds are never read, while the game also
            // filters candidate points by biome area and forest factor.
            if ((Heightmap.FindBiome(point) & location.m_biome) == Heightmap.Biome.None) continue;
            point.y = Heightmap.GetGroundHeight(point);
            float altitude = point.y - m_waterLevel;
            if (altitude < location.m_minAltitude || altitude > location.m_maxAltitude) continue;
            float delta = TerrainDelta(point, location.m_exteriorRadius);
            if (delta < location.m_minTerrainDelta || delta > location.m_maxTerrainDelta) continue;
            if (HaveSimilarNear(location, point)) continue;
            m_locationInstances.Add(zone, new LocationInstance { m_location = location, m_position = point, m_placed = false });
            placed++;
        }
        return placed;
    }

    private static float TerrainDelta(Vector3 centre, float radius)
    {
        float min = float.MaxValue;
        float max = float.MinValue;
        for (int i = 0; i < 10; i++)
        {
            float angle = i * Mathf.PI * 2f / 10f;
            float height = Heightmap.GetGroundHeight(centre + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius);
            min = Mathf.Min(min, height);
            max = Mathf.Max(max, height);
        }
        return max - min;
    }

    private bool HaveSimilarNear(ZoneLocation location, Vector3 point)
    {
        if (location.m_minDistanceFromSimilar <= 0f) return false;
        foreach (LocationInstance other in m_locationInstances.Values)
        {
            bool similar = other.m_location.m_prefabName == location.m_prefabName ||
                (!string.IsNullOrEmpty(location.m_group) && other.m_location.m_group == location.m_group);
            if (similar && Vector3.Distance(other.m_position, point) < location.m_minDistanceFromSimilar) return true;
        }
        return false;
    }

    private int CountInstances(string prefabName)
    {
        int count = 0;
        foreach (LocationInstance other in m_locationInstances.Values)
        {
            if (other.m_location.m_prefabName == prefabName) count++;
        }
        return count;
    }

    public bool FindLocations(string name, ref List<LocationInstance> locations)
    {
        locations = locations ?? new List<LocationInstance>();
        locations.Clear();
        foreach (LocationInstance location in m_locationInstances.Values)
        {
            if (location.m_location.m_prefabName == name) locations.Add(location);
        }
        return locations.Count > 0;
    }

    /// <summary>Locations shown always, or once placed, by position and prefab name.</summary>
    public void GetLocationIcons(Dictionary<Vector3, string> icons)
    {
        foreach (LocationInstance location in m_locationInstances.Values)
        {
            if (location.m_location.m_iconAlways || (location.m_location.m_iconPlaced && location.m_placed))
            {
                icons[location.m_position] = location.m_location.m_prefabName;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject SpawnLocation(ZoneLocation location, int seed, Vector3 pos, Quaternion rot, SpawnMode mode, List<GameObject> spawnedGhostObjects)
    {
        // The seed argument is never read in this stub, while the game seeds its random state with
        // it so that a location's random contents come out the same on every spawn.
        location.m_prefab.Load();
        GameObject prefab = location.m_prefab.Asset;
        if (prefab == null) throw new InvalidOperationException("Location prefab " + location.m_prefabName + " is not loaded");
        // Client spawns build only the parts without a network identity.
        bool previous = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = mode == SpawnMode.Client;
        GameObject spawned;
        try
        {
            spawned = UnityEngine.Object.Instantiate(prefab, pos, rot);
        }
        finally
        {
            ZNetView.m_forceDisableInit = previous;
        }
        spawned.name = location.m_prefabName;
        if (mode == SpawnMode.Client)
        {
            foreach (ZNetView view in spawned.GetComponentsInChildren<ZNetView>(true))
            {
                if (view.gameObject != spawned) UnityEngine.Object.DestroyImmediate(view.gameObject);
            }
        }
        if (mode == SpawnMode.Ghost && spawnedGhostObjects != null) spawnedGhostObjects.Add(spawned);
        Debug.Log("ZoneSystem: spawned location " + location.m_prefabName + " at " + pos);
        return spawned;
    }
}
