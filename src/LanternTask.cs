/*
 * Lets Granny carry the task lantern in her left hand. PickUpLantern finds the hand_L bone in her
 * ragdoll target, parents the lantern there, disables its colliders and turns on its light and the
 * holding animation. Collecting the lantern deactivates it, and OnDisable then schedules
 * InvokeEnable one second later. InvokeEnable unparents and reactivates the lantern and hands it,
 * through PlayerTaskController, to the Granny closest to it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LanternTask : TaskItem
{
    private Transform grannysLeftHand;
    private MeshCollider meshColl;
    private GameObject pointLight;
    private string grannyThatPickedUsUp;

    private void Awake()
    {
        InitializeComponents();
    }
    
    private void InitializeComponents()
    {
        meshColl = GetComponent<MeshCollider>();
        pointLight = transform.Find("PointLight").gameObject;
        // The light starts off and is only switched on when the lantern is held.
        pointLight.SetActive(false);
    }

    public override void OnItemCollected()
    {
        PlayTaskAudioClip();
        gameObject.SetActive(false);
    }

    public void PickUpLantern(string playerID)
    {
        ItemManagerScript grannyIMS = GameManager.FindPlayerByID(playerID);
        Transform[] grannyTransforms = grannyIMS.HipRagdoll.target.GetComponentsInChildren<Transform>();
        foreach(Transform t in grannyTransforms)
        {
            if(t.name == "hand_L")
            {
                grannysLeftHand = t.transform;
                break;
            }
        }
        transform.Find("LightBeam").gameObject.SetActive(false);
        transform.SetParent(grannysLeftHand);
        transform.position = transform.parent.position;
        transform.localPosition = handPosition; 
        transform.localEulerAngles = handRotation;
        meshColl.enabled = false;
        GetComponent<BoxCollider>().enabled = false;

        pointLight.SetActive(true);
        grannyIMS.animator.SetBool("IsHoldingLantern", true);
    }

    private void OnDisable()
    {
        CancelInvoke("InvokeEnable");
        Invoke("InvokeEnable", 1);
    }

    public override bool DisableItem()
    {
        transform.Find("LightBeam").gameObject.SetActive(false);
        if(GetComponent<MeshCollider>() != null)
        GetComponent<MeshCollider>().enabled = false;
        if(GetComponent<BoxCollider>() != null)
        GetComponent<BoxCollider>().enabled = false;

        // Disabling always reports false to the caller.
        return false;
    }
    public override bool PickingUpTaskItem(float _pickUpSpeed)
    {
        // Progress drains by speed times frame time: with a duration of 2 and speed 1 it completes
        // after about 2 s of calls, and with speed 4 after about 0.5 s.
        currentPickUpDuration -= _pickUpSpeed * Time.deltaTime;
        if (currentPickUpDuration <= 0)
        {
            CheckIfAudioIsPlaying();
            return true;
        }
        return false;
    }

    void InvokeEnable()
    {
        transform.SetParent(null);
        gameObject.SetActive(true);
        ItemManagerScript closestGranny = GameManager.FindClosestPlayerByTag(transform.position ,"Granny");

        // The closest Granny's name is kept and passed on as the one that picked the lantern up.
        grannyThatPickedUsUp = closestGranny.name;
        Transform[] grannyTransforms = closestGranny.HipRagdoll.target.GetComponentsInChildren<Transform>();
        foreach (Transform t in grannyTransforms)
        {
            if (t.name == "hand_L")
            {
                grannysLeftHand = t.transform;
                break;
            }
        }
        closestGranny.GetComponent<PlayerTaskController>().PickUpLantern(name, grannyThatPickedUsUp);
    }
}
