/*
 * Drives a networked police character that walks a path to the nearest Granny player, kicks doors
 * in its way, and stops to aim and shoot when she is close and in line of sight. Nothing moves
 * until OnGateUnlocked sets canMove and, through SetTargetToGranny, fills the cached Granny
 * transforms that Update checks first. Update then waits for the ragdoll to be upright, watches
 * the hip muscle for drift, and chooses between kicking, walking and aiming. Path movement and the
 * rigidbody run only on the server. Animation events call Step, OnKick and OnShoot to play sounds,
 * break doors and end the shot animation.
 */
using Pathfinding;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;

public class PoliceAI : NetworkBehaviour
{
    AIPath aiPath;

    Rigidbody rb;
    MyThirdPersonUserControl userControler;
    Animator animator;
    AudioController audioController;

    public LayerMask policeLayerMask;
    public Transform rayOrigin;
    Transform grannyHipTr;
    Transform grannyTransform;
    
    public Transform hipMuscleTarget;
    public Transform hipMuscle;

    bool _isAiming;
    [SerializeField]
    float bulletDamage;
    [SerializeField]
    float maxShootingCD;
    /// <summary>
    /// Counts down in seconds while aiming. It starts at 0, so the first visibility check runs on
    /// the first aiming frame.
    /// </summary>
    float currentShootingCD;
    /// <summary>
    /// Seconds until the next hip drift check. It starts at 0, so the check runs on the first
    /// active frame and keeps running every frame until a reset sets it to 2.
    /// </summary>
    float limbCheckCD;

    public Transform GrannyTransform
    {
        get
        {
            // Looks up the closest Granny only while the cache is empty. It stores her hip ragdoll
            // transform alongside her root, because turning, visibility and shooting all aim at
            // the hip.
            if(grannyTransform == null)
            {
                ItemManagerScript granny = GameManager.FindClosestPlayerByTag(transform.position, "Granny");
                grannyHipTr = granny.HipRagdoll.transform;
                grannyTransform = granny.transform;
            }
            return grannyTransform;
        }
    }

    AudioSource audioSource;
    public AudioClip gunShotAudioClip;

    public bool IsAiming
    {
        get
        {
            return _isAiming;
        }
        // Keeps the animator's IsAiming parameter in step with the flag, so assign through this
        // property rather than _isAiming.
        private set
        {
            _isAiming = value;
            animator.SetBool("IsAiming", _isAiming);
        }
    }

    //! This is called via animtor in WALK animation
    public void Step()
    {
        audioSource.PlayOneShot(audioController.GetAudio(), 1);
    }

    //! This is called via animtor in KICK animation
    public void OnKick()
    {
        Vector3 dir = rayOrigin.forward;
        // Reaches 5 units, past the 3 unit ray in CheckForDoor, so the door that started the kick
        // is still in range. Only the first Door-tagged hit in the array is broken, and the door
        // component is looked up on the collider's grandparent.
        RaycastHit[] hits = Physics.RaycastAll(rayOrigin.position, dir, 5, policeLayerMask, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.tag == "Door")
            {
                GameObject door = hits[i].collider.gameObject.transform.parent.parent.gameObject;
                door.GetComponent<BreakableDoor>().BreakDoor(dir);
                break;       
            }
        }
    }

    //! This is called via animtor in SHOOT animation
    public void OnShoot()
    {
        audioSource.PlayOneShot(gunShotAudioClip, 1);
        // Clearing Shoot here makes the shot animation play once per Shoot call.
        animator.SetBool("Shoot", false);
    }

    private void OnEnable()
    {
        Invoke("InvokeSetLayer", 1f); // = cops body is inside door, need to invoke
    }

    private void InvokeSetLayer()
    {
        PoliceAI[] policemen = FindObjectsOfType<PoliceAI>();
        // Puts the cop on layer 16 and turns collisions back on within that layer. It also turns
        // them back on between this capsule and every PoliceAI capsule found, its own included.
        gameObject.layer = 16;
        Physics.IgnoreLayerCollision(16, 16, false);
        foreach (PoliceAI policeman in policemen)
            Physics.IgnoreCollision(GetComponent<CapsuleCollider>(), policeman.GetComponent<CapsuleCollider>(), false);

        // Clients always keep the body kinematic. The server simulates it only once canMove is
        // set, which matches OnGateUnlocked.
        if (!isServer)
        {
            rb.isKinematic = true;
        }
        else if (canMove)
        {
            rb.isKinematic = false;
        }
        else
        {
            rb.isKinematic = true;
        }
    }

    /// <summary>
    /// Set only by OnGateUnlocked in this class. Until then Update returns early and InvokeSetLayer
    /// keeps the body kinematic.
    /// </summary>
    public bool canMove;
    public void OnGateUnlocked()
    {
        canMove = true;

        // Only the server drives the path and the physics, and SetTargetToGranny switches the
        // movement components off on clients.
        if(isServer)
        {
            aiPath.enabled = true;
            rb.isKinematic = false;
        }

        SetTargetToGranny();
    }

    void Start()
    {
        InitializeComponents();
    }

    PuppetMaster PM;
    BehaviourPuppet puppet;
    void InitializeComponents()
    {
        // Both ragdoll references come from the same NetworkPuppetLayers puppet. They must be set
        // before Update or SetTargetToGranny touch muscles or state.
        PM = GetComponent<NetworkPuppetLayers>().puppet.puppetMaster;
        puppet = GetComponent<NetworkPuppetLayers>().puppet;
        
        animator = GetComponent<Animator>();
        aiPath = GetComponent<AIPath>();
        rb = GetComponent<Rigidbody>();
        audioSource = GetComponent<AudioSource>();
        userControler = GetComponent<MyThirdPersonUserControl>();
        audioController = GetComponent<AudioController>();
    }

    void Update()
    {
        // Reads the field, not GrannyTransform, so the cop stays idle until the property lookup
        // has run, which OnGateUnlocked does through SetTargetToGranny.
        if(grannyTransform == null)
            return;

        if (!canMove)
        {
            return;
        }

        if (!CheckIfStanding())
        {
            return;
        }

        limbCheckCD -= Time.deltaTime;
        if(limbCheckCD <= 0)
        {
            CheckHipDistance();
        }

        // A door ahead takes priority: while CheckForDoor reports one, the cop neither walks nor
        // aims.
        if (CheckForDoor())
        {
            return;
        }
        else
        {
            //! if not door, then no need for kicking animation. Has to set this here, otherwise cop is kicking air if can't find  a door
            if (animator.GetBool("IsKicking"))
                animator.SetBool("IsKicking", false);

            if (!IsAiming)
            {
                // Walking runs only on the server, while aiming and shooting run on any peer where
                // IsAiming is true.
                if (isServer)
                {
                    MoveToTarget();
                }
            }
            else
            {
                AimGunAtGranny();
            }
        }
    }

    private void CheckHipDistance()
    {
        float distance = Vector3.Distance(hipMuscleTarget.position, hipMuscle.position);
        // For example, a hip 2.5 units from its target resets the muscles and skips checks for 2
        // seconds. At 1.5 units nothing changes and the check repeats next frame.
        if (distance > 2)
        {
            limbCheckCD = 2;
            ResetMuscles();
        }
    }

    private void ResetMuscles()
    {
        // Teleports the puppet to the cop's position with identity rotation, then resets every
        // muscle.
        PM.Teleport(transform.position, Quaternion.identity, true);
        foreach (Muscle m in PM.muscles)
        {
            m.Reset();
        }
    }

    //! Only attack when character is actually Standing
    private bool CheckIfStanding()
    {
        bool value = false;
        // Only the Puppet state counts as standing. Any other BehaviourPuppet state, such as
        // Unpinned, stops Update at this gate.
        if (puppet.state == BehaviourPuppet.State.Puppet)
        {
            value = true;
        }
        return value;
    }

    //! Kicking door when walking in to them
    private bool CheckForDoor()
    {
        bool value = false;
        RaycastHit hit;
        Vector3 dir = rayOrigin.forward;
            // Looks 3 units ahead. A Door sets IsKicking and returns true, and any other hit
            // clears IsKicking. With no hit it returns false and leaves the animator as it is,
            // which is why Update also clears IsKicking.
            if (Physics.Raycast(rayOrigin.position, dir, out hit, 3, policeLayerMask, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.tag == "Door")
                {
                    if (!animator.GetBool("IsKicking"))
                    {
                        animator.SetBool("IsKicking", true);
                    }
                    return value = true;
                }
                else
                {
                    if (animator.GetBool("IsKicking"))
                    {
                        animator.SetBool("IsKicking", false);
                    }
                    return value = false;
                }
            }
        return value;
    }

    //! Generating path to Granny
    private void SetTargetToGranny()
    {
        if(GrannyTransform == null)
        {
            return;
        }

        aiPath.target = GrannyTransform;

        // As the chase starts, each muscle's velocities are cleared and the muscle is reset.
        foreach (Muscle m in PM.muscles)
        {
            m.ClearVelocities();
            m.Reset();
        }

        // On clients the path, seeker and character control are switched off, so only the server
        // moves the cop.
        if (!isServer)
        {
            aiPath.enabled = false;
            GetComponent<Seeker>().enabled = false;
            GetComponent<MyThirdPersonUserControl>().enabled = false;
            GetComponent<MyThirdPersonCharacter>().enabled = false;
        }
    }

    //! Movement towards Granny
    private void MoveToTarget()
    {
        RotateToAStartDestination();

        // remainingDistance is measured along the path. Aiming starts only when Granny is under 10
        // units away that way and the visibility ray reaches her, and walking then stops.
        if (aiPath.remainingDistance < 10f && CheckIfGrannyIsVisible())
        {
            IsAiming = true;
            userControler.v = 0;
            userControler.autoWalk = false;
        }
        else
        {
            userControler.v = 1;
            userControler.autoWalk = true;
        }
    }

    private void RotateToAStartDestination()
    {
        float turnSpeed = 10;

        Quaternion rot = Quaternion.LookRotation(aiPath.targetDirection);
        // With turnSpeed 10 at 60 frames per second the lerp factor is about 0.17, so each frame
        // covers about a sixth of the remaining turn. The next line keeps only the yaw, so the cop
        // stays upright.
        transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime * turnSpeed);
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    private void RotateToGranny()
    {
        float turnSpeed = 10;

        // Turns instantly toward Granny's hip, then drops the pitch and roll.
        transform.LookAt(grannyHipTr);
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
    }

    //! If Granny is close and is visible to cop, then start Aiming at her
    private bool CheckIfGrannyIsVisible()
    {       
        bool value = false;
        RaycastHit hit;
        Vector3 dir = grannyHipTr.position - rayOrigin.position;
        // Casts up to 100 units toward the hip. She counts as visible only if the first
        // non-trigger collider on the mask has the hip's tag, so any wall or other body in between
        // blocks the check.
        if (Physics.Raycast(rayOrigin.position, dir, out hit, 100, policeLayerMask, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == grannyHipTr.tag)
            {
                value = true;
            }
        }

        Debug.DrawRay(rayOrigin.position, dir, Color.red, 0.5f);
        return value;
    }

    private void AimGunAtGranny()
    {
        RotateToGranny();

        currentShootingCD -= Time.deltaTime;
        // For example, with maxShootingCD 1.5 the cop checks and fires at most once every 1.5
        // seconds. Losing sight resets the timer and ends aiming, so the server resumes walking on
        // the next frame.
        if (currentShootingCD <= 0)
        {
            if (!CheckIfGrannyIsVisible())
            {
                currentShootingCD = maxShootingCD;
                IsAiming = false;
            }
            else
                Shoot();
        }
    }

    private void Shoot()
    {
        currentShootingCD = maxShootingCD;

        RaycastHit hit;
        Vector3 dir = grannyHipTr.position - rayOrigin.position;
        // Shots reach 20 units, against 100 for the visibility ray. A first hit that is not tagged
        // Granny does nothing and leaves the cop aiming.
        if (Physics.Raycast(rayOrigin.position, dir, out hit, 20, policeLayerMask, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == "Granny")
            {
                //! Animation
                animator.SetBool("Shoot", true);

                //! Knockback on Ragdoll
                if (hit.collider.GetComponent<Rigidbody>())
                {
                    // VelocityChange ignores the hit body's mass and adds 20 units per second
                    // along the reversed surface normal, which points into the surface.
                    hit.collider.GetComponent<Rigidbody>().AddForce(-hit.normal.normalized * 20, ForceMode.VelocityChange);
                }

                //! Send Damage to Granny
                GrannyTransform.GetComponent<PlayerTaskController>().DealDamageToGranny(GrannyTransform.name, bulletDamage, "", "");
            }
        }
        else
        {
            //! Granny is in sight but out of range: go after her again
            IsAiming = false;
        }
    }
    #region UNet
    void UNetVersion() { }

    /// <summary>
    /// No state of this component is sent: serializing writes nothing and reports no change, and
    /// deserializing reads nothing.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }
    #endregion
}
