using System;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper;

internal static class CampSeating
{
    /// <summary>
    /// Gives each seat child of the bench a Chair copied from the matching child of the native
    /// bench01 prefab, matched by transform name.
    /// </summary>
    internal static void Install(Transform bench)
    {
        var source = NativeWorkshopAssets.Source("piece_bench01");
        foreach (var chair in source.GetComponentsInChildren<Chair>(true))
        {
            var target = bench.Find(chair.transform.name);
            // Throws on the first native seat that has no same-named child on the bench or no
            // attach point.
            if (target == null || chair.m_attachPoint == null) throw new InvalidOperationException("Native bench seat is incomplete: " + chair.name);
            var attach = new GameObject("attachpoint").transform;
            attach.SetParent(target, false);
            // Converts the native attach point into the seat's local space, so it lands in the
            // same relative spot on the copy.
            attach.localPosition = chair.transform.InverseTransformPoint(chair.m_attachPoint.position);
            attach.localRotation = Quaternion.Inverse(chair.transform.rotation) * chair.m_attachPoint.rotation;
            var sit = target.gameObject.AddComponent<Chair>();
            sit.m_name = chair.m_name;
            sit.m_useDistance = chair.m_useDistance;
            sit.m_attachPoint = attach;
            sit.m_detachOffset = chair.m_detachOffset;
            sit.m_attachAnimation = chair.m_attachAnimation;
            sit.m_hoverOffset = chair.m_hoverOffset;
            // Left false regardless of the source chair's value.
            sit.m_inShip = false;
        }
    }
}
