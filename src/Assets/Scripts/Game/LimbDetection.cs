/*
 * On the local player only, counts limbCheckCD down each frame and, once it reaches zero, scans
 * the PuppetMaster's muscles while the BehaviourPuppet is in its Puppet state. The first muscle
 * whose ragdoll part lies more than maxLimbDistance from its animation target is reported through
 * ItemManagerScript.CallLimbDetectionFunction, and the countdown is set to two seconds.
 * CallSpecificFunction carries out the resets for a player looked up by ID.
 */
using RootMotion.Dynamics;
using UnityEngine;

// Puts back the ragdoll limbs that got stuck far from the animated body.
// limbCheckCD is set by the scripts that throw the puppet around on purpose (kicks, grabs, hits, falls) so those are left alone.
public class LimbDetection : MonoBehaviour
{
    public float limbCheckCD;
    public float maxLimbDistance = 2;

    ItemManagerScript IMS;

    void Start()
    {
        IMS = GetComponent<ItemManagerScript>();
    }

    void Update()
    {
        if (!IMS.isLocalPlayer)
            return;

        // The countdown is never clamped, so once it reaches zero a check runs every frame until a
        // stretched limb sets it back to 2.
        limbCheckCD -= Time.deltaTime;
        if (limbCheckCD <= 0)
        {
            CheckLimbDistance();
        }
    }

    void CheckLimbDistance()
    {
        if (IMS.Puppet.state != BehaviourPuppet.State.Puppet)
            return;

        foreach (Muscle m in IMS.PM.muscles)
        {
            float distance = Vector3.Distance(m.target.position, m.transform.position);
            if (distance > maxLimbDistance)
            {
                limbCheckCD = 2;
                // Stretched hips ask for a whole-body reset; any other muscle asks for its own
                // reset only.
                if (m.name == "hips")
                {
                    IMS.CallLimbDetectionFunction(name, "ResetMuscles", m.name);
                }
                else
                {
                    IMS.CallLimbDetectionFunction(name, "ResetMuscle", m.name);
                }
                // Only the first stretched muscle is reported in each check.
                return;
            }
        }
    }

    public void CallSpecificFunction(string playerID, string parameter, string muscleID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);

        if (parameter == "ResetMuscles")
        {
            // The body is first teleported onto the player's transform, and then every muscle is
            // reset.
            player.PM.Teleport(player.transform.position, player.transform.rotation, true);
            foreach (Muscle m in player.PM.muscles)
            {
                m.Reset();
            }
        }
        else if (parameter == "ResetMuscle")
        {
            foreach (Muscle m in player.PM.muscles)
            {
                // Matched by name, so every muscle with that name is reset.
                if (m.name == muscleID)
                {
                    m.Reset();
                }
            }
        }
    }
}
