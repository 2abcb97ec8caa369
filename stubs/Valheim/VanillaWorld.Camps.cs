// Stand-in for Valheim's trader camps (global namespace): the locations Vendor_BlackForest
// (Haldor's camp) and Hildir_camp, each a prefab with a Location at its root and the camp as
// children (the trader, the ForceField dome, runes, tent, barrels, fire pit, and Hildir's bowl with
// turnips beside it); and their ZoneLocation entries for ZoneSystem.
using System.Collections.Generic;
using SoftReferenceableAssets;
using UnityEngine;

public static partial class VanillaWorld
{
    private static GameObject Prop(Transform parent, string name, Vector3 position, float yaw)
    {
        GameObject prop = Child(parent, name, position);
        prop.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        return prop;
    }

    private static void Rune(Transform parent, Vector3 position)
    {
        GameObject rune = Prop(parent, "TraderRune", position, 0f);
        Box(rune.transform, "stone", new Vector3(0f, 0.6f, 0f), new Vector3(0.35f, 1.2f, 0.25f), "stone", true);
        Box(rune.transform, "glyph", new Vector3(0f, 0.8f, 0.13f), new Vector3(0.2f, 0.3f, 0.02f), "rune", false);
    }

    private static void Nested(Transform parent, string prefab, Vector3 position, float yaw, float scale = 1f)
    {
        GameObject copy = Object.Instantiate(GetPrefab(prefab), parent, false);
        copy.name = prefab;
        copy.transform.localPosition = position;
        copy.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        copy.transform.localScale = Vector3.one * scale;
    }

    private static GameObject NewLocation(string name, float radius, string label)
    {
        GameObject root = NewPrefab(name, false);
        Location location = root.AddComponent<Location>();
        location.m_exteriorRadius = radius;
        location.m_noBuild = true;
        location.m_clearArea = true;
        location.m_discoverLabel = label;
        s_locations.Add(root);
        return root;
    }

    private static void CreateLocations()
    {
        GameObject vendor = NewLocation("Vendor_BlackForest", 20f, "$location_vendor");
        Nested(vendor.transform, "Haldor", new Vector3(0f, 0f, 2f), 180f);
        Nested(vendor.transform, "ForceField", new Vector3(0f, 2.5f, 0f), 0f, 40f);
        Nested(vendor.transform, "fire_pit_haldor", new Vector3(0f, 0f, -3f), 0f);
        foreach (float angle in new[] { 45f, 135f, 225f, 315f })
        {
            float r = angle * Mathf.Deg2Rad;
            Rune(vendor.transform, new Vector3(Mathf.Sin(r) * 9f, 0f, Mathf.Cos(r) * 9f));
        }
        GameObject cart = Prop(vendor.transform, "Haldor_cart", new Vector3(3f, 0f, 3f), 30f);
        Box(cart.transform, "bed", new Vector3(0f, 0.7f, 0f), new Vector3(1.6f, 0.5f, 2.6f), "wood", true);

        GameObject hildir = NewLocation("Hildir_camp", 20f, "$location_vendor");
        Nested(hildir.transform, "Hildir", new Vector3(0f, 0f, 2f), 180f);
        Nested(hildir.transform, "ForceField", new Vector3(0f, 2.5f, 0f), 0f, 40f);
        GameObject tent = Prop(hildir.transform, "hildir_tent2", new Vector3(-4f, 0f, 3f), 20f);
        Box(tent.transform, "roof_left", new Vector3(-0.9f, 1.2f, 0f), new Vector3(0.1f, 2.6f, 3.2f), "cloth", true, 0f, 0f, -35f);
        Box(tent.transform, "roof_right", new Vector3(0.9f, 1.2f, 0f), new Vector3(0.1f, 2.6f, 3.2f), "cloth", true, 0f, 0f, 35f);
        Box(tent.transform, "rug", new Vector3(0f, 0.02f, 0f), new Vector3(2.4f, 0.04f, 3f), "cloth", false);
        foreach (float x in new[] { 3f, 3.9f })
        {
            GameObject barrel = Prop(hildir.transform, "hildir_barrel", new Vector3(x, 0f, 3f), x * 10f);
            Box(barrel.transform, "barrel", new Vector3(0f, 0.45f, 0f), new Vector3(0.6f, 0.9f, 0.6f), "wood", true);
        }
        // The bowl and its turnips share the camp root; the turnips sit in the bowl.
        GameObject bowl = Prop(hildir.transform, "fi_vil_container_bucket01", new Vector3(2f, 0f, -2f), 35f);
        Box(bowl.transform, "bucket", new Vector3(0f, 0.12f, 0f), new Vector3(0.5f, 0.24f, 0.5f), "wood", true);
        GameObject turnips = Prop(hildir.transform, "turnips", new Vector3(2f, 0.18f, -2f), 10f);
        Box(turnips.transform, "turnip_a", new Vector3(-0.08f, 0.06f, 0f), new Vector3(0.14f, 0.12f, 0.14f), "plant", false);
        Box(turnips.transform, "turnip_b", new Vector3(0.08f, 0.06f, 0.05f), new Vector3(0.14f, 0.12f, 0.14f), "plant", false);
        foreach (float angle in new[] { 60f, 150f, 240f, 330f })
        {
            float r = angle * Mathf.Deg2Rad;
            Rune(hildir.transform, new Vector3(Mathf.Sin(r) * 9f, 0f, Mathf.Cos(r) * 9f));
        }
        Nested(hildir.transform, "fire_pit_haldor", new Vector3(0f, 0f, -3f), 0f);
    }

    // ZoneLocation entries for the vanilla locations (the stand-in world is all Meadows, so they are
    // placed there), each at most once, 300 to 1500 m from the centre.
    public static List<ZoneSystem.ZoneLocation> CreateZoneLocations()
    {
        CreatePrefabs();
        List<ZoneSystem.ZoneLocation> result = new List<ZoneSystem.ZoneLocation>();
        foreach (GameObject prefab in s_locations)
        {
            Location location = prefab.GetComponent<Location>();
            result.Add(new ZoneSystem.ZoneLocation
            {
                m_enable = true,
                m_prefabName = prefab.name,
                m_prefab = new SoftReference<GameObject>(prefab),
                m_biome = Heightmap.Biome.Meadows,
                m_quantity = 1,
                m_unique = true,
                m_group = prefab.name,
                m_minDistanceFromSimilar = 300f,
                m_minDistance = 300f,
                m_maxDistance = 1500f,
                m_minDistanceFromCenter = 300f,
                m_maxDistanceFromCenter = 1500f,
                m_exteriorRadius = location.m_exteriorRadius,
                m_iconPlaced = true,
                m_clearArea = true
            });
        }
        return result;
    }

    // Puts the vanilla prefabs into ZNetScene, and the vanilla locations into ZoneSystem, once.
    public static void RegisterIn(ZNetScene scene, ZoneSystem zoneSystem)
    {
        CreatePrefabs();
        if (scene != null)
        {
            foreach (GameObject prefab in s_prefabs)
                if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Insert(0, prefab);
        }
        if (zoneSystem != null)
        {
            foreach (ZoneSystem.ZoneLocation location in CreateZoneLocations())
                if (zoneSystem.m_locations.Find(l => l != null && l.m_prefabName == location.m_prefabName) == null)
                    zoneSystem.m_locations.Add(location);
        }
    }
}
