/*
 * Registers the workshop and its separate roof as hammer pieces with Jotunn, and keeps the two
 * linked once placed. Register builds both prefabs with ShopModel, copies workbench settings onto
 * them and adds snap anchors; the workshop also gets a roof preview, ShopRoofAssembly and
 * ShopState. On a networked workshop, the owner's ShopRoofAssembly passes its stored state to
 * RoofMigration, which may spawn the roof. The two ZDOs then record each other, and ShopRoofPart
 * reprices that roof. ShopSanctuary and two Harmony patches make shop locations and active camps
 * no-build areas, clear vegetation and block monsters at the locations, and suppress clutter at
 * active camps.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class ShopRegistry
    {
        internal const string PrefabName = "SN_NamekeeperShop";
        internal const string RoofPrefabName = "SN_NamekeeperRoof";
        /// <summary>
        /// Set only after both pieces are registered, so a failed attempt leaves it false.
        /// </summary>
        private static bool _registered;
        private static GameObject _shopPrefab;
        private static GameObject _roofPrefab;
        /// <summary>
        /// Limits the recipe warning to one log entry until a refresh succeeds again.
        /// </summary>
        private static bool _recipeRequirementsWarningLogged;

        internal static void Register()
        {
            if (_registered) return;
            try
            {
                // The vanilla workbench supplies the icon, place effect and damage settings for
                // both pieces. Without its Piece and WearNTear, the throw happens before anything
                // is registered.
                GameObject workbench = PrefabManager.Instance.GetPrefab("piece_workbench");
                Piece sourcePiece = workbench != null ? workbench.GetComponent<Piece>() : null;
                WearNTear sourceWear = workbench != null ? workbench.GetComponent<WearNTear>() : null;
                if (sourcePiece == null || sourceWear == null)
                    throw new InvalidOperationException("Native workbench building components are unavailable");

                PieceConfig shop = Config("$sn_namekeeper_shop", "$sn_namekeeper_shop_desc");
                SetShopRequirements(shop);
                // A provisional icon; RegisterPiece later overwrites config.Icon with the icon
                // that ShopIcons assigns.
                shop.Icon = sourcePiece.m_icon;
                CustomPiece customShop = new CustomPiece(PrefabName, true, shop);
                GameObject prefab = customShop.PiecePrefab;
                _shopPrefab = prefab;
                PrepareRoot(prefab, sourcePiece, sourceWear, false);
                ShopModel.BuildBody(prefab.transform);
                // A copy of the roof is previewed where the roof piece is placed;
                // the roof assembly hides it once the workshop is networked.
                GameObject roofPreview = new GameObject(ShopRoofAssembly.PreviewName);
                roofPreview.transform.SetParent(prefab.transform, false);
                // This is the same offset ShopRoofAssembly uses when it spawns the real roof, so
                // the preview shows where the roof will appear.
                roofPreview.transform.localPosition = Vector3.up * WorkshopLayout.RoofHeight;
                ShopModel.BuildRoof(roofPreview.transform);
                AddAnchors(prefab.transform, WorkshopLayout.BodyAnchors());
                prefab.AddComponent<ShopRoofAssembly>();
                prefab.AddComponent<ShopState>();
                // If Jotunn rejects the shop, the throw stops Register here and the roof piece is
                // never created.
                RegisterPiece(customShop, shop, false);
                NamekeeperPlugin.Log.LogInfo("Registered persistent shop " + PrefabName);

                PieceConfig roof = Config("$sn_namekeeper_roof", "$sn_namekeeper_roof_desc");
                SetRoofRequirements(roof);
                roof.Icon = sourcePiece.m_icon;
                CustomPiece customRoof = new CustomPiece(RoofPrefabName, true, roof);
                _roofPrefab = customRoof.PiecePrefab;
                PrepareRoot(customRoof.PiecePrefab, sourcePiece, sourceWear, true);
                ShopModel.BuildRoof(customRoof.PiecePrefab.transform);
                AddAnchors(customRoof.PiecePrefab.transform, WorkshopLayout.RoofAnchors());
                customRoof.PiecePrefab.AddComponent<ShopRoofPart>();
                RegisterPiece(customRoof, roof, true);
                _registered = true;
                NamekeeperPlugin.Log.LogInfo("Registered workshop, separate roof and native snap anchors");
                // Runs after both prefab fields are set, so the enable or disable reaches both
                // pieces.
                ApplyOperatingMode();
                ShopWorldLocations.Register(_shopPrefab);
            }
            catch (Exception e)
            {
                NamekeeperPlugin.Log.LogError("Shop registration failed: " + e);
            }
            finally
            {
                // Unsubscribes on success and failure alike, so this event handler never runs
                // Register a second time.
                PrefabManager.OnVanillaPrefabsAvailable -= Register;
            }
        }

        /// <summary>
        /// Pushes the current config costs into the registered shop piece's resource list. The
        /// amounts follow the order in which SetShopRequirements adds them: Wood, FineWood,
        /// RoundLog, Stone, Coins. Returns false before registration, when the prefab has no Piece,
        /// or when TryApply reports failure.
        /// </summary>
        internal static bool RefreshSynchronizedRecipes()
        {
            if (_shopPrefab == null) return false;
            Piece shopPiece = _shopPrefab.GetComponent<Piece>();
            int[] amounts = { NamekeeperPlugin.WoodCost.Value,
                NamekeeperPlugin.FineWoodCost.Value, NamekeeperPlugin.CoreWoodCost.Value,
                NamekeeperPlugin.StoneCost.Value, NamekeeperPlugin.ShopCoinCost.Value };
            if (shopPiece == null ||
                !RecipeRequirementAmounts.TryApply(shopPiece.m_resources, amounts))
            {
                if (!_recipeRequirementsWarningLogged)
                {
                    NamekeeperPlugin.Log.LogWarning(
                        "Could not update the synchronized shop recipe because its vanilla resource references are incomplete; retaining the existing recipe.");
                    _recipeRequirementsWarningLogged = true;
                }
                return false;
            }
            _recipeRequirementsWarningLogged = false;
            return true;
        }

        /// <summary>
        /// Enables or disables both pieces in the hammer together, following
        /// ShopWorldLocations.IsBuildableMode; a prefab that is not registered yet is skipped.
        /// </summary>
        internal static void ApplyOperatingMode()
        {
            bool active = ShopWorldLocations.IsBuildableMode;
            SetHammerAvailability(_shopPrefab, active);
            SetHammerAvailability(_roofPrefab, active);
        }

        private static void SetHammerAvailability(GameObject prefab, bool available)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece != null) piece.m_enabled = available;
        }

        private static void SetShopRequirements(PieceConfig config)
        {
            // Cleared first, so the list holds exactly these five entries in the order that
            // RefreshSynchronizedRecipes' amounts array expects. Each entry has recover set to
            // true.
            config.Requirements = Array.Empty<RequirementConfig>();
            config.AddRequirement(new RequirementConfig("Wood",
                NamekeeperPlugin.WoodCost.Value, 0, true));
            config.AddRequirement(new RequirementConfig("FineWood",
                NamekeeperPlugin.FineWoodCost.Value, 0, true));
            config.AddRequirement(new RequirementConfig("RoundLog",
                NamekeeperPlugin.CoreWoodCost.Value, 0, true));
            config.AddRequirement(new RequirementConfig("Stone",
                NamekeeperPlugin.StoneCost.Value, 0, true));
            config.AddRequirement(new RequirementConfig("Coins",
                NamekeeperPlugin.ShopCoinCost.Value, 0, true));
        }

        private static void SetRoofRequirements(PieceConfig config)
        {
            config.Requirements = Array.Empty<RequirementConfig>();
            // The roof's base recipe is wood only; ShopRoofPart reprices a roof that came with a
            // workshop.
            config.AddRequirement(new RequirementConfig("Wood", WorkshopLayout.RoofWood, 0, true));
        }

        /// <summary>
        /// The icon from ShopIcons is copied back into the config before Jotunn adds the piece. A
        /// rejection throws and ends Register.
        /// </summary>
        private static void RegisterPiece(CustomPiece custom, PieceConfig config, bool roof)
        {
            ShopIcons.Assign(custom.PiecePrefab, roof);
            config.Icon = custom.PiecePrefab.GetComponent<Piece>().m_icon;
            if (!PieceManager.Instance.AddPiece(custom))
                throw new InvalidOperationException("Jotunn rejected building " + custom.PiecePrefab.name);
        }

        private static PieceConfig Config(string name, string description)
        {
            return new PieceConfig
            {
                Name = name, Description = description, PieceTable = "Hammer",
                Category = "Misc", CraftingStation = "piece_workbench"
            };
        }

        /// <summary>
        /// Strips the root's own colliders, renderer and filter, so collision and visuals come only
        /// from the child parts, and then copies workbench settings. Body and roof differ only in
        /// health (1200 vs 400) and in m_noClipping, m_notOnTiltingSurface and m_noSupportWear,
        /// which are true for the body and false for the roof.
        /// </summary>
        private static void PrepareRoot(GameObject prefab, Piece source, WearNTear sourceWear,
            bool roof)
        {
            if (prefab == null) throw new InvalidOperationException("Jotunn did not create building prefab");
            foreach (Collider collider in prefab.GetComponents<Collider>())
                UnityEngine.Object.DestroyImmediate(collider);
            MeshRenderer renderer = prefab.GetComponent<MeshRenderer>();
            if (renderer != null) UnityEngine.Object.DestroyImmediate(renderer);
            MeshFilter filter = prefab.GetComponent<MeshFilter>();
            if (filter != null) UnityEngine.Object.DestroyImmediate(filter);

            // A prefab without a Piece throws on the next assignment, and Register catches that
            // throw.
            Piece piece = prefab.GetComponent<Piece>();
            // The child pieces supply the structural collision; the root has none.
            piece.m_placeEffect = source.m_placeEffect;
            piece.m_canBeRemoved = true;
            piece.m_canRotate = true;
            piece.m_clipGround = false;
            piece.m_groundPiece = false;
            piece.m_noClipping = !roof;
            piece.m_notOnTiltingSurface = !roof;

            // A new WearNTear is added rather than copied, taking selected fields from the
            // workbench's WearNTear, and fragment creation is turned off.
            WearNTear wear = prefab.AddComponent<WearNTear>();
            wear.m_health = roof ? 400f : 1200f;
            wear.m_materialType = sourceWear.m_materialType;
            wear.m_damages = sourceWear.m_damages;
            wear.m_destroyedEffect = sourceWear.m_destroyedEffect;
            wear.m_hitEffect = sourceWear.m_hitEffect;
            wear.m_switchEffect = sourceWear.m_switchEffect;
            wear.m_noRoofWear = false;
            wear.m_noSupportWear = !roof;
            wear.m_supports = true;
            wear.m_autoCreateFragments = false;
            wear.m_burnable = sourceWear.m_burnable;
        }

        /// <summary>
        /// Each anchor becomes an empty child tagged snappoint, named from its key and placed at
        /// the anchor's local position.
        /// </summary>
        private static void AddAnchors(Transform root, IEnumerable<SnapAnchor> anchors)
        {
            foreach (SnapAnchor anchor in anchors)
            {
                GameObject marker = new GameObject("$sn_snap_" + anchor.Key);
                marker.tag = "snappoint";
                marker.transform.SetParent(root, false);
                marker.transform.localPosition = new Vector3(anchor.X, anchor.Y, anchor.Z);
            }
        }
    }

    /// <summary>Hides the roof preview and adds the separate roof piece to a placed workshop.</summary>
    internal sealed class ShopRoofAssembly : MonoBehaviour
    {
        internal const string PreviewName = "RoofPreview";
        /// <summary>
        /// Both keys are stored on the workshop's ZDO: one holds the migration state for
        /// RoofMigration, the other the ZDOID of the roof it spawned.
        /// </summary>
        private const string StateKey = "sn_namekeeper_roof_migration";
        private const string RoofKey = "sn_namekeeper_roof_id";
        private ZNetView _view;
        /// <summary>
        /// Throttles Update to one pass per second.
        /// </summary>
        private float _next;
        private bool _previewHidden;

        private void Awake()
        {
            _view = GetComponent<ZNetView>();
            // The roof is a separate building object, so remove it with the workshop.
            WearNTear wear = GetComponent<WearNTear>();
            if (wear != null) wear.m_onDestroyed += RemoveIncludedRoof;
            // The roof model copy is preview-only; hide it once the workshop is networked.
            if (_view != null && _view.IsValid())
            {
                // If the view is not valid yet, _previewHidden stays false, and Update hides the
                // preview on its first pass after the view becomes valid.
                Transform preview = transform.Find(PreviewName);
                if (preview != null) preview.gameObject.SetActive(false);
                _previewHidden = true;
            }
        }

        private void Update()
        {
            if (Time.time < _next) return;
            _next = Time.time + 1f;
            if (_view == null || !_view.IsValid() || ZNetScene.instance == null) return;

            if (!_previewHidden)
            {
                Transform preview = transform.Find(PreviewName);
                if (preview != null) preview.gameObject.SetActive(false);
                _previewHidden = true;
            }

            // Only the owner of the workshop runs the roof migration.
            if (!_view.IsOwner()) return;

            ZDO zdo = _view.GetZDO();
            int migration = zdo.GetInt(StateKey, 0);
            ZDOID roofId = zdo.GetZDOID(RoofKey);
            // Only true when a roof ZDOID is stored and that ZDO still exists, so a removed roof
            // counts as absent.
            bool live = roofId != ZDOID.None && ZDOMan.instance.GetZDO(roofId) != null;

            // May be null; RoofMigration learns this through its third argument.
            GameObject roofPrefab = ZNetScene.instance.GetPrefab(ShopRegistry.RoofPrefabName);
            GameObject created = null;
            try
            {
                // RoofMigration.Initialize receives the stored state, ownership, prefab
                // availability and the live flag, saves state through the first callback, and may
                // call the spawn delegate. The spawn places the roof RoofHeight above the workshop
                // with the workshop's rotation, and fails if the roof has no valid view.
                RoofMigration.Initialize(migration, _view.IsOwner(),
                    roofPrefab != null, live, value => zdo.Set(StateKey, value),
                    delegate
                {
                    created = UnityEngine.Object.Instantiate(roofPrefab,
                        transform.TransformPoint(Vector3.up * WorkshopLayout.RoofHeight),
                        transform.rotation);
                    ZNetView roof = created.GetComponent<ZNetView>();
                    if (roof == null || !roof.IsValid()) throw new InvalidOperationException("Roof has no persistent ZDO");
                    // The roof records the workshop's uid and is repriced. The workshop then
                    // stores the roof's uid, which the live check and RemoveIncludedRoof read.
                    created.GetComponent<ShopRoofPart>().MarkIncluded(zdo.m_uid);
                    zdo.Set(RoofKey, roof.GetZDO().m_uid);
                });
            }
            catch (Exception e)
            {
                // Only a roof spawned in this pass is destroyed; Update runs the migration again a
                // second later.
                if (created != null) ZNetScene.instance.Destroy(created);
                NamekeeperPlugin.Log.LogError("Roof migration incomplete; build a replacement with the hammer: " + e);
            }
        }

        private void RemoveIncludedRoof()
        {
            // Runs only on the owner. When the roof is not loaded, FindInstance returns null and
            // nothing is removed.
            if (_view == null || !_view.IsValid() || !_view.IsOwner()) return;
            ZDOID roofId = _view.GetZDO().GetZDOID(RoofKey);
            GameObject roof = roofId != ZDOID.None
                ? ZNetScene.instance.FindInstance(roofId) : null;
            if (roof == null) return;
            ZNetView roofView = roof.GetComponent<ZNetView>();
            if (roofView == null || !roofView.IsValid()) return;
            // Claim the roof before destroying it.
            roofView.ClaimOwnership();
            ZNetScene.instance.Destroy(roof);
        }
    }

    /// <summary>Repriced accounting for an existing roof that the shop already includes.</summary>
    internal sealed class ShopRoofPart : MonoBehaviour
    {
        /// <summary>
        /// Stored on the roof's own ZDO: whether a workshop included this roof, and that workshop's
        /// ZDOID.
        /// </summary>
        private const string IncludedKey = "sn_namekeeper_roof_included";
        private const string ParentKey = "sn_namekeeper_roof_parent";
        private ZNetView _view;
        private float _next;
        /// <summary>
        /// Records whether the included pricing is on this instance's Piece, so that Update applies
        /// it only once.
        /// </summary>
        private bool _includedApplied;

        private void Awake()
        {
            _view = GetComponent<ZNetView>();
            // Apply the stored state now; Update re-checks it later.
            if (_view != null && _view.IsValid())
                ApplyRefund(_view.GetZDO().GetBool(IncludedKey, false));
        }

        internal void MarkIncluded(ZDOID parent)
        {
            // Caller is the shop owner and therefore owns this new roof ZDO.
            _view.GetZDO().Set(IncludedKey, true);
            _view.GetZDO().Set(ParentKey, parent);
            // Applied at once, so the repricing does not wait for Update.
            ApplyRefund(true);
        }

        private void ApplyRefund(bool included)
        {
            Piece piece = GetComponent<Piece>();
            // Replaces this instance's resource list with what RoofRequirements.ForInstance
            // returns for the flag. Only Awake can pass false; every later call passes true.
            piece.m_resources = RoofRequirements.ForInstance(piece.m_resources, included);
            _includedApplied = included;
        }

        private void Update()
        {
            if (Time.time < _next) return;
            _next = Time.time + 2f;
            if (_view == null || !_view.IsValid()) return;
            // Catches the flag if it is set on the ZDO after Awake, checking every two seconds. A
            // flag that later turns false does not undo the pricing.
            if (!_view.GetZDO().GetBool(IncludedKey, false)) return;
            if (!_includedApplied) ApplyRefund(true);
        }
    }

    /// <summary>
    /// Keeps the Meadows shop locations and active camps free of building,
    /// grass and monsters within a twelve-metre radius.
    /// </summary>
    internal static class ShopSanctuary
    {
        /// <summary>
        /// Used for the camp footprint test and the no-monster sphere; the vegetation clearing uses
        /// 12.5.
        /// </summary>
        internal const float Radius = 12f;
        private const string LocationPrefix = "SN_Namekeeper_Meadows_";

        /// <summary>
        /// Drops everything from "(Clone)" onward, then accepts only the prefix followed by exactly
        /// 01, 02 or 03. For example, SN_Namekeeper_Meadows_02(Clone) matches, while a suffix of 04
        /// or 2 does not.
        /// </summary>
        internal static bool IsLocationName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            int suffix = name.IndexOf("(Clone)", StringComparison.Ordinal);
            if (suffix >= 0) name = name.Substring(0, suffix);
            if (!name.StartsWith(LocationPrefix, StringComparison.Ordinal)) return false;
            string number = name.Substring(LocationPrefix.Length);
            return number == "01" || number == "02" || number == "03";
        }

        /// <summary>
        /// Active camps are tested first; otherwise the Location found at the position must carry a
        /// shop name.
        /// </summary>
        internal static bool Contains(Vector3 position)
        {
            if (ContainsActiveCamp(position)) return true;
            Location location = Location.GetLocation(position, false);
            return location != null && IsLocationName(location.gameObject.name);
        }

        /// <summary>
        /// Only x and z are compared, so height does not matter, and null entries in
        /// WorldCamp.Active are skipped.
        /// </summary>
        internal static bool ContainsActiveCamp(Vector3 position)
        {
            foreach (WorldCamp camp in WorldCamp.Active)
            {
                if (camp != null && CampFootprint.Contains(position.x, position.z,
                    camp.transform.position.x, camp.transform.position.z, Radius)) return true;
            }
            return false;
        }

        /// <summary>
        /// Each feature is created only when no child of that name exists yet, so repeated calls
        /// for the same location add nothing.
        /// </summary>
        internal static void InstallLocationFeatures(Location location)
        {
            if (location == null || !IsLocationName(location.gameObject.name)) return;
            // Clears vegetation around the location.
            if (location.transform.Find("NamekeeperClearGrass") == null)
            {
                GameObject clear = new GameObject("NamekeeperClearGrass");
                // Left inactive here, and handed to WorldCamp.ActivateTerrain once configured.
                clear.SetActive(false);
                clear.transform.SetParent(location.transform, false);
                TerrainModifier paint = clear.AddComponent<TerrainModifier>();
                paint.m_paintCleared = true;
                paint.m_paintType = TerrainModifier.PaintType.ClearVegetation;
                paint.m_square = false;
                // 12.5 reaches slightly past the 12 m Radius.
                paint.m_paintRadius = 12.5f;
                paint.m_paintStrength = 100f;
                paint.m_paintHeightCheck = false;
                WorldCamp.ActivateTerrain(clear);
            }

            if (location.transform.Find("NamekeeperNoMonstersArea") == null)
            {
                GameObject safeZone = new GameObject("NamekeeperNoMonstersArea");
                // Stays inactive while the trigger and effect area are configured, and is
                // activated last so it starts with its final settings.
                safeZone.SetActive(false);
                safeZone.transform.SetParent(location.transform, false);
                SphereCollider sphere = safeZone.AddComponent<SphereCollider>();
                sphere.radius = Radius;
                sphere.isTrigger = true;
                EffectArea area = safeZone.AddComponent<EffectArea>();
                area.m_type = EffectArea.Type.NoMonsters;
                area.m_playerOnly = false;
                safeZone.SetActive(true);
            }
        }
    }

    [HarmonyPatch(typeof(ClutterSystem), "GetGroundInfo")]
    internal static class NamekeeperCampClutterGuard
    {
        /// <summary>
        /// __0 is GetGroundInfo's first argument, the queried position. Returning false skips the
        /// original method and reports no ground info at active camps; any other position runs the
        /// original unchanged.
        /// </summary>
        private static bool Prefix(Vector3 __0, ref bool __result)
        {
            if (!ShopSanctuary.ContainsActiveCamp(__0)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Location), "IsInsideNoBuildLocation")]
    internal static class NamekeeperCampNoBuild
    {
        /// <summary>
        /// Can only turn the result true: sanctuary positions become no-build, and all others keep
        /// the original answer.
        /// </summary>
        private static void Postfix(Vector3 __0, ref bool __result)
        {
            if (ShopSanctuary.Contains(__0)) __result = true;
        }
    }
}
