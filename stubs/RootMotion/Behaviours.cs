// Stand-in for PuppetMaster (RootMotion.Dynamics, the ragdoll animation asset): BehaviourBase, BehaviourPuppet, BehaviourFall, Weight. States with their events and timers; no ragdoll physics.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace RootMotion.Dynamics
{
    /// <summary>A puppet behaviour; one runs at a time (Activate disables the others of its PuppetMaster).</summary>
    public abstract class BehaviourBase : MonoBehaviour
    {
        [Serializable]
        public class PuppetEvent
        {
            public UnityEvent unityEvent = new UnityEvent();

            internal void Trigger()
            {
                if (unityEvent != null)
                    unityEvent.Invoke();
            }
        }

        /// <summary>Set by the PuppetMaster that holds this behaviour (found in the parents if not).</summary>
        [HideInInspector] public PuppetMaster puppetMaster;

        /// <summary>Makes this the running behaviour.</summary>
        public void Activate()
        {
            FindPuppetMaster();
            if (puppetMaster != null && puppetMaster.behaviours != null)
            {
                foreach (BehaviourBase other in puppetMaster.behaviours)
                {
                    if (other != null && other != this && other.enabled)
                    {
                        other.enabled = false;
                        other.OnDeactivate();
                    }
                }
            }
            enabled = true;
            OnActivate();
        }

        protected bool FindPuppetMaster()
        {
            if (puppetMaster == null)
                puppetMaster = GetComponentInParent<PuppetMaster>();
            return puppetMaster != null;
        }

        /// <summary>Stand-in: whether the muscles stay pinned while this behaviour runs.</summary>
        internal virtual bool PinsMuscles { get { return true; } }

        internal virtual void OnActivate() { }
        internal virtual void OnDeactivate() { }
        internal virtual void OnPuppetKilled() { }
        internal virtual void OnMuscleHit(Muscle muscle, Collision collision) { }
        internal virtual void OnPuppetResurrected() { }
    }

    /// <summary>
    /// Balance: Puppet (standing, pinned) -> Unpinned (lost balance, ragdoll) -> GetUp (after getUpDelay, if canGetUp and
    /// the puppet is alive) -> Puppet (after minGetUpDuration). SetState raises onLoseBalance when balance is lost,
    /// onGetUpProne/onGetUpSupine when getting up and onRegainBalance when standing again.
    /// </summary>
    public class BehaviourPuppet : BehaviourBase
    {
        public enum State
        {
            Puppet,
            Unpinned,
            GetUp,
        }

        public bool canGetUp = true;
        /// <summary>Seconds lying before getting up.</summary>
        public float getUpDelay = 1f;
        /// <summary>Seconds from GetUp to Puppet.</summary>
        public float minGetUpDuration = 1f;
        public float unpinnedMuscleWeightMlp = 0.5f;
        public Weight collisionResistance = new Weight(1f);
        public float collisionThreshold;
        /// <summary>How fast Boost's immunity and impulse multiplier fall back to 0, per second.</summary>
        public float boostFalloff = 1f;

        // Copied deep by Instantiate: a clone keeps the listeners wired in the inspector, remapped to itself.
        public PuppetEvent onLoseBalance = new PuppetEvent();
        public PuppetEvent onGetUpProne = new PuppetEvent();
        public PuppetEvent onGetUpSupine = new PuppetEvent();
        public PuppetEvent onRegainBalance = new PuppetEvent();

        [SerializeField] State m_State = State.Puppet;
        [NonSerialized] float m_Timer;
        [NonSerialized] float m_Immunity;
        [NonSerialized] float m_ImpulseMlp;

        public State state { get { return m_State; } }

        public void SetState(State newState)
        {
            if (newState == m_State)
                return;
            State old = m_State;
            m_State = newState;
            m_Timer = 0f;
            switch (newState)
            {
                case State.Unpinned:
                    if (old == State.Puppet || old == State.GetUp)
                        onLoseBalance.Trigger();
                    break;
                case State.GetUp:
                    bool prone = MoveTargetToRagdoll();
                    if (prone)
                        onGetUpProne.Trigger();
                    else
                        onGetUpSupine.Trigger();
                    break;
                case State.Puppet:
                    if (old == State.GetUp)
                        onRegainBalance.Trigger();
                    break;
            }
        }

        /// <summary>Immunity to collisions and a multiplier for impulses, fading with boostFalloff.</summary>
        public void Boost(float immunity, float impulseMlp)
        {
            m_Immunity = immunity;
            m_ImpulseMlp = impulseMlp;
        }

        internal override bool PinsMuscles { get { return m_State != State.Unpinned; } }

        // Another behaviour (a fall) took over: the puppet is off balance, silently.
        internal override void OnDeactivate()
        {
            if (m_State != State.Unpinned)
            {
                m_State = State.Unpinned;
                m_Timer = 0f;
            }
        }

        internal override void OnActivate()
        {
            m_Timer = 0f;
        }

        internal override void OnPuppetKilled()
        {
            SetState(State.Unpinned);
        }

        // A hit harder than collisionThreshold and collisionResistance (relative speed times the other body's mass) knocks the
        // standing puppet off balance, unless a Boost's immunity holds.
        internal override void OnMuscleHit(Muscle muscle, Collision collision)
        {
            if (m_State != State.Puppet || m_Immunity > 0f)
                return;
            float impulse = collision.relativeVelocity.magnitude * (collision.rigidbody != null ? collision.rigidbody.mass : 1f);
            if (impulse > collisionThreshold && impulse > collisionResistance.floatValue)
                SetState(State.Unpinned);
        }

        internal override void OnPuppetResurrected()
        {
            m_Timer = 0f;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            m_Immunity = Mathf.MoveTowards(m_Immunity, 0f, boostFalloff * dt);
            m_ImpulseMlp = Mathf.MoveTowards(m_ImpulseMlp, 0f, boostFalloff * dt);
            if (!FindPuppetMaster())
                return;
            m_Timer += dt;
            if (m_State == State.Unpinned)
            {
                if (canGetUp && puppetMaster.isAlive && m_Timer >= getUpDelay)
                    SetState(State.GetUp);
            }
            else if (m_State == State.GetUp)
            {
                if (m_Timer >= minGetUpDuration)
                    SetState(State.Puppet);
            }
        }

        // Stands the character where the ragdoll lies (x and z of the hips); true when the ragdoll lies face down.
        bool MoveTargetToRagdoll()
        {
            if (!FindPuppetMaster() || puppetMaster.muscles == null || puppetMaster.muscles.Length == 0)
                return false;
            Muscle hips = null;
            foreach (Muscle muscle in puppetMaster.muscles)
                if (muscle != null && muscle.transform != null && (hips == null || muscle.name == "hips"))
                    hips = muscle;
            if (hips == null)
                return false;
            Transform root = puppetMaster.targetRoot;
            if (root != null && !IsAncestor(root, hips.transform))
            {
                Vector3 p = root.position;
                p.x = hips.transform.position.x;
                p.z = hips.transform.position.z;
                root.position = p;
            }
            return hips.transform.forward.y < 0f;
        }

        static bool IsAncestor(Transform ancestor, Transform t)
        {
            for (Transform p = t; p != null; p = p.parent)
                if (p == ancestor)
                    return true;
            return false;
        }
    }

    /// <summary>
    /// A fall: Activate plays stateName on the character's Animator (cross-fading transitionDuration) and unpins;
    /// after minTime the BehaviourPuppet takes over again (Unpinned, then it gets up) and onEnd is raised. The blend and writhe values are held only.
    /// </summary>
    public class BehaviourFall : BehaviourBase
    {
        public string stateName = "Falling";
        public float transitionDuration = 0.4f;
        public float writheHeight = 4f;
        public float writheYVelocity = 1f;
        public float blendSpeed = 3f;
        public float blendMappingSpeed = 1f;
        public float minTime = 1.5f;
        public float maxEndVelocity = 0.5f;
        public PuppetEvent onEnd = new PuppetEvent();

        [NonSerialized] float m_Timer;

        internal override bool PinsMuscles { get { return false; } }

        internal override void OnActivate()
        {
            m_Timer = 0f;
            if (puppetMaster != null && puppetMaster.targetRoot != null)
            {
                Animator animator = puppetMaster.targetRoot.GetComponentInChildren<Animator>();
                if (animator != null && !string.IsNullOrEmpty(stateName))
                    animator.CrossFadeInFixedTime(stateName, transitionDuration);
            }
        }

        void Update()
        {
            if (!FindPuppetMaster())
                return;
            m_Timer += Time.deltaTime;
            if (m_Timer < minTime)
                return;
            foreach (BehaviourBase behaviour in puppetMaster.behaviours)
            {
                if (behaviour is BehaviourPuppet)
                {
                    behaviour.Activate();
                    onEnd.Trigger();
                    return;
                }
            }
        }
    }

    /// <summary>A weight value (the stock one can also follow a curve; only the float is used here).</summary>
    [Serializable]
    public class Weight
    {
        public float floatValue;

        public Weight(float floatValue)
        {
            this.floatValue = floatValue;
        }
    }
}
