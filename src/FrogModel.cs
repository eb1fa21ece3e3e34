/*
 * Builds a frog character's visual hierarchy under a given parent and returns a FrogRig that
 * exposes the visual root, the hat, the hat's resting rotation and a carry point. A model from
 * FrogGlbModel.TryBuild is used when it returns one. Otherwise the frog is put together from Unity
 * primitives and from meshes generated here, each coloured with a FrogShader material. Some parts
 * get an outline shell, which is an inverted copy of their mesh cached per source mesh. Generated
 * meshes are built on first use into static fields and shared by every later frog. Each generator
 * calls EnsureOutward before recalculating normals, so winding and normals agree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FrogCourier
{
    internal static class FrogModel
    {
        /// <summary>
        /// Always returns a rig. If TryBuild gives a non-null rig it is used; otherwise one is
        /// assembled under a new "Visual" child of parent. Local positions are in the root's frame,
        /// where y is up, +z holds the face and −z holds the backpack.
        /// </summary>
        internal static FrogRig Build(Transform parent, Color accent)
        {
            // If a rig comes back here, nothing below runs, so none of the static meshes are
            // generated on that path.
            var real = FrogGlbModel.TryBuild(parent, accent);
            if (real != null) return real;

            var rig = new FrogRig();
            var root = new GameObject("Visual").transform;
            root.SetParent(parent, false);
            rig.Visual = root;

            // Fill colours for the parts; mirrored left and right parts reuse the same material
            // instance.
            var skin  = FrogShader.Make(new Color(0.44f, 0.64f, 0.16f), 0.55f);
            var belly = FrogShader.Make(new Color(0.66f, 0.80f, 0.30f), 0.55f);
            var lip   = FrogShader.Make(new Color(0.82f, 0.29f, 0.21f), 0.55f);
            var groove = FrogShader.Make(new Color(0.52f, 0.13f, 0.11f), 0.40f);
            var red   = FrogShader.Make(new Color(0.83f, 0.10f, 0.11f), 0.40f);
            var cream = FrogShader.Make(new Color(0.97f, 0.96f, 0.93f), 0.20f);
            var iris  = FrogShader.Make(new Color(0.42f, 0.24f, 0.72f), 0.80f);
            var dark  = FrogShader.Make(new Color(0.03f, 0.03f, 0.04f), 0.85f);
            var sclera = FrogShader.Make(new Color(0.95f, 0.94f, 0.82f), 0.65f);
            var packBrown = FrogShader.Make(new Color(0.40f, 0.25f, 0.12f), 0.35f);
            var darkBrown = FrogShader.Make(new Color(0.25f, 0.15f, 0.07f), 0.30f);
            // The accent drives both the star and the backpack buckle.
            var accentMat = FrogShader.Make(accent, 0.6f);

            // Every outlined part family gets its own outline material.
            var meshOutline = FrogShader.Make(new Color(0.15f, 0.23f, 0.05f), 0f);
            var capOutline  = FrogShader.Make(new Color(0.38f, 0.04f, 0.04f), 0f);
            var starOutline = FrogShader.Make(new Color(0.45f, 0.32f, 0.05f), 0f);
            var packOutline = FrogShader.Make(new Color(0.16f, 0.09f, 0.04f), 0f);

            // Only the body mesh hangs under this node. Deform(Vector3.down) gives (0, −0.34, 0)
            // and the crown comes out near +0.34, so with this 0.34 offset the body spans root y 0
            // to about 0.68.
            var body = new GameObject("Body").transform;
            body.SetParent(root, false);
            body.localPosition = new Vector3(0f, 0.34f, 0f);

            // Lazy static init: the first procedural frog generates the mesh, and later frogs
            // reference the same instance through sharedMesh.
            if (_bodyMesh == null) _bodyMesh = BuildBodyMesh();
            // The shell scales about the part's pivot, which for the body is its centre, so 1.035
            // enlarges it by 3.5% in every direction.
            Outline(MeshObj("BodyMesh", body, _bodyMesh, skin,
                Vector3.zero, Vector3.one, Quaternion.identity), meshOutline, 1.035f);

            Prim(PrimitiveType.Sphere, root, "Belly",
                new Vector3(0f, 0.27f, 0.40f),
                new Vector3(0.50f, 0.40f, 0.12f), belly);

            // Side 0 is the left eye (sign −1) and side 1 the right (+1). Each part's x centre is
            // scaled by sign and each z-roll is negated, so the eyes mirror each other.
            for (var side = 0; side < 2; side++)
            {
                var sign = side == 0 ? -1f : 1f;
                // This pivot sits at the root's origin, not at the eye, so every eye part carries
                // its full offset in its own position.
                var pivot = new GameObject(side == 0 ? "EyeL" : "EyeR").transform;
                pivot.SetParent(root, false);

                Outline(Prim(PrimitiveType.Sphere, pivot, "Bulge",
                    new Vector3(sign * 0.185f, 0.64f, 0.30f),
                    new Vector3(0.25f, 0.23f, 0.25f), skin), meshOutline, 1.06f);

                // Eye layers are stacked forward by z: sclera 0.385, iris 0.447, pupil 0.468,
                // glint 0.479. Each sits a little in front of the one behind it.
                Prim(PrimitiveType.Sphere, pivot, "Sclera",
                    new Vector3(sign * 0.185f, 0.645f, 0.385f),
                    new Vector3(0.16f, 0.15f, 0.11f), sclera);

                // The 1.02 factor moves the iris, pupil and glint to about 0.189 from the centre
                // line, against 0.185 for the sclera.
                Prim(PrimitiveType.Sphere, pivot, "Iris",
                    new Vector3(sign * 0.185f * 1.02f, 0.642f, 0.447f),
                    new Vector3(0.09f, 0.09f, 0.045f), iris);

                Prim(PrimitiveType.Sphere, pivot, "Pupil",
                    new Vector3(sign * 0.185f * 1.02f, 0.640f, 0.468f),
                    new Vector3(0.045f, 0.06f, 0.018f), dark);

                // The +0.02 x shift is added after the sign, so the glint sits toward +x on both
                // eyes rather than mirroring.
                Prim(PrimitiveType.Sphere, pivot, "Glint",
                    new Vector3(sign * 0.185f * 1.02f + 0.02f, 0.665f, 0.479f),
                    new Vector3(0.018f, 0.018f, 0.01f), cream);

                var lid = Prim(PrimitiveType.Sphere, pivot, "Eyelid",
                    new Vector3(sign * 0.185f, 0.692f, 0.362f),
                    new Vector3(0.185f, 0.075f, 0.15f), skin);
                // Pitches the lid back 12° and rolls it 6° the opposite way on each side.
                lid.transform.localRotation = Quaternion.Euler(-12f, 0f, side == 0 ? -6f : 6f);

                Prim(PrimitiveType.Cube, pivot, "LidCrease",
                    new Vector3(sign * 0.185f, 0.665f, 0.44f),
                    new Vector3(0.16f, 0.01f, 0.02f), groove).transform.localRotation =
                    Quaternion.Euler(0f, 0f, side == 0 ? -5f : 5f);

                Prim(PrimitiveType.Sphere, pivot, "Brow",
                    new Vector3(sign * 0.185f, 0.74f, 0.285f),
                    new Vector3(0.17f, 0.05f, 0.13f), skin).transform.localRotation =
                    Quaternion.Euler(0f, 0f, side == 0 ? -7f : 7f);
            }

            Prim(PrimitiveType.Sphere, root, "NostrilL", new Vector3(-0.05f, 0.50f, 0.415f),
                new Vector3(0.022f, 0.022f, 0.012f), dark);
            Prim(PrimitiveType.Sphere, root, "NostrilR", new Vector3(0.05f, 0.50f, 0.415f),
                new Vector3(0.022f, 0.022f, 0.012f), dark);

            // Lips run across the front of the head and lift toward the
            // corners, with a thin dark seam just below them.
            if (_lipsMesh == null) _lipsMesh = BuildLipsMesh();
            // Lips, seam and body use identity placement because BuildSweep and BuildBodyMesh
            // already place their vertices in the right frame.
            MeshObj("Lips", root, _lipsMesh, lip,
                Vector3.zero, Vector3.one, Quaternion.identity);

            if (_seamMesh == null) _seamMesh = BuildSeamMesh();
            MeshObj("MouthSeam", root, _seamMesh, groove,
                Vector3.zero, Vector3.one, Quaternion.identity);

            if (_starMesh == null) _starMesh = BuildStarMesh();
            // The star gets a slightly fatter outline than the body.
            Outline(MeshObj("Star", root, _starMesh, accentMat,
                new Vector3(0.405f, 0.40f, 0.06f), Vector3.one,
                Quaternion.Euler(0f, 72f, 12f)), starOutline, 1.05f);

            // The backpack's outline scales about the sphere's centre, growing it 5% on every
            // axis.
            Outline(Prim(PrimitiveType.Sphere, root, "Backpack",
                new Vector3(0f, 0.35f, -0.40f), new Vector3(0.44f, 0.38f, 0.24f),
                packBrown), packOutline, 1.05f);
            Prim(PrimitiveType.Sphere, root, "BackpackFlap",
                new Vector3(0f, 0.47f, -0.43f), new Vector3(0.40f, 0.15f, 0.18f), darkBrown);
            // The buckle's centre z of −0.52 equals the back of the pack sphere (−0.40 − 0.24 /
            // 2), so the thin cube straddles that surface.
            Prim(PrimitiveType.Cube, root, "Buckle",
                new Vector3(0f, 0.44f, -0.52f), new Vector3(0.06f, 0.05f, 0.02f), accentMat);
            // The straps are mirrored: the same pitch of −10°, with rolls of +20° and −20°.
            Prim(PrimitiveType.Cube, root, "StrapL", new Vector3(-0.24f, 0.52f, -0.10f),
                new Vector3(0.05f, 0.34f, 0.05f), darkBrown).transform.localRotation =
                Quaternion.Euler(-10f, 0f, 20f);
            Prim(PrimitiveType.Cube, root, "StrapR", new Vector3(0.24f, 0.52f, -0.10f),
                new Vector3(0.05f, 0.34f, 0.05f), darkBrown).transform.localRotation =
                Quaternion.Euler(-10f, 0f, -20f);

            // Side 0 builds the left feet (sign −1) and side 1 the right ones; front feet sit
            // forward at z 0.30 and back feet at z −0.13, wider apart.
            for (var side = 0; side < 2; side++)
            {
                var sign = side == 0 ? -1f : 1f;
                Outline(Prim(PrimitiveType.Sphere, root, "Foot" + side,
                    new Vector3(0.20f * sign, 0.045f, 0.30f),
                    new Vector3(0.19f, 0.075f, 0.22f), skin), meshOutline, 1.06f);
                // toe − 1 runs −1, 0, 1, which spreads three toes 0.055 apart across the foot's x,
                // in front of the foot at z 0.405.
                for (var toe = 0; toe < 3; toe++)
                    Prim(PrimitiveType.Sphere, root, "Toe" + side + "_" + toe,
                        new Vector3(0.20f * sign + (toe - 1) * 0.055f, 0.042f, 0.405f),
                        new Vector3(0.045f, 0.035f, 0.06f), skin);
                Outline(Prim(PrimitiveType.Sphere, root, "BackFoot" + side,
                    new Vector3(0.30f * sign, 0.05f, -0.13f),
                    new Vector3(0.23f, 0.08f, 0.26f), skin), meshOutline, 1.06f);
            }

            var hat = new GameObject("Hat").transform;
            hat.SetParent(root, false);
            hat.localPosition = new Vector3(0f, 0.675f, -0.09f);
            // HatBaseRotation is read after this tilt is set, so the rig keeps the resting
            // rotation alongside the live transform.
            hat.localRotation = Quaternion.Euler(-18f, -8f, 7f);
            rig.Hat = hat;
            rig.HatBaseRotation = hat.localRotation;

            // With base radius 0.27, height 0.55 and bend 0.34, the cone's tip lands at (0.34,
            // 0.55, 0) in the hat's frame, the point HatPom uses below.
            if (_coneMesh == null) _coneMesh = BuildConeMesh(0.27f, 0.55f, 0.34f, 24, 16);
            Outline(MeshObj("HatCone", hat, _coneMesh, red,
                Vector3.zero, Vector3.one, Quaternion.identity), capOutline,
                scale: 1.03f);

            // A full 0–360° ring of major radius 0.275, which is the radius the fluff balls are
            // placed on and within 0.005 of the cone's base radius.
            if (_brimMesh == null) _brimMesh = BuildTorusMesh(0.275f, 0.075f, 0f, 360f, 40, 12);
            // The 90° x rotation lays the XY ring flat in the hat's XZ plane and turns the mesh's
            // z axis vertical. The 0.58 z scale therefore flattens the tube to about 0.0435
            // half-height while it stays 0.075 wide.
            MeshObj("HatBrim", hat, _brimMesh, cream,
                new Vector3(0f, 0.015f, 0f),
                new Vector3(1f, 1f, 0.58f), Quaternion.Euler(90f, 0f, 0f));

            for (var i = 0; i < 14; i++)
            {
                // Fourteen evenly spaced angles, 2π / 14 ≈ 0.449 rad apart, around the brim's
                // circle.
                var angle = Mathf.PI * 2f * i / 14f;
                // Random.Range gives each fluff ball its own size between 0.045 and 0.065, so the
                // trim differs between frogs.
                Prim(PrimitiveType.Sphere, hat, "Fluff" + i,
                    new Vector3(Mathf.Cos(angle) * 0.275f, 0.012f, Mathf.Sin(angle) * 0.275f),
                    Vector3.one * Random.Range(0.045f, 0.065f), cream);
            }

            // The pom sits on the cone's bent tip, in the hat's own frame.
            Outline(Prim(PrimitiveType.Sphere, hat, "HatPom",
                new Vector3(0.34f, 0.55f, 0f),
                new Vector3(0.13f, 0.13f, 0.13f), cream),
                FrogShader.Make(new Color(0.72f, 0.71f, 0.66f), 0f), 1.05f);
            for (var i = 0; i < 4; i++)
            {
                // Each of the four balls is placed at a random point within 0.07 of the pom's
                // centre.
                var offset = UnityEngine.Random.insideUnitSphere * 0.07f;
                Prim(PrimitiveType.Sphere, hat, "PomFluff" + i,
                    new Vector3(0.34f, 0.55f, 0f) + offset,
                    Vector3.one * Random.Range(0.04f, 0.06f), cream);
            }

            // The carry point sits above the backpack, whose top is at 0.35 + 0.38 / 2 = 0.54.
            var carry = new GameObject("CarryPoint").transform;
            carry.SetParent(root, false);
            // Carried packages ride on the backpack.
            carry.localPosition = new Vector3(0f, 0.64f, -0.36f);
            carry.localRotation = Quaternion.identity;
            rig.CarryPoint = carry;

            return rig;
        }

        /// <summary>
        /// Creates a built-in primitive with no working collider, puts it under parent at the given
        /// local position and scale, and assigns the shared material with shadow casting on.
        /// </summary>
        private static GameObject Prim(PrimitiveType type, Transform parent,
            string name, Vector3 pos, Vector3 scale, Material mat)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            var collider = go.GetComponent<Collider>();
            // Destroy only takes effect later in the frame, so the collider is disabled first to
            // keep it out of physics until then.
            if (collider != null) { collider.enabled = false; Object.Destroy(collider); }
            var t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = pos;
            t.localScale = scale;
            t.localRotation = Quaternion.identity;

            var renderer = go.GetComponent<Renderer>();
            if (renderer != null)
            {
                // sharedMaterial assigns the given material itself rather than an instanced copy,
                // so parts given one material share it.
                renderer.sharedMaterial = mat;
                renderer.shadowCastingMode =
                    UnityEngine.Rendering.ShadowCastingMode.On;
            }
            return go;
        }

        /// <summary>
        /// Builds an empty object around a generated mesh, using the same material and shadow
        /// settings that Prim uses.
        /// </summary>
        private static GameObject MeshObj(string name, Transform parent, Mesh mesh,
            Material mat, Vector3 pos, Vector3 scale, Quaternion rot)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.transform.localRotation = rot;
            var mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return go;
        }

        // The outline is a scaled-up copy of the part's mesh with its
        // faces wound the other way round, casting no shadows.
        private static void Outline(GameObject part, Material mat,
            float scale)
        {
            // Parts without a MeshFilter or mesh get no shell. Primitives and MeshObj parts both
            // have one.
            var mf = part.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) return;

            var shell = new GameObject("Outline");
            shell.transform.SetParent(part.transform, false);
            // The shell is a child of the part, so it inherits the part's scale, and this scale is
            // relative. For example, 1.06 on a sphere scaled 0.25 gives an effective 0.265.
            shell.transform.localScale = Vector3.one * scale;
            // After the flip the shell's faces point inward, so from outside the side facing the
            // viewer is the shell's far half.
            shell.AddComponent<MeshFilter>().sharedMesh = Inverted(mf.sharedMesh);
            var mr = shell.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            // Shadows stay off so the enlarged shell does not make the part's shadow bigger.
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Keyed by source mesh instance ID and never cleared. Parts that share a source mesh, such
        /// as primitives of one type, reuse one inverted mesh.
        /// </summary>
        private static readonly Dictionary<int, Mesh> InvertedCache = new Dictionary<int, Mesh>();

        // A copy of the mesh with every triangle's winding flipped, which
        // is what turns the shell inside out. Cached per source mesh.
        private static Mesh Inverted(Mesh source)
        {
            var key = source.GetInstanceID();
            if (InvertedCache.TryGetValue(key, out var cached)) return cached;

            var mesh = new Mesh { name = source.name + "_Outline" };
            // Only positions and triangles are copied, so no other vertex data reaches the shell.
            // Normals come from the flipped triangles and therefore point inward.
            mesh.SetVertices(new List<Vector3>(source.vertices));
            // Mesh.triangles returns a copy, so swapping in place leaves the source mesh
            // untouched.
            var tris = source.triangles;
            // Swapping the first and third index of each triple reverses its winding; for example,
            // (0, 1, 2) becomes (2, 1, 0).
            for (var i = 0; i < tris.Length; i += 3)
            {
                var tmp = tris[i];
                tris[i] = tris[i + 2];
                tris[i + 2] = tmp;
            }
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            InvertedCache[key] = mesh;
            return mesh;
        }

        // A closed surface's faces should all point away from its middle,
        // so winding is checked the cheap way: the signed volume of the
        // tetrahedron each face makes with the origin, summed. If it comes
        // out negative, every triangle is flipped.
        private static void EnsureOutward(Mesh mesh)
        {
            // Per face, Cross(b − a, c − a) · (a + b + c) works out to 3 · a · (b × c), which is
            // 18 times the signed volume of the tetrahedron with the origin. Only the sign of the
            // sum matters. For a closed surface the total does not depend on where the origin
            // lies.
            var v = mesh.vertices;
            var tris = mesh.triangles;
            float volume = 0f;
            for (var i = 0; i < tris.Length; i += 3)
            {
                var a = v[tris[i]];
                var b = v[tris[i + 1]];
                var c = v[tris[i + 2]];
                volume += Vector3.Dot(Vector3.Cross(b - a, c - a), a + b + c);
            }
            // A zero total, for example from an empty mesh, leaves the winding as it is.
            if (volume >= 0f) return;

            for (var i = 0; i < tris.Length; i += 3)
            {
                var tmp = tris[i];
                tris[i] = tris[i + 2];
                tris[i + 2] = tmp;
            }
            // Assigning back is needed because tris was a copy. Callers recalculate normals after
            // this so the normals follow the corrected winding.
            mesh.triangles = tris;
        }

        /// <summary>
        /// Each mesh stays null until the first procedural Build that needs it, then is kept and
        /// shared.
        /// </summary>
        private static Mesh _bodyMesh;
        private static Mesh _lipsMesh;
        private static Mesh _seamMesh;
        private static Mesh _starMesh;
        private static Mesh _coneMesh;
        private static Mesh _brimMesh;
        /// <summary>
        /// A UV sphere of 44 segments by 30 bands, passed through Deform: 1 + 29 × 44 + 1 = 1278
        /// vertices and 44 + 28 × 44 × 2 + 44 = 2552 triangles.
        /// </summary>
        private static Mesh BuildBodyMesh()
        {
            const int segU = 44;  // around
            const int segV = 30;  // pole to pole

            var verts = new List<Vector3>();
            var tris = new List<int>();

            // Maps a unit direction to a surface point. The shape tweaks act on the unit sphere,
            // then the final line scales to half-extents 0.43, 0.34 and 0.44.
            Vector3 Deform(Vector3 dir)
            {
                // Narrow the top a little in x and z.
                var upward = Mathf.Clamp01(dir.y);
                // At the crown (y = 1) width drops to 0.82 and depth to 0.92. At or below the
                // equator both stay 1.
                var widthScale = 1f - 0.18f * upward * upward;
                var depthScale = 1f - 0.08f * upward * upward;
                var p = new Vector3(dir.x * widthScale, dir.y, dir.z * depthScale);

                // Push a band around the mouth forward.
                var mouthBand = Mathf.Exp(-Mathf.Pow((dir.y + 0.02f) / 0.28f, 2f)) *
                    Mathf.Clamp01(dir.z) * 0.10f;
                // The band is a Gaussian in y centred at −0.02, of width 0.28, weighted by forward
                // z. Straight ahead at (0, 0, 1) it adds about 0.0995, so the front reaches about
                // 1.0995 × 0.44 ≈ 0.484.
                p.z += mouthBand;

                // Swell the mouth corners outward.
                var sx = Mathf.Abs(dir.x) - 0.5f;
                var sy = dir.y - 0.58f;
                var sz = dir.z - 0.52f;
                var sg = Mathf.Exp(-(sx * sx + sy * sy + sz * sz) * 12f);
                p += dir * (0.045f * sg);

                // Widen the underside slightly.
                var under = Mathf.Clamp01(-dir.y) * 0.05f;
                p.x *= 1f + under;
                p.z *= 1f + under * 0.5f;

                // Pull the back in a touch.
                if (p.z < 0f) p.z *= 0.94f;

                // Worked example: Vector3.down passes through unchanged apart from x and z, which
                // are zero, and ends at (0, −0.34, 0).
                return new Vector3(p.x * 0.43f, p.y * 0.34f, p.z * 0.44f);
            }

            // Apex and nadir are points, so every triangle at each pole
            // fans from one shared vertex.
            var top = Deform(Vector3.up);
            // Index 0 is the crown point that the first fan shares.
            verts.Add(top);
            // Rings j = 1..29 sit at polar angle πj / 30. Ring j − 1 starts at index 1 + (j − 1) ×
            // 44.
            for (var j = 1; j < segV; j++)
            {
                var phi = Mathf.PI * j / segV;
                var cp = Mathf.Cos(phi);
                var sp = Mathf.Sin(phi);
                for (var i = 0; i < segU; i++)
                {
                    var theta = Mathf.PI * 2f * i / segU;
                    var raw = new Vector3(
                        Mathf.Cos(theta) * sp,
                        cp,
                        Mathf.Sin(theta) * sp);
                    verts.Add(Deform(raw));
                }
            }
            var bottom = Deform(Vector3.down);
            // With these counts the nadir gets index 1 + 29 × 44 = 1277.
            var bottomIndex = verts.Count;
            verts.Add(bottom);

            // Ring r occupies indices 1 + r*segU onwards.
            var firstRing = 1;

            // Vertex 0 fans across the crown, (segV-2) * segU quads make up
            // the body, and the closing fan reaches down into the nadir.
            for (var i = 0; i < segU; i++)
            {
                var next = (i + 1) % segU;
                // Each crown triangle joins the apex to two neighbouring vertices of the first
                // ring; % segU closes the seam.
                tris.Add(0);
                tris.Add(firstRing + i);
                tris.Add(firstRing + next);
            }
            // 28 bands between the 29 rings, each made of 44 quads split into two triangles.
            for (var ring = 0; ring < segV - 2; ring++)
            {
                var a = firstRing + ring * segU;
                var b = a + segU;
                for (var i = 0; i < segU; i++)
                {
                    var next = (i + 1) % segU;
                    tris.Add(a + i); tris.Add(b + i); tris.Add(a + next);
                    tris.Add(a + next); tris.Add(b + i); tris.Add(b + next);
                }
            }
            // The last ring starts at 1 + 28 × 44 = 1233 and ends at 1276, just before the nadir.
            var lastRing = firstRing + (segV - 2) * segU;
            for (var i = 0; i < segU; i++)
            {
                var next = (i + 1) % segU;
                tris.Add(lastRing + i);
                tris.Add(bottomIndex);
                tris.Add(lastRing + next);
            }

            var mesh = new Mesh { name = "FrogBody" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            // EnsureOutward runs before RecalculateNormals, because the normals follow whatever
            // winding the triangles end up with.
            EnsureOutward(mesh);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A tube swept along an arc across the mouth, closed at each
        // corner by a fan to a single point.
        private static Mesh BuildLipsMesh()
        {
            // At t = 0 the centreline sits at (0, 0.435, 0.44). At t = ±1 it sits at (±0.255,
            // 0.49, 0.395), so the mouth corners are higher and further back than the middle.
            return BuildSweep(
                rv: 0.042f, rd: 0.050f,
                halfWidth: 0.255f,
                baseY: 0.435f, cornerLift: 0.055f, baseZ: 0.395f, zFalloff: 0.045f,
                segU: 42, segV: 12);
        }

        private static Mesh BuildSeamMesh()
        {
            // The seam follows a narrower, lower arc (baseY 0.392 against 0.435) with a thin round
            // cross-section of radius 0.012.
            return BuildSweep(
                rv: 0.012f, rd: 0.012f,
                halfWidth: 0.235f,
                baseY: 0.392f, cornerLift: 0.045f, baseZ: 0.412f, zFalloff: 0.035f,
                segU: 36, segV: 8);
        }

        private static Mesh BuildSweep(float rv, float rd, float halfWidth,
            float baseY, float cornerLift, float baseZ, float zFalloff,
            int segU, int segV)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();

            // u runs up to segU inclusive, giving segU + 1 rings as t goes from −1 to 1. The lips
            // get 43 rings of 12 vertices, which is 516.
            for (var u = 0; u <= segU; u++)
            {
                var t = -1f + 2f * u / segU;
                var rx = halfWidth * t;

                // The centreline is a parabola in t: y rises by cornerLift × t² toward the ends,
                // and z falls by zFalloff × t² from its middle value.
                var rty = baseY + cornerLift * t * t;
                var rtz = baseZ + zFalloff * (1f - t * t);
                var dty = 2f * cornerLift * t;
                var dtz = -2f * zFalloff * t;

                // Track tangent, horizontal normal, and the two axes of
                // the tube's own circle. Outward is away from the curve.
                var tangent = new Vector3(2f * halfWidth, dty, dtz).normalized;
                var nv = Vector3.Cross(tangent, Vector3.up).normalized;
                var nd = Vector3.Cross(nv, tangent).normalized;

                for (var v = 0; v < segV; v++)
                {
                    // The cross-section is an ellipse with radius rv along nv and rd along nd.
                    var phi = Mathf.PI * 2f * v / segV;
                    verts.Add(new Vector3(rx, rty, rtz)
                        + nv * (Mathf.Cos(phi) * rv)
                        + nd * (Mathf.Sin(phi) * rd));
                }
            }

            // Rings join only to their next ring; there is no wrap in u, because the two ends are
            // closed by the caps below.
            for (var u = 0; u < segU; u++)
            for (var v = 0; v < segV; v++)
            {
                var v2 = (v + 1) % segV;
                var a = u * segV + v;
                var b = u * segV + v2;
                var c = (u + 1) * segV + v;
                var d = (u + 1) * segV + v2;
                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(d);
            }

            // Caps. The corners are points, so each folds to one vertex.
            var leftCorner = new Vector3(-halfWidth, baseY + cornerLift, baseZ);
            var rightCorner = new Vector3(halfWidth, baseY + cornerLift, baseZ);
            var leftIndex = verts.Count; verts.Add(leftCorner);
            var rightIndex = verts.Count; verts.Add(rightCorner);

            for (var v = 0; v < segV; v++)
            {
                var v2 = (v + 1) % segV;
                tris.Add(leftIndex); tris.Add(v); tris.Add(v2);
                // segU × segV is where the final ring starts, the ring at u = segU.
                var last = segU * segV;
                tris.Add(rightIndex); tris.Add(last + v2); tris.Add(last + v);
            }

            var mesh = new Mesh { name = "FrogSweep" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            EnsureOutward(mesh);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A five-pointed star prism standing in the face plane, its back
        // face slightly smaller than the front.
        private static Mesh BuildStarMesh()
        {
            // The star has 22 vertices (two centres and two rings of 10) and 40 triangles: a fan
            // on each face plus a quad for each of the 10 side edges.
            const int points = 5;
            const float outer = 0.16f, inner = 0.07f, depth = 0.06f;
            const float backScale = 0.86f;

            var starPoints = new List<Vector3>();
            for (var i = 0; i < points * 2; i++)
            {
                // Adding π/2 makes index 0 an outer point straight up +y. The 10 points are 36°
                // apart and alternate between radius 0.16 and 0.07.
                var a = Mathf.PI * 2f * i / (points * 2) + Mathf.PI / 2f;
                var r = i % 2 == 0 ? outer : inner;
                starPoints.Add(new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f));
            }

            var verts = new List<Vector3>();
            var tris = new List<int>();

            // One vertex at the centre of each face, with the face
            // fanning out from it.
            var frontCenter = verts.Count;
            // The front face sits at z +0.03 and the back at −0.03, so the star is 0.06 deep.
            verts.Add(new Vector3(0f, 0f, depth * 0.5f));
            var frontRing = verts.Count;
            for (var i = 0; i < starPoints.Count; i++)
                verts.Add(starPoints[i] + new Vector3(0f, 0f, depth * 0.5f));

            var backCenter = verts.Count;
            verts.Add(new Vector3(0f, 0f, -depth * 0.5f));
            var backRing = verts.Count;
            for (var i = 0; i < starPoints.Count; i++)
                verts.Add(starPoints[i] * backScale + new Vector3(0f, 0f, -depth * 0.5f));

            for (var i = 0; i < starPoints.Count; i++)
            {
                var next = (i + 1) % starPoints.Count;
                tris.Add(frontCenter);
                tris.Add(frontRing + i);
                tris.Add(frontRing + next);

                // The back fan runs in reverse order to the front, and EnsureOutward settles which
                // of the two orders ends up facing out.
                tris.Add(backCenter);
                tris.Add(backRing + next);
                tris.Add(backRing + i);

                tris.Add(backRing + i);
                tris.Add(backRing + next);
                tris.Add(frontRing + i);
                tris.Add(backRing + next);
                tris.Add(frontRing + next);
                tris.Add(frontRing + i);
            }

            var mesh = new Mesh { name = "FrogStar" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            EnsureOutward(mesh);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A cone tapering toward the apex, leaning toward +x by bend as it
        // goes. segments around, rings stacked from base to tip.
        private static Mesh BuildConeMesh(float baseRadius, float height,
            float bend, int segments, int rings)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();

            // rings + 1 rings of segments vertices each; for the hat that is 17 × 24 = 408, plus
            // the apex and the base centre.
            for (var r = 0; r <= rings; r++)
            {
                var t = r / (float)rings;
                // The radius shrinks to 1.5% at the tip, from 0.27 to 0.00405. The lean grows with
                // t², so at t = 0.5 the ring has radius ≈ 0.137, offset 0.085 and height 0.275.
                var radius = baseRadius * (1f - 0.985f * t);
                var offset = bend * t * t;
                var y = height * t;
                for (var i = 0; i < segments; i++)
                {
                    var theta = Mathf.PI * 2f * i / segments;
                    verts.Add(new Vector3(
                        offset + Mathf.Cos(theta) * radius, y,
                        Mathf.Sin(theta) * radius));
                }
            }

            for (var r = 0; r < rings; r++)
            for (var i = 0; i < segments; i++)
            {
                var next = (i + 1) % segments;
                var a = r * segments + i;
                var b = r * segments + next;
                var c = (r + 1) * segments + i;
                var d = (r + 1) * segments + next;
                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(d);
            }

            // Close the tip (where the rings have nearly pinched to the
            // apex offset) as a fan, then the base as a fan too.
            var apex = verts.Count;
            // The apex is the centre of the final ring, (bend, height, 0), which closes that tiny
            // ring.
            verts.Add(new Vector3(bend, height, 0f));
            var topRingStart = rings * segments;
            for (var i = 0; i < segments; i++)
            {
                var next = (i + 1) % segments;
                tris.Add(topRingStart + i);
                tris.Add(apex);
                tris.Add(topRingStart + next);
            }
            var bottom = verts.Count;
            // The base fan meets at the origin, so the hat node's position marks the centre of the
            // cone's base.
            verts.Add(Vector3.zero);
            for (var i = 0; i < segments; i++)
            {
                var next = (i + 1) % segments;
                tris.Add(bottom);
                tris.Add(i);
                tris.Add(next);
            }

            var mesh = new Mesh { name = "FrogCone" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            EnsureOutward(mesh);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        // A tube swept around an arc of a circle in the XY plane, with the
        // last segment joined back to the first.
        private static Mesh BuildTorusMesh(float major, float tube,
            float arcStartDeg, float arcEndDeg, int segU, int segV)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            // The arc limits are given in degrees and turned into radians for Lerp.
            var start = arcStartDeg * Mathf.Deg2Rad;
            var end = arcEndDeg * Mathf.Deg2Rad;

            // Since u stays below segU, the end angle itself is never sampled. For 0–360 with 40
            // segments the last ring is at 351°, and it joins back to 0°.
            for (var u = 0; u < segU; u++)
            {
                var t = u / (float)segU;
                var a = Mathf.Lerp(start, end, t);
                var cosA = Mathf.Cos(a);
                var sinA = Mathf.Sin(a);
                for (var v = 0; v < segV; v++)
                {
                    var phi = Mathf.PI * 2f * v / segV;
                    var cosP = Mathf.Cos(phi);
                    var sinP = Mathf.Sin(phi);
                    // Each tube circle lies in the plane spanned by the ring's radial direction
                    // and z, with radius tube around a centre at distance major.
                    var r = major + tube * cosP;
                    verts.Add(new Vector3(r * cosA, r * sinA, tube * sinP));
                }
            }

            for (var u = 0; u < segU; u++)
            {
                // The modulo wraps the last ring to the first, so the tube is always joined end to
                // end whatever arc it is given.
                var next = (u + 1) % segU;
                for (var v = 0; v < segV; v++)
                {
                    var vNext = (v + 1) % segV;
                    var a = u * segV + v;
                    var b = u * segV + vNext;
                    var c = next * segV + v;
                    var d = next * segV + vNext;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            }

            var mesh = new Mesh { name = "FrogTorus" };
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            EnsureOutward(mesh);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
