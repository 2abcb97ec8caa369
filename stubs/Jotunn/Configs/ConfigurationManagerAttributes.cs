// Stand-in for Jotunn's ConfigurationManagerAttributes (Jotunn.Configs): tags put on a config entry;
// IsAdminOnly marks it as set by the server and synchronized to clients.
namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly { get; set; }
    }
}
