// Stand-in for Valheim's ZNet, ZNetPeer and World (global namespace): the network session. It runs
// as host (server with a local player), as dedicated server, or as client of a second, stand-in
// dedicated ZNet in the same process, joined through a loopback ZRpc pair. Peers exchange a
// PeerInfo handshake (uid, name, world, admin flag) before they count as ready.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class World
{
    public string m_name = "";
    public string m_seedName = "";
    public int m_seed;
    public long m_uid;

    public World(string name, string seedName, int seed, long uid)
    {
        m_name = name;
        m_seedName = seedName;
        m_seed = seed;
        m_uid = uid;
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;
    public ISocket m_socket;
    public long m_uid;
    public bool m_server;
    public string m_playerName = "";
    public Vector3 m_refPos = Vector3.zero;

    public ZNetPeer(ISocket socket, bool server)
    {
        m_socket = socket;
        m_rpc = new ZRpc(socket);
        m_server = server;
    }

    /// <summary>A peer is ready once its handshake told us its uid.</summary>
    public bool IsReady() { return m_uid != 0L; }
}

public class ZNet : MonoBehaviour
{
    private const string PeerInfoRpc = "PeerInfo";
    private static ZNet s_instance;

    public bool m_isServer = true;
    public bool m_isDedicated;
    public long m_uid;
    public string m_playerName = "Player";
    public string m_hostName = "";
    public List<string> m_adminList = new List<string>();
    private World m_world;
    private double m_netTime = 2040d;
    private bool m_localAdmin;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private ZNet m_connectTo;

    public static ZNet instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
        foreach (ZNetPeer peer in m_peers) peer.m_socket.Close();
    }

    private void Update()
    {
        // A second ZNet in the process (the stand-in server of a client session) acts as the
        // current instance while its own messages are handled.
        ZNet previous = s_instance;
        s_instance = this;
        try
        {
            if (m_connectTo != null) Connect();
            m_netTime += Time.deltaTime;
            foreach (ZNetPeer peer in m_peers.ToArray())
            {
                peer.m_rpc.Update();
                if (!peer.m_socket.IsConnected()) m_peers.Remove(peer);
            }
        }
        finally
        {
            s_instance = previous;
        }
    }

    /// <summary>Makes another ZNet of the process current (the stand-in server while it handles its own work).</summary>
    internal static ZNet SetInstance(ZNet net)
    {
        ZNet previous = s_instance;
        s_instance = net;
        return previous;
    }

    /// <summary>A client joins the given server on its next frame, as a connection takes a moment.</summary>
    internal void ConnectTo(ZNet server)
    {
        m_connectTo = server;
    }

    private void Connect()
    {
        ZNet server = m_connectTo;
        m_connectTo = null;
        LoopbackSocket.CreatePair(m_hostName, server.m_hostName, out LoopbackSocket atClient, out LoopbackSocket atServer);
        ZNet previous = SetInstance(server);
        try
        {
            server.OnNewConnection(new ZNetPeer(atServer, false));
        }
        finally
        {
            SetInstance(previous);
        }
        OnNewConnection(new ZNetPeer(atClient, true));
    }

    internal void Setup(World world, bool server, bool dedicated, long uid)
    {
        m_world = world;
        m_isServer = server;
        m_isDedicated = dedicated;
        m_uid = uid;
    }

    public bool IsServer() { return m_isServer; }
    public bool IsDedicated() { return m_isDedicated; }
    public World GetWorld() { return m_world; }
    public double GetTimeSeconds() { return m_netTime; }
    public long GetUID() { return m_uid; }
    public List<ZNetPeer> GetPeers() { return m_peers; }

    public ZNetPeer GetServerPeer()
    {
        if (m_isServer) return null;
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_server) return peer;
        }
        return null;
    }

    public bool IsAdmin(string hostName)
    {
        return !string.IsNullOrEmpty(hostName) && m_adminList.Contains(hostName);
    }

    /// <summary>The host is always allowed; a client only when the server said it is an admin.</summary>
    public bool LocalPlayerIsAdminOrHost()
    {
        return m_isServer || m_localAdmin;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>(PeerInfoRpc, RPC_PeerInfo);
        if (!m_isServer)
        {
            // Jotunn's hook on new connections: the client takes the server's synced config.
            Jotunn.Managers.SynchronizationManager.ListenOn(peer.m_rpc);
            // The client introduces itself; the server answers with its own info.
            ZPackage info = new ZPackage();
            info.Write(m_uid);
            info.Write(m_playerName);
            info.Write(Player.m_localPlayer != null ? Player.m_localPlayer.transform.position : Vector3.zero);
            peer.m_rpc.Invoke(PeerInfoRpc, info);
        }
    }

    private void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = m_peers.Find(candidate => candidate.m_rpc == rpc);
        if (peer == null) return;
        if (m_isServer)
        {
            peer.m_uid = pkg.ReadLong();
            peer.m_playerName = pkg.ReadString();
            peer.m_refPos = pkg.ReadVector3();
            ZPackage reply = new ZPackage();
            reply.Write(m_uid);
            reply.Write(m_world.m_name);
            reply.Write(m_world.m_seedName);
            reply.Write(m_world.m_seed);
            reply.Write(m_world.m_uid);
            reply.Write(IsAdmin(peer.m_socket.GetHostName()));
            reply.Write(m_netTime);
            rpc.Invoke(PeerInfoRpc, reply);
            Jotunn.Managers.SynchronizationManager.SendTo(rpc);
            Debug.Log("ZNet: peer " + peer.m_playerName + " (" + peer.m_socket.GetHostName() + ") connected");
        }
        else
        {
            long serverUid = pkg.ReadLong();
            string name = pkg.ReadString();
            string seedName = pkg.ReadString();
            int seed = pkg.ReadInt();
            long worldUid = pkg.ReadLong();
            m_world = new World(name, seedName, seed, worldUid);
            m_localAdmin = pkg.ReadBool();
            m_netTime = pkg.ReadDouble();
            peer.m_uid = serverUid;
            peer.m_playerName = "Server";
            Debug.Log("ZNet: connected to server; world " + name + ", admin " + m_localAdmin);
        }
    }
}
