// Stand-in for Unity's physics queries and bodies. Queries test the enabled box and sphere colliders
// of live objects; every collider is on the default layer and none is a trigger, so the mask and
// trigger arguments are taken and not used. Rigidbody keeps plain values: nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>
        /// maxDistance must always be passed here; Unity's Raycast overloads default it to
        /// infinity.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(start, end - start, 0f, Vector3.Distance(start, end), out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, radius, maxDistance, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders().Where(c => c.Distance(position) <= radius).ToArray();
        }

        private static IEnumerable<Collider> Colliders()
        {
            return World.Components<Collider>().Where(c => c.enabled);
        }

        /// <summary>The nearest hit along the ray, the shapes grown by the cast's radius.</summary>
        private static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 0.5f)
            {
                return false;
            }
            float best = maxDistance;
            bool found = false;
            foreach (Collider collider in Colliders())
            {
                if (collider.Intersect(origin, dir, radius, out float distance, out Vector3 normal) && distance <= best)
                {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit
                    {
                        distance = distance,
                        normal = normal,
                        point = origin + dir * distance - normal * radius,
                        collider = collider
                    };
                }
            }
            return found;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Where a ray meets the shape grown by radius; a ray that starts inside does not hit it.
        /// </summary>
        internal abstract bool Intersect(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal);

        /// <summary>From the point to the nearest point of the shape; zero inside.</summary>
        internal abstract float Distance(Vector3 point);
    }

    /// <summary>Axis-aligned: placed by the transform's position and scale.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Intersect(Vector3 origin, Vector3 dir, float radius, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out Vector3 half);
            // Growing the box by the radius on every axis keeps its corners sharp, so a sphere
            // cast passing near an edge or corner can hit here where Unity's rounded sweep would
            // miss.
            half += new Vector3(radius, radius, radius);
            distance = 0f;
            normal = Vector3.zero;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - half[i] - origin[i];
                float hi = c[i] + half[i] - origin[i];
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (lo > 0f || hi < 0f)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = lo / dir[i];
                float t1 = hi / dir[i];
                if (t0 > t1)
                {
                    (t0, t1) = (t1, t0);
                }
                if (t0 > enter)
                {
                    enter = t0;
                    axis = i;
                }
                exit = Math.Min(exit, t1);
            }
            if (enter > exit || enter < 0f)
            {
                return false;
            }
            distance = enter;
            float sign = dir[axis] > 0f ? -1f : 1f;
            normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            return true;
        }

        internal override float Distance(Vector3 point)
        {
            World(out Vector3 c, out Vector3 half);
            Vector3 nearest = Vector3.Max(c - half, Vector3.Min(c + half, point));
            return Vector3.Distance(point, nearest);
        }

        private void World(out Vector3 worldCenter, out Vector3 half)
        {
            Vector3 scale = transform.LossyScale();
            // The centre offset is scaled but never rotated, and the box never turns; in Unity, a
            // box collider and its centre follow the transform's rotation.
            worldCenter = transform.position + Vector3.Scale(center, scale);
            Vector3 s = Vector3.Scale(size, scale) * 0.5f;
            half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override bool Intersect(Vector3 origin, Vector3 dir, float castRadius, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out float r);
            r += castRadius;
            distance = 0f;
            normal = Vector3.zero;
            Vector3 toOrigin = origin - c;
            float c2 = toOrigin.sqrMagnitude - r * r;
            if (c2 < 0f)
            {
                return false;
            }
            float b = Vector3.Dot(toOrigin, dir);
            float disc = b * b - c2;
            if (disc < 0f || b > 0f)
            {
                return false;
            }
            distance = -b - (float)Math.Sqrt(disc);
            normal = (origin + dir * distance - c) / r;
            return true;
        }

        internal override float Distance(Vector3 point)
        {
            World(out Vector3 c, out float r);
            return Math.Max(0f, Vector3.Distance(point, c) - r);
        }

        private void World(out Vector3 worldCenter, out float worldRadius)
        {
            Vector3 scale = transform.LossyScale();
            worldCenter = transform.position + Vector3.Scale(center, scale);
            worldRadius = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
        }
    }

    /// <summary>Plain values with no simulation: the plugin only sets them and puts them back.</summary>
    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
    }
}
