// Stand-in for A* Pathfinding Project (Pathfinding): AIBase, AIPath, Seeker. No graph: the agent walks straight (on the ground plane) toward its destination.
using System;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// The movement base. Each Update: destination follows target (when set); the path is "searched" (a straight line,
    /// ready the next frame: pathPending) every repathRate seconds or on SearchPath(); the transform moves toward the
    /// destination at maxSpeed in x/z (y is left alone) and turns to face the way it goes; it stops within endReachedDistance.
    /// </summary>
    public class AIBase : MonoBehaviour
    {
        /// <summary>Followed when set (destination = target.position).</summary>
        public Transform target;
        public float maxSpeed = 1f;
        /// <summary>Seconds between path searches.</summary>
        public float repathRate = 0.5f;
        public float endReachedDistance = 0.2f;

        [NonSerialized] Vector3 m_Destination = Vector3.positiveInfinity;
        [NonSerialized] Vector3 m_PathEnd = Vector3.positiveInfinity;
        [NonSerialized] bool m_PathPending;
        [NonSerialized] bool m_HasPath;
        [NonSerialized] float m_LastRepath = float.NegativeInfinity;
        [NonSerialized] Vector3 m_Direction;

        /// <summary>Where to go (positive infinity: nowhere). Follows target while one is set.</summary>
        public Vector3 destination
        {
            get { return m_Destination; }
            set { m_Destination = value; }
        }

        /// <summary>True from a search until its path is ready (the next Update).</summary>
        public bool pathPending { get { return m_PathPending; } }

        /// <summary>Ground distance (x/z) left to the end of the current path; infinity without a path.</summary>
        public float remainingDistance
        {
            get
            {
                if (!m_HasPath || float.IsInfinity(m_PathEnd.x))
                    return float.PositiveInfinity;
                return Flat(m_PathEnd - transform.position).magnitude;
            }
        }

        /// <summary>Asks for a new path to the destination (ready at the next Update).</summary>
        public void SearchPath()
        {
            if (target != null)
                m_Destination = target.position;
            m_LastRepath = Time.time;
            m_PathPending = !float.IsInfinity(m_Destination.x);
        }

        /// <summary>The last direction of travel (or toward the path's end) on the ground plane; never zero.</summary>
        protected Vector3 CurrentDirection
        {
            get
            {
                if (m_Direction.sqrMagnitude < 1e-8f)
                {
                    Vector3 forward = Flat(transform.forward);
                    return forward.sqrMagnitude < 1e-8f ? Vector3.forward : forward.normalized;
                }
                return m_Direction;
            }
        }

        protected virtual void Update()
        {
            if (target != null)
                m_Destination = target.position;

            if (m_PathPending)
            {
                m_PathPending = false;
                m_PathEnd = m_Destination;
                m_HasPath = !float.IsInfinity(m_PathEnd.x);
            }
            else if (Time.time - m_LastRepath >= repathRate && !float.IsInfinity(m_Destination.x))
            {
                // A straight line is found at once.
                m_LastRepath = Time.time;
                m_PathEnd = m_Destination;
                m_HasPath = true;
            }

            if (!m_HasPath)
                return;

            Vector3 toEnd = Flat(m_PathEnd - transform.position);
            float left = toEnd.magnitude;
            if (left > 1e-4f)
                m_Direction = toEnd / left;
            if (left <= endReachedDistance)
                return;

            float step = Mathf.Min(maxSpeed * Time.deltaTime, left);
            if (step <= 0f)
                return;
            transform.position += m_Direction * step;
            transform.rotation = Quaternion.LookRotation(m_Direction, Vector3.up);
        }

        static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }
    }

    /// <summary>The path-following agent the scripts use.</summary>
    public class AIPath : AIBase
    {
        /// <summary>
        /// NON-STOCK: public here because the scripts read it (in A* Pathfinding it is protected). The direction, on the
        /// ground plane, toward where the agent is heading; never zero.
        /// </summary>
        public Vector3 targetDirection
        {
            get { return CurrentDirection; }
        }
    }

    /// <summary>The path searcher component next to AIPath; the straight-line stand-in needs nothing from it.</summary>
    public class Seeker : MonoBehaviour
    {
    }
}
