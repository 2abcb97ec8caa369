// Stand-in for Jotunn's CustomLocalization (Jotunn.Entities): a mod's translations, by language then
// key (keys without the "$"). New words of the game's selected language reach the game at once.
using System.Collections.Generic;
using Jotunn.Managers;

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (string.IsNullOrEmpty(language) || translations == null) return;
            if (!_languages.TryGetValue(language, out Dictionary<string, string> words))
            {
                words = new Dictionary<string, string>();
                _languages[language] = words;
            }
            foreach (KeyValuePair<string, string> pair in translations)
            {
                if (!string.IsNullOrEmpty(pair.Key)) words[pair.Key.TrimStart('$')] = pair.Value;
            }
            LocalizationManager.Instance.PushToGame();
        }

        public bool TryTranslate(string language, string key, out string text)
        {
            text = null;
            return language != null && _languages.TryGetValue(language, out Dictionary<string, string> words) && words.TryGetValue(key.TrimStart('$'), out text);
        }

        internal IEnumerable<string> Keys()
        {
            var keys = new HashSet<string>();
            foreach (Dictionary<string, string> words in _languages.Values) keys.UnionWith(words.Keys);
            return keys;
        }
    }
}
