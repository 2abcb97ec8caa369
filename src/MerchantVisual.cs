/*
 * Builds the shop's merchant NPC and handles its hover text, interaction and a gold-sparkle
 * effect. Create makes an inactive root with a solid collider and MerchantInteraction. It dresses
 * a copy of the game's Player prefab as the body, or adds a brown capsule if that fails, then
 * activates the root and adds MerchantDialogue. The player copy is created with network
 * initialization forced off. Its look is fixed through VisEquipment using reflection, and then it
 * is stripped of behaviours, physics, audio, particles and lights while its Animator is kept for
 * gestures.
 */
using System;
using BepInEx.Logging;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Reflection;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class MerchantVisual
    {
        internal static GameObject Create(ShopState shop)
        {
            var root = new GameObject("NamekeeperMerchant");
            root.transform.SetParent(shop.transform, false);
            root.transform.localPosition = ShopState.MerchantLocalOffset;
            // The root is turned 180° about Y relative to the shop and put on the "piece" layer
            // when that layer exists.
            root.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            int piece = LayerMask.NameToLayer("piece");
            if (piece >= 0) { root.layer = piece; }
            root.SetActive(false);
            root.AddComponent<MerchantInteraction>().Shop = shop;
            var collider = root.AddComponent<CapsuleCollider>();
            // Centred 0.8 m up with a height of 1.6, the capsule spans from the ground to 1.6 m.
            collider.center = new Vector3(0f, 0.8f, 0f);
            collider.height = 1.6f;
            collider.radius = 0.46f;
            collider.isTrigger = false;

            if (!TryAttachPlayer(root.transform))
            {
                // A primitive capsule is 2 units tall, so a Y scale of 0.8 makes it 1.6 m,
                // matching the root collider. Its own collider is removed so the root collider is
                // the only one.
                var fallback = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                fallback.name = "FallbackMerchantVisual";
                fallback.transform.SetParent(root.transform, false);
                fallback.transform.localPosition = new Vector3(0f, 0.8f, 0f);
                fallback.transform.localScale = new Vector3(0.6f, 0.8f, 0.6f);
                Collider fallbackCollider = fallback.GetComponent<Collider>();
                if (fallbackCollider != null) { Object.Destroy(fallbackCollider); }
                Renderer renderer = fallback.GetComponent<Renderer>();
                if (renderer != null) { renderer.material.color = new Color(0.46f, 0.29f, 0.18f); }
                NamekeeperPlugin.Log.LogWarning("Female player visual unavailable: using fallback NPC shape");
            }
            root.SetActive(true);
            // Added after the body exists and the root is active, so Initialize's
            // GetComponentInChildren can find the clone's Animator.
            root.AddComponent<MerchantDialogue>().Initialize(shop);
            return root;
        }

        /// <summary>
        /// Model index passed both to VisEquipment's serialized field and to SetModel.
        /// </summary>
        private const int FemalePlayerModel = 1;
        private const string MerchantHair = "Hair6";
        private const string MerchantDress = "ArmorDress10";
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags PrivateInstanceMethod = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Returns false without throwing when the scene or prefab is absent. On any exception it
        /// destroys the partial clone, logs the error, and lets Create use the capsule. The finally
        /// block restores the init flag on every path.
        /// </summary>
        private static bool TryAttachPlayer(Transform holder)
        {
            if (ZNetScene.instance == null) { return false; }
            GameObject original = ZNetScene.instance.GetPrefab("Player");
            if (original == null) { return false; }
            bool previousInit = ZNetView.m_forceDisableInit;
            GameObject clone = null;
            try
            {
                // A player prefab has a real ZNetView, but this clone is purely presentational, so
                // native network initialization is forced off while it is instantiated.
                ZNetView.m_forceDisableInit = true;
                clone = Object.Instantiate(original, holder);
                clone.name = "NamekeeperPlayerVisual";
                clone.transform.localPosition = Vector3.zero;
                clone.transform.localRotation = Quaternion.identity;
                clone.transform.localScale = Vector3.one;
                PreparePlayerAppearance(clone);
                StripGameplayComponents(clone);
                Animator animator = clone.GetComponentInChildren<Animator>(true);
                // MerchantDialogue plays its emotes through this Animator, so its absence is
                // treated as a failure and leads to the fallback.
                if (animator == null) { throw new InvalidOperationException("Player prefab has no Animator"); }
                // Without root motion, the emote clips cannot move the body away from its holder.
                animator.applyRootMotion = false;
                animator.enabled = true;
                return true;
            }
            catch (Exception ex)
            {
                if (clone != null) { Object.DestroyImmediate(clone); }
                NamekeeperPlugin.Log.LogWarning("Female player appearance setup failed: " + ex);
                return false;
            }
            finally
            {
                ZNetView.m_forceDisableInit = previousInit;
            }
        }

        /// <summary>
        /// Sets VisEquipment's private fields, runs its Awake by reflection, applies the model,
        /// colours and items, and runs two update passes. It then disables the component, calls its
        /// OnDisable and destroys it, so the applied look stays on the clone's child objects. A
        /// missing field or method throws, which sends TryAttachPlayer to the fallback.
        /// </summary>
        private static void PreparePlayerAppearance(GameObject clone)
        {
            VisEquipment visual = clone.GetComponent<VisEquipment>();
            if (visual == null) { throw new InvalidOperationException("Player prefab has no VisEquipment"); }
            // The setters take items as stable hashes of the prefab names.
            int hair = MerchantHair.GetStableHashCode();
            int dress = MerchantDress.GetStableHashCode();
            Vector3 skin = new Vector3(0.78f, 0.61f, 0.49f);
            Vector3 hairColor = new Vector3(0.18f, 0.08f, 0.035f);

            // Use VisEquipment's own serialized initializer: no random model, no NPC hair or
            // beard roll, a stable female model, and fixed skin/hair values.
            SetField(visual, "m_randomModelIndex", false);
            SetField(visual, "m_npcHairChance", 0f);
            SetField(visual, "m_npcBeardChance", 0f);
            SetField(visual, "m_modelIndex", FemalePlayerModel);
            SetField(visual, "m_currentModelIndex", -1);
            SetField(visual, "m_skinColor", skin);
            SetField(visual, "m_hairColor", hairColor);
            InvokePrivate(visual, "Awake");

            visual.SetModel(FemalePlayerModel);
            visual.SetSkinColor(skin);
            visual.SetHairColor(hairColor);
            visual.SetHairItem(hair);
            visual.SetBeardItem(0);
            visual.SetChestItem(dress);
            visual.SetLegItem(0);
            visual.CustomUpdate(0f, 0f);
            visual.CustomUpdate(0f, 0f);

            // Disabling before destroying makes this clone inert.
            visual.enabled = false;
            InvokePrivate(visual, "OnDisable");
            Object.DestroyImmediate(visual);
        }

        private static void SetField(VisEquipment target, string name, object value)
        {
            // Includes public and non-public instance fields. A missing field throws
            // MissingFieldException instead of failing silently.
            FieldInfo field = typeof(VisEquipment).GetField(name, InstanceFields);
            if (field == null) { throw new MissingFieldException(typeof(VisEquipment).FullName, name); }
            field.SetValue(target, value);
        }

        private static void InvokePrivate(VisEquipment target, string name)
        {
            MethodInfo method = typeof(VisEquipment).GetMethod(name, PrivateInstanceMethod);
            if (method == null) { throw new MissingMethodException(typeof(VisEquipment).FullName, name); }
            method.Invoke(target, null);
        }

        /// <summary>
        /// Uses DestroyImmediate so the components are gone before Create activates the root. The
        /// Animator is not a MonoBehaviour, so it survives.
        /// </summary>
        private static void StripGameplayComponents(GameObject clone)
        {
            foreach (MonoBehaviour behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null) { Object.DestroyImmediate(behaviour); }
            }
            foreach (Collider collider in clone.GetComponentsInChildren<Collider>(true))
            {
                if (collider != null) { Object.DestroyImmediate(collider); }
            }
            foreach (Rigidbody rigidbody in clone.GetComponentsInChildren<Rigidbody>(true))
            {
                if (rigidbody != null) { Object.DestroyImmediate(rigidbody); }
            }
            foreach (AudioSource audio in clone.GetComponentsInChildren<AudioSource>(true))
            {
                // Stopped before destruction so no sound from the prefab is heard.
                audio.Stop();
                Object.DestroyImmediate(audio);
            }
            foreach (ParticleSystem particle in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Stops and clears emitted particles before the system is removed.
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                Object.DestroyImmediate(particle);
            }
            foreach (ParticleSystemRenderer particle in clone.GetComponentsInChildren<ParticleSystemRenderer>(true))
            {
                if (particle != null) { Object.DestroyImmediate(particle); }
            }
            foreach (Light light in clone.GetComponentsInChildren<Light>(true))
            {
                if (light != null) { Object.DestroyImmediate(light); }
            }
        }
    }

    /// <summary>
    /// Hover and use handling for the root's capsule collider, bound to the shop that Create
    /// assigns.
    /// </summary>
    internal sealed class MerchantInteraction : MonoBehaviour, Hoverable, Interactable
    {
        internal ShopState Shop;

        public string GetHoverName() { return L.T("Namekeeper", "Хранительница имён"); }

        public string GetHoverText()
        {
            // Hover text is blank while the shop UI is open, so the prompt does not overlap it.
            if (Shop == null || (NamekeeperPlugin.Instance != null && NamekeeperPlugin.Instance.Ui != null && NamekeeperPlugin.Instance.Ui.IsOpen)) { return ""; }
            string name = "<color=#F1D7A0><b>" + GetHoverName() + "</b></color>";
            string reason;
            if (!Shop.CanServe(out reason)) { return name + "\n<color=#D6A97A>" + reason + "</color>"; }
            string key = L.Vanilla("$KEY_Use");
            // Falls back to "E" when the key name comes back empty or as an untranslated "$"
            // token.
            if (string.IsNullOrEmpty(key) || key.StartsWith("$", StringComparison.Ordinal)) { key = "E"; }
            return name + "\n[<color=#EFC36B><b>" + key + "</b></color>] " + L.T("Personalize item", "Изменить предмет");
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Only a tap by the local player counts, and only within 3.5 m of the merchant.
            if (hold || Shop == null || user != Player.m_localPlayer) { return false; }
            if (Vector3.Distance(user.transform.position, transform.position) > 3.5f) { return false; }
            string reason;
            if (!Shop.CanServe(out reason))
            {
                // Any refusal from CanServe plays the NoRoof cue and shows the reason at the
                // centre of the screen.
                Shop.Speak(DialogueCue.NoRoof);
                if (MessageHud.instance != null) { MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, reason, 0, null, false, true); }
                return false;
            }
            NamekeeperPlugin.Instance?.Ui?.Open(Shop);
            return true;
        }

        public float GetHoverOffset() { return 0f; }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            // Using an item on the merchant is always refused; the local player also hears the
            // ItemUnavailable cue.
            if (user == Player.m_localPlayer) { Shop?.Speak(DialogueCue.ItemUnavailable); }
            return false;
        }
    }

    internal static class NamekeeperEffects
    {
        /// <summary>
        /// Creates a one-shot burst of 35 gold particles from a 0.4 m sphere at the position. The
        /// holder is destroyed after 3 s, well after the 1.05 s particle lifetime.
        /// </summary>
        internal static void Play(Vector3 position)
        {
            var holder = new GameObject("NamekeeperGoldSparkles") { transform = { position = position } };
            var system = holder.AddComponent<ParticleSystem>();
            // A new system plays on awake, and a playing one refuses a new duration.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = system.main;
            main.loop = false;
            main.duration = 1.15f;
            main.startLifetime = 1.05f;
            main.startSpeed = 1.7f;
            main.startSize = 0.09f;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.77f, 0.25f, 1f));
            // The cap of 42 is above the burst of 35, so none of the burst is dropped.
            main.maxParticles = 42;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            ParticleSystem.EmissionModule emission = system.emission;
            // With emission off, only the explicit Emit burst spawns. The final StopEmitting lets
            // those particles live out their lifetime.
            emission.enabled = false;
            ParticleSystem.ShapeModule shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.4f;
            system.Emit(35);
            system.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            Object.Destroy(holder, 3f);
        }
    }
}
