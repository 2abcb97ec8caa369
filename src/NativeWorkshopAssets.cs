/*
 * Builds stripped copies of the game's own building pieces and item visuals under a given parent,
 * and keeps a static name-to-prefab cache that feeds every builder here. Add and AddItemVisual
 * first choose which MeshRenderers to keep. For pieces, SelectMeshes takes only the most detailed
 * LOD level or enabled renderers and drops any renderer with a snow shader. CopyNode then rebuilds
 * the hierarchy as fresh GameObjects that hold only the shared mesh, its materials and, if asked,
 * plain colliders, and prunes branches that end up empty. SignMaterial reads a material from the
 * same cache, so every public member goes through Source.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    internal static class NativeWorkshopAssets
    {
        /// <summary>
        /// Shared by Remember, Source and every builder. An entry can turn into a destroyed Unity
        /// object, which Source checks for before using it.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Sources = new Dictionary<string, GameObject>();

        /// <summary>
        /// A null source is ignored, so an existing entry is never replaced by null. A second call
        /// with the same name overwrites the first.
        /// </summary>
        internal static void Remember(string name, GameObject source)
        {
            if (source != null)
            {
                Sources[name] = source;
            }
        }

        internal static GameObject Source(string name)
        {
            // Unity's overloaded null check treats a destroyed object as null, so a stale entry
            // falls through to a fresh PrefabManager lookup.
            if (Sources.TryGetValue(name, out GameObject cached) && cached != null)
            {
                return cached;
            }
            // The result is cached below, so later calls skip this lookup. A missing prefab
            // throws, so callers never receive null.
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab == null)
            {
                throw new InvalidOperationException("Native workshop prefab unavailable: " + name);
            }
            Sources[name] = prefab;
            return prefab;
        }

        /// <summary>
        /// Returns the new copy root, named "Native_" plus the prefab name. Position and scale
        /// become its local transform, and yaw is a rotation in degrees about Y. It throws if the
        /// prefab is missing, if a requested door leaf is absent, or if no mesh qualifies.
        /// </summary>
        internal static Transform Add(Transform parent, string prefab,
            Vector3 position, Vector3 scale, float yaw = 0f, bool solid = true,
            bool roof = false, bool includeDoorLeaf = false)
        {
            GameObject source = Source(prefab);
            WearNTear wear = source.GetComponent<WearNTear>();
            // When the WearNTear template m_new exists, only that subtree is searched for meshes.
            // Meshes under sibling state objects are then never selected.
            Transform root = wear != null && wear.m_new != null ? wear.m_new.transform : source.transform;
            // Transform.Find with a plain name looks only at direct children of the prefab root.
            Transform doorLeaf = includeDoorLeaf ? source.transform.Find("door") : null;
            HashSet<Renderer> selected = new HashSet<Renderer>();
            // Healthy visuals live on and below the template root. A second door leaf
            // can live on the structure root beside that root, so search the prefab.
            HashSet<Renderer> allLods = new HashSet<Renderer>();
            HashSet<Renderer> firstLods = new HashSet<Renderer>();
            // Inactive children are included. Example: a group with LOD0 {A} and LOD1 {B} gives
            // allLods {A, B} and firstLods {A}, so SelectMeshes keeps A and drops B.
            foreach (LODGroup group in source.GetComponentsInChildren<LODGroup>(true))
            {
                LOD[] lods = group.GetLODs();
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
            // These checks run before anything is created, so a throw here leaves the parent
            // untouched.
            if (includeDoorLeaf && doorLeaf == null)
            {
                throw new InvalidOperationException("Native wooden door leaf unavailable");
            }
            if (selected.Count == 0)
            {
                throw new InvalidOperationException("No healthy native meshes: " + prefab);
            }

            // When the project has no "piece" layer, NameToLayer returns -1, and the copy falls
            // back to layer 0.
            int layer = LayerMask.NameToLayer("piece");
            if (layer < 0)
            {
                layer = 0;
            }
            // Passing the prefab root as both source and sourceRoot leaves the top copy with an
            // identity local transform, which the next lines replace.
            Transform copy = CopyNode(source.transform, parent, source.transform,
                wear, selected, solid, roof, layer);
            copy.name = "Native_" + prefab;
            copy.localPosition = position;
            copy.localRotation = Quaternion.Euler(0f, yaw, 0f);
            copy.localScale = scale;
            return copy;
        }

        /// <summary>
        /// Copies the mesh tree under the prefab's "attach" child into a new holder. It sets no
        /// colliders because solid is false, and uses the "leaky" tag because roof is false.
        /// </summary>
        internal static Transform AddItemVisual(Transform parent, string prefab)
        {
            GameObject source = Source(prefab);
            Transform attach = source.transform.Find("attach");
            if (attach == null)
            {
                throw new InvalidOperationException("Native item attach missing: " + prefab);
            }

            HashSet<Renderer> selected = new HashSet<Renderer>();
            // Unlike SelectMeshes, every renderer with a mesh qualifies here, whether disabled, in
            // any LOD level, or using a snow shader.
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
            try
            {
                int layer = LayerMask.NameToLayer("piece");
                // The attach node is not the source root, so its own local position, rotation and
                // scale are copied relative to the holder. The wear argument is null, so no state
                // children are filtered out.
                CopyNode(attach, holder.transform, source.transform, null, selected,
                    false, false, layer < 0 ? 0 : layer);
                // CopyNode can prune the whole attach branch and return null. This check turns
                // that case into an exception.
                if (holder.GetComponentsInChildren<MeshRenderer>(true).Length == 0)
                {
                    throw new InvalidOperationException("Item visual copy produced no renderers: " + prefab);
                }
                return holder.transform;
            }
            catch
            {
                // Destroying the holder keeps a failed call from leaving a half-built object under
                // the parent. The bare throw keeps the original exception.
                UnityEngine.Object.DestroyImmediate(holder);
                throw;
            }
        }

        /// <summary>
        /// Adds to selected without clearing it, so calls for the root and the door leaf build one
        /// union. A renderer under any LOD group is kept only if it sits in LOD0, even when
        /// disabled. Any other renderer must be enabled.
        /// </summary>
        private static void SelectMeshes(Transform root, HashSet<Renderer> allLods,
            HashSet<Renderer> firstLods, HashSet<Renderer> selected)
        {
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                bool lod = allLods.Contains(renderer);
                if (lod ? !firstLods.Contains(renderer) : !renderer.enabled)
                {
                    continue;
                }
                bool snow = false;
                foreach (Material material in renderer.sharedMaterials)
                {
                    // A single material whose shader name contains "Snow", in any letter case,
                    // excludes the whole renderer.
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
        /// Recurses depth-first and returns null when the node it built was pruned. Every node gets
        /// the same layer, plus the tag "Untagged" when roof is true and "leaky" otherwise.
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
            // The copy of sourceRoot keeps default local values, so the caller alone decides where
            // it goes.
            if (source != sourceRoot)
            {
                node.transform.localPosition = source.localPosition;
                node.transform.localRotation = source.localRotation;
                node.transform.localScale = source.localScale;
            }

            MeshRenderer renderer = source.GetComponent<MeshRenderer>();
            MeshFilter filter = source.GetComponent<MeshFilter>();
            // The copy references the same mesh and material assets instead of duplicating them,
            // and carries over the shadow settings. Renderers outside the selected set give a node
            // with no visuals.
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
                // Disabled and trigger colliders are skipped. An unsupported collider type throws
                // from CopyCollider partway through the copy.
                foreach (Collider collider in source.GetComponents<Collider>())
                {
                    if (collider.enabled && !collider.isTrigger)
                    {
                        CopyCollider(collider, node);
                    }
                }
            }

            foreach (Transform child in source)
            {
                // A child tagged "snappoint" is skipped together with all its descendants.
                if (child.CompareTag("snappoint"))
                {
                    continue;
                }
                // A child is followed if it is active, if it is the m_new template (which may be
                // inactive), or if a selected renderer sits anywhere below it.
                if (child.gameObject.activeSelf || (wear != null && wear.m_new != null &&
                    child == wear.m_new.transform) || HasSelectedMesh(child, selected))
                {
                    // Children that are the m_worn, m_broken or m_wet objects are left out even
                    // when they pass the test above.
                    if (wear == null || ((wear.m_worn == null || child != wear.m_worn.transform) &&
                        (wear.m_broken == null || child != wear.m_broken.transform) &&
                        (wear.m_wet == null || child != wear.m_wet.transform)))
                    {
                        CopyNode(child, node.transform, sourceRoot, wear, selected,
                            solid, roof, layer);
                    }
                }
            }
            // Children are copied first, so pruning works bottom-up, and a branch holding only
            // empty nodes disappears entirely. The copy of sourceRoot is never pruned.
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
            // The search includes the root itself and inactive descendants.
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
        /// Recreates the collider by shape, trying box, mesh, sphere and capsule in that order. Any
        /// other type throws. A mesh collider shares the source's mesh.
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
            // Each branch that does not throw assigns copied, and the physics material is carried
            // over for every supported shape.
            copied.sharedMaterial = source.sharedMaterial;
        }

        /// <summary>
        /// Searches the "sign" prefab's m_new subtree, or the whole prefab when there is no
        /// template, in GetComponentsInChildren order. It returns the first material that has a
        /// _MainTex property and a texture assigned, and throws if none is found.
        /// </summary>
        internal static Material SignMaterial()
        {
            GameObject source = Source("sign");
            WearNTear wear = source.GetComponent<WearNTear>();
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
}
