// Stand-in for BepInEx's ConfigFile (BepInEx.Configuration): an INI-like .cfg file ([Section],
// "#" comment lines, "Key = Value"). The file is read when opened, a value found in it wins over the
// default when the setting is bound, and Save writes every bound setting plus the orphaned ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        private readonly object _ioLock = new object();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphaned = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _owner;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        // The stand-in's own view of the bound settings (Jotunn's synchronization looks them up here).
        internal IEnumerable<ConfigEntryBase> Entries => _entries.Values;
        internal BepInPlugin Owner => _owner;
        internal bool TryGetStored(ConfigDefinition definition, out string value) => _orphaned.TryGetValue(definition, out value);

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definition = new ConfigDefinition(section, key);
            lock (_ioLock)
            {
                if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
                {
                    if (existing is ConfigEntry<T> same) return same;
                    throw new InvalidOperationException("The setting " + definition + " is already bound with type " + existing.SettingType.Name);
                }
                var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                _entries[definition] = entry;
                if (_orphaned.TryGetValue(definition, out string stored))
                {
                    _orphaned.Remove(definition);
                    bool saveOnSet = SaveOnConfigSet;
                    SaveOnConfigSet = false;
                    try { entry.SetSerializedValue(stored); }
                    finally { SaveOnConfigSet = saveOnSet; }
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        public void Reload()
        {
            lock (_ioLock)
            {
                _orphaned.Clear();
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int split = line.IndexOf('=');
                    if (split <= 0 || section.Length == 0) continue;
                    var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                    string value = line.Substring(split + 1).Trim();
                    if (_entries.TryGetValue(definition, out ConfigEntryBase entry))
                    {
                        bool saveOnSet = SaveOnConfigSet;
                        SaveOnConfigSet = false;
                        try { entry.SetSerializedValue(value); }
                        finally { SaveOnConfigSet = saveOnSet; }
                    }
                    else
                    {
                        _orphaned[definition] = value;
                    }
                }
            }
        }

        public void Save()
        {
            lock (_ioLock)
            {
                string directory = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                using (var writer = new StreamWriter(ConfigFilePath, false, new System.Text.UTF8Encoding(false)))
                {
                    if (_owner != null)
                    {
                        writer.WriteLine("## Settings file was created by plugin " + _owner.Name + " v" + _owner.Version);
                        writer.WriteLine("## Plugin GUID: " + _owner.GUID);
                        writer.WriteLine();
                    }
                    var all = _entries.Keys.Select(d => (d, (ConfigEntryBase)_entries[d], (string)null))
                        .Concat(_orphaned.Select(o => (o.Key, (ConfigEntryBase)null, o.Value)));
                    foreach (var section in all.GroupBy(x => x.Item1.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                    {
                        writer.WriteLine("[" + section.Key + "]");
                        writer.WriteLine();
                        foreach (var (definition, entry, orphanValue) in section.OrderBy(x => x.Item1.Key, StringComparer.Ordinal))
                        {
                            if (entry != null)
                            {
                                entry.WriteDescription(writer);
                                writer.WriteLine(definition.Key + " = " + entry.GetSerializedValue());
                            }
                            else
                            {
                                writer.WriteLine(definition.Key + " = " + orphanValue);
                            }
                            writer.WriteLine();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Here a change only leads to a save when SaveOnConfigSet is on; BepInEx's ConfigFile also
        /// raises its own SettingChanged event at this point, and this stub has no such event.
        /// </summary>
        internal void OnSettingChanged(object sender, ConfigEntryBase entry)
        {
            if (SaveOnConfigSet) Save();
        }
    }
}
