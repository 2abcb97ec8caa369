// Stand-in for Valheim's ForceField, Chair and Cover (global namespace): the dome over a trader
// camp, a seat the player can sit on, and the roof test (straight up against the world bounds of
// enabled, solid colliders that are not tagged "leaky").
using UnityEngine;

public class ForceField : MonoBehaviour
{
}

public class Chair : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Chair";
    public float m_useDistance = 2f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public float m_hoverOffset;
    public bool m_inShip;

    public string GetHoverText()
    {
        return GetHoverName() + "\n[<color=yellow><b>E</b></color>] Sit";
    }

    public string GetHoverName() { return ItemDrop.Localize(m_name); }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        Player player = user as Player;
        if (hold || player == null || m_attachPoint == null) return false;
        if (Vector3.Distance(player.transform.position, m_attachPoint.position) > m_useDistance + 1.5f) return false;
        player.AttachStart(m_attachPoint, m_attachAnimation);
        player.Message(MessageHud.MessageType.Center, "You sit on the " + GetHoverName());
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}

public static class Cover
{
    // True when something solid is straight above the point.
    public static bool IsUnderRoof(Vector3 startPos)
    {
        foreach (Collider collider in Object.FindObjectsOfType<Collider>())
        {
            if (collider == null || !collider.enabled || collider.isTrigger || !collider.gameObject.activeInHierarchy) continue;
            if (collider.CompareTag("leaky")) continue;
            Bounds bounds = collider.bounds;
            if (startPos.x < bounds.min.x || startPos.x > bounds.max.x || startPos.z < bounds.min.z || startPos.z > bounds.max.z) continue;
            // A ray starting inside a collider does not hit it, as in Unity.
            if (bounds.min.y > startPos.y && bounds.min.y - startPos.y < 100f) return true;
        }
        return false;
    }
}
