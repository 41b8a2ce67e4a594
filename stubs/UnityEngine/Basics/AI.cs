// Stand-in for UnityEngine.AI: with no baked navmesh, all ground is walkable and paths are straight lines; NavMeshAgent moves its transform toward its destination each frame.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        private Vector3[] _corners = new Vector3[0];

        public Vector3[] corners
        {
            get => (Vector3[])_corners.Clone();
            internal set => _corners = value ?? new Vector3[0];
        }

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point is on the navmesh: the nearest navmesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    /// <summary>
    /// Only holds its settings: nothing in this stub reads them, so an obstacle never carves the
    /// navmesh or blocks an agent, as a Unity NavMeshObstacle does.
    /// </summary>
    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; set; }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        private bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public bool isStopped { get; set; }
        public bool hasPath => _hasPath;
        // The stand-in finds a path at once, so none is ever still being computed.
        public bool pathPending => false;
        public Vector3 velocity { get; set; }

        public Vector3 destination
        {
            get => _hasPath ? _destination : transform.position;
            set => SetDestination(value);
        }

        public Vector3 desiredVelocity => _hasPath && !isStopped ? (_destination - transform.position).normalized * speed : Vector3.zero;

        public NavMeshPath path
        {
            get
            {
                NavMeshPath p = new NavMeshPath();
                if (_hasPath)
                {
                    NavMesh.CalculatePath(transform.position, _destination, areaMask, p);
                }
                return p;
            }
            set => SetPath(value);
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            _hasPath = true;
            return true;
        }

        /// <summary>
        /// Only the last corner is kept, and the agent then walks straight to it, while Unity's
        /// agent follows the given path corner by corner.
        /// </summary>
        public bool SetPath(NavMeshPath newPath)
        {
            Vector3[] corners = newPath?.corners;
            if (corners == null || corners.Length == 0)
            {
                ResetPath();
                return false;
            }
            return SetDestination(corners[corners.Length - 1]);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath newPath) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, newPath);

        public void ResetPath()
        {
            _hasPath = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        /// <summary>
        /// The offset is applied as given, while Unity's agent is kept on the navmesh as it moves.
        /// </summary>
        public void Move(Vector3 offset) => transform.position += offset;

        // Walks the straight path at speed, turning toward the way it goes, and stops within stoppingDistance.
        private void Update()
        {
            if (!_hasPath || isStopped)
            {
                velocity = Vector3.zero;
                return;
            }
            float dt = Time.deltaTime;
            Vector3 position = transform.position;
            float remaining = Vector3.Distance(position, _destination);
            if (remaining <= Math.Max(stoppingDistance, 1E-04f))
            {
                Arrive();
                return;
            }
            // The agent runs at full speed from its first frame and stops without slowing down.
            // Unlike in Unity, acceleration and radius have no effect here.
            float step = Math.Min(speed * dt, remaining - stoppingDistance);
            Vector3 direction = (_destination - position) / remaining;
            if (updatePosition)
            {
                transform.position = position + direction * step;
            }
            velocity = dt > 0f ? direction * (step / dt) : Vector3.zero;
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (updateRotation && flat.sqrMagnitude > 1E-06f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            }
            if (remaining - step <= Math.Max(stoppingDistance, 1E-04f))
            {
                Arrive();
            }
        }

        private void Arrive()
        {
            velocity = Vector3.zero;
            if (autoBraking)
            {
                _hasPath = false;
            }
        }
    }
}
