/*
 * Runs one networked player character: every frame it regenerates energy, checks the ground under
 * non-Toddler players and casts a ray from the camera centre to show an interact prompt or act on
 * what it hits. Each shared action (pickup, drop, throw, doors, keys, task objects, particles, hit
 * effects, health) starts in a CallCmd wrapper. On a host the wrapper runs the command body
 * directly; on a pure client it serializes the arguments to the server. Most command bodies then
 * call a CallRpc wrapper, whose ClientRpc method applies the change on every client, looking
 * players, items, doors and task objects up by name in GameManager's static tables. Start freezes
 * movement and makes ragdoll muscles kinematic until OnEveryoneLoadedIn runs, and two calls
 * delayed by two seconds snap and re-layer the ragdolls. The only synced field is isStanding,
 * which is written through NetworkisStanding and serialized under dirty bit 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RootMotion.Dynamics;
using UnityEngine.UI;
using System;

/// <summary>
/// One instance sits on each player object on every peer, so a client holds a copy for its own
/// player and one for each remote player, and several methods check isLocalPlayer or isServer to
/// decide which copy acts.
/// </summary>
public class ItemManagerScript : NetworkBehaviour
{
    /// <summary>
    /// Cache filled on first read of HipRagdoll; it stays null while no muscle named "hips" exists.
    /// </summary>
    private Muscle hipRagdoll;

    /// <summary>
    /// Cache filled on first read of HeadRagdoll, the same way as hipRagdoll.
    /// </summary>
    private Muscle headRagdoll;

    /// <summary>
    /// Assigned outside this class; InitializeComponents unparents its transform, and its muscles
    /// are frozen, teleported, snapped and re-layered by the startup methods below.
    /// </summary>
    public PuppetMaster PM;

    /// <summary>
    /// Filled lazily by Puppet from a fixed child path under PM.
    /// </summary>
    private BehaviourPuppet puppet;
    /// <summary>
    /// Used by RpcSyncAnimationEffect to start the named fall animation on the hit player's copy.
    /// </summary>
    public FallAnimationController fallAnimController;

    /// <summary>
    /// Backing cache for PTC, fetched with GetComponent on first use.
    /// </summary>
    private PlayerTaskController _PTC;
    /// <summary>
    /// Only dirty bit 1 exists for this object, and OnSerialize/OnDeserialize read and write this
    /// bool under it; writes should go through NetworkisStanding so the bit gets set.
    /// </summary>
    [SyncVar] public bool isStanding = false;
    /// <summary>
    /// Cached in InitializeComponents and used by ThrowItem to measure how far each ray hit lies
    /// from the player.
    /// </summary>
    private Transform tr;
    /// <summary>
    /// Found as the child "3rdPersonCamera" in InitializeComponents and then detached, so its world
    /// transform no longer follows the player object's own transform.
    /// </summary>
    public Camera cam;
    /// <summary>
    /// Also fetched lazily in SetCharacterCapsuleToKinematic, because that can run before Start has
    /// filled it.
    /// </summary>
    private Rigidbody rb;
    public Animator animator;
    /// <summary>
    /// Only RayCastFunction uses this mask, so objects outside these layers never get a prompt or
    /// an interaction.
    /// </summary>
    public LayerMask interactableLayerMask;
    [Header("Player UI Variables")] [SerializeField] private Text healthText;
    [Header("Energy Variables")]
    public float energy;
    public float maxEnergy;
    /// <summary>
    /// Energy gained per second, since RegainEnergy scales it by Time.deltaTime.
    /// </summary>
    public float energyRegen;

    [Header("Throwing Variables")]
    public Transform throwingHand;
    /// <summary>
    /// Null means empty hands. The local player sets it before sending the pickup command, and drop
    /// and throw clear it.
    /// </summary>
    public IHoldable equippedItem;
    /// <summary>
    /// A ray hit whose tag is not in this list is ignored by CheckForInteractInput and hides the
    /// prompt in CheckForInteractTextPopUp.
    /// </summary>
    public List<string> listOfInteractableTags = new List<string>();
    /// <summary>
    /// Charged upward by UpdatePowerBar, capped at maxThrowPower, and set back to 0 by
    /// ResetThrowing and RpcThrowItem.
    /// </summary>
    public float throwPower;
    public float maxThrowPower;
    /// <summary>
    /// Charge gained per second in UpdatePowerBar; with a value of 20 and maxThrowPower 30, a full
    /// charge takes 1.5 seconds.
    /// </summary>
    public float throwPowerMultiplier;
    /// <summary>
    /// Read every Update: while false the power bar is hidden, and the value is copied into the
    /// character controller's isPlayerThrowing.
    /// </summary>
    public bool throwing;

    [Header("Throwing UI Elements")]
    public GameObject interactText;
    public Image greenPowerBar;
    public GameObject powerBarHolder;
    public Image energyBar;

    /// <summary>
    /// Scans PM.muscles by name and keeps the last muscle named "hips". If none matches, the cache
    /// stays null, so every later read scans again and returns null.
    /// </summary>
    public Muscle HipRagdoll
    {
        get
        {
            if (hipRagdoll == null)
            {
                foreach (Muscle muscle in PM.muscles)
                {
                    if (muscle.name == "hips")
                    {
                        hipRagdoll = muscle;
                    }
                }
            }

            return hipRagdoll;
        }
    }

    /// <summary>
    /// Same lazy lookup as HipRagdoll, but for a muscle named "head"; the last match wins and a
    /// miss returns null.
    /// </summary>
    public Muscle HeadRagdoll
    {
        get
        {
            if (headRagdoll == null)
            {
                foreach (Muscle muscle in PM.muscles)
                {
                    if (muscle.name == "head")
                    {
                        headRagdoll = muscle;
                    }
                }
            }

            return headRagdoll;
        }
    }

    /// <summary>
    /// Looks up Behaviours/Puppet under PM's transform once and caches it. If either child is
    /// missing, the chained Find returns null and the next call throws a NullReferenceException.
    /// </summary>
    public BehaviourPuppet Puppet
    {
        get
        {
            if (puppet == null)
            {
                puppet = PM.transform.Find("Behaviours").Find("Puppet").GetComponent<BehaviourPuppet>();
            }

            return puppet;
        }
    }

    /// <summary>
    /// Calls GetComponent on every read until it returns a non-null controller, then serves the
    /// cached one.
    /// </summary>
    public PlayerTaskController PTC
    {
        get
        {
            if (_PTC != null)
            {
                return _PTC;
            }
            else
            {
                _PTC = GetComponent<PlayerTaskController>();
                return _PTC;
            }
        }
    }

    private int keyAmount;
    /// <summary>
    /// The setter refreshes the on-screen key label, so assigning through the property keeps the
    /// text in step with the count.
    /// </summary>
    public int KeyAmount
    {
        get
        {
            return keyAmount;
        }
        set
        {
            keyAmount = value;
            UpdateKeyCounter();
        }
    }
    private MyThirdPersonUserControl userControler;
    public MyThirdPersonCharacter characterController;

    /// <summary>
    /// Message ids for each command and RPC, assigned in the static constructor; each Call wrapper
    /// writes its id and the matching Invoke handler is registered under the same id.
    /// </summary>
    private static int kCmdCmdUnPinOnClientJoin;
    private static int kRpcRpcUnPinOnClientJoin;
    private static int kCmdCmdCheckIfEveryoneSpawned;
    private static int kCmdCmdEnableDementiaMedication;
    private static int kCmdCmdCallLimbDetectionFunction;
    private static int kRpcRpcCallLimbDetectionFunction;
    private static int kCmdCmdOnItemCollected;
    private static int kCmdCmdCallTaskFunctionOnServer;
    private static int kCmdCmdSetAuthorityForAllTaskObjects;
    private static int kCmdCmdGrannyUpdateHealthBar;
    private static int kRpcRpcGrannyUpdateHealthBar;
    private static int kCmdCmdDestroyObject;
    private static int kCmdCmdDestroyKey;
    private static int kRpcRpcDestroyKey;
    private static int kCmdCmdIsParticleEnabled;
    private static int kRpcRpcIsParticleEnabled;
    private static int kCmdCmdSetFireExtinguisherParticleState;
    private static int kRpcRpcSetFireExtinguisherParticleState;
    private static int kCmdCmdSyncAnimationEffect;
    private static int kRpcRpcSyncAnimationEffect;
    private static int kCmdCmdDoor;
    private static int kRpcRpcDoor;
    private static int kCmdCmdDropEquippedItem;
    private static int kRpcRpcDropEquippedItem;
    private static int kCmdCmdPickUpObject;
    private static int kRpcRpcPickUpObject;
    private static int kCmdCmdThrowItem;
    private static int kRpcRpcThrowItem;
    private static int kCmdCmdSyncItemVelocity;
    private static int kRpcRpcSyncItemVelocity;

    /// <summary>
    /// Runs on a client for every player object it spawns, not only the local one, so the audio and
    /// the escape-menu reset repeat once per player. Invoke looks the methods up by name string, so
    /// renaming either method silently stops the delayed call.
    /// </summary>
    public override void OnStartClient()
    {
        // Goes through the property so SetSyncVar also marks dirty bit 1.
        NetworkisStanding = true;
        Invoke("SetRagDollLayerSoItDoesntCollideWithItemsThePlayerIsThrowing", 2);
        Invoke("UnpinWhenSomeoneJoins", 2);
        // Starts the AudioSource on NetworkController again each time any player object starts on
        // this client.
        NetworkController.instance.GetComponent<AudioSource>().Play();
        EscapeMenu.isEscapeEnabled = false; 
    }

    /// <summary>
    /// Only the host goes on. The command runs in place there, and its RPC then reaches every
    /// client, so each peer snaps all ragdolls once.
    /// </summary>
    void UnpinWhenSomeoneJoins()
    { 
        if(isServer)
        {
            CallCmdUnPinOnClientJoin();
        }
    }

    /// <summary>
    /// Server body: only relays to all clients through the RPC.
    /// </summary>
    [Command]
    private void CmdUnPinOnClientJoin()
    {
        CallRpcUnPinOnClientJoin();
    }

    /// <summary>
    /// Runs on each client for every entry in GameManager.playersList. Remote Toddlers get a fixed
    /// capsule height and center, while the local Toddler keeps its own values. Then every muscle
    /// of every player is moved onto its target's position.
    /// </summary>
    [ClientRpc]
    void RpcUnPinOnClientJoin()
    {
        foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
        {
            if (player.Value.tag == "Toddler" && !player.Value.isLocalPlayer)
            {
                CapsuleCollider col = player.Value.GetComponent<CapsuleCollider>();
                col.height = 1.186961f;
                col.center = new Vector3(0, 0.5434805f, 0);
            }
            foreach (Muscle muscle in player.Value.PM.muscles)
            {
                // Places the muscle directly at its target position, so the ragdoll lines up with
                // the animated pose at once.
                muscle.transform.position = muscle.target.position;
            }
        }
    }

    /// <summary>
    /// Runs two seconds after OnStartClient. For every listed player it zeroes each muscle's
    /// velocities and puts the GameObjects of joints named "hand" or "forearm" on layer 10; all
    /// other joints keep their layer.
    /// </summary>
    void SetRagDollLayerSoItDoesntCollideWithItemsThePlayerIsThrowing()
    {
        foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
        {
            foreach (var muscle in player.Value.PM.muscles)
            {
                muscle.ClearVelocities();
                if (muscle.joint.gameObject.name == "hand" || muscle.joint.gameObject.name == "forearm")
                {
                    muscle.joint.gameObject.layer = 10;
                }
            }
        }
    }

    /// <summary>
    /// Hides the prompt when this component is disabled, because Update no longer runs to hide it.
    /// </summary>
    void OnDisable()
    {
        interactText.gameObject.SetActive(false);
    }


    /// <summary>
    /// Runs whenever any player object is destroyed on this peer, remote ones included, and each
    /// time it hides the chat holder and resets the main menu.
    /// </summary>
    void OnDestroy()
    {
        ChatManager.instance.ChatHolder.gameObject.SetActive(false);
        LobbyManager.instance.ResetMainMenu();
    }

    /// <summary>
    /// Runs on the server only, via CallCmdCheckIfEveryoneSpawned or the InvokeCmd handler.
    /// </summary>
    [Command]
    public void CmdCheckIfEveryoneSpawned()
    {
        LobbyManager.instance.CheckIfEveryoneHasJoined();
    }

    /// <summary>
    /// Order matters: InitializeComponents fills rb, the controllers and cam before
    /// FreezeUntilEveryoneJoins uses them, and the ragdoll is teleported only after the muscles
    /// have been made kinematic.
    /// </summary>
    void Start()
    {
        InitializeComponents();
        FreezeUntilEveryoneJoins();
        LobbyManager.instance.OnPlayerLoadedIn();
        energy = maxEnergy;
        SetRagDollPosition();
        GrannyFunction();
    }

    /// <summary>
    /// The camera is found while it is still a child and is detached only afterwards, because
    /// transform.Find only searches children. PM's transform is detached the same way, so from here
    /// on neither moves with the player object's own transform.
    /// </summary>
    void InitializeComponents()
    {
        rb = GetComponent<Rigidbody>();
        characterController = GetComponent<MyThirdPersonCharacter>();
        userControler = GetComponent<MyThirdPersonUserControl>();
        cam = transform.Find("3rdPersonCamera").GetComponent<Camera>();
        cam.transform.SetParent(null);
        PM.transform.SetParent(null);
        tr = GetComponent<Transform>();
    }

    /// <summary>
    /// Every copy zeroes its capsule velocity and makes its muscles kinematic. Only the local
    /// player has its input disabled, and CanCharacterMove also returns early for other copies.
    /// </summary>
    void FreezeUntilEveryoneJoins()
    {
        if(isLocalPlayer)
        {
            // While NetworkController.hasEveryoneSpawned is false, CanCharacterMove disables the
            // controls whatever its argument.
            CanCharacterMove(false);
        }
        rb.velocity = Vector3.zero;
        foreach (Muscle muscle in PM.muscles) muscle.rigidbody.isKinematic = true;
        // In the editor with NetworkController.instance.isTesting set, the wait is skipped so a
        // single instance can be played alone.
        if (Application.isEditor && NetworkController.instance.isTesting)
        {
            NetworkController.hasEveryoneSpawned = true;
            // The flag must be set first; with hasEveryoneSpawned still false, this call would
            // disable the controls again.
            CanCharacterMove(true);
            GetComponent<Rigidbody>().isKinematic = false;
            ResetKinematicMuscles();
        }
    }

    /// <summary>
    /// Called from outside once all players are loaded. Controls come back only if
    /// NetworkController.hasEveryoneSpawned is already true, because CanCharacterMove checks that
    /// flag first.
    /// </summary>
    public void OnEveryoneLoadedIn()
    {
        CanCharacterMove(true);
        ResetKinematicMuscles();
    }

    /// <summary>
    /// Makes the capsule and every muscle non-kinematic again. It also disables the collider on
    /// every muscle named "foot", which throws if such a muscle has no Collider.
    /// </summary>
    void ResetKinematicMuscles()
    {
        GetComponent<Rigidbody>().isKinematic = false;
        foreach (Muscle muscle in PM.muscles)
        {
            muscle.rigidbody.isKinematic = false;
            if (muscle.name == "foot")
            {
                muscle.transform.GetComponent<Collider>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Moves PM's ragdoll to this player's current position and rotation.
    /// </summary>
    void SetRagDollPosition()
    {
        PM.Teleport(transform.position, transform.rotation, true);
    }

    /// <summary>
    /// Only the Toddler branch does anything: it cancels a pending ForceSetToddlerUI before
    /// scheduling a new one, so repeated calls within a second end in a single UI update.
    /// </summary>
    void GrannyFunction()
    {
        if (tag == "Granny")
        {
        }
        else if (tag == "Toddler")
        {
            CancelInvoke("ForceSetToddlerUI");
            Invoke("ForceSetToddlerUI", 1);
        }
    }

    /// <summary>
    /// Walks the fixed path LevelCanvas/LevelUI/TaskInfo/MissionText under NetworkController and
    /// replaces the mission text; any missing step throws.
    /// </summary>
    void ForceSetToddlerUI()
    {
        GameObject levelCanvas = NetworkController.instance.transform.Find("LevelCanvas").gameObject;
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text MissionText = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        MissionText.text = "Kill your grandmother.";
    }

    /// <summary>
    /// Server body: only logs an error.
    /// </summary>
    [Command]
    void CmdEnableDementiaMedication()
    {
        Debug.LogError("Not setup yet");
    }

    /// <summary>
    /// Only a pure client that owns this player asks for authority, sending its own tag; the host
    /// skips the request.
    /// </summary>
    void CheckToSetItemAuthority()
    {
        if (!isServer && isLocalPlayer)
        {
            CallCmdSetAuthorityForAllTaskObjects(tag);
        }
    }

    /// <summary>
    /// Standing players get a physics-driven capsule; otherwise the capsule is kinematic, so
    /// physics stops moving it.
    /// </summary>
    void SetCharacterCapsuleToKinematic(bool isStanding)
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        if (isStanding)
        {
            rb.isKinematic = false;
        }
        else
        {
            rb.isKinematic = true;
        }
    }

    /// <summary>
    /// Only the local player's copy changes anything. Until everyone has spawned, the controls are
    /// disabled and the velocity zeroed whatever canMove is, so a true argument only takes effect
    /// after that flag is set.
    /// </summary>
    public void CanCharacterMove(bool canMove)
    {
        if (!isLocalPlayer) return;
        if (!NetworkController.hasEveryoneSpawned)
        {
            rb.velocity = Vector3.zero;
            userControler.enabled = false;
            characterController.enabled = false;
        }
        else if (canMove)
        {
            userControler.enabled = true;
            characterController.enabled = true;
            // Resets the animator's Forward parameter, so re-enabled controls start from a
            // standstill rather than any value left from before.
            animator.SetFloat("Forward", 0);
        }
        else
        {
            rb.velocity = Vector3.zero;
            userControler.enabled = false;
            characterController.enabled = false;
        }
    }

    /// <summary>
    /// Negative energy is floored at 0 first. Regeneration adds Time.deltaTime times energyRegen,
    /// so with energyRegen 5 energy grows 5 per second. The last step can overshoot maxEnergy; the
    /// next frame clamps it back in the branch that does not refresh the bar.
    /// </summary>
    void RegainEnergy()
    {
        if (energy < 0) energy = 0;
        if (energy > maxEnergy)
        {
            energy = maxEnergy;
        }
        else
        {
            if (energy < maxEnergy)
            {
                energy += Time.deltaTime * energyRegen;
            }
            UpdateEnergyBar();
        }
    }

    /// <summary>
    /// Cost is the held item's ThrowableObject.energyCost times the charge as a percentage. With
    /// throwPower 15 of 30 the charge is 50 percent, so an energyCost of 0.2 removes 10 energy. The
    /// held item must have a ThrowableObject component.
    /// </summary>
    void ThrowingEnergyCost()
    {
        float currentThrowPowerProcent = (throwPower / maxThrowPower) * 100;
        float energyCost = equippedItem.Tr.GetComponent<ThrowableObject>().energyCost * currentThrowPowerProcent;
        energy -= energyCost;
    }

    /// <summary>
    /// Scales the bar's x by energy/maxEnergy and writes the rounded energy into the sibling
    /// EnergyText, which is looked up on every call; 42.6 energy shows "43" on a bar at 0.426 of
    /// full width when maxEnergy is 100.
    /// </summary>
    public void UpdateEnergyBar()
    {
        float fraction = energy / maxEnergy;
        energyBar.transform.localScale = new Vector3(1 * fraction, 1, 1);
        Text energyText = energyBar.transform.parent.Find("EnergyText").GetComponent<Text>();
        energyText.text = Mathf.RoundToInt(energy).ToString();
    }

    /// <summary>
    /// Charges throwPower, then caps it at the same share of maxThrowPower as the remaining energy
    /// share. With maxThrowPower 30 and energy 40 of 100 (40 percent), a charge of 18 (60 percent)
    /// is cut to 0.4 × 30 = 12, so power never outruns energy.
    /// </summary>
    void UpdatePowerBar()
    {
        if (throwPower < maxThrowPower)
        {
            throwPower += Time.deltaTime * throwPowerMultiplier;
            if (throwPower > maxThrowPower)
            {
                throwPower = maxThrowPower;
            }
        }
        float procentPower = (throwPower / maxThrowPower) * 100;
        float procentEnergy = (energy / maxEnergy) * 100;
        float calculatedLoss;
        if (procentEnergy < procentPower)
        {
            calculatedLoss = (procentEnergy / 100) * maxThrowPower;
            throwPower = calculatedLoss;
        }
        // Showing the bar here pairs with Update hiding it once throwing is false.
        powerBarHolder.gameObject.SetActive(true);
        float fraction = throwPower / maxThrowPower;
        greenPowerBar.transform.localScale = new Vector3(1 * fraction, 1, 1);
    }

    /// <summary>
    /// Entry point for LimbDetection calls: local call, then server command, then RPC, so
    /// LimbDetection.CallSpecificFunction runs with the same three strings on this player's copy on
    /// every client.
    /// </summary>
    public void CallLimbDetectionFunction(string playerID, string parameter, string muscleID)
    {
        CallCmdCallLimbDetectionFunction(playerID, parameter, muscleID);   
    }

    [Command]
    public void CmdCallLimbDetectionFunction(string playerID, string parameter, string muscleID)
    {
        CallRpcCallLimbDetectionFunction(playerID, parameter, muscleID);
    }

    [ClientRpc]
    public void RpcCallLimbDetectionFunction(string playerID, string parameter, string muscleID)
    {
        GetComponent<LimbDetection>().CallSpecificFunction(playerID, parameter, muscleID);
    }


    /// <summary>
    /// No isLocalPlayer guard here, so every copy of every player on this peer runs these steps
    /// each frame. Order: energy, ground check, throw flags, hiding the power bar, item input, then
    /// interaction.
    /// </summary>
    void Update()
    {
        RegainEnergy();

        CheckGroundStatus();

        // For Toddlers this sets isPlayerThrowing, and the next call sets the same field for every
        // tag, so the field always ends up equal to throwing.
        SlowToddlerMovement(throwing);

        DisableCharacterControllerRotationWhileThrowing(throwing);

        if (throwing)
        {
        }
        else
        {
            if (powerBarHolder.activeInHierarchy)
            {
                powerBarHolder.gameObject.SetActive(false);
            }
        }

        // The held item handles its own mouse input, and gets none while the escape menu is open.
        if (equippedItem != null && !EscapeMenu.isEscapeEnabled)
        {
            equippedItem.DetectMouseInput(this);
        }

        // Interaction needs the puppet in its Puppet state and base layer 0 in one of the three
        // named animator states; in any other case, such as being unpinned or throwing, the prompt
        // is hidden.
        if (Puppet.state == BehaviourPuppet.State.Puppet && (animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional") || animator.GetCurrentAnimatorStateInfo(0).IsName("Airborne") || animator.GetCurrentAnimatorStateInfo(0).IsName("Crouching")))
        {
            // GetKey is true on every frame the key is held, so CheckForInteractInput can run many
            // frames in a row.
            if (Input.GetKey(KeyBindings.InteractKey))
            {
                CheckForInteractInput(RayCastFunction);
            }
            else
            {
                CheckForInteractTextPopUp(RayCastFunction);
            }
        }
        else
        {
            EnableInteractText(false);
        }
    }

    /// <summary>
    /// Rewrites the prompt text with the current interact key on every call, even when hiding, then
    /// calls SetActive only when the visibility actually changes.
    /// </summary>
    void EnableInteractText(bool value)
    {
        interactText.GetComponent<Text>().text = "Press " + KeyBindings.InteractKey.ToString() + " to interact";
        if (value)
        {
            if (!interactText.activeInHierarchy)
            {
                interactText.gameObject.SetActive(true);
            }
        }
        else
        {
            if (interactText.activeInHierarchy)
            {
                interactText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Toddlers skip the check. For others a ray starts 0.1 above the pivot and goes down up to
    /// 1000 units. A hit distance of 2.5 means ground 2.4 below the pivot, which is over the limit
    /// of 2, so the puppet is unpinned. If nothing is hit, the state is left alone.
    /// </summary>
    void CheckGroundStatus()
    {
        if (tag == "Toddler")
        {
        }
        else
        {


            RaycastHit hit;
            if (Physics.Raycast(transform.position + Vector3.up * .1f, Vector3.down, out hit, 1000))
            {
                if (hit.distance > 2f)
                {
                    // fall animation
                    Puppet.SetState(BehaviourPuppet.State.Unpinned);
                }
                if(hit.collider == null)
                {
                    // fall animation
                    Puppet.SetState(BehaviourPuppet.State.Unpinned);
                }
            }
        }
    }

    /// <summary>
    /// Casts from the centre of the camera's viewport up to 7 units against interactableLayerMask,
    /// ignoring triggers. The result is the collider's own GameObject, which may be a child such as
    /// a doll bone rather than the object's root.
    /// </summary>
    GameObject RayCastFunction()
    {
        RaycastHit hit;
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if (Physics.Raycast(ray, out hit, 7f, interactableLayerMask, QueryTriggerInteraction.Ignore))
        {
            return hit.collider.gameObject;
        }
        else return null;
    }

    /// <summary>
    /// Hits that are null or whose tag is not listed are dropped first. After that the player's own
    /// tag picks the branch, and a player tagged neither Granny nor Toddler does nothing.
    /// </summary>
    void CheckForInteractInput(Func<GameObject> rayCastDelegate)
    {
        GameObject hit = rayCastDelegate();
        if (hit == null)
        {
            return;
        }
        else if (!listOfInteractableTags.Contains(hit.tag))
        {
            return;
        }
        else if (tag == "Granny")
        {
            if (hit.tag == "Interactable")
            {
                IHoldable item = hit.GetComponent<IHoldable>();
                if (item.CanPlayerPickUpThisObject(name))
                {
                    // Already holding something: the drop request carries the hit's name as
                    // newItem, so RpcDropEquippedItem equips it and has the local player send the
                    // pickup, swapping items in one exchange.
                    if (equippedItem != null)
                    {
                        CallCmdDropEquippedItem(equippedItem.Tr.name, name, hit.name);
                    }
                    else
                    {
                        // Set locally before the command, so later frames see the item at once;
                        // RpcPickUpObject only fills equippedItem when it is still null, so it
                        // keeps this value.
                        equippedItem = item;
                        equippedItem.PickUpObject(tag, name);
                        CallCmdPickUpObject(equippedItem.Tr.name, name);
                    }
                }
            }
            else if (hit.tag == "Door")
            {
                // The DoorScript is read from the root of the hit transform, so the door's
                // collider can sit anywhere under that root.
                Transform doorRoot = hit.transform.root;
                // Requests only go out while DoorScript.doorCD is above 2, which also keeps a held
                // key from sending one per frame.
                if (doorRoot.GetComponent<DoorScript>().doorCD > 2f)
                {
                    // Sends this player's current key count, so RpcDoor checks the count as it was
                    // on the sender.
                    CallCmdDoor(doorRoot.name, KeyAmount, name);
                }
            }
            if (hit.tag == "TaskObject")
            {
                // Granny only handles task objects flagged IsGrannyTaskObject and returns early on
                // the others.
                if (!hit.GetComponent<TaskItem>().IsGrannyTaskObject)
                {
                    return;
                }
                PTC.HandleTaskObject(hit.name);
            }
            else if (hit.tag == "BuffItem")
            {
                // Hides the buff object on this peer only.
                PTC.PickUpBuffForPlayer(hit.name, name);
                hit.gameObject.SetActive(false);
            }
        }
        else if (tag == "Toddler")
        {
            if (hit.tag == "Interactable")
            {
                IHoldable item = hit.GetComponent<IHoldable>();
                if (item.CanPlayerPickUpThisObject(name))
                {
                    if (equippedItem != null)
                    {
                        CallCmdDropEquippedItem(equippedItem.Tr.name, name, hit.name);
                    }
                    else
                    {
                        equippedItem = item;
                        equippedItem.PickUpObject(tag, name);
                        CallCmdPickUpObject(equippedItem.Tr.name, name);
                    }
                }
            }
            else if (hit.tag == "Door")
            {
                Transform doorRoot = hit.transform.root;
                if (doorRoot.GetComponent<DoorScript>().doorCD > 2f)
                {
                    CallCmdDoor(doorRoot.name, KeyAmount, name);
                }
            }
            else if (hit.tag == "Key")
            {
                // The collider is turned off right away, so the next frames of a held key cannot
                // hit this key again before RpcDestroyKey removes it.
                hit.GetComponent<MeshCollider>().enabled = false;
                KeyAmount += 1;
                UpdateKeyCounter();
                // Play Audio clip
                hit.GetComponent<TaskItem>().PlayTaskAudioClip();
                // The key is removed through the task object table on every client.
                CallCmdDestroyKey(hit.name);
            }
            
            if (hit.tag == "TaskObject")
            {
                // Toddler is the mirror of the Granny branch: objects flagged IsGrannyTaskObject
                // are skipped.
                if (hit.GetComponent<TaskItem>().IsGrannyTaskObject)
                {
                    return;
                }
                PTC.HandleTaskObject(hit.name);
            }
            else if (hit.tag == "HauntedDoll")
            {
                // The doll script sits either on the hit object itself or, when the hit is the
                // bone named "j_root", on an object above that bone's parent; a hit that fits
                // neither case does nothing.
                if (hit.GetComponent<HauntedDollScript>() != null) 
                {
                    hit.GetComponent<HauntedDollScript>().OnInteract(name);
                }
                else if(hit.transform.name == "j_root")
                {
                    hit.transform.parent.GetComponentInParent<HauntedDollScript>().OnInteract(name);
                }
            }
        }
    }

    /// <summary>
    /// Server body: hands the item id to GrannyTaskManager.
    /// </summary>
    [Command]
    void CmdOnItemCollected(string itemID)
    {
        GrannyTaskManager.instance.OnItemCollected(itemID);
    }

    void FindGTMInstance()
    {
        Debug.LogError("Spawned network objects");
        NetworkServer.SpawnObjects();
        CallCmdSetAuthorityForAllTaskObjects(name);
        if (FindObjectOfType<GrannyTaskManager>() == null)
        {
            Debug.LogError("there is no GTM instance");
        }
    }

    /// <summary>
    /// Runs the action immediately, on this peer only, with no networking.
    /// </summary>
    public void DelegateForFunctionsWithoutAuthority(Action action)
    {
        action();
    }

    /// <summary>
    /// Task item actions go local call, then server command. Only the command body decides what an
    /// index means.
    /// </summary>
    public void CallTaskFunctionOnServer(int index, string itemID)
    {
        CallCmdCallTaskFunctionOnServer(index, itemID);
    }

    /// <summary>
    /// Looks the task object up by itemID. For Granny task objects, index 0 removes the object
    /// through GrannyTaskManager. Any other index, and any non-Granny object, does nothing beyond
    /// the lookup.
    /// </summary>
    [Command]
    void CmdCallTaskFunctionOnServer(int index, string itemID)
    {
        TaskItem item = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();
        if (item.IsGrannyTaskObject)
        {
            if (index == 0)
            {
                GrannyTaskManager.instance.CmdRemoveTaskObject(itemID);
            }
            else if (index == 1)
            {
                Debug.LogError(123123123);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Server body. For each listed player whose tag equals playerTag, it gives that player's
    /// client connection authority over every child of the side's task container, over the matching
    /// entries in GameManager.taskObjects and over the side's task manager object. Any tag other
    /// than Granny or Toddler does nothing.
    /// </summary>
    [Command]
    void CmdSetAuthorityForAllTaskObjects(string playerTag)
    {
        if (playerTag == "Granny")
        {
            foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
            {
                if (player.Value.tag == "Granny")
                {
                    ItemManagerScript playerScript = player.Value;
                    foreach (Transform task in GrannyTaskManager.instance.transform.Find("GrannyTaskObjects"))
                    {
                        // connectionToClient belongs to that player's NetworkIdentity, so each
                        // loop hands authority to the player found in the list, not to whoever
                        // sent the command.
                        task.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                    }
                    // Second pass over GameManager.taskObjects, filtered by IsGrannyTaskObject; an
                    // object found in both collections is assigned twice.
                    foreach(KeyValuePair<string,GameObject> kvp in GameManager.taskObjects)
                    {
                        if(kvp.Value.GetComponent<TaskItem>().IsGrannyTaskObject)
                        {
                            kvp.Value.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                        }
                    }
                    GrannyTaskManager.instance.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                }
            }
        }
        else if (playerTag == "Toddler")
        {
            foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
            {
                if (player.Value.tag == "Toddler")
                {
                    ItemManagerScript playerScript = player.Value;
                    foreach (Transform task in ToddlerTaskManager.instance.transform.Find("ToddlerTaskObjects"))
                    {
                        task.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                    }
                    // Same second pass for the Toddler side, keeping only objects not flagged
                    // IsGrannyTaskObject.
                    foreach (KeyValuePair<string, GameObject> kvp in GameManager.taskObjects)
                    {
                        if(!kvp.Value.GetComponent<TaskItem>().IsGrannyTaskObject)
                        {
                            kvp.Value.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                        }
                    }
                    ToddlerTaskManager.instance.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(playerScript.GetComponent<NetworkIdentity>().connectionToClient);
                }
            }
        }
    }

    /// <summary>
    /// Granny has no key label and returns early. Other players write to Canvas/CurrentKeysText
    /// under their own transform, so a count of 3 shows "Keys: 3".
    /// </summary>
    void UpdateKeyCounter()
    {
        if(tag == "Granny")
        {
            return;
        }
        transform.Find("Canvas").Find("CurrentKeysText").GetComponent<Text>().text = "Keys: " + KeyAmount;
    }

    /// <summary>
    /// Health changes go local call, then server command, then RPC.
    /// </summary>
    public void GrannyUpdateHealthBar(float health, float dropDownHPAmount, bool addHP, string playerID)
    {
        CallCmdGrannyUpdateHealthBar(health, dropDownHPAmount, addHP, playerID);
    }

    [Command]
    void CmdGrannyUpdateHealthBar(float health, float dropDownHPAmount, bool addHP, string playerID)
    {
        CallRpcGrannyUpdateHealthBar(health, dropDownHPAmount, addHP, playerID);
    }

    /// <summary>
    /// Every client looks for the player whose name equals playerID and calls CmdUpdateHealthUI on
    /// that copy's HealthScript; if no name matches, nothing happens.
    /// </summary>
    [ClientRpc]
    void RpcGrannyUpdateHealthBar(float health, float dropDownHPAmount, bool addHP, string playerID)
    {
        foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
        {
            if (player.Value.name == playerID)
            {
                player.Value.GetComponent<HealthScript>().CmdUpdateHealthUI(health, dropDownHPAmount, addHP, playerID);
            }
        }
    }

    public void DestroyObject(string itemID)
    {
        CallCmdDestroyObject(itemID);
    }

    /// <summary>
    /// Unknown ids are ignored because of the ContainsKey check. Known ones are destroyed with
    /// NetworkServer.Destroy, which removes the object on all clients.
    /// </summary>
    [Command]
    void CmdDestroyObject(string itemID)
    {
        if (GameManager.itemsList.ContainsKey(itemID))
        {
            GameObject item = GameManager.GetItem(itemID).Tr.gameObject;
            NetworkServer.Destroy(item);
        }             
    }

    /// <summary>
    /// Server body: only forwards the key id to all clients.
    /// </summary>
    [Command]
    void CmdDestroyKey(string itemID)
    {
        CallRpcDestroyKey(itemID);
    }

    /// <summary>
    /// Each client destroys its own copy with a plain Destroy; the server does not despawn it over
    /// the network.
    /// </summary>
    [ClientRpc]
    void RpcDestroyKey(string itemID)
    {
        Destroy(GameManager.GetTaskObject(itemID).gameObject);
    }




    /// <summary>
    /// Decides whether the prompt is shown. TaskObjects need a child named "LightBeam" whose tag
    /// equals the player's tag; without the child the Find call returns null and reading its tag
    /// throws. Holdables must accept this player and must not sit on a Granny or Toddler or be the
    /// item already held. Any other listed tag shows the prompt, and unlisted tags or no hit hide
    /// it.
    /// </summary>
    void CheckForInteractTextPopUp(System.Func<GameObject> rayCastDelegate)
    {
        GameObject hit = rayCastDelegate();
        if (hit != null)
        {
            if (hit.tag == "TaskObject")
            {
                if (tag != hit.transform.Find("LightBeam").tag)
                {
                    EnableInteractText(false);
                    return;
                }
            }
            if (listOfInteractableTags.Contains(hit.tag))
            {
                if (hit.tag == "Interactable")
                {
                    if (hit.GetComponent<IHoldable>().CanPlayerPickUpThisObject(name))
                    {
                        // With no parent the item lies free in the world, so it can be picked up.
                        if (hit.transform.parent == null)
                        {
                            EnableInteractText(true);
                        }
                        else if (equippedItem == null || equippedItem.Tr.name != hit.name)
                        {
                            if (hit.transform.parent.tag != "Granny" && hit.transform.parent.tag != "Toddler")
                            {
                                EnableInteractText(true);
                            }
                            else
                            {
                                EnableInteractText(false);
                            }
                        }
                        else if (equippedItem != null)
                        {
                            if (equippedItem.Tr.name != hit.name)
                            {
                                EnableInteractText(true);
                            }
                            else
                            {
                                EnableInteractText(false);
                            }
                        }
                    }
                    else
                    {
                        EnableInteractText(false);
                    }
                }
                else
                {
                    EnableInteractText(true);
                }
            }
            else
            {
                EnableInteractText(false);
            }
        }
        else
        {
            EnableInteractText(false);
        }
    }

    /// <summary>
    /// Only Toddlers change isPlayerThrowing here.
    /// </summary>
    void SlowToddlerMovement(bool isSlowed)
    {
        if (tag == "Toddler")
        {
            characterController.isPlayerThrowing = isSlowed;
        }
    }

    /// <summary>
    /// Writes the same field as SlowToddlerMovement, unconditionally, and runs after it in Update.
    /// </summary>
    void DisableCharacterControllerRotationWhileThrowing(bool value)
    {
        characterController.isPlayerThrowing = value;
    }

    /// <summary>
    /// Turns the player toward the camera-relative move direction, then subtracts turnOffset from
    /// the yaw. Default speed is 10; Granny turns at 2.5, or 1 when turnOffset is positive. At 60
    /// fps a speed of 10 closes about 10 × 0.0167 ≈ 17 percent of the gap each frame.
    /// </summary>
    public void ApplyTurnRotation(float turnOffset)
    {
        float turnspeed = 10f;
        if (tag == "Granny")
        {
            turnspeed = 2.5f;
            if (turnOffset > 0)
            {
                turnspeed = 1f;
            }
        }
        float h = Input.GetAxis("Horizontal");
        // Vertical input is clamped to between 0.5 and 1, so the move vector always keeps a
        // forward part even with no key pressed, and LookRotation never gets a zero vector from
        // straight-ahead input.
        float v = Mathf.Clamp(Input.GetAxis("Vertical"), .5f, 1f);

        // calculate camera relative direction to move:
        Vector3 m_CamForward = Vector3.Scale(cam.transform.forward, new Vector3(1, 0, 1)).normalized;
        Vector3 m_Move = v * m_CamForward + h * cam.transform.right;

        Quaternion qTo = Quaternion.LookRotation(m_Move);
        transform.rotation = Quaternion.Lerp(transform.rotation, qTo, Time.deltaTime * turnspeed);

        // Pitch and roll are zeroed and turnOffset is taken off the yaw; a yaw of 90 with
        // turnOffset 15 ends at 75.
        transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y - turnOffset, 0f);
    }
    /// <summary>
    /// Particle toggles go local call, then server command, then RPC, so every client shows or
    /// hides the item's particle.
    /// </summary>
    public void IsParticleActive(bool value, string itemID)
    {
        CallCmdIsParticleEnabled(value, itemID);
    }

    [Command]
    public void CmdIsParticleEnabled(bool value, string itemID)
    {
        CallRpcIsParticleEnabled(value, itemID);
    }

    /// <summary>
    /// The item must have a ShootableObject component with a particle assigned; otherwise this
    /// throws on the client.
    /// </summary>
    [ClientRpc]
    public void RpcIsParticleEnabled(bool value, string itemID)
    {
        GameManager.GetItem(itemID).Tr.GetComponent<ShootableObject>().particle.gameObject.SetActive(value);
    }

    /// <summary>
    /// Same relay as IsParticleActive, setting FireExtinguisher.isEmitting on every client.
    /// </summary>
    public void SetFireExtinguisherParticleState(bool value, string itemID)
    {
        CallCmdSetFireExtinguisherParticleState(value, itemID);
    }

    [Command]
    public void CmdSetFireExtinguisherParticleState(bool value, string itemID)
    {
        CallRpcSetFireExtinguisherParticleState(value, itemID);
    }

    [ClientRpc]
    public void RpcSetFireExtinguisherParticleState(bool value, string itemID)
    {
        GameManager.GetItem(itemID).Tr.GetComponent<FireExtinguisher>().isEmitting = value;
    }

    /// <summary>
    /// Hit effects go local call, then server command, then RPC, and are applied to the player
    /// named by playerID rather than to the sender.
    /// </summary>
    public void PlayAnimationEffect(string effectName, float effectDuration ,string playerID)
    {
        CallCmdSyncAnimationEffect(effectName, effectDuration ,playerID);
    }

    [Command]
    public void CmdSyncAnimationEffect(string effectName, float effectDuration ,string playerID)
    {
        CallRpcSyncAnimationEffect(effectName, effectDuration ,playerID);
    }

    /// <summary>
    /// On every client, the target player's copy stops throwing, plays the damage sound, unpins its
    /// puppet and starts the fall animation. Only the copy that is the target's local player also
    /// loses its controls, and nothing here gives them back.
    /// </summary>
    [ClientRpc]
    public void RpcSyncAnimationEffect(string effectName, float effectDuration, string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);

        player.ResetThrowing();
        player.GetComponent<AudioController>().PlayTakeDamageAudioClip();
        player.Puppet.SetState(BehaviourPuppet.State.Unpinned);
        player.fallAnimController.SetFallAnimation(effectName, effectDuration);
        if (player.isLocalPlayer)
        {
            player.CanCharacterMove(false);
        }
    }


    /// <summary>
    /// Server body: forwards the sender's key count unchanged to every client.
    /// </summary>
    [Command]
    void CmdDoor(string doorID, int keyAmount, string playerID)
    {
        CallRpcDoor(doorID, keyAmount, playerID);
    }

    /// <summary>
    /// Each client finds the door by id and passes the key count and this object's name to
    /// DoorScript.CheckDoor.
    /// </summary>
    [ClientRpc]
    void RpcDoor(string doorID, int keyAmount, string playerID)
    {
        DoorScript script = GameManager.GetDoor(doorID);
        script.CheckDoor(keyAmount, name);
    }

    /// <summary>
    /// Updates the synced flag through NetworkisStanding, then sets the capsule to kinematic when
    /// not standing and to physics-driven when standing.
    /// </summary>
    public void CheckIfStanding(bool standing)
    {
        NetworkisStanding = standing;
        SetCharacterCapsuleToKinematic(standing);

        if (tag == "Toddler")
        {
            if (!standing)
            {
            }
            else
            {
            }
        }
    }

    /// <summary>
    /// Clears the charge and the throwing flags, and sets animator speed back to 1 in case it was
    /// changed during the throw.
    /// </summary>
    public void ResetThrowing()
    {
        throwing = false;
        throwPower = 0;
        animator.speed = 1;
        animator.SetBool("IsThrowing", false);
    }

    #region ItemNetworking

    /// <summary>
    /// Drops go local call, then server command, then RPC; newItem is either a name to equip next
    /// or an empty string.
    /// </summary>
    public void DropEquippedItem(string itemID, string playerID, string newItem)
    {
        CallCmdDropEquippedItem(itemID, playerID, newItem);
    }

    [Command]
    public void CmdDropEquippedItem(string itemID, string playerID, string newItem)
    {
        CallRpcDropEquippedItem(itemID, playerID, newItem);
    }

    /// <summary>
    /// Runs on every client. The named player's hands are emptied. With more than one child under
    /// throwingHand, every child is released whatever itemID is; otherwise only the item itemID
    /// names is released. Each released item is unparented, made non-kinematic, gets its
    /// NetworkTransform back and has any ShootableObject particle turned off.
    /// </summary>
    [ClientRpc]
    public void RpcDropEquippedItem(string itemID, string playerID, string newItem)
    {
        ItemManagerScript playerScript = GameManager.FindPlayerByID(playerID);
        playerScript.equippedItem = null;
        if(playerScript.throwingHand.childCount > 1)
        {
            // Counts down because SetParent(null) takes the child out of the hand, which shifts
            // the later indices. Every child must carry an IHoldable or the next lines throw.
            for (int i = playerScript.throwingHand.childCount - 1; i >= 0; i--)
            {
                Transform item = playerScript.throwingHand.GetChild(i);
                item.GetComponent<IHoldable>().Tr.SetParent(null);
                item.GetComponent<IHoldable>().Tr.GetComponent<Rigidbody>().isKinematic = false;
                item.GetComponent<IHoldable>().Tr.GetComponent<NetworkTransform>().enabled = true;
                if (item.GetComponent<ShootableObject>() != null)
                {
                    item.GetComponent<ShootableObject>().particle.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            IHoldable item = GameManager.GetItem(itemID);
            item.Tr.SetParent(null);
            item.Tr.GetComponent<Rigidbody>().isKinematic = false;
            item.Tr.GetComponent<NetworkTransform>().enabled = true;
            if (item.Tr.GetComponent<ShootableObject>() != null)
            {
                if (item.Tr.GetComponent<ShootableObject>().particle != null)
                {
                    item.Tr.GetComponent<ShootableObject>().particle.gameObject.SetActive(false);
                }
            }
        }
        // An empty string means a plain drop. Otherwise the new item is equipped on every client,
        // and only the copy that is the local player sends the pickup command.
        if (newItem != "")
        {
            playerScript.equippedItem = GameManager.GetItem(newItem);
            // isLocalPlayer belongs to the object this RPC runs on, which is the object the drop
            // command was sent through.
            if (isLocalPlayer)
            {
                CallCmdPickUpObject(playerScript.equippedItem.Tr.name, playerScript.name);
            }
        }
    }

    /// <summary>
    /// Server body: forwards the item id and player id to every client.
    /// </summary>
    [Command]
    public void CmdPickUpObject(string itemID, string playerID)
    {
        CallRpcPickUpObject(itemID, playerID);
    }

    /// <summary>
    /// Every client parents the item under the picker's throwingHand and calls PickUpObject with
    /// the picker's tag and name. equippedItem is filled only if still empty, so a value set by the
    /// local pickup or the swap is kept.
    /// </summary>
    [ClientRpc]
    void RpcPickUpObject(string itemID, string playerID)
    {
        GameObject itemObj = GameManager.GetItem(itemID).Tr.gameObject;
        ItemManagerScript playerScript = GameManager.FindPlayerByID(playerID);
        itemObj.transform.SetParent(playerScript.throwingHand);
        itemObj.GetComponent<IHoldable>().PickUpObject(playerScript.tag, playerScript.name);
        if (playerScript.equippedItem == null)
        {
            playerScript.equippedItem = itemObj.GetComponent<IHoldable>();
        }
    }

    /// <summary>
    /// Local throw. The aim is found along a ray through the screen centre with no length limit,
    /// and hits are sorted nearest first. The first hit on the other role's player takes the aim at
    /// once. Otherwise the aim goes to the hit point closest to the player's own position that is
    /// neither same-tagged nor the held item. With no hits the aim is camera forward times
    /// throwPower.
    /// </summary>
    public void ThrowItem()
    {
        animator.SetBool("IsThrowing", false);
        animator.SetBool("IsThrowingBigObject", false);
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit[] hits = Physics.RaycastAll(ray);
        // Sorting nearest first means the opposing-player check stops at the nearest opposing hit
        // along the ray.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        Vector3 dir = Vector3.zero;
        float minDistance = 10000000;
        if (hits.Length == 0)
        {
            // didn't hit anything
            dir = cam.transform.forward * throwPower;
        }
        else
        {
            foreach (RaycastHit h in hits)
            {
                // && binds tighter than ||, so this reads (hit Granny and thrower Toddler) or (hit
                // Toddler and thrower Granny).
                if (h.collider.tag == "Granny" && tag == "Toddler" || h.collider.tag == "Toddler" && tag == "Granny")
                {
                    dir = h.point - equippedItem.Tr.position;
                    break;
                }
                // Distance is measured from tr, the player, not from the camera, so the chosen
                // point can differ from the first hit along the ray.
                float distance = Vector3.Distance(h.point, tr.position);
                if (distance < minDistance && h.transform.tag != tag && h.collider.name != equippedItem.Tr.name)
                {
                    dir = h.point - equippedItem.Tr.position;
                    minDistance = distance;
                }
            }
        }

        // The predicted velocity has magnitude throwPower/30 along the aim: power 30 gives 1 and
        // power 15 gives 0.5. If every hit was filtered out, dir stays zero and so does this.
        Vector3 syncDir = dir.normalized * (throwPower / 30);

        // The throw runs locally first, with throwPower passed both as the second and third
        // argument.
        equippedItem.Tr.GetComponent<ThrowableObject>().ThrowItem(dir, throwPower, throwPower, maxThrowPower);
        // prediction until server update
        equippedItem.Tr.GetComponent<Rigidbody>().velocity = syncDir;
        // Both commands name the item by its transform name, so they must be sent before
        // equippedItem is cleared on the next line.
        CallCmdThrowItem(equippedItem.Tr.name, transform.name, dir, throwPower);
        CallCmdSyncItemVelocity(equippedItem.Tr.name, syncDir);
        equippedItem = null;
    }

    [Command]
    void CmdThrowItem(string itemID, string playerID, Vector3 throwDir, float power)
    {
        CallRpcThrowItem(itemID, playerID, throwDir, power);
    }

    /// <summary>
    /// Runs on every client, the thrower's own included. The thrower's copy takes the sent power
    /// for the call, ThrowableObject.ThrowItem runs with the sent direction and power, and
    /// afterwards the copy's throwPower goes back to 0 and this object's equippedItem is cleared.
    /// </summary>
    [ClientRpc]
    void RpcThrowItem(string itemID, string playerID, Vector3 throwDir, float power)
    {
        ItemManagerScript playerScript = GameManager.FindPlayerByID(playerID);
        playerScript.throwPower = power;
        ThrowableObject item = GameManager.GetItem(itemID).Tr.gameObject.GetComponent<ThrowableObject>();
        item.ThrowItem(throwDir, power, throwPower, maxThrowPower);
        playerScript.throwPower = 0;
        equippedItem = null;
    }

    /// <summary>
    /// Server body: forwards the predicted velocity to every client.
    /// </summary>
    [Command]
    void CmdSyncItemVelocity(string itemID, Vector3 velocity)
    {
        CallRpcSyncItemVelocity(itemID, velocity);
    }

    /// <summary>
    /// Each client hands the velocity to ThrowableObject.SyncVelocity for the named item.
    /// </summary>
    [ClientRpc]
    void RpcSyncItemVelocity(string itemID, Vector3 velocity)
    {
        ThrowableObject item = GameManager.GetItem(itemID).Tr.GetComponent<ThrowableObject>();
        item.SyncVelocity(velocity);
    }


    #endregion

    void UNetVersion()
    {
    }

    /// <summary>
    /// The setter goes through SetSyncVar with mask 1u, which marks dirty bit 1; that is the bit
    /// OnSerialize and OnDeserialize test.
    /// </summary>
    public bool NetworkisStanding
    {
        get
        {
            return isStanding;
        }
        set
        {
            SetSyncVar<bool>(value, ref isStanding, 1u);
        }
    }

    /// <summary>
    /// Server-side handler for an incoming command: it refuses to run when no server is active and
    /// otherwise calls the command body on the target object. The following Invoke handlers read
    /// their arguments in exactly the order the matching CallCmd wrapper wrote them.
    /// </summary>
    protected static void InvokeCmdCmdUnPinOnClientJoin(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdUnPinOnClientJoin called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdUnPinOnClientJoin();
    }

    /// <summary>
    /// No arguments follow the header for this command.
    /// </summary>
    protected static void InvokeCmdCmdCheckIfEveryoneSpawned(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCheckIfEveryoneSpawned called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdCheckIfEveryoneSpawned();
    }

    protected static void InvokeCmdCmdEnableDementiaMedication(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdEnableDementiaMedication called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdEnableDementiaMedication();
    }

    /// <summary>
    /// Reads three strings in the order playerID, parameter, muscleID, matching
    /// CallCmdCallLimbDetectionFunction.
    /// </summary>
    protected static void InvokeCmdCmdCallLimbDetectionFunction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCallLimbDetectionFunction called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdCallLimbDetectionFunction(reader.ReadString(), reader.ReadString(), reader.ReadString());
    }

    protected static void InvokeCmdCmdOnItemCollected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdOnItemCollected called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdOnItemCollected(reader.ReadString());
    }

    /// <summary>
    /// The index travels as a packed unsigned value and is cast back to int, so a negative index
    /// survives the round trip: -1 becomes 4294967295 and then -1 again.
    /// </summary>
    protected static void InvokeCmdCmdCallTaskFunctionOnServer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdCallTaskFunctionOnServer called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdCallTaskFunctionOnServer((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdSetAuthorityForAllTaskObjects(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetAuthorityForAllTaskObjects called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdSetAuthorityForAllTaskObjects(reader.ReadString());
    }

    /// <summary>
    /// Reads two floats, a bool and a string, in the order health, dropDownHPAmount, addHP,
    /// playerID.
    /// </summary>
    protected static void InvokeCmdCmdGrannyUpdateHealthBar(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdGrannyUpdateHealthBar called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdGrannyUpdateHealthBar(reader.ReadSingle(), reader.ReadSingle(), reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeCmdCmdDestroyObject(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdDestroyObject called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdDestroyObject(reader.ReadString());
    }

    protected static void InvokeCmdCmdDestroyKey(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdDestroyKey called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdDestroyKey(reader.ReadString());
    }

    protected static void InvokeCmdCmdIsParticleEnabled(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdIsParticleEnabled called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdIsParticleEnabled(reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeCmdCmdSetFireExtinguisherParticleState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetFireExtinguisherParticleState called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdSetFireExtinguisherParticleState(reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeCmdCmdSyncAnimationEffect(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSyncAnimationEffect called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdSyncAnimationEffect(reader.ReadString(), reader.ReadSingle(), reader.ReadString());
    }

    /// <summary>
    /// The key count comes back from a packed unsigned value to int, the same way as the task
    /// index.
    /// </summary>
    protected static void InvokeCmdCmdDoor(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdDoor called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdDoor(reader.ReadString(), (int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdDropEquippedItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdDropEquippedItem called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdDropEquippedItem(reader.ReadString(), reader.ReadString(), reader.ReadString());
    }

    protected static void InvokeCmdCmdPickUpObject(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdPickUpObject called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdPickUpObject(reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads item id, player id, the Vector3 direction and the float power, matching
    /// CallCmdThrowItem.
    /// </summary>
    protected static void InvokeCmdCmdThrowItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdThrowItem called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdThrowItem(reader.ReadString(), reader.ReadString(), reader.ReadVector3(), reader.ReadSingle());
    }

    protected static void InvokeCmdCmdSyncItemVelocity(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSyncItemVelocity called on client.");
            return;
        }
        ((ItemManagerScript)obj).CmdSyncItemVelocity(reader.ReadString(), reader.ReadVector3());
    }

    /// <summary>
    /// Pattern shared by every CallCmd wrapper. With no active client it logs and stops. On a host
    /// it runs the command body in place without sending anything. Otherwise it writes the header,
    /// this command's id, this object's netId and then the arguments, and sends the command on
    /// channel 0.
    /// </summary>
    public void CallCmdUnPinOnClientJoin()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdUnPinOnClientJoin called on server.");
            return;
        }
        if (isServer)
        {
            CmdUnPinOnClientJoin();
            return;
        }
        // The order of these writes is the order the matching Invoke handler reads, so any change
        // must be made on both sides.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdUnPinOnClientJoin);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdUnPinOnClientJoin");
    }

    public void CallCmdCheckIfEveryoneSpawned()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCheckIfEveryoneSpawned called on server.");
            return;
        }
        if (isServer)
        {
            CmdCheckIfEveryoneSpawned();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdCheckIfEveryoneSpawned);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdCheckIfEveryoneSpawned");
    }

    public void CallCmdEnableDementiaMedication()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdEnableDementiaMedication called on server.");
            return;
        }
        if (isServer)
        {
            CmdEnableDementiaMedication();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdEnableDementiaMedication);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdEnableDementiaMedication");
    }

    /// <summary>
    /// Three strings follow the netId, in the order the Invoke handler reads them.
    /// </summary>
    public void CallCmdCallLimbDetectionFunction(string playerID, string parameter, string muscleID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCallLimbDetectionFunction called on server.");
            return;
        }
        if (isServer)
        {
            CmdCallLimbDetectionFunction(playerID, parameter, muscleID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdCallLimbDetectionFunction);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(playerID);
        networkWriter.Write(parameter);
        networkWriter.Write(muscleID);
        base.SendCommandInternal(networkWriter, 0, "CmdCallLimbDetectionFunction");
    }

    public void CallCmdOnItemCollected(string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdOnItemCollected called on server.");
            return;
        }
        if (isServer)
        {
            CmdOnItemCollected(itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdOnItemCollected);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdOnItemCollected");
    }

    /// <summary>
    /// The index is written as a packed unsigned value after a uint cast.
    /// </summary>
    public void CallCmdCallTaskFunctionOnServer(int index, string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdCallTaskFunctionOnServer called on server.");
            return;
        }
        if (isServer)
        {
            CmdCallTaskFunctionOnServer(index, itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdCallTaskFunctionOnServer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)index);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdCallTaskFunctionOnServer");
    }

    /// <summary>
    /// Sends the tag string; the server body matches it against "Granny" and "Toddler".
    /// </summary>
    public void CallCmdSetAuthorityForAllTaskObjects(string playerTag)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetAuthorityForAllTaskObjects called on server.");
            return;
        }
        if (isServer)
        {
            CmdSetAuthorityForAllTaskObjects(playerTag);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetAuthorityForAllTaskObjects);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(playerTag);
        base.SendCommandInternal(networkWriter, 0, "CmdSetAuthorityForAllTaskObjects");
    }

    /// <summary>
    /// Writes health, dropDownHPAmount, addHP and playerID in that order.
    /// </summary>
    public void CallCmdGrannyUpdateHealthBar(float health, float dropDownHPAmount, bool addHP, string playerID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdGrannyUpdateHealthBar called on server.");
            return;
        }
        if (isServer)
        {
            CmdGrannyUpdateHealthBar(health, dropDownHPAmount, addHP, playerID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdGrannyUpdateHealthBar);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(health);
        networkWriter.Write(dropDownHPAmount);
        networkWriter.Write(addHP);
        networkWriter.Write(playerID);
        base.SendCommandInternal(networkWriter, 0, "CmdGrannyUpdateHealthBar");
    }

    public void CallCmdDestroyObject(string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdDestroyObject called on server.");
            return;
        }
        if (isServer)
        {
            CmdDestroyObject(itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdDestroyObject);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdDestroyObject");
    }

    /// <summary>
    /// Only the key's id is sent; the key count itself stays on the collecting peer.
    /// </summary>
    public void CallCmdDestroyKey(string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdDestroyKey called on server.");
            return;
        }
        if (isServer)
        {
            CmdDestroyKey(itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdDestroyKey);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdDestroyKey");
    }

    public void CallCmdIsParticleEnabled(bool value, string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdIsParticleEnabled called on server.");
            return;
        }
        if (isServer)
        {
            CmdIsParticleEnabled(value, itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdIsParticleEnabled);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(value);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdIsParticleEnabled");
    }

    public void CallCmdSetFireExtinguisherParticleState(bool value, string itemID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetFireExtinguisherParticleState called on server.");
            return;
        }
        if (isServer)
        {
            CmdSetFireExtinguisherParticleState(value, itemID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSetFireExtinguisherParticleState);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(value);
        networkWriter.Write(itemID);
        base.SendCommandInternal(networkWriter, 0, "CmdSetFireExtinguisherParticleState");
    }

    /// <summary>
    /// Writes effectName, effectDuration and playerID, the same order RpcSyncAnimationEffect reads
    /// them.
    /// </summary>
    public void CallCmdSyncAnimationEffect(string effectName, float effectDuration, string playerID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSyncAnimationEffect called on server.");
            return;
        }
        if (isServer)
        {
            CmdSyncAnimationEffect(effectName, effectDuration, playerID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSyncAnimationEffect);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(effectName);
        networkWriter.Write(effectDuration);
        networkWriter.Write(playerID);
        base.SendCommandInternal(networkWriter, 0, "CmdSyncAnimationEffect");
    }

    /// <summary>
    /// The key count is written as a packed unsigned value, matching the read in InvokeCmdCmdDoor.
    /// </summary>
    public void CallCmdDoor(string doorID, int keyAmount, string playerID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdDoor called on server.");
            return;
        }
        if (isServer)
        {
            CmdDoor(doorID, keyAmount, playerID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdDoor);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(doorID);
        networkWriter.WritePackedUInt32((uint)keyAmount);
        networkWriter.Write(playerID);
        base.SendCommandInternal(networkWriter, 0, "CmdDoor");
    }

    /// <summary>
    /// newItem is always written, even when it is an empty string.
    /// </summary>
    public void CallCmdDropEquippedItem(string itemID, string playerID, string newItem)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdDropEquippedItem called on server.");
            return;
        }
        if (isServer)
        {
            CmdDropEquippedItem(itemID, playerID, newItem);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdDropEquippedItem);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        networkWriter.Write(newItem);
        base.SendCommandInternal(networkWriter, 0, "CmdDropEquippedItem");
    }

    public void CallCmdPickUpObject(string itemID, string playerID)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdPickUpObject called on server.");
            return;
        }
        if (isServer)
        {
            CmdPickUpObject(itemID, playerID);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdPickUpObject);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        base.SendCommandInternal(networkWriter, 0, "CmdPickUpObject");
    }

    /// <summary>
    /// Writes the direction as a Vector3 followed by the power as a float.
    /// </summary>
    public void CallCmdThrowItem(string itemID, string playerID, Vector3 throwDir, float power)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdThrowItem called on server.");
            return;
        }
        if (isServer)
        {
            CmdThrowItem(itemID, playerID, throwDir, power);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdThrowItem);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        networkWriter.Write(throwDir);
        networkWriter.Write(power);
        base.SendCommandInternal(networkWriter, 0, "CmdThrowItem");
    }

    /// <summary>
    /// Carries the locally predicted velocity computed in ThrowItem.
    /// </summary>
    public void CallCmdSyncItemVelocity(string itemID, Vector3 velocity)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSyncItemVelocity called on server.");
            return;
        }
        if (isServer)
        {
            CmdSyncItemVelocity(itemID, velocity);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdSyncItemVelocity);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(velocity);
        base.SendCommandInternal(networkWriter, 0, "CmdSyncItemVelocity");
    }

    /// <summary>
    /// Client-side handler for an incoming RPC: it refuses to run when no client is active and
    /// otherwise calls the RPC body on the target object. The following Invoke handlers read their
    /// arguments in the order the matching CallRpc wrapper wrote them.
    /// </summary>
    protected static void InvokeRpcRpcUnPinOnClientJoin(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUnPinOnClientJoin called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcUnPinOnClientJoin();
    }

    protected static void InvokeRpcRpcCallLimbDetectionFunction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCallLimbDetectionFunction called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcCallLimbDetectionFunction(reader.ReadString(), reader.ReadString(), reader.ReadString());
    }

    /// <summary>
    /// Reads two floats, a bool and a string, matching CallRpcGrannyUpdateHealthBar.
    /// </summary>
    protected static void InvokeRpcRpcGrannyUpdateHealthBar(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcGrannyUpdateHealthBar called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcGrannyUpdateHealthBar(reader.ReadSingle(), reader.ReadSingle(), reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeRpcRpcDestroyKey(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDestroyKey called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcDestroyKey(reader.ReadString());
    }

    protected static void InvokeRpcRpcIsParticleEnabled(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIsParticleEnabled called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcIsParticleEnabled(reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeRpcRpcSetFireExtinguisherParticleState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetFireExtinguisherParticleState called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcSetFireExtinguisherParticleState(reader.ReadBoolean(), reader.ReadString());
    }

    protected static void InvokeRpcRpcSyncAnimationEffect(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSyncAnimationEffect called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcSyncAnimationEffect(reader.ReadString(), reader.ReadSingle(), reader.ReadString());
    }

    /// <summary>
    /// Reads the door id, the key count as a packed unsigned value cast to int, and the player id.
    /// </summary>
    protected static void InvokeRpcRpcDoor(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDoor called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcDoor(reader.ReadString(), (int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    /// <summary>
    /// Reads item id, player id and newItem; an empty newItem arrives as an empty string.
    /// </summary>
    protected static void InvokeRpcRpcDropEquippedItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDropEquippedItem called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcDropEquippedItem(reader.ReadString(), reader.ReadString(), reader.ReadString());
    }

    protected static void InvokeRpcRpcPickUpObject(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPickUpObject called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcPickUpObject(reader.ReadString(), reader.ReadString());
    }

    protected static void InvokeRpcRpcThrowItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcThrowItem called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcThrowItem(reader.ReadString(), reader.ReadString(), reader.ReadVector3(), reader.ReadSingle());
    }

    protected static void InvokeRpcRpcSyncItemVelocity(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSyncItemVelocity called on server.");
            return;
        }
        ((ItemManagerScript)obj).RpcSyncItemVelocity(reader.ReadString(), reader.ReadVector3());
    }

    /// <summary>
    /// Pattern shared by every CallRpc wrapper: only an active server may send. It writes the
    /// header, this RPC's id and the netId, followed by any arguments, and sends the RPC on channel
    /// 0.
    /// </summary>
    public void CallRpcUnPinOnClientJoin()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUnPinOnClientJoin called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcUnPinOnClientJoin);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcUnPinOnClientJoin");
    }

    /// <summary>
    /// Three strings follow, in the order RpcCallLimbDetectionFunction reads them.
    /// </summary>
    public void CallRpcCallLimbDetectionFunction(string playerID, string parameter, string muscleID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCallLimbDetectionFunction called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcCallLimbDetectionFunction);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(playerID);
        networkWriter.Write(parameter);
        networkWriter.Write(muscleID);
        SendRPCInternal(networkWriter, 0, "RpcCallLimbDetectionFunction");
    }

    public void CallRpcGrannyUpdateHealthBar(float health, float dropDownHPAmount, bool addHP, string playerID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcGrannyUpdateHealthBar called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcGrannyUpdateHealthBar);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(health);
        networkWriter.Write(dropDownHPAmount);
        networkWriter.Write(addHP);
        networkWriter.Write(playerID);
        SendRPCInternal(networkWriter, 0, "RpcGrannyUpdateHealthBar");
    }

    /// <summary>
    /// Only the key id is sent; each client then destroys its own copy.
    /// </summary>
    public void CallRpcDestroyKey(string itemID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcDestroyKey called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcDestroyKey);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        SendRPCInternal(networkWriter, 0, "RpcDestroyKey");
    }

    public void CallRpcIsParticleEnabled(bool value, string itemID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcIsParticleEnabled called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcIsParticleEnabled);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(value);
        networkWriter.Write(itemID);
        SendRPCInternal(networkWriter, 0, "RpcIsParticleEnabled");
    }

    public void CallRpcSetFireExtinguisherParticleState(bool value, string itemID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetFireExtinguisherParticleState called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSetFireExtinguisherParticleState);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(value);
        networkWriter.Write(itemID);
        SendRPCInternal(networkWriter, 0, "RpcSetFireExtinguisherParticleState");
    }

    public void CallRpcSyncAnimationEffect(string effectName, float effectDuration, string playerID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSyncAnimationEffect called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSyncAnimationEffect);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(effectName);
        networkWriter.Write(effectDuration);
        networkWriter.Write(playerID);
        SendRPCInternal(networkWriter, 0, "RpcSyncAnimationEffect");
    }

    /// <summary>
    /// The key count is written as a packed unsigned value, the same as in the command.
    /// </summary>
    public void CallRpcDoor(string doorID, int keyAmount, string playerID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcDoor called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcDoor);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(doorID);
        networkWriter.WritePackedUInt32((uint)keyAmount);
        networkWriter.Write(playerID);
        SendRPCInternal(networkWriter, 0, "RpcDoor");
    }

    /// <summary>
    /// newItem is always sent, even when empty, so clients can tell a plain drop from a swap.
    /// </summary>
    public void CallRpcDropEquippedItem(string itemID, string playerID, string newItem)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcDropEquippedItem called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcDropEquippedItem);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        networkWriter.Write(newItem);
        SendRPCInternal(networkWriter, 0, "RpcDropEquippedItem");
    }

    public void CallRpcPickUpObject(string itemID, string playerID)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPickUpObject called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPickUpObject);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        SendRPCInternal(networkWriter, 0, "RpcPickUpObject");
    }

    /// <summary>
    /// Carries the direction and power exactly as the command received them.
    /// </summary>
    public void CallRpcThrowItem(string itemID, string playerID, Vector3 throwDir, float power)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcThrowItem called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcThrowItem);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(playerID);
        networkWriter.Write(throwDir);
        networkWriter.Write(power);
        SendRPCInternal(networkWriter, 0, "RpcThrowItem");
    }

    /// <summary>
    /// Carries the predicted velocity to every client.
    /// </summary>
    public void CallRpcSyncItemVelocity(string itemID, Vector3 velocity)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSyncItemVelocity called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSyncItemVelocity);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(itemID);
        networkWriter.Write(velocity);
        SendRPCInternal(networkWriter, 0, "RpcSyncItemVelocity");
    }

    /// <summary>
    /// Assigns every command and RPC id and registers the matching Invoke handler under it, so
    /// incoming messages can be dispatched by id. The ids here must equal those the Call wrappers
    /// write, or messages reach no handler.
    /// </summary>
    static ItemManagerScript()
    {
        kCmdCmdUnPinOnClientJoin = 1258892555;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdUnPinOnClientJoin, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUnPinOnClientJoin));
        kCmdCmdCheckIfEveryoneSpawned = 1463647087;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdCheckIfEveryoneSpawned, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCheckIfEveryoneSpawned));
        kCmdCmdEnableDementiaMedication = -1136971890;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdEnableDementiaMedication, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdEnableDementiaMedication));
        kCmdCmdCallLimbDetectionFunction = 1029005544;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdCallLimbDetectionFunction, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCallLimbDetectionFunction));
        kCmdCmdOnItemCollected = 188999794;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdOnItemCollected, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdOnItemCollected));
        kCmdCmdCallTaskFunctionOnServer = -939157278;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdCallTaskFunctionOnServer, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdCallTaskFunctionOnServer));
        kCmdCmdSetAuthorityForAllTaskObjects = 812112113;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdSetAuthorityForAllTaskObjects, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetAuthorityForAllTaskObjects));
        kCmdCmdGrannyUpdateHealthBar = -2125732090;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdGrannyUpdateHealthBar, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdGrannyUpdateHealthBar));
        kCmdCmdDestroyObject = -915962572;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdDestroyObject, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDestroyObject));
        kCmdCmdDestroyKey = 2086537354;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdDestroyKey, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDestroyKey));
        kCmdCmdIsParticleEnabled = 371226412;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdIsParticleEnabled, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdIsParticleEnabled));
        kCmdCmdSetFireExtinguisherParticleState = -733987039;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdSetFireExtinguisherParticleState, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetFireExtinguisherParticleState));
        kCmdCmdSyncAnimationEffect = 1670892341;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdSyncAnimationEffect, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSyncAnimationEffect));
        kCmdCmdDoor = 1421567987;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdDoor, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDoor));
        kCmdCmdDropEquippedItem = -311026714;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdDropEquippedItem, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdDropEquippedItem));
        kCmdCmdPickUpObject = 1004822592;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdPickUpObject, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdPickUpObject));
        kCmdCmdThrowItem = -682012172;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdThrowItem, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdThrowItem));
        kCmdCmdSyncItemVelocity = -1086211056;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemManagerScript), kCmdCmdSyncItemVelocity, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSyncItemVelocity));
        kRpcRpcUnPinOnClientJoin = -1642565643;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcUnPinOnClientJoin, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUnPinOnClientJoin));
        kRpcRpcCallLimbDetectionFunction = 1016076754;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcCallLimbDetectionFunction, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCallLimbDetectionFunction));
        kRpcRpcGrannyUpdateHealthBar = 1674290416;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcGrannyUpdateHealthBar, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcGrannyUpdateHealthBar));
        kRpcRpcDestroyKey = -49686304;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcDestroyKey, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDestroyKey));
        kRpcRpcIsParticleEnabled = 1764735510;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcIsParticleEnabled, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcIsParticleEnabled));
        kRpcRpcSetFireExtinguisherParticleState = -338064649;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcSetFireExtinguisherParticleState, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetFireExtinguisherParticleState));
        kRpcRpcSyncAnimationEffect = 803339167;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcSyncAnimationEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncAnimationEffect));
        kRpcRpcDoor = 1967632585;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcDoor, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDoor));
        kRpcRpcDropEquippedItem = -681716804;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcDropEquippedItem, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDropEquippedItem));
        kRpcRpcPickUpObject = 1088254742;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcPickUpObject, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPickUpObject));
        kRpcRpcThrowItem = 2020024030;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcThrowItem, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcThrowItem));
        kRpcRpcSyncItemVelocity = -1456901146;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ItemManagerScript), kRpcRpcSyncItemVelocity, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSyncItemVelocity));
        NetworkCRC.RegisterBehaviour("ItemManagerScript", 0);
    }
    /// <summary>
    /// With forceAll, for the initial state, it writes isStanding alone and returns true. Otherwise
    /// it writes the dirty mask once and then isStanding when bit 1 is set; with nothing dirty it
    /// writes the mask anyway and returns false. The mask is written at most once, and
    /// OnDeserialize reads it back first.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.Write(isStanding);
            return true;
        }
        bool wroteDirtyBits = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            writer.Write(isStanding);
        }
        if (!wroteDirtyBits)
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        return wroteDirtyBits;
    }

    /// <summary>
    /// Mirrors OnSerialize: the initial state is a bare bool. Later updates start with the mask,
    /// and the bool follows only when bit 1 is set, so the read order has to match the write order
    /// exactly.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            isStanding = reader.ReadBoolean();
            return;
        }
        int dirtyBits = (int)reader.ReadPackedUInt32();
        if ((dirtyBits & 1) != 0)
            isStanding = reader.ReadBoolean();
    }
}
