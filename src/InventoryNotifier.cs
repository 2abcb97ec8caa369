/*
 * Wraps the inventory change dispatch so that a failure after a committed purchase is logged as a
 * warning and returned as false instead of thrown.
 */
using System;

namespace SelnoVan.ValheimNamekeeper;

internal static class InventoryNotifier
{
    internal static bool Notify(Inventory inventory)
    {
        try
        {
            InventoryChangeDispatcher.Notify(inventory);
            return true;
        }
        catch (Exception ex)
        {
            NamekeeperPlugin.Log?.LogWarning("Purchase committed; inventory notification failed: " + ex);
            return false;
        }
    }
}
