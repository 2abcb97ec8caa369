// Stand-in for Valheim's Chat (global namespace): the speech bubbles above NPCs. Each line set is
// printed once as it appears; the bubble lives for its time to live or until cleared.
using System.Collections.Generic;
using UnityEngine;

public class Chat : MonoBehaviour
{
    private sealed class NpcText
    {
        public GameObject m_talker;
        public string m_text;
        public float m_timeout;
    }

    private static Chat s_instance;
    private readonly List<NpcText> m_npcTexts = new List<NpcText>();

    public static Chat instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    private void Update()
    {
        m_npcTexts.RemoveAll(text => text.m_talker == null || Time.time > text.m_timeout);
    }

    /// <summary>Nobody types into the stand-in chat, so it never holds the keyboard.</summary>
    public bool HasFocus() { return false; }

    public void SetNpcText(GameObject talker, Vector3 offset, float cullDistance, float ttl, string topic, string text, bool large)
    {
        ClearNpcText(talker);
        string shown = Localization.instance != null ? Localization.instance.Localize(text ?? "") : text ?? "";
        m_npcTexts.Add(new NpcText { m_talker = talker, m_text = shown, m_timeout = Time.time + ttl });
        string name = talker != null ? talker.name : "?";
        string heading = string.IsNullOrEmpty(topic) ? name : name + " - " + topic;
        System.Console.Out.WriteLine("[NPC " + heading + "] " + shown);
    }

    public void ClearNpcText(GameObject talker)
    {
        m_npcTexts.RemoveAll(text => text.m_talker == talker);
    }
}
