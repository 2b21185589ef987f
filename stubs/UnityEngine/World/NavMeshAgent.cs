// Stand-in for UnityEngine.AI (Unity engine navigation): NavMeshAgent. No navmesh: the agent goes straight.
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Walks straight toward its destination at <see cref="speed"/>, each frame after Update, and stops within
    /// <see cref="stoppingDistance"/>. With updatePosition it moves the transform; without it only its own simulated
    /// position (<see cref="nextPosition"/>) moves. updateRotation turns the transform toward the way it walks.
    /// </summary>
    public class NavMeshAgent : Behaviour, WorldLoop.ITicked
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;

        [NonSerialized] bool m_HasPath;
        [NonSerialized] Vector3 m_Destination;
        [NonSerialized] Vector3 m_Next;
        [NonSerialized] bool m_NextSet;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] bool m_Stopped;

        public NavMeshAgent()
        {
            WorldLoop.Add(WorldLoop.ticked, this);
        }

        Vector3 Position
        {
            get
            {
                if (!m_NextSet || updatePosition) { m_Next = transform.position; m_NextSet = true; }
                return m_Next;
            }
        }

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : Position; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public bool isStopped
        {
            get { return m_Stopped; }
            set { m_Stopped = value; if (value) m_Velocity = Vector3.zero; }
        }
        public bool pathPending { get { return false; } }

        public Vector3 nextPosition
        {
            get { return Position; }
            set { m_Next = value; m_NextSet = true; }
        }

        /// <summary>Straight-line distance to the destination (0 without a path).</summary>
        public float remainingDistance
        {
            get { return m_HasPath ? Vector3.Distance(Position, m_Destination) : 0f; }
        }

        /// <summary>Full speed toward the destination while farther than stoppingDistance, else zero.</summary>
        public Vector3 desiredVelocity
        {
            get
            {
                if (!m_HasPath || m_Stopped) return Vector3.zero;
                Vector3 d = m_Destination - Position;
                float dist = d.magnitude;
                if (dist <= Math.Max(stoppingDistance, 1e-4f)) return Vector3.zero;
                return d / dist * speed;
            }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        void WorldLoop.ITicked.Tick(float dt)
        {
            if (!enabled || !gameObject.IsLive) return;
            if (!m_HasPath || m_Stopped || dt <= 0f) { m_Velocity = Vector3.zero; return; }
            Vector3 pos = Position;
            Vector3 d = m_Destination - pos;
            float dist = d.magnitude;
            float stopAt = Math.Max(stoppingDistance, 0f);
            if (dist <= stopAt || dist < 1e-4f) { m_Velocity = Vector3.zero; return; }
            float step = Math.Min(speed * dt, dist - stopAt);
            Vector3 dir = d / dist;
            Vector3 next = pos + dir * step;
            m_Velocity = dir * (step / dt);
            m_Next = next;
            m_NextSet = true;
            if (updatePosition) transform.position = next;
            if (updateRotation)
            {
                Vector3 flat = new Vector3(dir.x, 0f, dir.z);
                if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
