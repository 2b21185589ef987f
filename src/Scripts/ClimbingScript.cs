/*
 * Drives a charged jump. Holding the jump key builds jump strength and plays a crouch animation.
 * Releasing it launches the rigidbody and hands control from the third-person scripts to physics.
 * After the peak, a ground check gives control back, and the charge resets after each launch.
 */
using UnityEngine;

public class ClimbingScript : MonoBehaviour
{
    public RuntimeAnimatorController walkingController;
    public RuntimeAnimatorController climbingController;
    Animator animator;
    MyThirdPersonCharacter thirdPersonController;

    MyThirdPersonUserControl userController;
    public float maxJumpRange;
    public float currentJumpDistance;

    bool isClimbing;

    Rigidbody rb;

    void Awake()
    {
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();

        thirdPersonController = GetComponent<MyThirdPersonCharacter>();
        userController = GetComponent<MyThirdPersonUserControl>();
    }

    public void OnEnable()
    {

    }


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        CheckToJump();
        CheckIfLanded();
    }

    void CheckToJumpOnWalls()
    {

    }

    void CheckToJump()
    {

        if (Input.GetKey(KeyBindings.JumpKey))
        {
            // The charge grows by 5 per second held, so holding for 0.4 s gives 2.
            currentJumpDistance += Time.deltaTime * 5;
            animator.SetBool("CrouchJumping", true);
        }
        else if (Input.GetKeyUp(KeyBindings.JumpKey))
        {
            Jump();

        }
    }

    void CheckIfLanded()
    {
        // Requiring non-rising velocity keeps this from firing on the launch frame; the ray starts
        // 0.1 above the pivot and reaches 0.1 below it.
        if (isClimbing && rb.velocity.y <= 0 && Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, 0.2f))
        {
            isClimbing = false;
            thirdPersonController.enabled = true;
            userController.enabled = true;
            animator.applyRootMotion = true;
        }
    }

    void Jump()
    {
        isClimbing = true;
        thirdPersonController.enabled = false;
        userController.enabled = false;
        if (currentJumpDistance >= maxJumpRange)
            currentJumpDistance = maxJumpRange;

        // With forward level, a charge of 2 adds 2 units/s forward and 2 upward.
        rb.velocity += (transform.forward + Vector3.up) * currentJumpDistance;

        animator.applyRootMotion = false;
        animator.SetBool("CrouchJumping", false);
        currentJumpDistance = 0;


    }
}
