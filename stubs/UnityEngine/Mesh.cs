// Stand-in for Unity's meshes and renderers: Mesh, MeshFilter, Renderer and MeshRenderer. Nothing is
// drawn; the geometry is kept so that bounds and the model's shape can be read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private static Mesh _sphere;
        private static Mesh _cube;

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private int[] _triangles = new int[0];

        /// <summary>A copy: changing it leaves the mesh as it was.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); }
        }

        /// <summary>A copy: changing it leaves the mesh as it was.</summary>
        public int[] triangles
        {
            get { return (int[])_triangles.Clone(); }
            // Assigning triangles here leaves bounds as they were, unlike Unity, which
            // recalculates the bounds when triangles are assigned.
            set { _triangles = (int[])value.Clone(); }
        }

        /// <summary>
        /// Only RecalculateBounds changes bounds here; Unity's Mesh.bounds can also be set
        /// directly.
        /// </summary>
        public Bounds bounds { get; private set; }

        /// <summary>
        /// The index format is only stored here, so it sets no vertex limit; in Unity, the default
        /// 16-bit format caps a mesh at 65535 vertices.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public void SetVertices(List<Vector3> inVertices)
        {
            _vertices = inVertices.ToArray();
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            _normals = inNormals.ToArray();
        }

        public void SetTriangles(int[] inTriangles, int submesh)
        {
            // Both SetTriangles overloads ignore submesh and leave bounds unchanged; Unity assigns
            // the triangles to the given submesh and recalculates bounds by default.
            _triangles = (int[])inTriangles.Clone();
        }

        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            _triangles = inTriangles.ToArray();
        }

        /// <summary>Each vertex gets the area-weighted sum of its faces' normals.</summary>
        public void RecalculateNormals()
        {
            var normals = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                Vector3 a = _vertices[_triangles[i]];
                Vector3 face = Vector3.Cross(_vertices[_triangles[i + 1]] - a, _vertices[_triangles[i + 2]] - a);
                for (int k = 0; k < 3; k++)
                {
                    normals[_triangles[i + k]] += face;
                }
            }
            _normals = normals.Select(n => n.normalized).ToArray();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var box = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                box.Encapsulate(v);
            }
            bounds = box;
        }

        /// <summary>The sphere primitive's shared mesh: radius 0.5, 16 segments by 8 rings.</summary>
        internal static Mesh UnitSphere
        {
            get
            {
                if (_sphere == null)
                {
                    const int segments = 16;
                    const int rings = 8;
                    var verts = new List<Vector3>();
                    var tris = new List<int>();
                    for (int r = 0; r <= rings; r++)
                    {
                        float phi = Mathf.PI * r / rings;
                        for (int s = 0; s < segments; s++)
                        {
                            float theta = Mathf.PI * 2f * s / segments;
                            verts.Add(new Vector3(Mathf.Sin(phi) * Mathf.Cos(theta), Mathf.Cos(phi), Mathf.Sin(phi) * Mathf.Sin(theta)) * 0.5f);
                        }
                    }
                    for (int r = 0; r < rings; r++)
                    {
                        for (int s = 0; s < segments; s++)
                        {
                            int a = r * segments + s;
                            int b = r * segments + (s + 1) % segments;
                            tris.AddRange(new[] { a, b, a + segments, b, b + segments, a + segments });
                        }
                    }
                    _sphere = Build("Sphere", verts, tris);
                }
                return _sphere;
            }
        }

        /// <summary>The cube primitive's shared mesh: size 1, four corners a face.</summary>
        internal static Mesh UnitCube
        {
            get
            {
                if (_cube == null)
                {
                    var verts = new List<Vector3>();
                    var tris = new List<int>();
                    Vector3[] axes = { new Vector3(1f, 0f, 0f), Vector3.up, Vector3.forward };
                    for (int face = 0; face < 6; face++)
                    {
                        Vector3 n = axes[face % 3] * (face < 3 ? 1f : -1f);
                        Vector3 u = new Vector3(n.y, n.z, n.x);
                        Vector3 v = Vector3.Cross(n, u);
                        int start = verts.Count;
                        verts.Add((n - u - v) * 0.5f);
                        verts.Add((n + u - v) * 0.5f);
                        verts.Add((n + u + v) * 0.5f);
                        verts.Add((n - u + v) * 0.5f);
                        tris.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
                    }
                    _cube = Build("Cube", verts, tris);
                }
                return _cube;
            }
        }

        private static Mesh Build(string name, List<Vector3> verts, List<int> tris)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; }

        /// <summary>The world box of the mesh's bounds through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                Matrix4x4 m = transform.LocalToWorld();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                var box = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f);
                    box.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, corner)));
                }
                return box;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}
