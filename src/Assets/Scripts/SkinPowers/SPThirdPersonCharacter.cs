using UnityEngine;

namespace UnityStandardAssets.Characters.ThirdPerson
{
    // The single-player characters' body (SPIMS, the SP granny and demon AIs): the same movement as the
    // multiplayer MyThirdPersonCharacter. SPGrannySprintScript speeds it up through m_AnimSpeedMultiplier.
    public class SPThirdPersonCharacter : MyThirdPersonCharacter
    {
    }
}
