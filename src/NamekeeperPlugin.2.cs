using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using JetBrains.Annotations;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class NativeWorkshopAssets
    {
        private static readonly Dictionary<string, GameObject> Sources = new Dictionary<string, GameObject>();

        internal static void Remember(string name, GameObject source)
        {
            if (source != null)
            {
                Sources[name] = source;
            }
        }

        internal static GameObject Source(string name)
        {
            if (Sources.TryGetValue(name, out GameObject cached) && cached != null)
            {
                return cached;
            }
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab == null)
            {
                throw new InvalidOperationException("Native workshop prefab unavailable: " + name);
            }
            Sources[name] = prefab;
            return prefab;
        }

        internal static Transform Add(Transform parent, string prefab,
            Vector3 position, Vector3 scale, float yaw = 0f, bool solid = true,
            bool roof = false, bool includeDoorLeaf = false)
        {
            GameObject source = Source(prefab);
            WearNTear wear = source.GetComponent<WearNTear>();
            // Template pieces keep their intact look on m_new when present; copying from there
            // avoids picking up worn or broken variants.
            Transform root = wear != null && wear.m_new != null ? wear.m_new.transform : source.transform;
            // The door leaf is looked up from the structure root, not the template root, because
            // it can sit beside m_new.
            Transform doorLeaf = includeDoorLeaf ? source.transform.Find("door") : null;
            HashSet<Renderer> selected = new HashSet<Renderer>();
            // Healthy visuals live on and below the template root. A second door leaf
            // can live on the structure root beside that root, so search the prefab.
            LOD[] lods;
            HashSet<Renderer> allLods = new HashSet<Renderer>();
            HashSet<Renderer> firstLods = new HashSet<Renderer>();
            // Renderers that belong to any LOD level are tracked so only the highest-detail level
            // (index 0) is copied; lower levels would overlap it.
            foreach (LODGroup group in source.GetComponentsInChildren<LODGroup>(true))
            {
                lods = group.GetLODs();
                for (int index = 0; index < lods.Length; index++)
                {
                    foreach (Renderer renderer in lods[index].renderers)
                    {
                        if (renderer == null)
                        {
                            continue;
                        }
                        allLods.Add(renderer);
                        if (index == 0)
                        {
                            firstLods.Add(renderer);
                        }
                    }
                }
            }

            SelectMeshes(root, allLods, firstLods, selected);
            if (doorLeaf != null)
            {
                SelectMeshes(doorLeaf, allLods, firstLods, selected);
            }
            // This check comes after selection so a requested door leaf that is missing fails
            // loudly instead of producing a doorless copy.
            if (includeDoorLeaf && doorLeaf == null)
            {
                throw new InvalidOperationException("Native wooden door leaf unavailable");
            }
            if (selected.Count == 0)
            {
                throw new InvalidOperationException("No healthy native meshes: " + prefab);
            }

            // Copies go on the "piece" layer so they behave like built pieces; layer 0 is used if
            // that layer name does not exist.
            int layer = LayerMask.NameToLayer("piece");
            if (layer < 0)
            {
                layer = 0;
            }
            // The source root's own transform is not copied; the caller's position, yaw and scale
            // replace it below.
            Transform copy = CopyNode(source.transform, parent, source.transform,
                wear, selected, solid, roof, layer);
            copy.name = "Native_" + prefab;
            copy.localPosition = position;
            copy.localRotation = Quaternion.Euler(0f, yaw, 0f);
            copy.localScale = scale;
            return copy;
        }

        internal static Transform AddItemVisual(Transform parent, string prefab)
        {
            GameObject source = Source(prefab);
            // Item prefabs keep their visible model under "attach"; without it the item cannot be
            // shown.
            Transform attach = source.transform.Find("attach");
            if (attach == null)
            {
                throw new InvalidOperationException("Native item attach missing: " + prefab);
            }

            HashSet<Renderer> selected = new HashSet<Renderer>();
            foreach (MeshRenderer renderer in attach.GetComponentsInChildren<MeshRenderer>(true))
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                {
                    selected.Add(renderer);
                }
            }
            if (selected.Count == 0)
            {
                throw new InvalidOperationException("Native item attach has no meshes: " + prefab);
            }

            GameObject holder = new GameObject("NativeItem_" + prefab);
            holder.transform.SetParent(parent, false);
            // If copying throws or yields no renderers, the half-built holder is destroyed so no
            // empty object is left under the parent.
            try
            {
                int layer = LayerMask.NameToLayer("piece");
                CopyNode(attach, holder.transform, source.transform, null, selected,
                    false, false, layer < 0 ? 0 : layer);
                if (holder.GetComponentsInChildren<MeshRenderer>(true).Length == 0)
                {
                    throw new InvalidOperationException("Item visual copy produced no renderers: " + prefab);
                }
                return holder.transform;
            }
            catch
            {
                UnityEngine.Object.DestroyImmediate(holder);
                throw;
            }
        }

        private static void SelectMeshes(Transform root, HashSet<Renderer> allLods,
            HashSet<Renderer> firstLods, HashSet<Renderer> selected)
        {
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                bool lod = allLods.Contains(renderer);
                // LOD renderers are kept only when in the first level; renderers outside any LOD
                // are kept only when enabled.
                if (lod ? !firstLods.Contains(renderer) : !renderer.enabled)
                {
                    continue;
                }
                // Any material whose shader name contains "Snow" (case-insensitive) excludes the
                // whole renderer, not just that material.
                bool snow = false;
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material != null && material.shader != null &&
                        material.shader.name.IndexOf("Snow", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        snow = true;
                    }
                }
                if (!snow)
                {
                    selected.Add(renderer);
                }
            }
        }

        /// <summary>
        /// Recursively rebuilds the source hierarchy with only selected meshes and, when solid,
        /// non-trigger colliders. Returns null when a non-root node ends up empty and is discarded.
        /// </summary>
        private static Transform CopyNode(Transform source, Transform parent,
            Transform sourceRoot, WearNTear wear, HashSet<Renderer> selected,
            bool solid, bool roof, int layer)
        {
            GameObject node = new GameObject(source.name)
            {
                layer = layer,
                tag = roof ? "Untagged" : "leaky",
            };
            node.transform.SetParent(parent, false);
            // The root node's local transform is left at identity because Add overwrites it.
            if (source != sourceRoot)
            {
                node.transform.localPosition = source.localPosition;
                node.transform.localRotation = source.localRotation;
                node.transform.localScale = source.localScale;
            }

            MeshRenderer renderer = source.GetComponent<MeshRenderer>();
            MeshFilter filter = source.GetComponent<MeshFilter>();
            if (renderer != null && selected.Contains(renderer) &&
                filter != null && filter.sharedMesh != null)
            {
                MeshFilter copiedFilter = node.AddComponent<MeshFilter>();
                copiedFilter.sharedMesh = filter.sharedMesh;
                MeshRenderer copiedRenderer = node.AddComponent<MeshRenderer>();
                copiedRenderer.sharedMaterials = renderer.sharedMaterials;
                copiedRenderer.shadowCastingMode = renderer.shadowCastingMode;
                copiedRenderer.receiveShadows = renderer.receiveShadows;
            }
            if (solid)
            {
                foreach (Collider collider in source.GetComponents<Collider>())
                {
                    if (collider.enabled && !collider.isTrigger)
                    {
                        CopyCollider(collider, node);
                    }
                }
            }

            // Snap points are never copied, so the copy offers no snapping.
            foreach (Transform child in source)
            {
                if (child.CompareTag("snappoint"))
                {
                    continue;
                }
                // A child is visited if it is active, is the m_new template, or contains a
                // selected mesh, so inactive parents of selected meshes are still copied.
                if (child.gameObject.activeSelf || (wear != null && wear.m_new != null &&
                    child == wear.m_new.transform) || HasSelectedMesh(child, selected))
                {
                    // The worn, broken and wet variants of WearNTear are always skipped so only
                    // the healthy look is copied.
                    if (wear == null || ((wear.m_worn == null || child != wear.m_worn.transform) &&
                        (wear.m_broken == null || child != wear.m_broken.transform) &&
                        (wear.m_wet == null || child != wear.m_wet.transform)))
                    {
                        CopyNode(child, node.transform, sourceRoot, wear, selected,
                            solid, roof, layer);
                    }
                }
            }
            // Empty leaf nodes are removed. Because children are copied first, whole empty
            // branches collapse bottom-up.
            if (source != sourceRoot && node.transform.childCount == 0 &&
                node.GetComponent<Renderer>() == null && node.GetComponent<Collider>() == null)
            {
                UnityEngine.Object.DestroyImmediate(node);
                return null;
            }
            return node.transform;
        }

        private static bool HasSelectedMesh(Transform root, HashSet<Renderer> selected)
        {
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (selected.Contains(renderer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only box, mesh, sphere and capsule colliders are supported; any other type throws and
        /// stops the whole copy.
        /// </summary>
        private static void CopyCollider(Collider source, GameObject node)
        {
            Collider copied;
            BoxCollider box = source as BoxCollider;
            if (box != null)
            {
                BoxCollider copy = node.AddComponent<BoxCollider>();
                copy.center = box.center;
                copy.size = box.size;
                copied = copy;
            }
            else
            {
                MeshCollider mesh = source as MeshCollider;
                if (mesh != null)
                {
                    MeshCollider copy = node.AddComponent<MeshCollider>();
                    copy.sharedMesh = mesh.sharedMesh;
                    copy.convex = mesh.convex;
                    copied = copy;
                }
                else
                {
                    SphereCollider sphere = source as SphereCollider;
                    if (sphere != null)
                    {
                        SphereCollider copy = node.AddComponent<SphereCollider>();
                        copy.center = sphere.center;
                        copy.radius = sphere.radius;
                        copied = copy;
                    }
                    else
                    {
                        CapsuleCollider capsule = source as CapsuleCollider;
                        if (capsule == null)
                        {
                            throw new InvalidOperationException("Unsupported native collider: " + source.GetType().Name);
                        }
                        CapsuleCollider copy = node.AddComponent<CapsuleCollider>();
                        copy.center = capsule.center;
                        copy.radius = capsule.radius;
                        copy.height = capsule.height;
                        copy.direction = capsule.direction;
                        copied = copy;
                    }
                }
            }
            copied.sharedMaterial = source.sharedMaterial;
        }

        internal static Material SignMaterial()
        {
            GameObject source = Source("sign");
            WearNTear wear = source.GetComponent<WearNTear>();
            // Searches the healthy sign visuals for the first material with a main texture; throws
            // if none is found.
            foreach (MeshRenderer renderer in (wear != null && wear.m_new != null ? wear.m_new : source)
                .GetComponentsInChildren<MeshRenderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    if (material != null && material.shader != null &&
                        material.HasProperty("_MainTex") && material.mainTexture != null)
                    {
                        return material;
                    }
                }
            }
            throw new InvalidOperationException("Native sign wood material unavailable");
        }
    }

    internal static class PersonalizedText
    {
        internal const string NameKey = "com.selnovan.namekeeper.name";
        internal const string DescriptionKey = "com.selnovan.namekeeper.description";
        internal const string ResetNameKey = "com.selnovan.namekeeper.original-name";
        internal const string ResetDescriptionKey = "com.selnovan.namekeeper.original-description";
        internal const string NexusNameKey = "com.selnovan.valheimnexus.itemname.v1";
        internal const string NexusDescriptionKey = "com.selnovan.valheimnexus.itemdescription.v1";

        internal static string Read(IDictionary<string, string> data, string key)
        {
            return data != null && data.TryGetValue(key, out string value) ? value : null;
        }

        /// <summary>
        /// A name counts as owned only when non-empty, but an empty description counts, so a
        /// description can be set to blank on purpose.
        /// </summary>
        internal static bool Owns(IDictionary<string, string> data, bool description)
        {
            return description ?
                Read(data, DescriptionKey) != null || Read(data, ResetDescriptionKey) == "1" :
                !string.IsNullOrEmpty(Read(data, NameKey)) || Read(data, ResetNameKey) == "1";
        }

        /// <summary>
        /// Lookup order is own value, then an explicit reset to the original, then the Nexus key,
        /// then the original. A reset marker hides any Nexus text.
        /// </summary>
        internal static string Resolve(IDictionary<string, string> data,
            string original, bool description)
        {
            string key = description ? DescriptionKey : NameKey;
            string resetKey = description ? ResetDescriptionKey : ResetNameKey;
            string value = Read(data, key);
            if (description ? value != null : !string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (Read(data, resetKey) == "1")
            {
                return original;
            }
            string nexusKey = description ? NexusDescriptionKey : NexusNameKey;
            string nexus = Read(data, nexusKey);
            return string.IsNullOrEmpty(nexus) ? original : nexus;
        }

        /// <summary>
        /// With reset, a change is reported if an own value is stored or the shown text differs
        /// from the original.
        /// </summary>
        internal static bool Changes(IDictionary<string, string> data,
            string original, string text, bool reset, bool description)
        {
            return reset ?
                Read(data, description ? DescriptionKey : NameKey) != null ||
                    !string.Equals(Resolve(data, original, description), original, StringComparison.Ordinal) :
                !string.Equals(text, Resolve(data, original, description), StringComparison.Ordinal);
        }

        internal static void Apply(IDictionary<string, string> data,
            string original, string text, bool reset, bool description)
        {
            string key = description ? DescriptionKey : NameKey;
            string resetKey = description ? ResetDescriptionKey : ResetNameKey;
            // Setting text equal to the original is stored as a reset, not as a copy. This keeps
            // the Nexus fallback hidden without duplicating text.
            if (reset || string.Equals(text, original, StringComparison.Ordinal))
            {
                data.Remove(key);
                data[resetKey] = "1";
            }
            else
            {
                data[key] = text;
                data.Remove(resetKey);
            }
        }

        /// <summary>
        /// Replaces the longest original that prefixes body. An empty first original means the item
        /// had no description. In that case a new text is prepended with a blank line, and clearing
        /// it drops one leading newline.
        /// </summary>
        internal static string ReplaceDescription(string body, string replacement,
            params string[] originals)
        {
            string matched = null;
            foreach (string original in originals)
            {
                // Any original that is empty or does not match is skipped, so an empty first
                // original never matches here.
                if (string.IsNullOrEmpty(original) || !body.StartsWith(original, StringComparison.Ordinal))
                {
                    continue;
                }
                if (matched == null || original.Length > matched.Length)
                {
                    matched = original;
                }
            }
            if (matched != null)
            {
                string suffix = body.Substring(matched.Length);
                if (string.IsNullOrEmpty(originals[0]) && replacement.Length == 0 &&
                    suffix.StartsWith("\n", StringComparison.Ordinal))
                {
                    suffix = suffix.Substring(1);
                }
                return replacement + suffix;
            }
            return originals.Length > 0 && string.IsNullOrEmpty(originals[0]) &&
                replacement.Length > 0 ? replacement + "\n\n" + body : body;
        }

        /// <summary>
        /// Only the first line is matched against names. The rest of that line after the longest
        /// matching name, and all later lines, are kept.
        /// </summary>
        internal static string ReplaceHoverName(string body, string replacement,
            params string[] names)
        {
            int newline = body.IndexOf('\n');
            string line = newline < 0 ? body : body.Substring(0, newline);
            string matched = null;
            foreach (string name in names)
            {
                if (string.IsNullOrEmpty(name) || !line.StartsWith(name, StringComparison.Ordinal)) continue;
                if (matched == null || name.Length > matched.Length) matched = name;
            }
            string suffix = matched == null ? "" : line.Substring(matched.Length);
            return replacement + suffix + (newline < 0 ? "" : body.Substring(newline));
        }
    }

    internal static class RecipeRequirementAmounts
    {
        /// <summary>
        /// All or nothing: amounts are written only if the lengths match and every requirement has
        /// an item. Otherwise nothing changes.
        /// </summary>
        internal static bool TryApply(Piece.Requirement[] requirements,
            int[] amounts)
        {
            if (requirements == null || amounts == null ||
                requirements.Length != amounts.Length)
            {
                return false;
            }
            for (int index = 0; index < requirements.Length; index++)
            {
                if (requirements[index] == null ||
                    requirements[index].m_resItem == null)
                {
                    return false;
                }
            }
            for (int index = 0; index < requirements.Length; index++)
            {
                requirements[index].m_amount = amounts[index];
            }
            return true;
        }
    }

    internal sealed class RevealNamekeeperShopsCommand : ConsoleCommand
    {
        public override string Name
        {
            get { return "namekeeper_map"; }
        }

        public override string Help
        {
            get
            {
                return L.T(
                    "namekeeper_map <on|off> — admin: request or remove Namekeeper shop markers on your map",
                    "namekeeper_map <on|off> — администратор: показать или скрыть метки лавок на своей карте");
            }
        }

        public override List<string> CommandOptionList()
        {
            return new List<string> { "on", "off" };
        }

        public override void Run(string[] args)
        {
            RunCommand(args, null);
        }

        public override void Run(string[] args, Terminal context)
        {
            RunCommand(args, context);
        }

        private static void RunCommand(string[] args, Terminal context)
        {
            // With no argument, the command prints usage and the current marker state.
            if (args == null || args.Length != 1)
            {
                Reply(context, L.T(
                    "Usage: namekeeper_map <on|off>. Current state: " +
                        (ShopWorldLocations.MapMarkersVisible ? "on" : "off"),
                    "Использование: namekeeper_map <on|off>. Сейчас: " +
                        (ShopWorldLocations.MapMarkersVisible ? "включено" : "выключено")));
                return;
            }
            bool visible;
            if (string.Equals(args[0], "on", StringComparison.OrdinalIgnoreCase))
            {
                visible = true;
            }
            else if (string.Equals(args[0], "off", StringComparison.OrdinalIgnoreCase))
            {
                visible = false;
            }
            else
            {
                Reply(context, L.T(
                    "Usage: namekeeper_map <on|off>.",
                    "Использование: namekeeper_map <on|off>."));
                return;
            }

            // Visibility is set before the state checks, so the "on" request stays recorded even
            // when the reply reports it is pending or not ready.
            int found = ShopWorldLocations.SetMapMarkersVisible(visible);
            if (!visible)
            {
                Reply(context, L.T(
                    "Temporary Namekeeper shop markers were removed from your map.",
                    "Временные метки лавок имён удалены с твоей карты."));
                return;
            }
            // While a server request is pending the count is not known yet, so found is not
            // reported.
            if (ShopWorldLocations.MapRequestPending)
            {
                Reply(context, L.T(
                    "Requesting shop locations from the server. Markers will appear after its reply.",
                    "Запрашиваю координаты лавок у сервера. Метки появятся после ответа."));
                return;
            }
            if (!ShopWorldLocations.MapRevealRpcReady)
            {
                Reply(context, L.T(
                    "The map request is not ready yet. Wait until you are fully in the world, then try again.",
                    "Запрос карты пока не готов. Дождись полной загрузки мира и повтори команду."));
                return;
            }
            if (found == 0)
            {
                Reply(context, L.T(
                    "No generated Namekeeper shop locations were found in this world.",
                    "В этом мире пока не найдены сгенерированные лавки имён."));
                return;
            }
            Reply(context, L.T(
                "Showing " + found + " of 3 Namekeeper shop markers on your map.",
                "На твоей карте показано меток лавок: " + found + " из 3."));
        }

        /// <summary>
        /// Output goes to the invoking terminal when one is given, otherwise to the global console.
        /// It is dropped if neither exists.
        /// </summary>
        private static void Reply(Terminal context, string message)
        {
            if (context != null)
            {
                context.AddString(message);
            }
            else if (Console.instance != null)
            {
                Console.instance.Print(message);
            }
        }
    }

    internal static class RoofRequirements
    {
        /// <summary>
        /// Requirements are copied per instance so each piece can change refund flags without
        /// editing the shared prefab array.
        /// </summary>
        internal static Piece.Requirement[] ForInstance(
            Piece.Requirement[] original, bool included)
        {
            Piece.Requirement[] copy = new Piece.Requirement[original.Length];
            for (int index = 0; index < copy.Length; index++)
            {
                Piece.Requirement source = original[index];
                copy[index] = new Piece.Requirement
                {
                    m_resItem = source.m_resItem,
                    m_amount = source.m_amount,
                    m_amountPerLevel = source.m_amountPerLevel,
                    m_extraAmountOnlyOneIngredient = source.m_extraAmountOnlyOneIngredient,
                    m_upgraderResource = source.m_upgraderResource,
                    m_recover = source.m_recover && RoofMigration.CanRefund(included),
                };
            }
            return copy;
        }
    }

    /// <summary>
    /// Runs after the minimap updates its location pins. Only locations that already have a pin
    /// with an icon can be announced.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), "UpdateLocationPins")]
    internal static class ShopDiscovery
    {
        private const float NoticeRadius = 150f;
        private static float _nextCheck;
        private static Minimap _map;
        private static readonly Dictionary<Vector3, string> Locations = new Dictionary<Vector3, string>();

        [UsedImplicitly]
        private static void Postfix(Minimap __instance,
            Dictionary<Vector3, Minimap.PinData> ___m_locationPins)
        {
            Player local = Player.m_localPlayer;
            ZNet network = ZNet.instance;
            // Dedicated servers and partly loaded sessions are skipped because the notice needs a
            // local player, a world and the HUD.
            if (local == null || network == null || network.IsDedicated() ||
                network.GetWorld() == null || ZoneSystem.instance == null ||
                MessageHud.instance == null)
            {
                return;
            }
            // A new Minimap instance resets the throttle so the first check after reload is
            // immediate.
            if (_map != __instance)
            {
                _map = __instance;
                _nextCheck = 0f;
            }
            if (Time.time < _nextCheck)
            {
                return;
            }
            // Checks run at most once per second of game time.
            _nextCheck = Time.time + 1f;

            Locations.Clear();
            ZoneSystem.instance.GetLocationIcons(Locations);
            foreach (KeyValuePair<Vector3, string> item in Locations)
            {
                if (!ShopSanctuary.IsLocationName(item.Value) ||
                    !___m_locationPins.TryGetValue(item.Key, out Minimap.PinData pin) ||
                    pin.m_icon == null)
                {
                    continue;
                }
                Vector3 player = local.transform.position;
                if (!CampFootprint.Contains(player.x, player.z, item.Key.x, item.Key.z, NoticeRadius))
                {
                    continue;
                }
                // Positions are stored in tenths of a unit per world uid, so each shop is
                // announced once. For example, x = 123.46 gives key 1235.
                if (!CampDiscoveryMemory.Remember(
                    local.m_customData, network.GetWorld().m_uid,
                    Mathf.RoundToInt(item.Key.x * 10f), Mathf.RoundToInt(item.Key.z * 10f)))
                {
                    continue;
                }

                MessageHud.instance.ShowBiomeFoundMsg(
                    L.T("Namekeeper's Shop discovered", "Вы нашли лавку имён"), true);
                local.Message(MessageHud.MessageType.TopLeft,
                    L.T("Namekeeper's Shop marked on your map", "Лавка имён отмечена на карте"),
                    0, pin.m_icon);
            }
        }
    }

    internal static class ShopIcons
    {
        internal static void Assign(GameObject prefab, bool roof)
        {
            // With no graphics device (headless), icon setup is skipped entirely.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }
            Piece piece = prefab.GetComponent<Piece>();
            try
            {
                // The drawn silhouette is assigned first, so a failed or empty render still leaves
                // an icon.
                piece.m_icon = Fallback(roof);
                RenderManager.RenderRequest request = new RenderManager.RenderRequest(prefab)
                {
                    Width = 256,
                    Height = 256,
                    Rotation = Quaternion.Euler(15f, -35f, 0f),
                    UseCache = false,
                };
                Sprite rendered = RenderManager.Instance.Render(request);
                if (rendered != null)
                {
                    piece.m_icon = rendered;
                }
                else
                {
                    NamekeeperPlugin.Log.LogWarning("Workshop icon render unavailable; keeping custom silhouette");
                }
            }
            catch (Exception ex)
            {
                NamekeeperPlugin.Log.LogWarning("Workshop icon fallback: " + ex.Message);
            }
        }

        private static Sprite Fallback(bool roofOnly)
        {
            // Draws a 128×128 silhouette into a row-major buffer with y from the bottom. Rect
            // clips to the texture bounds.
            const int size = 128;
            Color[] pixels = new Color[size * size];
            void Rect(int x, int y, int width, int height, Color color)
            {
                for (int py = Mathf.Max(0, y); py < Mathf.Min(size, y + height); py++)
                {
                    for (int px = Mathf.Max(0, x); px < Mathf.Min(size, x + width); px++)
                    {
                        pixels[py * size + px] = color;
                    }
                }
            }
            Color brown = new Color(0.58f, 0.36f, 0.18f);
            Color dark = new Color(0.27f, 0.16f, 0.09f);
            Color gold = new Color(0.91f, 0.66f, 0.27f);
            if (!roofOnly)
            {
                Rect(20, 16, 88, 7, dark);
                Rect(26, 23, 8, 63, dark);
                Rect(94, 23, 8, 63, dark);
                Rect(34, 25, 60, 32, brown);
                Rect(20, 55, 88, 7, gold);
                Rect(44, 70, 40, 12, brown);
                Rect(30, 65, 5, 10, gold);
                Rect(93, 65, 5, 10, gold);
            }
            // Roof ridge: y = 110 − |x − 64| / 2 with integer division. It peaks at 110 at x = 64
            // and falls to 84 at x = 12.
            for (int x = 12; x < 116; x++)
            {
                int y = 110 - Mathf.Abs(x - 64) / 2;
                Rect(x, y - 10, 1, 10, brown);
                Rect(x, y - 12, 1, 3, dark);
            }
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = roofOnly ? "NamekeeperRoofIcon" : "NamekeeperShopIcon",
            };
            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
