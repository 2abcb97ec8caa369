/*
 * Capture stores Hildir's bowl and turnips objects from a native camp under fixed keys, and must
 * run before Create can look them up. Create rebuilds the pair under a camp transform inside an
 * intermediate frame, keeping their original relative layout. It then rotates and shifts the group
 * so the bowl's mesh bottom-centre sits on the requested ground point. If any step fails, the
 * partly built host is destroyed and the exception rethrown.
 */
using System;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

internal static class CampMeal
{
    private const string BowlKey = "SN_HildirMealBowl";
    private const string FoodKey = "SN_HildirMealTurnips";

    internal static void Capture(GameObject nativeCamp)
    {
        var bowl = nativeCamp.transform.Find("fi_vil_container_bucket01");
        var food = nativeCamp.transform.Find("turnips");
        // Both objects must share a parent, because Create reuses their local positions and
        // rotations inside a single frame.
        if (bowl == null || food == null || bowl.parent != food.parent)
            throw new InvalidOperationException("Hildir's authored bowl/turnips group is unavailable");
        NativeWorkshopAssets.Remember(BowlKey, bowl.gameObject);
        NativeWorkshopAssets.Remember(FoodKey, food.gameObject);
    }

    internal static Transform Create(Transform camp, Vector3 ground)
    {
        var bowlSource = NativeWorkshopAssets.Source(BowlKey).transform;
        var foodSource = NativeWorkshopAssets.Source(FoodKey).transform;
        var host = new GameObject("HildirCampMeal");
        host.SetActive(false);
        host.transform.SetParent(camp, false);
        try
        {
            // Undoes the bowl's own authored rotation, then turns the group 90° about the vertical
            // axis.
            host.transform.localRotation = Quaternion.Euler(0f, 90f, 0f)
                * Quaternion.Inverse(bowlSource.localRotation);
            var frame = new GameObject("NativeMealFrame").transform;
            frame.SetParent(host.transform, false);
            // Offsetting the frame by minus the bowl's local position places the bowl at the host
            // origin, while the turnips keep their offset from it.
            frame.localPosition = -bowlSource.localPosition;
            var bowl = Copy(frame, BowlKey, bowlSource, true);
            Copy(frame, FoodKey, foodSource, false);
            var bounds = WorldCamp.MeshBoundsIn(bowl, camp);
            var desired = camp.InverseTransformPoint(ground);
            // Shifts the host by (ground − bowl bottom-centre) in camp space. If the bowl's bounds
            // centre is (1, 0.2, 2) and the ground is (3, 0, 2), the host moves by (2, −0.2, 0).
            host.transform.localPosition += desired - new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            host.SetActive(true);
            return host.transform;
        }
        catch
        {
            UnityEngine.Object.DestroyImmediate(host);
            throw;
        }
    }

    private static Transform Copy(Transform frame, string key, Transform source, bool solid)
    {
        var copy = NativeWorkshopAssets.Add(frame, key, source.localPosition, source.localScale, 0f, solid);
        copy.localRotation = source.localRotation;
        return copy;
    }
}
