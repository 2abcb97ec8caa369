// Stand-in for Valheim's ZNetScene (global namespace): the registry of networked prefabs (by name
// or name hash) and of the live ZNetView instance of each ZDO; Destroy removes both object and ZDO.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    private static ZNetScene s_instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public static ZNetScene instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    public GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        // Later registrations (custom prefabs) win over earlier ones of the same name.
        for (int i = m_prefabs.Count - 1; i >= 0; i--)
        {
            if (m_prefabs[i] != null && m_prefabs[i].name == name) return m_prefabs[i];
        }
        for (int i = m_nonNetViewPrefabs.Count - 1; i >= 0; i--)
        {
            if (m_nonNetViewPrefabs[i] != null && m_nonNetViewPrefabs[i].name == name) return m_nonNetViewPrefabs[i];
        }
        return null;
    }

    public GameObject GetPrefab(int hash)
    {
        for (int i = m_prefabs.Count - 1; i >= 0; i--)
        {
            if (m_prefabs[i] != null && ZRpcArgs.StableHash(m_prefabs[i].name) == hash) return m_prefabs[i];
        }
        return null;
    }

    internal void AddInstance(ZDO zdo, ZNetView view)
    {
        m_instances[zdo] = view;
    }

    internal void RemoveInstance(ZDO zdo)
    {
        m_instances.Remove(zdo);
    }

    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(id) : null;
        ZNetView view = zdo != null ? FindInstance(zdo) : null;
        return view != null ? view.gameObject : null;
    }

    public ZNetView FindInstance(ZDO zdo)
    {
        return zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) && view != null ? view : null;
    }

    /// <summary>Destroys a networked object; its owner also removes the ZDO from the network.</summary>
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.GetZDO() != null)
        {
            ZDO zdo = view.GetZDO();
            m_instances.Remove(zdo);
            if (zdo.IsOwner() && ZDOMan.instance != null) ZDOMan.instance.DestroyZDO(zdo);
            view.ResetZDO();
        }
        Object.Destroy(go);
    }
}
