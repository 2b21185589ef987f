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
    }

    void CheckToJumpOnWalls()
    {

    }

    void CheckToJump()
    {

        if (Input.GetKeyDown(KeyBindings.JumpKey))
        {
            currentJumpDistance += Time.deltaTime * 5;
            animator.SetBool("CrouchJumping", true);
        }
        else if (Input.GetKeyUp(KeyBindings.JumpKey))
        {
            Jump();

        }
    }

    void Jump()
    {
        thirdPersonController.enabled = false;
        userController.enabled = false;
        if (currentJumpDistance >= maxJumpRange)
            currentJumpDistance = maxJumpRange;

        rb.velocity += transform.forward * currentJumpDistance;

        animator.applyRootMotion = false;
        animator.SetBool("CrouchJumping", false);
        currentJumpDistance = 0;


    }
}
