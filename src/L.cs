/*
 * Chooses English or Russian UI text, translates vanilla $ tokens through Jotunn, and derives an
 * item's original name and description from its shared data.
 */
namespace SelnoVan.ValheimNamekeeper;

internal static class L {
  internal static bool Ru {
    get {
      string selected = null;
      // Any failure while querying the game's language leaves selected null, and UiLanguagePolicy
      // decides from the config value alone.
      try { if (Localization.instance != null) selected = Localization.instance.GetSelectedLanguage(); }
      catch (System.Exception) { }
      return UiLanguagePolicy.UseRussian(NamekeeperPlugin.Language?.Value, selected);
    }
  }

  internal static string T(string en, string ru) => Ru ? ru : en;

  internal static string Vanilla(string token) {
    // Text not starting with "$" is returned unchanged, with null becoming "". A failed or null
    // translation falls back to the token itself.
    if (string.IsNullOrEmpty(token) || !token.StartsWith("$", System.StringComparison.Ordinal)) return token ?? "";
    try { return Jotunn.Managers.LocalizationManager.Instance.TryTranslate(token) ?? token; }
    catch (System.Exception) { return token; }
  }

  internal static string Name(ItemDrop.ItemData item) => item is null ? "" : ItemText.GetName(item);
  internal static string OriginalName(ItemDrop.ItemData item) => item?.m_shared != null ? Vanilla(item.m_shared.m_name) : "";
  internal static string OriginalDescription(ItemDrop.ItemData item) => item?.m_shared != null ? Vanilla(item.m_shared.m_description) : "";
}
