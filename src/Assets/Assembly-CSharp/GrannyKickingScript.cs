/*
 * Lets the local granny player kick or bat-grab the nearest toddler, and replays the result on
 * every client. Update runs only for the local player. It counts down the cooldown and checks
 * standing, range, line of sight, facing and energy, which sets CanKick and the prompt text. A key
 * press stores the two player IDs in toddlerToResetID and grannyToResetID, then starts a chain of
 * commands, RPCs and timed Invoke calls. Each step sends a Cmd to the server, which relays an Rpc
 * that looks the players up by name on every copy. Later steps and delayed resets read the stored
 * IDs and the cached grabbingHand.
 */
using UnityEngine;
using RootMotion.Dynamics;
using RootMotion;
using UnityEngine.UI;
using UnityEngine.Networking;
using RootMotion.Demos;

/// <summary>
/// One instance runs on each client's copy of a granny. Input, cooldown and proximity logic run
/// only where isLocalPlayer is true, while ClientRpc bodies run on every copy.
/// </summary>
public class GrannyKickingScript : NetworkBehaviour
{
    [SerializeField]
    public AudioClip batSwingAudioClip;
    [SerializeField]
    public LayerMask kickingLayerMask;
    [SerializeField]
    public LayerMask battingLayerMask;
    private ItemManagerScript IMS;
    /// <summary>
    /// Nearest toddler, cached by CheckIfAToddlerIsInTheCurrentGame. The RPC methods declare a
    /// local with the same name, so they never read or change this cache.
    /// </summary>
    private ItemManagerScript toddler;
    /// <summary>
    /// Hip ragdoll transform of the cached toddler. It is refreshed only when the closest toddler
    /// changes, and the distance and ray checks measure to it.
    /// </summary>
    private Transform toddlerHips;
    [SerializeField]
    public Animator animator;

    /// <summary>
    /// Is granny holding a toddler?
    /// </summary>
    public bool IsHoldingToddler
    {
        get
        {
            // grabbingHand is only assigned in RpcGrabToddlerWithBat, so this stays false on a
            // copy until a bat grab has run there.
            if (grabbingHand != null && grabbingHand.grabbedObject != null)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Is granny holding a bat?
    /// </summary>
    public bool IsHoldingBat
    {
        get
        {
            // IMS is assigned in Start, so reading this earlier throws. EnableKickText and
            // PlayKickingAnimation both depend on it.
            if (IMS.equippedItem != null &&
                IMS.equippedItem.Tr.GetComponent<BaseBallBat>() != null)
            {
                return true;
            }
            return false;
        }
    }

    [SerializeField]
    public Text canKickPopUpText;

    [SerializeField]
    public Text notEnoughEnergyText;

    #region Energy
    [SerializeField]
    float kickingEnergyCost;
    #endregion Energy

    #region Cooldown
    /// <summary>
    /// Seconds left before the checks in Update run again. The local player counts it down each
    /// frame. A kick, a bat swing or ResetSwing sets it back to 7, whatever the serialized start
    /// value was.
    /// </summary>
    [SerializeField]
    float kickingCD;
    #endregion Cooldown

    #region BatGrabbing
    [SerializeField]
    Transform grannysHandTr;

    /// <summary>
    /// Grab component under the granny's forearm_L muscle. RpcGrabToddlerWithBat finds it, and
    /// ResetSwing and RpcAddSwingForce reuse it.
    /// </summary>
    RootMotion.Demos.Grab grabbingHand;

    /// <summary>
    /// Seconds after a bat grab before ResetSwing drops the toddler.
    /// </summary>
    [SerializeField]
    float batGrabDurationBeforeDropping;
    #endregion BatGrabbing

    #region KickingData
    /// <summary>
    /// Network names of the players in the current kick or grab. Update sets them and the RPCs
    /// overwrite them, so delayed calls such as QuickReset, GrabToddlerWithBat and
    /// RpcResetToddlersCameraControl can find the same players later.
    /// </summary>
    string toddlerToResetID;
    string grannyToResetID;
    #endregion KickingData

    private bool canKick;
    public bool CanKick
    {
        get { return canKick; }
        // Every assignment passes through here, so the popup always follows the final value.
        // Holding a toddler forces false whatever was requested: assigning true while grabbing
        // leaves canKick false and hides the text.
        set
        {
            canKick = value;

            if (IsHoldingToddler)
            {
                canKick = false;
            }

            if (canKick)
            {
                EnableKickText();
            }
            else
            {
                DisableKickText();
            }
        }
    }

    void EnableKickText()
    {
        // The same key starts a bat grab instead of a kick when a bat is equipped, so the prompt
        // text switches to match.
        if (IsHoldingBat)
        {
            canKickPopUpText.text = TextManager.GrabbingText;
        }
        else
        {
            canKickPopUpText.text = TextManager.KickingText;
        }

        canKickPopUpText.gameObject.SetActive(true);
    }

    void DisableKickText()
    {
        canKickPopUpText.gameObject.SetActive(false);
    }

    public void GrabToddlerWithBat()
    {
        // Only the owning client sends the command, using the IDs Update stored when the key was
        // pressed.
        if (isLocalPlayer)
        {
            CallCmdGrabToddlerWithBat(grannyToResetID, toddlerToResetID);
        }
    }

    /// <summary>
    /// Instead of granny kicking the toddler with the foot she will grab it with the bat. This could have some use in strategies.
    /// </summary>
    [Command]
    void CmdGrabToddlerWithBat(string grannyThatIsGrabbing, string toddlerToGrab)
    {
        // Relays the two IDs unchanged to every client.
        CallRpcGrabToddlerWithBat(grannyThatIsGrabbing, toddlerToGrab);
    }

    [ClientRpc]
    void RpcGrabToddlerWithBat(string grannyThatIsGrabbing, string toddlerToGrab)
    {
        // Stored on every copy so that ResetSwing and the later swing RPC refer to the same pair.
        grannyToResetID = grannyThatIsGrabbing;
        toddlerToResetID = toddlerToGrab;

        // Puts the animator back to normal speed and the sprint on a 5 second cooldown. The sprint
        // script itself is disabled below and re-enabled in RpcAddSwingForce.
        GetComponent<Animator>().speed = 1f;
        GetComponent<Animator>().SetFloat("AnimationSpeed", 1f);
        GetComponent<GrannySprintScript>().sprintCD = 5f;
        GetComponent<GrannySprintScript>().ResetSprint();

        var toddler = GameManager.FindPlayerByID(toddlerToGrab);
        var granny = GameManager.FindPlayerByID(grannyThatIsGrabbing);

        toddler.GetComponent<AudioController>().PlayTakeDamageAudioClip();

        // Both players skip limb checks for 4 seconds while attached.
        toddler.GetComponent<LimbDetection>().limbCheckCD = 4f;
        granny.GetComponent<LimbDetection>().limbCheckCD = 4f;

        // Raises solver iterations for both puppets during the grab; RpcAddSwingForce sets both
        // back to 12.
        granny.PM.solverIterationCount = 100;

        // Requires a muscle named forearm_L with a Grab child. If none exists, grabbingHand keeps
        // its earlier value, which is null on the first grab, and setting isKinematic below
        // throws.
        foreach (Muscle grannyMuscle in granny.PM.muscles)
        {
            if (grannyMuscle.name == "forearm_L")
            {
                grabbingHand = grannyMuscle.transform.GetComponentInChildren<Grab>();
                grannyMuscle.DisableColliders();
            }
            grannyMuscle.ClearVelocities();
        }
        // A kinematic body is not moved by collisions, so the attached toddler cannot push the
        // hand. RpcAddSwingForce makes it non-kinematic again.
        grabbingHand.GetComponent<Rigidbody>().isKinematic = true;
        
        Transform hips = null;
        toddler.PM.solverIterationCount = 100;
        // Turns off the colliders of the toddler's hips muscle and keeps its transform for the
        // grab. If no muscle is named hips, hips is still null when it is passed to ForceGrab.
        foreach (Muscle toddlerMuscle in toddler.PM.muscles)
        {
            if (toddlerMuscle.name == "hips")
            {
                toddlerMuscle.DisableColliders();

                hips = toddlerMuscle.transform;
                toddlerMuscle.transform.GetComponent<Collider>().enabled = false;
            }

            toddlerMuscle.ClearVelocities();
        }

        // Moves the whole toddler puppet to the hand anchor, with identity rotation, before the
        // grab attaches.
        toddler.PM.Teleport(grannysHandTr.position, Quaternion.identity, false);

        granny.GetComponent<GrannySprintScript>().enabled = false;
        grabbingHand.ForceGrab(hips);
        // Stiffens the granny's muscles to 500 until ResetSwing sets them back to 100.
        granny.PM.muscleSpring = 500f;

        // Cancelling first keeps only one pending drop, so a second grab restarts the timer
        // instead of queuing another release.
        CancelInvoke("ResetSwing");
        Invoke("ResetSwing", batGrabDurationBeforeDropping);
    }
     
    public void AddBatSwingForceToToddler()
    {
        // The swing sound plays on whichever copy runs this, but the force is sent only from the
        // local player.
        GetComponent<AudioSource>().PlayOneShot(batSwingAudioClip);
         
        kickingCD = 7f;
        if (isLocalPlayer)
        {
            if (IsHoldingToddler)
            {
                // Maps the grabbed object's collider back to its player. That player's name is the
                // ID the RPC uses to look up the toddler.
                string toddlersPMname = GameManager.GetPlayerFromPMCollider(grabbingHand.grabbedObject.GetComponent<Collider>()).name;

                Vector3 dir = Vector3.zero;
                // Viewport (0.5, 0.5) is the centre of the camera view, so the bat is aimed
                // through the crosshair point.
                Ray ray = IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                RaycastHit hit;

                // A hit within 1000 units gives a direction from the camera to the hit point:
                // camera at (0,2,0) and hit at (0,2,10) give (0,0,10). With no hit, dir stays zero
                // and falls back to the granny's forward.
                if (Physics.Raycast(ray, out hit, 1000, battingLayerMask))
                {
                    dir = hit.point - IMS.cam.transform.position;
                }
                if (dir == Vector3.zero)
                {
                    dir = transform.forward;
                }

                CallCmdAddSwingForce(dir, toddlersPMname, name);
            }
        }
    }

    /// <summary>
    /// Ends a bat grab on this copy and restores the muscle spring. It drops the toddler if still
    /// held; after a swing, RpcAddSwingForce has already released it. It then moves the animator
    /// out of the grab pose.
    /// </summary>
    void ResetSwing()
    {
        IMS.PM.muscleSpring = 100f;

        if (IsHoldingToddler)
        {
            grabbingHand.ReleaseGrab();
        }

        IMS.animator.SetBool("ResetBatSwing", true);
        IMS.animator.SetBool("GrabWithBat", false);

        kickingCD = 7f;

        // ResetBatSwing stays true for one second and is then cleared, so it works as a timed
        // pulse. Cancelling first stops an older pending clear from cutting a new pulse short.
        CancelInvoke("ResetResetBatSwingBool");
        Invoke("ResetResetBatSwingBool", 1f);
    }
     
    void ResetResetBatSwingBool()
    {
        IMS.animator.SetBool("ResetBatSwing", false);
    }

    /// <summary>
    /// This is the ragdolling method for the granny swinging the bat at the toddler.
    /// 
    /// dir is the dir the bat should go
    /// _recentlyKickedToddlersID is the id of the toddler to be launched
    /// grannyID is the id of the granny
    /// </summary>
    [Command]
    void CmdAddSwingForce(Vector3 dir, string _recentlyKickedToddlersID, string grannyID)
    {
        CallRpcAddSwingForce(dir, _recentlyKickedToddlersID, grannyID);
    }

    [ClientRpc]
    void RpcAddSwingForce(Vector3 dir, string _recentlyKickedToddlersID, string grannyID)
    {
        // Runs on every client. Both players are looked up by name, and the release goes through
        // the granny's own script instance, where RpcGrabToddlerWithBat stored grabbingHand.
        var toddler = GameManager.FindPlayerByID(_recentlyKickedToddlersID);
        var granny = GameManager.FindPlayerByID(grannyID);

        granny.GetComponent<LimbDetection>().limbCheckCD = 3f;

        // grabbingHand is null on a copy that never ran a bat grab, so the release is skipped
        // there.
        if (granny.GetComponent<GrannyKickingScript>().grabbingHand != null)
        {
            granny.GetComponent<GrannyKickingScript>().grabbingHand.ReleaseGrab();
            granny.GetComponent<GrannyKickingScript>().grabbingHand.GetComponent<Rigidbody>().isKinematic = false;
        }

        toddlerToResetID = _recentlyKickedToddlersID;

        toddler.GetComponent<LimbDetection>().limbCheckCD = 3f;
        toddler.GetComponent<AudioController>().PlayTakeDamageAudioClip();

        // Unpinning lets the toddler's ragdoll move freely. Clearing muscle velocities means the
        // launch velocity replaces any motion left over from being carried.
        toddler.Puppet.GetComponent<BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);
        foreach (Muscle muscle in toddler.PM.muscles)
        {
            muscle.ClearVelocities();
        }

        toddler.GetComponent<AudioController>().PlayTakeDamageAudioClip();
        // Speed depends only on battingPower, not on how far away the aim point is. dir is
        // normalized then scaled, so dir (0,0,10) with battingPower 30 gives (0,0,30).
        toddler.HipRagdoll.transform.GetComponent<Rigidbody>().velocity = dir.normalized * battingPower;

        // Gives the granny her sprint back, since it was disabled during the grab.
        granny.GetComponent<GrannySprintScript>().enabled = true;
        granny.GetComponent<GrannySprintScript>().ResetSprint();

        // Returns both puppets to 12 solver iterations after the 100 used while grabbing.
        granny.PM.solverIterationCount = 12;
        toddler.PM.solverIterationCount = 12;
    }

    [SerializeField]
    public float kickingPower;
    /// <summary>
    /// Launch speed given to the toddler's hips by a bat swing. As a public field, Unity serializes
    /// it without the attribute.
    /// </summary>
    public float battingPower;

    public void AddKickingForceToToddler()
    {
        if (isLocalPlayer)
        {
            // Sends the granny's current facing and the toddler stored when the key was pressed.
            CallCmdAddKickingForce(transform.forward, toddlerToResetID);
        }
    }

    /// <summary>
    /// This is the ragdolling method for the granny kicking the toddler
    /// </summary>
    [Command]
    void CmdAddKickingForce(Vector3 dir, string _recentlyKickedToddlersID)
    {
        CallRpcAddKickingForce(dir, _recentlyKickedToddlersID);
    }

    [ClientRpc]
    void RpcAddKickingForce(Vector3 dir, string _recentlyKickedToddlersID)
    {
        // Pauses limb checks for 3 seconds on whichever player is local on this client, and for
        // the kicked toddler below.
        GameManager.FindLocalPlayer().GetComponent<LimbDetection>().limbCheckCD = 3f;
        toddlerToResetID = _recentlyKickedToddlersID;

        var toddler = GameManager.FindPlayerByID(_recentlyKickedToddlersID);

        toddler.GetComponent<LimbDetection>().limbCheckCD = 3f;
        toddler.GetComponent<AudioController>().PlayTakeDamageAudioClip();

        toddler.Puppet.GetComponent<BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);
        // Forward speed plus a fixed 50 upward: kickingPower 20 and forward (1,0,0) give
        // (20,50,0). dir comes from transform.forward, which is already unit length, so
        // normalizing leaves it unchanged.
        toddler.HipRagdoll.transform.GetComponent<Rigidbody>().velocity = dir.normalized * kickingPower + new Vector3(0, 50, 0);
    }

    void Start()
    {
        // IsHoldingBat, CheckIfGrannyIsStanding and the energy checks all need IMS and animator,
        // so Update relies on Start having run first.
        animator = GetComponent<Animator>();
        IMS = GetComponent<ItemManagerScript>();
    }

    private void OnDisable()
    {
        // Assigning through the setter hides the kick prompt when the component is disabled.
        CanKick = false;
    }

    void Update()
    {
        if (!isLocalPlayer)
        {
            return;
        }

        // During the cooldown nothing else is checked and the prompt keeps its last state. After a
        // kick sets 7, about 7 seconds of frames pass before checks resume.
        if (kickingCD > 0)
        {
            kickingCD -= Time.deltaTime;
        }
        else
        {
            if (!CheckIfGrannyIsStanding())
            {
                // Assigning only when true avoids rerunning the setter, and its text toggle, every
                // frame.
                if (CanKick)
                {
                    CanKick = false;
                }
            }
            else
            {
                // With no toddler in the game, the kick state is left as it was and the key is
                // ignored.
                if (!CheckIfAToddlerIsInTheCurrentGame()) { return; };
                CheckIfToddlerIsCloseEnoughToBeKicked();

                // Reads the field that the proximity check has just updated this frame.
                if (canKick)
                {
                    if (Input.GetKeyDown(KeyBindings.KickGrandsonKey))
                    {
                        // Records both players before any network call, because later RPCs and
                        // delayed calls read these IDs.
                        grannyToResetID = name;
                        toddlerToResetID = toddler.name;

                        // Order after a key press: hide the prompt, start a 7 second cooldown and
                        // lock the granny for 1 second. Then align the toddler, start the
                        // animation (kinematic for 2 seconds) and charge energy. The toddler gets
                        // its camera and movement back after 2 seconds.
                        CanKick = false;
                        kickingCD = 7f;
                        RestricGrannysMovement();

                        CallCmdRotateToddlerToGranny(toddlerToResetID, name);

                        PlayKickingAnimation();
                        RemoveEnergy();

                        Invoke("ResetToddlersCameraControl", 2f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancelling first means repeated calls unlock 1 second after the latest call, not at the
    /// first timer.
    /// </summary>
    void RestricGrannysMovement()
    {
        IMS.CanCharacterMove(false);
        CancelInvoke("ResetGrannysMovement");
        Invoke("ResetGrannysMovement", 1f);
    }

    void ResetGrannysMovement()
    {
        IMS.CanCharacterMove(true);
    }

    /// <summary>
    /// Is granny standing up?
    /// </summary>
    bool CheckIfGrannyIsStanding()
    {
        // All three must hold: IMS reports standing, the puppet is in its normal Puppet state, and
        // base layer 0 is playing the state named Grounded Directional.
        if (IMS.isStanding && IMS.Puppet.state == BehaviourPuppet.State.Puppet)
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            {
                return true;
            }

        return false;
    }

    /// <summary>
    /// Checks if granny has enough energy to kick
    /// </summary>
    void CheckIfGrannyHasEnoughEnergyToKick()
    {
        // While the kick animation plays, a new kick is blocked and the energy warning stays
        // hidden.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation"))
        {
            DisableNotEnoughEnergyText();
            CanKick = false;
        }
        else if (IMS.energy >= kickingEnergyCost)
        {
            // Equal energy is enough. With a cost of 20, energy 20 allows a kick, while 19.9 shows
            // the warning.
            CanKick = true;
            DisableNotEnoughEnergyText();
        }
        else
        {
            CanKick = false;
            EnableNotEnoughEnergyText();
        }
    }

    void EnableNotEnoughEnergyText()
    {
        notEnoughEnergyText.gameObject.SetActive(true);
    }

    void DisableNotEnoughEnergyText()
    {
        notEnoughEnergyText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks if there is a toddler in the current game.
    /// </summary>
    bool CheckIfAToddlerIsInTheCurrentGame()
    {
        // Picks the closest player tagged Toddler. The cache is replaced only when that choice
        // changes, so the hip lookup is not repeated every frame.
        var closestToddler = GameManager.FindClosestPlayerByTag(transform.position, "Toddler");

        if (closestToddler != null)
        {
            if(toddler != closestToddler)
            { 
                toddler = closestToddler;
                toddlerHips = toddler.HipRagdoll.transform;
            }
            
            return true;
        }
        else
        {
            return false;
        }
    }

    void CheckIfToddlerIsCloseEnoughToBeKicked()
    {
        // Measured from the granny's origin to the toddler's hips; the kick range is 4 units.
        float distToToddler = Vector3.Distance(transform.position, toddlerHips.position);

        if (IsToddlerVisible() && distToToddler <= 4)
        {
            // The offset is not normalized, so this asks whether the toddler is at least 1 unit
            // ahead along the granny's facing. 3 ahead and 2 to the side gives 3 and passes, 0.5
            // ahead fails, and anything behind is negative.
            if (Vector3.Dot(transform.forward, toddler.transform.position - transform.position) >= 1)
            {
                CheckIfGrannyHasEnoughEnergyToKick();
            }
            else
            {
                CanKick = false;
                DisableNotEnoughEnergyText();
            }
        }
        else
        {
            CanKick = false;
            DisableNotEnoughEnergyText();
        }
    }

    bool IsToddlerVisible()
    {
        RaycastHit hit;
        // The ray starts 1 unit above the granny's origin. The distance check allows at most 4
        // units from the origin, so the start is at most 5 units from the hips, inside the 6 unit
        // range.
        Vector3 raycastStartPosition = new Vector3(transform.position.x, transform.position.y + 1, transform.position.z);

        Vector3 dir = toddlerHips.position - raycastStartPosition;
        // Triggers count, and only the first hit matters. Anything on kickingLayerMask in between
        // whose root is not the toddler's PuppetMaster blocks the kick.
        if (Physics.Raycast(raycastStartPosition, dir, out hit, 6, kickingLayerMask, QueryTriggerInteraction.Collide))
        {
            if (hit.collider.transform.root == toddler.PM.transform)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// The toddler should get rotated towards the kicking granny, so the kicking angle is correct
    /// </summary>
    [Command]
    void CmdRotateToddlerToGranny(string _recentlyKickedToddlersID, string kickingGrannysID)
    {
        CallRpcRotateToddlerToGranny(_recentlyKickedToddlersID, kickingGrannysID);
    }

    [ClientRpc]
    void RpcRotateToddlerToGranny(string _recentlyKickedToddlersID, string kickingGrannysID)
    {
        toddlerToResetID = _recentlyKickedToddlersID;

        var toddler = GameManager.FindPlayerByID(_recentlyKickedToddlersID);
        var granny = GameManager.FindPlayerByID(kickingGrannysID);

        // Only the toddler's own client loses movement. There QuickReset returns the camera after
        // 0.85 seconds, but movement waits for RpcResetToddlersCameraControl.
        if (toddler.isLocalPlayer)
        {
            toddler.CanCharacterMove(false);
            Invoke("QuickReset", 0.85f);
        }

        // The toddler takes the granny's rotation, so both face the same way when the kick lands.
        toddler.transform.rotation = granny.transform.rotation;

        // On every client the toddler's camera controller is switched off and the camera is placed
        // at the KickingCameraPosition child. That child must exist, or Find returns null and
        // reading its position throws.
        var camControl = toddler.cam.GetComponent<CameraController>();
        camControl.enabled = false;
        camControl.rotateAlways = false;

        camControl.transform.position = toddler.transform.Find("KickingCameraPosition").position;
        camControl.transform.rotation = toddler.transform.Find("KickingCameraPosition").rotation;
    }

    void QuickReset()
    {
        // Runs on the toddler owner's client 0.85 seconds after the rotate RPC, using the ID that
        // RPC stored. Movement stays locked.
        var toddler = GameManager.FindPlayerByID(toddlerToResetID);
        var camControl = toddler.cam.GetComponent<CameraController>();

        camControl.enabled = true;
        toddler.cam.GetComponent<CameraController>().rotateAlways = true;
    }

    void ResetToddlersCameraControl()
    {
        // Invoked by Update 2 seconds after the key press on the granny's client, which then sends
        // the command.
        CallCmdResetToddlersCameraControl();
    }

    [Command]
    void CmdResetToddlersCameraControl()
    {
        CallRpcResetToddlersCameraControl();
    }

    [ClientRpc]
    void RpcResetToddlersCameraControl()
    {
        // Restores movement on the toddler's own client and camera control on every client, then
        // clears the stored ID, which ends the kick.
        var toddler = GameManager.FindPlayerByID(toddlerToResetID);
        if (toddler.isLocalPlayer)
        {
            toddler.CanCharacterMove(true);
        }

        var camControl = toddler.cam.GetComponent<CameraController>();
        camControl.enabled = true;
        toddler.cam.GetComponent<CameraController>().rotateAlways = true;

        toddlerToResetID = "";
    }

    /// <summary>
    /// Kicking animation, we set puppet master to be kinematic for reduced ragdolling in this animation
    /// </summary>
    void PlayKickingAnimation()
    {
        // Switches every copy to kinematic mode and turns the granny toward the toddler before the
        // animation starts. DisableKinematicMode undoes the mode 2 seconds later.
        SetPuppetMasterMode(true);
        RotateTowardsToddler();

        // With a bat equipped, the grab animation is used instead of the kick.
        if (IsHoldingBat)
        {
            CallCmdSyncTriggerCall("GrabWithBat");
        }
        else
        {
            CallCmdSyncTriggerCall("KickToddler");
        }

        Invoke("DisableKinematicMode", 2f);
    }

    /// <summary>
    /// This is because the animations can be different depending on if granny is holding a bat or not
    /// </summary>
    [Command]
    void CmdSyncTriggerCall(string triggerName)
    {
        CallRpcSyncTriggerCall(triggerName);
    }

    [ClientRpc]
    void RpcSyncTriggerCall(string triggerName)
    {
        // Looks the granny up by this object's name rather than using this instance directly. The
        // found player must carry a GrannyKickingScript.
        var granny = GameManager.FindPlayerByID(name).GetComponent<GrannyKickingScript>();

        // GrabWithBat is a bool that stays set until ResetSwing clears it; any other name fires as
        // a one-shot trigger.
        if (triggerName == "GrabWithBat")
        {
            granny.animator.SetBool(triggerName, true);
        }
        else
        {
            granny.animator.SetTrigger(triggerName);
        }
    }

    /// <summary>
    /// When granny kicks away energy
    /// </summary>
    void RemoveEnergy()
    {
        // Update only gets here after the >= check earlier in the same frame, so this path never
        // goes negative: energy 30 and cost 20 leave 10.
        IMS.energy -= kickingEnergyCost;
        IMS.UpdateEnergyBar();
    }

    void DisableKinematicMode()
    {
        SetPuppetMasterMode(false);
    }

    /// <summary>
    /// The grandma model is a billion times heavier than a kid, this means she will be pushed around easily. This is why we fake a root motion effect
    /// to keep her grounded and on target.
    /// </summary>
    void RotateTowardsToddler()
    {
        // LookRotation tilts if the toddler is higher or lower, for example 1 unit below and 2
        // ahead pitches her down. Keeping only the yaw leaves the granny upright.
        Vector3 relativePos = toddler.transform.position - transform.position;
        Quaternion newRotation = Quaternion.LookRotation(relativePos, Vector3.up);
        transform.rotation = newRotation;
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    /// <summary>
    /// Because we are using pin weight, it will try to stand straight all the time. This mode helps ignoring that behaviour.
    /// It will then try to go towards a set of kinematic targets instead (our current animation).
    /// 
    /// Notice, it is synced wtih every player for Mode. (This affects how much ragdolling is possible).
    /// </summary>
    void SetPuppetMasterMode(bool isKinematic)
    {
        // The owning client also goes through the command, so every copy, its own included, gets
        // the mode from the RPC.
        CallCmdSyncPuppetMasterMode(isKinematic);
    }

    [Command]
    void CmdSyncPuppetMasterMode(bool isKinematic)
    {
        CallRpcSyncPuppetMasterMode(isKinematic);
    }

    [ClientRpc]
    void RpcSyncPuppetMasterMode(bool isKinematic)
    {
        // Each client sets the mode on the player found by this object's name: true gives
        // Kinematic, false gives Active.
        var granny = GameManager.FindPlayerByID(name);

        if (isKinematic)
        {
            granny.PM.mode = PuppetMaster.Mode.Kinematic;
        }
        else
        {
            granny.PM.mode = PuppetMaster.Mode.Active;
        }
    }
    #region UNET Upgrading
    /// <summary>
    /// Message IDs for each command and RPC, assigned in the static constructor. A sender must
    /// write the same ID its receiver was registered under.
    /// </summary>
    private static int kCmdCmdGrabToddlerWithBat;
    private static int kRpcRpcGrabToddlerWithBat;
    private static int kCmdCmdAddSwingForce;
    private static int kRpcRpcAddSwingForce;
    private static int kCmdCmdAddKickingForce;
    private static int kRpcRpcAddKickingForce;
    private static int kCmdCmdRotateToddlerToGranny;
    private static int kRpcRpcRotateToddlerToGranny;
    private static int kCmdCmdResetToddlersCameraControl;
    private static int kRpcRpcResetToddlersCameraControl;
    private static int kCmdCmdSyncTriggerCall;
    private static int kRpcRpcSyncTriggerCall;
    private static int kCmdCmdSyncPuppetMasterMode;
    private static int kRpcRpcSyncPuppetMasterMode;

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Server entry for this command. It refuses when no server is running, then reads two strings
    /// in the order CallCmdGrabToddlerWithBat wrote them.
    /// </summary>
    protected static void InvokeCmdCmdGrabToddlerWithBat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdGrabToddlerWithBat called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdGrabToddlerWithBat(reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads a Vector3 and then two strings, matching the write order in CallCmdAddSwingForce.
    /// Changing one side without the other misreads the message.
    /// </summary>
    protected static void InvokeCmdCmdAddSwingForce(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAddSwingForce called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdAddSwingForce(reader.ReadVector3(), reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads the direction and then the toddler ID, in the order CallCmdAddKickingForce writes
    /// them.
    /// </summary>
    protected static void InvokeCmdCmdAddKickingForce(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAddKickingForce called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdAddKickingForce(reader.ReadVector3(), reader.ReadString());
    }

    /// <summary>
    /// Reads the toddler ID first and then the granny ID, the same order
    /// CallCmdRotateToddlerToGranny writes.
    /// </summary>
    protected static void InvokeCmdCmdRotateToddlerToGranny(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdRotateToddlerToGranny called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdRotateToddlerToGranny(reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Carries no arguments, so the command body runs straight after the server check.
    /// </summary>
    protected static void InvokeCmdCmdResetToddlersCameraControl(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdResetToddlersCameraControl called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdResetToddlersCameraControl();
    }

    /// <summary>
    /// Reads the single trigger name written by CallCmdSyncTriggerCall.
    /// </summary>
    protected static void InvokeCmdCmdSyncTriggerCall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSyncTriggerCall called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdSyncTriggerCall(reader.ReadString());
    }

    /// <summary>
    /// Reads the single mode flag written by CallCmdSyncPuppetMasterMode.
    /// </summary>
    protected static void InvokeCmdCmdSyncPuppetMasterMode(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSyncPuppetMasterMode called on client.");
            return;
        }
        ((GrannyKickingScript)obj).CmdSyncPuppetMasterMode(reader.ReadBoolean());
    }

    /// <summary>
    /// On a host, isServer is true and the command body runs directly with no message. Otherwise a
    /// message carrying the command ID, this object's netId and the arguments goes out on channel
    /// 0.
    /// </summary>
    public void CallCmdGrabToddlerWithBat(string grannyThatIsGrabbing, string toddlerToGrab)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdGrabToddlerWithBat called on server.");
            return;
        }

        if (isServer)
        {
            CmdGrabToddlerWithBat(grannyThatIsGrabbing, toddlerToGrab);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        // In this library's message types, 5 marks a command here and 2 marks an RPC in the
        // CallRpc writers. The command ID and netId follow.
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdGrabToddlerWithBat);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(grannyThatIsGrabbing);
        networkWriter.Write(toddlerToGrab);
        SendCommandInternal(networkWriter, 0, "CmdGrabToddlerWithBat");
    }

    /// <summary>
    /// Same pattern as the other senders: the host calls the body directly, and a remote client
    /// serializes direction, toddler ID and granny ID.
    /// </summary>
    public void CallCmdAddSwingForce(Vector3 dir, string _recentlyKickedToddlersID, string grannyID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAddSwingForce called on server.");
            return;
        }

        if (isServer)
        {
            CmdAddSwingForce(dir, _recentlyKickedToddlersID, grannyID);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdAddSwingForce);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(dir);
        networkWriter.Write(_recentlyKickedToddlersID);
        networkWriter.Write(grannyID);
        SendCommandInternal(networkWriter, 0, "CmdAddSwingForce");
    }

    /// <summary>
    /// Sends the kick direction and toddler ID; a host skips serialization.
    /// </summary>
    public void CallCmdAddKickingForce(Vector3 dir, string _recentlyKickedToddlersID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAddKickingForce called on server.");
            return;
        }

        if (isServer)
        {
            CmdAddKickingForce(dir, _recentlyKickedToddlersID);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdAddKickingForce);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(dir);
        networkWriter.Write(_recentlyKickedToddlersID);
        SendCommandInternal(networkWriter, 0, "CmdAddKickingForce");
    }

    /// <summary>
    /// Sends the toddler ID and then the granny ID; the receiver reads them in that order.
    /// </summary>
    public void CallCmdRotateToddlerToGranny(string _recentlyKickedToddlersID, string kickingGrannysID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdRotateToddlerToGranny called on server.");
            return;
        }

        if (isServer)
        {
            CmdRotateToddlerToGranny(_recentlyKickedToddlersID, kickingGrannysID);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdRotateToddlerToGranny);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_recentlyKickedToddlersID);
        networkWriter.Write(kickingGrannysID);
        SendCommandInternal(networkWriter, 0, "CmdRotateToddlerToGranny");
    }

    /// <summary>
    /// Carries only the header, the ID and the netId. The receiver relies on the toddler ID stored
    /// earlier on each copy.
    /// </summary>
    public void CallCmdResetToddlersCameraControl()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdResetToddlersCameraControl called on server.");
            return;
        }

        if (isServer)
        {
            CmdResetToddlersCameraControl();
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdResetToddlersCameraControl);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 0, "CmdResetToddlersCameraControl");
    }

    /// <summary>
    /// Sends the animator parameter name chosen by PlayKickingAnimation.
    /// </summary>
    public void CallCmdSyncTriggerCall(string triggerName)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSyncTriggerCall called on server.");
            return;
        }

        if (isServer)
        {
            CmdSyncTriggerCall(triggerName);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdSyncTriggerCall);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(triggerName);
        SendCommandInternal(networkWriter, 0, "CmdSyncTriggerCall");
    }

    /// <summary>
    /// Sends the requested mode flag for this granny.
    /// </summary>
    public void CallCmdSyncPuppetMasterMode(bool isKinematic)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSyncPuppetMasterMode called on server.");
            return;
        }

        if (isServer)
        {
            CmdSyncPuppetMasterMode(isKinematic);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kCmdCmdSyncPuppetMasterMode);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(isKinematic);
        SendCommandInternal(networkWriter, 0, "CmdSyncPuppetMasterMode");
    }

    /// <summary>
    /// Client entry for this RPC. It refuses when no client is running, then reads the arguments in
    /// the order CallRpcGrabToddlerWithBat wrote them.
    /// </summary>
    protected static void InvokeRpcRpcGrabToddlerWithBat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcGrabToddlerWithBat called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcGrabToddlerWithBat(reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads a Vector3 and two strings, matching CallRpcAddSwingForce.
    /// </summary>
    protected static void InvokeRpcRpcAddSwingForce(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcAddSwingForce called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcAddSwingForce(reader.ReadVector3(), reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads the direction and the toddler ID, matching CallRpcAddKickingForce.
    /// </summary>
    protected static void InvokeRpcRpcAddKickingForce(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcAddKickingForce called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcAddKickingForce(reader.ReadVector3(), reader.ReadString());
    }

    /// <summary>
    /// Reads the toddler ID and then the granny ID, matching CallRpcRotateToddlerToGranny.
    /// </summary>
    protected static void InvokeRpcRpcRotateToddlerToGranny(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRotateToddlerToGranny called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcRotateToddlerToGranny(reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Carries no arguments, so the RPC body runs after the client check.
    /// </summary>
    protected static void InvokeRpcRpcResetToddlersCameraControl(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcResetToddlersCameraControl called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcResetToddlersCameraControl();
    }

    /// <summary>
    /// Reads the trigger name, matching CallRpcSyncTriggerCall.
    /// </summary>
    protected static void InvokeRpcRpcSyncTriggerCall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSyncTriggerCall called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcSyncTriggerCall(reader.ReadString());
    }

    /// <summary>
    /// Reads the mode flag, matching CallRpcSyncPuppetMasterMode.
    /// </summary>
    protected static void InvokeRpcRpcSyncPuppetMasterMode(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSyncPuppetMasterMode called on server.");
            return;
        }
        ((GrannyKickingScript)obj).RpcSyncPuppetMasterMode(reader.ReadBoolean());
    }

    /// <summary>
    /// Server only. It packs the arguments and sends them to clients; a host's own client also
    /// receives ClientRpc calls, so the body runs there too.
    /// </summary>
    public void CallRpcGrabToddlerWithBat(string grannyThatIsGrabbing, string toddlerToGrab)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcGrabToddlerWithBat called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcGrabToddlerWithBat);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(grannyThatIsGrabbing);
        networkWriter.Write(toddlerToGrab);
        SendRPCInternal(networkWriter, 0, "RpcGrabToddlerWithBat");
    }

    /// <summary>
    /// Packs the direction and both IDs for every client.
    /// </summary>
    public void CallRpcAddSwingForce(Vector3 dir, string _recentlyKickedToddlersID, string grannyID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcAddSwingForce called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcAddSwingForce);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(dir);
        networkWriter.Write(_recentlyKickedToddlersID);
        networkWriter.Write(grannyID);
        SendRPCInternal(networkWriter, 0, "RpcAddSwingForce");
    }

    /// <summary>
    /// Packs the direction and the toddler ID for every client.
    /// </summary>
    public void CallRpcAddKickingForce(Vector3 dir, string _recentlyKickedToddlersID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcAddKickingForce called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcAddKickingForce);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(dir);
        networkWriter.Write(_recentlyKickedToddlersID);
        SendRPCInternal(networkWriter, 0, "RpcAddKickingForce");
    }

    /// <summary>
    /// Packs the toddler ID and the granny ID, in that order.
    /// </summary>
    public void CallRpcRotateToddlerToGranny(string _recentlyKickedToddlersID, string kickingGrannysID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcRotateToddlerToGranny called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcRotateToddlerToGranny);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_recentlyKickedToddlersID);
        networkWriter.Write(kickingGrannysID);
        SendRPCInternal(networkWriter, 0, "RpcRotateToddlerToGranny");
    }

    /// <summary>
    /// Sends only the header, ID and netId; each copy uses its own stored toddler ID.
    /// </summary>
    public void CallRpcResetToddlersCameraControl()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcResetToddlersCameraControl called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcResetToddlersCameraControl);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcResetToddlersCameraControl");
    }

    /// <summary>
    /// Forwards the trigger name to every client.
    /// </summary>
    public void CallRpcSyncTriggerCall(string triggerName)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSyncTriggerCall called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcSyncTriggerCall);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(triggerName);
        SendRPCInternal(networkWriter, 0, "RpcSyncTriggerCall");
    }

    /// <summary>
    /// Forwards the mode flag to every client.
    /// </summary>
    public void CallRpcSyncPuppetMasterMode(bool isKinematic)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSyncPuppetMasterMode called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)GrannyKickingScript.kRpcRpcSyncPuppetMasterMode);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(isKinematic);
        SendRPCInternal(networkWriter, 0, "RpcSyncPuppetMasterMode");
    }

    /// <summary>
    /// Gives each command and RPC its ID and registers the matching Invoke handler, so an incoming
    /// message with that ID for this type reaches the right method. The last call registers the
    /// behaviour name for the network CRC check.
    /// </summary>
    static GrannyKickingScript()
    {
        GrannyKickingScript.kCmdCmdGrabToddlerWithBat = -971275359;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdGrabToddlerWithBat, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdGrabToddlerWithBat));
        GrannyKickingScript.kCmdCmdAddSwingForce = -595355414;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdAddSwingForce, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdAddSwingForce));
        GrannyKickingScript.kCmdCmdAddKickingForce = -182804596;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdAddKickingForce, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdAddKickingForce));
        GrannyKickingScript.kCmdCmdRotateToddlerToGranny = -1009634659;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdRotateToddlerToGranny, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdRotateToddlerToGranny));
        GrannyKickingScript.kCmdCmdResetToddlersCameraControl = -756780840;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdResetToddlersCameraControl, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdResetToddlersCameraControl));
        GrannyKickingScript.kCmdCmdSyncTriggerCall = -2057200009;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdSyncTriggerCall, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdSyncTriggerCall));
        GrannyKickingScript.kCmdCmdSyncPuppetMasterMode = -639407400;
        NetworkBehaviour.RegisterCommandDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kCmdCmdSyncPuppetMasterMode, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeCmdCmdSyncPuppetMasterMode));
        GrannyKickingScript.kRpcRpcGrabToddlerWithBat = -722166281;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcGrabToddlerWithBat, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcGrabToddlerWithBat));
        GrannyKickingScript.kRpcRpcAddSwingForce = 1991041236;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcAddSwingForce, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcAddSwingForce));
        GrannyKickingScript.kRpcRpcAddKickingForce = -1441688330;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcAddKickingForce, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcAddKickingForce));
        GrannyKickingScript.kRpcRpcRotateToddlerToGranny = -1504579449;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcRotateToddlerToGranny, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcRotateToddlerToGranny));
        GrannyKickingScript.kRpcRpcResetToddlersCameraControl = -1157573330;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcResetToddlersCameraControl, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcResetToddlersCameraControl));
        GrannyKickingScript.kRpcRpcSyncTriggerCall = 978883553;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcSyncTriggerCall, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcSyncTriggerCall));
        GrannyKickingScript.kRpcRpcSyncPuppetMasterMode = -1763752018;
        NetworkBehaviour.RegisterRpcDelegate(typeof(GrannyKickingScript), GrannyKickingScript.kRpcRpcSyncPuppetMasterMode, new NetworkBehaviour.CmdDelegate(GrannyKickingScript.InvokeRpcRpcSyncPuppetMasterMode));
        NetworkCRC.RegisterBehaviour("GrannyKickingScript", 0);
    }

    /// <summary>
    /// There are no synced variables, so nothing is written and false reports no change. All state
    /// moves through the commands and RPCs.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    /// <summary>
    /// Nothing to read, matching OnSerialize writing nothing.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
    #endregion UNET Upgrading
}
