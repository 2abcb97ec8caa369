// Stand-in for Valheim's InventoryGrid and UITooltip (global namespace): the inventory's item
// tooltip. CreateItemTooltip fills a UITooltip with the item's name token and tooltip text
// through UITooltip.Set; the shown title is the localized topic.
using System.Runtime.CompilerServices;
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
    public RectTransform m_anchor;
    public Vector2 m_fixedPosition;

    public void Set(string topic, string text, RectTransform anchor = null, Vector2 fixedPosition = default)
    {
        m_topic = topic ?? "";
        m_text = text ?? "";
        m_anchor = anchor;
        m_fixedPosition = fixedPosition;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public RectTransform m_tooltipAnchor;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip)
    {
        // The tooltip localizes its topic when it is shown (see NetStandIn.ItemTooltip).
        tooltip.Set(item.m_shared.m_name, item.GetTooltip(), m_tooltipAnchor);
    }
}
