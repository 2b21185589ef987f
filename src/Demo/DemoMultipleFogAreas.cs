/*
 * Key presses add fog areas near the camera view: C adds a cloud area from a radius and extra
 * values, B adds a box-sized area, and X removes all fog areas.
 */
using UnityEngine;
using VolumetricFogAndMist;

namespace VolumetricFogAndMist
{
    public class DemoMultipleFogAreas : MonoBehaviour
    {

        void Update()
        {
            // The else-if chain runs at most one action per frame, even if several keys go down
            // together.
            if (Input.GetKeyDown(KeyCode.C))
            {
                CreateCloud();
            }
            else if (Input.GetKeyDown(KeyCode.B))
            {
                CreateBoxFog();
            }
            else if (Input.GetKeyDown(KeyCode.X))
            {
                VolumetricFog.RemoveAllFogAreas();
            }
        }

        void CreateCloud()
        {
            // The point lies 100 units along the camera's forward, jittered up to 50 units in any
            // direction.
            Vector3 pos = Camera.main.transform.position + Camera.main.transform.forward * 100 + Random.insideUnitSphere * 50;
            if (pos.y < 10) pos.y = 10;
            // Because Random.value lies in 0..1, rx falls between 85 and 135.
            float rx = Random.value * 50 + 85;
            VolumetricFog fog = VolumetricFog.CreateFogArea(pos, rx, 16, 1f);
            fog.color = new Color(0.6f, 0.57f, 0.5f, 1f);
        }

        void CreateBoxFog()
        {
            Vector3 pos = Camera.main.transform.position + Camera.main.transform.forward * 100 + Random.insideUnitSphere * 50;
            if (pos.y < 10) pos.y = 10;

            // Width and depth range from 35 to 85 and height from 15 to 25.
            Vector3 size = new Vector3(Random.value * 50 + 35, Random.value * 10 + 15, Random.value * 50 + 35);
            VolumetricFog fog = VolumetricFog.CreateFogArea(pos, size);
            fog.color = new Color(0.6f, 0.57f, 0.5f, 1f);
            fog.noiseScale = 2;
        }
    }
}
