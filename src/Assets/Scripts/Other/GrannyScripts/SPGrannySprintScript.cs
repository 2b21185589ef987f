/*
 * Drives the granny's AI sprint. While an outside caller keeps AISprint set and she is upright,
 * walking forward and not kicking, it raises the animation speed multiplier from her health and
 * drains energy each frame. Any failed condition resets speed to 1.5 and clears the request.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;

public class SPGrannySprintScript : MonoBehaviour
{
    private Animator animator;
    private SPThirdPersonCharacter TPC;
    private SPIMS IMS;
    private BehaviourPuppet puppet;

    [SerializeField]
    private float sprintSpeed;

    [SerializeField]
    private float sprintEnergyCost;

    public bool AISprint;

    [SerializeField]
    private float sprintCD = 5f;

    // Start is called before the first frame update
    void Start()
    {
        GetReferences();
        GetPuppetReference();
    }

    private void GetReferences()
    {
        IMS = GetComponent<SPIMS>();
        TPC = GetComponent<SPThirdPersonCharacter>();
        animator = GetComponent<Animator>();
    }

    private void GetPuppetReference()
    {
        foreach(BehaviourBase behaviour in IMS.PM.behaviours)
        {
            if(behaviour.name == "Puppet")
            {
                puppet = behaviour.GetComponent<BehaviourPuppet>();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(sprintCD > 0)
        {
            sprintCD -= Time.deltaTime;
            return;
        }

        if(!AISprint)
        {
            ResetSprint();
            return;
        }

        if(!GrannyIsStanding() || !CheckIfGrannyIsMoving())
        {
            ResetSprint();
            return;
        }

        if (GrannyHasEnoughEnergy())
        {
            Sprint();
            RemoveEnergy();
        }
        else
        {
            ResetSprint();
        }
    }

    private bool GrannyIsStanding()
    {
        // Any puppet state other than Unpinned, such as getting up, counts as standing.
        return !(puppet.state == BehaviourPuppet.State.Unpinned);
    }

    private bool CheckIfGrannyIsMoving()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation"))
        {
            return false;
        }

        return TPC.m_ForwardAmount > 0.1f;
    }

    private bool GrannyHasEnoughEnergy()
    {
        if (IMS.energy > 1)
        {
            return true;
        }
        else
        {
            sprintCD = 5f;
            return false;
        }
    }

    private void Sprint()
    {
        // Speed scales with health: 100 health gives 2.0 and 50 gives 1.0. The animator's own
        // speed is changed only while the multiplier still holds the reset value 1.5, which is the
        // first sprinting frame.
        sprintSpeed = GetComponent<SPHealthScript>().health * 0.02f;

        if (TPC.m_AnimSpeedMultiplier == 1.5f)
        {
            TPC.m_AnimSpeedMultiplier = sprintSpeed;

            animator.speed = sprintSpeed;
        }

        TPC.m_AnimSpeedMultiplier = sprintSpeed;
    }

    private void RemoveEnergy()
    {
        // Drains at half the cost per second, so a cost of 10 removes 5 energy for each second of
        // sprinting.
        IMS.energy -= sprintEnergyCost * Time.deltaTime * .5f;
        IMS.UpdateEnergyBar();
    }

    private void ResetSprint()
    {
        TPC.m_AnimSpeedMultiplier = 1.5f;
        animator.speed = 1.5f;
        AISprint = false;
    }
}
