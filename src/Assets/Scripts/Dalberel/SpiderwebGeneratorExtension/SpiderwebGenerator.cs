/*
 * Builds spider webs stretched between anchor points, each as a child object of this component's
 * object. For each SpiderWeb, GenerateMesh turns its anchors into a flat, two-sided fan mesh.
 * GenerateRenderer then replaces the web's child object and attaches that mesh with the procedural
 * or texture material, plus an optional shadow-only copy. UpdateShader pushes the web's
 * ShaderParams into one MaterialPropertyBlock shared by both renderers, and does nothing until
 * GenerateRenderer has set the renderer. Each frame the generator can hold its local pose fixed,
 * and in play mode it copies WindZone settings into every web's property block.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Dalberel.SpiderwebGeneratorExtension
{
    [ExecuteInEditMode]
	[AddComponentMenu("Spiderweb Generator/SpiderwebGenerator")]
    public partial class SpiderwebGenerator : MonoBehaviour {
        /// <summary>
        /// Shared by every instance; each new component copies it into m_instanceVersion when the
        /// field initializer runs, and the instance field then keeps its own value.
        /// </summary>
        public static string version = "1.1.0";

        public string m_instanceVersion = version;

        /// <summary>
        /// The procedural materials are picked when a web's render mode is PROCEDURAL and the
        /// texture ones otherwise; the shadow variants go on the hidden shadow-only child.
        /// </summary>
        public Material m_spiderwebProceduralMaterial;
        public Material m_spiderwebProceduralShadowsMaterial;
        public Material m_spiderwebTextureMaterial;
        public Material m_spiderwebTextureShadowsMaterial;
        public Material m_spiderwebBakeMaterial;

        public List<SpiderWeb> m_spiderWebLst = new List<SpiderWeb>();

        public int m_selectedSpiderWeb = -1;
        /// <summary>
        /// When set, Update rewrites the local position and rotation every frame with the values
        /// last recorded while unlocked.
        /// </summary>
        public bool m_LockTransform = false;
        public bool m_use3AxisHandles = false;
        public Quaternion m_lockedRotation;

        /// <summary>
        /// Wind is sampled only when this is set, m_windIntensity is nonzero and the game is
        /// playing; m_windIntensity scales the zone's main strength on top of each web's own
        /// factor.
        /// </summary>
        public WindZone m_windZone;
        public float m_windIntensity = 1.0f;
        /// <summary>
        /// Packed for the shader: for a directional zone this holds the forward direction with w 0,
        /// otherwise the zone's position with its radius in w; the param vector holds main
        /// strength, turbulence, pulse magnitude and pulse frequency.
        /// </summary>
        Vector4 m_windZoneDir = Vector4.zero;
        Vector4 m_windZoneParam = Vector4.zero;

        [System.Serializable]
        public partial class SpiderWeb{
			public eRenderMode m_renderMode = eRenderMode.PROCEDURAL;
			public eTextureSize m_textureSize = eTextureSize._512;
            public Texture2D m_mask;
			public Texture2D m_spiderwebTexture;

			/// <summary>
			/// Child object built by GenerateRenderer, and destroyed and recreated each time it
			/// runs.
			/// </summary>
			public GameObject m_go = null;
			public MeshRenderer m_renderer = null;
            public MeshRenderer m_shadowsRenderer = null;
			public bool m_enableShadows = true;
			public Mesh m_mesh = null;

            public List<Anchor> m_anchors;
			public ShaderParams m_shaderParams;

            /// <summary>
            /// Shared by the main and shadow renderers so both get identical shader values;
            /// UpdateShader creates it if it is null.
            /// </summary>
            public MaterialPropertyBlock m_pb = null;
            public float m_windIntensity = 1.0f;
            /// <summary>
            /// The center vertex's red channel is interpolated from black by this amount, just as
            /// each anchor's m_windFactor sets the red channel of its rim vertex.
            /// </summary>
            public float m_windFactorCenter = 0.0f;

            /// <summary>
            /// Leaves m_shaderParams null, so UpdateShader returns early until params are assigned.
            /// </summary>
            public SpiderWeb(){
                m_anchors = new List<Anchor>();
                m_pb = null;
            }
            
			/// <summary>
			/// Starts with five unit-length anchors spaced 72 degrees apart about the Z axis,
			/// beginning at the parent's up direction; anchor i is up rotated by 360*i/5, so i=2
			/// sits at 144 degrees.
			/// </summary>
			public SpiderWeb(GameObject parent)
			{
                m_anchors = new List<Anchor>();
                m_pb = null;

                int pointCount = 5;
				for(int i = 0; i < pointCount; i++)
				{
					Anchor a = new Anchor();
					float angle = 360.0f * i / pointCount;
					a.m_position = Quaternion.Euler(0.0f,0.0f,angle) * parent.transform.up;
					m_anchors.Add(a);
				}
			}

            /// <summary>
            /// Copies the settings, and copies each anchor and the shader params through Util.Clone
            /// into a new list; the GameObject, renderers and mesh stay null, so the copy shows
            /// nothing until GenerateRenderer runs.
            /// </summary>
            public SpiderWeb Clone()
            {
                SpiderWeb s = new SpiderWeb();
                s.m_renderMode = this.m_renderMode;
                s.m_textureSize = this.m_textureSize;
                s.m_windIntensity = this.m_windIntensity;
                s.m_forward = this.m_forward;
                s.m_enableShadows = this.m_enableShadows;
                s.m_center = this.m_center;
                s.m_anchors = new List<Anchor>();
                s.m_mask = this.m_mask;
                s.m_spiderwebTexture = this.m_spiderwebTexture;
                // A fresh block, so shader values set on the copy don't write into this web's
                // block.
                s.m_pb = new MaterialPropertyBlock();
                for (int i = 0; i < this.m_anchors.Count; i++)
                {
                    s.m_anchors.Add(Util.Clone<Anchor>(m_anchors[i]));
                }

                s.m_shaderParams = Util.Clone<ShaderParams>(this.m_shaderParams);

                return s;
            }

            /// <summary>
            /// Needs at least two anchors, because the plane normal is taken from the first two.
            /// </summary>
            public void GenerateMesh(Transform parent)
			{
                Mesh mesh = new Mesh();
                mesh.name = "SpiderWeb";

                List<Vector3> vertexLst = new List<Vector3>{ };
                List<Vector3> normalsLst = new List<Vector3> { };
                List<int> indexLst = new List<int> { };
                List<Vector2> uvsLst = new List<Vector2> { };
                List<Color32> colorsLst = new List<Color32>();

                Vector3 averagePos = Vector3.zero;
                for (int i = 0; i < m_anchors.Count; i++)
                    averagePos += m_anchors[i].m_position;
                averagePos /= m_anchors.Count;
                // Plane normal from the first two anchors relative to the mean; if those vectors
                // are parallel, n is zero and the rotation below stays identity.
                Vector3 n = Vector3.Cross(m_anchors[0].m_position - averagePos, m_anchors[1].m_position- averagePos).normalized;
                m_forward = n;

                // The plane's frame in parent-local space, with forward along the normal and up
                // toward the first anchor. Its inverse turns vertices into that frame, which
                // matches the rotation GenerateRenderer gives the child object.
                Quaternion invPlaneRotation = Quaternion.identity;
                if (m_forward != Vector3.zero)
                    invPlaneRotation = Quaternion.Inverse(parent.rotation)
                            * Quaternion.LookRotation(parent.TransformDirection(m_forward), parent.TransformDirection(m_anchors[0].m_position - m_center));

                // Vertex 0 is the web center at the child object's origin; its red vertex color
                // carries the center wind factor.
                vertexLst.Add(Vector3.zero);
                colorsLst.Add(Color.Lerp(Color.black, Color.red, m_windFactorCenter));

                for (int i = 0; i < m_anchors.Count; i++)
				{
                    vertexLst.Add(Quaternion.Inverse(invPlaneRotation) * (m_anchors[i].m_position- m_center));
                    colorsLst.Add(Color.Lerp(Color.black, Color.red, m_anchors[i].m_windFactor));

                    // Fan triangles (0, i, i+1) join consecutive rim vertices, and the triple
                    // after the loop closes the ring; with five anchors this gives (0,1,2),
                    // (0,2,3), (0,3,4), (0,4,5) and (0,5,1).
                    if (i > 0)
					{
						indexLst.Add(0);
						indexLst.Add(i);
						indexLst.Add(i+1);
					}
				}
				indexLst.Add(0);
					indexLst.Add(m_anchors.Count);
					indexLst.Add(1);

                //project points to fit the bounding projPlane (centered on the branches average position, with Y axis pointing to the first branch)
                float maxDist = 0;
				// Each anchor is projected onto the plane through the mean with normal n, and the
				// largest projected distance becomes the UV radius.
				for (int i = 0; i < m_anchors.Count; i++)
				{
					Vector3 v = (m_anchors[i].m_position - averagePos) - Vector3.Dot(n, (m_anchors[i].m_position - averagePos)) * n;
                    m_anchors[i].m_proj = v;
                    if (v.magnitude > maxDist)
						maxDist = v.magnitude;
				}
                // The UV up axis points toward the first anchor within the plane, and X completes
                // a right-angled frame with the normal.
                Vector3 projYAxis = (m_anchors[0].m_position-averagePos) - Vector3.Dot(n, m_anchors[0].m_position-averagePos) * n;

                projYAxis.Normalize();
                m_projY = projYAxis;
				Vector3 projXAxis = Vector3.Cross(projYAxis, n);
                m_projX = projXAxis;
                uvsLst.Add(new Vector2(0.5f,0.5f));

                normalsLst.Add(n);
				for (int i = 0; i < m_anchors.Count; i++)
				{
					Vector3 x = (m_anchors[i].m_position - averagePos) - Vector3.Dot(n, m_anchors[i].m_position-averagePos) * n;
					if (maxDist < x.magnitude)
						maxDist = x.magnitude;

                    Vector2 uv = new Vector2();
                    // Maps the projected offset into a disc of radius 0.5 around (0.5,0.5): an
                    // anchor at maxDist along projYAxis gets (0.5,1.0), and one at half that
                    // distance along -projXAxis gets (0.25,0.5).
                    uv.x = Vector3.Dot(x.normalized, projXAxis) * x.magnitude / maxDist * 0.5f + 0.5f;
                    uv.y = Vector3.Dot(x.normalized, projYAxis) * x.magnitude / maxDist *0.5f + 0.5f;

                    m_anchors[i].m_uv = uv;

                    uvsLst.Add(uv);
                    normalsLst.Add(n);
                }

                //double sided : add same verts with inversed normals
                int idx = vertexLst.Count;
                for (int i = 0; i < idx; i++)
                {
                    vertexLst.Add(vertexLst[i]);
                    colorsLst.Add(colorsLst[i]);
                    normalsLst.Add(-n);
                    uvsLst.Add(uvsLst[i]);
                }
                for (int i = 0; i < m_anchors.Count; i++)
				{
					indexLst.Add(idx);
					indexLst.Add(idx+i+1);
					indexLst.Add(idx+i);
				}
				indexLst.Add(idx);
				indexLst.Add(idx+1);
				indexLst.Add(idx+m_anchors.Count);

                mesh.vertices = vertexLst.ToArray();
                mesh.normals = normalsLst.ToArray();
                mesh.triangles = indexLst.ToArray();
                mesh.uv = uvsLst.ToArray ();
				mesh.colors32 = colorsLst.ToArray ();
				// RecalculateNormals replaces the assigned normals with ones derived from triangle
				// winding; front and back stay opposite because they share no vertices.
				mesh.RecalculateNormals();
                
                m_mesh = mesh;
            }

            /// <summary>
            /// Rebuilds this web's scene object: it destroys the old one, regenerates the mesh and
            /// creates a child named with the 1-based index, so id 0 gives SpiderWeb_1.
            /// </summary>
            public void GenerateRenderer(SpiderwebGenerator generator, int id)
			{
                

                // Destroy defers removal and is meant for play mode, while edit mode needs
                // DestroyImmediate.
                if (Application.isPlaying)
                    UnityEngine.Object.Destroy(m_go);
                else
                    UnityEngine.Object.DestroyImmediate(m_go);

                GenerateMesh(generator.transform);

				// Also removes any existing child with the same name, so the new object doesn't
				// sit beside an old one.
				Transform webTr = generator.transform.Find("SpiderWeb_" + (id+1));

				if (webTr != null)
				{
					if (Application.isPlaying)
						UnityEngine.Object.Destroy(webTr.gameObject);
					else
						UnityEngine.Object.DestroyImmediate(webTr.gameObject);
				}

				m_go = new GameObject("SpiderWeb_"+(id+1));
                m_go.transform.parent = generator.transform;
                m_go.transform.localScale = Vector3.one;
                m_go.transform.localPosition = m_center;

                // The same frame used for invPlaneRotation, so the plane-space vertices land back
                // on the anchor positions.
                Quaternion planeRotation = Quaternion.LookRotation(generator.transform.TransformDirection(m_forward), generator.transform.TransformDirection(m_anchors[0].m_position - m_center));
                m_go.transform.rotation = planeRotation;

                MeshFilter mf = m_go.AddComponent<MeshFilter>();
                m_renderer = m_go.AddComponent<MeshRenderer>();
				mf.sharedMesh = m_mesh;
				if (m_renderMode == eRenderMode.PROCEDURAL)
					m_renderer.material = generator.m_spiderwebProceduralMaterial;
				else
					m_renderer.material = generator.m_spiderwebTextureMaterial;

                m_renderer.SetPropertyBlock(m_pb);

                // The main renderer casts no shadow; when shadows are on, a hidden child sharing
                // the mesh renders ShadowsOnly with its own material and the same property block.
                m_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                if (m_enableShadows)
				{
					GameObject shadowGO = new GameObject("Spiderweb_Shadow");
					shadowGO.transform.parent = m_go.transform;
					shadowGO.transform.localPosition = Vector3.zero;
					shadowGO.transform.localScale = Vector3.one;
					shadowGO.transform.localRotation = Quaternion.identity;
					shadowGO.hideFlags = HideFlags.HideInHierarchy;
					mf = shadowGO.AddComponent<MeshFilter>();
					mf.sharedMesh = m_mesh;
					m_shadowsRenderer = shadowGO.AddComponent<MeshRenderer>();

					if (m_renderMode == eRenderMode.PROCEDURAL)
						m_shadowsRenderer.material = generator.m_spiderwebProceduralShadowsMaterial;
					else
						m_shadowsRenderer.material = generator.m_spiderwebTextureShadowsMaterial;

					m_shadowsRenderer.SetPropertyBlock(m_pb);

					m_shadowsRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
					m_shadowsRenderer.receiveShadows = false;
				}

                // Fills the property block now that m_renderer exists.
                UpdateShader(false);
			}

            /// <summary>
            /// Writes every ShaderParams value into the property block and applies it to both
            /// renderers.
            /// </summary>
            public void UpdateShader(bool forceProcedural)
			{
				if (m_renderer == null || m_shaderParams == null)
					return;

                if(m_pb == null)
                    m_pb = new MaterialPropertyBlock();

                m_pb.SetColor("_Color", m_shaderParams.color);
                m_pb.SetFloat("_XCount", m_shaderParams.xCount);
                m_pb.SetFloat("_YCount", m_shaderParams.yCount);
                m_pb.SetFloat("_CenterX", m_shaderParams.centerX);
                m_pb.SetFloat("_CenterY", m_shaderParams.centerY);
                m_pb.SetFloat("_Width", m_shaderParams.width);
                m_pb.SetFloat("_Radius", m_shaderParams.radius);
                m_pb.SetFloat("_RadialShape", m_shaderParams.radialShape);
                m_pb.SetFloat("_Gravity", m_shaderParams.gravity);
                m_pb.SetFloat("_GlobalDeform", m_shaderParams.globalDeform);
                m_pb.SetFloat("_RadialOffset", m_shaderParams.radialOffset);
                m_pb.SetFloat("_CenterOffset", m_shaderParams.centerOffset);
                m_pb.SetFloat("_Spiral", m_shaderParams.spiral);
                m_pb.SetFloat("_DeleteParts", m_shaderParams.deleteParts);
                m_pb.SetFloat("_Rnd", m_shaderParams.rnd);
                m_pb.SetFloat("_RadialAlpha", m_shaderParams.radialAlpha);

                // _MainTex gets the mask in PROCEDURAL mode or when forceProcedural is set; in
                // TEXTURE mode without forcing, the web texture is used when present. If neither
                // case applies, the block keeps whatever _MainTex it already held.
                if (m_mask != null)
                    if (m_renderMode == eRenderMode.PROCEDURAL || forceProcedural)
                    {
                        m_pb.SetTexture("_MainTex", m_mask);
                    }

				if (m_spiderwebTexture != null && m_renderMode == eRenderMode.TEXTURE && !forceProcedural)
					m_pb.SetTexture("_MainTex", m_spiderwebTexture);

                m_pb.SetFloat("_MaskAlpha", m_shaderParams.maskAlpha);
                m_pb.SetFloat("_MaskScale1", m_shaderParams.maskScale1);
                m_pb.SetFloat("_MaskScale2", m_shaderParams.maskScale2);
                m_pb.SetFloat("_ShadowStrength", m_shaderParams.shadowStrength);
				m_pb.SetFloat("_Specular", m_shaderParams.specular);
				m_pb.SetFloat("_Smoothness", m_shaderParams.smoothness);
				m_pb.SetFloat("_Emission", m_shaderParams.emission);
                m_pb.SetFloat("_Cutout", m_shaderParams.cutout);


                m_renderer.SetPropertyBlock(m_pb);

                if (m_shadowsRenderer != null)
                    m_shadowsRenderer.SetPropertyBlock(m_pb);
			}

            [System.Serializable]
            public class ShaderParams
            {
                public Color color = Color.white;
                public int xCount = 20;
                public int yCount = 20;
                public float centerX = 0.5f;
                public float centerY = 0.5f;
                public float width = 1.0f;
                public float radius = 1.0f;
                public float radialShape = 0.0f;
                public float gravity = 0.0f;
                public float globalDeform = 0.0f;
                public float radialOffset = 0.0f;
                public float centerOffset = 0.0f;
                public float spiral = 0.0f;
                public float deleteParts = 0.0f;
                public float rnd = 0.0f;
                public float radialAlpha = 0.0f;
                public float maskAlpha = 0.0f;
                public float maskScale1 = 1.0f;
                public float maskScale2 = 2.0f;
                public float shadowStrength = 0.1f;
				public float specular = 0.0f;
				public float smoothness = 0.0f;
				public float emission = 0.0f;
                public float cutout = 1.0f;

                public float m_windFactor = 0.0f;
            }

            [System.Serializable]
            public partial class Anchor
            {
                public Vector2 m_uv;
                public float m_attraction = 0.5f;

                public float m_windFactor = 0.0f;
            }

            public enum eRenderMode
			{
				PROCEDURAL,
				TEXTURE
			}
		}

		/// <summary>
		/// Each value equals the number in its name, so an int cast yields it; for example, _512
		/// gives 512.
		/// </summary>
		public enum eTextureSize
		{
			_64 = 64,
			_128 = 128,
			_256 = 256,
			_512 = 512,
			_1024 = 1024,
			_2048 = 2048,
			_4096 = 4096
		}

        /// <summary>
        /// Records the starting local pose for the lock and reapplies each web's shader values,
        /// creating any missing property blocks.
        /// </summary>
        void Awake()
        {
            m_lockedPosition = transform.localPosition;
            m_lockedRotation = transform.localRotation;
            for (int i = 0; i < m_spiderWebLst.Count; i++)
            {
                m_spiderWebLst[i].UpdateShader(false);
            }
        }
        void Update()
        {
            // While unlocked, the stored pose follows the object, so locking freezes it wherever
            // it was in the last frame.
            if (m_LockTransform)
            {
                transform.localPosition = m_lockedPosition;
                transform.localRotation = m_lockedRotation;
            }
            else
            {
                m_lockedPosition = transform.localPosition;
                m_lockedRotation = transform.localRotation;
            }
            if (m_windZone != null && m_windIntensity != 0)
                UpdateWind();
        }

        /// <summary>
        /// Outside play mode, or when the zone's object is inactive, both vectors are zeroed.
        /// </summary>
        void UpdateWind()
        {
            if (m_windZone != null && m_windZone.gameObject.activeSelf && Application.isPlaying)
            {
                if (m_windZone.mode == WindZoneMode.Directional)
                {
                    m_windZoneDir.x = m_windZone.transform.forward.x;
                    m_windZoneDir.y = m_windZone.transform.forward.y;
                    m_windZoneDir.z = m_windZone.transform.forward.z;
                    m_windZoneDir.w = 0.0f;
                }
                else
                {
                    m_windZoneDir.x = m_windZone.transform.position.x;
                    m_windZoneDir.y = m_windZone.transform.position.y;
                    m_windZoneDir.z = m_windZone.transform.position.z;
                    m_windZoneDir.w = m_windZone.radius;
                }
                m_windZoneParam.x = m_windZone.windMain * m_windIntensity;
                m_windZoneParam.y = m_windZone.windTurbulence;
                m_windZoneParam.z = m_windZone.windPulseMagnitude;
                m_windZoneParam.w = m_windZone.windPulseFrequency;
            }
            else
            {
                m_windZoneDir = Vector4.zero;
                m_windZoneParam = Vector4.zero;
            }

            for (int i = 0; i < m_spiderWebLst.Count; i++)
            {
                // A web's strength is the zone's windMain times the generator intensity times the
                // web's own m_windIntensity; for example, 2 * 0.5 * 1.5 gives 1.5.
                Vector4 windZoneParam = m_windZoneParam;
                windZoneParam.x *= m_spiderWebLst[i].m_windIntensity;

                // Webs whose property block hasn't been created yet are skipped.
                if (m_spiderWebLst[i].m_pb != null)
                {
                    m_spiderWebLst[i].m_pb.SetVector("KSWG_windZoneDir", m_windZoneDir);
                    m_spiderWebLst[i].m_pb.SetVector("KSWG_windZoneParam", windZoneParam);
                    m_spiderWebLst[i].m_renderer.SetPropertyBlock(m_spiderWebLst[i].m_pb);
                    if (m_spiderWebLst[i].m_shadowsRenderer != null)
                        m_spiderWebLst[i].m_shadowsRenderer.SetPropertyBlock(m_spiderWebLst[i].m_pb);
                }
            }
        }

    }



}
