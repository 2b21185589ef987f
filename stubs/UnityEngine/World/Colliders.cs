// Stand-in for UnityEngine (Unity engine): Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public Collider()
        {
            WorldLoop.Add(WorldLoop.colliders, this);
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                // a collider switched off leaves its contacts without Exit messages (Unity does the same);
                // switched on again it gets Enter for whatever it overlaps
                if (!value) PhysicsStep.Forget(this);
            }
        }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // what a hit or a collision names as the other side: the rigidbody or, without one, the collider (as in Unity)
        internal Component Body
        {
            get
            {
                Rigidbody rb = attachedRigidbody;
                return rb != null ? rb : this;
            }
        }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The world-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            // The box is computed from the shape even when the collider is disabled or its object
            // is inactive, unlike Unity, which gives an empty bounds then.
            get
            {
                Vector3 min, max;
                GetShape().Aabb(out min, out max);
                Bounds b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }

        internal bool usable
        {
            get { return this != null && m_Enabled && !ReferenceEquals(gameObject, null) && gameObject.IsLive; }
        }

        internal virtual Shape GetShape()
        {
            return Shape.Box(transform, Vector3.zero, Vector3.one);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Shape GetShape() { return Shape.Box(transform, center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Shape GetShape() { return Shape.Sphere(transform, center, radius); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction = 1;

        internal override Shape GetShape() { return Shape.Capsule(transform, center, radius, height, direction); }
    }

    /// <summary>
    /// Stand-in: there is no mesh to test against, so a mesh collider is a box. Its local box is the bounds of
    /// <see cref="sharedMesh"/> when that has vertices, else <see cref="center"/>/<see cref="size"/> (stand-in fields,
    /// default a unit cube), scaled and turned by the transform.
    /// </summary>
    public class MeshCollider : Collider
    {
        /// <summary>
        /// convex is never read, so a mesh collider here acts the same either way: it may be a
        /// trigger or sit under a dynamic Rigidbody while not convex, which Unity does not support
        /// for a concave mesh.
        /// </summary>
        public bool convex;
        public Mesh sharedMesh;
        /// <summary>Stand-in only: the local box used when there is no mesh.</summary>
        public Vector3 center = Vector3.zero;
        /// <summary>Stand-in only: the local box used when there is no mesh.</summary>
        public Vector3 size = Vector3.one;

        internal override Shape GetShape()
        {
            if (sharedMesh != null && sharedMesh.vertexCount > 0)
            {
                Bounds b = sharedMesh.bounds;
                return Shape.Box(transform, b.center, b.size);
            }
            return Shape.Box(transform, center, size);
        }
    }

    /// <summary>A collider's world-space geometry: an oriented box, a sphere or a capsule.</summary>
    internal struct Shape
    {
        internal enum Kind { Box, Sphere, Capsule }

        internal Kind kind;
        internal Vector3 c;          // centre
        internal Vector3 u0, u1, u2; // box axes (unit)
        internal Vector3 h;          // box half extents along u0, u1, u2
        internal float r;            // sphere / capsule radius
        internal Vector3 pa, pb;     // capsule segment

        /// <summary>
        /// One walk up the hierarchy: the world position of a local point and the world images of the local unit axes
        /// (each local scale, rotation and position applied in turn, as TransformPoint does).
        /// </summary>
        static void World(Transform t, Vector3 local, out Vector3 p, out Vector3 ax, out Vector3 ay, out Vector3 az)
        {
            float px = local.x, py = local.y, pz = local.z;
            float a0 = 1f, a1 = 0f, a2 = 0f, b0 = 0f, b1 = 1f, b2 = 0f, c0 = 0f, c1 = 0f, c2 = 1f;
            for (Transform x = t; x != null; x = x.parent)
            {
                Quaternion q = x.localRotation;
                Vector3 sc = x.localScale, lp = x.localPosition;
                float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z, wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
                float m00 = 1f - 2f * (yy + zz), m01 = 2f * (xy - wz), m02 = 2f * (xz + wy);
                float m10 = 2f * (xy + wz), m11 = 1f - 2f * (xx + zz), m12 = 2f * (yz - wx);
                float m20 = 2f * (xz - wy), m21 = 2f * (yz + wx), m22 = 1f - 2f * (xx + yy);
                // rotation * scale as one matrix
                m00 *= sc.x; m10 *= sc.x; m20 *= sc.x;
                m01 *= sc.y; m11 *= sc.y; m21 *= sc.y;
                m02 *= sc.z; m12 *= sc.z; m22 *= sc.z;
                float nx = m00 * px + m01 * py + m02 * pz + lp.x, ny = m10 * px + m11 * py + m12 * pz + lp.y, nz = m20 * px + m21 * py + m22 * pz + lp.z;
                px = nx; py = ny; pz = nz;
                nx = m00 * a0 + m01 * a1 + m02 * a2; ny = m10 * a0 + m11 * a1 + m12 * a2; nz = m20 * a0 + m21 * a1 + m22 * a2;
                a0 = nx; a1 = ny; a2 = nz;
                nx = m00 * b0 + m01 * b1 + m02 * b2; ny = m10 * b0 + m11 * b1 + m12 * b2; nz = m20 * b0 + m21 * b1 + m22 * b2;
                b0 = nx; b1 = ny; b2 = nz;
                nx = m00 * c0 + m01 * c1 + m02 * c2; ny = m10 * c0 + m11 * c1 + m12 * c2; nz = m20 * c0 + m21 * c1 + m22 * c2;
                c0 = nx; c1 = ny; c2 = nz;
            }
            p = new Vector3(px, py, pz);
            ax = new Vector3(a0, a1, a2);
            ay = new Vector3(b0, b1, b2);
            az = new Vector3(c0, c1, c2);
        }

        static float Len(Vector3 v) { return (float)Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z); }

        static Vector3 Unit(Vector3 v, float len, Vector3 fallback)
        {
            return len > 1e-9f ? new Vector3(v.x / len, v.y / len, v.z / len) : fallback;
        }

        internal static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            Shape s = new Shape();
            s.kind = Kind.Box;
            Vector3 ax, ay, az;
            World(t, center, out s.c, out ax, out ay, out az);
            float lx = Len(ax), ly = Len(ay), lz = Len(az);
            s.u0 = Unit(ax, lx, Vector3.right);
            s.u1 = Unit(ay, ly, Vector3.up);
            s.u2 = Unit(az, lz, Vector3.forward);
            s.h = new Vector3(lx * Math.Abs(size.x) * 0.5f, ly * Math.Abs(size.y) * 0.5f, lz * Math.Abs(size.z) * 0.5f);
            return s;
        }

        internal static Shape Sphere(Transform t, Vector3 center, float radius)
        {
            Shape s = new Shape();
            s.kind = Kind.Sphere;
            Vector3 ax, ay, az;
            World(t, center, out s.c, out ax, out ay, out az);
            s.r = Math.Abs(radius) * Math.Max(Len(ax), Math.Max(Len(ay), Len(az)));
            s.pa = s.pb = s.c;
            return s;
        }

        internal static Shape Capsule(Transform t, Vector3 center, float radius, float height, int direction)
        {
            Shape s = new Shape();
            s.kind = Kind.Capsule;
            Vector3 ax, ay, az;
            World(t, center, out s.c, out ax, out ay, out az);
            float lx = Len(ax), ly = Len(ay), lz = Len(az);
            Vector3 axis;
            float axisScale, radScale;
            if (direction == 0) { axis = Unit(ax, lx, Vector3.right); axisScale = lx; radScale = Math.Max(ly, lz); }
            else if (direction == 2) { axis = Unit(az, lz, Vector3.forward); axisScale = lz; radScale = Math.Max(lx, ly); }
            else { axis = Unit(ay, ly, Vector3.up); axisScale = ly; radScale = Math.Max(lx, lz); }
            s.r = Math.Abs(radius) * radScale;
            float half = Math.Max(0f, Math.Abs(height) * axisScale * 0.5f - s.r);
            s.pa = s.c - axis * half;
            s.pb = s.c + axis * half;
            return s;
        }

        /// <summary>Radius of a sphere around <see cref="c"/> holding the solid (for quick rejection).</summary>
        internal float BoundRadius
        {
            get
            {
                if (kind == Kind.Box) return (float)Math.Sqrt(h.x * h.x + h.y * h.y + h.z * h.z);
                return r + Len(pb - c);
            }
        }

        internal void Aabb(out Vector3 min, out Vector3 max)
        {
            if (kind == Kind.Box)
            {
                Vector3 e = new Vector3(
                    Math.Abs(u0.x) * h.x + Math.Abs(u1.x) * h.y + Math.Abs(u2.x) * h.z,
                    Math.Abs(u0.y) * h.x + Math.Abs(u1.y) * h.y + Math.Abs(u2.y) * h.z,
                    Math.Abs(u0.z) * h.x + Math.Abs(u1.z) * h.y + Math.Abs(u2.z) * h.z);
                min = c - e;
                max = c + e;
                return;
            }
            Vector3 rr = new Vector3(r, r, r);
            min = Vector3.Min(pa, pb) - rr;
            max = Vector3.Max(pa, pb) + rr;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-12f) return a;
            float t = Vector3.Dot(p - a, ab) / l2;
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            return a + ab * t;
        }

        /// <summary>The point of the solid nearest to p (p itself when inside).</summary>
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (kind == Kind.Box)
            {
                Vector3 d = p - c;
                float x = Clamp(Vector3.Dot(d, u0), h.x), y = Clamp(Vector3.Dot(d, u1), h.y), z = Clamp(Vector3.Dot(d, u2), h.z);
                return c + u0 * x + u1 * y + u2 * z;
            }
            Vector3 q = ClosestOnSegment(pa, pb, p);
            Vector3 v = p - q;
            float m = v.magnitude;
            if (m <= r) return p;
            return q + v * (r / m);
        }

        static float Clamp(float v, float e) { return v < -e ? -e : v > e ? e : v; }

        internal float Distance(Vector3 p)
        {
            return (ClosestPoint(p) - p).magnitude;
        }

        /// <summary>
        /// First entry of the ray (unit dir) into the solid grown by <paramref name="grow"/>, within maxDistance.
        /// A ray starting inside gives no hit (as in Unity).
        /// </summary>
        internal bool Raycast(Vector3 o, Vector3 dir, float maxDistance, float grow, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (kind == Kind.Box)
            {
                Vector3 d = o - c;
                Vector3 lo = new Vector3(Vector3.Dot(d, u0), Vector3.Dot(d, u1), Vector3.Dot(d, u2));
                Vector3 ld = new Vector3(Vector3.Dot(dir, u0), Vector3.Dot(dir, u1), Vector3.Dot(dir, u2));
                Vector3 hh = h + new Vector3(grow, grow, grow);
                double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
                int axis = -1;
                float sign = 0f;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-12)
                    {
                        if (lo[i] < -hh[i] || lo[i] > hh[i]) return false;
                        continue;
                    }
                    double t1 = (-hh[i] - lo[i]) / ld[i], t2 = (hh[i] - lo[i]) / ld[i];
                    float s = -1f;
                    if (t1 > t2) { double tt = t1; t1 = t2; t2 = tt; s = 1f; }
                    if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0 || tmin > maxDistance) return false;
                t = (float)tmin;
                normal = (axis == 0 ? u0 : axis == 1 ? u1 : u2) * sign;
                return true;
            }
            float rad = r + grow;
            if ((ClosestOnSegment(pa, pb, o) - o).sqrMagnitude < rad * rad) return false;
            float best = float.PositiveInfinity;
            float ts;
            if (RaySphere(o, dir, pa, rad, out ts) && ts < best) best = ts;
            if (RaySphere(o, dir, pb, rad, out ts) && ts < best) best = ts;
            // the cylinder between the caps
            Vector3 ba = pb - pa;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                Vector3 oa = o - pa;
                float bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
                float a = baba - bard * bard;
                float b = baba * rdoa - baoa * bard;
                float cc = baba * oaoa - baoa * baoa - rad * rad * baba;
                float disc = b * b - a * cc;
                if (Math.Abs(a) > 1e-12f && disc >= 0f)
                {
                    float tc = (-b - (float)Math.Sqrt(disc)) / a;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba && tc < best) best = tc;
                }
            }
            if (float.IsPositiveInfinity(best) || best > maxDistance) return false;
            t = best;
            Vector3 p = o + dir * t;
            normal = (p - ClosestOnSegment(pa, pb, p)).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 dir, Vector3 center, float rad, out float t)
        {
            t = 0f;
            Vector3 oc = o - center;
            float b = Vector3.Dot(oc, dir);
            float cc = Vector3.Dot(oc, oc) - rad * rad;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }
    }
}
