// Stand-in for Jotunn's ConfigFile extensions (Jotunn.Extensions): BindConfig binds a setting and,
// when synced, tags it admin-only so SynchronizationManager treats it as server-synchronized.
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;

namespace Jotunn.Extensions
{
    public static class ConfigFileExtensions
    {
        public static ConfigEntry<T> BindConfig<T>(this ConfigFile configFile, string section, string key, T defaultValue, string description,
            bool synced = true, AcceptableValueBase acceptableValues = null)
        {
            var attributes = new ConfigurationManagerAttributes { IsAdminOnly = synced };
            ConfigEntry<T> entry = configFile.Bind(section, key, defaultValue, new ConfigDescription(description, acceptableValues, attributes));
            if (synced) SynchronizationManager.Track(configFile);
            return entry;
        }
    }
}
