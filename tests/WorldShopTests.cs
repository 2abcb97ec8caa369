/*
 * Tests the world-placed shops in two ways: through Host.Run transcripts, and by calling the code
 * directly. The transcripts cover Meadows placement and camp spawning, and check that the
 * sanctuary blocks damage, attacks and building. The direct calls cover sanctuary names and
 * radius, lantern rendering on the shop body, the camp footprint, and per-world discovery memory.
 * Transcript tests cut the output between echoed command lines with Between, so each assertion
 * sees only the commands in that span. Tests that create GameObjects or add to WorldCamp.Active
 * undo this in finally blocks, because the collection shares engine statics.
 */
using System;
using System.Collections.Generic;
using SelnoVan.ValheimNamekeeper;
using UnityEngine;
using Xunit;

namespace Namekeeper.Tests
{
    [Collection("Stand-in world")] // these share the stand-in engine's statics in this process
    public class WorldShopTests
    {
        /// <summary>
        /// Returns the text from the first occurrence of from up to, but not including, the next
        /// occurrence of to after it, or up to the end of the text when to does not follow; from
        /// must occur in text.
        /// </summary>
        private static string Between(string text, string from, string to)
        {
            int start = text.IndexOf(from, StringComparison.Ordinal);
            // The search for to begins after from, so a to that also appears inside from cannot
            // end the slice at its own start.
            int end = text.IndexOf(to, start + from.Length, StringComparison.Ordinal);
            return text.Substring(start, (end < 0 ? text.Length : end) - start);
        }

        [Fact]
        public void ThreeMeadowsShopsArePlacedAndTheNearOneSpawnsWithItsCamp()
        {
            // Carriage returns are removed so that matching does not depend on the platform's line
            // endings.
            string output = new Host().Run("goto SN_Namekeeper_Meadows_02;wait 14;look 20;goto NamekeeperCampBoar_1;use").Replace("\r", "");
            // All three Meadows locations must be registered and placed once, even though only 02
            // is visited.
            foreach (string n in new[] { "01", "02", "03" })
            {
                Assert.Contains("Registered Meadow merchant location SN_Namekeeper_Meadows_" + n, output);
                Assert.Contains("ZoneSystem: placed 1 of 1 SN_Namekeeper_Meadows_" + n, output);
            }
            Assert.Contains("ZoneSystem: spawned location SN_Namekeeper_Meadows_02", output);
            Assert.Contains("Merchant arrived at world location", output);
            Assert.Contains("terrain=leveled new camp; local pet displays=2.", output);
            Assert.Contains("[sound] fire_crackle at CampFireVisual", output);
            // Both boars eat at once and again on the 13 s schedule.
            Assert.True(Between(output, "> wait 14", "> look").Split("[animation] Consume on").Length - 1 >= 4);

            // The look report ends at the next goto, so the camp pieces listed below must come
            // from the scan alone.
            string look = Between(output, "> look 20", "> goto");
            foreach (string thing in new[]
            {
                "ShopState, WorldCamp", ": ForceField, radius 12 m", ": MerchantInteraction", "NamekeeperClearGrass", "NamekeeperNoMonstersArea",
                "NamekeeperNewCampTerrain", "Native_hildir_tent2", "Native_hildir_barrel", "Native_dvergrprops_crate", "Native_wood_stack",
                "Native_piece_bench01 ", "sit1 Chair, sit2 Chair", "NativeItem_Bread, NativeItem_CookedMeat, NativeItem_Tankard",
                "CampFireVisual looping fire_crackle", "Native_TraderRune", "Native_SN_HildirMealBowl, Native_SN_HildirMealTurnips",
                "NamekeeperCampBoar_0", "NamekeeperCampBoar_1"
            })
                Assert.Contains(thing, look);
            // Using the second boar gives its message and its love sound.
            Assert.Contains("[Message Center] Snout grunts happily.", output);
            Assert.Contains("[sound] sfx_boar_love_2 at NamekeeperCampBoar_1", output);
        }

        [Fact]
        public void InsideTheSanctuaryOnlyThePlayerIsHurtAndNothingIsBuilt()
        {
            // The first half runs at shop 01, inside the sanctuary; goto 0 0 then repeats the same
            // actions away from it, so each refusal inside has an allowed counterpart outside.
            string output = new Host().Run("goto SN_Namekeeper_Meadows_01;spawn Boar;hit Boar 5;hit NamekeeperWorldShop;hit Player 10;attack;power;"
                + "give Wood 30;build piece_workbench;goto 0 0;build piece_workbench;build woodwall;spawn Boar;hit Boar 5;hit woodwall;attack;power");
            // The first "> spawn Boar" is the one at the shop, so this span holds only the inside
            // attempts.
            string inside = Between(output, "> spawn Boar", "> goto 0 0");
            Assert.Contains("Boar health 10 -> 10", inside);
            Assert.Contains("NamekeeperWorldShop health 1200 -> 1200", inside);
            // Inside, the boar and the shop keep full health, while the player still loses the
            // whole 10 points, 25 -> 15.
            Assert.Contains("Player health 25 -> 15", inside);
            Assert.Contains("attack refused", inside);
            Assert.Contains("guardian power refused", inside);
            Assert.Contains("A mystical force in this area stops you from building", inside);
            Assert.Contains("piece_workbench was not built", inside);

            // If "> quit" is never echoed, Between runs to the end of the output, so this span
            // still covers every outside command.
            string outside = Between(output, "> goto 0 0", "> quit");
            Assert.Contains("built woodwall", outside);
            Assert.Contains("Boar health 10 -> 5", outside);
            // Outside, a hit takes 50 of woodwall's 200 health, so built pieces can be damaged
            // again once away from the shop.
            Assert.Contains("woodwall health 200 -> 150", outside);
            Assert.Contains("attack started", outside);
            Assert.Contains("guardian power used", outside);
        }

        [Theory]
        [InlineData("SN_Namekeeper_Meadows_01", true)]
        [InlineData("SN_Namekeeper_Meadows_03(Clone)", true)]
        [InlineData("SN_Namekeeper_Meadows_04", false)]
        [InlineData("sn_namekeeper_meadows_02", false)]
        [InlineData("Vendor_BlackForest", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void OnlyTheThreeShopLocationsAreSanctuaries(string name, bool expected)
        {
            // Only the exact, case-sensitive names 01 to 03 count, with or without a (Clone)
            // suffix; 04, a lowercase name, another vendor, empty and null all give false.
            Assert.Equal(expected, ShopSanctuary.IsLocationName(name));
        }

        [Fact]
        public void SanctuaryCoversTwelveMetresAroundACampOrAShopLocation()
        {
            var camp = new GameObject("camp");
            camp.transform.position = new Vector3(100f, 0f, 100f);
            WorldCamp worldCamp = camp.AddComponent<WorldCamp>();
            var shop = new GameObject("SN_Namekeeper_Meadows_02(Clone)");
            shop.transform.position = new Vector3(500f, 0f, 500f);
            // The shop and the Vendor_BlackForest object get the same 12 m exterior radius, so
            // only the name decides whether a location is a sanctuary.
            shop.AddComponent<Location>().m_exteriorRadius = 12f;
            var haldor = new GameObject("Vendor_BlackForest");
            haldor.transform.position = new Vector3(900f, 0f, 900f);
            haldor.AddComponent<Location>().m_exteriorRadius = 12f;
            // The camp only counts once it is in WorldCamp.Active; it is removed in finally so
            // that other tests do not see it.
            WorldCamp.Active.Add(worldCamp);
            try
            {
                // The point is 12 m east of the camp but 30 m higher; it is inside, so height is
                // ignored and the edge is inclusive.
                Assert.True(ShopSanctuary.Contains(new Vector3(112f, 30f, 100f)));
                // The distance is sqrt(8.5² + 8.5²) ≈ 12.02 m, just past the radius.
                Assert.False(ShopSanctuary.Contains(new Vector3(108.5f, 0f, 108.5f)));
                // The distance from the shop is sqrt(5² + 9²) ≈ 10.3 m, inside the shop's 12 m.
                Assert.True(ShopSanctuary.Contains(new Vector3(505f, 0f, 509f)));
                Assert.False(ShopSanctuary.Contains(new Vector3(901f, 0f, 900f)));
            }
            finally
            {
                WorldCamp.Active.Remove(worldCamp);
                UnityEngine.Object.DestroyImmediate(camp);
                UnityEngine.Object.DestroyImmediate(shop);
                UnityEngine.Object.DestroyImmediate(haldor);
            }
        }

        [Fact]
        public void ShopBodyLanternsAreShadowlessAndWarm()
        {
            // ??= keeps a log source that an earlier test in this process has already set.
            NamekeeperPlugin.Log ??= new BepInEx.Logging.ManualLogSource("WorldShopTests");
            VanillaWorld.CreatePrefabs();
            var root = new GameObject("shop body");
            try
            {
                ShopModel.BuildBody(root.transform);
                // Inactive children are included, so both lantern copies are found by name even if
                // they are disabled.
                Transform[] lanterns = Array.FindAll(root.GetComponentsInChildren<Transform>(true), t => t.name == "Native_piece_dvergr_lantern");
                Assert.Equal(2, lanterns.Length);
                foreach (Transform lantern in lanterns)
                {
                    MeshRenderer[] renderers = lantern.GetComponentsInChildren<MeshRenderer>(true);
                    Assert.All(renderers, r => Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, r.shadowCastingMode));
                    // Every lantern renderer must be shadowless, and at least one of them must use
                    // the warm material as its first material.
                    Assert.Contains(renderers, r => r.sharedMaterials[0].name == "NamekeeperWarmNativeLantern");
                }
            }
            finally { UnityEngine.Object.DestroyImmediate(root); }
        }

        [Fact]
        public void CampFootprintIsARoundAreaAndEachCampIsRememberedOncePerWorld()
        {
            // The point (3, 4) lies exactly 5 m from the centre, so the radius edge counts as
            // inside; (3.6, 3.6) lies ≈5.09 m away and is outside, which a square of half-width 5
            // would have included.
            Assert.True(CampFootprint.Contains(3f, 4f, 0f, 0f, 5f));
            Assert.False(CampFootprint.Contains(3.6f, 3.6f, 0f, 0f, 5f));
            // The offset from (-10, 14) is (3, -4), again 5 m, so distances are measured from the
            // given centre.
            Assert.True(CampFootprint.Contains(-7f, 10f, -10f, 14f, 5f));

            var data = new Dictionary<string, string>();
            // Remember returns true only the first time a given world and cell pair is seen, and
            // stores "1" under a key that joins the world id and both coordinates in order.
            Assert.True(CampDiscoveryMemory.Remember(data, 42L, -3, 7));
            Assert.False(CampDiscoveryMemory.Remember(data, 42L, -3, 7));
            // A different world id, or the same coordinates swapped, forms a new key and is
            // remembered separately.
            Assert.True(CampDiscoveryMemory.Remember(data, 43L, -3, 7));
            Assert.True(CampDiscoveryMemory.Remember(data, 42L, 7, -3));
            Assert.Equal("1", data["sn_namekeeper_discovery:42:-3:7"]);
        }
    }
}
