// Stand-in for Valheim's vanilla item prefabs (global namespace): each item has an ItemDrop with
// its shared data (translated name token, description, stack size, type, icon), a collider at its
// root and its visible model under "attach".
using UnityEngine;

public static partial class VanillaWorld
{
    private static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type, int maxStack, float weight,
        string material, Vector3 size, int maxQuality = 1, bool durability = false)
    {
        GameObject prefab = NewPrefab(name, true);
        prefab.layer = LayerMask.NameToLayer("item") >= 0 ? LayerMask.NameToLayer("item") : 0;
        BoxCollider collider = prefab.AddComponent<BoxCollider>();
        collider.size = size;
        collider.center = new Vector3(0f, size.y * 0.5f, 0f);
        prefab.AddComponent<Rigidbody>();
        GameObject attach = Child(prefab.transform, "attach", Vector3.zero);
        Box(attach.transform, "model", new Vector3(0f, size.y * 0.5f, 0f), size, material, false);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = "$" + token;
        shared.m_description = "$" + token + "_description";
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        shared.m_weight = weight;
        shared.m_maxQuality = maxQuality;
        shared.m_useDurability = durability;
        shared.m_icons = new[] { Icon(name, material) };
        s_items.Add(prefab);
        return prefab;
    }

    private static void CreateItems()
    {
        const ItemDrop.ItemData.ItemType material = ItemDrop.ItemData.ItemType.Material;
        Item("Wood", "item_wood", material, 50, 2f, "wood", new Vector3(0.2f, 0.2f, 0.8f));
        Item("FineWood", "item_finewood", material, 50, 2f, "wood", new Vector3(0.2f, 0.2f, 0.8f));
        Item("RoundLog", "item_roundlog", material, 50, 2f, "darkwood", new Vector3(0.25f, 0.25f, 0.8f));
        Item("Stone", "item_stone", material, 50, 2f, "stone", new Vector3(0.3f, 0.25f, 0.3f));
        Item("Coins", "item_coins", ItemDrop.ItemData.ItemType.Misc, 999, 0.1f, "gold", new Vector3(0.2f, 0.06f, 0.2f));
        Item("Amber", "item_amber", ItemDrop.ItemData.ItemType.Misc, 20, 0.1f, "amber", new Vector3(0.12f, 0.1f, 0.12f));
        Item("AmberPearl", "item_amberpearl", ItemDrop.ItemData.ItemType.Misc, 20, 0.1f, "amber", new Vector3(0.1f, 0.1f, 0.1f));
        Item("Ruby", "item_ruby", ItemDrop.ItemData.ItemType.Misc, 20, 0.1f, "ruby", new Vector3(0.1f, 0.12f, 0.1f));
        Item("TrophyDeer", "item_trophy_deer", ItemDrop.ItemData.ItemType.Trophy, 20, 1f, "boar", new Vector3(0.3f, 0.35f, 0.4f));
        Item("ShieldWood", "item_shield_wood", ItemDrop.ItemData.ItemType.Shield, 1, 4f, "wood", new Vector3(0.6f, 0.6f, 0.08f), 3, true);
        Item("SwordBronze", "item_sword_bronze", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 0.8f, "metal", new Vector3(0.08f, 0.9f, 0.04f), 4, true);
        Item("Club", "item_club", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 2f, "wood", new Vector3(0.1f, 0.8f, 0.1f), 4, true);
        Item("AxeStone", "item_axe_stone", ItemDrop.ItemData.ItemType.OneHandedWeapon, 1, 2f, "stone", new Vector3(0.1f, 0.7f, 0.25f), 4, true);
        Item("Bread", "item_bread", ItemDrop.ItemData.ItemType.Consumable, 10, 0.5f, "food", new Vector3(0.25f, 0.12f, 0.15f));
        Item("CookedMeat", "item_cookedmeat", ItemDrop.ItemData.ItemType.Consumable, 20, 0.5f, "food", new Vector3(0.2f, 0.08f, 0.15f));
        Item("Tankard", "item_tankard", ItemDrop.ItemData.ItemType.Utility, 1, 0.5f, "wood", new Vector3(0.12f, 0.18f, 0.12f), 1, true);
        Item("Hair6", "item_hair", ItemDrop.ItemData.ItemType.Customization, 1, 0f, "hair", new Vector3(0.22f, 0.12f, 0.24f));
        Item("ArmorDress10", "item_chest_dress", ItemDrop.ItemData.ItemType.Chest, 1, 3f, "cloth", new Vector3(0.5f, 0.8f, 0.3f), 4, true);

        // The hammer carries the building piece table.
        GameObject hammer = Item("Hammer", "item_hammer", ItemDrop.ItemData.ItemType.Tool, 1, 2f, "wood", new Vector3(0.1f, 0.6f, 0.2f), 3, true);
        GameObject table = NewPrefab("_HammerPieceTable", false);
        s_hammerTable = table.AddComponent<PieceTable>();
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = s_hammerTable;
    }

    private static ItemDrop Res(string name)
    {
        GameObject prefab = GetPrefab(name);
        return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
    }
}
