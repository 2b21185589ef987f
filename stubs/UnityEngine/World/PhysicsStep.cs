// Stand-in for UnityEngine (Unity engine): the physics step (rigidbody motion, trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Runs on <see cref="Engine.FixedStep"/>. First every non-kinematic Rigidbody moves by its velocity, gravity, drag and
    /// the forces added since the last step; a body stops (that velocity component set to 0) at the face of a static or
    /// kinematic non-trigger collider that it, or a dynamic body below it that it carries, runs into, so dropped things
    /// rest on floors. No solver, no friction, no bounce.
    /// Then the world bounds of the colliders are compared pairwise:
    /// a trigger pair (either is a trigger, at least one has a Rigidbody) gets OnTriggerEnter/Stay/Exit while the bounds overlap;
    /// a collision pair (both solid, at least one with a non-kinematic Rigidbody) gets OnCollisionEnter/Stay/Exit while they touch.
    /// Messages go to each collider's object and to its Rigidbody's object when that is another one.
    /// Physics.IgnoreCollision and IgnoreLayerCollision are honoured; a collider disabled, deactivated or destroyed leaves
    /// its pairs without an Exit message, as in Unity.
    /// </summary>
    internal static class PhysicsStep
    {
        const float Skin = 0.01f;   // how close two solids count as touching
        const float Eps = 1e-4f;

        internal struct Pair
        {
            internal readonly Collider a;
            internal readonly Collider b;
            internal Pair(Collider a, Collider b) { this.a = a; this.b = b; }
        }

        sealed class PairComparer : IEqualityComparer<Pair>
        {
            public bool Equals(Pair x, Pair y)
            {
                return (ReferenceEquals(x.a, y.a) && ReferenceEquals(x.b, y.b)) || (ReferenceEquals(x.a, y.b) && ReferenceEquals(x.b, y.a));
            }

            public int GetHashCode(Pair p)
            {
                return RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b);
            }
        }

        class Entry
        {
            internal Collider c;
            internal Rigidbody rb;
            internal bool trigger;
            internal bool dynamic;
            internal int layer;
            internal Vector3 min, max;

            internal void Measure()
            {
                c.GetShape().Aabb(out min, out max);
            }
        }

        static readonly PairComparer s_Comparer = new PairComparer();
        static Dictionary<Pair, bool> s_Active = new Dictionary<Pair, bool>(s_Comparer);   // value: true = trigger pair
        static readonly HashSet<Pair> s_Ignored = new HashSet<Pair>(s_Comparer);

        internal static void Reset()
        {
            s_Active.Clear();
            s_Ignored.Clear();
        }

        internal static void SetIgnored(Collider a, Collider b, bool ignore)
        {
            WorldLoop.Ensure();
            if (ignore) s_Ignored.Add(new Pair(a, b));
            else s_Ignored.Remove(new Pair(a, b));
        }

        internal static bool IsIgnored(Collider a, Collider b)
        {
            return s_Ignored.Count > 0 && s_Ignored.Contains(new Pair(a, b));
        }

        /// <summary>Drops a collider's current contacts without Exit messages.</summary>
        internal static void Forget(Collider c)
        {
            if (s_Active.Count == 0) return;
            List<Pair> gone = new List<Pair>();
            foreach (Pair p in s_Active.Keys)
                if (ReferenceEquals(p.a, c) || ReferenceEquals(p.b, c)) gone.Add(p);
            foreach (Pair p in gone) s_Active.Remove(p);
        }

        static bool Blocked(Entry x, Entry y)
        {
            if (IsIgnored(x.c, y.c)) return true;
            return Physics.GetIgnoreLayerCollision(x.layer, y.layer);
        }

        static int s_Steps;

        internal static void Step(float dt)
        {
            if ((++s_Steps & 255) == 0 && s_Ignored.Count > 0) s_Ignored.RemoveWhere(p => p.a == null || p.b == null);
            List<Entry> entries = new List<Entry>();
            foreach (Collider c in WorldLoop.Live(WorldLoop.colliders))
            {
                if (!c.usable) continue;
                Entry e = new Entry();
                e.c = c;
                e.rb = c.attachedRigidbody;
                if (e.rb != null && !WorldLoop.Alive(e.rb)) e.rb = null;
                e.trigger = c.isTrigger;
                e.dynamic = e.rb != null && !e.rb.isKinematic;
                e.layer = c.gameObject.layer;
                e.Measure();
                entries.Add(e);
            }

            Move(dt, entries);
            foreach (Entry e in entries)
                if (e.rb != null) e.Measure();
            Contacts(entries);
        }

        // ---- motion ---------------------------------------------------------------------------

        static void Move(float dt, List<Entry> entries)
        {
            List<Entry> blockers = new List<Entry>();
            foreach (Entry e in entries)
                if (!e.trigger && !e.dynamic) blockers.Add(e);

            foreach (Rigidbody rb in WorldLoop.Live(WorldLoop.rigidbodies))
            {
                if (!WorldLoop.Alive(rb) || rb.isKinematic)
                {
                    rb.pendingVelocity = Vector3.zero;
                    rb.impactVelocity = rb.isKinematic ? Vector3.zero : rb.velocity;
                    continue;
                }

                Vector3 v = rb.velocity + rb.pendingVelocity;
                rb.pendingVelocity = Vector3.zero;
                if (rb.useGravity) v += Physics.gravity * dt;
                if (rb.drag > 0f) v *= Math.Max(0f, 1f - rb.drag * dt);
                RigidbodyConstraints k = rb.constraints;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                rb.impactVelocity = v;

                // its colliders, and those of the bodies it carries (a dynamic Rigidbody below it, which moves with it)
                List<Entry> mine = new List<Entry>();
                foreach (Entry e in entries)
                    if (!e.trigger && (ReferenceEquals(e.rb, rb) || (e.dynamic && e.rb.transform.IsChildOf(rb.transform)))) mine.Add(e);

                Vector3 moved = Vector3.zero;
                int[] order = { 1, 0, 2 };
                foreach (int axis in order)
                {
                    float d = v[axis] * dt;
                    if (d == 0f && axis != 1) continue;
                    float allowed = d;
                    if (rb.detectCollisions)
                    {
                        foreach (Entry m in mine)
                        {
                            Vector3 mMin = m.min + moved, mMax = m.max + moved;
                            foreach (Entry b in blockers)
                            {
                                if (ReferenceEquals(b.rb, rb) || ReferenceEquals(b.c.gameObject, m.c.gameObject)) continue;
                                if (b.rb != null && !b.rb.detectCollisions) continue;
                                if (!OverlapOthers(mMin, mMax, b.min, b.max, axis)) continue;
                                if (Blocked(m, b)) continue;
                                if (axis == 1 && allowed <= 0f && mMin.y < b.max.y - Eps && mMax.y > b.min.y + Eps)
                                {
                                    // sunk a little into what it stands on (placed so): lifted onto it, as PhysX would push it out
                                    float depth = b.max.y - mMin.y;
                                    if (depth <= 0.5f * (mMax.y - mMin.y) && depth > allowed) allowed = depth;
                                    continue;
                                }
                                if (allowed > 0f)
                                {
                                    if (mMax[axis] <= b.min[axis] + Eps && mMax[axis] + allowed > b.min[axis])
                                        allowed = Math.Max(0f, b.min[axis] - mMax[axis]);
                                }
                                else
                                {
                                    if (mMin[axis] >= b.max[axis] - Eps && mMin[axis] + allowed < b.max[axis])
                                        allowed = Math.Min(0f, b.max[axis] - mMin[axis]);
                                }
                            }
                        }
                    }
                    if (allowed != d) v[axis] = 0f;
                    moved[axis] = allowed;
                }
                rb.velocity = v;
                if (moved.sqrMagnitude > 0f) rb.transform.position = rb.transform.position + moved;

                Vector3 w = rb.angularVelocity;
                if (rb.angularDrag > 0f) w *= Math.Max(0f, 1f - rb.angularDrag * dt);
                if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
                float wm = w.magnitude;
                if (rb.maxAngularVelocity > 0f && wm > rb.maxAngularVelocity) { w *= rb.maxAngularVelocity / wm; wm = rb.maxAngularVelocity; }
                rb.angularVelocity = w;
                if (wm > 1e-6f)
                    rb.transform.rotation = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * rb.transform.rotation;
            }
        }

        static bool OverlapOthers(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax, int axis)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i == axis) continue;
                if (!(aMin[i] < bMax[i] - Eps && aMax[i] > bMin[i] + Eps)) return false;
            }
            return true;
        }

        // ---- contacts -------------------------------------------------------------------------

        static bool Overlap(Entry a, Entry b, float skin)
        {
            return a.min.x <= b.max.x + skin && a.max.x >= b.min.x - skin
                && a.min.y <= b.max.y + skin && a.max.y >= b.min.y - skin
                && a.min.z <= b.max.z + skin && a.max.z >= b.min.z - skin;
        }

        static void Contacts(List<Entry> entries)
        {
            Dictionary<Pair, bool> now = new Dictionary<Pair, bool>(s_Comparer);
            Dictionary<Pair, Entry[]> found = new Dictionary<Pair, Entry[]>(s_Comparer);
            List<Entry> withBody = new List<Entry>();
            List<Entry> without = new List<Entry>();
            foreach (Entry e in entries)
            {
                if (e.rb != null && !e.rb.detectCollisions) continue;
                (e.rb != null ? withBody : without).Add(e);
            }

            for (int i = 0; i < withBody.Count; i++)
            {
                for (int j = i + 1; j < withBody.Count; j++) Consider(withBody[i], withBody[j], now, found);
                foreach (Entry s in without) Consider(withBody[i], s, now, found);
            }

            List<Action> messages = new List<Action>();
            foreach (KeyValuePair<Pair, bool> kv in now)
            {
                Entry[] ab = found[kv.Key];
                bool was;
                if (s_Active.TryGetValue(kv.Key, out was))
                {
                    if (was == kv.Value)
                    {
                        Queue(messages, ab[0], ab[1], kv.Value, "Stay");
                        continue;
                    }
                    Queue(messages, ab[0], ab[1], was, "Exit");
                }
                Queue(messages, ab[0], ab[1], kv.Value, "Enter");
            }
            foreach (KeyValuePair<Pair, bool> kv in s_Active)
            {
                if (now.ContainsKey(kv.Key)) continue;
                Collider a = kv.Key.a, b = kv.Key.b;
                if (a == null || b == null || !a.usable || !b.usable) continue;   // gone: no Exit
                Entry ea = Find(entries, a), eb = Find(entries, b);
                if (ea == null || eb == null) continue;
                Queue(messages, ea, eb, kv.Value, "Exit");
            }
            s_Active = now;
            foreach (Action m in messages)
            {
                try
                {
                    m();
                }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                }
            }
        }

        static Entry Find(List<Entry> entries, Collider c)
        {
            foreach (Entry e in entries)
                if (ReferenceEquals(e.c, c)) return e;
            return null;
        }

        static void Consider(Entry a, Entry b, Dictionary<Pair, bool> now, Dictionary<Pair, Entry[]> found)
        {
            if (a.rb != null && ReferenceEquals(a.rb, b.rb)) return;
            if (ReferenceEquals(a.c.gameObject, b.c.gameObject)) return;
            bool trigger = a.trigger || b.trigger;
            if (!trigger && !a.dynamic && !b.dynamic) return;
            if (!Overlap(a, b, trigger ? 0f : Skin)) return;
            if (Blocked(a, b)) return;
            Pair p = new Pair(a.c, b.c);
            now[p] = trigger;
            found[p] = new[] { a, b };
        }

        static void Queue(List<Action> messages, Entry a, Entry b, bool trigger, string phase)
        {
            if (trigger)
            {
                string name = "OnTrigger" + phase;
                Collider ca = a.c, cb = b.c;
                GameObject bodyA = a.rb != null ? a.rb.gameObject : null, bodyB = b.rb != null ? b.rb.gameObject : null;
                messages.Add(() => Send(ca.gameObject, bodyA, name, cb));
                messages.Add(() => Send(cb.gameObject, bodyB, name, ca));
            }
            else
            {
                string name = "OnCollision" + phase;
                Vector3 va = Velocity(a), vb = Velocity(b);
                Collision forA = new Collision(b.c, Contact(a, b), va - vb);
                Collision forB = new Collision(a.c, Contact(b, a), vb - va);
                GameObject bodyA = a.rb != null ? a.rb.gameObject : null, bodyB = b.rb != null ? b.rb.gameObject : null;
                GameObject ga = a.c.gameObject, gb = b.c.gameObject;
                messages.Add(() => Send(ga, bodyA, name, forA));
                messages.Add(() => Send(gb, bodyB, name, forB));
            }
        }

        static void Send(GameObject colliderObject, GameObject bodyObject, string name, object arg)
        {
            if (colliderObject != null) colliderObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
            if (bodyObject != null && !ReferenceEquals(bodyObject, colliderObject))
                bodyObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
        }

        static Vector3 Velocity(Entry e)
        {
            if (e.rb == null || e.rb.isKinematic) return Vector3.zero;
            return e.rb.impactVelocity;
        }

        /// <summary>One contact in the middle of the overlap; its normal points from the other collider towards this one.</summary>
        static ContactPoint[] Contact(Entry self, Entry other)
        {
            // The contact normal is always a world axis, chosen by the thinnest side of the
            // overlap of the two bounds, even for spheres, capsules or turned boxes; Unity's
            // contact normals follow the surfaces instead. The separation is minus that thinnest
            // overlap, taken from the bounds rather than the shapes.
            Vector3 lo = Vector3.Max(self.min, other.min), hi = Vector3.Min(self.max, other.max);
            Vector3 point = (lo + hi) * 0.5f;
            Vector3 sc = (self.min + self.max) * 0.5f, oc = (other.min + other.max) * 0.5f;
            int axis = 0;
            float depth = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float d = hi[i] - lo[i];
                if (d < depth) { depth = d; axis = i; }
            }
            Vector3 n = Vector3.zero;
            n[axis] = sc[axis] >= oc[axis] ? 1f : -1f;
            return new[] { new ContactPoint(point, n, self.c, other.c, -Math.Max(0f, depth)) };
        }
    }
}
