// Stand-in for Valheim's Trader, Tameable and BaseAI (global namespace): a trader NPC who greets
// and says goodbye to the local player (text over her head and a voice from her effect lists), a
// creature that can be tamed and petted, and the creature AI marker.
using System.Collections.Generic;
using UnityEngine;

public class Trader : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Trader";
    public float m_dialogHeight = 1.5f;
    public float m_greetRange = 5f;
    public float m_byeRange = 5f;
    public float m_hideDialogDelay = 5f;
    public List<string> m_randomTalk = new List<string>();
    public List<string> m_randomGreets = new List<string>();
    public List<string> m_randomGoodbye = new List<string>();
    public List<string> m_randomStartTrade = new List<string>();
    public EffectList m_randomTalkFX = new EffectList();
    public EffectList m_randomGreetFX = new EffectList();
    public EffectList m_randomGoodbyeFX = new EffectList();
    public EffectList m_randomStartTradeFX = new EffectList();
    public EffectList m_randomBuyFX = new EffectList();
    public EffectList m_randomSellFX = new EffectList();
    private bool m_didGreet;
    private bool m_didGoodbye;

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        float distance = Vector3.Distance(player.transform.position, transform.position);
        if (!m_didGreet && distance < m_greetRange)
        {
            m_didGreet = true;
            m_didGoodbye = false;
            Say(m_randomGreets, m_randomGreetFX);
        }
        else if (m_didGreet && !m_didGoodbye && distance > m_byeRange)
        {
            m_didGoodbye = true;
            m_didGreet = false;
            Say(m_randomGoodbye, m_randomGoodbyeFX);
        }
    }

    private void Say(List<string> lines, EffectList effects)
    {
        effects.Create(transform.position, Quaternion.identity);
        if (lines.Count == 0 || Chat.instance == null) return;
        string line = lines[Random.Range(0, lines.Count)];
        Chat.instance.SetNpcText(gameObject, Vector3.up * m_dialogHeight, 20f, m_hideDialogDelay, "", line, false);
    }

    public string GetHoverText()
    {
        return GetHoverName() + "\n[<color=yellow><b>E</b></color>] Trade";
    }

    public string GetHoverName() { return ItemDrop.Localize(m_name); }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        // Only says a start-trade line and plays its effects; Valheim's Trader also opens the
        // store window here.
        Say(m_randomStartTrade, m_randomStartTradeFX);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}

public class Tameable : MonoBehaviour, Interactable
{
    public EffectList m_petEffect = new EffectList();
    public EffectList m_tamedEffect = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public bool IsTamed()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool("tamed", false);
    }

    // Only a tamed creature can be petted.
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user == null || !IsTamed()) return false;
        m_petEffect.Create(transform.position, transform.rotation);
        Character character = GetComponent<Character>();
        user.Message(MessageHud.MessageType.Center, (character != null ? character.GetHoverName() : name) + " loves you");
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
}

/// <summary>
/// Empty in this stub; Valheim's BaseAI does the movement, targeting and sensing of creatures.
/// </summary>
public class BaseAI : MonoBehaviour
{
}
