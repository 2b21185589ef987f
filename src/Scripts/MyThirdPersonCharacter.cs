using UnityEngine;

// The players' (and the AI characters') body: Standard Assets' ThirdPersonCharacter, with its fields public for the
// game's scripts. Move() turns the character toward the wanted direction and drives the Rigidbody itself
// (m_RunSpeed at full Forward, times m_MoveSpeedMultiplier and, on the ground, m_AnimSpeedMultiplier);
// it also crouches (half capsule), jumps, and feeds the Animator "Forward", "Turn", "Crouch", "OnGround", "Jump".
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(Animator))]
public class MyThirdPersonCharacter : MonoBehaviour
{
    [SerializeField] float m_MovingTurnSpeed = 360;
    [SerializeField] float m_StationaryTurnSpeed = 180;
    [SerializeField] float m_JumpPower = 6f;
    [Range(1f, 4f)] [SerializeField] float m_GravityMultiplier = 2f;
    [SerializeField] float m_RunSpeed = 3f;
    [SerializeField] float m_GroundCheckDistance = 0.3f;

    public float m_MoveSpeedMultiplier = 1f;
    public float m_AnimSpeedMultiplier = 1f;

    // Set while the player aims/throws: the character keeps the facing that the throwing code gives it, and walks slower.
    public bool isPlayerThrowing;

    public bool m_IsGrounded;
    public float m_ForwardAmount;

    Rigidbody m_Rigidbody;
    Animator m_Animator;
    CapsuleCollider m_Capsule;
    float m_OrigGroundCheckDistance;
    const float k_Half = 0.5f;
    float m_TurnAmount;
    Vector3 m_GroundNormal = Vector3.up;
    float m_CapsuleHeight;
    Vector3 m_CapsuleCenter;
    bool m_Crouching;

    void Awake()
    {
        m_Animator = GetComponent<Animator>();
        m_Rigidbody = GetComponent<Rigidbody>();
        m_Capsule = GetComponent<CapsuleCollider>();
    }

    void Start()
    {
        m_CapsuleHeight = m_Capsule.height;
        m_CapsuleCenter = m_Capsule.center;

        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        m_OrigGroundCheckDistance = m_GroundCheckDistance;
    }

    public void Move(Vector3 move, bool crouch, bool jump)
    {
        // convert the world relative move vector into a local-relative turn amount and forward amount
        // required to head in the desired direction
        if (move.magnitude > 1f)
        {
            move.Normalize();
        }
        move = transform.InverseTransformDirection(move);
        CheckGroundStatus();
        move = Vector3.ProjectOnPlane(move, m_GroundNormal);
        m_TurnAmount = Mathf.Atan2(move.x, move.z);
        m_ForwardAmount = move.z;

        if (isPlayerThrowing)
        {
            m_TurnAmount = 0f;
            m_ForwardAmount *= k_Half;
        }
        else
        {
            ApplyExtraTurnRotation();
        }

        // control and velocity handling is different when grounded and airborne
        if (m_IsGrounded)
        {
            HandleGroundedMovement(crouch, jump);
        }
        else
        {
            HandleAirborneMovement();
        }

        ScaleCapsuleForCrouching(crouch);
        PreventStandingInLowHeadroom();

        UpdateAnimator(move);
    }

    void ScaleCapsuleForCrouching(bool crouch)
    {
        if (m_IsGrounded && crouch)
        {
            if (m_Crouching)
            {
                return;
            }
            m_Capsule.height = m_CapsuleHeight * k_Half;
            m_Capsule.center = m_CapsuleCenter * k_Half;
            m_Crouching = true;
        }
        else
        {
            if (IsHeadroomBlocked())
            {
                m_Crouching = true;
                return;
            }
            m_Capsule.height = m_CapsuleHeight;
            m_Capsule.center = m_CapsuleCenter;
            m_Crouching = false;
        }
    }

    void PreventStandingInLowHeadroom()
    {
        // prevent standing up in crouch-only zones
        if (!m_Crouching && IsHeadroomBlocked())
        {
            m_Crouching = true;
        }
    }

    bool IsHeadroomBlocked()
    {
        Ray crouchRay = new Ray(m_Rigidbody.position + Vector3.up * m_Capsule.radius * k_Half, Vector3.up);
        float crouchRayLength = m_CapsuleHeight - m_Capsule.radius * k_Half;
        RaycastHit hitInfo;

        if (Physics.SphereCast(crouchRay, m_Capsule.radius * k_Half, out hitInfo, crouchRayLength, Physics.AllLayers, QueryTriggerInteraction.Ignore))
        {
            return !IsOwnCollider(hitInfo.collider);
        }
        return false;
    }

    // the character's own colliders, and its ragdoll's (tagged like the character), are no obstacle
    bool IsOwnCollider(Collider col)
    {
        return col.transform.IsChildOf(transform) || col.tag == tag;
    }

    void UpdateAnimator(Vector3 move)
    {
        m_Animator.SetFloat("Forward", m_ForwardAmount, 0.1f, Time.deltaTime);
        m_Animator.SetFloat("Turn", m_TurnAmount, 0.1f, Time.deltaTime);
        m_Animator.SetBool("Crouch", m_Crouching);
        m_Animator.SetBool("OnGround", m_IsGrounded);
        if (!m_IsGrounded)
        {
            m_Animator.SetFloat("Jump", m_Rigidbody.velocity.y);
        }

        // the anim speed multiplier allows the overall speed of walking/running to be tweaked
        if (m_IsGrounded && move.magnitude > 0)
        {
            m_Animator.speed = m_AnimSpeedMultiplier;
        }
        else
        {
            // don't use that while airborne
            m_Animator.speed = 1;
        }
    }

    void HandleAirborneMovement()
    {
        // apply extra gravity from multiplier:
        Vector3 extraGravityForce = (Physics.gravity * m_GravityMultiplier) - Physics.gravity;
        m_Rigidbody.AddForce(extraGravityForce);

        m_GroundCheckDistance = m_Rigidbody.velocity.y < 0 ? m_OrigGroundCheckDistance : 0.01f;
    }

    void HandleGroundedMovement(bool crouch, bool jump)
    {
        // check whether conditions are right to allow a jump:
        if (jump && !crouch && !m_Crouching)
        {
            // jump!
            m_Rigidbody.velocity = new Vector3(m_Rigidbody.velocity.x, m_JumpPower, m_Rigidbody.velocity.z);
            m_IsGrounded = false;
            m_GroundCheckDistance = 0.1f;
            return;
        }

        // walk or run where the character faces; a crouching character goes at half speed
        float speed = m_ForwardAmount * m_RunSpeed * m_MoveSpeedMultiplier * m_AnimSpeedMultiplier;
        speed *= Mathf.Lerp(1f, m_Animator.GetFloat("SprintMultiplyer"), m_Animator.GetFloat("Sprint")); // the granny's sprint blend (GrannySprintScript)
        if (m_Crouching)
        {
            speed *= k_Half;
        }

        Vector3 velocity = transform.forward * speed;
        velocity.y = m_Rigidbody.velocity.y;
        m_Rigidbody.velocity = velocity;
    }

    void ApplyExtraTurnRotation()
    {
        // help the character turn faster (this is in addition to root rotation in the animation)
        float turnSpeed = Mathf.Lerp(m_StationaryTurnSpeed, m_MovingTurnSpeed, m_ForwardAmount);
        transform.Rotate(0, m_TurnAmount * turnSpeed * Time.deltaTime, 0);
    }

    void CheckGroundStatus()
    {
        RaycastHit hitInfo;
        // 0.1f is a small offset to start the ray from inside the character
        // it is also good to note that the transform position in the sample assets is at the base of the character
        if (Physics.Raycast(transform.position + (Vector3.up * 0.1f), Vector3.down, out hitInfo, m_GroundCheckDistance))
        {
            m_GroundNormal = hitInfo.normal;
            m_IsGrounded = true;
        }
        else
        {
            m_IsGrounded = false;
            m_GroundNormal = Vector3.up;
        }
    }
}
