/*
 * Shows player-chosen item names and descriptions in the game's text by patching it with Harmony.
 * The data lives in each item's m_customData, handled through PersonalizedText, with the localized
 * vanilla text from L as the baseline. Ground hover name and text, the static ItemData.GetTooltip
 * overloads and InventoryGrid.CreateItemTooltip each get a postfix. Each postfix runs at
 * Priority.Last and after the NexusPatchOwner patch, so it sees and overrides earlier rewrites.
 * Separately, while NamekeeperInputState.ShopOpen is set, the local player's TakeInput is skipped.
 */
using System.Linq;
using HarmonyLib;

namespace SelnoVan.ValheimNamekeeper;

internal static class ItemText {
  internal const string NexusPatchOwner = "com.selnovan.valheimspawner.InputGuard";
  /// <summary>
  /// The trailing bool selects the field in PersonalizedText: false for the name, true for the
  /// description, here and in the wrappers below.
  /// </summary>
  internal static bool OwnsName(ItemDrop.ItemData item) => PersonalizedText.Owns(item?.m_customData, false);
  internal static bool OwnsDescription(ItemDrop.ItemData item) => PersonalizedText.Owns(item?.m_customData, true);
  internal static string GetName(ItemDrop.ItemData item) => PersonalizedText.Resolve(item?.m_customData, L.OriginalName(item), false);
  internal static string GetDescription(ItemDrop.ItemData item) => PersonalizedText.Resolve(item?.m_customData, L.OriginalDescription(item), true);
  internal static bool NameChanges(ItemDrop.ItemData item, string text, bool reset) => PersonalizedText.Changes(item?.m_customData, L.OriginalName(item), text, reset, false);
  internal static bool DescriptionChanges(ItemDrop.ItemData item, string text, bool reset) => PersonalizedText.Changes(item?.m_customData, L.OriginalDescription(item), text, reset, true);

  /// <summary>
  /// Rejects null input, input longer than max, '&lt;' and '&gt;', and any control character. A
  /// string like "a\tb" fails because tab is a control character. "One\nTwo" passes only when
  /// allowNewlines is true; '\r' is never exempt.
  /// </summary>
  internal static bool Validate(string input, int max, bool allowNewlines, out string error) {
    error = null;
    if (input == null || input.Length > max) { error = L.T("Text is too long.", "Текст слишком длинный."); return false; }
    foreach (char c in input) if (c is '<' or '>' || (char.IsControl(c) && !(allowNewlines && c == '\n'))) {
      error = L.T("Control characters and rich-text tags are not allowed.",
        "Управляющие символы и теги форматирования запрещены.");
      return false;
    }
    return true;
  }

  /// <summary>
  /// item must be non-null, because it is dereferenced directly. The dictionary is created first so
  /// PersonalizedText.Apply always has a map to write into. A field is touched only when its change
  /// flag is set, and its reset flag is passed along with it.
  /// </summary>
  internal static void Apply(ItemDrop.ItemData item, string name, string description, bool changeName, bool changeDescription, bool resetName, bool resetDescription) {
    item.m_customData ??= new System.Collections.Generic.Dictionary<string,string>();
    if (changeName) PersonalizedText.Apply(item.m_customData, L.OriginalName(item), name, resetName, false);
    if (changeDescription) PersonalizedText.Apply(item.m_customData, L.OriginalDescription(item), description, resetDescription, true);
  }
}

[HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverName))]
internal static class GroundItemHoverNamePatch {
  /// <summary>
  /// Last priority plus HarmonyAfter puts this postfix after the other rewrites, so the
  /// personalized name is the value that sticks.
  /// </summary>
  [HarmonyPriority(Priority.Last), HarmonyAfter(ItemText.NexusPatchOwner)]
  static void Postfix(ItemDrop __instance, ref string __result) {
    // Items without a stored name keep whatever earlier code produced.
    if (__instance != null && ItemText.OwnsName(__instance.m_itemData)) __result = ItemText.GetName(__instance.m_itemData);
  }
}

[HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
internal static class GroundItemHoverTextPatch {
  [HarmonyPriority(Priority.Last), HarmonyAfter(ItemText.NexusPatchOwner)]
  static void Postfix(ItemDrop __instance, ref string __result) {
    var item = __instance?.m_itemData;
    // An empty hover text has nothing to substitute into, so it is left alone.
    if (!ItemText.OwnsName(item) || string.IsNullOrEmpty(__result)) return;
    // Several candidate forms are offered because earlier code may have inserted any of them: the
    // custom name, the value under NexusNameKey, the localized vanilla name, or the raw $ token.
    __result = PersonalizedText.ReplaceHoverName(__result, ItemText.GetName(item), new[] { ItemText.GetName(item),
      PersonalizedText.Read(item.m_customData, PersonalizedText.NexusNameKey), L.OriginalName(item), item.m_shared?.m_name });
  }
}

[HarmonyPatch]
internal static class ItemTooltipDescriptionPatch {
  static bool s_warned;

  /// <summary>
  /// Picks every declared static GetTooltip that returns string and takes ItemData first, so all
  /// matching overloads get the same postfix. That is why the postfix reads __args instead of named
  /// parameters.
  /// </summary>
  static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods() =>
    AccessTools.GetDeclaredMethods(typeof(ItemDrop.ItemData)).Where(m =>
      m.Name == "GetTooltip" && m.ReturnType == typeof(string) && m.IsStatic &&
      m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(ItemDrop.ItemData));

  [HarmonyPriority(Priority.Last), HarmonyAfter(ItemText.NexusPatchOwner)]
  static void Postfix(object[] __args, ref string __result) {
    if (__args == null || __args.Length == 0 || __args[0] is not ItemDrop.ItemData item ||
        !ItemText.OwnsDescription(item) || string.IsNullOrEmpty(__result)) return;
    string description = ItemText.GetDescription(item);
    string next = PersonalizedText.ReplaceDescription(__result, description, new[] { item.m_shared?.m_description,
      L.OriginalDescription(item), PersonalizedText.Read(item.m_customData, PersonalizedText.NexusDescriptionKey) });
    // Warns only when the substitution changed nothing and the result does not already begin with
    // the custom description. s_warned limits this to one warning per process.
    if (!s_warned && next == __result && !__result.StartsWith(description, System.StringComparison.Ordinal)) {
      s_warned = true;
      NamekeeperPlugin.Log?.LogWarning("Namekeeper: unknown tooltip description layout; preserved other-mod text and stats.");
    }
    __result = next;
  }
}

[HarmonyPatch]
internal static class InventoryTooltipTitlePatch {
  static bool s_warned, s_loggedUpdate;

  /// <summary>
  /// The second parameter is matched by type name "UITooltip" rather than by a type reference.
  /// Throwing when no match exists keeps the patch from being silently applied to nothing.
  /// </summary>
  static System.Reflection.MethodBase TargetMethod() {
    var m = AccessTools.GetDeclaredMethods(typeof(InventoryGrid)).FirstOrDefault(m =>
      m.Name == "CreateItemTooltip" && !m.IsStatic && m.GetParameters().Length == 2 &&
      m.GetParameters()[0].ParameterType == typeof(ItemDrop.ItemData) && m.GetParameters()[1].ParameterType.Name == "UITooltip");
    if (m == null) throw new System.MissingMethodException("InventoryGrid.CreateItemTooltip(ItemData, UITooltip)");
    NamekeeperPlugin.Log?.LogInfo("Namekeeper: patch inventory tooltip titles after CreateItemTooltip (UITooltip.Set)");
    return m;
  }

  [HarmonyPriority(Priority.Last), HarmonyAfter(ItemText.NexusPatchOwner)]
  static void Postfix(object[] __args) {
    if (__args == null || __args.Length < 2 || __args[0] is not ItemDrop.ItemData item || !ItemText.OwnsName(item)) return;
    // Failures from SetTitle are caught and not rethrown, so tooltip creation still finishes. Only
    // the first failure is logged.
    try {
      TooltipTitleUpdater.SetTitle(__args[1], ItemText.GetName(item));
      if (!s_loggedUpdate) {
        s_loggedUpdate = true;
        NamekeeperPlugin.Log?.LogInfo("Namekeeper: customized InventoryGrid tooltip refreshed through UITooltip.Set.");
      }
    } catch (System.Exception ex) {
      if (s_warned) return;
      s_warned = true;
      NamekeeperPlugin.Log?.LogWarning("Namekeeper inventory tooltip refresh failed: " + ex);
    }
  }
}

[HarmonyPatch(typeof(Player), nameof(Player.TakeInput))]
internal static class BlockGameplayWhenShopOpen {
  static bool Prefix(Player __instance, ref bool __result) {
    // Returning false skips the original TakeInput, and __result = false reports no input. This
    // applies only to the local player while the shop is open.
    if (__instance == Player.m_localPlayer && NamekeeperInputState.ShopOpen) { __result = false; return false; }
    return true;
  }
}
