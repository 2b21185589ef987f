// Stand-in for Volumetric Fog & Mist (VolumetricFogAndMist, an image effect asset): VolumetricFog, VolumetricFogPosT, FOG_PRESET. Plain holders of the values set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace VolumetricFogAndMist
{
    public enum FOG_PRESET
    {
        Clear = 0,
        Mist = 10,
        WindyMist = 11,
        LowClouds = 20,
        SeaClouds = 21,
        GroundFog = 30,
        FrostedGround = 31,
        FoggyLake = 32,
        Fog = 41,
        HeavyFog = 42,
        SandStorm1 = 50,
        Smoke = 51,
        ToxicSwamp = 52,
        SandStorm2 = 53,
        Custom = 1000,
    }

    /// <summary>The fog effect (on a camera) or a fog area (made by CreateFogArea).</summary>
    public class VolumetricFog : MonoBehaviour
    {
        static VolumetricFog s_Instance;

        /// <summary>The fog effect in the scene (the first enabled one that is not a fog area).</summary>
        public static VolumetricFog instance
        {
            get
            {
                if (s_Instance == null)
                {
                    foreach (VolumetricFog fog in FindObjectsOfType<VolumetricFog>())
                    {
                        if (!fog.isFogArea)
                        {
                            s_Instance = fog;
                            break;
                        }
                    }
                }
                return s_Instance;
            }
        }

        public FOG_PRESET preset = FOG_PRESET.Mist;
        public Color color = new Color(0.89f, 0.89f, 0.89f, 1f);
        public bool fogBlur;
        public float baselineHeight;
        public float noiseScale = 1f;
        /// <summary>The point lights the fog lights up; GetPointLight(i) reads them.</summary>
        public Light[] pointLights = new Light[6];

        public bool isFogArea;
        public Vector3 fogAreaCenter;
        public float fogAreaRadius;
        public float fogAreaHeight;
        public float fogAreaFallOff;
        public Vector3 fogAreaSize;
        public bool fogAreaIsBox;

        /// <summary>The preset's name as shown in the demo ("Clear", "Mist", ...).</summary>
        public string GetCurrentPresetName()
        {
            return preset.ToString();
        }

        public Light GetPointLight(int index)
        {
            if (pointLights == null || index < 0 || index >= pointLights.Length)
                return null;
            return pointLights[index];
        }

        /// <summary>A new spherical fog area (its own GameObject "Fog Area") at position.</summary>
        public static VolumetricFog CreateFogArea(Vector3 position, float radius, float height = 16f, float fallOff = 1f)
        {
            VolumetricFog fog = NewArea(position);
            fog.fogAreaRadius = radius;
            fog.fogAreaHeight = height;
            fog.fogAreaFallOff = fallOff;
            return fog;
        }

        /// <summary>A new box-shaped fog area (its own GameObject "Fog Area") at position.</summary>
        public static VolumetricFog CreateFogArea(Vector3 position, Vector3 boxSize)
        {
            VolumetricFog fog = NewArea(position);
            fog.fogAreaIsBox = true;
            fog.fogAreaSize = boxSize;
            return fog;
        }

        static VolumetricFog NewArea(Vector3 position)
        {
            GameObject go = new GameObject("Fog Area");
            go.transform.position = position;
            VolumetricFog fog = go.AddComponent<VolumetricFog>();
            fog.isFogArea = true;
            fog.fogAreaCenter = position;
            fog.preset = FOG_PRESET.Custom;
            return fog;
        }

        /// <summary>Destroys every fog area made by CreateFogArea.</summary>
        public static void RemoveAllFogAreas()
        {
            List<GameObject> areas = new List<GameObject>();
            foreach (VolumetricFog fog in FindObjectsOfType<VolumetricFog>())
                if (fog.isFogArea)
                    areas.Add(fog.gameObject);
            foreach (GameObject area in areas)
                Destroy(area);
        }

        void OnDestroy()
        {
            if (s_Instance == this)
                s_Instance = null;
        }
    }

    /// <summary>The fog's post-transparency pass component on the camera; the scripts only enable it.</summary>
    public class VolumetricFogPosT : MonoBehaviour
    {
    }
}
