// Stand-in for PuppetMaster (RootMotion.Dynamics, the ragdoll animation asset): PuppetMaster and Muscle. States, modes and events; pinned muscles follow their targets; an unpinned ragdoll moves as one damped body.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion.Dynamics
{
    /// <summary>
    /// Holds the muscles (ragdoll bones, each pinned to a target bone of the animated character under targetRoot) and
    /// the behaviours (children, e.g. "Behaviours/Puppet", "Behaviours/Fall"). While alive and pinned (mode Active and the
    /// active behaviour pins, or mode Kinematic) each muscle is put on its target in LateUpdate; unpinned muscles are left
    /// to their Rigidbody, joined as one body (see FixedUpdate). Kill/Resurrect (or setting state) change state and tell the
    /// behaviours, which raise their events.
    /// </summary>
    public class PuppetMaster : MonoBehaviour
    {
        public enum State
        {
            Alive,
            Dead,
            Frozen,
        }

        public enum Mode
        {
            Active,
            Kinematic,
            Disabled,
        }

        /// <summary>The root of the animated character (its name is the player's id in this game).</summary>
        public Transform targetRoot;
        /// <summary>Set by the host, or found on initiation: every ConfigurableJoint below this object, its target the same-named transform under targetRoot.</summary>
        public Muscle[] muscles = new Muscle[0];
        /// <summary>Every BehaviourBase below this object (found on initiation).</summary>
        [HideInInspector] public BehaviourBase[] behaviours = new BehaviourBase[0];

        public float muscleSpring = 100f;
        public float pinPow = 4f;
        public float pinDistanceFalloff = 5f;
        public int solverIterationCount = 6;
        public bool internalCollisions;

        [SerializeField] State m_State = State.Alive;
        [SerializeField] Mode m_Mode = Mode.Active;
        [NonSerialized] Muscle[] m_PinOrder;
        /// <summary>Stand-in only: how many Grab hands hold one of the muscles (a held puppet is not pinned).</summary>
        [NonSerialized] internal int holds;
        /// <summary>Stand-in only: how much of its velocity the unpinned ragdoll loses per second (its muscle springs), but for a fall.</summary>
        const float BodyDamping = 10f;

        /// <summary>Setting it does what Kill (Dead), Resurrect (Alive) or Freeze (Frozen) do.</summary>
        public State state
        {
            get { return m_State; }
            set
            {
                switch (value)
                {
                    case State.Dead: Kill(); break;
                    case State.Alive: Resurrect(); break;
                    case State.Frozen: Freeze(); break;
                }
            }
        }

        /// <summary>Kinematic makes the muscles' rigidbodies kinematic and keeps them on their targets; Active makes them dynamic again.</summary>
        public Mode mode
        {
            get { return m_Mode; }
            set
            {
                if (value == m_Mode)
                    return;
                m_Mode = value;
                if (value == Mode.Disabled)
                    return;
                foreach (Muscle muscle in Muscles())
                    if (muscle.rigidbody != null)
                        muscle.rigidbody.isKinematic = value == Mode.Kinematic;
            }
        }

        public bool isAlive { get { return m_State == State.Alive; } }

        void Awake()
        {
            Initiate();
        }

        void Start()
        {
            Initiate();
        }

        /// <summary>The puppet goes limp: state Dead, the behaviours lose their pins (BehaviourPuppet: Unpinned, onLoseBalance).</summary>
        public void Kill()
        {
            if (m_State == State.Dead)
                return;
            bool wasAlive = m_State == State.Alive;
            m_State = State.Dead;
            if (wasAlive)
                foreach (BehaviourBase behaviour in Behaviours())
                    behaviour.OnPuppetKilled();
        }

        /// <summary>State Alive again; the behaviours may get up (BehaviourPuppet, after getUpDelay when canGetUp).</summary>
        public void Resurrect()
        {
            if (m_State == State.Alive)
                return;
            m_State = State.Alive;
            foreach (BehaviourBase behaviour in Behaviours())
                behaviour.OnPuppetResurrected();
        }

        public void Freeze()
        {
            if (m_State == State.Frozen)
                return;
            bool wasAlive = m_State == State.Alive;
            m_State = State.Frozen;
            if (wasAlive)
                foreach (BehaviourBase behaviour in Behaviours())
                    behaviour.OnPuppetKilled();
        }

        /// <summary>Moves targetRoot to position/rotation; the muscles go onto their targets (moveToTarget) or move along with it, velocities cleared.</summary>
        public void Teleport(Vector3 position, Quaternion rotation, bool moveToTarget)
        {
            Initiate();
            Muscle[] order = m_PinOrder ?? new Muscle[0];
            Vector3 oldPosition = targetRoot != null ? targetRoot.position : transform.position;
            Quaternion oldRotation = targetRoot != null ? targetRoot.rotation : transform.rotation;
            Quaternion delta = rotation * Quaternion.Inverse(oldRotation);

            Vector3[] positions = new Vector3[order.Length];
            Quaternion[] rotations = new Quaternion[order.Length];
            for (int i = 0; i < order.Length; i++)
            {
                Transform t = order[i].transform;
                if (t == null)
                    continue;
                positions[i] = position + delta * (t.position - oldPosition);
                rotations[i] = delta * t.rotation;
            }

            if (targetRoot != null)
            {
                targetRoot.position = position;
                targetRoot.rotation = rotation;
            }

            for (int i = 0; i < order.Length; i++)
            {
                Muscle muscle = order[i];
                if (muscle.transform == null)
                    continue;
                if (moveToTarget && muscle.target != null)
                {
                    muscle.transform.position = muscle.target.position;
                    muscle.transform.rotation = muscle.target.rotation;
                }
                else
                {
                    muscle.transform.position = positions[i];
                    muscle.transform.rotation = rotations[i];
                }
                muscle.ClearVelocities();
            }
        }

        void LateUpdate()
        {
            if (!Pinned || m_PinOrder == null)
                return;
            foreach (Muscle muscle in m_PinOrder)
            {
                if (muscle.transform == null || muscle.target == null || muscle.transform == muscle.target)
                    continue;
                muscle.transform.position = muscle.target.position;
                muscle.transform.rotation = muscle.target.rotation;
                if (muscle.rigidbody != null)
                    muscle.rigidbody.velocity = Vector3.zero;
            }
        }

        // Stand-in for the joints and muscle springs of an unpinned ragdoll: its muscles move as one body, at their velocities'
        // mean by mass (a muscle that hangs on another moves with it), damped by BodyDamping but for a fall.
        void FixedUpdate()
        {
            if (Pinned || m_PinOrder == null)
                return;
            Vector3 momentum = Vector3.zero;
            float mass = 0f;
            foreach (Muscle muscle in Bodies())
            {
                momentum += muscle.rigidbody.velocity * muscle.rigidbody.mass;
                mass += muscle.rigidbody.mass;
            }
            if (mass <= 0f)
                return;
            Vector3 body = momentum / mass;
            float fall = body.y;
            body *= Mathf.Max(0f, 1f - BodyDamping * Time.fixedDeltaTime);
            if (fall < 0f)
                body.y = fall;
            foreach (Muscle muscle in Bodies())
                muscle.rigidbody.velocity = body;
        }

        // The muscles that move by their own Rigidbody: not kinematic, and not on another muscle.
        IEnumerable<Muscle> Bodies()
        {
            foreach (Muscle muscle in m_PinOrder)
                if (muscle.rigidbody != null && !muscle.rigidbody.isKinematic && !muscle.carried)
                    yield return muscle;
        }

        /// <summary>Stand-in only: whether the muscles are held on their targets now.</summary>
        public bool Pinned
        {
            get
            {
                if (holds > 0)
                    return false;
                if (m_Mode == Mode.Kinematic)
                    return true;
                if (m_Mode == Mode.Disabled || m_State != State.Alive)
                    return false;
                BehaviourBase active = ActiveBehaviour;
                return active == null || active.PinsMuscles;
            }
        }

        /// <summary>Stand-in only: the enabled behaviour (the one last activated), or null.</summary>
        public BehaviourBase ActiveBehaviour
        {
            get
            {
                foreach (BehaviourBase behaviour in Behaviours())
                    if (behaviour.enabled)
                        return behaviour;
                return null;
            }
        }

        IEnumerable<BehaviourBase> Behaviours()
        {
            if (behaviours == null)
                yield break;
            foreach (BehaviourBase behaviour in behaviours)
                if (behaviour != null)
                    yield return behaviour;
        }

        IEnumerable<Muscle> Muscles()
        {
            if (muscles == null)
                yield break;
            foreach (Muscle muscle in muscles)
                if (muscle != null)
                    yield return muscle;
        }

        // Finds the behaviours and (if none were given) the muscles, and readies each muscle. Safe to run again.
        void Initiate()
        {
            BehaviourBase[] found = GetComponentsInChildren<BehaviourBase>(true);
            if (found.Length == 0 && transform.parent != null)
                found = transform.parent.GetComponentsInChildren<BehaviourBase>(true);
            if (found.Length > 0 || behaviours == null)
                behaviours = found;
            bool first = true;
            foreach (BehaviourBase behaviour in Behaviours())
            {
                behaviour.puppetMaster = this;
                // One behaviour runs at a time: the first enabled one.
                if (behaviour.enabled)
                {
                    if (!first)
                        behaviour.enabled = false;
                    first = false;
                }
            }

            if (muscles == null || muscles.Length == 0)
                muscles = FindMuscles();
            foreach (Muscle muscle in Muscles())
            {
                if (muscle.target == null && targetRoot != null)
                    muscle.target = FindByName(targetRoot, string.IsNullOrEmpty(muscle.name) && muscle.joint != null ? muscle.joint.name : muscle.name);
                muscle.Initiate(Muscles());
                if (muscle.transform != null && muscle.transform.GetComponent<MuscleCollisionBroadcaster>() == null)
                {
                    MuscleCollisionBroadcaster broadcaster = muscle.transform.gameObject.AddComponent<MuscleCollisionBroadcaster>();
                    broadcaster.puppetMaster = this;
                    broadcaster.muscle = muscle;
                }
            }

            List<Muscle> order = new List<Muscle>(Muscles());
            order.Sort((a, b) => Depth(a.transform).CompareTo(Depth(b.transform)));
            m_PinOrder = order.ToArray();
            foreach (Muscle muscle in m_PinOrder)
                muscle.carried = muscle.transform != null && order.Exists(m => m.transform == muscle.transform.parent);
        }

        Muscle[] FindMuscles()
        {
            List<Muscle> found = new List<Muscle>();
            foreach (ConfigurableJoint joint in GetComponentsInChildren<ConfigurableJoint>(true))
            {
                Muscle muscle = new Muscle();
                muscle.joint = joint;
                muscle.name = joint.name;
                muscle.target = FindByName(targetRoot, joint.name);
                found.Add(muscle);
            }
            return found.ToArray();
        }

        static Transform FindByName(Transform root, string name)
        {
            if (root == null)
                return null;
            if (root.name == name)
                return root;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform t = FindByName(root.GetChild(i), name);
                if (t != null)
                    return t;
            }
            return null;
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t; p != null; p = p.parent)
                depth++;
            return depth;
        }
    }

    /// <summary>One ragdoll bone: its joint, rigidbody and colliders, and the animated bone (target) it is pinned to.</summary>
    [Serializable]
    public class Muscle
    {
        public string name;
        public ConfigurableJoint joint;
        public Transform target;
        /// <summary>The muscle's own transform (the joint's), filled on initiation if not set.</summary>
        [HideInInspector] public Transform transform;
        [HideInInspector] public Rigidbody rigidbody;
        /// <summary>The colliders on this bone and on its children that are not other muscles.</summary>
        [HideInInspector] public Collider[] colliders = new Collider[0];
        /// <summary>Stand-in only: the muscle hangs on another muscle (its bone's parent) and moves with it.</summary>
        [NonSerialized] internal bool carried;

        [NonSerialized] bool m_HasDefaults;
        [NonSerialized] Vector3 m_DefaultLocalPosition;
        [NonSerialized] Quaternion m_DefaultLocalRotation;
        [NonSerialized] Vector3 m_DefaultTargetLocalPosition;
        [NonSerialized] Quaternion m_DefaultTargetLocalRotation;

        internal void Initiate(IEnumerable<Muscle> all)
        {
            if (joint != null)
                transform = joint.transform;
            if (transform == null)
                return;
            if (string.IsNullOrEmpty(name))
                name = transform.name;
            if (rigidbody == null)
                rigidbody = transform.GetComponent<Rigidbody>();

            HashSet<Transform> others = new HashSet<Transform>();
            foreach (Muscle m in all)
                if (m != this && m.transform != null)
                    others.Add(m.transform);
            List<Collider> found = new List<Collider>();
            CollectColliders(transform, others, found);
            colliders = found.ToArray();

            if (!m_HasDefaults)
            {
                m_HasDefaults = true;
                m_DefaultLocalPosition = transform.localPosition;
                m_DefaultLocalRotation = transform.localRotation;
                if (target != null)
                {
                    m_DefaultTargetLocalPosition = target.localPosition;
                    m_DefaultTargetLocalRotation = target.localRotation;
                }
            }
        }

        static void CollectColliders(Transform t, HashSet<Transform> stop, List<Collider> found)
        {
            found.AddRange(t.GetComponents<Collider>());
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (!stop.Contains(child))
                    CollectColliders(child, stop, found);
            }
        }

        public void ClearVelocities()
        {
            if (rigidbody != null)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>Back to the pose the muscle and its target had on initiation, velocities cleared.</summary>
        public void Reset()
        {
            if (transform == null)
                return;
            if (m_HasDefaults)
            {
                transform.localPosition = m_DefaultLocalPosition;
                transform.localRotation = m_DefaultLocalRotation;
                FixTargetTransforms();
            }
            ClearVelocities();
        }

        /// <summary>Puts the target bone back to its initial local pose.</summary>
        public void FixTargetTransforms()
        {
            if (target == null || !m_HasDefaults)
                return;
            target.localPosition = m_DefaultTargetLocalPosition;
            target.localRotation = m_DefaultTargetLocalRotation;
        }

        public void DisableColliders()
        {
            foreach (Collider c in colliders)
                if (c != null)
                    c.enabled = false;
        }

        public void EnableColliders()
        {
            foreach (Collider c in colliders)
                if (c != null)
                    c.enabled = true;
        }
    }

    /// <summary>Added to each muscle on initiation: tells the running behaviours what the muscle hit.</summary>
    public class MuscleCollisionBroadcaster : MonoBehaviour
    {
        [NonSerialized] internal PuppetMaster puppetMaster;
        [NonSerialized] internal Muscle muscle;

        void OnCollisionEnter(Collision collision)
        {
            if (puppetMaster == null || collision.collider == null || collision.collider.GetComponentInParent<PuppetMaster>() == puppetMaster)
                return;
            foreach (BehaviourBase behaviour in puppetMaster.behaviours)
                if (behaviour != null && behaviour.enabled)
                    behaviour.OnMuscleHit(muscle, collision);
        }
    }
}
