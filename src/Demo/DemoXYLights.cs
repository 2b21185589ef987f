/*
 * Each frame, this moves up to six point lights taken from the fog, steering each light's velocity
 * toward attractionPos so the lights swing around it.
 */
using UnityEngine;
using VolumetricFogAndMist;

namespace VolumetricFogAndMist
{
    public class DemoXYLights : MonoBehaviour
    {

        public Vector3 attractionPos;
        Vector3[] fairyDirections;

        public DemoXYLights()
        {
            attractionPos = new Vector3(0, 0, -1);
            // Velocities start at zero, so the lights begin still and then accelerate.
            fairyDirections = new Vector3[6];
        }

        void Update()
        {
            for (int k = 0; k < 6; k++)
            {
                // Null lights are skipped and their velocity slot stays unchanged.
                Light light = VolumetricFog.instance.GetPointLight(k);
                if (light != null)
                {
                    // Velocity is applied before steering, so each light overshoots the target and
                    // keeps oscillating.
                    light.transform.position += fairyDirections[k];
                    Vector3 pos = light.transform.position;
                    if (pos.x > attractionPos.x)
                    {
                        fairyDirections[k].x -= 0.01f;
                    }
                    else
                    {
                        fairyDirections[k].x += 0.01f;
                    }
                    if (pos.y > attractionPos.y)
                    {
                        fairyDirections[k].y -= 0.01f;
                    }
                    else
                    {
                        fairyDirections[k].y += 0.01f;
                    }
                    // Z aims one unit below attractionPos.z (−2 by default) with a pull 100 times
                    // weaker than on x and y.
                    if (pos.z > attractionPos.z - 1)
                    {
                        fairyDirections[k].z -= 0.0001f;
                    }
                    else
                    {
                        fairyDirections[k].z += 0.0001f;
                    }
                }
            }

        }
    }
}
