// Stand-in for Valheim's ZDO, ZDOID and ZDOMan (global namespace): the networked data object of
// each ZNetView, its id, and the process-wide table of live ZDOs. Values are kept by key name;
// a bool is stored as an int, as in the game.
using System;
using System.Collections.Generic;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0U);

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }
    public uint ID { get; }

    public bool Equals(ZDOID other) { return UserID == other.UserID && ID == other.ID; }
    public override bool Equals(object obj) { return obj is ZDOID other && Equals(other); }
    public override int GetHashCode() { return HashCode.Combine(UserID, ID); }
    public override string ToString() { return UserID + ":" + ID; }
    public static bool operator ==(ZDOID a, ZDOID b) { return a.Equals(b); }
    public static bool operator !=(ZDOID a, ZDOID b) { return !a.Equals(b); }
}

public class ZDO
{
    public ZDOID m_uid;
    public bool m_persistent;
    private long m_owner;
    private int m_prefab;
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
    private readonly Dictionary<string, long> m_longs = new Dictionary<string, long>();
    private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
    private readonly Dictionary<string, string> m_strings = new Dictionary<string, string>();
    private readonly Dictionary<string, ZDOID> m_ids = new Dictionary<string, ZDOID>();

    internal ZDO(ZDOID uid, int prefab, long owner)
    {
        m_uid = uid;
        m_prefab = prefab;
        m_owner = owner;
    }

    public int GetPrefab() { return m_prefab; }

    public long GetOwner() { return m_owner; }
    public void SetOwner(long uid) { m_owner = uid; }
    public bool IsOwner() { return ZNet.instance != null && m_owner == ZNet.instance.GetUID(); }

    public void Set(string name, int value) { m_ints[name] = value; }
    public void Set(string name, long value) { m_longs[name] = value; }
    public void Set(string name, float value) { m_floats[name] = value; }
    public void Set(string name, bool value) { m_ints[name] = value ? 1 : 0; }
    public void Set(string name, string value) { m_strings[name] = value; }
    public void Set(string name, ZDOID value) { m_ids[name] = value; }

    public int GetInt(string name, int defaultValue = 0) { return m_ints.TryGetValue(name, out int v) ? v : defaultValue; }
    public long GetLong(string name, long defaultValue = 0L) { return m_longs.TryGetValue(name, out long v) ? v : defaultValue; }
    public float GetFloat(string name, float defaultValue = 0f) { return m_floats.TryGetValue(name, out float v) ? v : defaultValue; }
    public bool GetBool(string name, bool defaultValue = false) { return m_ints.TryGetValue(name, out int v) ? v != 0 : defaultValue; }
    public string GetString(string name, string defaultValue = "") { return m_strings.TryGetValue(name, out string v) ? v : defaultValue; }
    public ZDOID GetZDOID(string name) { return m_ids.TryGetValue(name, out ZDOID v) ? v : ZDOID.None; }
}

public class ZDOMan
{
    private static ZDOMan s_instance;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1U;

    public ZDOMan()
    {
        s_instance = this;
    }

    public static ZDOMan instance => s_instance;

    /// <summary>Creates a ZDO owned by (and with an id from) the local peer.</summary>
    public ZDO CreateNewZDO(int prefabHash)
    {
        long uid = ZNet.instance != null ? ZNet.instance.GetUID() : 0L;
        // A ZDO gets no position in this stub, while the game's ZDOs also carry a world position
        // and the zone sector derived from it.
        ZDO zdo = new ZDO(new ZDOID(uid, m_nextUid++), prefabHash, uid);
        m_objectsByID.Add(zdo.m_uid, zdo);
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id == ZDOID.None) return null;
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        // In this stub only the local table forgets the ZDO, whereas the game also sends the
        // destruction on to the other peers.
        if (zdo != null) m_objectsByID.Remove(zdo.m_uid);
    }
}
