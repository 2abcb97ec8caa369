// Stand-in for Unity's colliders, Rigidbody and LayerMask (UnityEngine): colliders report world-space bounds; no simulation.
using System;

namespace UnityEngine
{
    public sealed class PhysicMaterial : Object
    {
        public PhysicMaterial() { name = ""; }
    }

    public abstract class Collider : Component
    {
        private bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        internal abstract Bounds LocalBounds { get; }
        // Axis-aligned world box around the collider's shape; empty when disabled or inactive, as Unity reports.
        public Bounds bounds => _enabled && gameObject.activeInHierarchy ? TransformBounds(transform, LocalBounds) : new Bounds(Vector3.zero, Vector3.zero);

        private static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            var result = new Bounds(t.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                result.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return result;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The sphere's local bounds are a cube that TransformBounds then rotates, so a rotated
        /// sphere reports wider world bounds here than in Unity, where rotation does not change
        /// them.
        /// </summary>
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * (radius * 2f));
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get
            {
                Vector3 size = Vector3.one * (radius * 2f);
                size[direction] = Math.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];
        private int m_Mask;

        /// <summary>
        /// The layer names are fixed in this static constructor, whereas Unity reads them from the
        /// project's layer settings.
        /// </summary>
        static LayerMask()
        {
            string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
            string[] game = { "effect", "character", "piece", "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid",
                "character_ghost", "hitbox", "skybox", "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock",
                "character_net", "character_noenv", "vehicle", "smoke" };
            Array.Copy(builtin, Names, builtin.Length);
            Array.Copy(game, 0, Names, 8, Math.Min(game.Length, 24));
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
