/*
 * Makes a tray task item that, once collected, hides itself and then reappears fixed to the left
 * hand of the player tagged "Granny", possibly carrying child objects (cookies) under
 * objectsHolder. OnItemCollected deactivates the object, which triggers OnDisable. OnDisable
 * schedules InvokeEnable 0.2 s later, and InvokeEnable reactivates the tray and hands off to
 * PickUpCookingTray to parent it to that player's "hand_L" bone. While the tray holds children,
 * OnLostBalance listens to that player's puppet lose-balance event and releases up to
 * dropCookiesAmount children as falling physics objects. RemoveEventListener and PlaceOnPedestal
 * detach that listener using the stored player ID.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

public class SPCookingTrayTask : SPTaskItem
{
    /// <summary>
    /// The "hand_L" transform found under the carrying player's hipTarget; the tray is parented to
    /// it.
    /// </summary>
    Transform grannysLeftHand;
    MeshCollider meshColl;
    MeshRenderer meshRenderer;
    string grannyThatPickedUsUp;
    public Transform objectsHolder;
    /// <summary>
    /// Most children that one DropCookies call releases.
    /// </summary>
    public int dropCookiesAmount;
    /// <summary>
    /// Name of the player whose onLoseBalance has OnLostBalance attached. It is set only when the
    /// tray had children at pickup.
    /// </summary>
    string grannyIDFallEventListener;
    /// <summary>
    /// When true, the first child of "AddAfterMixing" is shown on EnableItem and at pickup. At
    /// pickup, that child's own children lose their colliders and rigidbodies.
    /// </summary>
    public bool afterMixingAddCookiesToPan;

    /// <summary>
    /// An unassigned objectsHolder counts as empty here, so callers can test it without a separate
    /// null check.
    /// </summary>
    public bool IsThereObjectsInOurTray
    {
        get
        {
            if (objectsHolder != null && objectsHolder.childCount > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Unlike IsThereObjectsInOurTray, this reads objectsHolder with no null check, so it needs the
    /// holder assigned.
    /// </summary>
    public int CurrentAmountOfCookies
    {
        get
        {
            return objectsHolder.childCount;
        }
    }

    /// <summary>
    /// A tray that starts with contents stays invisible until PickUpCookingTray turns the renderer
    /// and holder back on. InitializeComponents must run first because meshRenderer is used here.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        InitializeComponents();
        if (IsThereObjectsInOurTray)
        {
            meshRenderer.enabled = false;
            objectsHolder.gameObject.SetActive(false);
        }
    }

    void InitializeComponents()
    {
        meshColl = GetComponent<MeshCollider>();
        meshRenderer = GetComponent<MeshRenderer>();
    }

    public override void OnItemCollected()
    {
        gameObject.tag = "Untagged";
        gameObject.SetActive(false); //we set it to false so we dont see it in our scene. However this wont stop us from picking it up when aiming
    }

    /// <summary>
    /// Deactivation in OnItemCollected lands here. The CancelInvoke first keeps at most one
    /// InvokeEnable pending if the object is disabled again within 0.2 s.
    /// </summary>
    void OnDisable()
    {
        CancelInvoke("InvokeEnable");
        Invoke("InvokeEnable", 0.2f); //we dont use OnEnable as it triggers for a second for a second before being disabled
    }

    public override void EnableItem()
    {
        if (afterMixingAddCookiesToPan)
        {
            transform.Find("AddAfterMixing").GetChild(0).gameObject.SetActive(true);
        }
        meshRenderer.enabled = true;
        transform.Find("LightBeam").gameObject.SetActive(true);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = true;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = true;
    }

    public override bool DisableItem()
    {
        transform.Find("LightBeam").gameObject.SetActive(false);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = false;
        return false;
    }

    /// <summary>
    /// Pickup completes at once, with none of the timed countdown a pick-up speed would otherwise
    /// drive.
    /// </summary>
    public override bool PickingUpTaskItem(float _pickUpSpeed)
    {
        return true;
    }

    /// <summary>
    /// Runs 0.2 s after the tray is disabled. The holder is looked up by the "Granny" tag rather
    /// than by a passed ID, and the tray is detached from its parent before it is reactivated.
    /// </summary>
    void InvokeEnable()
    {
        meshColl.enabled = false;
        transform.SetParent(null);
        gameObject.SetActive(true);
        SPIMS grannyThatPickedUpCookingTray = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
        grannyThatPickedUsUp = grannyThatPickedUpCookingTray.name;
        var transforms = grannyThatPickedUpCookingTray.hipTarget.GetComponentsInChildren<Transform>();
        foreach(Transform child in transforms)
        {
            if(child.name == "hand_L")
            {
                grannysLeftHand = child.transform;
                break;
            }
        }

        PickUpCookingTray(grannyThatPickedUpCookingTray.name);
    }

    /// <summary>
    /// Attaches the tray to the named player. If no "hand_L" is found under hipTarget,
    /// grannysLeftHand keeps whatever it held before.
    /// </summary>
    public void PickUpCookingTray(string playerID)
    {
        meshRenderer.enabled = true;
        SPIMS grannyThatPickedUpCookingTray = SPGameManager.GetPlayer(playerID).GetComponent<SPIMS>();
        var transforms = grannyThatPickedUpCookingTray.hipTarget.GetComponentsInChildren<Transform>();
        foreach (Transform child in transforms)
        {
            if (child.name == "hand_L")
            {
                grannysLeftHand = child.transform;
                break;
            }
        }

        transform.Find("LightBeam").gameObject.SetActive(false);
        transform.SetParent(grannysLeftHand);
        // First snaps to the hand's world position, then the local handPosition and handRotation
        // offsets decide the final placement.
        transform.position = transform.parent.position;
        transform.localPosition = handPosition;
        transform.localEulerAngles = handRotation;
        // Turns off collisions between the tray and every puppet muscle collider, so the carried
        // tray does not push against the body holding it.
        foreach(RootMotion.Dynamics.Muscle muscle in grannyThatPickedUpCookingTray.PM.muscles)
        {
            Physics.IgnoreCollision(meshColl, muscle.transform.GetComponent<Collider>());
        }
        meshColl.enabled = false;
        grannyThatPickedUpCookingTray.animator.SetBool("IsHoldingTray", true);
        Destroy(meshColl);
        // The fall listener is attached only when there is something to drop.
        if (IsThereObjectsInOurTray)
        {
            objectsHolder.gameObject.SetActive(true);
            grannyIDFallEventListener = grannyThatPickedUpCookingTray.name;
            grannyThatPickedUpCookingTray.Puppet.onLoseBalance.unityEvent.AddListener(OnLostBalance);
        }
        if (afterMixingAddCookiesToPan)
        {
            // Children lose their physics so they ride along as visuals until shown.
            foreach (Transform child in transform.Find("AddAfterMixing").GetChild(0))
            {
                Destroy(child.GetComponent<BoxCollider>());
                Destroy(child.GetComponent<Rigidbody>());
            }
            transform.Find("AddAfterMixing").GetChild(0).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// If children remain, a balance loss releases a batch of them; once the holder is empty, the
    /// listener is removed and the holding animation flag is cleared.
    /// </summary>
    void OnLostBalance()
    {
        if (objectsHolder != null && objectsHolder.childCount <= 0)
        {
            RemoveEventListener();
        }
        else
        {
            TaskFunction("DropCookies");
        }
    }

    public override void TaskFunction(string parameter)
    {
        if(parameter == "DropCookies")
        {
            DropCookies();
        }
    }

    /// <summary>
    /// Each released child gets its collider on, its rigidbody set to non-kinematic and no parent,
    /// so it falls freely. The index comes from Random.Range(0, childCount), which covers 0 to
    /// childCount-1. Example: dropCookiesAmount 3 with 2 children. The first two passes release one
    /// child each, then the third pass finds childCount 0, removes the listener and stops.
    /// </summary>
    void DropCookies()
    {
        int amount = dropCookiesAmount;
        if (objectsHolder.childCount > 0)
        {
            for (int i = 0; i < dropCookiesAmount; i++)
            {
                if (amount > 0)
                {
                    if (objectsHolder.childCount <= 0)
                    {
                        RemoveEventListener();
                        break;
                    }
                    Transform pickUpCookie = objectsHolder.GetChild(UnityEngine.Random.Range(0, objectsHolder.childCount));
                    pickUpCookie.GetComponent<BoxCollider>().enabled = true;
                    pickUpCookie.GetComponent<Rigidbody>().isKinematic = false;
                    pickUpCookie.SetParent(null);
                }
                else
                {
                    break;
                }
                amount--;
            }
        }
    }

    /// <summary>
    /// The listener is removed only if children remain. Otherwise OnLostBalance or DropCookies has
    /// already detached it.
    /// </summary>
    protected override void OnDestroy()
    {
        if (IsThereObjectsInOurTray)
        {
            RemoveEventListener();
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Detaches only the fall listener. Unlike RemoveEventListener, it leaves the "IsHoldingTray"
    /// animator flag untouched.
    /// </summary>
    public void PlaceOnPedestal()
    {
        if (!string.IsNullOrEmpty(grannyIDFallEventListener) && SPGameManager.playersList.ContainsKey(grannyIDFallEventListener))
        {
            SPIMS grannyThatPickedUpCookingTray = SPGameManager.GetPlayer(grannyIDFallEventListener).GetComponent<SPIMS>();
            grannyThatPickedUpCookingTray.Puppet.onLoseBalance.unityEvent.RemoveListener(OnLostBalance);
        }
    }

    /// <summary>
    /// Acts only while some "Granny" player exists and the stored ID is still in playersList. It
    /// then clears "IsHoldingTray" and removes the listener.
    /// </summary>
    void RemoveEventListener()
    {
        if (SPGameManager.FindPlayerWithTag("Granny") != null)
        {
            if (!string.IsNullOrEmpty(grannyIDFallEventListener) && SPGameManager.playersList.ContainsKey(grannyIDFallEventListener))
            {
                SPIMS grannyThatPickedUpCookingTray = SPGameManager.GetPlayer(grannyIDFallEventListener).GetComponent<SPIMS>();
                grannyThatPickedUpCookingTray.animator.SetBool("IsHoldingTray", false);
                grannyThatPickedUpCookingTray.Puppet.onLoseBalance.unityEvent.RemoveListener(OnLostBalance);
            }
        }
    }
}
