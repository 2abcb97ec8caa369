// Stand-in for Jotunn's PrefabManager (Jotunn.Managers): the mods' custom prefabs, and the lookup of
// any prefab by name (custom ones first, then the game's ZNetScene and ObjectDB, then the stand-in
// world's vanilla prefabs, standing in for Jotunn's cache of loaded prefabs). Custom prefabs are put
// into the game's ZNetScene as soon as there is one, so it can spawn them.
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager _instance;
        private readonly Dictionary<string, CustomPrefab> _prefabs = new Dictionary<string, CustomPrefab>(StringComparer.Ordinal);

        public static PrefabManager Instance => _instance ??= new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>Host-facing: the game's prefabs are loaded (Jotunn raises this once ObjectDB is filled).</summary>
        public static void InvokeOnVanillaPrefabsAvailable()
        {
            _ = Main.RootObject;
            SafeInvoke.Each(OnVanillaPrefabsAvailable, nameof(OnVanillaPrefabsAvailable));
        }

        internal IEnumerable<CustomPrefab> Prefabs => _prefabs.Values;

        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_prefabs.TryGetValue(name, out CustomPrefab custom) && custom.Prefab != null) return custom.Prefab;
            GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (found == null && ObjectDB.instance != null) found = ObjectDB.instance.GetItemPrefab(name);
            return found != null ? found : VanillaWorld.GetPrefab(name);
        }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (string.IsNullOrEmpty(name) || baseObject == null)
            {
                Main.Logger.LogError("Failed to clone prefab " + name + ": " + (baseObject == null ? "the base prefab is null" : "no name"));
                return null;
            }
            if (_prefabs.TryGetValue(name, out CustomPrefab existing) && existing.Prefab != null)
            {
                Main.Logger.LogWarning("Prefab " + name + " already exists; returning the existing one");
                return existing.Prefab;
            }
            GameObject clone = UnityEngine.Object.Instantiate(baseObject, Main.PrefabContainer, false);
            clone.name = name;
            return clone;
        }

        public void AddPrefab(GameObject prefab)
        {
            AddPrefab(new CustomPrefab(prefab, false));
        }

        public void AddPrefab(CustomPrefab customPrefab)
        {
            if (customPrefab == null || !customPrefab.IsValid())
            {
                Main.Logger.LogError("Custom prefab " + customPrefab + " is not valid and was not added");
                return;
            }
            string name = customPrefab.Prefab.name;
            if (_prefabs.TryGetValue(name, out CustomPrefab existing) && existing.Prefab != null)
            {
                if (existing.Prefab != customPrefab.Prefab) Main.Logger.LogWarning("Custom prefab " + name + " already exists and was not added again");
                return;
            }
            _prefabs[name] = customPrefab;
            _ = Main.RootObject;
            RegisterInScene();
        }

        // Puts every custom prefab into the current ZNetScene (called again each frame by the runner,
        // so a ZNetScene that comes up later, or refills its lists, gets them too).
        internal void RegisterInScene()
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null) return;
            bool added = false;
            foreach (CustomPrefab custom in _prefabs.Values)
            {
                GameObject prefab = custom.Prefab;
                if (prefab == null) continue;
                List<GameObject> list = prefab.GetComponent<ZNetView>() != null ? scene.m_prefabs : scene.m_nonNetViewPrefabs;
                if (list.Contains(prefab)) continue;
                list.Add(prefab);
                added = true;
            }
            if (added) PieceManager.Instance.FixReferences();
        }
    }
}
