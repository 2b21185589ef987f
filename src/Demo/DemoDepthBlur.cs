/*
 * At start, makes the object named Elephant cast shadows, then toggles the singleton fog's blur
 * with the T key.
 */
using UnityEngine;
using VolumetricFogAndMist;

namespace VolumetricFogAndMist
{

    public class DemoDepthBlur : MonoBehaviour
    {

        void Start()
        {
            GameObject elephant = GameObject.Find("Elephant");
            elephant.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }

        void Update()
        {
            VolumetricFog fog = VolumetricFog.instance;
            if (Input.GetKeyDown(KeyCode.T))
            {
                // GetKeyDown fires once per press, so holding T does not flicker the blur.
                fog.fogBlur = !fog.fogBlur;
            }
        }

    }
}
