// Stand-in for UnityEngine.AI. The walkable areas are boxes whose top faces can be walked; the level
// bakes them with AddWalkableArea. An agent's path is the straight way to its goal.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathInvalid
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance,
        MedQualityObstacleAvoidance
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly List<Bounds> Areas = new List<Bounds>();

        /// <summary>Host: bakes the top face of the box as walkable.</summary>
        public static void AddWalkableArea(Bounds area)
        {
            Areas.Add(area);
        }

        /// <summary>The nearest point of the walkable areas within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float best = maxDistance;
            bool found = false;
            foreach (Bounds area in Areas)
            {
                Vector3 lo = area.min;
                Vector3 hi = area.max;
                var point = new Vector3(Mathf.Clamp(sourcePosition.x, lo.x, hi.x), hi.y, Mathf.Clamp(sourcePosition.z, lo.z, hi.z));
                float distance = Vector3.Distance(point, sourcePosition);
                if (distance <= best)
                {
                    best = distance;
                    found = true;
                    hit = new NavMeshHit { position = point };
                }
            }
            return found;
        }

        internal static void ClearAreas()
        {
            Areas.Clear();
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        // How far from the walkable surface an agent still stands on it, and the height at which
        // it meets what blocks its way.
        private const float OnMesh = 0.5f;
        private const float Knee = 0.45f;

        private bool _hasPath;
        private Vector3 _destination;

        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }

        public bool isOnNavMesh => NavMesh.SamplePosition(transform.position, out _, OnMesh, NavMesh.AllAreas);

        public Vector3 destination => _hasPath ? _destination : transform.position;

        /// <summary>The straight path is planned at once.</summary>
        public bool pathPending => false;

        public NavMeshPathStatus pathStatus => _hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;

        public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : 0f;

        public Vector3 desiredVelocity
        {
            get
            {
                if (!_hasPath || isStopped || remainingDistance <= stoppingDistance)
                {
                    return Vector3.zero;
                }
                Vector3 way = _destination - transform.position;
                way.y = 0f;
                return way.normalized * speed;
            }
        }

        /// <summary>False, with no path, when the goal or the agent is off the walkable areas.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh || !NavMesh.SamplePosition(target, out NavMeshHit hit, OnMesh, NavMesh.AllAreas))
            {
                _hasPath = false;
                return false;
            }
            _destination = hit.position;
            _hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!NavMesh.SamplePosition(newPosition, out NavMeshHit hit, OnMesh, NavMesh.AllAreas))
            {
                return false;
            }
            transform.position = hit.position;
            _hasPath = false;
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
        }

        /// <summary>
        /// Run by the frame loop after Update: moves the transform straight toward the goal at the
        /// agent's speed, and halts where a collider stands across that way at knee height.
        /// </summary>
        internal void Move(float seconds)
        {
            Vector3 desired = desiredVelocity;
            if (!enabled || desired.sqrMagnitude < 1e-6f || !isOnNavMesh)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 way = desired.normalized;
            Vector3 flat = _destination - transform.position;
            flat.y = 0f;
            float step = Mathf.Min(speed * seconds, flat.magnitude);
            if (Physics.Raycast(transform.position + Vector3.up * Knee, way, out _, step + radius))
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 next = transform.position + way * step;
            if (NavMesh.SamplePosition(next, out NavMeshHit ground, OnMesh, NavMesh.AllAreas))
            {
                next = ground.position;
            }
            transform.position = next;
            velocity = desired;
        }
    }
}
