/*
 * Lets the local toddler player punch a nearby unconscious Granny and has the resulting effects
 * replayed across the network. Each frame, Update finds and caches the closest Granny, her head
 * joint and her BehaviourPuppet. It then gates the punch on the toddler's own puppet state, a
 * running punch, a cooldown, and range and line-of-sight checks. The CanPunch flag ties these
 * checks together, and every write to it also toggles the prompt text. Pressing E hardens the
 * toddler's own puppet, teleports it beside the head, starts a 10-second cooldown and sends a
 * concussion through a Command to a ClientRpc. It then runs a timed Invoke chain that ends the
 * animation and later restores ragdoll resistance.
 */
using UnityEngine;
using UnityEngine.Networking;
using RootMotion.Dynamics;


public class ToddlerPunchScript : NetworkBehaviour
{
    public LayerMask HeadLayerMask;
    Camera cam;
    bool isPunching;
    public UnityEngine.UI.Text interactText;

    GameObject granny;
    GameObject grannysHead;
    BehaviourPuppet grannysPuppet;
    Animator animator;

    float punchingDuration;
    float punchingCoolDownTimer;

    AudioSource audioSource;
    public AudioClip toddlerPunchingAudioClip;

    ItemManagerScript IMS;
    BehaviourPuppet puppet;

    bool canPunch;

    /// <summary>
    /// Update writes this several times per frame, so the last assignment decides whether the
    /// prompt stays visible.
    /// </summary>
    public bool CanPunch
    {
        get
        {
            return canPunch;
        }
        set
        {
            canPunch = value;

            if (canPunch)
            {
                EnableText();
            }
            else
            {
                DisableText();
            }
        }
    }

    public float punchingRange;

    //When an event is called during the punching animation:
    public void PlayToddlersPunchingAudioClip()
    {
        audioSource.PlayOneShot(toddlerPunchingAudioClip);
    }
    public void DealDamage()
    {
        // The damage goes to whichever Granny is closest at call time, while the name passed along
        // comes from the cached granny.
        HealthScript hs = GameManager.FindClosestPlayerByTag(transform.position, "Granny").GetComponent<HealthScript>();
        hs.TakeDamage(0.4f, granny.name);
    }




    void Start()
    {
        punchingDuration = 3f;

        animator = GetComponent<Animator>();

        audioSource = GetComponent<AudioSource>();

        IMS = GetComponent<ItemManagerScript>();

        cam = IMS.cam;
    }

    void Update()
    {
        // Only the owning client reads input and drives the punch; other copies skip the rest.
        if (!isLocalPlayer) return;

        if(FindGranny() == null)
        {
            CanPunch = false;
            return;
        }

        // While the toddler's own puppet is unpinned, nothing else runs this frame; when it is
        // pinned, CanPunch is set true there, and the branches below overwrite it.
        if (CheckIftheToddlerIsUnpinned()) { return; }

        if (isPunching)
        {
            RotateTowardsGrannysHead();
            CanPunch = false;
        }
        else if (punchingCoolDownTimer > 0.1f)
        {
            // After a punch sets 10, this counts down until it is 0.1 or below, which takes
            // roughly 9.9 seconds.
            punchingCoolDownTimer -= Time.deltaTime;
            CanPunch = false;
        }
        else
        {
            IsGrannyIsWithinPunchingDistance();

            if (CanPunch)
            {
                if (Input.GetKeyUp(KeyCode.E))
                {
                    ItemManagerScript IMS = GetComponent<ItemManagerScript>();
                    // The same resistance and boost are applied on every client later, through
                    // SetPuppetMasterMode(true).
                    IMS.Puppet.collisionResistance = new Weight(200f);
                    IMS.Puppet.Boost(1000f, 1000f);

                    TeleportToGrannysHead();
                    punchingCoolDownTimer = 10f;
                    IncreaseGrannysKnockOutTimer();
                    PlayPunchingAnimation();
                }
            }
        }

    }

    bool CheckIftheToddlerIsUnpinned()
    {
        if(puppet == null)
        {
            // If several behaviours carry a BehaviourPuppet, the last one wins; the result is
            // cached for later frames.
            foreach (BehaviourBase BB in IMS.PM.behaviours)
            {
                if (BB.GetComponent<BehaviourPuppet>())
                {
                    puppet = BB.GetComponent<BehaviourPuppet>();
                }
            }
        }

        

        if(puppet.state == BehaviourPuppet.State.Unpinned)
        {
            CanPunch = false;
            return true;
        }
        else
        {
            CanPunch = true;
            return false;
        }
    }

    void RotateTowardsGrannysHead()
    {
        //Rotating towards the head of granny:

        Vector3 targetDir = grannysHead.transform.position - transform.position;

        Quaternion lookRot = Quaternion.LookRotation(targetDir, Vector3.up);
        // The factor is deltaTime * 5, for example about 0.083 at 60 fps, so each frame closes
        // roughly 8% of the remaining angle.
        transform.rotation = Quaternion.Lerp(transform.rotation, lookRot, Time.deltaTime * 5);
       
        // Zeroing pitch and roll leaves only a turn about the vertical axis.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    bool IsGrannyNotBehindSomething()
    {
        RaycastHit hit;
        Vector3 targetDir = grannysHead.transform.position - transform.position;

        // The ray reaches only 5 units, so a punchingRange above 5 is effectively capped there.
        if (Physics.Raycast(transform.position, targetDir, out hit, 5f, HeadLayerMask))
        {
            // Only a first hit on a Granny's head collider counts; anything in between blocks the
            // punch.
            if (hit.collider.tag == "Granny" && hit.collider.name == "head")
            {
                CanPunch = true;
            }
            else
            {
                CanPunch = false;
            }
        }
        else
        {
            CanPunch = false;
        }

        return CanPunch;
    }



    bool IsGrannyIsWithinPunchingDistance()
    {
        // While the camera is still missing, it is fetched and the check fails for this frame.
        if(cam == null)
        {
            cam = GetComponent<ItemManagerScript>().cam;
            return false;
        }

        float dist = Vector3.Distance(grannysHead.transform.position, transform.position);

        // The && chain short-circuits, so the raycast runs only once Granny is unpinned, and
        // distance is compared last.
        if(CheckIfGrannyIsUnconscious() && IsGrannyNotBehindSomething() && dist < punchingRange)
        {
            CanPunch = true;
        }
        else
        {
            CanPunch = false;
        }

        return CanPunch;
    }

    GameObject FindGranny()
    {
        // The lookup happens once; afterwards the cached Granny is returned even if another one
        // comes closer.
        if(granny == null)
        {
            ItemManagerScript closestGranny = GameManager.FindClosestPlayerByTag(transform.position, "Granny");
            if (closestGranny == null) { return null; }
            granny = closestGranny.gameObject;

            foreach (Muscle M in granny.GetComponent<ItemManagerScript>().PM.muscles)
            {
                if (M.name == "head")
                {
                    grannysHead = M.joint.gameObject;
                }
            }

            foreach (BehaviourBase BB in granny.GetComponent<ItemManagerScript>().PM.behaviours)
            {
                if (BB.GetComponent<BehaviourPuppet>())
                {
                    grannysPuppet = BB.GetComponent<BehaviourPuppet>();
                }
            }

            return granny;
        }
        else
        {
            return granny;
        }


    }

    bool CheckIfGrannyIsUnconscious()
    {
        if (grannysPuppet.state == BehaviourPuppet.State.Unpinned)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void EnableText()
    {
        interactText.gameObject.SetActive(true);
    }

    void DisableText()
    {
        interactText.gameObject.SetActive(false);
    }

    void TeleportToGrannysHead()
    {
        float dist = Vector3.Distance(transform.position, grannysHead.transform.position);

        // Takes the head's x and z but keeps the toddler's own height.
        Vector3 destination = new Vector3( grannysHead.transform.position.x, this.transform.position.y, grannysHead.transform.position.z);

        IMS.PM.Teleport(destination, Quaternion.identity, true);
    }

    void IncreaseGrannysKnockOutTimer()
    {
        CmdSyncKnockOutTimer(4f);
    }




    [Command]
    void CmdSyncKnockOutTimer(float value)
    {
        // A Command runs on the server, which relays the value to every client through the
        // ClientRpc.
        RpcSyncKnockOutTimer(value);
    }


    [ClientRpc]
    void RpcSyncKnockOutTimer(float value)
    {
        // Each client resolves the target as the Granny closest to this toddler and concusses her
        // with the given value, which IncreaseGrannysKnockOutTimer sets to 4.
        ConsciousScript cs = GameManager.FindClosestPlayerByTag(transform.position, "Granny").GetComponent<ConsciousScript>();
        cs.OnConcussed(value);
    }

    void DisableToddlersGrabScript()
    {
        CmdSetToddlersGrabScript(false);
    }

    [Command]
    void CmdSetToddlersGrabScript(bool value)
    {
        RpcSetToddlersGrabScript(value);
    }


    [ClientRpc]
    void RpcSetToddlersGrabScript(bool value)
    {
        ItemManagerScript IMS = GetComponent<ItemManagerScript>();
    }

    void PlayPunchingAnimation()
    {
        isPunching = true;
        animator.SetBool("PunchBool", true);
        IMS.ResetThrowing();
        IMS.enabled = false;
        // After punchingDuration (3 s), ResetAnimator ends the punch and re-enables IMS, and 2 s
        // later DelayKinematicMode lowers the resistance, so the high resistance lasts about 5 s
        // in total.
        Invoke("ResetAnimator", punchingDuration);
        SetPuppetMasterMode(true);
    }

    void ResetAnimator()
    {
        isPunching = false;
        animator.SetBool("PunchBool", false);
        IMS.enabled = true;
        Invoke("DelayKinematicMode", 2f);
    }

    void DelayKinematicMode()
    {
        SetPuppetMasterMode(false);
    }

    void SetPuppetMasterMode(bool isKinematic)
    {
        CmdSetRagDollResistance(isKinematic);
    }

    [Command]
    void CmdSetRagDollResistance(bool isKinematic)
    {
        RpcSetRagDollResistance(isKinematic);
    }

    [ClientRpc]
    void RpcSetRagDollResistance(bool isKinematic)
    {
        ItemManagerScript IMS = GetComponent<ItemManagerScript>();

        // True sets resistance to 200 and boosts by 1000; false restores resistance to 15.
        if (isKinematic)
        {
            IMS.Puppet.collisionResistance = new Weight(200f);
            IMS.Puppet.Boost(1000f, 1000f);
        }
        else
        {
            IMS.Puppet.collisionResistance = new Weight(15f);
        }
    }

    private void UNetVersion()
    {
    }
}
