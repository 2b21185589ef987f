/*
 * Runs a networked door that registers itself with GameManager under its netId and toggles the
 * Open animator bool. Use is throttled to once per 2 seconds through doorCD. A locked door needs
 * one key per lock child under lockHolder, while a Granny can remove locks without keys. Holdable
 * items that enter the door's trigger are frozen inside until the door is first used, which
 * releases them and switches that trigger off.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class DoorScript : NetworkBehaviour {

    public AudioClip openingClip, closingClip, lockedAudioClip, unlockedAudioClip;

    protected AudioSource audioSource;
    [SerializeField]
    protected Animator animator;
    public bool isLocked;
    /// <summary>
    /// Counted from lockHolder's children in Start, whether or not the door starts locked.
    /// </summary>
    protected int amountOfLocks;
    [SerializeField]
    protected GameObject lockHolder;
    public float closeDoorSoundDelay;
    /// <summary>
    /// Seconds since the last open or close; Update increases it every frame.
    /// </summary>
    public float doorCD;

    protected List<GameObject> containedItemsList = new List<GameObject>();
    void Start () {
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();

        RegisterDoor();

        if (isLocked)
        {
            lockHolder.SetActive(true);
        }else
        {
            lockHolder.SetActive(false);
        }

        for (int i = 0; i < lockHolder.transform.childCount; i++)
        {
            amountOfLocks++;
        }
    }

    void RegisterDoor()
    {
        string theID = GetComponent<NetworkIdentity>().netId.ToString();
        DoorScript theDoor = GetComponent<DoorScript>();
        GameManager.RegisterDoor(theID, theDoor);
        // The door is unparented after registering.
        transform.SetParent(null);
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.GetComponent<IHoldable>() != null)
        {
            // Captured items lose their collider and physics until EnableContainedItems restores
            // them. For burning items, the first child of Cloth is hidden while held.
            containedItemsList.Add(coll.gameObject);
            coll.GetComponent<Collider>().enabled = false;
            coll.GetComponent<Rigidbody>().isKinematic = true;

            if (coll.transform.Find("FireComplex"))
            {
                coll.transform.Find("Cloth").GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Does not restore amountOfLocks. A door re-locked after its locks were used up opens on the
    /// next key or Granny use, since the count is then already at or below zero.
    /// </summary>
    public void LockDoor()
    {
        isLocked = true;
        lockHolder.gameObject.SetActive(true);
    }

    void Update()
    {
        doorCD += Time.deltaTime;
    }

    /// <summary>
    /// Returns true only when the door was toggled. Removing a lock does not reset doorCD, so lock
    /// removals are not throttled by it.
    /// </summary>
    public virtual bool CheckDoor(int playersKeyAmount, string playersID)
    {
        if (doorCD < 2)
        {
            return false;
        }

        if (isLocked)
        {
            // A locked door that is already open can still be closed without a key.
            if (animator.GetBool("Open"))
            {
                UseDoor();
                return true;
            }
            else
            {
                string tag = GameManager.FindPlayerByID(playersID).tag; 
                if (playersKeyAmount > 0 || tag == "Granny")
                {
                    // A Granny with keys spends one; without keys she still removes a lock. With 3
                    // locks, the third use opens and unlocks the door.
                    if (playersKeyAmount > 0)
                        GameManager.FindPlayerByID(playersID).KeyAmount -= 1;
                    amountOfLocks--;
                    PlayUnLockedAudioClip();
                    UseKeyOnLock();
                    if (amountOfLocks <= 0)
                    {
                        UseDoor();
                        UnlockDoor();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {

                    PlayLockedAudioClip();
                    return false;
                }
            }
        }
        else
        {

            UseDoor();
            return true;
        }
    }

    /// <summary>
    /// Hides every lock, then shows the first amountOfLocks of them. With 3 children and 1 lock
    /// left, only child 0 stays visible.
    /// </summary>
    protected virtual void UseKeyOnLock()
    {
        for (int i = 0; i < lockHolder.transform.childCount; i++)
        {
            lockHolder.transform.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < lockHolder.transform.childCount; i++)
        {
            if (i < amountOfLocks)
            {
                lockHolder.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    public void UnlockDoor()
    {
        EnableContainedItems();
        isLocked = false;
        lockHolder.gameObject.SetActive(false);
    }

    protected virtual void PlayLockedAudioClip()
    {
        // Skipped while any clip is playing, so repeated tries on a locked door do not stack
        // sounds.
        if (!audioSource.isPlaying)
        {
            audioSource.PlayOneShot(lockedAudioClip);
        }
    }

    protected virtual void PlayUnLockedAudioClip()
    {

        audioSource.PlayOneShot(unlockedAudioClip);
    }

    public void UseDoor()
    {
        EnableContainedItems();
        if (animator.GetBool("Open"))
        {
            animator.SetBool("Open", false);

            // The closing sound waits closeDoorSoundDelay seconds; the opening sound plays at
            // once.
            Invoke("PlayClosingAudioClip",closeDoorSoundDelay);
        }
        else
        {
            animator.SetBool("Open", true);

            PlayOpeningAudioClip();
        }
        doorCD = 0;
    }

    /// <summary>
    /// Acts only while items are held. It releases them, ignores ones already destroyed, and
    /// disables the door's trigger box colliders so nothing more is captured.
    /// </summary>
    void EnableContainedItems()
    {
        if (containedItemsList.Count > 0)
        {
            foreach (GameObject item in containedItemsList)
            {
                if (item != null)
                {
                    item.GetComponent<Collider>().enabled = true;
                    item.GetComponent<Rigidbody>().isKinematic = false;

                    if (item.transform.Find("FireComplex"))
                    {
                        item.transform.Find("Cloth").GetChild(0).gameObject.SetActive(true);
                    }
                }
            }
            BoxCollider[] boxColliders = GetComponents<BoxCollider>();
            foreach (BoxCollider coll in boxColliders)
            {
                if (coll.isTrigger)
                {
                    coll.enabled = false;
                }
            }
            containedItemsList.Clear();
        }
    }

    void PlayOpeningAudioClip()
    {
        audioSource.clip = openingClip;
        audioSource.PlayOneShot(openingClip,1);
    }

    void PlayClosingAudioClip()
    {
        audioSource.clip = closingClip;
        audioSource.PlayOneShot(closingClip, 0.5f);
    }
}
