/*
 * InventoryChangeDispatcher finds a change-notification method on an inventory object by
 * reflection and calls it. Lookups are cached per type, and if no method or delegate is found it
 * throws MissingMethodException. InventoryTransaction.Execute spends coins from an inventory and
 * then runs a text-change callback. If anything throws, it puts the coin stacks, removed stacks
 * and the item's custom data back before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelnoVan.ValheimNamekeeper;

internal static class InventoryChangeDispatcher
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    private static readonly Dictionary<Type, MethodInfo> Methods = new Dictionary<Type, MethodInfo>();

    internal static void Notify(object inventory)
    {
        if (inventory == null) return;
        var type = inventory.GetType();
        if (!Methods.TryGetValue(type, out var method))
        {
            // Tried in order: Changed(bool, bool), then Changed(), then OnChanged().
            method = type.GetMethod("Changed", Flags, null, new[]{ typeof(bool), typeof(bool) }, null)
                ?? type.GetMethod("Changed", Flags, null, Type.EmptyTypes, null)
                ?? type.GetMethod("OnChanged", Flags, null, Type.EmptyTypes, null);
            // A null result is cached too, so later calls go straight to the m_onChanged field
            // path.
            Methods.Add(type, method);
        }
        if (method != null)
        {
            // The two-parameter form is called with false, false.
            method.Invoke(inventory, method.GetParameters().Length == 0 ? null : new object[]{ false, false });
            return;
        }
        if (type.GetField("m_onChanged", Flags)?.GetValue(inventory) is Delegate callback)
        {
            callback.DynamicInvoke();
            return;
        }
        throw new MissingMethodException(type.FullName, "Changed(bool,bool)");
    }
}

internal static class InventoryTransaction
{
    private sealed class CoinState
    {
        internal ItemDrop.ItemData Item;
        internal int Stack;
        internal int Index;
    }

    internal static void Execute(Inventory inventory, ItemDrop.ItemData item, int cost, Action applyText)
    {
        if (cost < 0) throw new ArgumentOutOfRangeException(nameof(cost));
        // Validation happens before anything is touched, so these exceptions leave the inventory
        // unchanged.
        if (inventory == null || item == null || applyText == null) throw new ArgumentNullException();

        var all = inventory.GetAllItems();
        if (!all.Contains(item)) throw new InvalidOperationException("Selected item left inventory");
        var coins = new List<CoinState>();
        // Summed as long, so many large stacks can't overflow the total.
        long available = 0;
        for (int i = 0; i < all.Count; i++)
        {
            var candidate = all[i];
            // Counts only coin stacks with a positive size whose world level is at least the
            // current Game.m_worldLevel.
            if (candidate?.m_shared?.m_name != "$item_coins" || candidate.m_worldLevel < Game.m_worldLevel
                || candidate.m_stack <= 0) continue;
            coins.Add(new CoinState { Item = candidate, Stack = candidate.m_stack, Index = i });
            available += candidate.m_stack;
        }
        if (available < cost) throw new InvalidOperationException("Insufficient coins");

        var previousData = item.m_customData;
        // A copy is taken because applyText may change the item's dictionary in place.
        var previousDataCopy = previousData == null ? null : new Dictionary<string, string>(previousData);
        try
        {
            int remaining = cost;
            foreach (var state in coins)
            {
                // Coins are taken in inventory order. With cost 150 and stacks 100 and 80, the
                // first stack empties and is removed, and the second drops to 30.
                int take = Math.Min(remaining, state.Stack);
                state.Item.m_stack -= take;
                remaining -= take;
                if (state.Item.m_stack == 0) all.Remove(state.Item);
                if (remaining == 0) break;
            }

            applyText();
        }
        catch
        {
            foreach (var state in coins)
            {
                state.Item.m_stack = state.Stack;
                // Restores each recorded size and reinserts removed stacks at their old index,
                // clamped to the current count.
                if (!all.Contains(state.Item)) all.Insert(Math.Min(state.Index, all.Count), state.Item);
            }
            if (previousData != null)
            {
                previousData.Clear();
                foreach (var pair in previousDataCopy) previousData.Add(pair.Key, pair.Value);
            }
            // Reassigned in case applyText replaced the dictionary object; the original contents
            // were already copied back into it.
            item.m_customData = previousData;
            throw;
        }
    }
}
