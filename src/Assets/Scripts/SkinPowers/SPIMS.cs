/*
 * Runs a player character for both the "Toddler" and "Granny" tags. Each frame, Update regenerates
 * energy, checks the ground below, copies the throwing flag into the movement controller and
 * forwards mouse input to the held item. While the puppet is standing, it also casts a ray from
 * the centre of the player's camera to show an interact prompt and to handle the interact key.
 * Start registers the player with SPGameManager, detaches the PuppetMaster and camera, and spawns
 * head skins before HeadSkin turns on the saved skin for every registered player. PickUpObject,
 * DropEquippedItem and ThrowItem move items between the world and throwingHand, sharing
 * equippedItem and throwPower. PlayAnimationEffect ragdolls the affected player and freezes their
 * movement.
 */
using RootMotion.Dynamics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using UnityEngine.Events;
using RootMotion.Demos;

public class SPIMS : MonoBehaviour
{
    /// <summary>
    /// When true, Update only forwards mouse input to the equipped item and skips the escape-menu
    /// check, jumping and all interaction raycasts.
    /// </summary>
    public bool disableOnStart;
    /// <summary>
    /// Only hits whose tag is listed here are acted on by the interact key or shown the interact
    /// prompt.
    /// </summary>
    public List<string> listOfInteractableTags = new List<string>();
    /// <summary>
    /// SPLanternTask searches this transform's children for the granny's "hand_L" bone.
    /// </summary>
    public Transform hipTarget;
    public Transform hipRagdoll;
    public PuppetMaster PM;
    public BehaviourPuppet Puppet;

    public SPFallAnimationController fallAnimController;
    public SPGrannyTaskManager GrannyTaskManager;

    public Grab grabScript;

    private Transform tr;
    public Camera cam;
    private Rigidbody rb;
    public Animator animator;

    public LayerMask interactableLayerMask;

    /// <summary>
    /// Set through CheckIfStanding. Jump and interact input are read only while this is true and
    /// the puppet is in the Puppet state.
    /// </summary>
    public bool isStanding;

    //Toddler UI Variables
    [HeaderAttribute("Player UI Variables")]
    [SerializeField] Text healthText;

    //Toddler Energy Variables
    [HeaderAttribute("Energy Variables")]
    public float energy;
    /// <summary>
    /// Upper bound for energy, which Start fills to this value. It is also the denominator for the
    /// energy bar fill and for the energy share that caps throwPower.
    /// </summary>
    public float maxEnergy;
    /// <summary>
    /// Energy gained per second before RegainEnergy's 1.5 factor; a value of 10 restores 15 energy
    /// per second.
    /// </summary>
    public float energyRegen;

    [HeaderAttribute("Throwing Variables")]
    public Transform throwingHand;
    /// <summary>
    /// Null when the hands are empty. PickUpObject sets it, and DropEquippedItem and ThrowItem
    /// clear it.
    /// </summary>
    public SPIHoldable equippedItem;

    //Power Variables
    public float throwPower;
    /// <summary>
    /// Full charge; the power bar's fill is throwPower / maxThrowPower.
    /// </summary>
    public float maxThrowPower;
    /// <summary>
    /// Charge added to throwPower per second in UpdatePowerBar.
    /// </summary>
    public float throwPowerMultiplier;
    /// <summary>
    /// While false, Update hides the power bar. The value is copied into
    /// characterController.isPlayerThrowing every frame, and ResetThrowing clears it.
    /// </summary>
    public bool throwing;

    //UI Variables
    [HeaderAttribute("Throwing UI Elements")]
    public GameObject interactText;
    public Image greenPowerBar;
    public GameObject powerBarHolder;
    public Image energyBar;
    /// <summary>
    /// Backing count passed directly to door checks. Writing this field skips the UI refresh that
    /// the property performs.
    /// </summary>
    int keyAmount = 0;
    /// <summary>
    /// Writes through this property refresh the on-screen key counter.
    /// </summary>
    public int KeyAmount
    {
        get { return keyAmount; }
        set
        {
            keyAmount = value;
            UpdateKeyCounter();
        }
    }

    SPThirdPersonUserControl userControler;
    public SPThirdPersonCharacter characterController;
    /// <summary>
    /// PlayAnimationEffect invokes this when the affected player's tag is "Toddler".
    /// </summary>
    public UnityEvent ToddlerAffectedEvent;

    /// <summary>
    /// Matches PuppetMaster muscles by their joint object's name and moves only "hand" and
    /// "forearm" joints to layer 10; every other muscle keeps its layer.
    /// </summary>
    void SetRagDollLayerSoItDoesntCollideWithItemsThePlayerIsThrowing()
    {
        foreach (Muscle muscle in PM.muscles)
        {
            if (muscle.joint.gameObject.name == "hand" || muscle.joint.gameObject.name == "forearm")
            {
                muscle.joint.gameObject.layer = 10;
            }
        }
    }

    private void OnDestroy()
    {
        // Removes this player from SPGameManager by GameObject name, the counterpart of
        // RegisterPlayer in Start.
        SPGameManager.UnRegisterPlayer(name);
    }

    private void Start()
    {
        isStanding = true;
        // Starts the AudioSource on the level manager's parent object.
        SPLevelManager.instance.transform.parent.GetComponent<AudioSource>().Play();
        // Runs first because the camera, Rigidbody and controllers it caches are used by the later
        // steps and by Update.
        InitializeComponents();
        SetRagDollLayerSoItDoesntCollideWithItemsThePlayerIsThrowing();
        energy = maxEnergy;
        // Registration comes before EnableSkins, whose HeadSkin step loops over
        // SPGameManager.playersList.
        SPGameManager.RegisterPlayer(gameObject);
        // Unparenting the PuppetMaster means its ragdoll no longer inherits this transform's
        // movement.
        PM.transform.SetParent(null);

        EnableSkins();
    }

    /// <summary>
    /// Order matters: HeadSkin searches for the "(Clone)" holder object that SpawnSkinPrefabs
    /// instantiates.
    /// </summary>
    private void EnableSkins()
    {
        SpawnSkinPrefabs();
        HeadSkin();
    }

    /// <summary>
    /// Loads the head-skin holder prefab for this player's tag, parents it to the skeleton bone
    /// named "head", zeroes its local position and rotation, and applies a fixed scale per
    /// character. A player with any other tag gets no holder.
    /// </summary>
    private void SpawnSkinPrefabs()
    {
        if (this.tag == "Toddler")
        {
            //Find the toddler's headskin prefab and determine what skin the player has chosen
            //Instantiate appropriate skin prefab

            GameObject toddlerHeadSkinHolder = Instantiate(Resources.Load("SkinPrefabs/ToddlerHeadSkins")) as GameObject;
            // GetComponentsInChildren also returns the skeleton root, so the search covers every
            // active bone.
            Transform[] allBones = transform.Find("NewToddlerSkinMesh").Find("Unity_compliant_skeleton_001").GetComponentsInChildren<Transform>();

            for (int i = 0; i < allBones.Length; i++)
            {
                if (allBones[i].name == "head")
                {
                    toddlerHeadSkinHolder.transform.SetParent(allBones[i]);
                    toddlerHeadSkinHolder.transform.localPosition = Vector3.zero;
                    toddlerHeadSkinHolder.transform.localEulerAngles = Vector3.zero;               
                    toddlerHeadSkinHolder.transform.localScale = new Vector3(2.127195f, 2.127195f, 2.127195f);
                }
            }

        }
        else if (this.tag == "Granny")
        {
            //Find the granny's headskin prefab and determine what skin the player has chosen
            //Instantiate appropriate skin prefab

            GameObject grannyHeadSkinHolder = Instantiate(Resources.Load("SkinPrefabs/GrannyHeadSkins")) as GameObject;
            Transform[] allBones = transform.Find("GrannySkinnedMeshRenderer").Find("Unity_compliant_skeleton").GetComponentsInChildren<Transform>();

            for (int i = 0; i < allBones.Length; i++)
            {
                if (allBones[i].name == "head")
                {
                    grannyHeadSkinHolder.transform.SetParent(allBones[i]);
                    grannyHeadSkinHolder.transform.localPosition = Vector3.zero;
                    grannyHeadSkinHolder.transform.localEulerAngles = Vector3.zero;
                    grannyHeadSkinHolder.transform.localScale = new Vector3(10.0001f, 10.0001f, 10.0001f);
                }
            }
        }
    }

    /// <summary>
    /// For each registered player, reads the saved head-skin index for its tag and activates only
    /// that child of the player's holder, calling its SkinScript.ActivateSkin; all other children
    /// are deactivated. For example, index 2 with four children shows child 2 and hides children 0,
    /// 1 and 3. An index at or beyond childCount leaves every child inactive.
    /// </summary>
    private void HeadSkin()
    {
        //Get head skin from prefs and activate it
        foreach (KeyValuePair<string, GameObject> player in SPGameManager.playersList)
        {
            SPIMS playerIMS = player.Value.GetComponent<SPIMS>();
            Transform[] playersChildren = playerIMS.GetComponentsInChildren<Transform>();
            Transform skinParent = null;
            string stringOfSkinGetsParent = "";
            int headIndex = 0;

            //Determine if the player is a granny, if so get the granny head skin pref
            //Determine if the player is a toddler, if so get the toddler head skin pref
            if (playerIMS.tag == "Granny")
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so the first child is the
                // default skin.
                headIndex = PlayerPrefs.GetInt("GrannyHeadSkin");
                stringOfSkinGetsParent = "GrannyHeadSkins(Clone)";
            }
            else if (playerIMS.tag == "Toddler")
            {
                headIndex = PlayerPrefs.GetInt("ToddlerHeadSkin");
                stringOfSkinGetsParent = "ToddlerHeadSkins(Clone)";
            }

            //Find the skin parent for players head skin
            foreach (Transform childObject in playersChildren)
            {
                if (childObject.name == stringOfSkinGetsParent)
                {
                    skinParent = childObject;
                    // The first child with the matching name becomes the parent that is searched.
                    break;
                }
            }

            for (int i = 0; i < skinParent.childCount; i++)
            {
                if (headIndex == i)
                {
                    skinParent.GetChild(i).gameObject.SetActive(true);
                    skinParent.GetChild(i).GetComponent<SkinScript>().ActivateSkin();
                }
                else
                {
                    skinParent.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Caches this object's controllers and Rigidbody and finds the task manager anywhere in the
    /// scene.
    /// </summary>
    private void InitializeComponents()
    {
        characterController = this.GetComponent<SPThirdPersonCharacter>();
        userControler = this.GetComponent<SPThirdPersonUserControl>();

        cam = transform.Find("3rdPersonCamera").GetComponent<Camera>();

        // Once unparented, the camera no longer follows the character's transform.
        cam.transform.SetParent(null);

        tr = GetComponent<Transform>();

        GrannyTaskManager = GameObject.FindObjectOfType<SPGrannyTaskManager>();
        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// A standing character's capsule Rigidbody is dynamic; a fallen one is made kinematic. The
    /// Rigidbody is fetched here if it hasn't been cached yet.
    /// </summary>
    private void SetCharacterCapsuleToKinematic(bool isStanding)
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        if(isStanding)
        {
            rb.isKinematic = false;
        }
        else if(!isStanding)
        {
            rb.isKinematic = true;
        }
    }

    /// <summary>
    /// Enables or disables user input and the character controller together. Velocity is zeroed
    /// before disabling so the body stops with no leftover motion.
    /// </summary>
    public void CanCharacterMove(bool canMove)
    {
        if (canMove)
        {
            userControler.enabled = true;
            characterController.enabled = true;
        }
        else
        {
            rb.velocity = Vector3.zero;
            userControler.enabled = false;
            characterController.enabled = false;
        }
    }


    /// <summary>
    /// Clamps energy into 0..maxEnergy, then adds energyRegen * 1.5 per second while below max.
    /// With energyRegen 10 at 60 fps, that is 0.25 per frame.
    /// </summary>
    void RegainEnergy()
    {
        if (energy < 0)
            energy = 0;

        // An over-max value is clamped, and the method returns before UpdateEnergyBar on that
        // frame.
        if (energy > maxEnergy)
        {
            energy = maxEnergy;
            return;
        }
        else if (energy < maxEnergy)
            energy += Time.deltaTime * energyRegen * 1.5f;

        UpdateEnergyBar();
    }

    /// <summary>
    /// The cost is the item's energyCost times the charge percentage, halved. A half charge (50)
    /// with energyCost 0.4 costs 0.4 * 50 / 2 = 10 energy.
    /// </summary>
    private void ThrowingEnergyCost()
    {
        float percentageCompleteAndEnergyCostMultiplier = throwPower / maxThrowPower * 100;

        float energyCost = equippedItem.Tr.GetComponent<SPThrowableObject>().energyCost * percentageCompleteAndEnergyCostMultiplier;

        energy -= (energyCost / 2);
    }

    /// <summary>
    /// Scales the bar's x to energy / maxEnergy and writes the rounded energy into the sibling
    /// "EnergyText", so 37.6 displays as "38".
    /// </summary>
    public void UpdateEnergyBar()
    {
        float percentage = energy / maxEnergy;

        energyBar.transform.localScale = new Vector3(1.0f * percentage, 1.0f, 1.0f);

        Text energyText = energyBar.transform.parent.Find("EnergyText").GetComponent<Text>();

        energyText.text = Mathf.RoundToInt(energy).ToString();
    }

    /// <summary>
    /// Charges throwPower up to maxThrowPower, then limits its percentage to the energy percentage.
    /// For example, with maxThrowPower 100 and energy at 30 of 120 (25%), a charge that would reach
    /// 40 is held at 25. It then shows the bar holder and scales the green bar to the charge
    /// fraction.
    /// </summary>
    private void UpdatePowerBar()
    {
        if (throwPower < maxThrowPower)
        {
            throwPower += Time.deltaTime * throwPowerMultiplier;

            if (throwPower > maxThrowPower)
            {
                throwPower = maxThrowPower;
            }
        }

        float percentageCompleteAndEnergyCostMultiplier = throwPower / maxThrowPower * 100;

        float currentPercentageEnergy = energy / maxEnergy * 100;

        // Comparing both values as percentages keeps the charge fraction from exceeding the
        // remaining energy fraction.
        if (currentPercentageEnergy < percentageCompleteAndEnergyCostMultiplier)
        {
            float convertedPercentage = (currentPercentageEnergy / 100) * maxThrowPower;
            throwPower = convertedPercentage;
        }

        powerBarHolder.gameObject.SetActive(true);

        float percentageForThrowPower = throwPower / maxThrowPower;

        greenPowerBar.transform.localScale = new Vector3(1.0f * percentageForThrowPower, 1.0f, 1.0f);
    }


    private void CheckIfToddlerIsJumping()
    {
        // Reached only from Update while standing in Puppet state; GetKeyDown fires one Boost per
        // key press.
        if (Input.GetKeyDown(KeyBindings.JumpKey))
            Puppet.Boost(3000f, 3000f);
    }

    private void Update()
    {
        // Energy and ground checks run before any input, even when disableOnStart is set.
        RegainEnergy();
        CheckGroundStatus();
        // Both calls copy throwing into characterController.isPlayerThrowing each frame; the first
        // does so only for the toddler tag, the second for any tag.
        SlowToddlerMovement(throwing);
        DisableCharacterControllerRotationWhileThrowing(throwing);
        if (!throwing)
        {
            if(powerBarHolder.activeInHierarchy)
            {
                powerBarHolder.gameObject.SetActive(false);
            }
        }

        // This branch does not check the escape menu, so item input is forwarded even while the
        // menu is open.
        if (disableOnStart)
        {
            if (equippedItem != null)
            {
                equippedItem.DetectMouseInput();
            }
        }
        else
        {
            // Get the transform of the escape menu
            Transform escapeMenu = SPLevelManager.instance.transform.parent.Find("LevelCanvas").Find("EscapeMenu").GetChild(0);

            // If the player has something equipped
            //      AND the escapemenu is NOT open
            if (equippedItem != null && !escapeMenu.gameObject.activeInHierarchy)
            {
                // Detect the players mouse input
                equippedItem.DetectMouseInput();
            }

            // If the player is standing
            // AND the player is not dead (Is ragdolled)
            if (isStanding && Puppet.state == BehaviourPuppet.State.Puppet)
            {
                CheckIfToddlerIsJumping();

                // GetKey is true every frame the key is held, so CheckForInteractInput repeats
                // each frame, which lets PickingUpTaskItem build up progress across frames.
                if (Input.GetKey(KeyBindings.InteractKey))
                {
                    CheckForInteractInput(RayCastFunction);
                }

                // When the player is not standing or not in Puppet state, the else branch hides
                // the prompt instead.
                CheckForInteractTextPopUp(RayCastFunction);
            }
            else
                EnableInteractText(false);
        }
    }

    /// <summary>
    /// Rebuilds the prompt from the current interact key binding on every call, and changes the
    /// object's active state only when it differs.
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
    /// Runs only for non-toddler players. It casts down from one unit above the position for up to
    /// 1000 units. Ground more than 2 units below the ray start (more than 1 unit below the feet),
    /// such as a hit at distance 2.5, unpins the puppet. No hit within range changes nothing.
    /// </summary>
    private void CheckGroundStatus()
    {
        if (tag == "Toddler") // If the player is a toddler
            return;

        RaycastHit hit;
        if (Physics.Raycast(transform.position + Vector3.up * 1, Vector3.down, out hit, 1000))
        {
            if (hit.distance > 2)
            {
                Puppet.SetState(BehaviourPuppet.State.Unpinned);
            }

            if (hit.collider == null)
            {
                Puppet.SetState(BehaviourPuppet.State.Unpinned);
            }
        }
    }

    private void Ressurect()
    {
        PM.Resurrect();
    }

    /// <summary>
    /// Casts from the centre of the camera viewport, up to 7 units, against interactableLayerMask
    /// with triggers ignored, and returns the first collider's GameObject or null.
    /// </summary>
    private GameObject RayCastFunction()
    {
        RaycastHit rayHit;

        Ray cameraRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

        if (Physics.Raycast(cameraRay, out rayHit, 7, interactableLayerMask, QueryTriggerInteraction.Ignore))
        {
            return rayHit.collider.gameObject;
        }

        else
            return null;
    }

    /// <summary>
    /// Drops misses and unlisted tags, then branches by player tag. The Interactable and Door
    /// handling is the same idea for both players, and the remaining tags are specific to each
    /// player.
    /// </summary>
    private void CheckForInteractInput(Func<GameObject> rayCastDelegate)
    {
        GameObject hit = rayCastDelegate();

        //Check if object hit
        if (hit == null)
            return;

        //Check if object is interactable
        if (!listOfInteractableTags.Contains(hit.tag))
            return;

        //Check if granny
        if (tag == "Granny")
        {
            // IF THE OBJECT HIT BY THE RAY IS INTERACTABLE
            if (hit.tag == "Interactable")
            {
                // With an item already held, interacting with another one passes its name to
                // DropEquippedItem, which drops the held item and picks up the new one.
                if (equippedItem != null)    // IF THE PLAYER ALREADY HAS AN ITEM EQUIPPED
                    DropEquippedItem(equippedItem.Tr.name, tag, hit.name);
                else
                {
                    // PickUpObject below looks the item up in SPGameManager by Tr.name and parents
                    // it to the throwing hand.
                    equippedItem = hit.GetComponent<SPIHoldable>();
                    equippedItem.PickUpObject(tag);
                    PickUpObject(equippedItem.Tr.name, tag);
                }

            }

            // Else if the object hit is a door
            else if (hit.tag == "Door")
            {
                Transform doorParent;
                // The granny branch expects SPDoorScript two levels above the hit collider, while
                // the toddler branch uses the hierarchy root.
                doorParent = hit.transform.parent.parent;
                // The door is checked only while its doorCD exceeds 2; it receives the current key
                // count and this player's tag.
                if (doorParent.GetComponent<SPDoorScript>().doorCD > 2f)
                    doorParent.GetComponent<SPDoorScript>().CheckDoor(keyAmount, tag);
            }

            // This is a separate if rather than an else-if, but its tag differs from both earlier
            // branches, so at most one of them runs.
            if (hit.tag == "TaskObject")
            {
                foreach (Transform item in hit.transform)
                {
                    // A task object with a direct child named "Dementia" is collected at once: it
                    // is hidden and reported without the hold-to-pick-up step.
                    if (item.name == "Dementia")
                    {
                        hit.gameObject.SetActive(false);
                        GrannyTaskManager.OnDementiaMedicationCollected(hit.name, tag);
                        return;
                    }
                }

                float pickUpSpeed = 1f;

                // False means the hold isn't finished yet. On true, disabling the mesh collider
                // takes the item out of later raycasts.
                if (!hit.GetComponent<SPTaskItem>().PickingUpTaskItem(pickUpSpeed, cam.transform))    // Check if the player has held down a key for 2 seconds
                {
                    return;
                }

                hit.GetComponent<MeshCollider>().enabled = false;
                GrannyTaskManager.OnItemCollected(hit.name);
            }
        }

        // Check if toddler
        if (tag == "Toddler")
        {
            // Check if the player is trying to pick up a shootable object
            if (hit.GetComponent<SPShootableObject>() != null)
            {
                // Toddlers can't interact with shootable objects; CheckForInteractTextPopUp hides
                // the prompt for them as well.
                return;
            }

            // IF THE OBJECT HIT BY RAY IS INTERACTABLE
            if (hit.tag == "Interactable")
            {
                if (equippedItem != null)    // IF THE PLAYER ALREADY HAS AN ITEM EQUIPPED
                    DropEquippedItem(equippedItem.Tr.name, tag, hit.name);
                else
                {
                    equippedItem = hit.GetComponent<SPIHoldable>();
                    equippedItem.PickUpObject(tag);
                    PickUpObject(equippedItem.Tr.name, tag);

                }
            }

            // Else if the object hit is a door
            else if (hit.tag == "Door")
            {
                Transform doorRoot = hit.transform.root;
                SPDoorScript doorScript = null;

                if (doorRoot.GetComponent<SPDoorScript>() != null)
                    doorScript = doorRoot.GetComponent<SPDoorScript>();

                if (doorScript.doorCD > 2f)
                    doorScript.CheckDoor(keyAmount, tag);
            }

            // Else if the object hit is a key
            else if (hit.tag == "Key")
            {
                // Each key adds 3 to KeyAmount, whose setter refreshes the counter text. The
                // object is destroyed after its task audio clip is started.
                hit.GetComponent<MeshCollider>().enabled = false;
                KeyAmount += 3;
                UpdateKeyCounter();
                hit.GetComponent<SPTaskItem>().PlayTaskAudioClip();
                Destroy(hit);
            }

            // Check if the haunted doll is hit
            if (hit.tag == "HauntedDoll")
            {
                // The doll script may be on the hit object, or it is found by searching upward
                // from the parent when the hit is the "j_root" bone. OnInteract receives this
                // player's GameObject name.
                if (hit.GetComponent<HauntedDollScript>() != null)
                {
                    hit.GetComponent<HauntedDollScript>().OnInteract(this.name);
                }
                else if (hit.transform.name == "j_root")
                {
                    hit.transform.parent.GetComponentInParent<HauntedDollScript>().OnInteract(this.name);
                }                
            }
        }
    }

    /// <summary>
    /// Only non-granny players update the counter; 3 keys show as "Keys: 3" in the child
    /// Canvas/CurrentKeysText.
    /// </summary>
    private void UpdateKeyCounter()
    {
        if (tag == "Granny")
            return;

        transform.Find("Canvas").Find("CurrentKeysText").GetComponent<Text>().text = "Keys: " + KeyAmount;
    }

    /// <summary>
    /// Uses the same filters as CheckForInteractInput: shootables are hidden for toddlers, listed
    /// tags show the prompt, and anything else or a miss hides it.
    /// </summary>
    private void CheckForInteractTextPopUp(Func<GameObject> rayCastDelegate)
    {
        GameObject hit = rayCastDelegate();

        // Check if anything has been hit
        if (hit != null)
        {
            // Check if the current player is a toddler
            // AND the object hit is a shootable object
            if (tag == "Toddler" && hit.GetComponent<SPShootableObject>() != null)
            {
                // Deactivates the prompt directly, so its text isn't rebuilt on this path.
                interactText.gameObject.SetActive(false);
            }

            // Check if the object hit is interactable
            else if (listOfInteractableTags.Contains(hit.tag))
            {
                EnableInteractText(true);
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

    private void SlowToddlerMovement(bool isSlowed)
    {
        if(tag == "Toddler")
        {
            characterController.isPlayerThrowing = isSlowed;
        }
    }

    private void DisableCharacterControllerRotationWhileThrowing(bool value)
    {
        characterController.isPlayerThrowing = value;
    }

    /// <summary>
    /// Lerps the character toward a camera-relative direction at rate r_turnSpeed * deltaTime, then
    /// keeps only yaw and subtracts turnOffset. The rate is 5 by default and 2.5 for the granny,
    /// dropping to 1 when the granny's turnOffset is positive. At 60 fps, a rate of 5 covers about
    /// 8% of the remaining angle per frame.
    /// </summary>
    public void ApplyTurnRotation(float turnOffset)
    {
        float r_turnSpeed = 5f;

        if (tag == "Granny")
        {
            r_turnSpeed = 2.5f;

            if (turnOffset > 0)
            {
                r_turnSpeed = 1f;
            }
                
        }

        // get the Horizontal axis of user input
        float horizontalInput = Input.GetAxis("Horizontal");
        // Clamping to 0.5..1 keeps at least half of the flattened camera forward in the direction,
        // so backward or no input still turns the character toward the camera's forward.
        float verticalInput = Mathf.Clamp(Input.GetAxis("Vertical"),0.5f,1f);
        // calculate the new direction by combining Camera forward and horizontal input
        Vector3 newForwardDirection = Vector3.Scale(cam.transform.forward, new Vector3(1, 0, 1)).normalized;
        Vector3 newDirection = verticalInput * newForwardDirection + horizontalInput * cam.transform.right;

        // create the new desired pawn rotation
        Quaternion newWorldRotation = Quaternion.LookRotation(newDirection);

        // smoothly interpolate the pawn rotation towards the new direction
        transform.rotation = Quaternion.Lerp(transform.rotation, newWorldRotation, Time.deltaTime * r_turnSpeed);

        // Resetting the Euler angles removes the pitch and roll the lerp could introduce, and
        // offsets the yaw by turnOffset on each call.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y - turnOffset, 0);
    }

    /// <summary>
    /// Looks up the item by ID in SPGameManager and toggles its SPShootableObject particle object.
    /// </summary>
    public void IsParticleActive(bool value, string itemID)
    {
        // Activate or Deactivate particle system
        SPGameManager.GetItem(itemID).Tr.GetComponent<SPShootableObject>().particle.gameObject.SetActive(value);
    }


    // Check if the player is standing
    public void CheckIfStanding(bool standing)
    {
        // Standing also switches the capsule Rigidbody between dynamic and kinematic.
        isStanding = standing;
        SetCharacterCapsuleToKinematic(standing);
    }

    /// <summary>
    /// The granny ignores every effect except "OnFire". The affected player is found by tag, so any
    /// SPIMS can apply an effect to either player. That player's throw is reset, a damage clip
    /// plays, and the puppet is unpinned into a ragdoll before the fall animation runs and movement
    /// is frozen. ToddlerAffectedEvent is raised on this instance, not on the affected one.
    /// </summary>
    public void PlayAnimationEffect(string effectName, float effectDuration, string playerTag)
    {
        if (playerTag == "Granny" && effectName != "OnFire")
        {
            return;

        } // Don't play for granny

        // Get the playing affected
        SPIMS affected = SPGameManager.FindPlayerWithTag(playerTag).GetComponent<SPIMS>();

        affected.ResetThrowing();
        affected.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();

        // Set their state to unpinned so they become ragdolled
        affected.Puppet.SetState(BehaviourPuppet.State.Unpinned);

        // Play the animation for the effect
        affected.fallAnimController.SetFallAnimation(effectName, effectDuration);

        if (playerTag == "Toddler")
        {
            ToddlerAffectedEvent.Invoke();
        }
            
        affected.CanCharacterMove(false);
    }

    public void ResetThrowing()
    {
        // Clears the charge and throwing flag and restores the animator's speed and throw
        // parameters.
        throwing = false;
        throwPower = 0f;
        animator.speed = 1f;
        animator.SetBool("IsThrowing", false);
        animator.SetFloat("AnimationSpeed", 5);
    }

    /// <summary>
    /// Drop the current equipped item from the player
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="playerTag"></param>
    /// <param name="newItem"></param>
    public void DropEquippedItem(string itemID, string playerTag, string newItem)
    {
        // The player is resolved by tag, and that player's hand is emptied. If throwingHand has
        // more than one child, every child is released, walking from the last index to the first.
        // Otherwise only the registry item named itemID is released. Released items get a
        // non-kinematic body, an enabled collider and their particle turned off.
        SPIMS player = SPGameManager.FindPlayerWithTag(playerTag).GetComponent<SPIMS>();

        player.equippedItem = null;

        if (player.throwingHand.childCount > 1)
        {
            for (int i = player.throwingHand.childCount - 1; i >= 0; i--)
            {
                Transform child = player.throwingHand.GetChild(i);
                child.GetComponent<SPIHoldable>().Tr.SetParent(null);
                child.GetComponent<SPIHoldable>().Tr.GetComponent<Rigidbody>().isKinematic = false;
                child.GetComponent<SPIHoldable>().Tr.GetComponent<Collider>().enabled = true;

                if (child.GetComponent<SPShootableObject>() != null)
                {
                    child.GetComponent<SPShootableObject>().particle.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            SPIHoldable holdable = SPGameManager.GetItem(itemID);

            holdable.Tr.SetParent(null);
            holdable.Tr.GetComponent<Rigidbody>().isKinematic = false;
            holdable.Tr.GetComponent<Collider>().enabled = true;

            if (holdable.Tr.GetComponent<SPShootableObject>() != null)
            {
                holdable.Tr.GetComponent<SPShootableObject>().particle.gameObject.SetActive(false);
            }
        }

        // An empty newItem means drop only; otherwise the new item is looked up and then picked
        // up.
        if (newItem != "")
        {
            player.equippedItem = SPGameManager.GetItem(newItem);

            PickUpObject(player.equippedItem.Tr.name, player.tag);
        }
    }

    /// <summary>
    /// Picks up a game object
    /// </summary>
    /// <param name="itemID"></param>
    /// <param name="playerTag"></param>
    public void PickUpObject(string itemID, string playerTag)
    {
        // Resets the charge, sets this instance's equippedItem, parents the item under
        // throwingHand of the player with playerTag, and then calls the holdable's own
        // PickUpObject.
        throwPower = 0f;

        GameObject itemObj = SPGameManager.GetItem(itemID).Tr.gameObject;

        equippedItem = itemObj.GetComponent<SPIHoldable>();

        // Find the player
        SPIMS player = SPGameManager.FindPlayerWithTag(playerTag).GetComponent<SPIMS>();

        // Parent the object onto the player
        itemObj.transform.SetParent(player.throwingHand);
        itemObj.GetComponent<SPIHoldable>().PickUpObject(playerTag);
    }

    /// <summary>
    /// Aims at the farthest hit along the camera-centre ray; with no hits, or a farthest point at
    /// exactly the origin, it uses camera forward scaled by throwPower. The nearest hit tagged
    /// "Granny" or "Toddler" other than this player's own tag overrides the aim. After the item's
    /// ThrowItem, its velocity becomes dir.normalized * throwPower / 30, so a power of 60 gives a
    /// speed of 2.
    /// </summary>
    public void ThrowItem()
    {
        Vector3 dir;

        Ray cameraRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit[] hits = Physics.RaycastAll(cameraRay);
        // RaycastAll returns hits in no particular order, so they are sorted nearest first before
        // the loop picks the closest other player.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        if (hits.Length == 0 || hits[hits.Length - 1].point == Vector3.zero)
        {
            dir = cam.transform.forward * throwPower;
        }
        else
        {
            dir = hits[hits.Length - 1].point - equippedItem.Tr.position;
        }

        int index;

        for (index = 0; index < hits.Length; index++)
        {
            if (hits[index].collider.tag != tag)
            {
                if (hits[index].collider.tag == "Granny" || hits[index].collider.tag == "Toddler")
                {
                    dir = hits[index].point - equippedItem.Tr.position;

                    break;
                }
            }

            
        }

        Vector3 throwBoost = (dir.normalized * (throwPower/30));

        equippedItem.Tr.GetComponent<SPThrowableObject>().ThrowItem(dir, throwPower, throwPower, maxThrowPower);

        equippedItem.Tr.GetComponent<Rigidbody>().velocity = throwBoost; // Force every item thrown to be the same (fixes items being slower when thrown on top of ledges
        
        // Clearing the reference stops Update from forwarding mouse input to the thrown item.
        equippedItem = null;
        throwPower = 0f;
    }
}
