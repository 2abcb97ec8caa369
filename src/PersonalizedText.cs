/*
 * Keeps a custom name and description for an item in a string dictionary and works out which text
 * to show. Resolve uses the stored text if there is one. Otherwise an explicit reset flag yields
 * the original. Otherwise it falls back to a value under the Nexus keys, and finally to the
 * original. Apply writes either the text or the reset flag, Changes predicts whether Apply would
 * alter what Resolve shows, and the two Replace helpers swap the displayed prefix inside a longer
 * text.
 */
using System;
using System.Collections.Generic;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class PersonalizedText
    {
        /// <summary>
        /// The reset keys hold "1" as a flag. While the flag is set, Resolve returns the original
        /// and ignores the Nexus keys.
        /// </summary>
        internal const string NameKey = "com.selnovan.namekeeper.name";
        internal const string DescriptionKey = "com.selnovan.namekeeper.description";
        internal const string ResetNameKey = "com.selnovan.namekeeper.original-name";
        internal const string ResetDescriptionKey = "com.selnovan.namekeeper.original-description";
        internal const string NexusNameKey = "com.selnovan.valheimnexus.itemname.v1";
        internal const string NexusDescriptionKey = "com.selnovan.valheimnexus.itemdescription.v1";

        internal static string Read(IDictionary<string, string> data, string key)
        {
            return data != null && data.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// A description counts as owned when its key exists, even with an empty string. A name
        /// counts only when its text is non-empty. A reset flag of "1" counts for both.
        /// </summary>
        internal static bool Owns(IDictionary<string, string> data, bool description)
        {
            return description ?
                Read(data, DescriptionKey) != null || Read(data, ResetDescriptionKey) == "1" :
                !string.IsNullOrEmpty(Read(data, NameKey)) || Read(data, ResetNameKey) == "1";
        }

        /// <summary>
        /// Example: name "" and Nexus name "Blade" give "Blade", because an empty name is skipped.
        /// Adding reset "1" gives the original instead.
        /// </summary>
        internal static string Resolve(IDictionary<string, string> data,
            string original, bool description)
        {
            string key = description ? DescriptionKey : NameKey;
            string resetKey = description ? ResetDescriptionKey : ResetNameKey;
            string value = Read(data, key);
            if (description ? value != null : !string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (Read(data, resetKey) == "1")
            {
                return original;
            }
            string nexusKey = description ? NexusDescriptionKey : NexusNameKey;
            string nexus = Read(data, nexusKey);
            return string.IsNullOrEmpty(nexus) ? original : nexus;
        }

        /// <summary>
        /// For a reset, this is true when text is stored or the shown text still differs from the
        /// original, for example through a Nexus value. Otherwise it compares the new text with the
        /// resolved text ordinally.
        /// </summary>
        internal static bool Changes(IDictionary<string, string> data,
            string original, string text, bool reset, bool description)
        {
            return reset ?
                Read(data, description ? DescriptionKey : NameKey) != null ||
                    !string.Equals(Resolve(data, original, description), original, StringComparison.Ordinal) :
                !string.Equals(text, Resolve(data, original, description), StringComparison.Ordinal);
        }

        internal static void Apply(IDictionary<string, string> data,
            string original, string text, bool reset, bool description)
        {
            string key = description ? DescriptionKey : NameKey;
            string resetKey = description ? ResetDescriptionKey : ResetNameKey;
            // Text equal to the original is stored as a reset, so the Nexus value stops showing
            // through. The data argument must not be null.
            if (reset || string.Equals(text, original, StringComparison.Ordinal))
            {
                data.Remove(key);
                data[resetKey] = "1";
            }
            else
            {
                data[key] = text;
                data.Remove(resetKey);
            }
        }

        /// <summary>
        /// Replaces the longest entry of originals that the body starts with and keeps the rest.
        /// Example: body "Old\nStats", originals {"Old"} and replacement "New" give "New\nStats".
        /// </summary>
        internal static string ReplaceDescription(string body, string replacement,
            params string[] originals)
        {
            string matched = null;
            foreach (string original in originals)
            {
                if (string.IsNullOrEmpty(original) || !body.StartsWith(original, StringComparison.Ordinal))
                {
                    continue;
                }
                if (matched == null || original.Length > matched.Length)
                {
                    matched = original;
                }
            }
            if (matched != null)
            {
                string suffix = body.Substring(matched.Length);
                // An empty first original acts specially. A match with an empty replacement drops
                // one leading newline. With no match, a non-empty replacement is prepended,
                // separated by a blank line.
                if (string.IsNullOrEmpty(originals[0]) && replacement.Length == 0 &&
                    suffix.StartsWith("\n", StringComparison.Ordinal))
                {
                    suffix = suffix.Substring(1);
                }
                return replacement + suffix;
            }
            return originals.Length > 0 && string.IsNullOrEmpty(originals[0]) &&
                replacement.Length > 0 ? replacement + "\n\n" + body : body;
        }

        /// <summary>
        /// Only the first line is examined. Example: "Sword (x2)\nTake" with names {"Sword"} and
        /// replacement "Edge" gives "Edge (x2)\nTake". With no match, the whole first line becomes
        /// "Edge".
        /// </summary>
        internal static string ReplaceHoverName(string body, string replacement,
            params string[] names)
        {
            int newline = body.IndexOf('\n');
            string line = newline < 0 ? body : body.Substring(0, newline);
            string matched = null;
            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name) || !line.StartsWith(name, StringComparison.Ordinal)) continue;
                if (matched == null || name.Length > matched.Length) matched = name;
            }
            string suffix = matched == null ? "" : line.Substring(matched.Length);
            return replacement + suffix + (newline < 0 ? "" : body.Substring(newline));
        }
    }
}
