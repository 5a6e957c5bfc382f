// Stand-in for the Unity engine's mesh and renderer types (UnityEngine, UnityEngine.Rendering). Nothing
// is drawn: meshes hold their data, with bounds and normals computed from it.
using System;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private int[] _triangles = Array.Empty<int>();

        /// <summary>Setting the vertices recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        /// <summary>Index triples; the order of each triple sets the side its face looks to.</summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => _triangles = (int[])value.Clone();
        }

        public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();
        public Bounds bounds { get; private set; }
        public int vertexCount => _vertices.Length;

        public void RecalculateBounds() => bounds = Bounds.FromPoints(_vertices);

        /// <summary>Each vertex gets the normalized sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                sums[a] += face;
                sums[b] += face;
                sums[c] += face;
            }
            normals = sums.Select(n => n.normalized).ToArray();
        }

        protected override Object Copy()
        {
            var copy = (Mesh)base.Copy();
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._triangles = (int[])_triangles.Clone();
            copy.normals = (Vector3[])normals.Clone();
            return copy;
        }
    }

    public class Material : Object
    {
        public Material(string name) { this.name = name; }
    }

    public class MeshFilter : Component
    {
        public Mesh? sharedMesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        private Material[] _sharedMaterials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = (Material[])value.Clone();
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
    }

    /// <summary>Renders nothing; its transform is where the player looks from.</summary>
    public class Camera : Behaviour
    {
    }
}
