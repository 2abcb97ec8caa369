// Stand-in for Valheim's ZRpc and ISocket (global namespace): named remote calls sent as packages
// over a socket. The stand-in socket is an in-process loopback pair; packages wait in the other
// end's queue until its owner's ZNet pumps ZRpc.Update in a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ISocket
{
    bool IsConnected();
    string GetHostName();
    void Send(ZPackage pkg);
    ZPackage Recv();
    bool GotNewData();
    void Close();
}

/// <summary>One end of an in-process connection; GetHostName names the endpoint at the other end.</summary>
internal sealed class LoopbackSocket : ISocket
{
    private readonly Queue<byte[]> m_inbox = new Queue<byte[]>();
    private LoopbackSocket m_other;
    private readonly string m_remoteHost;
    private bool m_connected = true;

    private LoopbackSocket(string remoteHost)
    {
        m_remoteHost = remoteHost;
    }

    internal static void CreatePair(string hostA, string hostB, out LoopbackSocket atA, out LoopbackSocket atB)
    {
        // The socket held by A reaches B, so its host name is B's.
        atA = new LoopbackSocket(hostB);
        atB = new LoopbackSocket(hostA);
        atA.m_other = atB;
        atB.m_other = atA;
    }

    public bool IsConnected() { return m_connected; }
    public string GetHostName() { return m_remoteHost; }

    public void Send(ZPackage pkg)
    {
        if (!m_connected) return;
        m_other.m_inbox.Enqueue(pkg.GetArray());
    }

    public ZPackage Recv()
    {
        return m_inbox.Count > 0 ? new ZPackage(m_inbox.Dequeue()) : null;
    }

    public bool GotNewData() { return m_inbox.Count > 0; }

    public void Close()
    {
        m_connected = false;
        if (m_other != null) m_other.m_connected = false;
    }
}

public class ZRpc
{
    private readonly ISocket m_socket;
    private readonly Dictionary<int, Action<ZRpc, ZPackage>> m_functions = new Dictionary<int, Action<ZRpc, ZPackage>>();
    private readonly Dictionary<int, string> m_names = new Dictionary<int, string>();

    public ZRpc(ISocket socket)
    {
        m_socket = socket;
    }

    public bool IsConnected() { return m_socket != null && m_socket.IsConnected(); }

    public void Register<T>(string name, Action<ZRpc, T> f)
    {
        Add(name, (rpc, pkg) => f(rpc, ZRpcArgs.Read<T>(pkg)));
    }

    public void Unregister(string name)
    {
        m_functions.Remove(ZRpcArgs.StableHash(name));
    }

    private void Add(string name, Action<ZRpc, ZPackage> handler)
    {
        int hash = ZRpcArgs.StableHash(name);
        // As in the game, registering a name again replaces its handler.
        m_functions[hash] = handler;
        m_names[hash] = name;
    }

    public void Invoke(string method, params object[] parameters)
    {
        if (!IsConnected()) return;
        ZPackage pkg = new ZPackage();
        pkg.Write(ZRpcArgs.StableHash(method));
        foreach (object parameter in parameters) ZRpcArgs.Write(pkg, parameter);
        m_socket.Send(pkg);
    }

    /// <summary>Delivers every package that has arrived to its registered handler.</summary>
    public void Update()
    {
        while (m_socket != null && m_socket.GotNewData())
        {
            ZPackage pkg = m_socket.Recv();
            int hash = pkg.ReadInt();
            if (m_functions.TryGetValue(hash, out Action<ZRpc, ZPackage> handler))
            {
                try
                {
                    handler(this, pkg);
                }
                catch (Exception e)
                {
                    Debug.LogError("ZRpc handler " + m_names[hash] + " failed: " + e);
                }
            }
        }
    }
}
