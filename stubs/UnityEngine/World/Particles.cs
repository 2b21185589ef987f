// Stand-in for UnityEngine (Unity engine): ParticleSystem (with MainModule, CollisionModule), ParticleCollisionEvent, ParticlePhysicsExtensions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Simulates particle systems as state only, with no particles drawn. Each tick ages particles,
    /// and when collisions are on it casts one ray along the system's forward. Hits are queued,
    /// then moved at the end of a Tick to the list that GetCollisionEvents reads, and
    /// OnParticleCollision is sent both ways.
    /// </summary>
    public struct ParticleCollisionEvent
    {
        /// <summary>
        /// Unity exposes intersection and colliderComponent as public properties of this struct; in
        /// this stub the intersection point and collider are only internal fields, so callers can
        /// read just normal and velocity.
        /// </summary>
        internal Vector3 m_Intersection;
        internal Vector3 m_Normal;
        internal Vector3 m_Velocity;
        internal Component m_Collider;
        public Vector3 normal { get { return m_Normal; } }
        public Vector3 velocity { get { return m_Velocity; } }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>The collisions of this step's particles with <paramref name="go"/> (filled into <paramref name="collisionEvents"/>).</summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            if (collisionEvents == null) throw new ArgumentNullException("collisionEvents");
            collisionEvents.Clear();
            if (ps == null || go == null) return 0;
            ps.CollisionEventsFor(go, collisionEvents);
            return collisionEvents.Count;
        }
    }

    /// <summary>
    /// No particles are drawn. Play/Stop/Pause/Clear/Emit and isPlaying (a system that does not loop plays for duration + start
    /// lifetime); particles emitted live for startLifetime. With the collision module on, each Emit (and each frame of a playing
    /// system) casts a ray along the system's forward for startSpeed x startLifetime metres against colliders in
    /// collision.collidesWith; what it hits gets collision events and, after Update, OnParticleCollision(other) is sent to the
    /// system's object and OnParticleCollision(system's object) to the hit one (as Unity does).
    /// </summary>
    public class ParticleSystem : Component, WorldLoop.ITicked
    {
        bool m_Loop = true;
        float m_Duration = 5f;
        float m_StartLifetime = 5f;
        float m_StartSpeed = 5f;
        bool m_PlayOnAwake = true;
        bool m_CollisionEnabled;
        int m_CollidesWith = -1;
        bool m_SendCollisionMessages = true;

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] bool m_Emitting;
        [NonSerialized] float m_Time;
        [NonSerialized] List<float> m_Particles;     // age of each live particle
        [NonSerialized] List<KeyValuePair<GameObject, ParticleCollisionEvent>> m_Pending;
        [NonSerialized] List<KeyValuePair<GameObject, ParticleCollisionEvent>> m_Current;
        [NonSerialized] bool m_WasActive;
        [NonSerialized] bool m_Touched;

        public ParticleSystem()
        {
            WorldLoop.Add(WorldLoop.ticked, this);
        }

        // ---- modules (views onto the system, as in Unity) ---------------------------------------

        public struct MainModule
        {
            readonly ParticleSystem m_PS;
            internal MainModule(ParticleSystem ps) { m_PS = ps; }
            public bool loop { get { return m_PS.m_Loop; } set { m_PS.m_Loop = value; } }
            public float duration { get { return m_PS.m_Duration; } set { m_PS.m_Duration = value; } }
            /// <summary>
            /// In Unity startLifetime and startSpeed are MinMaxCurve values, which a float converts
            /// to implicitly. Here they are plain floats, so curves and random ranges cannot be
            /// set.
            /// </summary>
            public float startLifetime { get { return m_PS.m_StartLifetime; } set { m_PS.m_StartLifetime = value; } }
            public float startSpeed { get { return m_PS.m_StartSpeed; } set { m_PS.m_StartSpeed = value; } }
            public bool playOnAwake { get { return m_PS.m_PlayOnAwake; } set { m_PS.m_PlayOnAwake = value; } }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem m_PS;
            internal CollisionModule(ParticleSystem ps) { m_PS = ps; }
            public bool enabled { get { return m_PS.m_CollisionEnabled; } set { m_PS.m_CollisionEnabled = value; } }
            /// <summary>
            /// Unity's CollisionModule has more settings, among them sendCollisionMessages. This
            /// stub exposes only enabled and collidesWith, so m_SendCollisionMessages stays true
            /// and cannot be changed.
            /// </summary>
            public LayerMask collidesWith { get { return m_PS.m_CollidesWith; } set { m_PS.m_CollidesWith = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        // ---- the old direct properties ---------------------------------------------------------

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        // ---- state ------------------------------------------------------------------------------

        List<float> Particles { get { return m_Particles ?? (m_Particles = new List<float>()); } }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isEmitting { get { return m_Playing && !m_Paused && m_Emitting; } }

        List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> l = new List<ParticleSystem>();
            if (withChildren) l.AddRange(GetComponentsInChildren<ParticleSystem>(true));
            if (!l.Contains(this)) l.Insert(0, this);
            return l;
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Touched = true;
                if (!ps.m_Playing || ps.m_Paused)
                {
                    if (!ps.m_Paused) ps.m_Time = 0f;
                    ps.m_Playing = true;
                    ps.m_Paused = false;
                }
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true); }

        /// <summary>Stops emitting; the system plays on until its particles are gone.</summary>
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Touched = true;
                ps.m_Emitting = false;
                ps.m_Paused = false;
                if (ps.Particles.Count == 0) ps.m_Playing = false;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Touched = true;
                if (ps.m_Playing) ps.m_Paused = true;
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.Particles.Clear();
                if (!ps.m_Emitting) ps.m_Playing = false;
            }
        }

        /// <summary>Emits count particles at once (the system need not be playing).</summary>
        public void Emit(int count)
        {
            if (count <= 0) return;
            for (int i = 0; i < count; i++) Particles.Add(0f);
            if (m_CollisionEnabled) CastCollision(count);
        }

        // ---- collisions -------------------------------------------------------------------------

        internal void CollisionEventsFor(GameObject go, List<ParticleCollisionEvent> into)
        {
            if (m_Current == null) return;
            foreach (KeyValuePair<GameObject, ParticleCollisionEvent> kv in m_Current)
                if (ReferenceEquals(kv.Key, go)) into.Add(kv.Value);
        }

        void CastCollision(int count)
        {
            if (!gameObject.IsLive) return;
            Transform t = transform;
            float range = Math.Max(0f, m_StartSpeed * m_StartLifetime);
            RaycastHit hit;
            if (!Physics.Raycast(t.position, t.forward, out hit, range, m_CollidesWith, QueryTriggerInteraction.Ignore)) return;
            if (m_Pending == null) m_Pending = new List<KeyValuePair<GameObject, ParticleCollisionEvent>>();
            ParticleCollisionEvent e = new ParticleCollisionEvent
            {
                m_Intersection = hit.point,
                m_Normal = hit.normal,
                m_Velocity = t.forward * m_StartSpeed,
                m_Collider = hit.collider
            };
            GameObject other = hit.collider.gameObject;
            for (int i = 0; i < count; i++) m_Pending.Add(new KeyValuePair<GameObject, ParticleCollisionEvent>(other, e));
        }

        // ---- the frame --------------------------------------------------------------------------

        void Age(float dt)
        {
            List<float> p = Particles;
            for (int i = p.Count - 1; i >= 0; i--)
            {
                p[i] += dt;
                if (p[i] >= m_StartLifetime) p.RemoveAt(i);
            }
            m_Time += dt;
        }

        void WorldLoop.ITicked.Tick(float dt)
        {
            bool active = gameObject.IsLive;
            if (active && !m_WasActive && m_PlayOnAwake && !m_Touched) Play(false);
            m_WasActive = active;
            if (!active) { m_Touched = false; return; }

            if (m_Playing && !m_Paused)
            {
                Age(dt);
                if (m_Emitting)
                {
                    if (m_CollisionEnabled) CastCollision(1);
                    if (!m_Loop && m_Time >= m_Duration) m_Emitting = false;
                }
                if (!m_Emitting && Particles.Count == 0) m_Playing = false;
            }
            else if (!m_Playing && Particles.Count > 0)
            {
                Age(dt);
            }

            // deliver this frame's particle collisions
            m_Current = m_Pending;
            m_Pending = null;
            if (m_Current == null || m_Current.Count == 0 || !m_SendCollisionMessages) return;
            List<GameObject> hitObjects = new List<GameObject>();
            foreach (KeyValuePair<GameObject, ParticleCollisionEvent> kv in m_Current)
                if (!hitObjects.Contains(kv.Key)) hitObjects.Add(kv.Key);
            foreach (GameObject other in hitObjects)
            {
                if (this == null || other == null) continue;
                gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
                if (other != null && !ReferenceEquals(other, gameObject))
                    other.SendMessage("OnParticleCollision", gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
