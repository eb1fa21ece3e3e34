/*
 * Rebuilds the frog model from a binary glTF file embedded in the assembly, as static Unity meshes
 * under a new Visual/Model pair parented to the caller's transform. TryBuild loads the bytes and
 * passes them to Build. Build splits the header, JSON and binary chunks, then walks the first
 * scene's nodes. Walk multiplies matrices down the tree, and BuildNodeMesh bakes each primitive
 * into model space through ReadVec3 and ReadIndices. A BuildContext carries the parsed arrays, a
 * material cache and the running vertical extent. That extent later lifts the model onto the
 * ground and places the carry point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FrogCourier
{
    internal static class FrogGlbModel
    {
        private const string ResourceName = "FrogCourier.pepe_frog_santa.glb";
        /// <summary>
        /// Used both as the fallback material color and as the forced color for material index 0.
        /// </summary>
        private static readonly Color BodyGreen = new Color(0.43f, 0.66f, 0.16f);

        /// <summary>
        /// Returns null when the resource is missing or the data is rejected. Any exception is
        /// logged as a warning and also yields null, so callers need only a null check.
        /// </summary>
        internal static FrogRig TryBuild(Transform parent, Color accent)
        {
            try
            {
                var bytes = LoadResource();
                if (bytes == null)
                {
                    return null;
                }
                return Build(parent, accent, bytes);
            }
            catch (Exception ex)
            {
                FrogCourierPlugin.Log.LogWarning("Не удалось загрузить GLB-модель жабы: " + ex.Message);
                return null;
            }
        }

        private static byte[] LoadResource()
        {
            // Null when no resource has this manifest name, and TryBuild passes that on as null.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        private static FrogRig Build(Transform parent, Color accent, byte[] data)
        {
            // A GLB starts with a 12-byte header (magic, version, total length), followed by the
            // first chunk's 8-byte header (length, type). So 20 bytes is the minimum, and the JSON
            // text begins at offset 20.
            if (data.Length < 20)
            {
                return null;
            }
            var magic = BitConverter.ToInt32(data, 0);
            // Any other first four bytes stop the build before anything is created.
            if (magic != 0x46546C67)
            {
                return null;
            }

            var jsonLength = BitConverter.ToInt32(data, 12);
            var jsonOffset = 20;
            // JSON chunks are padded to a 4-byte boundary, so trailing padding is trimmed before
            // parsing.
            var json = Encoding.UTF8.GetString(data, jsonOffset, jsonLength).TrimEnd('\0', ' ');
            var binOffset = jsonOffset + jsonLength;
            var binLength = BitConverter.ToInt32(data, binOffset);
            // The binary chunk follows the JSON directly, with its own length and type words. For
            // example, jsonLength 1000 puts its header at 1020 and its data at 1028. A missing or
            // truncated chunk rejects the file.
            var binStart = binOffset + 8;
            if (binLength <= 0 || binStart + binLength > data.Length)
            {
                return null;
            }

            var root = JObject.Parse(json);
            var nodes = root["nodes"] as JArray;
            var meshes = root["meshes"] as JArray;
            var materials = root["materials"] as JArray;
            var accessors = root["accessors"] as JArray;
            var bufferViews = root["bufferViews"] as JArray;
            var scenes = root["scenes"] as JArray;
            // Materials and scenes are optional. Missing materials fall back to default colors,
            // and a missing scene makes every node a root.
            if (nodes == null || meshes == null || accessors == null || bufferViews == null)
            {
                return null;
            }

            var visual = new GameObject("Visual").transform;
            visual.SetParent(parent, false);
            var model = new GameObject("Model").transform;
            model.SetParent(visual, false);

            var ctx = new BuildContext
            {
                Nodes = nodes,
                Meshes = meshes,
                Materials = materials,
                Accessors = accessors,
                BufferViews = bufferViews,
                Bin = data,
                BinStart = binStart,
                Model = model,
                MaterialCache = new Dictionary<int, Material>(),
                Accent = accent,
                MinY = float.MaxValue,
                MaxY = float.MinValue
            };

            // Only the first scene is built, and each of its root nodes starts from the identity
            // matrix.
            JArray sceneNodes = scenes != null && scenes.Count > 0 ? scenes[0]["nodes"] as JArray : null;
            if (sceneNodes != null)
            {
                foreach (var n in sceneNodes)
                {
                    Walk(ctx, (int)n, Matrix4x4.identity);
                }
            }
            else
            {
                for (var i = 0; i < nodes.Count; i++)
                {
                    Walk(ctx, i, Matrix4x4.identity);
                }
            }

            // If the extent is still at its starting values, no vertex was read, so no rig is
            // returned.
            if (ctx.MinY > ctx.MaxY)
            {
                return null;
            }

            // Shifts the model so its lowest vertex sits at the Visual origin. A MinY of -0.4
            // raises it by 0.4.
            model.localPosition = new Vector3(0f, -ctx.MinY, 0f);

            // This builder makes no hat, so Hat is null and HatBaseRotation stays at identity.
            var rig = new FrogRig
            {
                Visual = visual,
                Hat = null,
                HatBaseRotation = Quaternion.identity
            };

            var carryPoint = new GameObject("CarryPoint").transform;
            carryPoint.SetParent(visual, false);
            var height = ctx.MaxY - ctx.MinY;
            // Carry height is 82% of the model height, clamped to 0.55–1.1: height 1.0 gives 0.82,
            // 2.0 gives 1.1, and 0.5 gives 0.55. The point sits 0.3 toward -Z on Visual, so the
            // Model lift does not move it.
            var carryY = Mathf.Clamp(height * 0.82f, 0.55f, 1.1f);
            carryPoint.localPosition = new Vector3(0f, carryY, -0.3f);
            rig.CarryPoint = carryPoint;

            return rig;
        }

        private static void Walk(BuildContext ctx, int nodeIndex, Matrix4x4 parent)
        {
            if (nodeIndex < 0 || nodeIndex >= ctx.Nodes.Count)
            {
                return;
            }
            var node = ctx.Nodes[nodeIndex] as JObject;
            if (node == null)
            {
                return;
            }

            // Parent times local, so a node inherits every ancestor's transform, and the result
            // maps its vertices straight into model space.
            var world = parent * NodeMatrix(node);

            var meshToken = node["mesh"];
            if (meshToken != null)
            {
                // Unnamed nodes get a generic name, which then appears in their mesh and
                // GameObject names.
                BuildNodeMesh(ctx, (int)meshToken, world, node["name"]?.ToString() ?? "FrogPart");
            }

            var children = node["children"] as JArray;
            if (children != null)
            {
                foreach (var c in children)
                {
                    Walk(ctx, (int)c, world);
                }
            }
        }

        private static void BuildNodeMesh(BuildContext ctx, int meshIndex, Matrix4x4 world, string nodeName)
        {
            if (meshIndex < 0 || meshIndex >= ctx.Meshes.Count)
            {
                return;
            }
            var mesh = ctx.Meshes[meshIndex] as JObject;
            if (mesh == null)
            {
                return;
            }
            var prims = mesh["primitives"] as JArray;
            if (prims == null)
            {
                return;
            }

            // The inverse-transpose keeps normals perpendicular to surfaces under non-uniform
            // scale. A negative determinant means the transform mirrors the geometry.
            var normalMatrix = world.inverse.transpose;
            bool flip = world.determinant < 0f;

            for (var pi = 0; pi < prims.Count; pi++)
            {
                var prim = prims[pi] as JObject;
                if (prim == null)
                {
                    continue;
                }
                var attrs = prim["attributes"] as JObject;
                if (attrs == null)
                {
                    continue;
                }
                var posAccessor = attrs["POSITION"];
                if (posAccessor == null)
                {
                    continue;
                }

                var positions = ReadVec3(ctx, (int)posAccessor);
                if (positions == null || positions.Length == 0)
                {
                    continue;
                }
                var normals = attrs["NORMAL"] != null ? ReadVec3(ctx, (int)attrs["NORMAL"]) : null;
                int[] indices = prim["indices"] != null ? ReadIndices(ctx, (int)prim["indices"]) : null;
                // Without an index accessor, the vertices are taken in order as a plain triangle
                // list.
                if (indices == null)
                {
                    indices = new int[positions.Length];
                    for (var k = 0; k < indices.Length; k++)
                    {
                        indices[k] = k;
                    }
                }

                for (var i = 0; i < positions.Length; i++)
                {
                    // Vertices are baked into model space here, which is why each part's
                    // GameObject keeps an identity local transform under Model. The same pass
                    // widens the shared Y extent.
                    positions[i] = world.MultiplyPoint3x4(positions[i]);
                    if (positions[i].y < ctx.MinY)
                    {
                        ctx.MinY = positions[i].y;
                    }
                    if (positions[i].y > ctx.MaxY)
                    {
                        ctx.MaxY = positions[i].y;
                    }
                }
                if (normals != null)
                {
                    for (var i = 0; i < normals.Length; i++)
                    {
                        normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized;
                    }
                }

                if (flip)
                {
                    // Swapping the last two indices of each triangle reverses its winding. This
                    // undoes the flip from a mirroring transform, so faces do not render inside
                    // out.
                    for (var i = 0; i + 2 < indices.Length; i += 3)
                    {
                        int tmp = indices[i + 1];
                        indices[i + 1] = indices[i + 2];
                        indices[i + 2] = tmp;
                    }
                }

                var uMesh = new Mesh { name = nodeName + "_" + pi };
                // The default 16-bit indices reach only 65535 vertices; the format must be set
                // before the vertices.
                if (positions.Length > 65535)
                {
                    uMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                }
                uMesh.SetVertices(new List<Vector3>(positions));
                if (normals != null)
                {
                    uMesh.SetNormals(new List<Vector3>(normals));
                }
                uMesh.SetTriangles(indices, 0);
                if (normals == null)
                {
                    // Runs only when the file supplies no normals, so authored normals are kept.
                    uMesh.RecalculateNormals();
                }
                uMesh.RecalculateBounds();

                // MeshCounter keeps GameObject names unique even when several nodes share a name.
                var go = new GameObject(nodeName + "_" + (ctx.MeshCounter++));
                go.transform.SetParent(ctx.Model, false);
                go.AddComponent<MeshFilter>().sharedMesh = uMesh;
                // A primitive without a material uses index 0, which GetMaterial colors body
                // green.
                var matIndex = prim["material"] != null ? (int)prim["material"] : 0;
                var renderer = go.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = GetMaterial(ctx, matIndex);
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
        }

        private static Material GetMaterial(BuildContext ctx, int index)
        {
            // One material per index for the whole build, so primitives that share an index also
            // share a material.
            if (ctx.MaterialCache.TryGetValue(index, out var cached))
            {
                return cached;
            }

            Color color = BodyGreen;
            float roughness = 0.55f;
            if (ctx.Materials != null && index >= 0 && index < ctx.Materials.Count)
            {
                var mat = ctx.Materials[index] as JObject;
                var pbr = mat?["pbrMetallicRoughness"] as JObject;
                if (pbr != null)
                {
                    var baseColor = pbr["baseColorFactor"] as JArray;
                    if (baseColor != null && baseColor.Count >= 3)
                    {
                        color = new Color((float)baseColor[0], (float)baseColor[1], (float)baseColor[2],
                            baseColor.Count > 3 ? (float)baseColor[3] : 1f);
                    }
                    if (pbr["roughnessFactor"] != null)
                    {
                        roughness = (float)pbr["roughnessFactor"];
                    }
                }
            }

            // These overrides win over the file's base color: index 0 always becomes body green,
            // and index 2 always takes the accent passed to TryBuild.
            if (index == 0)
            {
                color = BodyGreen;
            }
            if (index == 2)
            {
                color = ctx.Accent;
            }

            // Roughness becomes its complement, clamped to 0–1. The default 0.55 gives 0.45.
            var material = FrogShader.Make(color, Mathf.Clamp01(1f - roughness));
            material.name = "FrogGlbMat_" + index;
            ctx.MaterialCache[index] = material;
            return material;
        }

        private static Matrix4x4 NodeMatrix(JObject node)
        {
            var m = node["matrix"] as JArray;
            if (m != null && m.Count == 16)
            {
                // glTF stores matrices column-major, and Unity's Matrix4x4 constructor takes
                // columns, so each run of four values becomes one column and the matrix carries
                // over unchanged.
                return new Matrix4x4(
                    new Vector4((float)m[0], (float)m[1], (float)m[2], (float)m[3]),
                    new Vector4((float)m[4], (float)m[5], (float)m[6], (float)m[7]),
                    new Vector4((float)m[8], (float)m[9], (float)m[10], (float)m[11]),
                    new Vector4((float)m[12], (float)m[13], (float)m[14], (float)m[15]));
            }

            var t = Vector3.zero;
            var r = Quaternion.identity;
            var s = Vector3.one;
            var translation = node["translation"] as JArray;
            if (translation != null && translation.Count >= 3)
            {
                t = new Vector3((float)translation[0], (float)translation[1], (float)translation[2]);
            }
            var rotation = node["rotation"] as JArray;
            if (rotation != null && rotation.Count >= 4)
            {
                // glTF and Unity both order quaternion components as x, y, z, w.
                r = new Quaternion((float)rotation[0], (float)rotation[1], (float)rotation[2], (float)rotation[3]);
            }
            var scale = node["scale"] as JArray;
            if (scale != null && scale.Count >= 3)
            {
                s = new Vector3((float)scale[0], (float)scale[1], (float)scale[2]);
            }
            // Without a full matrix, missing parts default to zero translation, no rotation and
            // unit scale.
            return Matrix4x4.TRS(t, r, s);
        }

        private static Vector3[] ReadVec3(BuildContext ctx, int accessorIndex)
        {
            var acc = ctx.Accessors[accessorIndex] as JObject;
            if (acc == null)
            {
                return null;
            }
            int count = (int)acc["count"];
            // Each element is read as three 4-byte floats, 12 bytes in all. That is also the step
            // size when the view gives no byteStride.
            int compSize = 4 * 3;
            if (acc["bufferView"] == null)
            {
                return null;
            }
            var view = ctx.BufferViews[(int)acc["bufferView"]] as JObject;
            if (view == null)
            {
                return null;
            }
            int stride = view["byteStride"] != null ? (int)view["byteStride"] : compSize;
            // Absolute start = binary chunk start + view offset + accessor offset. With BinStart
            // 1028, view offset 240 and stride 12, element 2 is read at 1028 + 240 + 24 = 1292.
            int offset = ctx.BinStart + (view["byteOffset"] != null ? (int)view["byteOffset"] : 0) +
                         (acc["byteOffset"] != null ? (int)acc["byteOffset"] : 0);
            var result = new Vector3[count];
            for (var i = 0; i < count; i++)
            {
                int read = offset + i * stride;
                result[i] = new Vector3(
                    BitConverter.ToSingle(ctx.Bin, read),
                    BitConverter.ToSingle(ctx.Bin, read + 4),
                    BitConverter.ToSingle(ctx.Bin, read + 8));
            }
            return result;
        }

        private static int[] ReadIndices(BuildContext ctx, int accessorIndex)
        {
            var acc = ctx.Accessors[accessorIndex] as JObject;
            if (acc == null || acc["bufferView"] == null)
            {
                return null;
            }
            int count = (int)acc["count"];
            int componentType = (int)acc["componentType"];
            var view = ctx.BufferViews[(int)acc["bufferView"]] as JObject;
            if (view == null)
            {
                return null;
            }
            // Type 5125 is read as 4-byte unsigned, 5123 as 2-byte unsigned, and every other type
            // as a single byte. The step is that size unless the view sets a stride.
            int compSize = componentType == 5125 ? 4 : componentType == 5123 ? 2 : 1;
            int stride = view["byteStride"] != null ? (int)view["byteStride"] : compSize;
            int offset = ctx.BinStart + (view["byteOffset"] != null ? (int)view["byteOffset"] : 0) +
                         (acc["byteOffset"] != null ? (int)acc["byteOffset"] : 0);
            var result = new int[count];
            for (var i = 0; i < count; i++)
            {
                int read = offset + i * stride;
                if (componentType == 5125)
                {
                    result[i] = (int)BitConverter.ToUInt32(ctx.Bin, read);
                }
                else if (componentType == 5123)
                {
                    result[i] = BitConverter.ToUInt16(ctx.Bin, read);
                }
                else
                {
                    result[i] = ctx.Bin[read];
                }
            }
            return result;
        }

        /// <summary>
        /// Per-build state passed through the recursive walk. Nothing in it outlives a build except
        /// the objects it created.
        /// </summary>
        private sealed class BuildContext
        {
            public JArray Nodes;
            public JArray Meshes;
            public JArray Materials;
            public JArray Accessors;
            public JArray BufferViews;
            public byte[] Bin;
            public int BinStart;
            public Transform Model;
            public Dictionary<int, Material> MaterialCache;
            public Color Accent;
            /// <summary>
            /// Starts at the opposite extremes so the first vertex sets both values. Build treats
            /// MinY &gt; MaxY as an empty model.
            /// </summary>
            public float MinY;
            public float MaxY;
            public int MeshCounter;
        }
    }
}
