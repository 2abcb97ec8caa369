// Stand-in for Jotunn's LocalizationManager (Jotunn.Managers): holds the mods' translations and puts
// the words of the game's selected language into the game's Localization (English for keys the
// language lacks), again whenever the game's language changes. TryTranslate resolves "$key" tokens
// through the game's Localization.
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        private static LocalizationManager _instance;
        private readonly List<CustomLocalization> _localizations = new List<CustomLocalization>();
        private bool _subscribed;

        public static LocalizationManager Instance => _instance ??= new LocalizationManager();

        // The localization of the mod that asks; the stand-in hosts one mod, so there is one.
        public CustomLocalization GetLocalization()
        {
            if (_localizations.Count == 0) _localizations.Add(new CustomLocalization());
            return _localizations[0];
        }

        public string TryTranslate(string word)
        {
            if (string.IsNullOrEmpty(word)) return word;
            string token = word.StartsWith("$") ? word : "$" + word;
            return Localization.instance.Localize(token);
        }

        internal void PushToGame()
        {
            if (!_subscribed)
            {
                _subscribed = true;
                Localization.OnLanguageChange += PushToGame;
            }
            Localization game = Localization.instance;
            string language = game.GetSelectedLanguage();
            foreach (CustomLocalization localization in _localizations)
            {
                foreach (string key in localization.Keys())
                {
                    if (localization.TryTranslate(language, key, out string text) || localization.TryTranslate("English", key, out text))
                    {
                        game.AddWord(key, text);
                    }
                }
            }
        }
    }
}
