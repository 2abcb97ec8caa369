// Stand-in for Valheim's ItemDrop (global namespace): an item lying in the world (hover text,
// pickup) and its ItemData (shared data, stack, quality, custom data, tooltip).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6,
            Chest = 7, Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13,
            TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17, Utility = 18, Tool = 19
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public bool m_teleportable = true;
            public Sprite[] m_icons = new Sprite[0];
            public PieceTable m_buildPieces;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public float m_durability = 100f;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;

        // The shared data stays shared; the per-item values and custom data are copied.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = m_customData != null ? new Dictionary<string, string>(m_customData) : null;
            return copy;
        }

        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared != null ? m_shared.m_icons : null;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public string GetTooltip(int stackOverride = -1)
        {
            return GetTooltip(this, m_quality, false, m_worldLevel, stackOverride);
        }

        // The text the inventory shows under the item's name: its description, then its stats.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, int worldLevel, int stackOverride = -1)
        {
            if (item == null || item.m_shared == null) return "";
            SharedData shared = item.m_shared;
            StringBuilder text = new StringBuilder();
            string description = Localize(shared.m_description);
            text.Append(description);
            List<string> stats = new List<string>();
            // Labels are plain English here; Valheim's tooltip builds them from localization
            // tokens and shows many more stats.
            if (!crafting && !string.IsNullOrEmpty(item.m_crafterName)) stats.Add("Crafted by: " + item.m_crafterName);
            if (!shared.m_teleportable) stats.Add("Not teleportable");
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            if (shared.m_maxStackSize > 1) stats.Add("Stack: " + stack + "/" + shared.m_maxStackSize);
            stats.Add("Weight: " + (shared.m_weight * Mathf.Max(1, stack)).ToString("0.0", CultureInfo.InvariantCulture));
            if (shared.m_maxQuality > 1) stats.Add("Quality: " + qualityLevel);
            if (shared.m_useDurability)
                stats.Add("Durability: " + (int)System.Math.Ceiling(item.m_durability) + "/" + (int)System.Math.Ceiling(shared.m_maxDurability));
            if (worldLevel > 0) stats.Add("World level: " + worldLevel);
            if (description.Length > 0) text.Append("\n");
            text.Append(string.Join("\n", stats));
            return text.ToString();
        }
    }

    internal static string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }

    private void Awake()
    {
        // Each item in the world owns its item data; the prefab's stays untouched.
        m_itemData = m_itemData != null ? m_itemData.Clone() : new ItemData();
        if (m_itemData.m_dropPrefab == null || m_itemData.m_dropPrefab == gameObject)
        {
            string prefabName = PrefabName(gameObject.name);
            m_itemData.m_dropPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = VanillaWorld.GetPrefab(prefabName);
        }
        if (!s_instances.Contains(this)) s_instances.Add(this);
        Load();
    }

    // The item's own values live in its ZDO, so every peer's copy of a dropped item shows the
    // same stack, quality and custom data.
    public void Save()
    {
        ZNetView view = GetComponent<ZNetView>();
        if (view == null || !view.IsValid() || m_itemData == null) return;
        ZDO zdo = view.GetZDO();
        zdo.Set("stack", m_itemData.m_stack);
        zdo.Set("quality", m_itemData.m_quality);
        zdo.Set("variant", m_itemData.m_variant);
        zdo.Set("worldLevel", m_itemData.m_worldLevel);
        zdo.Set("durability", m_itemData.m_durability);
        zdo.Set("crafterName", m_itemData.m_crafterName ?? "");
        int index = 0;
        if (m_itemData.m_customData != null)
        {
            foreach (KeyValuePair<string, string> pair in m_itemData.m_customData)
            {
                zdo.Set("data_" + index, pair.Key);
                zdo.Set("data__" + index, pair.Value ?? "");
                index++;
            }
        }
        zdo.Set("dataCount", index);
    }

    private void Load()
    {
        ZNetView view = GetComponent<ZNetView>();
        if (view == null || !view.IsValid() || m_itemData == null) return;
        ZDO zdo = view.GetZDO();
        int stack = zdo.GetInt("stack", 0);
        if (stack <= 0) return;
        m_itemData.m_stack = stack;
        m_itemData.m_quality = zdo.GetInt("quality", 1);
        m_itemData.m_variant = zdo.GetInt("variant", 0);
        m_itemData.m_worldLevel = zdo.GetInt("worldLevel", 0);
        m_itemData.m_durability = zdo.GetFloat("durability", m_itemData.m_shared.m_maxDurability);
        m_itemData.m_crafterName = zdo.GetString("crafterName", "");
        m_itemData.m_customData = new Dictionary<string, string>();
        int count = zdo.GetInt("dataCount", 0);
        for (int i = 0; i < count; i++) m_itemData.m_customData[zdo.GetString("data_" + i, "")] = zdo.GetString("data__" + i, "");
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private static string PrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    public void OnPlayerDrop()
    {
        m_autoPickup = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverName()
    {
        return m_itemData != null ? Localize(m_itemData.m_shared.m_name) : "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        if (m_itemData == null) return "";
        string text = GetHoverName();
        if (m_itemData.m_quality > 1) text += "[" + m_itemData.m_quality + "] ";
        if (m_itemData.m_stack > 1) text += " x" + m_itemData.m_stack;
        return text + "\n[<color=yellow><b>E</b></color>] Pick up";
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        Player player = user as Player;
        return player != null && player.Pickup(this);
    }

    public bool UseItem(Humanoid user, ItemData item) { return false; }

    // Puts an item into the world as a copy of its drop prefab.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        GameObject dropped = Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = dropped.GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.Save();
        return drop;
    }
}
