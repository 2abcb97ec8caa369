// Stand-in for Valheim's ZInput (global namespace): the game's reads of named buttons, keys, mouse
// buttons and the scroll wheel. Every read comes from UnityEngine.Input (driven by the host);
// buttons are bound to keys or mouse buttons as in the game's default keyboard layout.
using System.Collections.Generic;
using UnityEngine;

public static class ZInput
{
    private sealed class Binding
    {
        public KeyCode m_key;
        public int m_mouseButton = -1;
    }

    /// <summary>
    /// The bindings are fixed, with one key or mouse button per name and no gamepad or saved
    /// rebinding, unlike the game's ZInput, which lets players change them.
    /// </summary>
    private static readonly Dictionary<string, Binding> s_buttons = new Dictionary<string, Binding>
    {
        { "Attack", new Binding { m_mouseButton = 0 } },
        { "Block", new Binding { m_mouseButton = 1 } },
        { "SecondaryAttack", new Binding { m_mouseButton = 2 } },
        { "Use", new Binding { m_key = KeyCode.E } },
        { "Hide", new Binding { m_key = KeyCode.R } },
        { "Jump", new Binding { m_key = KeyCode.Space } },
        { "Crouch", new Binding { m_key = KeyCode.LeftControl } },
        { "Run", new Binding { m_key = KeyCode.LeftShift } },
        { "Forward", new Binding { m_key = KeyCode.W } },
        { "Backward", new Binding { m_key = KeyCode.S } },
        { "Left", new Binding { m_key = KeyCode.A } },
        { "Right", new Binding { m_key = KeyCode.D } },
        { "Inventory", new Binding { m_key = KeyCode.Tab } },
        { "Map", new Binding { m_key = KeyCode.M } },
        { "GP", new Binding { m_key = KeyCode.F } },
        { "Sit", new Binding { m_key = KeyCode.X } },
        { "AutoRun", new Binding { m_key = KeyCode.Q } }
    };

    /// <summary>The button names with a binding, for the host's input listing.</summary>

    public static bool GetButton(string name)
    {
        if (!s_buttons.TryGetValue(name, out Binding b)) return false;
        return b.m_mouseButton >= 0 ? Input.GetMouseButton(b.m_mouseButton) : Input.GetKey(b.m_key);
    }

    public static bool GetButtonDown(string name)
    {
        if (!s_buttons.TryGetValue(name, out Binding b)) return false;
        return b.m_mouseButton >= 0 ? Input.GetMouseButtonDown(b.m_mouseButton) : Input.GetKeyDown(b.m_key);
    }

    public static bool GetButtonUp(string name)
    {
        if (!s_buttons.TryGetValue(name, out Binding b)) return false;
        return b.m_mouseButton >= 0 ? Input.GetMouseButtonUp(b.m_mouseButton) : Input.GetKeyUp(b.m_key);
    }

    public static bool GetKey(KeyCode key, bool logWarning = true) { return Input.GetKey(key); }
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) { return Input.GetKeyDown(key); }
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) { return Input.GetKeyUp(key); }
    public static bool GetMouseButton(int button) { return Input.GetMouseButton(button); }
    public static bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
    public static bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
    public static float GetMouseScrollWheel() { return Input.mouseScrollDelta.y; }
}
