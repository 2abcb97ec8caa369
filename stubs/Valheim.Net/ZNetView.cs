// Stand-in for Valheim's ZNetView (global namespace): gives a spawned object its ZDO (created and
// owned locally on Awake, unless m_forceDisableInit is set) and routes named RPCs on it. Every
// networked object exists once in this process, so an RPC goes straight to the handler
// registered here, with the arguments passed through a ZPackage as on the wire.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    public static bool m_forceDisableInit;

    public bool m_persistent;
    private ZDO m_zdo;
    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        m_zdo = ZDOMan.instance.CreateNewZDO(ZRpcArgs.StableHash(GetPrefabName()));
        m_zdo.m_persistent = m_persistent;
        if (ZNetScene.instance != null) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(m_zdo);
    }

    public string GetPrefabName()
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }

    public ZDO GetZDO() { return m_zdo; }
    public bool IsValid() { return m_zdo != null && ZDOMan.instance != null && ZDOMan.instance.GetZDO(m_zdo.m_uid) == m_zdo; }
    public bool IsOwner() { return IsValid() && m_zdo.IsOwner(); }

    public void ClaimOwnership()
    {
        if (IsValid() && ZNet.instance != null) m_zdo.SetOwner(ZNet.instance.GetUID());
    }

    internal void ResetZDO()
    {
        m_zdo = null;
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, pkg) => f(sender, ZRpcArgs.Read<T>(pkg));
    }

    public void Unregister(string name)
    {
        m_functions.Remove(name);
    }

    /// <summary>Calls the method on the object's owner.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        InvokeRPC(IsValid() ? m_zdo.GetOwner() : Everybody, method, parameters);
    }

    /// <summary>Calls the method for the given peer (or everybody); all peers share this object here.</summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid()) return;
        ZPackage pkg = new ZPackage();
        foreach (object parameter in parameters) ZRpcArgs.Write(pkg, parameter);
        pkg.SetPos(0);
        if (!m_functions.TryGetValue(method, out Action<long, ZPackage> handler)) return;
        long sender = ZNet.instance != null ? ZNet.instance.GetUID() : 0L;
        handler(sender, pkg);
    }
}
