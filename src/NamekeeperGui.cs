/*
 * Runs the merchant's personalization window. Open checks that the shop can serve, saves the
 * cursor state, blocks gameplay input and shows the HUD. Tick runs each frame while the window is
 * open: it closes the window on death, distance, a lost roof or Escape, and refreshes the HUD at
 * most every quarter second. The HUD calls back through the Set, Toggle and Select methods to edit
 * the draft texts. Commit re-checks everything, then charges coins and applies the text in one
 * transaction. Close restores the saved cursor unless other input blocks remain, and keeps
 * gameplay input suppressed for a moment afterward.
 */
using BepInEx.Logging;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Reflection;
using UInput = UnityEngine.Input;
using UnityEngine;
using UKeyCode = UnityEngine.KeyCode;

namespace SelnoVan.ValheimNamekeeper;

internal sealed class NamekeeperGui : IDisposable
{
    private ShopState _shop;
    private NativeHud _hud;
    private bool _open, _submitting, _inputBlocked, _cursorSaved;
    private CursorLockMode _oldLock;
    private bool _oldVisible;
    private float _suppressInputUntil, _lastSubmit, _nextRefresh;
    /// <summary>
    /// Read by reflection as a static int count of other input blocks. If the field is missing or
    /// is not an int, HasOtherInputRequests reports false.
    /// </summary>
    private static readonly FieldInfo OtherInputRequests = typeof(GUIManager).GetField("InputBlockRequests", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

    internal string NameDraft { get; private set; } = "";
    internal string DescriptionDraft { get; private set; } = "";
    internal string Filter { get; private set; } = "";
    internal string Notice { get; private set; } = "";
    internal ItemDrop.ItemData SelectedItem { get; private set; }
    internal bool ResetName { get; private set; }
    internal bool ResetDescription { get; private set; }
    internal bool IsOpen => _open;
    /// <summary>
    /// Stays true for 0.16 s after Close, so the key press that closed the window is not also taken
    /// as gameplay input.
    /// </summary>
    internal bool InputSuppressed => _open || Time.unscaledTime < _suppressInputUntil;
    /// <summary>
    /// The draft is trimmed before comparing, matching the trimmed name that Commit applies.
    /// </summary>
    internal bool NameChanged => SelectedItem != null && ItemText.NameChanges(SelectedItem, NameDraft.Trim(), ResetName);
    internal bool DescriptionChanged => SelectedItem != null && ItemText.DescriptionChanges(SelectedItem, DescriptionDraft, ResetDescription);
    /// <summary>
    /// Each fee counts only when its field changes. For example, both fields changed at 25 and 25
    /// costs 50, and an unchanged item costs 0.
    /// </summary>
    internal int TotalCost => (NameChanged ? NamekeeperPlugin.NameFee.Value : 0) + (DescriptionChanged ? NamekeeperPlugin.DescriptionFee.Value : 0);
    internal int Coins => Player.m_localPlayer?.GetInventory()?.CountItems("$item_coins") ?? 0;
    internal bool CanSubmit => SelectedItem != null && !_submitting && (NameChanged || DescriptionChanged);

    internal void Open(ShopState shop)
    {
        if (shop == null || Player.m_localPlayer == null) return;
        // A shop that cannot serve gets a notice and the no-roof line and does not open. An
        // already open window is first closed silently, so cursor and input are restored before
        // they are saved again.
        if (!shop.CanServe(out var reason)) { Say(reason); Speak(shop, DialogueCue.NoRoof); return; }
        if (_open) Close(false);

        try
        {
            // The HUD is reused while it is alive and rebuilt otherwise.
            _hud = _hud != null && _hud.IsAlive ? _hud : new NativeHud(this);
            // The cursor state is saved before KeepCursor overrides it. _cursorSaved tells Close
            // that there is something to restore.
            _oldLock = Cursor.lockState; _oldVisible = Cursor.visible; _cursorSaved = true;
            _shop = shop; _open = true; _suppressInputUntil = 0; SelectedItem = null;
            Filter = Notice = DescriptionDraft = NameDraft = ""; ResetName = ResetDescription = false;
            SetGameplayInputBlocked(true);
            _hud.Show();
            KeepCursor();
            // EligibleItems runs with the filter just cleared, so the greeting depends only on
            // whether any unstackable single item is carried.
            Speak(shop, EligibleItems().Count == 0 ? DialogueCue.NoEligibleItems : DialogueCue.Greeting);
        }
        catch (Exception ex)
        {
            NamekeeperPlugin.Log?.LogError("Could not open native shop UI: " + ex);
            // Closing without a farewell undoes whatever part of the setup had already run.
            Close(false);
            Say(L.T("Could not open the shop. Check the log.", "Не удалось открыть лавку. Проверьте журнал."));
            Speak(shop, DialogueCue.Failure);
        }
    }

    /// <summary>
    /// Compared by reference, so only the window of that exact shop closes.
    /// </summary>
    internal void CloseIfShop(ShopState shop) { if (_shop == shop) Close(false); }
    internal void Close() => Close(true);

    private void Close(bool farewell)
    {
        // Captured before clearing, so the goodbye line can still reach the shop after the state
        // is reset.
        var previousShop = _shop; bool wasOpen = _open;
        _open = false; _shop = null; _suppressInputUntil = Time.unscaledTime + .16f; SelectedItem = null;
        // The restore runs in finally, so a throwing Hide cannot leave gameplay input blocked.
        try { _hud?.Hide(); }
        finally
        {
            SetGameplayInputBlocked(false);
            if (_cursorSaved)
            {
                // While other UI still holds an input block, the cursor stays free instead of
                // being locked back.
                if (HasOtherInputRequests()) KeepCursor();
                else { Cursor.visible = _oldVisible; Cursor.lockState = _oldLock; }
                _cursorSaved = false;
            }
        }
        // Only the public Close (Escape or the HUD) says goodbye. Forced closes pass false.
        if (wasOpen && farewell) Speak(previousShop, DialogueCue.Goodbye);
    }

    internal void Tick()
    {
        if (!_open) return;
        var player = Player.m_localPlayer;
        if (player == null || player.IsDead() || _shop == null || _hud == null || !_hud.IsAlive)
        { Close(false); return; }
        // Tick tolerates 5.5 m, while Commit refuses a purchase beyond 5 m.
        if (Vector3.Distance(player.transform.position, _shop.transform.position) > 5.5f) { Speak(_shop, DialogueCue.TooFar); Close(false); return; }
        if (!_shop.CanServe(out var reason)) { Speak(_shop, DialogueCue.NoRoof); Close(false); return; }
        // Reapplied every frame and again in LateTick, so the free cursor is asserted both before
        // and after other Update code runs.
        KeepCursor();
        if (UInput.GetKeyDown(UKeyCode.Escape)) { Close(); return; }
        // The item check and HUD refresh are throttled to once per 0.25 s of unscaled time, so
        // they keep running while game time is paused.
        if (Time.unscaledTime < _nextRefresh) return;
        _nextRefresh = Time.unscaledTime + .25f;
        try
        {
            // Checks identity, not equality. If the selected object is gone from the inventory,
            // the selection is cleared.
            if (SelectedItem != null && !HasItem(player.GetInventory(), SelectedItem))
            {
                SelectedItem = null; Say(L.T("Selected item is no longer in your inventory.", "Выбранного предмета больше нет в инвентаре.")); Speak(_shop, DialogueCue.ItemUnavailable);
            }
            _hud.Refresh();
        }
        catch (Exception ex) { NamekeeperPlugin.Log?.LogWarning("Shop UI refresh failed; closing safely: " + ex); Close(false); }
    }

    internal void LateTick() { if (_open) KeepCursor(); }
    private static bool HasOtherInputRequests()
    {
        try { return OtherInputRequests?.GetValue(null) is int count && count > 0; }
        catch { return false; }
    }
    private static void KeepCursor() { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

    private void SetGameplayInputBlocked(bool blocked)
    {
        // _inputBlocked changes only when BlockInput succeeds. A failed block is therefore retried
        // by the next call, and a failed unblock is not recorded as done.
        if (_inputBlocked == blocked) return;
        try { GUIManager.BlockInput(blocked); _inputBlocked = blocked; }
        catch (Exception ex) { NamekeeperPlugin.Log?.LogWarning("GUIManager.BlockInput failed: " + ex); }
    }

    internal List<ItemDrop.ItemData> EligibleItems()
    {
        var result = new List<ItemDrop.ItemData>();
        var inv = Player.m_localPlayer?.GetInventory(); if (inv == null) return result;
        foreach (var item in inv.GetAllItems())
        {
            if (!IsEligible(item)) continue;
            // The filter matches case-insensitively against the current custom name or the
            // original name, so renamed items can still be found by their base name.
            if (string.IsNullOrEmpty(Filter) || ItemText.GetName(item).IndexOf(Filter, StringComparison.OrdinalIgnoreCase) >= 0 || L.OriginalName(item).IndexOf(Filter, StringComparison.OrdinalIgnoreCase) >= 0)
                result.Add(item);
        }
        return result;
    }

    /// <summary>
    /// A null from an input field becomes empty. A filter change redraws the whole list, while
    /// draft changes redraw only the editor.
    /// </summary>
    internal void SetFilter(string value) { Filter = value ?? ""; _hud.Refresh(); }
    internal void SetName(string value) { NameDraft = value ?? ""; _hud.RefreshEditor(); }
    internal void SetDescription(string value) { DescriptionDraft = value ?? ""; _hud.RefreshEditor(); }
    /// <summary>
    /// The line is spoken only for a real change that no pending reset overrides.
    /// </summary>
    internal void FinishNameEdit() { if (NameChanged && !ResetName) Speak(_shop, DialogueCue.NameEdited); }
    internal void FinishDescriptionEdit() { if (DescriptionChanged && !ResetDescription) Speak(_shop, DialogueCue.DescriptionEdited); }
    internal void ToggleNameReset()
    {
        ResetName = !ResetName;
        // Turning reset off speaks the cancel line. Turning it on speaks the reset line only if
        // the reset would change something, otherwise the Open cue.
        Speak(_shop, !ResetName ? DialogueCue.CancelReset : NameChanged ? DialogueCue.ResetName : DialogueCue.Open);
        _hud.RefreshEditor();
    }
    internal void ToggleDescriptionReset()
    {
        ResetDescription = !ResetDescription;
        Speak(_shop, !ResetDescription ? DialogueCue.CancelReset : DescriptionChanged ? DialogueCue.ResetDescription : DialogueCue.Open);
        _hud.RefreshEditor();
    }
    internal void SwitchLanguage()
    {
        // Flips to the explicit language that is not the current one, so pressing it while on Auto
        // also leaves Auto. The choice is saved to the config at once.
        NamekeeperPlugin.Language.Value = L.Ru ? "English" : "Russian";
        NamekeeperPlugin.Instance.Config.Save();
        _hud.RefreshLanguage();
    }

    internal void Select(ItemDrop.ItemData item)
    {
        // Stacked items and items not in the local inventory are ignored. Selecting reloads both
        // drafts from the item and clears pending resets.
        if (!IsEligible(item) || !HasItem(Player.m_localPlayer?.GetInventory(), item)) return;
        SelectedItem = item; NameDraft = ItemText.GetName(item); DescriptionDraft = ItemText.GetDescription(item);
        ResetName = ResetDescription = false; Notice = ""; _hud.Refresh(); _hud.FocusName(); Speak(_shop, DialogueCue.SelectItem);
    }

    internal void Commit()
    {
        // Guards against double submits: re-entry while a commit runs, or a second commit within
        // 0.5 s of real time, is dropped.
        if (!_open || _submitting || Time.realtimeSinceStartup - _lastSubmit < .5f) return;
        _submitting = true; _lastSubmit = Time.realtimeSinceStartup; bool committed = false; var shop = _shop;
        try
        {
            var player = Player.m_localPlayer; var item = SelectedItem;
            // Distance, roof, item presence and changes are all re-checked here rather than
            // trusting the last HUD refresh.
            if (player == null || shop == null || Vector3.Distance(player.transform.position, shop.transform.position) > 5f)
            { Reject(L.T("Too far from the shop.", "Слишком далеко от лавки."), DialogueCue.TooFar); return; }
            if (!shop.CanServe(out var reason)) { Reject(reason, DialogueCue.NoRoof); return; }
            var inv = player.GetInventory();
            if (!IsEligible(item) || !HasItem(inv, item)) { Reject(L.T("Item is unavailable.", "Предмет недоступен."), DialogueCue.ItemUnavailable); return; }
            // The name is trimmed and the description is kept exactly as typed.
            string name = NameDraft.Trim(), lore = DescriptionDraft;
            bool rename = ItemText.NameChanges(item, name, ResetName), redescribe = ItemText.DescriptionChanges(item, lore, ResetDescription);
            if (!rename && !redescribe) { Reject(L.T("No changes.", "Нет изменений."), DialogueCue.NoChanges); return; }
            // An empty name is refused on its own only when renaming without a reset; reason is
            // reused as the validation message and falls back when Validate gives none.
            if (rename && !ResetName && (name.Length == 0 || !ItemText.Validate(name, NamekeeperPlugin.NameLimit.Value, false, out reason))) { Reject(reason ?? L.T("Name must not be empty.", "Имя не должно быть пустым."), DialogueCue.InvalidText); return; }
            // Descriptions pass true to Validate where names pass false. An empty description is
            // left for Validate to judge.
            if (redescribe && !ResetDescription && !ItemText.Validate(lore, NamekeeperPlugin.DescriptionLimit.Value, true, out reason)) { Reject(reason, DialogueCue.InvalidText); return; }
            // The cost is recomputed from this commit's own decisions, so the charge matches what
            // is applied.
            int cost = (rename ? NamekeeperPlugin.NameFee.Value : 0) + (redescribe ? NamekeeperPlugin.DescriptionFee.Value : 0);
            if (Coins < cost) { Reject(L.T("Not enough coins.", "Недостаточно монет."), DialogueCue.NotEnoughCoins); return; }
            // Any reset in this commit selects the reset success line over the name or description
            // lines.
            bool reset = (rename && ResetName) || (redescribe && ResetDescription);
            // Coin removal and the text change run inside one transaction. committed is set only
            // after it returns, so an exception there is reported as a failed transaction.
            InventoryTransaction.Execute(inv, item, cost, () => ItemText.Apply(item, name, lore, rename, redescribe, ResetName, ResetDescription));
            committed = true;
            // The drafts reload from the item, so the editor shows what was stored and both change
            // checks read false again.
            NameDraft = ItemText.GetName(item); DescriptionDraft = ItemText.GetDescription(item); ResetName = ResetDescription = false;
            // A failed notification does not undo the purchase. It only changes the message to ask
            // the player to reopen the inventory.
            bool synced = InventoryNotifier.Notify(inv);
            Say(synced ? L.T("Personalization complete.", "Изменение выполнено.") : L.T("Personalization saved. Reopen inventory to refresh it; check the log.", "Изменение сохранено. Переоткройте инвентарь; подробности в журнале."));
            Speak(shop, reset ? DialogueCue.SuccessReset : rename && redescribe ? DialogueCue.SuccessBoth : rename ? DialogueCue.SuccessName : DialogueCue.SuccessDescription);
            if (NamekeeperPlugin.VisualEffects.Value && shop != null)
                try { NamekeeperEffects.Play(shop.CounterPoint); }
                catch (Exception ex) { NamekeeperPlugin.Log?.LogWarning("Purchase completed; cosmetic effect failed: " + ex); }
        }
        catch (Exception ex)
        {
            // Once committed is set, a later exception is logged as a presentation failure and no
            // failure line is spoken, since coins and text have already changed.
            NamekeeperPlugin.Log?.LogError(committed ? "Purchase completed; presentation failed: " + ex : "Transaction failed: " + ex);
            Say(committed ? L.T("Personalization saved. Reopen the shop.", "Изменение сохранено. Переоткройте лавку.") : L.T("Could not complete transaction. Check the log.", "Ошибка операции. Проверьте журнал."));
            if (!committed) Speak(shop, DialogueCue.Failure);
        }
        finally
        {
            // Cleared on every path, including the rejection returns.
            _submitting = false;
            try { if (_hud?.IsAlive == true) _hud.RefreshEditor(); }
            catch (Exception ex) { NamekeeperPlugin.Log?.LogWarning("Post-purchase UI refresh failed: " + ex); }
        }
    }
    private void Reject(string message, DialogueCue cue) { Say(message); Speak(_shop, cue); }
    private void Say(string message) { Notice = message ?? ""; if (MessageHud.instance != null) MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, Notice, 0, null); }
    /// <summary>
    /// Speech failures are only logged, so they cannot abort a purchase or a close.
    /// </summary>
    private static void Speak(ShopState shop, DialogueCue cue) { try { shop?.Speak(cue); } catch (Exception ex) { NamekeeperPlugin.Log?.LogWarning("Merchant presentation failed: " + ex.Message); } }
    /// <summary>
    /// Only unstackable items held singly qualify. For example, a max stack size of 1 with a stack
    /// of 1 passes, while anything stackable fails even at a count of 1.
    /// </summary>
    private static bool IsEligible(ItemDrop.ItemData item) => item?.m_shared != null && item.m_shared.m_maxStackSize == 1 && item.m_stack == 1;
    private static bool HasItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (inventory == null || item == null) return false;
        foreach (var candidate in inventory.GetAllItems()) if (ReferenceEquals(candidate, item)) return true;
        return false;
    }
    /// <summary>
    /// Closes without a farewell, so input and the cursor are restored before the HUD is disposed.
    /// </summary>
    public void Dispose() { Close(false); _hud?.Dispose(); _hud = null; }
}
