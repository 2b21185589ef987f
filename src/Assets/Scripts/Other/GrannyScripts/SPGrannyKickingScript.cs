/*
 * Lets the granny kick the toddler. Each frame it counts down a cooldown, checks that she is
 * upright in the grounded locomotion state, caches the toddler, and sets CanKick when the toddler
 * is visible, near, in front of her and she has the energy. A kick starts only when AIKick is also
 * set. It then locks her movement, turns and re-frames the toddler, makes her puppet kinematic,
 * triggers the animation and pays the cost, and timed Invoke calls undo each step.
 * AddKickingForceToToddler launches the toddler's ragdoll.
 */
using RootMotion;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SPGrannyKickingScript : MonoBehaviour
{
    public LayerMask kickingLayerMask;
    private SPIMS IMS;
    private SPIMS toddler;
    private Transform toddlerHips;
    public Animator animator;
    public Text canKickPopUpText;
    public Text notEnoughEnergyText;
    public float kickingEnergyCost;
    /// <summary>
    /// Seconds left before checks resume. Update subtracts frame time and skips everything else
    /// while this is positive, and each kick sets it back to 7.
    /// </summary>
    public float kickingCD;
    /// <summary>
    /// Request flag set from outside. Update clears it only when a kick actually starts, so a
    /// request stays pending until the kick conditions hold.
    /// </summary>
    public bool AIKick;

    private bool canKick;

    public bool CanKick
    {
        get { return canKick;}

        set
        {
            canKick = value;
        }
    }

    private void EnableKickText()
    {
        canKickPopUpText.gameObject.SetActive(true);
    }

    private void DisableKickText()
    {
        canKickPopUpText.gameObject.SetActive(false);
    }

    public float kickingPower;

    public UnityEvent OnKickingAnimFinished;

    /// <summary>
    /// Unpins the toddler's behaviour named "Puppet" so it ragdolls, then sets its hips muscle
    /// velocity to the granny's forward times kickingPower plus 50 upward. With forward (0,0,1) and
    /// kickingPower 20 that gives (0,50,20).
    /// </summary>
    public void AddKickingForceToToddler()
    {
        Vector3 grannyForwardDir = transform.forward;

        GameObject player = SPGameManager.FindPlayerWithTag("Toddler");
        SPIMS toddlerIMS = player.GetComponent<SPIMS>();

        toddlerIMS.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();

        foreach (BehaviourBase behaviour in toddlerIMS.PM.behaviours)
        {
            if (behaviour.name == "Puppet")
            {
                behaviour.GetComponent<BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);
            }
        }

        foreach (Muscle m in toddlerIMS.PM.muscles)
        {
            if (m.name == "hips")
            {
                m.rigidbody.velocity = (grannyForwardDir * kickingPower) + new Vector3(0, 50, 0);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        IMS = GetComponent<SPIMS>();
    }

    // Update is called once per frame
    void Update()
    {
        if (kickingCD > 0)
        {
            kickingCD -= Time.deltaTime;
            return;
        }

        // Leaving the upright grounded state clears CanKick, and the toddler checks below are
        // skipped for this frame.
        if (!CheckIfGrannyIsStanding() || !animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
        {
            if (CanKick)
            {
                CanKick = false;
            }

            return;
        }

        if (CheckIfAToddlerIsInTheCurrentGame())
        {
            CheckIfToddlerIsCloseEnoughToBeKicked();
            if(canKick)
            {
                if(AIKick)
                {
                    AIKick = false;
                    CanKick = false;
                    kickingCD = 7f;
                    // The order matters here: the toddler copies the granny's rotation before
                    // PlayKickingAnimation turns her toward it. Timers restore the toddler's
                    // camera after 0.85 s and the granny's movement after 1 s. After 2 s they
                    // restore her physics mode and the toddler's movement.
                    RestricGrannysMovement();
                    RotateToddlerToGranny();
                    PlayKickingAnimation();
                    RemoveEnergy();
                    Invoke("ResetToddlersCameraControl", 2);
                }
            }    
        }
    }

    private void RestricGrannysMovement()
    {
        IMS.CanCharacterMove(false);
        // Cancelling first keeps a single pending reset, so a repeated restriction extends the
        // lock to one second from now.
        CancelInvoke("ResetGrannysMovement");
        Invoke("ResetGrannysMovement", 1f);
    }

    private void ResetGrannysMovement()
    {
        IMS.CanCharacterMove(true);
    }

    private bool CheckIfGrannyIsStanding()
    {
        if(IMS.isStanding)
        {
            return IMS.Puppet.state == BehaviourPuppet.State.Puppet;
        }

        return false;
    }

    private void CheckIfGrannyHasEnoughEnergyToKick()
    {
        if(animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation"))
        {
            DisableNotEnoughEnergyText();
            CanKick = false;
            return;
        }

        if (IMS.energy >= kickingEnergyCost)
        {
            CanKick = true;
            DisableNotEnoughEnergyText();
            return;
        }

        CanKick = false;
        EnableNotEnoughEnergyText();
    }

    private void EnableNotEnoughEnergyText()
    {
    }

    private void DisableNotEnoughEnergyText()
    {
    }

    /// <summary>
    /// Returns true only when the toddler was cached on an earlier call. The call that finds and
    /// caches it still returns false, so the distance check starts on the next frame.
    /// </summary>
    private bool CheckIfAToddlerIsInTheCurrentGame()
    {
        if (toddler != null)
        {
            return true;
        }

        SPIMS ims = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        if (ims != null)
        {
            this.toddler = ims;
            this.toddlerHips = this.toddler.PM.transform.Find("hips");
        }

        return false;
    }

    private void CheckIfToddlerIsCloseEnoughToBeKicked()
    {
        float dist = Vector3.Distance(transform.position, toddlerHips.position);

        if(IsToddlerVisible())
        {
            if(dist <= 8f)
            {
                // A non-negative dot product means the toddler's root lies in the half-space in
                // front of the granny, including exactly beside her.
                if(Vector3.Dot(transform.forward, toddler.transform.position - transform.position) >= 0)
                {
                    CheckIfGrannyHasEnoughEnergyToKick();
                    return;
                }
            }
        }

        CanKick = false;
        DisableNotEnoughEnergyText();
    }

    private bool IsToddlerVisible()
    {
        // The ray starts 1 unit above the granny's root, ignores triggers and stops after 5 units.
        // The toddler counts as visible only if a collider tagged Toddler is the first hit within
        // that length.
        Vector3 startRayPos = new Vector3(transform.position.x, transform.position.y + 1, transform.position.z);
        Vector3 rayDir = toddlerHips.position - startRayPos;
        RaycastHit hit;
        if (Physics.Raycast(startRayPos, rayDir, out hit, 5f, kickingLayerMask, QueryTriggerInteraction.Ignore))
        {
            return hit.collider.tag == "Toddler";
        }

        return false;
    }

    /// <summary>
    /// Freezes the toddler and gives it the granny's current facing. It then moves the disabled
    /// camera to the toddler's KickingCameraPosition child for a fixed view of the kick.
    /// </summary>
    private void RotateToddlerToGranny()
    {
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        SPIMS grannyIMS = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();

        toddlerIMS.CanCharacterMove(false);
        Invoke("QuickReset", .85f);
        toddlerIMS.transform.rotation = grannyIMS.transform.rotation;
        CameraController camControl = toddlerIMS.cam.GetComponent<CameraController>();
        camControl.enabled = false;
        camControl.rotateAlways = false;
        camControl.transform.position = toddlerIMS.transform.Find("KickingCameraPosition").position;
        camControl.transform.rotation = toddlerIMS.transform.Find("KickingCameraPosition").rotation;
    }

    private void QuickReset()
    {
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();

        toddlerIMS.cam.GetComponent<CameraController>().enabled = true;
        toddlerIMS.cam.GetComponent<CameraController>().rotateAlways = true;
    }

    private void ResetToddlersCameraControl()
    {
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        toddlerIMS.CanCharacterMove(true);

        toddlerIMS.cam.GetComponent<CameraController>().enabled = true;
        toddlerIMS.cam.GetComponent<CameraController>().rotateAlways = true;
    }

    private void PlayKickingAnimation()
    {
        SetPuppetMasterMode(true);
        RotateTowardsToddler();
        IMS.animator.SetTrigger("KickToddler");
        Invoke("DisableKinematicMode", 2f);
    }

    private void RemoveEnergy()
    {
        // Nothing clamps the result here, but CanKick was only granted with energy at least equal
        // to the cost. So 30 energy with a cost of 20 leaves 10.
        IMS.energy -= kickingEnergyCost;
        IMS.UpdateEnergyBar();
    }

    private void DisableKinematicMode()
    {
        OnKickingAnimFinished.Invoke();
        SetPuppetMasterMode(false);
    }

    private void RotateTowardsToddler()
    {
        Quaternion lookRotation = Quaternion.LookRotation(toddler.transform.position - transform.position, Vector3.up);
        transform.rotation = lookRotation;
        // Keeps only the yaw, so the granny turns toward the toddler without tilting when their
        // heights differ.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    private void SetPuppetMasterMode(bool isKinematic)
    {
        if(isKinematic)
        {
            IMS.PM.mode = PuppetMaster.Mode.Kinematic;
        }
        else
        {
            IMS.PM.mode = PuppetMaster.Mode.Active;
        }
    }
}
