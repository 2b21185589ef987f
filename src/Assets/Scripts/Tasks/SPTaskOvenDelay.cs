/*
 * Task item that does its own setup instead of calling base.Start: it finds the audio source,
 * marks a box-collider object with a "Dementia" child as task 99, registers itself and subscribes
 * to FireManager's fire events. "FireStarted" hides its beam and mesh collider, and
 * "FireExtinguished" re-enables it, either at once or after the level's remaining oven time.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SPTaskOvenDelay : SPTaskItem
{
    /// <summary>
    /// A value above zero picks the delayed path, and that path overwrites it with
    /// ovenTimeRemaning. Example: set to 5 with 12 s remaining, the item enables after 12 s. If 0
    /// is stored, later calls enable it at once.
    /// </summary>
    public float timeDelayToEnableObjects;

    protected override void Start()
    {
        audioSource = transform.Find("AudioSource").GetComponent<AudioSource>();
        if(GetComponent<BoxCollider>())
        {
            foreach(Transform child in transform)
            {
                if(child.name == "Dementia")
                {
                    taskIndex = 99;
                }
            }
        }
        RegisterItem();

        // Subscribes only when a FireManager exists. OnDisable unsubscribes under the same
        // condition.
        if (FireManager.instance != null)
            FireManager.FireEvent += FireManager_FireEvent;
    }

    void FireManager_FireEvent(string eventArg)
    {
        if (eventArg == "FireStarted")
        {
            // Unlike the enable paths, this step assumes a MeshCollider is present.
            GetComponent<MeshCollider>().enabled = false;
            transform.Find("LightBeam").gameObject.SetActive(false);
        }
        else if (eventArg == "FireExtinguished")
        {
            EnableItem();
        }
    }

    public override void EnableItem()
    {
        if(timeDelayToEnableObjects > 0)
        {
            timeDelayToEnableObjects = SPLevelManager.instance.GetComponent<SPLevel4Script>().ovenTimeRemaning;
            CancelInvoke("EnableWithDelay");
            Invoke("EnableWithDelay", timeDelayToEnableObjects);
        }
        else
        {
            transform.Find("LightBeam").gameObject.SetActive(true);
            if (GetComponent<MeshCollider>() != null)
                GetComponent<MeshCollider>().enabled = true;
            if (GetComponent<BoxCollider>() != null)
                GetComponent<BoxCollider>().enabled = true;
        }
    }

    public void EnableWithDelay()
    {
        transform.Find("LightBeam").gameObject.SetActive(true);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = true;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = true;
    }

    void OnDisable()
    {
        if (FireManager.instance != null)
            FireManager.FireEvent -= FireManager_FireEvent;
    }
}
