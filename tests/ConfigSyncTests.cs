/*
 * Checks that synchronized configuration values drive the shop. One host run pushes building
 * costs, operating mode and name price through sync commands and reads the results from the
 * printed output. A client run against a server config then checks that the server's values arrive
 * on connect. A second test calls RecipeRequirementAmounts.TryApply directly to show that amounts
 * are written to every requirement or to none.
 */
using System;
using System.IO;
using SelnoVan.ValheimNamekeeper;
using UnityEngine;
using Xunit;

namespace Namekeeper.Tests
{
    [Collection("Stand-in world")] // these share the stand-in engine's statics in this process
    public class ConfigSyncTests
    {
        private const string ShopPiece = "Namekeeper's Shop [SN_NamekeeperShop]: ";

        [Fact]
        public void SyncedAmountsPriceAndOperatingModeApplyOnHostAndOnConnect()
        {
            // The script switches OperatingMode to HammerBuildable, sets five costs and lists
            // pieces, then switches back to WorldLocations and lists again. The name price is
            // raised to 40 only after the sword is chosen, so the paid total shows whether a late
            // sync still applies.
            string host = new Host().Run("sync Shop.OperatingMode=HammerBuildable;sync Building.Wood=30;sync Building.FineWood=7;"
                + "sync Building.RoundLog=3;sync Building.Stone=9;sync Building.Coins=55;pieces;sync Shop.OperatingMode=WorldLocations;pieces;"
                + "give SwordBronze;give Coins 300;goto SN_Namekeeper_Meadows_01;wait 2;goto NamekeeperMerchant;use;click Bronze sword;"
                + "sync Services.NamePrice=40;type name Foo;click CONFIRM AND PAY;wait 1;ui");
            Assert.Contains(ShopPiece + "Wood 30, FineWood 7, RoundLog 3, Stone 9, Coins 55", host);
            // Everything printed after the switch back must lack the shop piece line, so the
            // second pieces listing proves the piece left the build list.
            int modeBack = host.IndexOf("> sync Shop.OperatingMode=WorldLocations", StringComparison.Ordinal);
            Assert.DoesNotContain(ShopPiece, host.Substring(modeBack));
            // 300 coins given minus the NamePrice of 40 set just before paying leaves 260.
            Assert.Contains("Your coins: 260", host);

            // The stand-in dedicated server has its own install; its synced values reach the client on connect.
            var client = new Host();
            client.WriteConfig("[Building]\n\nWood = 12\n");
            string serverConfig = Path.Combine(client.Folder, "server", "BepInEx", "config", "com.selnovan.valheimnamekeeper.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(serverConfig));
            File.WriteAllText(serverConfig, "[Building]\n\nWood = 30\n\n[Shop]\n\nOperatingMode = HammerBuildable\n");
            string joined = client.Run("pieces", "--client");
            Assert.Contains("Received the server's synchronized configuration", joined);
            Assert.Contains(ShopPiece + "Wood 30,", joined);
            Assert.DoesNotContain("placed 1 of 1 SN_Namekeeper_Meadows", joined);
            // The client's own file still reads Wood 12, so values received from the server are
            // not written into the local config.
            Assert.Contains("Wood = 12", File.ReadAllText(client.ConfigPath));
        }

        [Fact]
        public void RecipeAmountsAreWrittenAllOrNothing()
        {
            ItemDrop wood = new GameObject("Wood").AddComponent<ItemDrop>();
            Piece.Requirement[] Recipe(bool complete) => new[]
            {
                new Piece.Requirement { m_resItem = wood, m_amount = 20 },
                new Piece.Requirement { m_resItem = complete ? wood : null, m_amount = 10 },
            };

            Piece.Requirement[] missingItem = Recipe(false);
            Assert.False(RecipeRequirementAmounts.TryApply(missingItem, new[] { 30, 7 }));
            // The first requirement had a valid item, yet it still reads 20, so nothing is written
            // until every entry passes.
            Assert.Equal(new[] { 20, 10 }, Array.ConvertAll(missingItem, r => r.m_amount));

            Piece.Requirement[] shortList = Recipe(true);
            Assert.False(RecipeRequirementAmounts.TryApply(shortList, new[] { 30 }));
            Assert.False(RecipeRequirementAmounts.TryApply(shortList, null));
            Assert.Equal(new[] { 20, 10 }, Array.ConvertAll(shortList, r => r.m_amount));

            Assert.True(RecipeRequirementAmounts.TryApply(shortList, new[] { 30, 7 }));
            Assert.Equal(new[] { 30, 7 }, Array.ConvertAll(shortList, r => r.m_amount));
            UnityEngine.Object.DestroyImmediate(wood.gameObject);
        }
    }
}
