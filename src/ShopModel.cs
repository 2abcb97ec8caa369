/*
 * Builds the workshop body and roof as a tree of copied native Valheim pieces under a caller's
 * transform, and falls back to LegacyShopModel when the native build throws. Build wraps Body or
 * Roof in an inactive group and activates it only after all required parts are added. Part and
 * Beam forward to NativeWorkshopAssets.Add, with Beam turning a size in metres into a scale.
 * Decorations go through DisplayOnSurface and WallDisplays, which catch and log their own
 * failures, so a missing item never triggers the legacy fallback; a missing door leaf or any
 * unguarded part does.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Jotunn.Managers;

namespace SelnoVan.ValheimNamekeeper
{
    /// <summary>
    /// Workshop geometry built from native Valheim pieces. Structural pieces are
    /// solid; displayed goods, the sign and the lanterns are not.
    /// </summary>
    internal static class ShopModel
    {
        internal static void BuildBody(Transform root) { Build(root, false); }
        internal static void BuildRoof(Transform root) { Build(root, true); }

        private static void Build(Transform root, bool roof)
        {
            GameObject group = new GameObject(roof ? "NativeRoof" : "NativeWorkshop");
            // Kept inactive while the parts are added, so a partial build is never rendered and
            // its children's components do not start before the group is complete.
            group.SetActive(false);
            group.transform.SetParent(root, false);
            try
            {
                if (roof) Roof(group.transform); else Body(group.transform);
                group.SetActive(true);
                NamekeeperPlugin.Log.LogInfo("Native workshop " + (roof ? "roof" : "body") + " geometry prepared");
            }
            catch (Exception e)
            {
                // Removing the half-built group first means the legacy model replaces the native
                // geometry under the same root instead of overlapping it.
                UnityEngine.Object.DestroyImmediate(group);
                NamekeeperPlugin.Log.LogWarning("Native workshop geometry unavailable; preserving legacy model: " + e.Message);
                if (roof) LegacyShopModel.BuildRoof(root); else LegacyShopModel.BuildBody(root);
            }
        }

        private static Transform Part(Transform root, string source, float x, float y, float z,
            float sx = 1f, float sy = 1f, float sz = 1f, float yaw = 0f, bool solid = true,
            bool roof = false, bool includeDoorLeaf = false)
        {
            return NativeWorkshopAssets.Add(root, source, new Vector3(x, y, z), new Vector3(sx, sy, sz),
                yaw, solid, roof, includeDoorLeaf);
        }

        /// <summary>
        /// Converts a beam size in metres to a scale: x is halved, and y and z are divided by
        /// per-material divisors (0.40 and 0.40 for wood, 0.41 and 0.49 for darkwood). For example,
        /// the 4.6 × 0.16 × 0.21 wood eave beam becomes scale 2.3 × 0.4 × 0.525. Beams are never
        /// yawed, so a beam that runs along z, like the ridge, is given its long side in size.z.
        /// </summary>
        private static void Beam(Transform root, Vector3 position, Vector3 size, bool roof = false,
            bool darkwood = false, bool solid = true)
        {
            float xAxis = darkwood ? 0.41f : 0.40f;
            float zAxis = darkwood ? 0.49f : 0.40f;
            NativeWorkshopAssets.Add(root, darkwood ? "darkwood_beam" : "wood_beam",
                position, new Vector3(size.x / 2f, size.y / xAxis, size.z / zAxis),
                0f, solid, roof, false);
        }

        private static void Body(Transform root)
        {
            // Interlocking oak floor footprint (4.70 × 4.05 m).
            foreach (float x in new[] { -1.175f, 1.175f })
                foreach (float z in new[] { -1.0125f, 1.0125f })
                    Part(root, "wood_floor", x, -0.08f, z, 1.175f, 1f, 1.0125f);

            // Each of the four corners gets a short base pole below the floor, a tall post and a
            // non-solid diagonal brace. The brace sits 0.3 m nearer the centre than its post and
            // is rolled by Sign(post) × 43° about z; for post 2.05 it lands at x 1.75 with +43°.
            foreach (float post in new[] { -2.05f, 2.05f })
                foreach (float depth in new[] { -1.64f, 1.64f })
                {
                    Part(root, "wood_pole", post, -0.31f, depth, 0.9f, 0.54f, 0.9f);
                    Part(root, "wood_pole", post, 1.46f, depth, 0.625f, 3.15f, 0.625f);
                    Part(root, "wood_beam", post - Mathf.Sign(post) * 0.3f, 2.56f, depth,
                        0.44f, 0.375f, 0.45f, 0f, false).localRotation =
                        Quaternion.Euler(0f, 0f, Mathf.Sign(post) * 43f);
                }

            // Front wall at z 1.82: the full wall segments at x ±1.475 leave the middle for the
            // door, and the half walls at y 2.45 sit higher up.
            foreach (float x in new[] { -1.475f, 1.475f })
                Part(root, "woodwall", x, 1.00f, 1.82f, 0.75f, 1f, 1f);
            foreach (float x in new[] { -1.125f, 1.125f })
                Part(root, "wood_wall_half", x, 2.45f, 1.82f, 1.125f, 0.9f, 1f);

            // includeDoorLeaf copies the movable child named door. If that child is missing, the
            // throw below makes Build discard the body and use the legacy model instead.
            // WorkshopDoor is initialised from the Door component of the source prefab, not from
            // the copy.
            Transform doorLeaf = Part(root, "wood_door", 0.014f, 1.00f, 1.82f,
                1.0f, 1f, 1f, 0f, true, false, true).Find("door");
            if (doorLeaf == null)
                throw new InvalidOperationException("Native door leaf was not copied");
            doorLeaf.gameObject.AddComponent<WorkshopDoor>()
                .Initialize(NativeWorkshopAssets.Source("wood_door").GetComponent<Door>());

            // Side walls, the raised rear ledge and its low wall.
            foreach (float x in new[] { -2.22f, 2.22f })
                foreach (float z in new[] { -0.91f, 0.91f })
                    Part(root, "wood_wall_half", x, 0.825f, z, 0.91f, 1.65f, 1f, 90f);
            // Rear ledge: a floor slab raised to y 1.06 over z -1.46 and a half wall at z -1.91,
            // each split into halves at x ±1.025.
            foreach (float x in new[] { -1.025f, 1.025f })
            {
                Part(root, "wood_floor", x, 1.06f, -1.46f, 1.025f, 1f, 0.475f);
                Part(root, "wood_wall_half", x, 0.50f, -1.91f, 1.025f, 1f, 1f);
            }

            // Vanilla wood beams as structural members.
            Beam(root, new Vector3(0f, 1.12f, -1.92f), new Vector3(4.5f, 0.17f, 0.19f), false, false);
            // Front and rear eave beams at WorkshopLayout.RoofHeight, the same height at which the
            // roof preview and the spawned roof piece are placed.
            foreach (float z in new[] { -1.9f, 1.9f })
                Beam(root, new Vector3(0f, WorkshopLayout.RoofHeight, z), new Vector3(4.6f, 0.16f, 0.21f), false, false);
            foreach (float x in new[] { -2.22f, 2.22f })
                Beam(root, new Vector3(x, 1.98f, 0f), new Vector3(0.22f, 0.19f, 3.6f), false, false);

            // Native sign board, non-solid, with its beam above.
            Part(root, "sign", 0, 2.64f, -1.98f, 1.85f, 0.88f, 1.5f, 0f, false);
            Beam(root, new Vector3(0f, 2.91f, -1.98f),
                new Vector3(2.06f, 0.09f, 0.2f), false, false);

            // Two thin poles hang the sign from the rafter.
            foreach (float x in new[] { -0.9f, 0.9f })
                Part(root, "wood_pole", x, 2.90f, -1.98f, 0.2f, 0.45f, 0.25f, 0f, false);

            // Separate localized text panel in front of the sign board.
            GameObject hangingSign = new GameObject("LocalizedWorkshopSign");
            hangingSign.transform.SetParent(root, false);
            // Created directly under root rather than copied from a prefab, at the board's height
            // and 0.079 m beyond the board's z of -1.98 along negative z.
            hangingSign.transform.localPosition = new Vector3(0f, 2.64f, -2.059f);
            hangingSign.AddComponent<WorkshopSign>().Initialize();

            // The bed rests 0.002 m above y 0 and is never pushed back, because no maxBackZ is
            // passed.
            DisplayOnSurface(root, "bed", -1.25f, 0.002f, -0.15f, 0f);
            // Three shelves: the plank is solid, the front rail is not.
            foreach (float y in new[] { 0.72f, 1.42f, 2.13f })
            {
                // Each plank's y is 0.049 m below its shelf height, and Stock uses those shelf
                // heights as item surfaces. The rail sits at z 1.50, which is also the maxBackZ
                // that Stock passes.
                Part(root, "wood_floor", 1.16f, y - 0.049f, 1.31f, 0.74f, 0.60f, 0.215f);
                Beam(root, new Vector3(1.16f, y - 0.065f, 1.50f),
                    new Vector3(1.4f, 0.09f, 0.11f), false, false, false);
            }
            Stock(root);
            WallDisplays(root);

            // Ceiling lanterns provide gentle interior warmth.
            Lantern(root, -2.05f);
            Lantern(root, 2.05f);
        }

        private static void Stock(Transform root)
        {
            DisplayOnSurface(root, "Amber", 0.70f, 0.72f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "Coins", 1.16f, 0.72f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "Ruby", 1.66f, 0.72f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "AmberPearl", 0.70f, 1.42f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "Ruby", 1.18f, 1.42f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "Coins", 1.66f, 1.42f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "Coins", 0.65f, 2.13f, 1.25f, 0, 1.5f);
            DisplayOnSurface(root, "TrophyDeer", 1.22f, 2.13f, 1.22f, 180f, 1.5f);
            DisplayOnSurface(root, "Amber", 1.76f, 2.13f, 1.25f, 0, 1.5f);

            DisplayOnSurface(root, "piece_chest_wood", 1.18f, 1.14f, -1.56f, 0f);
        }

        /// <summary>
        /// Both items share one try, so a failing shield also skips the sword. The exception is
        /// only logged, and the body build carries on. Rotating each copy -90° about x lays it
        /// flat.
        /// </summary>
        private static void WallDisplays(Transform root)
        {
            // Shield and sword hang flat on the wall without collision.
            try
            {
                Part(root, "ShieldWood", -1.62f, 1.30f, 1.505f, 1f, 1f, 1f, 0f, false)
                    .localRotation = Quaternion.Euler(-90f, 0f, 0f);
                Part(root, "SwordBronze", -0.95f, 1.30f, 1.525f, 1f, 1f, 1f, 0f, false)
                    .localRotation = Quaternion.Euler(-90f, 0f, 0f);
            }
            catch (Exception e)
            {
                NamekeeperPlugin.Log
                    .LogWarning("Optional shop wall display unavailable: " + e.Message);
            }
        }

        /// <summary>
        /// Copies a non-solid prefab at height 0, measures it, then moves it so that its lowest
        /// visible point touches surfaceY. Every mesh with a MeshRenderer adds the eight corners of
        /// its local bounds box, taken into root space, to find the lowest y and the largest z.
        /// Example: a lowest corner at -0.05 on a 0.72 shelf gives local y 0.77, and a front of
        /// 1.62 with maxBackZ 1.5 moves z back by 0.12. Any failure destroys the copy, logs a
        /// warning and returns null, which the callers ignore.
        /// </summary>
        private static Transform DisplayOnSurface(Transform root, string prefab,
            float x, float surfaceY, float z, float yaw = 0f, float maxBackZ = float.NaN)
        {
            Transform found = null;
            try
            {
                found = Part(root, prefab, x, 0f, z, 1f, 1f, 1f, yaw, false);
                float lowest = float.PositiveInfinity;
                float front = float.NegativeInfinity;
                foreach (MeshFilter mesh in found.GetComponentsInChildren<MeshFilter>(true))
                {
                    // Only rendered meshes count toward the placement.
                    if (mesh.sharedMesh == null || mesh.GetComponent<MeshRenderer>() == null)
                        continue;
                    Bounds bounds = mesh.sharedMesh.bounds;
                    Vector3 center = bounds.center;
                    Vector3 extents = bounds.extents;
                    for (int xSign = -1; xSign <= 1; xSign += 2)
                    for (int ySign = -1; ySign <= 1; ySign += 2)
                    for (int zSign = -1; zSign <= 1; zSign += 2)
                    {
                        Vector3 corner = center + Vector3.Scale(extents,
                            new Vector3(xSign, ySign, zSign));
                        Vector3 point = root.InverseTransformPoint(
                            mesh.transform.TransformPoint(corner));
                        if (point.y < lowest) lowest = point.y;
                        if (point.z > front) front = point.z;
                    }
                }
                // A value still at infinity means no rendered mesh was found. The throw is caught
                // below, so the empty copy is removed.
                if (float.IsInfinity(lowest))
                    throw new InvalidOperationException("No display mesh bounds: " + prefab);
                Vector3 local = found.localPosition;
                local.y = surfaceY - lowest;
                if (!float.IsNaN(maxBackZ) && front > maxBackZ) local.z -= front - maxBackZ;
                found.localPosition = local;
                return found;
            }
            catch (Exception e)
            {
                if (found != null) UnityEngine.Object.DestroyImmediate(found.gameObject);
                NamekeeperPlugin.Log.LogWarning("Optional shop display unavailable (" + prefab + "): " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Copies the lantern non-solid at 60% scale with a 270° yaw, at y 2.56 and at z -1.64, the
        /// depth of the rear corner posts. It then recolours and lights the copy.
        /// </summary>
        private static void Lantern(Transform root, float x)
        {
            Transform mounted = Part(root, "piece_dvergr_lantern", x, 2.56f, -1.64f,
                0.6f, 0.6f, 0.6f, 270f, false);
            // Shadowless renderers with the shared warm material.
            foreach (MeshRenderer renderer in mounted.GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                // The sharedMaterials getter returns an array, so each slot is replaced in that
                // array and the array is assigned back to apply the change.
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                    materials[i] = WorkshopLighting.WarmLanternMaterial(materials[i]);
                renderer.sharedMaterials = materials;
            }

            // Warm light at the lantern flame, skipped without a graphics device.
            GameObject warmLight = new GameObject("WorkshopWarmLight");
            warmLight.transform.SetParent(mounted, false);
            // This offset is in the lantern's local space, so the lantern's 0.6 scale and 270° yaw
            // apply to it.
            warmLight.transform.localPosition = new Vector3(-0.952f, -0.536f, 0f);
            // The light object is created either way; only the Light component is skipped.
            if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                WorkshopLighting.Configure(warmLight.AddComponent<Light>());
            }
        }

        /// <summary>
        /// Coordinates are relative to the roof origin, which callers place
        /// WorkshopLayout.RoofHeight above the workshop. At each of z ±1.25 there are two darkwood
        /// slabs, yawed 90° on the +x side and 270° on the -x side, and all parts pass roof true.
        /// </summary>
        private static void Roof(Transform root)
        {
            // Darkwood roof slabs on both sides of the ridge beam.
            foreach (float z in new[] { -1.25f, 1.25f })
            {
                Part(root, "darkwood_roof", 1.185f, -0.04f, z, 1.25f, 0.96f, 1.185f, 90f,
                    true, true);
                Part(root, "darkwood_roof", -1.185f, -0.04f, z, 1.25f, 0.96f, 1.185f, 270f,
                    true, true);
            }
            // With the darkwood divisors, this 0.28 × 0.19 × 5.15 m ridge beam gets scale 0.14 ×
            // about 0.463 × about 10.51.
            Beam(root, new Vector3(0f, 0.93f, 0f),
                new Vector3(0.28f, 0.19f, 5.15f), true, true);
        }
    }
}
