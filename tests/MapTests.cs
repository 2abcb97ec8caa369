/*
 * Tests shop map markers. An end-to-end run walks to a shop twice to see the discovery happen
 * once, toggles the namekeeper_map console command and checks its usage text. Then clients with
 * and without admin rights ask the server for markers. Unit tests cover MapAdminAccess.Authorize's
 * conditions and how ShopWorldLocations handles replies on a client, driven through an in-memory
 * socket that records outgoing packages and feeds queued ones. Between slices the output so each
 * check sees only one command's results.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using SelnoVan.ValheimNamekeeper;
using UnityEngine;
using Xunit;

namespace Namekeeper.Tests
{
    [Collection("Stand-in world")] // these share the stand-in engine's statics in this process
    public class MapTests
    {
        [Fact]
        public void ShopIconDiscoveryOnceAndTheRevealCommandOnHostAndClients()
        {
            string host = new Host().Run("map;goto SN_Namekeeper_Meadows_01;wait 2;map;goto 0 0;goto SN_Namekeeper_Meadows_01;wait 2;"
                + "console namekeeper_map;console namekeeper_map on;map;console namekeeper_map off;map;console namekeeper_map maybe");
            string first = Between(host, "> goto SN_Namekeeper_Meadows_01", "> goto 0 0");
            Assert.Contains("[Found] Namekeeper's Shop discovered", first);
            Assert.Contains("[Message TopLeft] Namekeeper's Shop marked on your map", first);
            Assert.Contains("location icon mapicon_trader at (-1327.3, 321.9)", first);
            // Between starts at the first map command, run before any shop was visited, so that
            // slice must show no location icon.
            Assert.DoesNotContain("location icon", Between(host, "> map", "> goto"));
            // The second visit to the same shop must not report discovery again.
            Assert.DoesNotContain("discovered", Between(host, "> goto 0 0", "> console"));
            Assert.Contains("Usage: namekeeper_map <on|off>. Current state: off", host);
            Assert.Contains("Showing 3 of 3 Namekeeper shop markers on your map.", host);
            string pins = Between(host, "> console namekeeper_map on", "> console namekeeper_map off");
            Assert.Contains("pin Namekeeper's Shop 1 Hildir1 at (-1327.3, 321.9)", pins);
            Assert.DoesNotContain("pin Namekeeper", Between(host, "> console namekeeper_map off", "> console namekeeper_map maybe"));
            Assert.EndsWith("Usage: namekeeper_map <on|off>.", Between(host, "> console namekeeper_map maybe", "> quit").Trim());

            string admin = new Host().Run("console namekeeper_map on;wait 1;map", "--client --admin");
            Assert.Contains("Showing 3 of 3 generated Namekeeper shop markers on your map.", admin);
            string player = new Host().Run("console namekeeper_map on;wait 1;map", "--client");
            Assert.Contains("The server denied this request. Check that you are listed as an administrator.", player);
            Assert.DoesNotContain("pin Namekeeper", player);
        }

        [Theory]
        [InlineData(true, true, true, "Steam_1", "Steam_1", true)]
        [InlineData(false, true, true, "Steam_1", "Steam_1", false)]
        [InlineData(true, false, true, "Steam_1", "Steam_1", false)]
        [InlineData(true, true, false, "Steam_1", "Steam_1", false)]
        [InlineData(true, true, true, "", "", false)]
        [InlineData(true, true, true, "Steam_2", "Steam_1", false)]
        [InlineData(true, true, true, "Steam_1", null, false)]
        public void OnlyAReadyConnectedPeerOnTheServersAdminListIsAuthorized(bool server, bool ready, bool connected, string id, string admin, bool expected)
        {
            // A null adminCheck means no admin list, which the last row expects to fail. The other
            // rows need a server, a ready and connected peer, a nonempty id and a matching admin
            // id.
            Func<string, bool> adminCheck = admin == null ? null : candidate => candidate == admin;
            Assert.Equal(expected, MapAdminAccess.Authorize(server, ready, connected, id, adminCheck));
        }

        [Fact]
        public void ClientDropsAStaleReplyAndAbandonsOneWithACountOutOfRange()
        {
            NamekeeperPlugin.Log ??= new ManualLogSource("MapTests");
            var map = new GameObject("Minimap").AddComponent<Minimap>();
            var net = new GameObject("ZNet").AddComponent<ZNet>();
            net.m_isServer = false;
            var socket = new WireSocket();
            var server = new ZNetPeer(socket, true) { m_uid = 1L };
            net.GetPeers().Add(server);
            try
            {
                int Request()
                {
                    // Turning markers on sends a request through the socket. The last package sent
                    // holds a leading int, then a nested package whose first int is the request
                    // id.
                    ShopWorldLocations.SetMapMarkersVisible(true);
                    ZPackage sent = new ZPackage(socket.Sent[^1]);
                    sent.ReadInt();
                    return sent.ReadPackage().ReadInt();
                }
                void Reply(int id, int count, params int[] locations)
                {
                    // Reply layout: the request id, the int 1, the count, then each location index
                    // followed by a position of 100 times the index along x.
                    var reply = new ZPackage();
                    reply.Write(id);
                    reply.Write(1);
                    reply.Write(count);
                    foreach (int location in locations)
                    {
                        reply.Write(location);
                        reply.Write(new Vector3(location * 100f, 0f, 0f));
                    }
                    var wire = new WireSocket();
                    // The reply is packed as an RPC call on a separate socket. Its bytes are
                    // queued in the server peer's inbox so Update delivers them as if received.
                    new ZRpc(wire).Invoke("SN_Namekeeper_MapReply_045", reply);
                    socket.Inbox.Enqueue(wire.Sent[0]);
                    server.m_rpc.Update();
                }

                int id = Request();
                // An id one below the current request is stale, so the request stays pending and
                // no pins appear.
                Reply(id - 1, 1, 0);
                Assert.True(ShopWorldLocations.MapRequestPending);
                Assert.Equal(0, ShopWorldLocations.TickMapPins(force: true));

                // Four locations are announced but only three are sent, so the reply is abandoned,
                // the request is no longer pending and no pins are made.
                Reply(id, 4, 0, 1, 2, 0);
                Assert.False(ShopWorldLocations.MapRequestPending);
                Assert.Equal(0, ShopWorldLocations.TickMapPins(force: true));

                // A well-formed reply to a new request gives two pins; location 2 becomes the pin
                // numbered 3 at x 200.
                Reply(Request(), 2, 0, 2);
                Assert.False(ShopWorldLocations.MapRequestPending);
                Assert.Equal(2, ShopWorldLocations.TickMapPins(force: true));
                Assert.Contains(map.m_pins, pin => pin.m_name == "Namekeeper's Shop 3" && pin.m_pos.x == 200f);
            }
            finally
            {
                // Cleanup hides the markers, destroys the objects and disposes ShopWorldLocations,
                // so its static state does not carry into other tests in the shared collection.
                ShopWorldLocations.SetMapMarkersVisible(false);
                UnityEngine.Object.DestroyImmediate(net.gameObject);
                UnityEngine.Object.DestroyImmediate(map.gameObject);
                ShopWorldLocations.Dispose();
            }
        }

        private static string Between(string text, string from, string to)
        {
            int start = text.IndexOf(from, StringComparison.Ordinal);
            Assert.True(start >= 0, "missing " + from);
            int end = text.IndexOf(to, start + from.Length, StringComparison.Ordinal);
            // With no later marker the rest of the text is returned, so the last slice runs to the
            // end of the output.
            return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
        }

        // Keeps what is sent; hands out what the test queues.
        private sealed class WireSocket : ISocket
        {
            internal readonly List<byte[]> Sent = new List<byte[]>();
            internal readonly Queue<byte[]> Inbox = new Queue<byte[]>();
            public bool IsConnected() => true;
            public string GetHostName() => "Steam_1";
            public void Send(ZPackage pkg) => Sent.Add(pkg.GetArray());
            public ZPackage Recv() => Inbox.Count > 0 ? new ZPackage(Inbox.Dequeue()) : null;
            public bool GotNewData() => Inbox.Count > 0;
            public void Close() { }
        }
    }
}
