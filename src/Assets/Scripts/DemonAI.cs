/*
 * Drives an AI enemy that chases living players of one tag, kicks breakable doors in its way and
 * bites its target on a cooldown. Steering and walking are decided only on the server, through
 * AIPath and the user control's v and autoWalk. Clients run the same Update, but SetDemonTarget
 * switches their pathing and control off. The target is cached in targetsTransform; clearing it
 * after a kill makes the TargetsTransform getter pick the closest player of that tag again, or
 * stop the demon and call a level function when none is alive. Kills and attack sounds reach
 * clients through ClientRpc methods.
 */
using UnityEngine;
using UnityEngine.Networking;
using Pathfinding;
using RootMotion.Dynamics;
using System;
using Steamworks;

public partial class DemonAI : NetworkBehaviour
{
    public float damage;
    AIPath aiPath;
    Rigidbody rb;

    MyThirdPersonUserControl userControler;
    Animator animator;
    AudioController audioController;

    PuppetMaster PM;
    BehaviourPuppet puppet;
    AudioSource audioSource;

    /// <summary>
    /// Seconds between bites; also how long rotation and the Attack animation stay locked after a
    /// bite.
    /// </summary>
    public float maxBiteCD;
    /// <summary>
    /// Counts down in Update. The demon walks or bites only once it reaches 0 or below.
    /// </summary>
    float currentBiteCD;

    public AudioClip[] attackAudioCLips, audioCLips;
    public float maxAudioCD;
    /// <summary>
    /// Shared by chase and attack sounds. Every bite resets it, so a chase clip does not follow an
    /// attack clip at once.
    /// </summary>
    float audioCD;

    public bool canMove;

    /// <summary>
    /// isEnabled gates Update. It is cleared when no target is found and set again a second later
    /// by DisableToFindTarget.
    /// </summary>
    bool canRotate = true, isEnabled;
    /// <summary>
    /// Tag of the players being chased. While it is empty, the getter never resolves a target.
    /// </summary>
    string playerTargetTag;
    /// <summary>
    /// Name of the resolved target, which the damage call uses as the attacker-side player ID.
    /// </summary>
    string currentTargetsName;
    public LayerMask demonLayerMask, demonAttackingLayerMask;
    public Transform rayOrigin;
    Transform targetsHipTR, targetsTransform;
    public Transform hipMuscleTarget, hipMuscle;

    /// <summary>
    /// True only in the puppet's Puppet state. While it is unpinned or getting up, Update skips
    /// doors, biting and movement.
    /// </summary>
    public bool CheckIfStanding
    {
        get
        {
            bool isStanding = false;
            if (puppet.state == BehaviourPuppet.State.Puppet)
            {
                isStanding = true;
            }
            return isStanding;
        }
    }

    public bool CheckForDoor
    {
        get
        {
            bool foundObstacle = false;
            RaycastHit hit;
            Vector3 rayOriginForward = rayOrigin.forward;
            // A 3-unit probe. OnKick reaches 5 units, so any door detected here is within kick
            // reach.
            if (Physics.Raycast(rayOrigin.position, rayOriginForward, out hit, 3, demonLayerMask))
            {
                bool isTryingToKickDoor = false;
                if (hit.collider.tag == "Door")
                {
                    isTryingToKickDoor = true;
                    if (hit.collider.transform.root.tag == "Door")
                    {
                        // A door counts only if the hit collider and its root are both tagged Door
                        // and the root has a BreakableDoor. The IsKicking animator flag then stays
                        // on and Update returns early each frame.
                        if (hit.collider.transform.root.GetComponent<BreakableDoor>() != null)
                        {
                            if (!animator.GetBool("IsKicking"))
                            {
                                animator.SetBool("IsKicking", true);
                            }
                            foundObstacle = true;
                        }
                    }
                }
                // A hit on anything else stops kicking. When the ray hits nothing, the flag is
                // left alone here and Update clears it instead.
                if (!isTryingToKickDoor)
                {
                    if (animator.GetBool("IsKicking"))
                    {
                        animator.SetBool("IsKicking", false);
                    }
                    foundObstacle = false;
                }
            }
            return foundObstacle;
        }
    }

    public Transform TargetsTransform
    {
        get
        {
            // The lookup runs only while no target is cached, so the same player is chased until
            // targetsTransform is cleared.
            if(targetsTransform == null)
            {
                if (playerTargetTag == "")
                {
                }
                else
                {
                    bool playerFound = false;
                    // Starts true, so when no player with the tag exists at all this branch runs
                    // too: the demon stops and the level function is called.
                    bool playerIsDead = true;
                    foreach (var playerItem in GameManager.playersList)
                    {
                        if (playerItem.Value.tag == playerTargetTag)
                        {
                            if (!playerItem.Value.PTC.isDead)
                            {
                                playerIsDead = false;
                                playerFound = true;
                                break;
                            }
                        }
                    }
                    if (playerIsDead)
                    {
                        isEnabled = false;
                        userControler.v = 0;
                        userControler.autoWalk = false;
                        // The level function name is chosen by the chased tag: one name when no
                        // living Granny remains, another when no living Toddler remains.
                        if (playerTargetTag == "Granny")
                        {
                            LevelManager.instance.FindServerToCallLevelSpecificFunction("GrannyLostByDemon");
                        }
                        else if(playerTargetTag == "Toddler")
                        {
                            LevelManager.instance.FindServerToCallLevelSpecificFunction("GrannyWonByDemon");
                        }
                        
                        return null;
                    }

                    if(playerFound == false)
                    {
                        Debug.Log("No " + playerTargetTag + "s are in the game.");
                        return null;
                    }

                    // Reached only when at least one living player of the tag exists.
                    var target = GameManager.FindClosestPlayerByTag(transform.position, playerTargetTag);
                    currentTargetsName = target.name;
                    targetsHipTR = target.HipRagdoll.transform;
                    targetsTransform = target.transform;
                }
            }
            return targetsTransform;  
        }
    }
    /// <summary>
    /// Casts 5 units along rayOrigin's facing and breaks only the first door in the hit array that
    /// has a BreakableDoor. The pieces are pushed along that same facing.
    /// </summary>
    public void OnKick()
    {
        Vector3 rayOriginForward = rayOrigin.forward;
        RaycastHit[] hits = Physics.RaycastAll(rayOrigin.position, rayOriginForward, 5, demonLayerMask);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.tag == "Door")
            {
                GameObject door = hits[i].collider.transform.root.gameObject;
                if (door.GetComponent<BreakableDoor>() != null)
                {
                    door.GetComponent<BreakableDoor>().BreakDoor(rayOriginForward);
                    break;
                }
            }
        }
    }

    void Start()
    {
        // Only the server spawns the network object; every instance then caches its components.
        if(isServer)
        NetworkServer.Spawn(gameObject);
        InitializeComponents();
    }

    void InitializeComponents()
    {
        PM = GetComponent<NetworkPuppetLayers>().puppet.puppetMaster;
        puppet = GetComponent<NetworkPuppetLayers>().puppet;
        animator = GetComponent<Animator>();
        aiPath = GetComponent<AIPath>();
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        userControler = GetComponent<MyThirdPersonUserControl>();
        audioController = GetComponent<AudioController>();
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Interactable")
        {
            Transform interactableTransform = collision.transform;
            // Collisions with top-level interactables that contain a child named Tiki are switched
            // off for this collider pair for good.
            if (interactableTransform.childCount >= 1 && interactableTransform.parent == null)
            {
                if (interactableTransform.Find("Tiki") != null)
                {
                    Physics.IgnoreCollision(collision.collider, GetComponent<Collider>(), true);
                }
            }
        }
    }

    public void SetDemonTargetWithDelay(string playerTag, float delay)
    {

        // The tag is stored at once, so the delayed call re-reads it. A later call before the
        // delay ends changes which tag is used.
        playerTargetTag = playerTag;
        Invoke("SetTargetWithDelay", delay);
    }
    void SetTargetWithDelay()
    {
        SetDemonTarget(playerTargetTag);
    }
    /// <summary>
    /// Enables the demon for the given tag. It returns early if no target resolves; otherwise it
    /// points AIPath at the target and resets every muscle so the ragdoll starts from rest.
    /// </summary>
    public void SetDemonTarget(string playerTag)
    {
        playerTargetTag = playerTag;
        isEnabled = true;

        canMove = true;
        if (isServer)
        {
            aiPath.enabled = true;
            rb.isKinematic = false;
        }

        if (TargetsTransform == null)
            return;

        aiPath.target = TargetsTransform;

        foreach (Muscle muscle in PM.muscles)
        {
            muscle.ClearVelocities();
            muscle.Reset();
        }

        // On clients, pathing, seeker and controls are turned off, so only the server instance
        // moves the demon.
        if (!isServer)
        {
            aiPath.enabled = false;
            GetComponent<Seeker>().enabled = false;
            GetComponent<MyThirdPersonUserControl>().enabled = false;
            GetComponent<MyThirdPersonCharacter>().enabled = false;
        }
    }

    /// <summary>
    /// Despite its name, it re-enables Update. It is invoked one second after a failed lookup, so
    /// the getter retries once per second rather than every frame.
    /// </summary>
    void DisableToFindTarget()
    {
        isEnabled = true;
    }
    void Update()
    {
        if (!isEnabled)
            return;

        if (!canMove)
            return;

        if (TargetsTransform == null)
        {
            isEnabled = false;
            CancelInvoke("DisableToFindTarget");
            Invoke("DisableToFindTarget", 1f);
            Debug.Log("Target is null, trying to find new target");
            return;
        }

        // The checks run in order: enabled, allowed to move, has a target, standing, no door
        // ahead. Any failure skips the rest of the frame, including the bite cooldown.
        if (!CheckIfStanding)
            return;

        if (CheckForDoor)
        {
            
            return;
        }
        else
        {
            if (animator.GetBool("IsKicking"))
                animator.SetBool("IsKicking", false);
        }

        currentBiteCD -= Time.deltaTime;

        if (isServer)
        {
            MoveToTarget();
        }

        // A Forward of 1 or more means full walking speed. With maxAudioCD at 4, a chase clip
        // plays about every 4 seconds of running.
        if(animator.GetFloat("Forward") >= 1)
        {
            audioCD -= Time.deltaTime;
            if (audioCD <= 0)
            {
                PlayChasingAudio();
            }
        }

        CheckToJump();
        
    }

    bool waitForJump;
    public float checkJumpDist;

    /// <summary>
    /// Samples the position once and, one second later, compares it with the current one. Only one
    /// check is pending at a time because of waitForJump.
    /// </summary>
    void CheckToJump()
    {
        if (waitForJump)
            return;

        waitForJump = true;
        lastPosition = transform.position;
        CancelInvoke("CheckLastDistance");
        Invoke("CheckLastDistance", 1f);
    }
    void CheckLastDistance()
    {
        currentPosition = transform.position;
        float distance = Vector3.Distance(currentPosition, lastPosition);

        // With checkJumpDist at 0.5, moving only 0.3 units in that second counts as stuck and
        // triggers a jump.
        if (distance <= checkJumpDist)
        {
            userControler.DemonJump();
        }
        waitForJump = false;
    }

    void MoveToTarget()
    {
        if (canRotate)
        {
            RotateToAStartDestination();
        }
        // While the cooldown runs, walking stops. Once it is ready, the demon bites within one
        // unit of the path end and otherwise walks on.
        if (currentBiteCD <= 0)
        {
            if (aiPath.remainingDistance <= 1)
            {
                if (currentTargetsName != "")
                {
                    AttackPlayer();
                }
            }
            else
            {
                userControler.v = 1;
                userControler.autoWalk = true;
            }
        }
        else
        {
            userControler.v = 0;
            userControler.autoWalk = false;
        }
    }

    void PlayChasingAudio()
    {
        audioCD = maxAudioCD;
        audioSource.PlayOneShot(audioCLips[UnityEngine.Random.Range(0, audioCLips.Length)]);
    }

    void RotateToAStartDestination()
    {
        float rotSpeed = 10;
        // A lerp factor of deltaTime*10 turns about a sixth of the remaining angle per frame at 60
        // fps. The next line keeps only the yaw so the body stays upright.
        Quaternion lookRotation = Quaternion.LookRotation(aiPath.targetDirection);
        transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, Time.deltaTime * rotSpeed);
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    [ClientRpc]
    void RpcTellToddlerToCheckForSkin()
    {
        // Runs on each client. Only a local player tagged Toddler unlocks the skin.
        if (GameManager.FindLocalPlayer() != null && GameManager.FindLocalPlayer().tag == "Toddler")
        {
            SkinEventListener.UnlockCreepyDollSkin();
        }
    }
    [ClientRpc]
    void RpcTellGrannyToCheckForSkin()
    {
        if (GameManager.FindLocalPlayer() != null && GameManager.FindLocalPlayer().tag == "Granny")
        {
            SkinEventListener.UnlockPumkinHeadSkin();
        }
    }

    [ClientRpc]
    void RpcPlayAttackingAudio()
    {
        audioCD = maxAudioCD;
        audioSource.PlayOneShot(attackAudioCLips[UnityEngine.Random.Range(0, attackAudioCLips.Length)]);
    }

    void AttackPlayer()
    {
        currentBiteCD = maxBiteCD;
        audioCD = maxAudioCD;
        RaycastHit hit;
        Vector3 rayDir = (targetsHipTR.position - rayOrigin.position);

        animator.SetBool("Attack", true);

        // Casts up to 20 units toward the target's hip. The bite lands only if the first hit on
        // the attack mask is the current target's own ragdoll collider, so anything in between
        // blocks it.
        if (Physics.Raycast(rayOrigin.position, rayDir, out hit, 20, demonAttackingLayerMask))
        {
            if(hit.collider.tag == "Granny" || hit.collider.tag == "Toddler")
            {
                ItemManagerScript playerHit = GameManager.GetPlayerFromPMCollider(hit.collider);
                if(playerHit.name == TargetsTransform.name)
                {
                    if(hit.collider.tag == "Granny")
                    {
                        RpcPlayAttackingAudio();
                        var target = GameManager.FindPlayerByID(TargetsTransform.name);
                        target.GetComponent<AudioController>().PlayTakeDamageAudioClip(); 


                        // A Granny already at zero health is not damaged again. The cache is
                        // cleared and SetDemonTarget looks up the closest Granny afresh.
                        if (target.GetComponent<HealthScript>().health <= 0)
                        {
                            targetsTransform = null;
                            SetDemonTarget("Granny");

                            RpcTellToddlerToCheckForSkin();
                        }
                        else
                        {
                            target.PTC.DealDamageToGranny(currentTargetsName, damage,"","");
                        }
                    }
                    else if(hit.collider.tag == "Toddler")
                    {
                        RpcPlayAttackingAudio();
                        //kill toddler
                        RpcKillToddler(TargetsTransform.name);

                        RpcTellGrannyToCheckForSkin();
                    }
                }
            }
        }
        //rotation disabled when bite
        canRotate = false;
        // Rotation stays locked for maxBiteCD seconds. EnableRotate also ends the Attack
        // animation.
        CancelInvoke("EnableRotate");
        Invoke("EnableRotate", maxBiteCD);
    }

    void EnableRotate()
    {
        canRotate = true;
        animator.SetBool("Attack", false);
    }

    [ClientRpc]
    void RpcKillToddler(string playerID)
    {
        var target = GameManager.FindPlayerByID(playerID);
        target.GetComponent<AudioController>().PlayTakeDamageAudioClip();
        target.PM.state = PuppetMaster.State.Dead;
        target.Puppet.canGetUp = false;
        target.PTC.isDead = true;
        target.PTC.OnPlayerKilled();
        targetsTransform = null;
        SetDemonTarget("Toddler"); 
    }
}
