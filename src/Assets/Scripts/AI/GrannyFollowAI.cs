/*
 * Each frame, turns this object to face grannyAI's transform and sets its third-person
 * controller's autoWalk flag from the horizontal distance, so it walks until it is within 2 units.
 * Once it is that close, and also within 2 units of the AIPath destination, it calls
 * grannyAI.ProgressTask on every frame the condition holds. Puppet balance events throttle
 * AIPath's maxSpeed: losing balance sets it to 0, and getting up sets it to 0.2.
 */
using UnityEngine;
using Pathfinding;
using RootMotion.Dynamics;
using UnityStandardAssets.Characters.ThirdPerson;

public class GrannyFollowAI : MonoBehaviour
{
    public SPGrannyAI grannyAI;
    public AIPath aIPath;
    public BehaviourPuppet puppet;
    SPThirdPersonUserControl userControler;

    public float turnOffset;

    private void Awake()
    {
        userControler = GetComponent<SPThirdPersonUserControl>();
    }
    void Start()
    {
        puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
        puppet.onGetUpProne.unityEvent.AddListener(OnGetUp);
        puppet.onGetUpSupine.unityEvent.AddListener(OnGetUp);
    }

    void OnLoseBalance()
    {
        aIPath.maxSpeed = 0f;
    }

    void OnGetUp()
    {
        aIPath.maxSpeed = 0.2f;
    }

    void Update()
    {
        HandleAIMovement();
    }

    private void HandleAIMovement()
    {

        // Both distances are measured on the XZ plane, so height differences never affect the
        // 2-unit checks below.
        Vector3 grannyAIPosition = new Vector3(grannyAI.transform.position.x, 0, grannyAI.transform.position.z);
        Vector3 targetPos = new Vector3(transform.position.x, 0, transform.position.z);
        float distance = Vector3.Distance(grannyAIPosition, targetPos);


        // Turn rate for the lerp below is 10, or 2.5 on an object tagged Granny; at 60 fps, 10 ×
        // 0.0167 ≈ 0.17 of the remaining angle is covered each frame.
        float speed = 10;
        if (tag == "Granny") speed = 2.5f;

        Quaternion target = Quaternion.LookRotation(grannyAI.transform.position - transform.position);
        transform.rotation = Quaternion.Lerp(transform.rotation, target, Time.deltaTime * speed);

        // Pitch and roll are zeroed so the body stays upright when the target is higher or lower.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        Debug.LogError("Rotating");

        Vector3 location = new Vector3(aIPath.destination.x, 0, aIPath.destination.z);
        Vector3 granny = new Vector3(transform.position.x, 0, transform.position.z);
        float dis = Vector3.Distance(location, granny);



        if (distance > 2)
        {
            userControler.autoWalk = true;
        }
        else
        {
            userControler.autoWalk = false;

            if (dis <= 2)
            {
                grannyAI.ProgressTask();
                Debug.LogError("1");
            }
        }

    }
}
