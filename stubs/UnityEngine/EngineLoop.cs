// Host-facing driver for the stand-in engine (UnityEngine): the example host runs frames and feeds input here.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // A headless (dedicated server) run reports GraphicsDeviceType.Null.
        public static bool Headless { get; set; }

        // One frame: time advances, Start for new behaviours, Update, LateUpdate, then end-of-frame destroys.
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            World.RunFrame();
            EngineInput.EndFrame();
        }
    }

    public static class EngineInput
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pulses = new HashSet<KeyCode>();
        internal static float Scroll;

        // Held keys are down from now until released; the press shows as GetKeyDown until the end of the next frame.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && Held.Add(key)) Down.Add(key);
            else if (!held && Held.Remove(key)) Up.Add(key);
            if (!held) Pulses.Remove(key);
        }
        // Down (and held) for the next frame only; released when that frame ends.
        public static void PressKey(KeyCode key)
        {
            Held.Add(key); Down.Add(key); Pulses.Add(key);
        }
        // Scroll delta, read until the end of the next frame.
        public static void SetScroll(float delta) => Scroll = delta;

        internal static void EndFrame()
        {
            Down.Clear(); Up.Clear();
            foreach (KeyCode k in Pulses) { if (Held.Remove(k)) Up.Add(k); }
            Pulses.Clear();
            Scroll = 0f;
        }
    }
}
