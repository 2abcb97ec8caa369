// Stand-in for Jotunn's ZoneManager (Jotunn.Managers): the game's locations by name and the custom
// locations mods add. A cloned location copies the vanilla ZoneLocation's rules and gets its own
// copy of the prefab under Jotunn's inactive container. Custom locations are put into the game's
// ZoneSystem as soon as there is one (before its first frame, so they are placed with the others).
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using SoftReferenceableAssets;
using UnityEngine;

namespace Jotunn.Managers
{
    public class ZoneManager
    {
        private static ZoneManager _instance;
        private readonly Dictionary<string, CustomLocation> _locations = new Dictionary<string, CustomLocation>(StringComparer.Ordinal);
        private readonly Dictionary<string, ZoneSystem.ZoneLocation> _vanillaCache = new Dictionary<string, ZoneSystem.ZoneLocation>(StringComparer.Ordinal);

        public static ZoneManager Instance => _instance ??= new ZoneManager();

        public static event Action OnVanillaLocationsAvailable;

        /// <summary>Host-facing: the game's locations are known (Jotunn raises this when ZoneSystem sets them up).</summary>
        public static void InvokeOnVanillaLocationsAvailable()
        {
            _ = Main.RootObject;
            SafeInvoke.Each(OnVanillaLocationsAvailable, nameof(OnVanillaLocationsAvailable));
        }

        internal IEnumerable<CustomLocation> Locations => _locations.Values;

        // The vanilla location of that name: ZoneSystem's entry, or (before ZoneSystem is up) one made
        // once from the stand-in world's location prefab with default rules.
        public ZoneSystem.ZoneLocation GetZoneLocation(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            ZoneSystem zoneSystem = ZoneSystem.instance;
            if (zoneSystem != null)
            {
                foreach (ZoneSystem.ZoneLocation location in zoneSystem.m_locations)
                {
                    if (location != null && location.m_prefabName == name && !IsCustom(location)) return location;
                }
            }
            if (_vanillaCache.TryGetValue(name, out ZoneSystem.ZoneLocation cached)) return cached;
            GameObject prefab = VanillaWorld.GetPrefab(name);
            if (prefab == null || prefab.GetComponent<Location>() == null) return null;
            var made = new ZoneSystem.ZoneLocation { m_prefabName = name, m_prefab = new SoftReference<GameObject>(prefab) };
            _vanillaCache[name] = made;
            return made;
        }

        public CustomLocation GetCustomLocation(string name)
        {
            return name != null && _locations.TryGetValue(name, out CustomLocation location) ? location : null;
        }

        public CustomLocation CreateClonedLocation(string name, string baseName)
        {
            if (string.IsNullOrEmpty(name))
            {
                Main.Logger.LogError("A cloned location needs a name");
                return null;
            }
            if (_locations.TryGetValue(name, out CustomLocation existing))
            {
                Main.Logger.LogWarning("Location " + name + " already exists; returning the existing one");
                return existing;
            }
            ZoneSystem.ZoneLocation baseLocation = GetZoneLocation(baseName);
            if (baseLocation == null)
            {
                Main.Logger.LogError("Could not clone location " + baseName + ": no such vanilla location");
                return null;
            }
            baseLocation.m_prefab.Load();
            GameObject basePrefab = baseLocation.m_prefab.Asset;
            if (basePrefab == null)
            {
                Main.Logger.LogError("Could not clone location " + baseName + ": its prefab is not loaded");
                return null;
            }
            GameObject prefab = UnityEngine.Object.Instantiate(basePrefab, Main.PrefabContainer, false);
            prefab.name = name;
            var custom = new CustomLocation(prefab, baseLocation.Clone());
            AddCustomLocation(custom);
            return custom;
        }

        internal bool AddCustomLocation(CustomLocation location)
        {
            if (location == null || location.Prefab == null || location.ZoneLocation == null || _locations.ContainsKey(location.Name))
            {
                Main.Logger.LogWarning("Custom location " + location + " is not valid or already exists and was not added");
                return false;
            }
            _locations[location.Name] = location;
            _ = Main.RootObject;
            RegisterInZoneSystem();
            return true;
        }

        private bool IsCustom(ZoneSystem.ZoneLocation location)
        {
            foreach (CustomLocation custom in _locations.Values) if (ReferenceEquals(custom.ZoneLocation, location)) return true;
            return false;
        }

        // Puts every custom location into the current ZoneSystem, in place of a same-named entry
        // (called again each frame by the runner, so a ZoneSystem that comes up later gets them too).
        internal void RegisterInZoneSystem()
        {
            ZoneSystem zoneSystem = ZoneSystem.instance;
            if (zoneSystem == null) return;
            foreach (CustomLocation custom in _locations.Values)
            {
                if (zoneSystem.m_locations.Contains(custom.ZoneLocation)) continue;
                zoneSystem.m_locations.RemoveAll(l => l != null && l.m_prefabName == custom.Name);
                zoneSystem.m_locations.Add(custom.ZoneLocation);
            }
        }
    }
}
