// Stand-in for Valheim's Door (global namespace): a door whose open state lives in its ZDO
// ("state"), changed by the "UseDoor" RPC; the leaf swings toward that state and the non-public
// open/close effects play when it changes.
using UnityEngine;

public class Door : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "door";
    public GameObject m_doorObject;
    [SerializeField] private EffectList m_openEffects = new EffectList();
    [SerializeField] private EffectList m_closeEffects = new EffectList();
    private ZNetView m_nview;
    private int m_shownState = int.MinValue;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_doorObject == null)
        {
            Transform leaf = transform.Find("door");
            if (leaf != null) m_doorObject = leaf.gameObject;
        }
        if (m_nview != null && m_nview.IsValid()) m_nview.Register<bool>("UseDoor", RPC_UseDoor);
    }

    private int GetState()
    {
        return m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt("state", 0) : 0;
    }

    private void Update()
    {
        int state = GetState();
        if (state != m_shownState)
        {
            if (m_shownState != int.MinValue)
                (state == 0 ? m_closeEffects : m_openEffects).Create(transform.position, transform.rotation);
            m_shownState = state;
        }
        if (m_doorObject != null)
        {
            // The leaf is turned straight here, 90 degrees per state step; Valheim's Door drives
            // the swing through an animator parameter instead.
            Quaternion target = Quaternion.Euler(0f, state * 90f, 0f);
            m_doorObject.transform.localRotation = Quaternion.RotateTowards(m_doorObject.transform.localRotation, target, 200f * Time.deltaTime);
        }
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user == null || m_nview == null || !m_nview.IsValid()) return false;
        // Opens away from the user.
        bool forward = Vector3.Dot(transform.forward, (user.transform.position - transform.position).normalized) < 0f;
        m_nview.InvokeRPC("UseDoor", forward);
        return true;
    }

    private void RPC_UseDoor(long uid, bool forward)
    {
        if (m_nview == null || !m_nview.IsOwner()) return;
        int state = GetState() == 0 ? (forward ? 1 : -1) : 0;
        m_nview.GetZDO().Set("state", state);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }

    public string GetHoverText()
    {
        return GetHoverName() + "\n[<color=yellow><b>E</b></color>] " + (GetState() != 0 ? "Close" : "Open");
    }

    public string GetHoverName() { return ItemDrop.Localize(m_name); }
}
