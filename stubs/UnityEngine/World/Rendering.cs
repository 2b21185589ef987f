// Stand-in for UnityEngine (Unity engine): Renderer, MeshRenderer, SkinnedMeshRenderer, Material, MaterialPropertyBlock, Mesh, MeshFilter, Texture, Texture2D, Sprite, Light, RenderSettings, WindZone, WindZoneMode; UnityEngine.Rendering.ShadowCastingMode. Plain holders of what is set.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Holds rendering state as plain values and draws nothing. Materials and property blocks are
    /// dictionaries keyed by name. A Renderer clones its shared material array before it changes a
    /// slot, and it copies its first material once, the first time material is read. MeshFilter
    /// copies its mesh once, the first time mesh is read, and Mesh hands out and stores copies of
    /// its arrays.
    /// </summary>
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    /// <summary>Named properties (colours, floats, textures).</summary>
    public class Material : Object
    {
        // deep-copied on Instantiate and by the copy constructor
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        /// <summary>Stand-in: a blank material (give it a name).</summary>
        public Material() { }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : new Color(1f, 1f, 1f, 1f); }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float f; return m_Floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public void Clear() { m_Colors.Clear(); m_Floats.Clear(); m_Vectors.Clear(); m_Textures.Clear(); }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { float f; return m_Floats.TryGetValue(name, out f) ? f : 0f; }
        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }
        public Vector4 GetVector(string name) { Vector4 v; return m_Vectors.TryGetValue(name, out v) ? v : Vector4.zero; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.Clear();
            foreach (var kv in m_Colors) dest.m_Colors[kv.Key] = kv.Value;
            foreach (var kv in m_Floats) dest.m_Floats[kv.Key] = kv.Value;
            foreach (var kv in m_Vectors) dest.m_Vectors[kv.Key] = kv.Value;
            foreach (var kv in m_Textures) dest.m_Textures[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        Material[] m_Shared = new Material[0];
        // which slots hold an instance made by this renderer (Unity's .material clones the shared one once)
        [NonSerialized] bool[] m_Owned;
        [NonSerialized] MaterialPropertyBlock m_Block;

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set
            {
                if (m_Shared.Length == 0) m_Shared = new Material[1];
                else m_Shared = (Material[])m_Shared.Clone();
                m_Shared[0] = value;
                SetOwned(0, false);
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use and named "name (Instance)" (as in Unity).</summary>
        public Material material
        {
            get
            {
                if (m_Shared.Length == 0) return null;
                Instance(0);
                return m_Shared[0];
            }
            set { sharedMaterial = value; }
        }

        void SetOwned(int i, bool owned)
        {
            if (m_Owned == null || m_Owned.Length != m_Shared.Length)
            {
                bool[] o = new bool[m_Shared.Length];
                if (m_Owned != null) Array.Copy(m_Owned, o, Math.Min(o.Length, m_Owned.Length));
                m_Owned = o;
            }
            m_Owned[i] = owned;
        }

        void Instance(int i)
        {
            if (m_Owned != null && m_Owned.Length == m_Shared.Length && m_Owned[i]) return;
            Material src = m_Shared[i];
            if (src != null)
            {
                Material copy = new Material(src);
                copy.name = src.name + " (Instance)";
                m_Shared = (Material[])m_Shared.Clone();
                m_Shared[i] = copy;
            }
            SetOwned(i, true);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            if (m_Block == null) m_Block = new MaterialPropertyBlock();
            properties.CopyTo(m_Block);
        }

        /// <summary>World box: the mesh's bounds (or a unit cube) through the transform.</summary>
        public virtual Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh m = mf != null ? mf.sharedMesh : null;
                return WorldBox(transform, m);
            }
        }

        internal static Bounds WorldBox(Transform t, Mesh m)
        {
            Vector3 c = Vector3.zero, s = Vector3.one;
            if (m != null && m.vertexCount > 0) { Bounds lb = m.bounds; c = lb.center; s = lb.size; }
            Vector3 min, max;
            Shape.Box(t, c, s).Aabb(out min, out max);
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        public override Bounds bounds { get { return WorldBox(transform, sharedMesh); } }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>The filter's own copy of the shared mesh, made on first use (as in Unity).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && !m_Owned)
                {
                    Mesh copy = new Mesh();
                    copy.name = sharedMesh.name + " Instance";
                    copy.CopyFrom(sharedMesh);
                    sharedMesh = copy;
                    m_Owned = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; m_Owned = true; }
        }

        [NonSerialized] bool m_Owned;
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Color32[] m_Colors32 = new Color32[0];
        Bounds m_Bounds;

        public Mesh() { }

        static T[] Copy<T>(T[] a) { return a != null ? (T[])a.Clone() : new T[0]; }

        /// <summary>Setting the vertices recalculates the bounds (as Unity does).</summary>
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); RecalculateBounds(); } }
        /// <summary>
        /// Triangle indices are stored without the check Unity makes against the vertex count.
        /// RecalculateNormals skips any triangle with an out-of-range index instead.
        /// </summary>
        public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); } }
        /// <summary>
        /// Unity logs an error when normals, uv or colors32 get an array whose length differs from
        /// the vertex count. These setters store a copy of any length.
        /// </summary>
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Color32[] colors32 { get { return Copy(m_Colors32); } set { m_Colors32 = Copy(value); } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_Normals = new Vector3[0];
            m_Uv = new Vector2[0];
            m_Colors32 = new Color32[0];
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            Bounds b = new Bounds();
            if (m_Vertices.Length > 0)
            {
                Vector3 min = m_Vertices[0], max = m_Vertices[0];
                foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
                b.SetMinMax(min, max);
            }
            m_Bounds = b;
        }

        /// <summary>Area-weighted vertex normals from the triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                if (a < 0 || b < 0 || c < 0 || a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].sqrMagnitude > 0f ? n[i].normalized : Vector3.zero;
            m_Normals = n;
        }


        internal void CopyFrom(Mesh o)
        {
            m_Vertices = Copy(o.m_Vertices);
            m_Triangles = Copy(o.m_Triangles);
            m_Normals = Copy(o.m_Normals);
            m_Uv = Copy(o.m_Uv);
            m_Colors32 = Copy(o.m_Colors32);
            m_Bounds = o.m_Bounds;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Only the size is stored here. Unlike Unity's Texture2D, no pixel data or texture format
        /// is created.
        /// </summary>
        public Texture2D(int width, int height)
        {
            base.width = width;
            base.height = height;
        }
    }

    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = new Color(1f, 1f, 1f, 1f);
        public float range = 10f;
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor;
        public static Color ambientLight;
        public static bool fog;
        public static Color fogColor;
        public static float fogDensity;

        static RenderSettings() { ResetSettings(); }

        internal static void ResetSettings()
        {
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientLight = ambientSkyColor;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
        }
    }

    public enum WindZoneMode { Directional = 0, Spherical = 1 }

    public class WindZone : Component
    {
        public WindZoneMode mode = WindZoneMode.Directional;
        public float radius = 20f;
        public float windMain = 1f;
        public float windTurbulence = 1f;
        public float windPulseMagnitude = 0.5f;
        public float windPulseFrequency = 0.01f;
    }
}
