// Stand-in for Valheim's ObjectDB (global namespace): the database of item prefabs, looked up by
// prefab name or by the name's stable hash. Starts with the stand-in world's vanilla items.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        if (m_items.Count == 0) m_items.AddRange(VanillaWorld.ItemPrefabs);
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item != null) m_itemByHash[item.name.GetStableHashCode()] = item;
        }
    }

    public GameObject GetItemPrefab(string name)
    {
        return string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());
    }

    public GameObject GetItemPrefab(int hash)
    {
        // Items added to m_items since the last lookup are registered on a miss.
        if (m_itemByHash.TryGetValue(hash, out GameObject item) && item != null) return item;
        if (m_itemByHash.Count != m_items.Count)
        {
            UpdateRegisters();
            if (m_itemByHash.TryGetValue(hash, out item)) return item;
        }
        return null;
    }
}
