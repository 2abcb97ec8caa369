// Stand-in for Valheim's MessageHud (global namespace): on-screen messages. Nothing is drawn;
// each message is printed to standard output as it is shown.
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    private static MessageHud s_instance;

    public static MessageHud instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFront = false, bool forceShow = false)
    {
        string shown = Localize(text) + (amount > 0 ? " x" + amount : "");
        System.Console.Out.WriteLine("[Message " + type + "] " + shown);
    }

    public void ShowBiomeFoundMsg(string text, bool playStinger)
    {
        System.Console.Out.WriteLine("[Found] " + Localize(text));
    }

    private static string Localize(string text)
    {
        return Localization.instance != null ? Localization.instance.Localize(text ?? "") : text ?? "";
    }
}
