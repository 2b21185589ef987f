/*
 * Runs a cooking tray task item that a granny carries in her left hand. Collecting it deactivates
 * the object, which schedules InvokeEnable to reactivate it and ask the closest granny's
 * PlayerTaskController to pick it up. PickUpCookingTray then parents it to that granny's hand_L
 * bone. When the tray holds cookies, the local granny losing balance sends "DropCookies" to every
 * client. The fall listener is removed when the tray empties, on destroy, or through
 * PlaceOnPedestal.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CookingTrayTask : TaskItem
{
    Transform grannysLeftHand;
    MeshCollider meshColl;
    MeshRenderer meshRenderer;

    string grannyThatPickedUsUp;

    public Transform objectsHolder;
    public int dropCookiesAmount;

    string grannyIDFallEventListener;
    public bool afterMixingAddCookiesToPan;

    /// <summary>
    /// True only when objectsHolder is assigned and has children. CurrentAmountOfCookies does not
    /// check for null.
    /// </summary>
    public bool IsThereObjectsInOurTray
    {
        get
        {
            if (objectsHolder != null && objectsHolder.childCount > 0)
                return true;
            else
                return false;
        }
    }

    public int CurrentAmountOfCookies { get { return objectsHolder.childCount; } }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        InitializeComponents();

        // A filled tray starts hidden, along with its cookies, until it is picked up.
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
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fires when OnItemCollected deactivates the object. CancelInvoke keeps only one InvokeEnable
    /// pending.
    /// </summary>
    void OnDisable()
    {
        CancelInvoke("InvokeEnable");
        Invoke("InvokeEnable", 0.2f);
    }

    public override void EnableItem()
    {
        if(afterMixingAddCookiesToPan)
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

        // Always reports false to the caller.
        return false;
    }

    public override bool PickingUpTaskItem(float _pickUpSpeed)
    {
        return true;
    }

    void InvokeEnable()
    {
        // The collider is turned off before reactivating, so the tray does not collide while it is
        // handed to the granny.
        meshColl.enabled = false;
        transform.SetParent(null);

        gameObject.SetActive(true);
        ItemManagerScript _closestGranny = GameManager.FindClosestPlayerByTag(transform.position, "Granny");

        grannyThatPickedUsUp = _closestGranny.name;

        // Searches the ragdoll target's hierarchy for the first transform named "hand_L".
        Transform[] transforms = _closestGranny.HipRagdoll.target.GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
        {
            if (t.name == "hand_L")
            {
                grannysLeftHand = t.transform;
                break;
            }
        }

        // Change parent locally, and then call it over the network
        _closestGranny.GetComponent<PlayerTaskController>().PickUpCookingTray(transform.name, grannyThatPickedUsUp);
    }

    public void PickUpCookingTray(string playerID)
    {
        // Stops the tray from colliding with this granny's ragdoll muscles.
        foreach (RootMotion.Dynamics.Muscle muscle in GameManager.FindPlayerByID(playerID).PM.muscles)
        {
            Physics.IgnoreCollision(meshColl, muscle.transform.GetComponent<Collider>());
        }


        meshRenderer.enabled = true;
        ItemManagerScript _grannyPlayer = GameManager.FindPlayerByID(playerID);

        Transform[] transforms = _grannyPlayer.HipRagdoll.target.GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
        {
            if (t.name == "hand_L")
            {
                grannysLeftHand = t.transform;
                break;
            }
        }

        transform.Find("LightBeam").gameObject.SetActive(false);
        transform.SetParent(grannysLeftHand);
        // Snaps to the hand, then applies the hand offset and rotation inherited from TaskItem.
        transform.position = transform.parent.position;
        transform.localPosition = handPosition;
        transform.localEulerAngles = handRotation;

        meshColl.convex = true;
        meshColl.enabled = false;
        _grannyPlayer.animator.SetBool("IsHoldingTray", true);

        if (IsThereObjectsInOurTray)
        { 
            objectsHolder.gameObject.SetActive(true);
            grannyIDFallEventListener = _grannyPlayer.name;

            // Add listener to player's lost balance method, so if the granny falls down we instantly drop the cookies
            if(_grannyPlayer.isLocalPlayer)
                _grannyPlayer.Puppet.onLoseBalance.unityEvent.AddListener(OnLostBalance);
        }

        if(afterMixingAddCookiesToPan)
        {
            transform.Find("AddAfterMixing").GetChild(0).gameObject.SetActive(true);
        }
    }

    void OnLostBalance()
    {
        // Call client rpc to drop cookies, by calling this help function on all clients. 
        GameManager.FindLocalPlayer().PTC.CallTaskItemSpecificFunction(transform.name, "DropCookies");


        // Checked after the drop call. If cookies remain, the listener stays for the next fall.
        if (objectsHolder != null && objectsHolder.childCount <= 0)
        {
            RemoveEventListener();
        }
    }

    [ClientRpc]
    public override void RpcTaskFunction(string parameter)
    {
        if (parameter == "DropCookies")
        {
            DropCookies();
        }
    }


    void DropCookies()
    {
        int _dropAmount = dropCookiesAmount;

        if (objectsHolder.childCount > 0)
        {
            // Drops at most dropCookiesAmount cookies, chosen at random. Example: with an amount
            // of 3 and 2 cookies, both drop, then the third pass finds the tray empty, removes the
            // listener and stops.
            for (int i = 0; i < dropCookiesAmount; i++)
            {
                if(_dropAmount > 0)
                {
                    // If we run out of cookies on our cookie tray, remore the event listener
                    if (objectsHolder.childCount <= 0)
                    {
                        RemoveEventListener();
                        break;
                    }

                    // Otherwise, start dropping our cookies randomly
                    Transform _cookie = objectsHolder.GetChild(Random.Range(0, objectsHolder.childCount));
                    _cookie.GetComponent<BoxCollider>().enabled = true;
                    _cookie.GetComponent<Rigidbody>().isKinematic = false;
                    _cookie.SetParent(null);
                }
                else
                    break;
                _dropAmount--;
            }
        }
    }

    protected override void OnDestroy()
    {
        if (IsThereObjectsInOurTray)
        {
            RemoveEventListener();
        }
        base.OnDestroy();
    }

    // Called from the Pedestal script
    public void PlaceOnPedestal()
    {
        // Removes only the fall listener and leaves IsHoldingTray as it is.
        if (grannyIDFallEventListener != "" && GameManager.playersList.ContainsKey(grannyIDFallEventListener))
        {
            ItemManagerScript _grannyPlayer = GameManager.FindPlayerByID(grannyIDFallEventListener);
            _grannyPlayer.Puppet.onLoseBalance.unityEvent.RemoveListener(OnLostBalance);
        }
    }

    void RemoveEventListener()
    {
        // Does nothing when GameManager reports no grannies. Otherwise it also clears
        // IsHoldingTray on the recorded granny.
        if (GameManager.totalNumberOfGrannies > 0)
        {
            if (!string.IsNullOrEmpty(grannyIDFallEventListener) && GameManager.playersList.ContainsKey(grannyIDFallEventListener))
            {
                ItemManagerScript _grannyPlayer = GameManager.FindPlayerByID(grannyIDFallEventListener);
                _grannyPlayer.animator.SetBool("IsHoldingTray", false);
                _grannyPlayer.Puppet.onLoseBalance.unityEvent.RemoveListener(OnLostBalance);
            }
        }
    }

    private void UNetVersion()
    {
    }
}
