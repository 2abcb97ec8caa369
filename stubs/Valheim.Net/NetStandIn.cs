// Host-facing start of the stand-in network session (not a Valheim type): creates the world and
// the network, world and screen systems as MonoBehaviours on their own GameObjects, so their
// Awake sets each instance. Modes: host (server with a local player), dedicated (headless
// server), client (joins a stand-in dedicated server in this process through a loopback pair).
using UnityEngine;

public static class NetStandIn
{
    private const string WorldName = "Namekeeper";
    private const string SeedName = "StandInSeed";
    private const long ServerUid = 1001L;
    private const long ClientUid = 2002L;
    private const string ServerHostName = "Steam_90000000000000001";
    private const string ClientHostName = "Steam_90000000000000002";
    private static GameObject s_tooltipRoot;

    /// <summary>The stand-in dedicated server a client session is joined to (null otherwise).</summary>
    public static ZNet Server { get; private set; }

    public static void StartHost()
    {
        World world = CreateWorld();
        CreateSystems(false);
        ZNet net = Create<ZNet>("ZNet");
        net.Setup(world, true, false, ServerUid);
        net.m_playerName = "Host";
        SpawnLocalPlayer();
    }

    public static void StartDedicated()
    {
        World world = CreateWorld();
        CreateSystems(true);
        ZNet net = Create<ZNet>("ZNet");
        net.Setup(world, true, true, ServerUid);
        net.m_playerName = "Server";
    }

    /// <summary>admin puts the client's platform id on the server's admin list.</summary>
    public static void StartClient(bool admin)
    {
        World world = CreateWorld();
        CreateSystems(false);
        ZNet server = Create<ZNet>("ZNet (stand-in server)");
        server.Setup(world, true, true, ServerUid);
        server.m_playerName = "Server";
        server.m_hostName = ServerHostName;
        if (admin) server.m_adminList.Add(ClientHostName);
        Server = server;
        // Created last, so the client is ZNet.instance; it learns the world in the handshake.
        ZNet client = Create<ZNet>("ZNet");
        client.Setup(null, false, false, ClientUid);
        client.m_playerName = "Client";
        client.m_hostName = ClientHostName;
        client.ConnectTo(server);
        SpawnLocalPlayer();
    }

    /// <summary>The local player at the world's spawn point, with its PlayerController.</summary>
    private static void SpawnLocalPlayer()
    {
        Player player = VanillaWorld.SpawnPlayer(new Vector3(0f, Heightmap.GetGroundHeight(Vector3.zero), 0f));
        if (player.GetComponent<PlayerController>() == null) player.gameObject.AddComponent<PlayerController>();
    }

    /// <summary>The inventory tooltip of an item: its title and text as shown (localized).</summary>
    public static void ItemTooltip(ItemDrop.ItemData item, out string title, out string text)
    {
        if (s_tooltipRoot == null)
        {
            s_tooltipRoot = new GameObject("InventoryGrid");
            s_tooltipRoot.AddComponent<InventoryGrid>();
            s_tooltipRoot.AddComponent<UITooltip>();
        }
        UITooltip tooltip = s_tooltipRoot.GetComponent<UITooltip>();
        s_tooltipRoot.GetComponent<InventoryGrid>().CreateItemTooltip(item, tooltip);
        title = Localization.instance.Localize(tooltip.m_topic);
        text = Localization.instance.Localize(tooltip.m_text);
    }

    private static World CreateWorld()
    {
        int seed = ZRpcArgs.StableHash(SeedName);
        long uid = new System.Random(seed).NextInt64(1L, long.MaxValue);
        new ZDOMan();
        return new World(WorldName, SeedName, seed, uid);
    }

    private static void CreateSystems(bool dedicated)
    {
        ZNetScene scene = Create<ZNetScene>("_NetScene");
        ZoneSystem zoneSystem = Create<ZoneSystem>("_ZoneSystem");
        Create<ObjectDB>("_GameMain");
        VanillaWorld.RegisterIn(scene, zoneSystem);
        Create<Console>("Console");
        if (dedicated) return;
        Create<Minimap>("Minimap");
        Create<MessageHud>("MessageHud");
        Create<Chat>("Chat");
        Create<ClutterSystem>("_ClutterSystem");
        Create<GameCamera>("GameCamera");
    }

    private static T Create<T>(string name) where T : Component
    {
        GameObject go = new GameObject(name);
        return go.AddComponent<T>();
    }
}
