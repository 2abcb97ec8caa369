/*
 * Covers the hammer-buildable shop. An end-to-end host run builds a workbench and the shop, lets
 * the merchant arrive, then removes and rebuilds the roof, checking that service is refused and
 * restored in that order. Two unit tests pin down RoofMigration.Initialize's one-time decision and
 * the copying done by RoofRequirements.ForInstance. The host output is split at the roof rebuild,
 * so checks on the first half cannot match text printed later.
 */
using System;
using System.Collections.Generic;
using SelnoVan.ValheimNamekeeper;
using Xunit;

namespace Namekeeper.Tests
{
    public class HammerShopTests
    {
        [Fact]
        public void BuiltShopGetsItsRoofAndMerchantRefusesServiceWithoutTheRoofAndServesUnderAHammerBuiltOne()
        {
            var host = new Host();
            host.WriteConfig("[Shop]\n\nOperatingMode = HammerBuildable\nMerchantSpawnDelaySeconds = 3\n");
            // The script's waits of 6 s and 3 s are both at least the 3 s
            // MerchantSpawnDelaySeconds set above.
            string[] parts = host.Run("give Wood 40;give FineWood 10;give RoundLog 10;give Stone 10;give Coins 100;"
                + "goto 30 30;build piece_workbench;goto 40 30;build SN_NamekeeperShop;inventory;wait 6;"
                + "goto NamekeeperMerchant;hover;remove SN_NamekeeperRoof;inventory;look 6;wait 3;hover;"
                + "build SN_NamekeeperRoof on SN_NamekeeperShop;inventory;wait 3;hover;use;key Escape;wait 1;remove SN_NamekeeperRoof;look 6")
                .Split("> build SN_NamekeeperRoof on");
            string output = parts[0], rebuilt = parts[1];
            Assert.Contains("built SN_NamekeeperShop", output);
            Assert.Contains("Merchant arrived at", output);
            int served = output.IndexOf("Personalize item", StringComparison.Ordinal);
            int removed = output.IndexOf("removed SN_NamekeeperRoof", StringComparison.Ordinal);
            int refused = output.IndexOf("The shop needs a roof.", StringComparison.Ordinal);
            // Index order proves the sequence: she served, then the roof was removed, then she
            // refused. A missing string gives -1 and fails the check.
            Assert.True(served > 0 && removed > served && refused > removed, output);
            // The shop took its resources (Wood 10 is left after the workbench); the included roof dropped nothing.
            Assert.DoesNotContain("\nCoins x", output);
            // Two listings show Wood x10: the one right after building the shop and the one after
            // removing its roof. Removing the included roof therefore returned no Wood.
            Assert.Equal(2, output.Split("Wood x10:").Length - 1);
            Assert.DoesNotContain("\nWood (", output);
            Assert.DoesNotContain("Error", output);

            // A roof built with the hammer snaps onto the shop's mounts, takes Wood 4, lets her serve again, and gives its Wood back.
            Assert.Contains("built SN_NamekeeperRoof at (40.0, 34.0) 2.9 m up", rebuilt);
            Assert.Contains("Wood x6:", rebuilt);
            Assert.Contains("Personalize item", rebuilt);
            Assert.Contains("use NamekeeperMerchant: True", rebuilt);
            // A Wood item lying at the roof's position is the recovered cost of the hand-built
            // roof, unlike the included one.
            Assert.Contains("\nWood (40.0, 34.0): ZNetView, ItemDrop", rebuilt);
        }

        [Theory]
        [InlineData(0, true, true, false, false, "1,create,2")]
        [InlineData(0, true, true, true, false, "2")]
        [InlineData(0, true, false, false, false, "")]
        [InlineData(0, false, true, false, false, "")]
        [InlineData(1, true, true, false, false, "")]
        [InlineData(2, true, true, false, false, "")]
        [InlineData(0, true, true, false, true, "1,create")]
        public void RoofMigrationActsOnlyForTheOwnerFromStateZero(int state, bool owner, bool prefabReady, bool recordedRoof,
            bool createThrows, string expected)
        {
            var steps = new List<string>();
            // The setter records each state value passed and the creator records "create", so the
            // joined list shows the order of writes around roof creation. Per the data, state 1 is
            // written before creating and 2 after, and an already recorded roof skips straight to
            // 2. A throwing creator leaves only 1 written.
            Action run = () => RoofMigration.Initialize(state, owner, prefabReady, recordedRoof, value => steps.Add(value.ToString()), () =>
            {
                steps.Add("create");
                if (createThrows) throw new InvalidOperationException("no ZDO");
            });
            if (createThrows) Assert.Throws<InvalidOperationException>(run);
            else run();
            Assert.Equal(expected, string.Join(",", steps));
        }

        [Fact]
        public void RoofRequirementsAreCopiedAndAnIncludedRoofRecoversNothing()
        {
            var original = new[]
            {
                new Piece.Requirement { m_amount = 4, m_amountPerLevel = 2, m_recover = true },
                new Piece.Requirement { m_amount = 1, m_recover = false, m_upgraderResource = true },
            };

            // Passing true marks the roof as included with the shop. Every requirement loses
            // m_recover while the other fields are copied into new objects, and the original array
            // is left untouched.
            Piece.Requirement[] included = RoofRequirements.ForInstance(original, true);
            Assert.NotSame(original, included);
            Assert.NotSame(original[0], included[0]);
            Assert.Equal(new[] { 4, 1 }, new[] { included[0].m_amount, included[1].m_amount });
            Assert.Equal(2, included[0].m_amountPerLevel);
            Assert.True(included[1].m_upgraderResource);
            Assert.False(included[0].m_recover || included[1].m_recover);
            Assert.True(original[0].m_recover);

            Piece.Requirement[] handBuilt = RoofRequirements.ForInstance(original, false);
            Assert.True(handBuilt[0].m_recover);
            Assert.False(handBuilt[1].m_recover);
        }
    }
}
