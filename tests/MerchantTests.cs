/*
 * Runs the host to the first shop's merchant and checks her greeting line, greeting sound and the
 * hover prompt offering personalization.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Namekeeper.Tests
{
    public class MerchantTests
    {
        [Fact]
        public void MerchantGreetsAndOffersHerService()
        {
            string output = new Host().Run("goto SN_Namekeeper_Meadows_01;wait 2;goto NamekeeperMerchant;hover");
            Assert.Matches(new Regex(@"\[NPC NamekeeperMerchant\] (Welcome, traveller\. What tale have you brought me\?|Come closer\. Even an old axe deserves a fine name\.)"), output);
            Assert.Contains("[sound] sfx_hildir_greet_", output);
            // Carriage returns are removed so the match holds on either line ending.
            Assert.Contains("<b>Namekeeper</b></color>\n[<color=#EFC36B><b>E</b></color>] Personalize item", output.Replace("\r", ""));
        }
    }
}
