// Stand-in for Jotunn's SynchronizationManager (Jotunn.Managers): knows the config files with
// server-synchronized (admin-only) entries and raises OnConfigurationSynchronized. The example host
// plays the server: ApplySynced sets one synced entry as a sync from the server would (in memory,
// the local .cfg file is not rewritten) and then raises the event. A client joining a server gets
// the server's synced values over the connection (the stand-in server of a --client run reads them
// from its own install, ./server/BepInEx/config/<file>, falling back to the values loaded here).
using System;
using System.Collections.Generic;
using System.IO;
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
                Set(file, entry, value);
                Raise(false, new[] { file.Owner?.GUID });
                return;
            }
            throw new ArgumentException("no server-synchronized config entry " + name);
        }

        private static void Set(ConfigFile file, ConfigEntryBase entry, string value)
        {
            bool saveOnSet = file.SaveOnConfigSet;
            file.SaveOnConfigSet = false;
            try { entry.SetSerializedValue(value ?? ""); }
            finally { file.SaveOnConfigSet = saveOnSet; }
            Main.Logger.LogInfo("Synced configuration " + entry.Definition + " = " + entry.GetSerializedValue());
        }

        private const string ConfigSyncRpc = "JotunnConfigSync";

        /// <summary>Where Jotunn hooks a new connection: the client side listens for the server's values.</summary>
        internal static void ListenOn(ZRpc serverRpc)
        {
            serverRpc.Register<ZPackage>(ConfigSyncRpc, RPC_ConfigSync);
        }

        /// <summary>Server side, once a client's handshake is done: every synced setting (section, key, value).</summary>
        internal static void SendTo(ZRpc clientRpc)
        {
            var values = new List<string[]>();
            foreach (ConfigFile file in SyncedFiles)
            {
                string own = Path.Combine("server", "BepInEx", "config", Path.GetFileName(file.ConfigFilePath));
                ConfigFile server = File.Exists(own) ? new ConfigFile(own, false, null) : null;
                foreach (ConfigEntryBase entry in file.Entries.Where(IsSynced))
                {
                    string value = server != null && server.TryGetStored(entry.Definition, out string stored) ? stored : entry.GetSerializedValue();
                    values.Add(new[] { entry.Definition.Section, entry.Definition.Key, value });
                }
            }
            ZPackage pkg = new ZPackage();
            pkg.Write(values.Count);
            foreach (string[] value in values) foreach (string part in value) pkg.Write(part);
            clientRpc.Invoke(ConfigSyncRpc, pkg);
        }

        private static void RPC_ConfigSync(ZRpc rpc, ZPackage pkg)
        {
            var guids = new List<string>();
            for (int count = pkg.ReadInt(); count > 0; count--)
            {
                var definition = new ConfigDefinition(pkg.ReadString(), pkg.ReadString());
                string value = pkg.ReadString();
                foreach (ConfigFile file in SyncedFiles)
                {
                    ConfigEntryBase entry = file.Entries.FirstOrDefault(e => IsSynced(e) && e.Definition.Equals(definition));
                    if (entry == null) continue;
                    if (entry.GetSerializedValue() != value) Set(file, entry, value);
                    guids.Add(file.Owner?.GUID);
                }
            }
            Main.Logger.LogInfo("Received the server's synchronized configuration");
            Raise(true, guids.Distinct());
        }

        private static void Raise(bool initial, IEnumerable<string> guids)
        {
            var args = new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial };
            foreach (string guid in guids) if (guid != null) args.UpdatedPluginGUIDs.Add(guid);
            SafeInvoke.Each(OnConfigurationSynchronized, nameof(OnConfigurationSynchronized), Instance, args);
        }
    }
}
