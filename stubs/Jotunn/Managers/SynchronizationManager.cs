// Stand-in for Jotunn's SynchronizationManager (Jotunn.Managers): knows the config files with
// server-synchronized (admin-only) entries and raises OnConfigurationSynchronized. The example host
// plays the server: ApplySynced sets one synced entry as a sync from the server would (in memory,
// the local .cfg file is not rewritten) and then raises the event.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Configs;

namespace Jotunn.Managers
{
    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }
        public HashSet<string> UpdatedPluginGUIDs { get; set; } = new HashSet<string>();
    }

    public class SynchronizationManager
    {
        private static readonly List<ConfigFile> SyncedFiles = new List<ConfigFile>();

        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        public static SynchronizationManager Instance { get; } = new SynchronizationManager();

        internal static void Track(ConfigFile file)
        {
            if (!SyncedFiles.Contains(file)) SyncedFiles.Add(file);
        }

        internal static bool IsSynced(ConfigEntryBase entry) =>
            entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(a => a.IsAdminOnly);

        /// <summary>Host-facing: a server sync delivers "Section.Key" = value; raises the event after.</summary>
        public static void ApplySynced(string sectionDotKey, string value)
        {
            if (string.IsNullOrWhiteSpace(sectionDotKey)) throw new ArgumentException("sync needs SECTION.KEY=VALUE");
            string name = sectionDotKey.Trim();
            int dot = name.LastIndexOf('.');
            if (dot <= 0 || dot == name.Length - 1) throw new ArgumentException("sync needs SECTION.KEY=VALUE, got " + name);
            string section = name.Substring(0, dot), key = name.Substring(dot + 1);
            foreach (ConfigFile file in SyncedFiles)
            {
                ConfigEntryBase entry = file.Entries.FirstOrDefault(e => IsSynced(e) &&
                    string.Equals(e.Definition.Section, section, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(e.Definition.Key, key, StringComparison.OrdinalIgnoreCase));
                if (entry == null) continue;
                bool saveOnSet = file.SaveOnConfigSet;
                file.SaveOnConfigSet = false;
                try { entry.SetSerializedValue(value ?? ""); }
                finally { file.SaveOnConfigSet = saveOnSet; }
                Main.Logger.LogInfo("Synced configuration " + entry.Definition + " = " + entry.GetSerializedValue());
                Raise(false, new[] { file.Owner?.GUID });
                return;
            }
            throw new ArgumentException("no server-synchronized config entry " + name);
        }

        /// <summary>Host-facing: raises OnConfigurationSynchronized for every plugin with synced entries.</summary>
        public static void InvokeOnConfigurationSynchronized(bool initial)
        {
            Raise(initial, SyncedFiles.Select(f => f.Owner?.GUID));
        }

        private static void Raise(bool initial, IEnumerable<string> guids)
        {
            var args = new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial };
            foreach (string guid in guids) if (guid != null) args.UpdatedPluginGUIDs.Add(guid);
            SafeInvoke.Each(OnConfigurationSynchronized, nameof(OnConfigurationSynchronized), Instance, args);
        }
    }
}
