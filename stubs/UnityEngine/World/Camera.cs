// Stand-in for UnityEngine (Unity engine): Camera.
using System;

namespace UnityEngine
{
    /// <summary>
    /// No picture: a perspective view from the camera's transform, so that rays through the viewport are right.
    /// The screen is <see cref="Screen"/>'s size times <see cref="rect"/>.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float depth;

        [NonSerialized] float m_Aspect = -1f;

        public Camera()
        {
            WorldLoop.Add(WorldLoop.cameras, this);
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera" (null if none).</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in WorldLoop.Live(WorldLoop.cameras))
                {
                    if (c.enabled && c.gameObject.IsLive && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f) return m_Aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_Aspect = value; }
        }

        // half sizes of the view at distance 1
        void HalfExtents(out float hx, out float hy)
        {
            hy = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
            hx = hy * aspect;
        }

        /// <summary>A ray through a viewport point (0..1 on x and y): from the near plane, through the point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            float hx, hy;
            HalfExtents(out hx, out hy);
            float sx = (position.x - 0.5f) * 2f, sy = (position.y - 0.5f) * 2f;
            Vector3 fwd = t.forward, right = t.right, up = t.up;
            Vector3 dir = (fwd + right * (sx * hx) + up * (sy * hy)).normalized;
            float along = Vector3.Dot(dir, fwd);
            Vector3 origin = t.position + dir * (along > 1e-6f ? nearClipPlane / along : nearClipPlane);
            return new Ray(origin, dir);
        }
    }
}
