/*
 * Drives a ragdoll-backed enemy that hunts a player chosen by tag, follows an A* path to them,
 * kicks breakable doors in its way and bites when close. SetDemonTarget, called directly or after
 * a delay, resolves the target through TargetsTransform, resets the puppet muscles and turns the
 * movement components on. Update then runs the chase each frame only while isEnabled, canMove, a
 * resolved target and a standing puppet all hold. Walking is driven by setting v and autoWalk on
 * the user-control component. Bite, chase-audio and jump checks run on timers kept by this class
 * and by Invoke calls.
 */
using Pathfinding;
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;

public partial class SPDemonAI : MonoBehaviour
{
    /// <summary>
    /// Amount passed to TakeDamage on each bite that lands on a Granny with health left.
    /// </summary>
    public float damage;

    private AIPath aiPath;
    private Rigidbody rb;
    private SPThirdPersonUserControl userControler;
    private Animator animator;
    private SPAudioController audioController;

    public PuppetMaster PM;
    public BehaviourPuppet puppet;

    private AudioSource audioSource;

    public float maxBiteCD;
    /// <summary>
    /// Counts down only on frames where Update reaches MoveToTarget; a bite is allowed once it is
    /// zero or below.
    /// </summary>
    private float currentBiteCD;
    public AudioClip[] attackAudioClips;

    public AudioClip[] audioClips;
    public float maxAudioCD;
    /// <summary>
    /// Counts down only while the Forward animator value is at least 1; both chase and attack
    /// sounds reset it to maxAudioCD.
    /// </summary>
    private float audioCD;

    /// <summary>
    /// Cleared by AttackPlayer and restored by EnableRotate maxBiteCD seconds later, so the demon
    /// keeps its facing during a bite.
    /// </summary>
    private bool canRotate = true;

    public bool canMove;
    /// <summary>
    /// Cleared when the target is lost; DisableToFindTarget sets it again one second later so
    /// Update retries the lookup.
    /// </summary>
    bool isEnabled;

    /// <summary>
    /// An empty tag makes TargetsTransform return null right away.
    /// </summary>
    string playerTargetTag;
    /// <summary>
    /// Set when a target is resolved; MoveToTarget compares it with an empty string before
    /// attacking.
    /// </summary>
    string currentTargetsName;

    public LayerMask demonLayerMask;
    public LayerMask demonAttackingLayerMask;
    public Transform rayOrigin;

    /// <summary>
    /// The aim point for the bite raycast in AttackPlayer.
    /// </summary>
    Transform targetsHipTR;
    Transform targetsTransform;

    public Transform hipMuscleTarget;
    public Transform hipMuscle;

    /// <summary>
    /// True only in BehaviourPuppet's Puppet state; Update skips all chasing in any other state.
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

    /// <summary>
    /// This getter has side effects: it sets or clears the IsKicking animator bool. A 3-unit ray
    /// that hits a door whose root has SPBreakableDoor returns true. A door without one is made
    /// passable. A non-door hit clears kicking. No hit returns false and leaves IsKicking for
    /// Update to clear.
    /// </summary>
    public bool CheckForDoor
    {
        get
        {
            bool hasDoor = false;

            Vector3 rayOriginForward = rayOrigin.forward;

            RaycastHit hit;
            if (Physics.Raycast(rayOrigin.position, rayOriginForward, out hit, 3f, demonLayerMask, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.tag == "Door")
                {
                    if (hit.collider.transform.root.tag == "Door" && hit.collider.transform.root.GetComponent<SPBreakableDoor>() != null)
                    {
                        if (!animator.GetBool("IsKicking"))
                        {
                            animator.SetBool("IsKicking", true);
                        }

                        hasDoor = true;
                    }
                    else
                    {
                        // Collision between the demon and this door collider stays ignored from
                        // then on.
                        Physics.IgnoreCollision(hit.collider, GetComponent<Collider>(), true);
                    }
                }
                else
                {
                    if (animator.GetBool("IsKicking"))
                    {
                        animator.SetBool("IsKicking", false);
                    }

                    hasDoor = false;
                }
            }

            return hasDoor;
        }
    }

    /// <summary>
    /// Resolves the target lazily and caches it until AttackPlayer or KillToddler clears it. The
    /// tag counts as alive if any player with that tag can still get up.
    /// </summary>
    public Transform TargetsTransform
    {
        get
        {
            if (targetsTransform == null)
            {
                if (playerTargetTag == "")
                {
                    return null;
                }

                bool hasPLayer = false;
                bool isPlayerDead = true;

                foreach (KeyValuePair<string, GameObject> item in SPGameManager.playersList)
                {
                    if (item.Value.tag == playerTargetTag)
                    {
                        hasPLayer = true;
                        if (item.Value.GetComponent<SPIMS>().Puppet.canGetUp)
                        {
                            isPlayerDead = false;

                            break;
                        }
                    }
                }

                // Players with the tag exist but none can get up: the demon stops and a level
                // event is fired, chosen by which tag was being hunted.
                if (hasPLayer && isPlayerDead)
                {
                    isEnabled = false;
                    userControler.v = 0;
                    userControler.autoWalk = false;

                    if (playerTargetTag == "Granny")
                    {
                        SPLevelManager.instance.LevelSpecificFunction("GrannyLostByDemon");
                    }
                    else if (playerTargetTag == "Toddler")
                    {
                        SPLevelManager.instance.LevelSpecificFunction("GrannyWonByDemon");
                    }

                    return null;
                }

                if (!hasPLayer)
                {
                    Debug.Log("No " + playerTargetTag + "s are in the game.");
                    return null;
                }

                // The cached hip transform and name come from whichever player FindPlayerWithTag
                // returns.
                SPIMS target = SPGameManager.FindPlayerWithTag(playerTargetTag).GetComponent<SPIMS>();
                currentTargetsName = target.name;
                targetsHipTR = target.hipRagdoll.transform;
                targetsTransform = target.transform;
            }

            return targetsTransform;
        }
    }

    /// <summary>
    /// The 5-unit ray reaches past the 3-unit door check. Only the first entry in the hits array
    /// with SPBreakableDoor is broken, and it is passed the ray direction.
    /// </summary>
    public void OnKick()
    {
        Vector3 rayOriginForward = rayOrigin.forward;

        RaycastHit[] hits = Physics.RaycastAll(rayOrigin.position, rayOriginForward, 5f, demonLayerMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.tag == "Door")
            {
                GameObject door = hits[i].collider.transform.root.gameObject;
                if (door.GetComponent<SPBreakableDoor>() != null)
                {
                    door.GetComponent<SPBreakableDoor>().BreakDoor(rayOriginForward);

                    break;
                }
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        InitializeComponents();
    }

    void InitializeComponents()
    {
        animator = GetComponent<Animator>();
        aiPath = GetComponent<AIPath>();
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        userControler = GetComponent<SPThirdPersonUserControl>();
        audioController = GetComponent<SPAudioController>();
    }

    /// <summary>
    /// A root Interactable object that has a child named Tiki stops colliding with the demon.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Interactable")
        {
            Transform interactableTransform = collision.transform;
            
            if (interactableTransform.childCount >= 1 && interactableTransform.parent == null)
            {
                if (interactableTransform.Find("Tiki") != null)
                {
                    Physics.IgnoreCollision(collision.collider, GetComponent<Collider>(), true);
                }
            }
        }
    }

    /// <summary>
    /// The tag is stored now, and the lookup happens when the named Invoke fires. Renaming
    /// SetTargetWithDelay would break the string silently.
    /// </summary>
    public void SetDemonTargetWithDelay(string playerTag, float delay)
    {
        playerTargetTag = playerTag;
        Invoke("SetTargetWithDelay", delay);
    }

    void SetTargetWithDelay()
    {
        SetDemonTarget(playerTargetTag);
    }

    /// <summary>
    /// The cached targetsTransform is not cleared here. Retargeting only re-scans after the caller
    /// has nulled it, as AttackPlayer and KillToddler do.
    /// </summary>
    public void SetDemonTarget(string playerTag)
    {
        playerTargetTag = playerTag;

        if (TargetsTransform == null)
        {
            return;
        }

        isEnabled = true;

        aiPath.target = TargetsTransform;

        // Clears leftover ragdoll motion before the movement components are re-enabled.
        foreach (Muscle muscle in PM.muscles)
        {
            muscle.ClearVelocities();
            muscle.Reset();
        }

        canMove = true;

        rb.isKinematic = false;

        aiPath.enabled = true;
        GetComponent<Seeker>().enabled = true;
        GetComponent<SPThirdPersonUserControl>().enabled = true;
        GetComponent<SPThirdPersonCharacter>().enabled = true;
    }

    void DisableToFindTarget()
    {
        isEnabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isEnabled)
        { return; }

        if (!canMove)
        { return; }

        // CancelInvoke keeps repeated null frames from stacking retries; the chase resumes one
        // second later.
        if (TargetsTransform == null)
        {
            isEnabled = false;
            CancelInvoke("DisableToFindTarget");
            Invoke("DisableToFindTarget", 1f);

            Debug.Log("Target is null, trying to find new target");
            return;
        }

        if (!CheckIfStanding)
        { return; }

        // With a breakable door ahead the demon stops here while the kick animation plays. The
        // bite cooldown does not tick on those frames.
        if (CheckForDoor)
        {
            return;
        }

        if (animator.GetBool("IsKicking"))
            animator.SetBool("IsKicking", false);

        currentBiteCD -= Time.deltaTime;
        MoveToTarget();

        if (animator.GetFloat("Forward") >= 1)
        {
            audioCD -= Time.deltaTime;
            if (audioCD <= 0)
            {
                PlayChasingAudio();
            }
        }

        CheckToJump();
    }

    bool waitForJump = false;
    public float checkJumpDist;
    /// <summary>
    /// Samples position once per second. For example, with checkJumpDist 0.5, a demon that moved
    /// only 0.3 units in that second is told to jump. waitForJump blocks rescheduling until the
    /// check has run.
    /// </summary>
    void CheckToJump()
    {
        if (waitForJump)
        { return; }

        waitForJump = true;

        lastPosition = transform.position;
        CancelInvoke("CheckLastDistance");
        Invoke("CheckLastDistance", 1);
    }

    void CheckLastDistance()
    {
        currentPosition = transform.position;
        float distance = Vector3.Distance(currentPosition, lastPosition);
        if (distance <= checkJumpDist)
        {
            userControler.DemonJump();
        }

        waitForJump = false;
    }

    /// <summary>
    /// While the cooldown runs the demon stands still. When it is ready and within 1 unit of the
    /// path end it bites; farther away it walks forward at full input.
    /// </summary>
    void MoveToTarget()
    {
        if (canRotate)
        {
            RotateToAStartDestination();
        }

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
        // The integer Random.Range excludes its upper bound, so any clip in the array can be
        // picked.
        audioSource.PlayOneShot(audioClips[Random.Range(0, audioClips.Length)]);
    }

    void RotateToAStartDestination()
    {
        // Blends 10 × deltaTime of the remaining turn each frame, about 0.17 at 60 fps. The next
        // line keeps only yaw so the body stays upright.
        float damping = 10;
        var rot = Quaternion.LookRotation(aiPath.targetDirection);
        transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * damping);
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    /// <summary>
    /// Cooldowns and the Attack animation start whether or not the bite lands. Damage applies only
    /// if the 20-unit ray first hits a Granny or Toddler collider on the current target.
    /// </summary>
    void AttackPlayer()
    {
        currentBiteCD = maxBiteCD;
        audioCD = maxAudioCD;

        RaycastHit hit;
        Vector3 rayDir = targetsHipTR.position - rayOrigin.position;

        animator.SetBool("Attack", true);
        if (Physics.Raycast(rayOrigin.position, rayDir, out hit, 20, demonAttackingLayerMask, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == "Granny" || hit.collider.tag == "Toddler")
            {
                SPIMS target = SPGameManager.FindPlayerWithTag(hit.collider.tag).GetComponent<SPIMS>();
                if (target.name == TargetsTransform.name)
                {
                    if (hit.collider.tag == "Granny")
                    {
                        PlayAttackingAudio();
                        target.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();

                        // Health is checked before damage, so a Granny already at zero or below is
                        // re-targeted instead of hit. The re-scan then ends the level if no Granny
                        // can get up.
                        if (target.GetComponent<SPHealthScript>().health <= 0)
                        {
                            targetsTransform = null;
                            SetDemonTarget("Granny");

                            // The skin unlock happens only if a Toddler player exists.
                            CheckForToddlerSkin();
                        }
                        else
                        {
                            target.GetComponent<SPHealthScript>().TakeDamage(damage, "", "");
                        }
                    }
                    else if (hit.collider.tag == "Toddler")
                    {
                        PlayAttackingAudio();
                        // A single bite kills a Toddler.
                        KillToddler(TargetsTransform.name);

                        CheckForGrannySkin();
                    }
                }
            }
        }

        // EnableRotate also clears the Attack bool when the delay ends.
        canRotate = false;
        CancelInvoke("EnableRotate");
        Invoke("EnableRotate", maxBiteCD);
    }

	void CheckForToddlerSkin()
	{
		var toddler = SPGameManager.FindPlayerWithTag("Toddler");
		if(toddler != null)
		{
            SkinEventListener.UnlockCreepyDollSkin();
        }
	}

    void CheckForGrannySkin()
	{
		var granny = SPGameManager.FindPlayerWithTag("Granny");

		if(granny != null)
		{
            SkinEventListener.UnlockPumkinHeadSkin();
        }
	}

    void PlayAttackingAudio()
    {
        audioCD = maxAudioCD;
        audioSource.PlayOneShot(attackAudioClips[Random.Range(0, attackAudioClips.Length)]);
    }

    void EnableRotate()
    {
        canRotate = true;
        animator.SetBool("Attack", false);
    }

    /// <summary>
    /// Marking the puppet dead with canGetUp false lets the re-targeting scan count this Toddler as
    /// down.
    /// </summary>
    void KillToddler(string playerID)
    {
        SPIMS target = SPGameManager.GetPlayer(playerID).GetComponent<SPIMS>();
        target.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();
        
        target.PM.state = PuppetMaster.State.Dead;
        target.Puppet.canGetUp = false;

        targetsTransform = null;
        SetDemonTarget("Toddler");
    }
}
