/*
 * Registers three cloned trader locations as Meadows merchant camps through Jotunn's ZoneManager.
 * Each clone's native contents are replaced with a shop instance, and a force-field dome is kept
 * or added. Admins can also reveal the generated camps as minimap pins: a host reads their
 * positions from ZoneSystem, while a client sends a request RPC carrying an incrementing id and
 * accepts only the matching reply from its server connection. All of this shares static state that
 * EnsureMapRevealRpc resets whenever the ZNet instance changes. Register has to run before the
 * vanilla-locations event fires.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Entities;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class ShopWorldLocations
    {
        /// <summary>
        /// Both values are compared case-insensitively against the OperatingMode setting.
        /// IsBuildableMode checks only BuildableMode, so any other value, WorldMode included,
        /// leaves the world locations enabled.
        /// </summary>
        internal const string WorldMode = "WorldLocations";
        internal const string BuildableMode = "HammerBuildable";

        private const string NativeTraderLocation = "Vendor_BlackForest";
        /// <summary>
        /// Shared group so the 1500 m minimum distance from similar locations applies across all
        /// three clones, not just within each name.
        /// </summary>
        private const string LocationGroup = "SN_Namekeeper_Meadows";
        /// <summary>
        /// The index into this array is the location id used in RPC payloads and in the three
        /// parallel arrays below, which are sized from its length.
        /// </summary>
        private static readonly string[] LocationNames = new[]
        {
            "SN_Namekeeper_Meadows_01",
            "SN_Namekeeper_Meadows_02",
            "SN_Namekeeper_Meadows_03"
        };

        private static GameObject _shopPrefab;
        /// <summary>
        /// Becomes true only when every location was prepared; _eventHooked prevents subscribing
        /// the handler twice.
        /// </summary>
        private static bool _registered;
        private static bool _eventHooked;

        private static bool _revealMapMarkers;
        private static bool _mapRequestPending;
        private const string MapRequestRpc = "SN_Namekeeper_MapRequest_045";
        private const string MapReplyRpc = "SN_Namekeeper_MapReply_045";
        /// <summary>
        /// Connections that already carry both RPC handlers; entries whose peer is gone are pruned
        /// in EnsureMapRevealRpc.
        /// </summary>
        private static readonly HashSet<ZRpc> RegisteredConnections = new HashSet<ZRpc>();
        /// <summary>
        /// Parallel per-location arrays: the live pin, the last position received, and whether that
        /// position is valid.
        /// </summary>
        private static readonly Minimap.PinData[] MapPins = new Minimap.PinData[LocationNames.Length];
        private static readonly Vector3[] ServerMapPositions = new Vector3[LocationNames.Length];
        private static readonly bool[] HasServerMapPosition = new bool[LocationNames.Length];
        /// <summary>
        /// ZNet instance the static state belongs to; a different instance, including null,
        /// triggers a full reset.
        /// </summary>
        private static ZNet _networkSession;
        private static ZRpc _pendingConnection;
        /// <summary>
        /// Incremented for each client request; a reply is accepted only if it echoes the current
        /// value.
        /// </summary>
        private static int _requestId;
        private static float _requestDeadline;
        private static Minimap _pinMap;
        /// <summary>
        /// Unscaled time before which TickMapPins skips its work; it is set 3 s ahead after each
        /// full refresh.
        /// </summary>
        private static float _nextPinRefresh;
        /// <summary>
        /// Uid of the last world seen; zero means none has been recorded yet.
        /// </summary>
        private static long _worldUid;

        /// <summary>
        /// A missing config entry counts as world mode.
        /// </summary>
        internal static bool IsBuildableMode => NamekeeperPlugin.OperatingMode != null && string.Equals(NamekeeperPlugin.OperatingMode.Value, BuildableMode, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The prefab is stored even on an early return. The remove-then-add pair ensures
        /// RegisterLocations is attached to the event at most once.
        /// </summary>
        internal static void Register(GameObject shopPrefab)
        {
            _shopPrefab = shopPrefab;
            if (_shopPrefab == null || _registered || _eventHooked)
            {
                return;
            }

            ZoneManager.OnVanillaLocationsAvailable -= RegisterLocations;
            ZoneManager.OnVanillaLocationsAvailable += RegisterLocations;
            _eventHooked = true;
        }

        /// <summary>
        /// Runs from the vanilla-locations event. The finally block always detaches the handler, so
        /// a failed attempt is not retried by this event. Clearing _eventHooked lets a later
        /// Register call attach it again.
        /// </summary>
        private static void RegisterLocations()
        {
            if (_registered || _shopPrefab == null || ZoneManager.Instance == null)
            {
                return;
            }

            try
            {
                GameObject boarPrefab = PrefabManager.Instance.GetPrefab("Boar");
                GameObject forceFieldPrefab = PrefabManager.Instance.GetPrefab("ForceField");
                WorldCamp.LoadNativeCampSources();
                // The cloned boar is registered before any location, outside the per-location try,
                // so a failure here aborts the whole registration through the outer catch.
                GameObject legacyBoarPrefab = PrefabManager.Instance.CreateClonedPrefab("NamekeeperTameBoar", boarPrefab);
                legacyBoarPrefab.AddComponent<LegacyCampBoar>();
                PrefabManager.Instance.AddPrefab(new CustomPrefab(legacyBoarPrefab, false));

                int registered = 0;
                // Each location gets its own try, so one failed clone is logged and the remaining
                // names are still attempted.
                for (int index = 0; index < LocationNames.Length; index++)
                {
                    try
                    {
                        CustomLocation custom = ZoneManager.Instance.CreateClonedLocation(LocationNames[index], NativeTraderLocation);
                        if (custom == null || custom.ZoneLocation == null)
                        {
                            throw new InvalidOperationException("Could not clone the native Haldor location " + NativeTraderLocation);
                        }

                        // Loads the asset reference so that m_prefab.Asset is usable when Jotunn
                        // exposes no Prefab directly.
                        custom.ZoneLocation.m_prefab.Load();
                        GameObject prefab = custom.Prefab != null ? custom.Prefab : custom.ZoneLocation.m_prefab.Asset;
                        if (prefab == null)
                        {
                            throw new InvalidOperationException("Cloned location prefab did not load");
                        }

                        PrepareLocation(custom, prefab, index, boarPrefab, forceFieldPrefab);
                        registered++;
                        NamekeeperPlugin.Log.LogInfo("Registered Meadow merchant location " + LocationNames[index]);
                    }
                    catch (Exception ex)
                    {
                        NamekeeperPlugin.Log.LogError("Could not prepare merchant location " + LocationNames[index] + ": " + ex);
                    }
                }

                // A partial result, for example 2 of 3, leaves _registered false and is logged as
                // an error.
                _registered = registered == LocationNames.Length;
                if (!_registered)
                {
                    NamekeeperPlugin.Log.LogError("Only " + registered + " of " + LocationNames.Length + " Namekeeper Meadow locations registered; check the native Vendor_BlackForest and ForceField prefabs.");
                }
                // Brings m_enable on the registered locations in line with the current operating
                // mode.
                ApplyOperatingMode();
            }
            catch (Exception ex)
            {
                NamekeeperPlugin.Log.LogError("World merchant location registration failed: " + ex);
            }
            finally
            {
                ZoneManager.OnVanillaLocationsAvailable -= RegisterLocations;
                _eventHooked = false;
            }
        }

        /// <summary>
        /// Configures the placement rules: one unique, prioritized instance per name in the
        /// Meadows, 800 to 3500 m from the world centre, with at most 1.5 terrain delta. It then
        /// rebuilds the clone's hierarchy around the shop.
        /// </summary>
        private static void PrepareLocation(CustomLocation custom, GameObject prefab, int index, GameObject boarPrefab, GameObject forceFieldPrefab)
        {
            ZoneSystem.ZoneLocation location = custom.ZoneLocation;
            // In buildable mode the location is disabled, so world generation does not place it.
            location.m_enable = !IsBuildableMode;
            location.m_biome = Heightmap.Biome.Meadows;
            location.m_biomeArea = Heightmap.BiomeArea.Everything;
            location.m_quantity = 1;
            location.m_prioritized = true;
            location.m_unique = true;
            location.m_group = LocationGroup;
            location.m_minDistanceFromSimilar = 1500f;
            location.m_minDistanceFromCenter = 800f;
            location.m_maxDistanceFromCenter = 3500f;
            location.m_minDistance = 800f;
            location.m_maxDistance = 3500f;
            location.m_exteriorRadius = 12f;
            location.m_minAltitude = 0f;
            location.m_maxAltitude = 1000f;
            location.m_inForest = false;
            location.m_forestTresholdMin = 0f;
            location.m_forestTresholdMax = 0f;
            location.m_minimumVegetation = 0f;
            location.m_maximumVegetation = 1f;
            location.m_surroundCheckVegetation = false;
            location.m_minTerrainDelta = 0f;
            location.m_maxTerrainDelta = 1.5f;
            location.m_iconAlways = false;
            location.m_iconPlaced = true;

            location.m_clearArea = true;

            Location cloned = custom.Location != null ? custom.Location : prefab.GetComponent<Location>();
            if (cloned == null)
            {
                throw new InvalidOperationException("The cloned trader location has no Location component");
            }

            // The 12 m radius matches the value the dome mesh is scaled to further down.
            cloned.m_exteriorRadius = 12f;
            cloned.m_noBuild = true;
            cloned.m_noBuildRadiusOverride = 0f;
            cloned.m_clearArea = true;
            cloned.m_discoverLabel = "";

            // The field may be nested deep in the camp. It is moved to the root first, keeping its
            // world pose, because DestroyLocationChildren only spares a direct child and would
            // otherwise destroy it together with its parent.
            Transform field = FindForceField(prefab.transform);
            if (field != null)
            {
                field.SetParent(prefab.transform, true);
            }
            // Removes every other direct child, which strips the native trader camp down to the
            // root.
            DestroyLocationChildren(prefab.transform, field);
            if (field == null)
            {
                // Used only when the clone had no field; this may still return null if no
                // ForceField prefab was found.
                field = AddNativeForceField(prefab.transform, forceFieldPrefab);
            }
            if (field == null)
            {
                NamekeeperPlugin.Log.LogWarning("The cloned trader camp did not expose its ForceField prefab; this location will keep the native no-build and spawn-blocking settings without the dome visual.");
            }

            // Instantiated with worldPositionStays false so the shop sits exactly at the location
            // origin.
            GameObject shop = UnityEngine.Object.Instantiate(_shopPrefab, prefab.transform, false);
            shop.name = "NamekeeperWorldShop";
            shop.transform.localPosition = Vector3.zero;
            shop.transform.localRotation = Quaternion.identity;
            shop.transform.localScale = Vector3.one;

            ShopState state = shop.GetComponent<ShopState>();
            if (state == null)
            {
                throw new InvalidOperationException("World shop prefab has no ShopState");
            }
            state.IsWorldLocation = true;
            shop.AddComponent<WorldCamp>();

            ZNetView netView = shop.GetComponent<ZNetView>();
            if (netView == null)
            {
                throw new InvalidOperationException("World shop prefab has no ZNetView");
            }
            // Persistent so the shop's network object is saved with the world.
            netView.m_persistent = true;

            if (field != null)
            {
                // Reparenting resets the local position to zero. For a field added by
                // AddNativeForceField, this discards its 2.5 m height offset.
                field.SetParent(shop.transform, false);
                field.localPosition = Vector3.zero;
                MeshFilter filter = field.GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                {
                    // Scale the dome mesh so its radius matches the 12m exterior radius.
                    if (filter.sharedMesh.bounds.extents.x > 0.001f)
                    {
                        // Example: a mesh with extents.x of 0.5 gets a scale of 12 / 0.5 = 24,
                        // which replaces any earlier scale such as 18. Meshes with extents at or
                        // below 0.001 keep their previous scale.
                        field.localScale = Vector3.one * (12f / filter.sharedMesh.bounds.extents.x);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the root itself and all descendants, inactive ones included, and returns the
        /// first transform whose name contains "ForceField" in any letter case. Returns null if
        /// there is none.
        /// </summary>
        private static Transform FindForceField(Transform root)
        {
            foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
            {
                if (child.name.IndexOf("ForceField", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return child;
                }
            }
            return null;
        }

        private static void DestroyLocationChildren(Transform root, Transform keep)
        {
            // The children are copied first because destroying them while iterating the transform
            // would change the sequence being walked.
            var children = new List<Transform>();
            foreach (Transform child in root)
            {
                children.Add(child);
            }
            foreach (Transform child in children)
            {
                if (child != keep)
                {
                    // DestroyImmediate removes the children at once, so the later steps in
                    // PrepareLocation see the pruned hierarchy.
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }
        }

        /// <summary>
        /// Returns null when no ForceField prefab is available. Otherwise the new field is placed
        /// 2.5 m up at 18x scale; PrepareLocation may later override both.
        /// </summary>
        private static Transform AddNativeForceField(Transform root, GameObject forceFieldPrefab)
        {
            if (forceFieldPrefab == null)
            {
                return null;
            }

            GameObject field = UnityEngine.Object.Instantiate(forceFieldPrefab, root, false);
            field.name = "NamekeeperForceField";
            field.transform.localPosition = new Vector3(0f, 2.5f, 0f);
            field.transform.localRotation = Quaternion.identity;
            field.transform.localScale = Vector3.one * 18f;
            return field.transform;
        }

        /// <summary>
        /// Looks up each registered name and flips m_enable on its zone location. Names that Jotunn
        /// does not know are skipped.
        /// </summary>
        internal static void ApplyOperatingMode()
        {
            if (ZoneManager.Instance == null)
            {
                return;
            }

            bool enable = !IsBuildableMode;
            foreach (string name in LocationNames)
            {
                CustomLocation location = ZoneManager.Instance.GetCustomLocation(name);
                if (location?.ZoneLocation != null)
                {
                    location.ZoneLocation.m_enable = enable;
                }
            }
        }

        /// <summary>
        /// Returns the number of live pins. EnsureMapRevealRpc runs before the throttle check, so
        /// session resets and request timeouts are handled even on throttled calls, which simply
        /// return the current count.
        /// </summary>
        internal static int TickMapPins(bool force = false)
        {
            EnsureMapRevealRpc();
            if (!force && Time.unscaledTime < _nextPinRefresh)
            {
                return CountMapPins();
            }
            _nextPinRefresh = Time.unscaledTime + 3f;

            // A uid of zero, meaning no world is loaded, is never stored, so returning to a real
            // world is not mistaken for a world switch.
            long worldUid = ZNet.instance != null && ZNet.instance.GetWorld() != null ? ZNet.instance.GetWorld().m_uid : 0L;
            // On a switch between two known worlds, the pins and cached positions from the old
            // world are dropped along with any pending request.
            if (worldUid != 0L && _worldUid != 0L && worldUid != _worldUid)
            {
                ClearMapPins(_pinMap);
                Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
                _mapRequestPending = false;
            }
            if (worldUid != 0L)
            {
                _worldUid = worldUid;
            }

            Minimap map = Minimap.instance;
            if (map == null)
            {
                if (_pinMap != null) ClearMapPins(_pinMap);
                _pinMap = null;
                return 0;
            }
            // If the Minimap instance was replaced, pins are removed from the old one and the pin
            // array is cleared, so the loop below recreates them on the new map.
            if (_pinMap != null && _pinMap != map) ClearMapPins(_pinMap);
            _pinMap = map;
            if (!_revealMapMarkers)
            {
                ClearMapPins(map);
                return 0;
            }

            // A pin is only added where none exists yet and a position is known. Existing pins are
            // not moved, which is why callers clear the pins before installing new positions.
            for (int index = 0; index < LocationNames.Length; index++)
            {
                if (MapPins[index] == null && HasServerMapPosition[index])
                {
                    AddMapPin(map, index, ServerMapPositions[index]);
                }
            }
            return CountMapPins();
        }

        /// <summary>
        /// Always clears the existing pins and positions first, so stale markers never survive a
        /// toggle. On a server, the positions are read locally, but only for an admin or host. On a
        /// client, the call sends a request with a fresh id and a 15 s deadline and returns the
        /// current count, which stays 0 until the reply arrives.
        /// </summary>
        internal static int SetMapMarkersVisible(bool visible)
        {
            EnsureMapRevealRpc();
            _revealMapMarkers = visible;
            _mapRequestPending = false;
            _pendingConnection = null;
            if (_pinMap != null) ClearMapPins(_pinMap);
            Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
            if (!visible)
            {
                if (_pinMap != null) ClearMapPins(_pinMap);
                Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
                return 0;
            }

            _nextPinRefresh = 0f;
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                if (!ZNet.instance.LocalPlayerIsAdminOrHost())
                {
                    return 0;
                }
                ApplyServerMapPositions(FindServerMapPositions());
                return TickMapPins(force: true);
            }

            // Without a ready server peer that has an RPC, no request is sent and nothing is left
            // pending.
            ZNetPeer server = ZNet.instance?.GetServerPeer();
            if (server != null && server.IsReady() && server.m_rpc != null)
            {
                _mapRequestPending = true;
                _pendingConnection = server.m_rpc;
                _requestDeadline = Time.unscaledTime + 15f;
                ZPackage package = new ZPackage();
                package.Write(++_requestId);
                server.m_rpc.Invoke(MapRequestRpc, package);
            }
            return TickMapPins(force: true);
        }

        internal static bool MapMarkersVisible => _revealMapMarkers;
        internal static bool MapRequestPending => _mapRequestPending;
        /// <summary>
        /// True on a server, or on a client whose server peer is ready to receive RPCs.
        /// </summary>
        internal static bool MapRevealRpcReady => ZNet.instance != null && (ZNet.instance.IsServer() || ZNet.instance.GetServerPeer()?.IsReady() == true);

        /// <summary>
        /// Called at the start of both public pin entry points. It resets all state on a session
        /// change, prunes and registers peer connections, and ends a pending request once its
        /// deadline has passed.
        /// </summary>
        private static void EnsureMapRevealRpc()
        {
            ZNet net = ZNet.instance;
            if (!ReferenceEquals(net, _networkSession))
            {
                RegisteredConnections.Clear();
                _networkSession = net;
                _mapRequestPending = false;
                _pendingConnection = null;
                _revealMapMarkers = false;
                ClearMapPins(_pinMap);
                Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
                _worldUid = 0;
            }
            if (net == null)
            {
                return;
            }
            // Keeps only the connections that still belong to a current peer, compared by
            // reference, so a reconnect gets its handlers registered again.
            RegisteredConnections.RemoveWhere(rpc => !net.GetPeers().Exists(peer => ReferenceEquals(peer.m_rpc, rpc)));
            foreach (ZNetPeer peer in net.GetPeers())
            {
                RegisterConnection(peer);
            }
            if (_mapRequestPending && Time.unscaledTime >= _requestDeadline)
            {
                _mapRequestPending = false;
                _pendingConnection = null;
                PrintMapRevealResult(L.T("The server did not reply. Check that both sides have the same Namekeeper version.", "Сервер не ответил. Проверь одинаковую версию Namekeeper на клиенте и сервере."));
            }
        }

        /// <summary>
        /// HashSet.Add returns false for a connection it already holds, so each ZRpc gets its
        /// handlers once. Both handlers are registered on every connection, and each one checks
        /// which side it is running on.
        /// </summary>
        internal static void RegisterConnection(ZNetPeer peer)
        {
            if (peer == null || peer.m_rpc == null || !RegisteredConnections.Add(peer.m_rpc))
            {
                return;
            }
            peer.m_rpc.Register<ZPackage>(MapRequestRpc, ServerReceiveMapReveal);
            peer.m_rpc.Register<ZPackage>(MapReplyRpc, ClientReceiveMapReveal);
        }

        /// <summary>
        /// The reply holds the echoed id, a 1/0 authorization flag, a count, and then count pairs
        /// of location index and Vector3. Example: two found camps produce id, 1, 2, 0, posA, 2,
        /// posC, while a denial produces id, 0, 0.
        /// </summary>
        private static void ServerReceiveMapReveal(ZRpc rpc, ZPackage request)
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer())
            {
                return;
            }
            ZPackage response = new ZPackage();
            ZNet net = ZNet.instance;
            ZNetPeer peer = net.GetPeers().Find(candidate => ReferenceEquals(candidate.m_rpc, rpc));
            // The id is read before authorization so that a denial still carries it back to the
            // client.
            int id = request.ReadInt();
            bool authorized = IsPeerAdmin(net, peer);
            response.Write(id);
            response.Write(authorized ? 1 : 0);
            List<KeyValuePair<int, Vector3>> points = authorized ? FindServerMapPositions() : new List<KeyValuePair<int, Vector3>>();
            response.Write(points.Count);
            foreach (var point in points)
            {
                response.Write(point.Key);
                response.Write(point.Value);
            }
            NamekeeperPlugin.Log.LogInfo("Shop map reveal request from " + (peer != null ? peer.m_playerName : "unknown peer") + ": authorized=" + authorized + ", locations=" + points.Count);
            // Always answer a valid RPC, including denial, so the client can stop waiting.
            if (peer != null) rpc.Invoke(MapReplyRpc, response);
        }

        /// <summary>
        /// Returns false when there is no peer or socket. Otherwise the decision is left to
        /// MapAdminAccess.Authorize, which is given the connection state, the host name and
        /// ZNet.IsAdmin.
        /// </summary>
        private static bool IsPeerAdmin(ZNet net, ZNetPeer peer)
        {
            if (net == null || peer?.m_socket == null)
            {
                return false;
            }
            return MapAdminAccess.Authorize(net.IsServer(), peer.IsReady(), peer.m_socket.IsConnected(), peer.m_socket.GetHostName(), net.IsAdmin);
        }

        private static void ClientReceiveMapReveal(ZRpc rpc, ZPackage response)
        {
            // A reply is ignored unless a request is pending, this side is a client, and it
            // arrived on the same connection the request used, which must still be the server
            // peer.
            if (!_mapRequestPending || ZNet.instance == null || ZNet.instance.IsServer() || !ReferenceEquals(rpc, _pendingConnection) || !ReferenceEquals(rpc, ZNet.instance.GetServerPeer()?.m_rpc))
            {
                return;
            }
            // A late reply to an older request fails this check and leaves the current request
            // pending.
            if (response.ReadInt() != _requestId) return;
            _mapRequestPending = false;
            _pendingConnection = null;
            int authorized = response.ReadInt();
            int count = response.ReadInt();
            // Counts outside 0 to 3 are rejected after the pending state has been cleared, which
            // leaves the positions empty.
            if (count < 0 || count > LocationNames.Length)
            {
                NamekeeperPlugin.Log.LogWarning("Server returned an invalid shop-location count: " + count);
                return;
            }
            // A denial also switches the reveal off, so TickMapPins stops adding pins.
            if (authorized == 0)
            {
                _revealMapMarkers = false;
                PrintMapRevealResult(L.T("The server denied this request. Check that you are listed as an administrator.", "Сервер отклонил запрос. Проверь, что ты добавлен в список администраторов."));
                return;
            }
            if (!_revealMapMarkers)
            {
                return;
            }
            Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
            for (int index = 0; index < count; index++)
            {
                int location = response.ReadInt();
                Vector3 position = response.ReadVector3();
                // Indices outside the array are skipped; a repeated index overwrites the earlier
                // position.
                if (location >= 0 && location < LocationNames.Length)
                {
                    ServerMapPositions[location] = position;
                    HasServerMapPosition[location] = true;
                }
            }
            // The visible count can be lower than the received count, for example 0 when no
            // Minimap exists yet.
            int visible = TickMapPins(force: true);
            if (count == 0)
            {
                PrintMapRevealResult(L.T("The server has no generated Namekeeper shop locations in this world yet.", "Сервер пока не нашёл сгенерированные лавки имён в этом мире."));
            }
            else
            {
                PrintMapRevealResult(L.T("Showing " + visible + " of " + LocationNames.Length + " generated Namekeeper shop markers on your map.", "На твоей карте показано меток лавок: " + visible + " из " + LocationNames.Length + "."));
            }
            NamekeeperPlugin.Log.LogInfo("Received " + count + " generated shop map positions from the server; displayed " + visible + ".");
        }

        /// <summary>
        /// Returns an empty list before the world's locations are generated, in buildable mode, or
        /// without a ZoneSystem. Each name contributes at most its first instance, paired with its
        /// array index.
        /// </summary>
        private static List<KeyValuePair<int, Vector3>> FindServerMapPositions()
        {
            var result = new List<KeyValuePair<int, Vector3>>();
            ZoneSystem zones = ZoneSystem.instance;
            if (zones == null || !zones.LocationsGenerated || IsBuildableMode)
            {
                return result;
            }
            for (int index = 0; index < LocationNames.Length; index++)
            {
                List<ZoneSystem.LocationInstance> instances = new List<ZoneSystem.LocationInstance>();
                if (zones.FindLocations(LocationNames[index], ref instances) && instances != null && instances.Count > 0)
                {
                    result.Add(new KeyValuePair<int, Vector3>(index, instances[0].m_position));
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces all cached positions; any indices not in the list become invalid.
        /// </summary>
        private static void ApplyServerMapPositions(List<KeyValuePair<int, Vector3>> positions)
        {
            Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
            foreach (var entry in positions)
            {
                if (entry.Key >= 0 && entry.Key < LocationNames.Length)
                {
                    ServerMapPositions[entry.Key] = entry.Value;
                    HasServerMapPosition[entry.Key] = true;
                }
            }
        }

        private static void AddMapPin(Minimap map, int index, Vector3 position)
        {
            // Example: index 0 produces the label "Namekeeper's Shop 1" in the chosen language.
            string name = L.T("Namekeeper's Shop", "Лавка имён") + " " + (index + 1);
            // The two false arguments make the pin unsaved and unchecked, so the pin exists only
            // for this session.
            MapPins[index] = map.AddPin(position, Minimap.PinType.Hildir1, name, false, false);
        }

        private static int CountMapPins()
        {
            int count = 0;
            foreach (var pin in MapPins) if (pin != null) count++;
            return count;
        }


        private static void PrintMapRevealResult(string message)
        {
            if (Console.instance != null)
            {
                Console.instance.Print(message);
            }
            else
            {
                NamekeeperPlugin.Log.LogInfo(message);
            }
        }

        /// <summary>
        /// With a null map, only the references are forgotten; the array is always cleared.
        /// </summary>
        private static void ClearMapPins(Minimap map)
        {
            if (map != null)
            {
                foreach (var pin in MapPins) if (pin != null) map.RemovePin(pin);
            }
            Array.Clear(MapPins, 0, MapPins.Length);
        }

        /// <summary>
        /// Detaches the handler and resets the session and pin state. _registered, the shop prefab
        /// and _requestId are left untouched, and the cached positions become invalid because their
        /// flags are cleared.
        /// </summary>
        internal static void Dispose()
        {
            if (_eventHooked)
            {
                ZoneManager.OnVanillaLocationsAvailable -= RegisterLocations;
            }
            _eventHooked = false;
            ClearMapPins(_pinMap);
            _pinMap = null;
            _revealMapMarkers = false;
            _mapRequestPending = false;
            _pendingConnection = null;
            _networkSession = null;
            RegisteredConnections.Clear();
            _worldUid = 0;
            Array.Clear(HasServerMapPosition, 0, HasServerMapPosition.Length);
            _nextPinRefresh = 0f;
        }
    }

    [HarmonyPatch(typeof(ZNet), "OnNewConnection")]
    internal static class NamekeeperMapConnectionPatch
    {
        /// <summary>
        /// __0 is the new peer passed to OnNewConnection. Registering it here attaches the RPC
        /// handlers as soon as the connection exists, without waiting for the next
        /// EnsureMapRevealRpc.
        /// </summary>
        private static void Postfix(ZNetPeer __0)
        {
            ShopWorldLocations.RegisterConnection(__0);
        }
    }

    /// <summary>
    /// Changes only a tooltip's title. It calls the tooltip's own Set method with the new title and
    /// the current text, anchor and fixed position, all read through reflection.
    /// </summary>
    internal static class TooltipTitleUpdater
    {
        private static readonly Dictionary<Type, Accessor> Cache = new Dictionary<Type, Accessor>();

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        internal static void SetTitle(object tooltip, string title)
        {
            // A null tooltip is ignored. For any other tooltip, building the Accessor throws when
            // a member is missing, and since nothing is cached then, every later call for that
            // type throws again.
            if (tooltip == null) return;
            Type t = tooltip.GetType();
            Accessor accessor;
            if (!Cache.TryGetValue(t, out accessor))
            {
                accessor = new Accessor(t);
                Cache.Add(t, accessor);
            }
            // The argument order is title, current text, anchor, position, matching the parameter
            // list resolved in Accessor.
            accessor.Set.Invoke(tooltip, new object[] { title, accessor.Text.GetValue(tooltip), accessor.Anchor.GetValue(tooltip), accessor.Position.GetValue(tooltip) });
        }

        /// <summary>
        /// Pre-resolved field/method handles for one exact tooltip runtime type.
        /// </summary>
        private sealed class Accessor
        {
            internal readonly FieldInfo Text;
            internal readonly FieldInfo Anchor;
            internal readonly FieldInfo Position;
            internal readonly MethodInfo Set;

            internal Accessor(Type type)
            {
                Text = FindField(type, "m_text");
                Anchor = FindField(type, "m_anchor");
                Position = FindField(type, "m_fixedPosition");
                // The overload is chosen by exact parameter types, with the last two taken from
                // the field types, so only a Set that matches the tooltip's own anchor and
                // position types is found.
                Set = type.GetMethod("Set", Flags, null, new[] { typeof(string), typeof(string), Anchor.FieldType, Position.FieldType }, null) ?? throw new MissingMethodException(type.FullName, "Set(string,string,anchor,position)");
            }

            /// <summary>
            /// Walks up the base types because GetField with DeclaredOnly cannot see fields
            /// declared on a base class. The most derived match wins.
            /// </summary>
            private static FieldInfo FindField(Type type, string name)
            {
                for (Type cursor = type; cursor != null; cursor = cursor.BaseType)
                {
                    FieldInfo field = cursor.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (field != null) return field;
                }
                throw new MissingFieldException(type.FullName, name);
            }
        }
    }

    internal static class UiLanguagePolicy
    {
        /// <summary>
        /// An override of "Russian" or "ru" gives true, and "English" or "en" gives false, ignoring
        /// letter case. Any other value, null or empty included, falls back to
        /// DialogueLines.UseRussian with the game language.
        /// </summary>
        internal static bool UseRussian(string overrideLanguage, string gameLanguage)
        {
            if (string.Equals(overrideLanguage, "Russian", StringComparison.OrdinalIgnoreCase) || string.Equals(overrideLanguage, "ru", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(overrideLanguage, "English", StringComparison.OrdinalIgnoreCase) || string.Equals(overrideLanguage, "en", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return DialogueLines.UseRussian(gameLanguage);
        }
    }

}
