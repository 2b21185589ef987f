using UnityEngine;
using UnityEngine.Networking;

public partial class TaskItem : NetworkBehaviour {

    /// <summary>
    /// The hook must assign taskIndex itself, because the SyncVar field is not set automatically
    /// when a hook is given.
    /// </summary>
    [SyncVar(hook = "SetTeskIndex")]
    public int taskIndex;  
    protected AudioSource audioSource;
    public AudioClip audioClip;
    public float currentPickUpDuration;
    public float maxPickUpDuration;

    public bool IsGrannyTaskObject
    {
        get
        {
            // This requires a "LightBeam" child. Its tag marks the item as a granny task.
            if(transform.Find("LightBeam").tag == "Granny")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    protected virtual void Start()
    {
        audioSource = transform.Find("AudioSource").GetComponent<AudioSource>();
        // Lanterns have a box collider too, so they are excluded from the door check.
        if (GetComponent<BoxCollider>() && GetComponent<LanternTask>() == null) //if we have a box collider we know its the door object, thus we set it to 99 wich sets it to be the last task we need to do
        {
            foreach (Transform child in transform)
            {
                if(child.name == "Dementia")
                {
                    taskIndex = 99;
                }
            }
        }
        RegisterItem();
    }

    public void RegisterItem()
    {
        // The netId string is the registry key, and it is the same on every client.
        string uniqueID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterTaskObject(uniqueID, gameObject);
    }

    public override void OnStartClient()
    {
        if (tag == "Key") //gonna be hidden for the granny players
        {
            // This is checked 2 s after the client starts rather than at once.
            Invoke("DisableLightBeamForGranny", 2f);
        }
    }

    void DisableLightBeamForGranny()
    {
        foreach (var player in GameManager.playersList)
        {
            if(player.Value.isLocalPlayer)
            {
                // Only the local player's own tag decides, so the beam stays visible on other
                // players' screens.
                if (player.Value.tag == "Granny") // We only want to remove the light if its the local player, that way the other players can still see it
                {
                    transform.Find("LightBeam").gameObject.SetActive(false);
                }
            }
        }
    }

    public virtual void SetTeskIndex(int _taskIndex)
    {
        taskIndex = _taskIndex;
    }

    public virtual void EnableItem()
    {
        transform.Find("LightBeam").gameObject.SetActive(true);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = true;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = true;
    }

    public virtual bool DisableItem()
    {
        bool destroyObject = true;
        transform.Find("LightBeam").gameObject.SetActive(false);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = false;
        return destroyObject;
    }

    public virtual void OnItemCollected()
    {
        PlayTaskAudioClip();
        gameObject.SetActive(false);
        GameManager.UnRegisterTaskObject(name);
    }

    [ClientRpc]
    public virtual void RpcTaskFunction(string parameter)
    {
        PlayTaskAudioClip();
        // DisableItem runs only on the host. The item is destroyed across the network only when
        // DisableItem returns true.
        if (isServer && DisableItem()) //this is for the host that collect items, that need to sync animations such as candles, but then disable the item after a while
            NetworkServer.Destroy(gameObject);
    }

    protected virtual void OnDestroy()
    {
        GameManager.UnRegisterTaskObject(name);
        // On the server this also removes the object from every client.
        if (isServer)
            NetworkServer.Destroy(gameObject);
    }

    public virtual bool PickingUpTaskItem(float _pickUpSpeed)
    {
        currentPickUpDuration -= _pickUpSpeed * Time.deltaTime; //For 1 item it will take for ex 2 sec to pick it up, but for more items it will gradually go lower
        if (currentPickUpDuration <= 0) //when we want to pick it up for good
        {
            CheckIfAudioIsPlaying();
            return true;
        }
        return false;
    }

    //This one have a transform parameter
    public virtual bool PickingUpTaskItem(float _pickUpSpeed, Transform playersPosition)
    {
        return true;
    }

    protected virtual void CheckIfAudioIsPlaying()
    {
        if (maxPickUpDuration > 0)
        {
            CancelInvoke("DisableAudioSound");
            if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(audioClip);
                Invoke("DisableAudioSound", 0.5f);
            }
        }
    }

    protected virtual void DisableAudioSound()
    {
        audioSource.Stop();
    }

    public virtual void PlayTaskAudioClip()
    {
        if (audioSource != null)
        {
            audioSource.transform.SetParent(null);
            audioSource.PlayOneShot(audioClip);
            Destroy(audioSource.gameObject, 2);
        }
    }
}
