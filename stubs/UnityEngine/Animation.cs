// Stand-in for Unity's Animator and RuntimeAnimatorController (UnityEngine): parameters and the current state are kept; no clips play;
// a crossfade into a state is printed as "[animation] <state> on <object>".
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // The controller lists its states by full path ("Base Layer.Emotes.Emote_wave"); the layer is the first path part.
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> m_states = new List<string>();
        public RuntimeAnimatorController() { name = ""; }
        // Stand-in hook for building the world's controllers: declares a state by its full path.
        public void AddState(string fullPath) { if (!m_states.Contains(fullPath)) m_states.Add(fullPath); }
    }

    public sealed class Animator : Behaviour
    {
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private HashSet<string> _triggers = new HashSet<string>();
        private int _currentState;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public bool fireEvents { get; set; } = true;
        public AnimatorCullingMode cullingMode { get; set; }

        // CRC-32 of the UTF-8 name, as Unity hashes state and parameter names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            if (runtimeAnimatorController == null) return false;
            var layers = new List<string>();
            foreach (string path in runtimeAnimatorController.m_states)
            {
                int dot = path.IndexOf('.');
                string layer = dot < 0 ? "" : path.Substring(0, dot);
                if (!layers.Contains(layer)) layers.Add(layer);
                if (layers.IndexOf(layer) != layerIndex) continue;
                string shortName = path.Substring(path.LastIndexOf('.') + 1);
                if (StringToHash(path) == stateID || StringToHash(shortName) == stateID) return true;
            }
            return false;
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Go(stateHashName);
        private void Go(int hash)
        {
            if (!isActiveAndEnabled) return;
            _currentState = hash;
            // Nothing is drawn, so a crossfade into a known state is printed as sounds are.
            string state = runtimeAnimatorController?.m_states.Find(p => StringToHash(p) == hash);
            if (state != null) System.Console.Out.WriteLine("[animation] " + state.Substring(state.LastIndexOf('.') + 1) + " on " + gameObject.name);
        }

        // As in Unity, parameters are only taken while the Animator is active and enabled.
        public void SetFloat(string name, float value) { if (isActiveAndEnabled) _floats[name] = value; }
        // Damped towards the target over dampTime, stepping by deltaTime.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            if (!isActiveAndEnabled) return;
            float current = GetFloat(name);
            _floats[name] = dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime);
        }
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetBool(string name, bool value) { if (isActiveAndEnabled) _bools[name] = value; }
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;
        // A trigger fires the transition into the controller's state of that name (as the world's controllers are
        // built); a trigger with no such state waits, as an unconsumed trigger does.
        public void SetTrigger(string name)
        {
            if (!isActiveAndEnabled) return;
            string state = runtimeAnimatorController?.m_states.Find(p => string.Equals(p.Substring(p.LastIndexOf('.') + 1), name, StringComparison.OrdinalIgnoreCase));
            if (state != null) Go(StringToHash(state)); else _triggers.Add(name);
        }

        // A copy starts from fresh parameters, and (re)activation rebinds to defaults, as Unity does.
        internal override void OnCloned(Component source) => ResetParameters();
        internal override void OnActivated() => ResetParameters();
        private void ResetParameters()
        {
            _floats = new Dictionary<string, float>(); _bools = new Dictionary<string, bool>();
            _triggers = new HashSet<string>(); _currentState = 0;
        }
    }
}
