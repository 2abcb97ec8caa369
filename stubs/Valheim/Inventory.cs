// Stand-in for Valheim's Inventory (global namespace): a list of items with stacking, counting by
// item name, removal, and the non-public Changed() that raises m_onChanged.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    public Action m_onChanged;
    private readonly int m_width;
    private readonly int m_height;
    /// <summary>
    /// A flat list with no slot positions, so width times height only caps the number of stacks;
    /// Valheim keeps each item at a grid position.
    /// </summary>
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }

    public bool ContainsItem(ItemDrop.ItemData item) { return m_inventory.Contains(item); }

    public int CountItems(string name)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if (item != null && item.m_shared != null && item.m_shared.m_name == name) count += item.m_stack;
        return count;
    }


    public int NrOfItems() { return m_inventory.Count; }

    public bool CanAddItem(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null) return false;
        if (m_inventory.Count < m_width * m_height) return true;
        int room = 0;
        foreach (ItemDrop.ItemData existing in m_inventory)
            if (Stackable(existing, item)) room += existing.m_shared.m_maxStackSize - existing.m_stack;
        return room >= item.m_stack;
    }

    private static bool Stackable(ItemDrop.ItemData existing, ItemDrop.ItemData item)
    {
        return existing != null && existing.m_shared != null && existing.m_shared.m_name == item.m_shared.m_name &&
            existing.m_shared.m_maxStackSize > 1 && existing.m_quality == item.m_quality &&
            existing.m_worldLevel == item.m_worldLevel && existing.m_stack < existing.m_shared.m_maxStackSize;
    }

    // Tops up existing stacks of the same item first, then fills new slots.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        int remaining = item.m_stack;
        foreach (ItemDrop.ItemData existing in m_inventory)
        {
            if (remaining <= 0) break;
            if (!Stackable(existing, item)) continue;
            int add = Math.Min(remaining, existing.m_shared.m_maxStackSize - existing.m_stack);
            existing.m_stack += add;
            remaining -= add;
        }
        while (remaining > 0 && m_inventory.Count < m_width * m_height)
        {
            ItemDrop.ItemData slot = item.Clone();
            slot.m_stack = Math.Min(remaining, Math.Max(1, item.m_shared.m_maxStackSize));
            remaining -= slot.m_stack;
            if (remaining == 0 && slot.m_stack == item.m_stack) slot = item;
            m_inventory.Add(slot);
        }
        Changed();
        return remaining == 0;
    }

    // Makes new items from an item prefab (as giving an item does) and adds them.
    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_worldLevel = Game.m_worldLevel;
        item.m_durability = item.m_shared.m_maxDurability;
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    // Removes that many items of the name, smallest stacks first.
    public void RemoveItem(string name, int amount)
    {
        List<ItemDrop.ItemData> stacks = m_inventory.FindAll(i => i != null && i.m_shared != null && i.m_shared.m_name == name);
        stacks.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (ItemDrop.ItemData item in stacks)
        {
            if (amount <= 0) break;
            int take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    private void Changed()
    {
        m_onChanged?.Invoke();
    }
}
