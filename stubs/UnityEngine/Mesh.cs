// Stand-in for Unity's Mesh, MeshFilter, Renderer family and LOD groups (UnityEngine): geometry kept, bounds from vertices, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            // An out-of-range index throws here, whereas Unity logs an error and keeps the old
            // triangles; a length that is not a multiple of 3 is also accepted here, though Unity
            // rejects it.
            set
            {
                int[] t = value ?? new int[0];
                foreach (int i in t)
                {
                    if (i < 0 || i >= _vertices.Length) throw new ArgumentException("Mesh.triangles: index out of bounds of the vertex array");
                }
                _triangles = (int[])t.Clone();
                RecalculateBounds();
            }
        }
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// Only channel 0 is stored here and other channels are silently dropped, whereas Unity
        /// sets UV channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and the list replaces the whole triangle array, unlike
        /// Unity, which sets only that submesh's indices.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        internal override Object CloneAsset()
        {
            var m = (Mesh)base.CloneAsset();
            m._vertices = (Vector3[])_vertices.Clone(); m._normals = (Vector3[])_normals.Clone();
            m._uv = (Vector2[])_uv.Clone(); m._triangles = (int[])_triangles.Clone();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _materials = new Material[0];
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) _materials = new[] { value }; else { var m = (Material[])_materials.Clone(); m[0] = value; _materials = m; } }
        }
        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])(value ?? new Material[0]).Clone(); } }
        // Reading material gives this renderer its own copies, as Unity does.
        public Material material
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                {
                    Material m = _materials[i];
                    if (m != null && !m.name.EndsWith(" (Instance)", StringComparison.Ordinal)) _materials[i] = new Material(m) { name = m.name + " (Instance)" };
                }
                return _materials.Length > 0 ? _materials[0] : null;
            }
            set { sharedMaterial = value; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public struct LOD
    {
        public Renderer[] renderers;
    }

    public sealed class LODGroup : Component
    {
        /// <summary>
        /// Nothing in this stub ever fills the LOD array, so GetLODs always returns an empty array,
        /// unlike Unity, which returns the group's configured levels.
        /// </summary>
        private LOD[] _lods = new LOD[0];
        public LOD[] GetLODs() => (LOD[])_lods.Clone();
    }

    internal static class Primitives
    {
        private static readonly Dictionary<PrimitiveType, Mesh> Cache = new Dictionary<PrimitiveType, Mesh>();

        internal static Mesh Get(PrimitiveType type)
        {
            if (Cache.TryGetValue(type, out Mesh m) && m != null) return m;
            m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var t = new List<int>(); var uv = new List<Vector2>();
            switch (type)
            {
                case PrimitiveType.Cube: Box(v, t, uv); break;
                case PrimitiveType.Quad: Quad(v, t, uv, 1f, false); break;
                // The plane here is a single 10 by 10 quad with four vertices, while Unity's
                // built-in plane is a subdivided grid of 121 vertices.
                case PrimitiveType.Plane: Quad(v, t, uv, 10f, true); break;
                case PrimitiveType.Sphere: Lathe(v, t, uv, 0.5f, 0f); break;
                case PrimitiveType.Capsule: Lathe(v, t, uv, 0.5f, 0.5f); break;
                default: Lathe(v, t, uv, 0.5f, 1f); break;
            }
            m.SetVertices(v); m.SetUVs(0, uv); m.SetTriangles(t, 0); m.RecalculateNormals(); m.RecalculateBounds();
            Cache[type] = m;
            return m;
        }

        private static void Box(List<Vector3> v, List<int> t, List<Vector2> uv)
        {
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int a = 0; a < 3; a++)
            {
                foreach (float s in new[] { -1f, 1f })
                {
                    Vector3 n = axes[a] * s, u = axes[(a + 1) % 3] * 0.5f, w = axes[(a + 2) % 3] * 0.5f * s;
                    int start = v.Count;
                    v.Add(n * 0.5f - u - w); v.Add(n * 0.5f + u - w); v.Add(n * 0.5f + u + w); v.Add(n * 0.5f - u + w);
                    uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
                    t.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
                }
            }
        }

        private static void Quad(List<Vector3> v, List<int> t, List<Vector2> uv, float size, bool horizontal)
        {
            float h = size / 2f;
            if (horizontal) { v.Add(new Vector3(-h, 0, -h)); v.Add(new Vector3(h, 0, -h)); v.Add(new Vector3(h, 0, h)); v.Add(new Vector3(-h, 0, h)); t.AddRange(new[] { 0, 2, 1, 0, 3, 2 }); }
            else { v.Add(new Vector3(-h, -h, 0)); v.Add(new Vector3(h, -h, 0)); v.Add(new Vector3(h, h, 0)); v.Add(new Vector3(-h, h, 0)); t.AddRange(new[] { 0, 2, 1, 0, 3, 2 }); }
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(1, 0)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(0, 1));
        }

        // Sphere (half = 0), capsule (half = 0.5) or cylinder-like body around the y axis, radius r, 12 x 8 segments.
        private static void Lathe(List<Vector3> v, List<int> t, List<Vector2> uv, float r, float half)
        {
            const int seg = 12, rings = 8;
            for (int i = 0; i <= rings; i++)
            {
                float phi = Mathf.PI * i / rings;
                float y = Mathf.Cos(phi) * r + (i <= rings / 2 ? half : -half), ring = Mathf.Sin(phi) * r;
                if (half >= 1f) { y = i <= rings / 2 ? 1f : -1f; ring = i == 0 || i == rings ? 0f : r; }
                for (int j = 0; j <= seg; j++)
                {
                    float th = 2f * Mathf.PI * j / seg;
                    v.Add(new Vector3(Mathf.Cos(th) * ring, y, Mathf.Sin(th) * ring));
                    uv.Add(new Vector2((float)j / seg, 1f - (float)i / rings));
                }
            }
            for (int i = 0; i < rings; i++)
            {
                for (int j = 0; j < seg; j++)
                {
                    int a = i * (seg + 1) + j, b = a + seg + 1;
                    t.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                }
            }
        }
    }
}
