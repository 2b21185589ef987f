using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    // Drives SPThirdPersonCharacter: the single-player toddler from the keys, relative to its camera (SPIMS.cam);
    // the AI characters (SPGrannyAI, GrannyFollowAI, SPDemonAI) through autoWalk, v and DemonJump.
    // SPEscapeMenu pauses the game with Time.timeScale, so nothing blocks the keys here.
    [RequireComponent(typeof(SPThirdPersonCharacter))]
    public class SPThirdPersonUserControl : MyThirdPersonUserControl
    {
        protected override Transform PlayerCamera()
        {
            SPIMS ims = GetComponent<SPIMS>();
            if (ims != null && ims.cam != null)
            {
                return ims.cam.transform;
            }
            return Camera.main != null ? Camera.main.transform : null;
        }

        protected override bool IsInputBlocked()
        {
            return false;
        }
    }
}
