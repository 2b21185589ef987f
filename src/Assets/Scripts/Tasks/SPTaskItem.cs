using UnityEngine;

/// <summary>
/// Single-player task item. It registers with SPGameManager on Start and unregisters by name on
/// destroy.
/// </summary>
public class SPTaskItem : MonoBehaviour {

    public int taskIndex;
    protected AudioSource audioSource;
    public AudioClip audioClip;
    public float currentPickUpDuration;
    public float maxPickUpDuration;
    public Vector3 handPosition;
    public Vector3 handRotation;
    public bool onGrannyAI; // the granny AI is going for this item

    protected virtual void Start()
    {
        // A child named "AudioSource" with an AudioSource component is required.
        audioSource = transform.Find("AudioSource").GetComponent<AudioSource>();
        if (GetComponent<BoxCollider>()) //if we have a box collider we know its the door object, thus we set it to 99 wich sets it to be the last task we need to do
        {
            foreach (Transform child in transform)
            {
                if(child.name == "Dementia")
                {
                    // Task index 99 keeps this item last in the task order.
                    taskIndex = 99;
                }
            }
        }
        RegisterItem();
    }

    public void RegisterItem()
    {
        SPGameManager.RegisterTaskObject(gameObject);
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
        // True tells the caller it may destroy the item. Overrides return false to keep it.
        bool destroyObject = true;
        transform.Find("LightBeam").gameObject.SetActive(false);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = false;
        return destroyObject;
    }

    //SPGrannyTaskManager.DisableTaskObject disables, plays, hides and unregisters the collected item; these are for the items that do more
    public virtual void OnItemCollected()
    {
    }

    public virtual void TaskFunction(string parameter)
    {
    }

    public void RemoveTaskFromHUD()
    {
        onGrannyAI = false;
    }

    protected virtual void OnDestroy()
    {
        SPGameManager.UnRegisterTaskObject(name);
    }

    public virtual bool PickingUpTaskItem(float _pickUpSpeed)
    {
        // The countdown is not reset here, so partial progress carries over. For example, 2 s at
        // speed 1 takes 2 s, and at speed 2 takes 1 s.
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
        // Only items with a pick-up time play this sound. A clip that starts here is stopped 0.5 s
        // later.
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
            // Detaching lets the sound outlive the hidden item. The source is destroyed after 2 s,
            // which cuts off longer clips.
            audioSource.transform.SetParent(null);
            audioSource.PlayOneShot(audioClip);
            Destroy(audioSource.gameObject, 2);
        }
    }
}
