/*
 * Covers how personalized name and description text is stored, resolved and shown. One host run
 * names a sword, drops it to see the ground label, then restores both texts and drops it again.
 * The other tests call PersonalizedText and ItemText helpers directly with small inputs.
 */
using System.Collections.Generic;
using SelnoVan.ValheimNamekeeper;
using Xunit;

namespace Namekeeper.Tests
{
    public class ItemTextTests
    {
        /// <summary>
        /// Shared opening: gives the sword and 100 coins, goes to the first Meadows shop, waits 2 s
        /// and opens the merchant's window.
        /// </summary>
        private const string Shop = "give SwordBronze;give Coins 100;goto SN_Namekeeper_Meadows_01;wait 2;goto NamekeeperMerchant;use;";

        [Fact]
        public void PersonalizedTextShowsInTooltipAndOnTheGroundUntilReset()
        {
            string output = new Host().Run(Shop
                + "click Bronze sword;type name Oathkeeper;type description Forged for a promise.;click CONFIRM AND PAY;inventory;click ×;"
                + "goto 20 20;drop SwordBronze;hover;use;goto NamekeeperMerchant;use;click Oathkeeper;"
                + "click Restore original name · 25;click Restore original description · 25;click CONFIRM AND PAY;inventory;click ×;"
                + "goto 20 20;drop SwordBronze;hover");
            // Splitting at each payment makes parts[1] the output after naming and parts[2] the
            // output after restoring, so each check sees only its own phase.
            string[] parts = output.Split("> click CONFIRM AND PAY");
            Assert.Equal(3, parts.Length);
            // Custom title and description; the stats stay.
            Assert.Contains("Oathkeeper x1: Forged for a promise. | Weight: 0.8 | Quality: 1 | Durability: 100/100", parts[1]);
            Assert.Contains("> hover\nOathkeeper\n", parts[1]);
            Assert.Contains("Bronze sword x1: A sharp bronze blade. | Weight: 0.8", parts[2]);
            Assert.Contains("> hover\nBronze sword\n", parts[2]);
            Assert.DoesNotContain("Oathkeeper x1", parts[2]);
        }

        [Fact]
        public void OwnTextWinsAndAResetHidesOtherModsText()
        {
            var data = new Dictionary<string, string> { [PersonalizedText.NexusNameKey] = "Nexus blade" };
            Assert.False(PersonalizedText.Owns(data, false));
            Assert.Equal("Nexus blade", PersonalizedText.Resolve(data, "Bronze sword", false));
            PersonalizedText.Apply(data, "Bronze sword", "Oathkeeper", false, false);
            Assert.True(PersonalizedText.Owns(data, false));
            Assert.Equal("Oathkeeper", PersonalizedText.Resolve(data, "Bronze sword", false));
            // Text equal to the original is kept as a reset marker: the original shows, not the other mod's name.
            PersonalizedText.Apply(data, "Bronze sword", "Bronze sword", false, false);
            Assert.True(PersonalizedText.Owns(data, false));
            Assert.False(data.ContainsKey(PersonalizedText.NameKey));
            Assert.Equal("Bronze sword", PersonalizedText.Resolve(data, "Bronze sword", false));
            // An empty description is owned; an empty name is not.
            PersonalizedText.Apply(data, "A blade.", "", false, true);
            Assert.True(PersonalizedText.Owns(data, true));
            Assert.Equal("", PersonalizedText.Resolve(data, "A blade.", true));
        }

        /// <summary>
        /// Each row gives the tooltip body, the new text, the known original descriptions and the
        /// expected body. The whole matching original is replaced even when a shorter original is
        /// its prefix. An empty original inserts the text with a blank line before the stats, and
        /// an empty replacement drops the old line with its break. A body matching no original
        /// comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("A blade.\nWeight: 1.0", "New.", new[] { "A blade." }, "New.\nWeight: 1.0")]
        [InlineData("A blade. Sharp.\nWeight: 1.0", "New.", new[] { "A blade.", "A blade. Sharp." }, "New.\nWeight: 1.0")]
        [InlineData("Weight: 1.0", "New.", new[] { "" }, "New.\n\nWeight: 1.0")]
        [InlineData("Old text\nWeight: 1.0", "", new[] { "", "Old text" }, "Weight: 1.0")]
        [InlineData("Other layout", "New.", new[] { "A blade." }, "Other layout")]
        public void TooltipDescriptionIsReplacedAndTheStatsKept(string body, string replacement, string[] originals, string expected)
        {
            Assert.Equal(expected, PersonalizedText.ReplaceDescription(body, replacement, originals));
        }

        /// <summary>
        /// The leading name on the first line is swapped and any stack count after it is kept; the
        /// longest known name wins. When no known name matches, the whole first line becomes the
        /// new name.
        /// </summary>
        [Theory]
        [InlineData("Bronze sword x2\n[E] Pick up", new[] { "Bronze", "Bronze sword" }, "Oathkeeper x2\n[E] Pick up")]
        [InlineData("Strange\n[E] Pick up", new[] { "Bronze sword" }, "Oathkeeper\n[E] Pick up")]
        public void HoverNameReplacesTheFirstLineName(string body, string[] names, string expected)
        {
            Assert.Equal(expected, PersonalizedText.ReplaceHoverName(body, "Oathkeeper", names));
        }

        /// <summary>
        /// Newlines pass only when allowed. Markup tags, tabs, null and text longer than max are
        /// rejected. The error is null exactly when the text is valid.
        /// </summary>
        [Theory]
        [InlineData("Oathkeeper", 40, false, true)]
        [InlineData("Two\nlines", 250, true, true)]
        [InlineData("Two\nlines", 40, false, false)]
        [InlineData("<b>bold</b>", 40, false, false)]
        [InlineData("tab\there", 250, true, false)]
        [InlineData("toolong", 6, false, false)]
        [InlineData(null, 40, false, false)]
        public void TypedTextIsValidated(string input, int max, bool allowNewlines, bool valid)
        {
            Assert.Equal(valid, ItemText.Validate(input, max, allowNewlines, out string error));
            Assert.Equal(valid, error == null);
        }
    }
}
