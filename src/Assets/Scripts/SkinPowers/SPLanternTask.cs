/*
 * Task item that ends up in the granny's left hand. Pick-up progress counts down on each
 * PickingUpTaskItem call. Whenever the lantern is disabled, it schedules InvokeEnable one second
 * later, which reactivates it, finds "hand_L" under the granny's hipTarget and attaches it there
 * with its point light on.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class SPLanternTask : SPTaskItem
{
    private Transform grannysLeftHand;
    private Rigidbody rb;
    private MeshCollider meshColl;
    private GameObject pointLight;

    private void Awake()
    {
        InitializeComponents();
    }

    /// <summary>
    /// The point light starts off and is switched on only once the lantern is in the hand.
    /// </summary>
    private void InitializeComponents()
    {
        rb = GetComponent<Rigidbody>();
        meshColl = GetComponent<MeshCollider>();
        pointLight = transform.Find("PointLight").gameObject;

        pointLight.SetActive(false);
    }

    /// <summary>
    /// Hides the light beam, moves the lantern to the hand using the inherited handPosition and
    /// handRotation, makes it kinematic with its collider off, turns on the light and sets the
    /// granny's "IsHoldingLantern" animator flag.
    /// </summary>
    private void PickUpLantern()
    {
        transform.Find("LightBeam").gameObject.SetActive(false);

        transform.SetParent(grannysLeftHand);
        transform.position = transform.parent.position;
        transform.localPosition = handPosition;
        transform.localEulerAngles = handRotation;

        rb.isKinematic = true;
        meshColl.enabled = false;
        pointLight.SetActive(true);

        SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>().animator.SetBool("IsHoldingLantern", true);
    }

    private void OnDisable()
    {
        // Cancelling first means repeated disables within one second leave only one pending
        // InvokeEnable.
        CancelInvoke("InvokeEnable");
        Invoke("InvokeEnable", 1f);
    }

    /// <summary>
    /// Subtracts pickUpSpeed * deltaTime on each call, so a speed of 1 with a duration of 2
    /// finishes after two seconds of calls.
    /// </summary>
    public override bool PickingUpTaskItem(float _pickUpSpeed)
    {
        currentPickUpDuration -= _pickUpSpeed * Time.deltaTime;

        if (currentPickUpDuration <= 0f)
        {
            CheckIfAudioIsPlaying();
            return true;
        }

        return false;
    }

    private void InvokeEnable()
    {
        transform.SetParent(null);
        gameObject.SetActive(true);

        SPIMS granny = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();

        // Get the granny hand transform
        Transform[] hipTargetChildren = granny.hipTarget.GetComponentsInChildren<Transform>();

        foreach (var item in hipTargetChildren)
        {
            // The first "hand_L" found under hipTarget becomes the lantern's parent.
            if (item.name == "hand_L")
            {
                grannysLeftHand = item.transform;
                break;
            }
        }

        // Call pickup lantern
        PickUpLantern();
    }
}
