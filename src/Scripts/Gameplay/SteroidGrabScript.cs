/*
 * Gives a granny on steroids the power to grab the nearest living toddler and tear it apart, with
 * each step kept in sync over UNet Command/ClientRpc pairs. ActivateRoids turns the mode on. After
 * that, Update on the local player checks posture, target, height, distance, line of sight and
 * facing angle, and shows or hides the grab prompt. On a key press it records the granny and
 * toddler IDs, freezes both players briefly and starts the grab animation. GrabToddler sends those
 * IDs to every client through RpcGrabToddler, which pins the two ragdolls together; RipInHalf
 * later reads the same IDs to release the toddler, kill it and check whether the granny has won.
 */
using RootMotion.Demos;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SteroidGrabScript : NetworkBehaviour
{
    /// <summary>
    /// Set by ActivateRoids; while false, Update hides the prompt and GrabToddler does nothing.
    /// </summary>
    public bool isEnabled;
    public RuntimeAnimatorController steroidAnimController;
    public GameObject toddlersHeadPrefab;
    /// <summary>
    /// grannysHead is where the visibility raycast and the angle test start; grannysRightHandTr
    /// becomes the parent of the spawned head prop and is searched again by DropToddlersLimb.
    /// </summary>
    [SerializeField] Transform grannysLeftHandTr, grannysRightHandTr, grannysHead;
    public AudioClip boneSnappingClip;
    ItemManagerScript IMS;
    /// <summary>
    /// Every assignment shows or hides the prompt, so Update sets it only when the backing field is
    /// still true, to avoid needless UI calls.
    /// </summary>
    public bool CanGrab
    {
        get => canGrab;
        set
        {
            canGrab = value;
            if (canGrab)
            {
                EnableGrabText();
            }
            else
            {
                DisableGrabText();
            }
        }
    }

    void EnableGrabText()
    {
        grabText.GetComponent<Text>().text = TextManager.GrabbingText;
        grabText.gameObject.SetActive(true);
    }

    void DisableGrabText()
    {
        grabText.gameObject.SetActive(false);
    }

    [SerializeField] Text grabText;
    /// <summary>
    /// grabAngle is compared to a dot product of unit vectors, so it works as a cosine: a value of
    /// 0.5 accepts toddlers within about 60 degrees of the granny's forward direction.
    /// </summary>
    [SerializeField] float grabHeight, maxGrabDistance, grabAngle;
    /// <summary>
    /// Counts down in Update while the mode is enabled; a grab sets it to 6 seconds.
    /// </summary>
    float grabbingCD;
    /// <summary>
    /// The closest living toddler, refreshed every frame by CheckIfAToddlerIsInTheCurrentGame;
    /// toddlerHips is cached from it and changes only when the target changes.
    /// </summary>
    [SerializeField] ItemManagerScript toddler;
    Transform toddlerHips;
    bool canGrab, isHoldingToddler, isThrowing;
    PlayerTaskController PTC;
    AudioSource audioSource;
    /// <summary>
    /// Set on the local player when grabbing and then overwritten on every client by
    /// RpcGrabToddler. RipInHalf clears both to "", and that stops the GrannyCantMove loop.
    /// </summary>
    private string grannyToResetID, toddlerToResetID;

    private void Start()
    {
        PTC = GetComponent<PlayerTaskController>();
        audioSource = GetComponent<AudioSource>();
        IMS = GetComponent<ItemManagerScript>();
        // Replaces the serialized reference with the Canvas/GrabbingText child found under this
        // player.
        grabText = IMS.transform.Find("Canvas").Find("GrabbingText").GetComponent<Text>();
    }

    public void ActivateRoids()
    {
        // Only the owning client marks big throwable items as interactable and turns on their
        // light beams; the stat changes below run on every instance.
        if (isLocalPlayer)
        {
            foreach (var item in GameManager.itemsList)
            {
                if (item.Value.Tr.GetComponent<BigThrowableObject>() != null)
                {
                    item.Value.Tr.tag = "Interactable";
                    item.Value.Tr.Find("LightBeam").gameObject.SetActive(true);
                }
            }

            IMS.PTC.UpdateAmountOfToddlersLeftUI();
        }

        GetComponent<HealthScript>().OnSteroid();
        GetComponent<PlayerTaskController>().HealGranny(name, 200, "");
        GetComponent<ItemManagerScript>().energyRegen = 11;
        GetComponent<MyThirdPersonCharacter>().m_MoveSpeedMultiplier = 4;
        GetComponent<Animator>().runtimeAnimatorController = steroidAnimController;
        isEnabled = true;
        // Kicking is switched off while on steroids, because the grab uses the same
        // KickGrandsonKey binding.
        GetComponent<GrannyKickingScript>().enabled = false;
        IMS.Puppet.collisionResistance.floatValue = 100;
    }

    public void GrabToddler()
    {
        // Sends the IDs stored by Update, so a grab must have started in Update first, or this
        // sends stale or empty IDs.
        if (isEnabled)
        {
            if (isLocalPlayer)
            {
                CmdGrabToddler(transform.forward, grannyToResetID, toddlerToResetID);
            }
        }
    }

    [Command]
    void CmdGrabToddler(Vector3 dir, string grannyThatIsGrabbing, string toddlerToGrab)
    {
        RpcGrabToddler(dir, grannyThatIsGrabbing, toddlerToGrab);
    }

    [ClientRpc]
    void RpcGrabToddler(Vector3 dir, string grannyThatIsGrabbing, string toddlerToGrab)
    {
        grannyToResetID = grannyThatIsGrabbing;
        toddlerToResetID = toddlerToGrab;
        ItemManagerScript toddler = GameManager.FindPlayerByID(toddlerToGrab);
        ItemManagerScript granny = GameManager.FindPlayerByID(grannyThatIsGrabbing);
        toddler.GetComponent<LimbDetection>().limbCheckCD = 5;
        granny.GetComponent<LimbDetection>().limbCheckCD = 5;
        granny.CanCharacterMove(false);
        // Turns off collisions between every granny muscle and every toddler muscle, so the
        // carried body does not push the granny away.
        foreach (var grannyMuscle in granny.PM.muscles)
        {
            foreach (var muscle in toddler.PM.muscles)
            {
                Physics.IgnoreCollision(grannyMuscle.transform.GetComponent<Collider>(), muscle.transform.GetComponent<Collider>());
            }
        }
        Transform hips = null, head = null;
        // Finds the toddler's hips and head by muscle name to use as grab targets; it also turns
        // off every toddler collider and clears velocities so no momentum carries into the grab.
        foreach (var muscle in toddler.PM.muscles)
        {
            if (muscle.name == "hips")
            {
                hips = muscle.transform;
            }
            else if (muscle.name == "head")
            {
                head = muscle.transform;
            }
            muscle.joint.enableCollision = false;
            muscle.transform.GetComponent<Collider>().enabled = false;
            muscle.FixTargetTransforms();
            muscle.ClearVelocities();
        }
        Grab grabLeft = null, grabRight = null;
        // Any equipped item is dropped first so the hands are free.
        if (granny.equippedItem != null)
        {
            granny.DropEquippedItem(granny.equippedItem.Tr.name, grannyThatIsGrabbing, "");
        }
        foreach (var muscle in granny.PM.muscles)
        {
            // Making the shins kinematic locks the legs while holding; RipInHalf undoes this.
            if (muscle.name == "shin")
            {
                muscle.rigidbody.isKinematic = true;
            }
            if (muscle.name == "hand")
            {
                foreach (Transform t in muscle.transform)
                {
                    if (t.GetComponent<IHoldable>() != null)
                    {
                        t.GetComponent<IHoldable>().DropObject();
                    }
                }
            }
            // The granny must have forearm_R and forearm_L muscles with a Grab child, because both
            // are used without a null check at the ForceGrab calls below.
            if (muscle.name == "forearm_R")
            {
                grabRight = muscle.transform.GetComponentInChildren<Grab>();
                grabRight.GetComponent<Rigidbody>().isKinematic = true;
            }
            else if (muscle.name == "forearm_L")
            {
                grabLeft = muscle.transform.GetComponentInChildren<Grab>();
                grabLeft.GetComponent<Rigidbody>().isKinematic = true;
            }
            muscle.FixTargetTransforms();
            muscle.ClearVelocities();
        }
        // Restores normal animation speed and resets sprint with a 3 second cooldown before
        // sprinting is switched off for the hold.
        granny.animator.speed = 1;
        granny.animator.SetFloat("AnimationSpeed", 1);
        granny.GetComponent<GrannySprintScript>().sprintCD = 3;
        granny.GetComponent<GrannySprintScript>().ResetSprint();
        toddler.GetComponent<AudioController>().PlayTakeDamageAudioClip();
        toddler.PM.internalCollisions = false;
        // Both puppets are stiffened for the hold. RipInHalf restores the granny to 12/1/100 and
        // loosens the toddler to 1/1/10 (solver iterations, pinPow, muscleSpring).
        granny.PM.solverIterationCount = 100;
        granny.PM.pinPow = 1000;
        granny.PM.muscleSpring = 5000;
        toddler.PM.solverIterationCount = 100;
        toddler.PM.pinPow = 1000;
        toddler.PM.muscleSpring = 5000;
        granny.CanCharacterMove(false);
        granny.GetComponent<GrannySprintScript>().enabled = false;
        // The right hand holds the hips and the left hand holds the head.
        grabRight.ForceGrab(hips);
        grabLeft.ForceGrab(head);
        // Cancelling first keeps a single GrannyCantMove loop running, even after repeated grabs.
        CancelInvoke("GrannyCantMove");
        Invoke("GrannyCantMove", 1);
    }

    void GrannyCantMove()
    {
        if (grannyToResetID!="")
        {
            ItemManagerScript granny = GameManager.FindPlayerByID(grannyToResetID);
            granny.CanCharacterMove(false);
            CancelInvoke("GrannyCantMove");
            Invoke("GrannyCantMove", 1);
        }
    }

    public void RipInHalf()
    {
        ItemManagerScript toddler = GameManager.FindPlayerByID(toddlerToResetID);
        ItemManagerScript granny = GameManager.FindPlayerByID(grannyToResetID);

        if (granny.equippedItem != null)
        {
            granny.DropEquippedItem(granny.equippedItem.Tr.name, granny.name, "");
        }
        toddler.GetComponent<AudioSource>().PlayOneShot(boneSnappingClip, 2);
        granny.GetComponent<GrannySprintScript>().enabled = true;
        granny.PM.solverIterationCount = 12;
        granny.PM.pinPow = 1;
        granny.PM.muscleSpring = 100;
        toddler.PM.internalCollisions = true;
        toddler.PM.solverIterationCount = 1;
        toddler.PM.pinPow = 1;
        toddler.PM.muscleSpring = 10;
        // The toddler is set dead and cannot get up, which leaves it as a loose ragdoll.
        toddler.PM.state = PuppetMaster.State.Dead;
        toddler.Puppet.canGetUp = false;
        Grab grabLeft = null, grabRight = null;
        // The skin mesh's head and eyes are hidden because a separate head prop is spawned in the
        // granny's hand.
        toddler.transform.Find("NewToddlerSkinMesh").transform.Find("Head").gameObject.SetActive(false);
        toddler.transform.Find("NewToddlerSkinMesh").transform.Find("Eyes").gameObject.SetActive(false);
        // Only the server creates the head and spawns it on the network, so clients get one shared
        // copy; the local scale, position and rotation place it in the right hand.
        if (isServer)
        {
            GameObject grannysToddlerHead = Instantiate(toddlersHeadPrefab, grannysRightHandTr.position, grannysRightHandTr.rotation);
            grannysToddlerHead.transform.SetParent(grannysRightHandTr);
            grannysToddlerHead.transform.localScale = new Vector3(1.238011f, 1.238011f, 1.238011f);
            grannysToddlerHead.transform.localPosition = new Vector3(-0.76f, 0.39f, 0.31f);
            grannysToddlerHead.transform.localEulerAngles = new Vector3(-21.716f, 36.279f, 75.554f);
            grannysToddlerHead.GetComponent<Rigidbody>().isKinematic = true;
            NetworkServer.Spawn(grannysToddlerHead);
        }
        // Undoes the kinematic shins and forearms set in RpcGrabToddler and releases both grabs.
        foreach (var muscle in granny.PM.muscles)
        {
            if (muscle.name == "shin")
            {
                muscle.rigidbody.isKinematic = false;
            }
            if (muscle.name == "forearm_R")
            {
                grabRight = muscle.transform.GetComponentInChildren<Grab>();
                grabRight.GetComponent<Rigidbody>().isKinematic = false;
                grabRight.ReleaseGrab();
            }
            else if (muscle.name == "forearm_L")
            {
                grabLeft = muscle.transform.GetComponentInChildren<Grab>();
                grabLeft.GetComponent<Rigidbody>().isKinematic = false;
                grabLeft.ReleaseGrab();
            }
            muscle.ClearVelocities();
        }
        foreach (var muscle in toddler.PM.muscles)
        {
            muscle.ClearVelocities();
            // Turns the toddler colliders back on after RpcGrabToddler turned them off.
            muscle.transform.GetComponent<Collider>().enabled = true;
        }
        toddler.PTC.isDead = true;
        // Two seconds later DropToddlersLimb handles whatever is left in the right hand.
        Invoke("DropToddlersLimb", 2);
        // The victim was just marked dead, so it is not counted. Example: three toddlers, one
        // already dead and this one just killed, gives 1, so the game continues and the granny can
        // move.
        int toddlersLeft = 0;
        foreach (var player in GameManager.playersList)
        {
            if (player.Value.tag == "Toddler" && !player.Value.GetComponent<PlayerTaskController>().isDead)
            {
                toddlersLeft++;
            };
        }
        // The IDs are cleared before the outcome so the pending GrannyCantMove call stops when it
        // next runs.
        grannyToResetID = "";
        toddlerToResetID = "";
        // When no toddler is left the level ends as a granny win and her movement is not restored
        // here; otherwise the kill is reported and she can move again.
        if (toddlersLeft == 0)
        {
            LevelManager.instance.GrannyWon();
        }
        else
        {
            toddler.PTC.OnPlayerKilled();
            granny.CanCharacterMove(true);
        }
        if (isServer)
        {
            GetComponent<PlayerTaskController>().UpdateAmountOfToddlersLeftUI();
        }
    }

    void DropToddlersLimb()
    {
        Rigidbody[] rigidbodies = grannysRightHandTr.GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rigidbodies)
        {
            if (rigidbodies.Length > 1)
            {
                if (rb.transform.GetComponent<IHoldable>() != null)
                {
                    rb.transform.GetComponent<IHoldable>().DropObject();
                }
            }
            else
            {
                if (rb.transform.GetComponent<IHoldable>() != null)
                {
                    IMS.equippedItem = rb.GetComponent<IHoldable>();
                    IMS.CmdPickUpObject(rb.name, name);
                }
                else
                {
                    if (rb.GetComponent<NetworkTransform>() != null)
                    {
                        rb.GetComponent<NetworkTransform>().enabled = true;
                    }
                    if (rb.GetComponent<Collider>() != null)
                    {
                        rb.GetComponent<Collider>().enabled = true;
                    }
                    rb.isKinematic = false;
                    rb.transform.SetParent(null);
                }
            }
        }
    }

    private void Update()
    {
        // The order of checks matters: mode, cooldown tick, posture, target, range, then cooldown
        // gate and input.
        if (!isLocalPlayer) return;

        if (!isEnabled)
        {
            if (canGrab) CanGrab = false;
            return;
        }

        // The cooldown ticks even while the granny is knocked down, because it runs before the
        // standing check.
        grabbingCD -= Time.deltaTime;

        if (!CheckIfGrannyIsStanding())
        {
            if (canGrab) CanGrab = false;
            return;
        }

        if(!CheckIfAToddlerIsInTheCurrentGame()) return;

        // Range is checked before the cooldown gate, so during the cooldown the prompt may appear
        // here and is hidden again just below.
        CheckIfToddlerIsCloseEnoughToBeGrabbed();

        if (grabbingCD > 0)
        {
            if (canGrab) CanGrab = false;
            return;
        }

        if (canGrab && Input.GetKeyDown(KeyBindings.KickGrandsonKey))
        {
            // Starts a grab: stores the IDs for later RPCs, sets a 6 second cooldown, stiffens her
            // own muscles, freezes her for one second, turns the toddler and plays the animation.
            grannyToResetID = name;
            toddlerToResetID = toddler.name;
            grabbingCD = 6;
            IMS.PM.muscleSpring = 1000;
            RestricGrannysMovement();
            CmdRotateToddlerToGranny(grannyToResetID, toddlerToResetID);
            PlayGrabbingAnimation();
            Invoke("ResetToddlersCameraControl", 2); //Allow time for the player to rotate
        }
    }

    private bool CheckIfGrannyIsStanding()
    {
        if (IMS.isStanding && IMS.Puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Puppet) //Check if she is in her normal state
        {
            return true;
        }
        else return false;
    }

    private bool CheckIfAToddlerIsInTheCurrentGame()
    {
        ItemManagerScript newToddler = GameManager.FindClosestPlayerByTag(transform.position, "Toddler");
        if (newToddler != null && newToddler.PM.state == PuppetMaster.State.Alive) //Check if toddler is alive
        {
            if (toddler != newToddler) //Update only if new
            {
                toddler = newToddler;
                toddlerHips = toddler.HipRagdoll.transform;
            }
            return true;
        }

        else
        {
            return false;
        }
    }

    private void CheckIfToddlerIsCloseEnoughToBeGrabbed()
    {
        float heightDifference = toddlerHips.transform.position.y - transform.position.y;
        if (heightDifference > grabHeight) //If toddler is too high
        {
            CanGrab = false;
            return;
        }

        float distance = Vector3.Distance(transform.position, toddlerHips.transform.position);
        if (IsToddlerVisible() && distance <= maxGrabDistance)
        {
            if (Vector3.Dot(transform.forward, (toddler.transform.position - grannysHead.position).normalized) >= grabAngle)
            {
                CanGrab = true;
            }
            else
            {
                CanGrab = false;
            }
        }
        else
        {
            CanGrab = false;
        }
    }

    bool IsToddlerVisible()
    {
        var direction = toddlerHips.transform.position - grannysHead.position;
        if (Physics.Raycast(grannysHead.position, direction, out RaycastHit hit, 6, ~0, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == "Toddler")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    private void RestricGrannysMovement()
    {
        IMS.CanCharacterMove(false);
        CancelInvoke("ResetGrannysMovement");
        Invoke("ResetGrannysMovement", 1);
    }

    void ResetGrannysMovement()
    {
        IMS.CanCharacterMove(true);
    }

    [Command]
    void CmdRotateToddlerToGranny(string grannyID, string toddlerID)
    {
        RpcRotateToddlerToGranny(grannyID, toddlerID);
    }

    [ClientRpc]
    void RpcRotateToddlerToGranny(string grannyID, string toddlerID)
    {
        ItemManagerScript toddler = GameManager.FindPlayerByID(toddlerID);
        ItemManagerScript granny = GameManager.FindPlayerByID(grannyID);

        if (toddler.isLocalPlayer)
        {
            toddler.CanCharacterMove(false);
            Invoke("QuickReset", 0.85f);
        }

        toddler.transform.rotation = granny.transform.rotation;
        RootMotion.CameraController toddlersCameraController = toddler.GetComponent<ItemManagerScript>().cam.GetComponent<RootMotion.CameraController>();
        toddlersCameraController.enabled = false;
        toddlersCameraController.rotateAlways = false;
        toddlersCameraController.transform.position = toddler.transform.Find("KickingCameraPosition").position;
        toddlersCameraController.transform.rotation = toddler.transform.Find("KickingCameraPosition").rotation;
    }

    void QuickReset()
    {
        if (toddler != null)
        {
            RootMotion.CameraController toddlersCameraController = toddler.cam.GetComponent<RootMotion.CameraController>();
            toddlersCameraController.enabled = true;
            toddler.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
        }
        else
        {
            foreach (var player in GameManager.playersList)
            {
                if (player.Value.tag == "Toddler")
                {
                    ItemManagerScript toddler = player.Value;
                    RootMotion.CameraController toddlersCameraController = toddler.cam.GetComponent<RootMotion.CameraController>();
                    toddlersCameraController.enabled = true;
                    toddler.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
                }
            }
        }
    }

    void ResetToddlersCameraControl()
    {
        CmdResetToddlersCameraControl(grannyToResetID, toddlerToResetID);
    }

    [Command]
    void CmdResetToddlersCameraControl(string grannyID, string toddlerID)
    {
        RpcResetToddlersCameraControl(grannyID, toddlerID);
    }

    [ClientRpc]
    void RpcResetToddlersCameraControl(string grannyID, string toddlerID)
    {
        ItemManagerScript toddler = GameManager.FindPlayerByID(toddlerID);
        if (toddler.isLocalPlayer) //running only on the Toddlers client
        {
            toddler.CanCharacterMove(true);
        }
        // The camera is turned back on for every client, not only the toddler's.
        RootMotion.CameraController toddlerCameraController = toddler.cam.GetComponent<RootMotion.CameraController>();
        toddlerCameraController.enabled = true;
        toddler.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
    }

    private void PlayGrabbingAnimation()
    {
        SetPuppetMasterMode(true, name);
        RotateTowardsToddler();
        CmdSyncTriggerCall(name);
        Invoke("DisableKinematicMode", 2);
    }

    [Command]
    void CmdSyncTriggerCall(string playerID)
    {
        RpcSyncTriggerCall(playerID);
    }

    [ClientRpc]
    private void RpcSyncTriggerCall(string playerID)
    {
        // The trigger goes to the kicking script's animator, which is still used even though that
        // script was disabled in ActivateRoids.
        GrannyKickingScript kickingScript = GameManager.FindPlayerByID(playerID).GetComponent<GrannyKickingScript>();
        kickingScript.animator.SetTrigger("GrabToddler");
    }

    void DisableKinematicMode()
    {
        SetPuppetMasterMode(false, name);
    }

    private void RotateTowardsToddler()
    {
        Vector3 direction = toddler.transform.position - transform.position;
        Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
        transform.rotation = rotation;
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    void SetPuppetMasterMode(bool isKinematic, string playerID)
    {
        CmdSyncPuppetMasterMode(isKinematic, playerID);
    }

    [Command]
    void CmdSyncPuppetMasterMode(bool isKinematic, string playerID)
    {
        RpcSyncPuppetMasterMode(isKinematic, playerID);
    }

    [ClientRpc]
    void RpcSyncPuppetMasterMode(bool isKinematic, string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);

        if (isKinematic)
        {
            player.PM.mode = PuppetMaster.Mode.Kinematic;
        }
        else
        {
            player.PM.mode = PuppetMaster.Mode.Active;
        }
    }
}
