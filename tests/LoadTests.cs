/*
 * Starts the example host with chosen configs and checks the startup line, the config migrations
 * and the absence of errors, once as a normal game and once as a dedicated server.
 */
using System.IO;
using Xunit;

namespace Namekeeper.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadMigratesTheOldPriceAndStartsWithoutErrors()
        {
            var host = new Host();
            host.WriteConfig("[Services]\n\nNamePrice = 50\n\n[UI]\n\nLanguage = English\n");
            string output = host.Run("");
            Assert.Contains("SelnoVan Valheim Namekeeper 0.4.8 initialized (headless=False)", output);
            Assert.DoesNotContain("Error", output);
            string config = File.ReadAllText(host.ConfigPath);
            // Loading rewrote the old NamePrice of 50 to 25 and the Language English to Auto.
            Assert.Contains("NamePrice = 25", config);
            Assert.Contains("Language = Auto", config);

            // The markers are set now: a price the admin puts back to 50 stays.
            File.WriteAllText(host.ConfigPath, config.Replace("NamePrice = 25", "NamePrice = 50"));
            host.Run("");
            Assert.Contains("NamePrice = 50", File.ReadAllText(host.ConfigPath));
        }

        [Fact]
        public void DedicatedServerLoadsHeadlessWithoutTheConsoleCommand()
        {
            string output = new Host().Run("console namekeeper_map", "--dedicated");
            Assert.Contains("SelnoVan Valheim Namekeeper 0.4.8 initialized (headless=True)", output);
            // In headless mode no console command is registered, so the host reports
            // namekeeper_map as unknown.
            Assert.Contains("Unknown command namekeeper_map", output);
            Assert.DoesNotContain("Error", output);
        }
    }
}
