// Stand-in for Valheim's Piece (+Requirement), PieceTable and CraftingStation (global
// namespace): a buildable object with its recipe, who placed it, and the refund of recoverable
// resources when it is deconstructed; the hammer's list of pieces; and the station a piece needs
// within range.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, All = 100 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;
    }

    public static readonly List<Piece> s_allPieces = new List<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public new bool m_enabled = true;
    public PieceCategory m_category = PieceCategory.Misc;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new EffectList();
    public bool m_canBeRemoved = true;
    public bool m_canRotate = true;
    public bool m_clipGround;
    public bool m_groundPiece;
    public bool m_noClipping;
    public bool m_notOnTiltingSurface;
    private ZNetView m_nview;
    private long m_localCreator;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (!s_allPieces.Contains(this)) s_allPieces.Add(this);
    }

    private void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("creator", uid);
        else m_localCreator = uid;
    }

    public long GetCreator()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong("creator", 0L) : m_localCreator;
    }


    // Drops the recoverable resources of the recipe where the piece stands.
    public void DropResources()
    {
        Vector3 position = transform.position + Vector3.up * 0.5f;
        foreach (Requirement requirement in m_resources)
        {
            if (requirement == null || requirement.m_resItem == null || !requirement.m_recover) continue;
            int amount = requirement.m_amount;
            if (amount <= 0) continue;
            ItemDrop.ItemData item = requirement.m_resItem.m_itemData.Clone();
            item.m_dropPrefab = requirement.m_resItem.gameObject;
            item.m_worldLevel = Game.m_worldLevel;
            int stackSize = Mathf.Max(1, item.m_shared.m_maxStackSize);
            while (amount > 0)
            {
                int stack = Mathf.Min(amount, stackSize);
                ItemDrop.DropItem(item, stack, position, Quaternion.identity);
                amount -= stack;
            }
        }
    }

    public string GetHoverName() { return ItemDrop.Localize(m_name); }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour, Hoverable
{
    public static readonly List<CraftingStation> s_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 20f;

    private void OnEnable()
    {
        if (!s_allStations.Contains(this)) s_allStations.Add(this);
    }

    private void OnDisable()
    {
        s_allStations.Remove(this);
    }

    public static bool HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in s_allStations)
        {
            if (station != null && station.m_name == name &&
                Vector3.Distance(station.transform.position, point) <= station.m_rangeBuild) return true;
        }
        return false;
    }

    public string GetHoverText() { return GetHoverName(); }

    public string GetHoverName() { return ItemDrop.Localize(m_name); }
}
