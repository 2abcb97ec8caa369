// Stand-in for Jotunn's CustomLocation (Jotunn.Entities): a location a mod adds to world generation:
// its ZoneLocation (placement rules, prefab reference), its prefab and the prefab's Location.
using SoftReferenceableAssets;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomLocation
    {
        public string Name => ZoneLocation?.m_prefabName;
        public ZoneSystem.ZoneLocation ZoneLocation { get; }
        public GameObject Prefab { get; }
        public Location Location => Prefab != null ? Prefab.GetComponent<Location>() : null;

        internal CustomLocation(GameObject prefab, ZoneSystem.ZoneLocation zoneLocation)
        {
            Prefab = prefab;
            ZoneLocation = zoneLocation;
            ZoneLocation.m_prefabName = prefab.name;
            ZoneLocation.m_prefab = new SoftReference<GameObject>(prefab);
        }

        public override string ToString() => Name ?? "(no location)";
    }
}
