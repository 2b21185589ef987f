/*
 * Runs sprinting for the local player. Each frame, while the cooldown is still counting down,
 * sprinting is held off. Once it reaches zero, holding the sprint key sprints if the puppet is not
 * unpinned, the character is moving forward without kicking, and energy is above 1. Sprinting
 * drives the animator's "Sprint" and "SprintMultiplyer" floats and drains energy. Any frame that
 * does not sprint sets IsSprinting to false, which eases the animator back through ResetSprint,
 * and running out of energy restarts a five-second cooldown.
 */
using UnityEngine;
using UnityEngine.Networking;
using RootMotion.Dynamics;

public class GrannySprintScript : NetworkBehaviour
{
    Animator animator;
    MyThirdPersonCharacter TPC;
    ItemManagerScript IMS;
    BehaviourPuppet puppet;

    /// <summary>
    /// Seconds left before sprinting is allowed. It starts at 5, so sprint is unavailable for the
    /// first five seconds, and GrannyHasEnoughEnergy sets it back to 5 when energy runs out.
    /// </summary>
    public float sprintCD = 5.0f;

    [SerializeField]
    float sprintEnergyCost = default, sprintSpeed = default;
    bool isSprinting = default;

    public bool IsSprinting
    {
        get
        {
            return isSprinting;
        }
        // Every false assignment calls ResetSprint, so each non-sprinting frame keeps damping
        // "Sprint" toward 0 and holds the multiplier at 1.
        private set
        {
            isSprinting = value;

            if (!isSprinting)
            {
                ResetSprint();
            }
        }
    }

    void Start()
    {
        GetReferences();
        // Must run after GetReferences because it reads IMS.PM.
        GetPuppetReference();
    }

    public void IncreaseSprintingSpeed(float speed)
    {
        sprintSpeed = speed;
    }

    void GetReferences()
    {
        IMS = GetComponent<ItemManagerScript>();
        TPC = GetComponent<MyThirdPersonCharacter>();
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// The last behaviour named "Puppet" wins. If none matches, puppet stays null, and
    /// GrannyIsStanding needs it.
    /// </summary>
    void GetPuppetReference()
    {
        foreach (BehaviourBase behaviour in IMS.PM.behaviours)
        {
            if (behaviour.name == "Puppet")
            {
                puppet = behaviour.GetComponent<BehaviourPuppet>();
            }
        }
    }

    // Update is for inputs
    void Update()
    {
        // Only the owning client reads input and drives its animator here.
        if (!isLocalPlayer) return;

        if (sprintCD > 0)
        {
            // At 60 fps, 5 seconds takes about 300 frames to reach zero.
            sprintCD -= Time.deltaTime;
            IsSprinting = false;
        }
        else if (Input.GetKey(KeyBindings.SprintKey))
        {
            if (GrannyIsStanding())
            {
                if (CheckIfGrannyIsMoving())
                {
                    if (GrannyHasEnoughEnergy())
                    {
                        Sprint();
                    }
                    else
                    {
                        IsSprinting = false;
                    }
                }
                else
                {
                    IsSprinting = false;
                }
            }
            else
            {
                IsSprinting = false;
            }
        }
        else
        {
            IsSprinting = false;
        }

    }

    bool GrannyIsStanding()
    {
        // Any puppet state other than Unpinned counts as standing.
        if (puppet.state != BehaviourPuppet.State.Unpinned)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    bool CheckIfGrannyIsMoving()
    {
        // While the kick animation plays on layer 0, the character never counts as moving, so
        // kicking cancels sprint.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation"))
        {
            return false;
        }
        else if (TPC.m_ForwardAmount > 0.1f)
        {
            return true;
        }
        return false;
    }

    bool GrannyHasEnoughEnergy()
    {
        if (IMS.energy > 1)
        {
            return true;
        }
        sprintCD = 5.0f;
        return false;
    }

    void Sprint()
    {
        IsSprinting = true;
        RemoveEnergy();
        // Damp time 0.1 eases the value toward 1 over several frames rather than snapping.
        animator.SetFloat("Sprint", 1, 0.1f, Time.deltaTime);
        animator.SetFloat("SprintMultiplyer", sprintSpeed);
    }

    void RemoveEnergy()
    {
        // Cost is per second, doubled. For example, a cost of 10 at 60 fps removes about 0.33 per
        // frame, or 20 per second.
        IMS.energy = IMS.energy - sprintEnergyCost * Time.deltaTime * 2;
        IMS.UpdateEnergyBar();
    }

    public void ResetSprint()
    {
        animator.SetFloat("Sprint", 0, 0.1f, Time.deltaTime);
        animator.SetFloat("SprintMultiplyer", 1);
    }

    #region RPCs
    /// <summary>
    /// Runs on the server and relays the speed to every client's copy through the ClientRpc below.
    /// </summary>
    [Command]
    public void CmdSetAnimatorspeed(float speed)
    {
        RpcSetAnimatorspeed(speed);
    }

    [ClientRpc]
    public void RpcSetAnimatorspeed(float speed)
    {
        animator.SetFloat("SprintMultiplyer", speed);
    }
    #endregion
}
