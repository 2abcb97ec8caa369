// Stand-in for Unity's scene and player loop internals (UnityEngine): roots, lifecycle messages found by reflection, destroy queue.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        private static readonly List<Transform> RootList = new List<Transform>();
        private static readonly List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, MethodInfo[]> Messages = new Dictionary<Type, MethodInfo[]>();
        /// <summary>
        /// World looks up and sends only these seven messages; FixedUpdate, OnValidate and the
        /// other Unity messages are never sent by this stub.
        /// </summary>
        private static readonly string[] MessageNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        private const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6;

        [ThreadStatic] internal static GameObject PendingOwner;

        internal static Component Construct(Type type, GameObject owner)
        {
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("Cannot add component of type " + type);
            GameObject previous = PendingOwner;
            PendingOwner = owner;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_gameObject = owner;
                return c;
            }
            finally { PendingOwner = previous; }
        }

        internal static void AddRoot(Transform t) { if (!RootList.Contains(t)) RootList.Add(t); }
        internal static void RemoveRoot(Transform t) => RootList.Remove(t);
        internal static Transform[] Roots() => RootList.ToArray();

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = RootList.Count - 1; i >= 0; i--) stack.Push(RootList[i]);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.m_destroyed) continue;
                yield return t.gameObject;
                for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
            }
        }

        internal static Component UpgradeToRectTransform(GameObject go)
        {
            if (go.transform is RectTransform existing) return existing;
            Transform old = go.transform;
            var rt = (RectTransform)Construct(typeof(RectTransform), go);
            rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            else { int i = RootList.IndexOf(old); if (i >= 0) RootList[i] = rt; }
            foreach (Transform c in old.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
            old.m_children.Clear(); old.m_destroyed = true;
            go.ReplaceTransform(rt);
            return rt;
        }

        private static MethodInfo Message(MonoBehaviour mb, int which)
        {
            Type type = mb.GetType();
            if (!Messages.TryGetValue(type, out MethodInfo[] found))
            {
                found = new MethodInfo[MessageNames.Length];
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    for (int i = 0; i < MessageNames.Length; i++)
                    {
                        if (found[i] != null) continue;
                        MethodInfo m = t.GetMethod(MessageNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m != null) found[i] = m;
                    }
                }
                Messages[type] = found;
            }
            return found[which];
        }

        private static void Send(MonoBehaviour mb, int which)
        {
            MethodInfo m = Message(mb, which);
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        // Awake once, then OnEnable when enabled; used when a component appears on an active object.
        internal static void WakeComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Send(mb, Awake); }
            if (!mb.m_destroyed && mb.m_enabled && !mb.m_onEnabled && mb.gameObject.activeInHierarchy) { mb.m_onEnabled = true; Send(mb, OnEnable); }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (active) Activate(go.transform); else Deactivate(go.transform, true);
        }
        private static void Activate(Transform t)
        {
            GameObject go = t.gameObject;
            if (go.m_destroyed || !go.m_activeSelf || !go.activeInHierarchy) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour) WakeComponent(c);
                else if (!c.m_destroyed && (!(c is Behaviour b) || b.m_enabled)) c.OnActivated();
            }
            foreach (Transform child in t.m_children.ToArray()) Activate(child);
        }
        // The root may just have been switched off itself; below it, objects already off stay untouched.
        private static void Deactivate(Transform t, bool root)
        {
            GameObject go = t.gameObject;
            if (go.m_destroyed || !root && !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb) { if (mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, OnDisable); } }
                else if (!c.m_destroyed && (!(c is Behaviour b) || b.m_enabled)) c.OnDeactivated();
            }
            foreach (Transform child in t.m_children.ToArray()) Deactivate(child, false);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_enabled) WakeComponent(mb);
            else if (mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, OnDisable); }
        }

        internal static void ScheduleDestroy(Object obj, float due)
        {
            foreach (var p in PendingDestroy)
            {
                if (ReferenceEquals(p.Key, obj) && p.Value <= due) return;
            }
            PendingDestroy.Add(new KeyValuePair<Object, float>(obj, due));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform tr) Debug.LogError("Destroying the transform component is not permitted: " + tr.name);
            else if (obj is Component c) DestroyComponent(c, true);
            else obj.m_destroyed = true;
        }
        private static void DestroyComponent(Component c, bool detach)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Send(mb, OnDisable); }
                if (mb.m_awoken) Send(mb, OnDestroy);
            }
            c.m_destroyed = true;
            if (detach) c.gameObject.m_components.Remove(c);
        }
        private static void DestroyGameObject(GameObject go)
        {
            Transform t = go.transform;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t); else RootList.Remove(t);
            DestroyTree(t);
        }
        private static void DestroyTree(Transform t)
        {
            foreach (Transform child in t.m_children.ToArray()) DestroyTree(child);
            GameObject go = t.gameObject;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is Transform)) DestroyComponent(c, false);
            }
            t.m_destroyed = true;
            go.m_destroyed = true;
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            var stack = new Stack<Transform>();
            for (int i = RootList.Count - 1; i >= 0; i--) stack.Push(RootList[i]);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                GameObject go = t.gameObject;
                if (go.m_destroyed || !go.m_activeSelf) continue;
                foreach (Component c in go.m_components)
                {
                    if (c is MonoBehaviour mb && mb.m_enabled && mb.m_awoken) list.Add(mb);
                }
                for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
            }
            return list;
        }

        internal static void RunFrame()
        {
            List<MonoBehaviour> live = ActiveBehaviours();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed) { mb.m_started = true; Send(mb, Start); }
            }
            foreach (MonoBehaviour mb in live)
            {
                if (mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed) Send(mb, Update);
            }
            foreach (MonoBehaviour mb in live)
            {
                if (mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed) Send(mb, LateUpdate);
            }
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            var due = new List<Object>();
            for (int i = PendingDestroy.Count - 1; i >= 0; i--)
            {
                if (PendingDestroy[i].Value <= Time.time + 1e-5f) { due.Insert(0, PendingDestroy[i].Key); PendingDestroy.RemoveAt(i); }
            }
            foreach (Object o in due) DestroyNow(o);
        }
    }
}
