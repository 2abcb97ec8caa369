/*
 * Runs one scripted session through Host.Run in which a bronze sword is renamed and given a
 * description at the merchant, then checks the transcript for the charge, confirmation, sparkles
 * and updated inventory.
 */
using Xunit;

namespace Namekeeper.Tests
{
    public class ShopWindowTests
    {
        [Fact]
        public void RenamingAndRedescribingABronzeSwordCostsFiftyCoins()
        {
            // Starting with 60 coins and paying the 50-coin total leaves the Coins x10 stack
            // asserted last.
            string output = new Host().Run("give SwordBronze;give Coins 60;goto SN_Namekeeper_Meadows_01;wait 2;goto NamekeeperMerchant;use;"
                + "click Bronze sword;type name Sunfang;type description Forged at dawn.;ui;click CONFIRM AND PAY;inventory");
            Assert.Contains("text: Total: 50 coins", output);
            Assert.Contains("Personalization complete.", output);
            Assert.Contains("[particles] 35 at NamekeeperGoldSparkles", output);
            Assert.Contains("Sunfang x1: Forged at dawn. | Weight", output);
            Assert.Contains("Coins x10:", output);
        }
    }
}
