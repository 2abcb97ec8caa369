// Stand-in for BepInEx's ConfigDefinition and ConfigDescription (BepInEx.Configuration): the
// section/key of a setting, and its description, acceptable values and tags.
using System;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            if (string.IsNullOrWhiteSpace(section) || string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Section and key must not be empty");
            }
            foreach (char c in section + key)
            {
                if (c == '=' || c == '\n' || c == '\r' || c == '[' || c == ']' || c == '"' || c == '\'')
                {
                    throw new ArgumentException("Invalid character in config section or key: " + section + "." + key);
                }
            }
            // In this stub, leading and trailing whitespace is trimmed off. BepInEx instead throws
            // ArgumentException for a section or key with whitespace at either end.
            Section = section.Trim();
            Key = key.Trim();
        }

        public bool Equals(ConfigDefinition other) =>
            other != null && string.Equals(Section, other.Section, StringComparison.Ordinal) && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            // A null description becomes an empty string in this stub, whereas BepInEx throws
            // ArgumentNullException.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? Array.Empty<object>();
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }
}
