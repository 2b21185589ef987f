/*
 * On F, this sets the singleton fog's baseline height to zero and moves it to the next preset in a
 * fixed cycle. On T, it toggles the fog component. Every frame, it writes the current preset name
 * into the UI Text found under Status. Start also makes an Elephant object cast shadows if one
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;
using VolumetricFogAndMist;

namespace VolumetricFogAndMist
{

    public class DemoWalk : MonoBehaviour
    {

        /// <summary>
        /// Assigned once in Start and written every frame in Update with no null check.
        /// </summary>
        Text status;

        void Start()
        {
            GameObject elephant = GameObject.Find("Elephant");
            // The Elephant lookup is optional, but the Status lookup below is not null-checked.
            if (elephant != null)
            {
                elephant.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            }
            status = GameObject.Find("Status").GetComponent<Text>();
        }

        void Update()
        {
            VolumetricFog fog = VolumetricFog.instance;
            // If F and T go down on the same frame, only the preset cycles.
            if (Input.GetKeyDown(KeyCode.F))
            {
                fog.baselineHeight = 0;   // sink the fog
                // Clear and Custom both enter the cycle at Mist, and SandStorm2 wraps back to
                // Mist, so the cycle never returns to Clear or Custom. A preset not listed keeps
                // its value, though the baseline has already been reset.
                switch (fog.preset)
                {
                    case FOG_PRESET.Clear:
                    case FOG_PRESET.Custom:
                        fog.preset = FOG_PRESET.Mist;
                        break;

                    case FOG_PRESET.Mist:
                        fog.preset = FOG_PRESET.WindyMist;
                        break;

                    case FOG_PRESET.WindyMist:
                        fog.preset = FOG_PRESET.GroundFog;
                        break;

                    case FOG_PRESET.GroundFog:
                        fog.preset = FOG_PRESET.FrostedGround;
                        break;

                    case FOG_PRESET.FrostedGround:
                        fog.preset = FOG_PRESET.FoggyLake;
                        break;

                    case FOG_PRESET.FoggyLake:
                        fog.preset = FOG_PRESET.Fog;
                        break;

                    case FOG_PRESET.Fog:
                        fog.preset = FOG_PRESET.HeavyFog;
                        break;

                    case FOG_PRESET.HeavyFog:
                        fog.preset = FOG_PRESET.LowClouds;
                        break;

                    case FOG_PRESET.LowClouds:
                        fog.preset = FOG_PRESET.SeaClouds;
                        break;

                    case FOG_PRESET.SeaClouds:
                        fog.preset = FOG_PRESET.Smoke;
                        break;

                    case FOG_PRESET.Smoke:
                        fog.preset = FOG_PRESET.ToxicSwamp;
                        break;

                    case FOG_PRESET.ToxicSwamp:
                        fog.preset = FOG_PRESET.SandStorm1;
                        break;

                    case FOG_PRESET.SandStorm1:
                        fog.preset = FOG_PRESET.SandStorm2;
                        break;

                    case FOG_PRESET.SandStorm2:
                        fog.preset = FOG_PRESET.Mist;
                        break;
                }
            }
            else if (Input.GetKeyDown(KeyCode.T))
            {
                fog.enabled = !fog.enabled;
            }

            // This runs on every frame, key press or not, and reads the instance again rather than
            // the local fog.
            status.text = "Current fog preset: " + VolumetricFog.instance.GetCurrentPresetName();
        }

    }
}
