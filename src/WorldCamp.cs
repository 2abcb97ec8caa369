/*
 * Sets up a locally decorated camp around a networked sanctuary object and keeps two pettable boar
 * displays alive beside it. When a sanctuary is spawned in a non-client spawn, two Harmony patches
 * work together: one sets a shared depth counter around ZoneSystem.SpawnLocation, and the other
 * checks that counter during ZNetView.Awake and stamps the owner's ZDO with LevelKey.
 * WorldCamp.Update retries every three seconds until the world and terrain exist. It then installs
 * a local no-build Location, adds a levelling TerrainModifier only if LevelKey is stamped,
 * registers the pet RPC, and places props copied from native camp assets that were loaded earlier
 * by LoadNativeCampSources. LegacyCampBoar hides older boar objects until their owner removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using SoftReferenceableAssets;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

/// <summary>One deterministic World-exclusive camp at Namekeeper's spawn.</summary>
internal sealed class WorldCamp : MonoBehaviour
{
    /// <summary>
    /// ZDO int that is nonzero only on camps stamped by CaptureGeneration; InstallTerrainAndArea
    /// reads it to decide whether to level the ground, and Update reads it for the ready log.
    /// </summary>
    internal const string LevelKey = "sn_namekeeper_level_045";
    /// <summary>
    /// A camp is added at its first setup attempt, even if setup then fails, and removed in
    /// OnDestroy.
    /// </summary>
    internal static readonly HashSet<WorldCamp> Active = new();
    // Loaded camp prefabs are held for the world's lifetime so their
    // shared assets stay loaded for repeated sanctuary placements.
    private static readonly List<SoftReference<GameObject>> NativeReferences = new();
    /// <summary>
    /// Nesting depth kept by NamekeeperCampGenerationContext; it is nonzero only while a non-client
    /// spawn of a sanctuary location is running.
    /// </summary>
    internal static int NewCampDepth;
    /// <summary>
    /// Static field, so ActivateTerrain reads and writes it with a null target.
    /// </summary>
    private static readonly FieldInfo TriggerOnPlaced =
        AccessTools.Field(typeof(TerrainModifier), "m_triggerOnPlaced");
    private ZNetView _view;
    private bool _ready;
    private float _nextAttempt;
    private float _nextAnimalAttempt;
    /// <summary>
    /// Slots 0 and 1 match the pet RPC index; a null slot means not yet created and is retried by
    /// EnsureBoars.
    /// </summary>
    private readonly CampBoar[] _boars = new CampBoar[2];
    /// <summary>
    /// Last failure message per slot, so a repeated identical error is logged only once.
    /// </summary>
    private readonly string[] _animalErrors = new string[2];

    internal static void LoadNativeCampSources()
    {
        // Load the two natural camp roots once and remember the workshop
        // pieces they contain.
        foreach (string name in new[] { "Vendor_BlackForest", "Hildir_camp" })
        {
            var location = ZoneManager.Instance.GetZoneLocation(name);
            if (location is not null)
            {
                // Hoisted hard shared assets must remain reachable outside
                // this method.
                location.m_prefab.Load();
                NativeReferences.Add(location.m_prefab);
                var root = location.m_prefab.Asset;
                // Asset can still be null after Load; that root is then skipped, but its reference
                // stays held.
                if (root == null) continue;
                if (name == "Hildir_camp")
                {
                    // Only the Hildir root feeds CampMeal; a capture failure is logged and the
                    // workshop scan below still runs.
                    try { CampMeal.Capture(root); }
                    catch (Exception e) { NamekeeperPlugin.Log.LogWarning("Camp native meal unavailable: " + e.Message); }
                }
                // Inactive children are searched too, and every matching transform is passed to
                // Remember, including duplicates.
                foreach (var t in root.GetComponentsInChildren<Transform>(true))
                    if (t.name == "TraderRune" || t.name == "hildir_tent2" ||
                        t.name == "hildir_barrel" || t.name == "fi_vil_container_bucket01")
                        NativeWorkshopAssets.Remember(t.name, t.gameObject);
            }
        }
    }

    /// <summary>
    /// Called from WorldCamp.Awake and also from the postfix on every ZNetView.Awake, so a camp may
    /// be stamped twice; writing 1 again changes nothing.
    /// </summary>
    internal static void CaptureGeneration(ZNetView view)
    {
        // Only the first sanctuary in this new camp is its owner.
        if (NewCampDepth == 0 || view == null || !view.IsValid() || !view.IsOwner())
            return;
        var state = view.GetComponent<ShopState>();
        if (state != null && state.IsWorldLocation)
            view.GetZDO().Set(LevelKey, 1);
    }

    private void Awake()
    {
        _view = GetComponent<ZNetView>();
        // Runs here as well as in the global postfix, so the stamp happens while SpawnLocation's
        // depth is still raised.
        CaptureGeneration(_view);
    }

    /// <summary>
    /// Before setup, Update only retries on a timer; once _ready is set, it only maintains the
    /// boars.
    /// </summary>
    private void Update()
    {
        if (_ready) { EnsureBoars(); return; }
        if (Time.time < _nextAttempt) return;
        // The timer moves forward before the checks, so a failed precondition waits the full 3
        // seconds; at time 10 the next try is at 13.
        _nextAttempt = Time.time + 3f;
        if (_view == null || !_view.IsValid() || ZNet.instance == null ||
            ZNet.instance.GetWorld() == null ||
            Heightmap.FindHeightmap(transform.position) == null) return;
        // Any throw still sets _ready in the catch, so the whole setup is tried only once per
        // component.
        try
        {
            Active.Add(this);
            InstallTerrainAndArea();
            _view.Register<int>("SN_Namekeeper_Pet", ReceivePet);
            // Set before decor, so a decor failure cannot repeat the terrain install or the RPC
            // registration.
            _ready = true;
            // Add what decor is available now, never failing the camp
            // (the blank clearing is still usable).
            try { BuildDecor(); }
            catch (Exception e) { NamekeeperPlugin.Log.LogError("Camp decor setup failed: " + e); }
            EnsureBoars();
            NamekeeperPlugin.Log.LogInfo("Namekeeper camp ready at " + transform.position +
                "; terrain=" + (_view.GetZDO().GetInt(LevelKey, 0) != 0
                    ? "leveled new camp" : "preserved existing camp") +
                "; local pet displays=" + ((_boars[0] != null ? 1 : 0) +
                    (_boars[1] != null ? 1 : 0)) + ".");
        }
        catch (Exception e) { _ready = true; NamekeeperPlugin.Log.LogError("Could not finish Namekeeper camp at " + transform.position + ": " + e); }
    }

    /// <summary>
    /// Not run on a dedicated server, and throttled to one pass every 5 seconds; slot 0 goes at
    /// local (5.25, -3) and slot 1 at (6.75, -3).
    /// </summary>
    private void EnsureBoars()
    {
        if (ZNet.instance == null || ZNet.instance.IsDedicated() ||
            Time.time < _nextAnimalAttempt) return;
        _nextAnimalAttempt = Time.time + 5f;
        // Local displays only; missing ones are retried.
        for (int i = 0; i < _boars.Length; i++)
        {
            if (_boars[i] != null) continue;
            try
            {
                _boars[i] = CampBoar.Create(this, i, GroundPoint(i == 0 ? 5.25f : 6.75f, -3f));
                _animalErrors[i] = null;
                NamekeeperPlugin.Log.LogInfo("Created camp boar " + i + " at " + _boars[i].transform.position);
            }
            catch (Exception e)
            {
                // Compares message text only, so a new failure with a different message is logged
                // again.
                if (_animalErrors[i] != e.Message)
                    NamekeeperPlugin.Log.LogError("Camp boar " + i + " setup failed; will retry: " + e);
                _animalErrors[i] = e.Message;
            }
        }
    }

    private void InstallTerrainAndArea()
    {
        // Local only.
        var localArea = new GameObject("SN_Namekeeper_Meadows_01");
        // Created inactive so the Location's components do not wake up until they are configured
        // and enabled through ActivateTerrain.
        localArea.SetActive(false);
        localArea.transform.SetParent(transform, false);
        var location = localArea.AddComponent<Location>();
        location.m_exteriorRadius = 12f;
        location.m_noBuild = true;
        location.m_clearArea = true;
        location.m_discoverLabel = "";
        ShopSanctuary.InstallLocationFeatures(location);
        // Only newly created owners may level a blank camp. Existing camps
        // retain their terrain.
        ActivateTerrain(localArea);
        if (_view.GetZDO().GetInt(LevelKey, 0) != 0)
        {
            var terrain = new GameObject("NamekeeperNewCampTerrain");
            terrain.SetActive(false);
            terrain.transform.SetParent(transform, false);
            var level = terrain.AddComponent<TerrainModifier>();
            level.m_level = true;
            // The flat area reaches 9.5 units and blends out to 11.5, both inside the 12-unit
            // exterior radius set above.
            level.m_levelRadius = 9.5f;
            level.m_levelOffset = 0f;
            level.m_square = false;
            level.m_smooth = true;
            level.m_smoothRadius = 11.5f;
            level.m_smoothPower = 3f;
            level.m_paintCleared = false;
            ActivateTerrain(terrain);
        }
        // Heightmaps within 13 units are poked and grass within 14 units is reset, covering the
        // 11.5 smoothing radius.
        var maps = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, 13f, maps);
        foreach (var hm in maps) hm.Poke(false);
        ClutterSystem.instance?.ResetGrass(transform.position, 14f);
    }

    /// <summary>
    /// Clears the static m_triggerOnPlaced flag only while the object is activated; the finally
    /// block restores the earlier value even if activation throws.
    /// </summary>
    internal static void ActivateTerrain(GameObject terrain)
    {
        bool old = (bool)TriggerOnPlaced.GetValue(null);
        try { TriggerOnPlaced.SetValue(null, false); terrain.SetActive(true); }
        finally { TriggerOnPlaced.SetValue(null, old); }
    }

    /// <summary>
    /// Converts camp-local x,z to world space; y becomes the terrain height only when a heightmap
    /// is found and GetHeight succeeds, otherwise the camp's plane height stays.
    /// </summary>
    internal Vector3 GroundPoint(float x, float z)
    {
        Vector3 point = transform.TransformPoint(new Vector3(x, 0f, z));
        if (Heightmap.FindHeightmap(point) != null && Heightmap.GetHeight(point, out float y))
            point.y = y;
        return point;
    }

    private Transform Prop(string prefab, float x, float z, float yaw = 0f,
        bool solid = true)
    {
        Transform piece = null;
        try
        {
            piece = NativeWorkshopAssets.Add(transform, prefab, Vector3.zero,
                Vector3.one, yaw, solid);
            piece.position = GroundPoint(x, z);
            // Lowest world y among the eight bounding-box corners of every rendered mesh in the
            // piece.
            float bottom = float.PositiveInfinity;
            foreach (var filter in piece.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null || filter.GetComponent<Renderer>() == null) continue;
                var b = filter.sharedMesh.bounds;
                for (int dx = -1; dx <= 1; dx += 2)
                    for (int dy = -1; dy <= 1; dy += 2)
                        for (int dz = -1; dz <= 1; dz += 2)
                        {
                            Vector3 p = filter.transform.TransformPoint(
                                b.center + Vector3.Scale(b.extents, new Vector3(dx, dy, dz)));
                            bottom = Mathf.Min(bottom, p.y);
                        }
            }
            // A piece with no rendered mesh stays at the ground point.
            if (!float.IsInfinity(bottom))
                piece.position += Vector3.up * (piece.position.y - bottom);
            return piece;
        }
        catch (Exception e)
        {
            // A half-built piece is removed; callers must check for the null return.
            if (piece != null) Destroy(piece.gameObject);
            NamekeeperPlugin.Log.LogWarning("Camp decoration unavailable (" + prefab + "): " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Coordinates are camp-local x,z in metres; each Prop that fails is logged and skipped, so the
    /// other pieces still appear.
    /// </summary>
    private void BuildDecor()
    {
        // Front camp: tent, barrels and crates on the west, wood and a crate
        // on the east.
        Prop("hildir_tent2", -5.7f, 1.3f);
        Prop("hildir_barrel", -6.4f, 2.4f);
        Prop("hildir_barrel", -4.7f, 2.4f, 20f);
        Prop("dvergrprops_crate", -6.7f, 0.4f, 10f);
        Prop("dvergrprops_crate", -5.5f, 0.4f, -15f);
        Prop("wood_stack", 5.5f, 2.1f, 90f);
        Prop("dvergrprops_crate", 7.3f, 0.6f, 25f);
        // Row on the south edge: bench seat, table and the lit pit.
        var bench = Prop("piece_bench01", -6.6f, -5.2f, 90f);
        if (bench != null)
        {
            try { CampSeating.Install(bench); }
            catch (Exception e) { NamekeeperPlugin.Log.LogWarning("Camp seating unavailable: " + e.Message); }
        }
        var table = Prop("piece_table", -5f, -5.2f, 90f);
        // ZNet.instance is non-null here because Update checked it; table items and the flame copy
        // are added only off a dedicated server.
        if (table != null && !ZNet.instance.IsDedicated()) SetTable(table);
        // Valheim's own small fire pit.
        var fire = Prop("fire_pit_haldor", -3f, -5.2f);
        if (fire != null && !ZNet.instance.IsDedicated()) AddFireVisual(fire);
        // Runed circle, kept clear of the entrance.
        foreach (float a in new[] { 30f, 60f, 90f, 120f, 240f, 270f, 300f, 330f })
        {
            float r = a * Mathf.Deg2Rad;
            Prop("TraderRune", Mathf.Sin(r) * 11f, Mathf.Cos(r) * 11f, a);
        }
        try { CampMeal.Create(transform, GroundPoint(6f, -4.4f)); }
        catch (Exception e) { NamekeeperPlugin.Log.LogWarning("Camp shared bowl unavailable: " + e.Message); }
    }

    private static void AddFireVisual(Transform fire)
    {
        var source = NativeWorkshopAssets.Source("fire_pit_haldor").transform.Find("_enabled_high");
        if (source == null) return;
        // Copy the native pit's _enabled_high child under a dormant parent,
        // stripping its behaviours and colliders before activation.
        var flame = new GameObject("CampFireVisual");
        flame.SetActive(false);
        flame.transform.SetParent(fire, false);
        // The copy's ZSFX components are destroyed below, so audio is read from the native source
        // rather than from the copy.
        var visual = UnityEngine.Object.Instantiate(source.gameObject, flame.transform, false);
        foreach (var behaviour in visual.GetComponentsInChildren<MonoBehaviour>(true))
            UnityEngine.Object.DestroyImmediate(behaviour);
        foreach (var collider in visual.GetComponentsInChildren<Collider>(true))
            UnityEngine.Object.DestroyImmediate(collider);
        visual.SetActive(true);
        flame.SetActive(true);
        // The stripped sound effects are replaced by a plain looping
        // audio source playing the native clip.
        AddFireAudio(source, flame.transform);
    }

    /// <summary>
    /// Moves each item so its bounds centre sits at x -0.8, 0 or 0.8, z 0, with its bottom 0.002
    /// above the tabletop; for example, with a top of 0.9 and half-height 0.05, the centre lands at
    /// 0.952.
    /// </summary>
    private void SetTable(Transform table)
    {
        // Three item visuals placed side by side on the table's surface.
        var surface = MeshBoundsIn(table, table);
        string[] items = { "Bread", "CookedMeat", "Tankard" };
        float[] x = { -0.8f, 0f, 0.8f };
        for (int i = 0; i < items.Length; i++)
        {
            Transform thing = null;
            try
            {
                thing = NativeWorkshopAssets.AddItemVisual(table, items[i]);
                // Measured in table space including the current localPosition, so subtracting
                // bounds.center moves the item's centre straight to the target.
                var bounds = MeshBoundsIn(thing, table);
                thing.localPosition += new Vector3(x[i], surface.max.y + 0.002f + bounds.extents.y, 0f) - bounds.center;
            }
            catch (Exception e)
            {
                if (thing != null) Destroy(thing.gameObject);
                NamekeeperPlugin.Log.LogWarning("Camp table item unavailable (" + items[i] + "): " + e.Message);
            }
        }
    }

    /// <summary>
    /// Merges the eight corners of each MeshRenderer mesh into relativeTo's local space; the first
    /// corner seeds the bounds, and having no mesh at all throws.
    /// </summary>
    internal static Bounds MeshBoundsIn(Transform root, Transform relativeTo)
    {
        var result = new Bounds();
        bool any = false;
        foreach (var filter in root.GetComponentsInChildren<MeshFilter>(true))
        {
            if (filter.sharedMesh == null || filter.GetComponent<MeshRenderer>() == null) continue;
            var b = filter.sharedMesh.bounds;
            for (int dx = -1; dx <= 1; dx += 2)
                for (int dy = -1; dy <= 1; dy += 2)
                    for (int dz = -1; dz <= 1; dz += 2)
                    {
                        Vector3 p = relativeTo.InverseTransformPoint(filter.transform.TransformPoint(
                            b.center + Vector3.Scale(b.extents, new Vector3(dx, dy, dz))));
                        if (!any) { result = new Bounds(p, Vector3.zero); any = true; }
                        else result.Encapsulate(p);
                    }
        }
        if (!any) throw new InvalidOperationException("No decoration mesh bounds: " + root.name);
        return result;
    }

    /// <summary>
    /// Uses the first ZSFX whose first clip is non-null and copies the mixer group from that
    /// object's AudioSource; the return adds at most one source: 3D, volume 0.25, range 1.5 to 15.
    /// </summary>
    private static void AddFireAudio(Transform source, Transform target)
    {
        foreach (var sfx in source.GetComponentsInChildren<ZSFX>(true))
        {
            if (sfx.m_audioClips == null || sfx.m_audioClips.Length == 0 ||
                sfx.m_audioClips[0] == null) continue;
            var audio = target.gameObject.AddComponent<AudioSource>();
            var original = sfx.GetComponent<AudioSource>();
            if (original != null) audio.outputAudioMixerGroup = original.outputAudioMixerGroup;
            audio.clip = sfx.m_audioClips[0];
            audio.spatialBlend = 1f; audio.volume = .25f;
            audio.minDistance = 1.5f; audio.maxDistance = 15f;
            audio.loop = true; audio.Play();
            return;
        }
    }

    /// <summary>
    /// Out-of-range indices, or having no local player, send nothing; Everybody includes the
    /// sender, so it also reacts through ReceivePet.
    /// </summary>
    internal void Pet(int index)
    {
        if (index < 0 || index >= _boars.Length || Player.m_localPlayer == null) return;
        // Every client gets the pet cue.
        _view.InvokeRPC(ZNetView.Everybody, "SN_Namekeeper_Pet", index);
    }

    private void ReceivePet(long sender, int index)
    {
        // A slot is null on a dedicated server or before creation, and then the cue is ignored.
        if (index >= 0 && index < _boars.Length) _boars[index]?.React();
    }

    /// <summary>
    /// Unregisters the RPC that Update registered, once setup got that far.
    /// </summary>
    private void OnDestroy() { Active.Remove(this); if (_view != null) _view.Unregister("SN_Namekeeper_Pet"); }
}

/// <summary>
/// Lets any networked object be stamped while a sanctuary spawn is in progress; CaptureGeneration
/// filters out everything else.
/// </summary>
[HarmonyPatch(typeof(ZNetView), nameof(ZNetView.Awake))]
internal static class NamekeeperNewCampMarker
{
    private static void Postfix(ZNetView __instance)
    {
        WorldCamp.CaptureGeneration(__instance);
    }
}

[HarmonyPatch(typeof(ZoneSystem), nameof(ZoneSystem.SpawnLocation))]
internal static class NamekeeperCampGenerationContext
{
    /// <summary>
    /// Saves the incoming depth in __state; client spawns force zero, sanctuaries add one, and
    /// other locations leave it unchanged, so objects nested inside a sanctuary spawn still count.
    /// </summary>
    private static void Prefix(ZoneSystem.ZoneLocation location,
        ZoneSystem.SpawnMode mode, out int __state)
    {
        // Terrain generation and its custom nested prefabs (including Awake)
        // occur inside this call. Client spawns stay unmarked; a sanctuary
        // location adds context and can be owner-marked.
        __state = WorldCamp.NewCampDepth;
        if (mode == ZoneSystem.SpawnMode.Client) WorldCamp.NewCampDepth = 0;
        else if (ShopSanctuary.IsLocationName(location.m_prefabName)) WorldCamp.NewCampDepth++;
    }

    /// <summary>
    /// Restores the saved depth whether or not SpawnLocation threw, and returns the exception
    /// unchanged; for example, 0 becomes 1 during the sanctuary spawn and goes back to 0.
    /// </summary>
    private static Exception Finalizer(Exception __exception, int __state)
    {
        WorldCamp.NewCampDepth = __state;
        return __exception;
    }
}

/// <summary>
/// Hides an old boar on every client and freezes its physics; only the owner deletes it through
/// ZNetScene, checking each frame until it can.
/// </summary>
internal sealed class LegacyCampBoar : MonoBehaviour
{
    private void Awake()
    {
        foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = false;
        foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = false;
        if (GetComponent<BaseAI>() != null) GetComponent<BaseAI>().enabled = false;
        if (GetComponent<Tameable>() != null) GetComponent<Tameable>().enabled = false;
        if (GetComponent<Character>() != null) GetComponent<Character>().enabled = false;
        if (GetComponent<Rigidbody>() != null) GetComponent<Rigidbody>().isKinematic = true;
    }

    private void Update()
    {
        var view = GetComponent<ZNetView>();
        if (view == null || !view.IsValid() || !view.IsOwner()) return;
        ZNetScene.instance?.Destroy(gameObject);
    }
}

/// <summary>Whose line to show before the shop panel opens.</summary>
internal enum DialogueCue
{
    /// <summary>
    /// Default value 0, used when no cue is set.
    /// </summary>
    None,
    Arrival,
    Greeting,
    Open,
    SelectItem,
    NameEdited,
    DescriptionEdited,
    ResetName,
    ResetDescription,
    CancelReset,
    SuccessName,
    SuccessDescription,
    SuccessBoth,
    SuccessReset,
    NoChanges,
    NotEnoughCoins,
    InvalidText,
    ItemUnavailable,
    NoEligibleItems,
    NoRoof,
    TooFar,
    Failure,
    Goodbye,
    Idle
}
