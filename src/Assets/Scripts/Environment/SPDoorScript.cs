using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Door toggled through the animator's "Open" bool. It can carry locks, one per lockHolder child,
/// and holds items caught in its trigger until it is next used or unlocked.
/// </summary>
public class SPDoorScript : MonoBehaviour
{

    public AudioClip openingClip, closingClip;
    public AudioClip lockedAudioClip;
    public AudioClip unlockedAudioClip;
    AudioSource audioSource;

    [SerializeField]
    Animator animator;

    public bool isLocked;//used for toddler keys
    int amountOfLocks;//used for toddler keys
    [SerializeField]
    GameObject lockHolder;//used for toddler keys

    public float doorCD;

    List<GameObject> containedItemsList = new List<GameObject>();


    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();

        if (isLocked)
        {
            lockHolder.SetActive(true);
        }
        else
        {
            lockHolder.SetActive(false);
        }

        // Counts every lockHolder child even when the door starts unlocked, so a later LockDoor
        // needs that many uses again.
        for (int i = 0; i < lockHolder.transform.childCount; i++)
        {
            amountOfLocks++;
        }

        //if door is child of one of the room objects, unparent it.
        if(transform.parent != null)
        {
            transform.SetParent(null);
        }
    }


    private void OnTriggerEnter(Collider coll)
    {
        // Items caught in the trigger are frozen in place: collider off, kinematic, no gravity.
        if (coll.GetComponent<SPIHoldable>() != null)
        {
            //add item to item list
            containedItemsList.Add(coll.gameObject);

            //turn off object's colliders
            coll.GetComponent<Collider>().enabled = false;

            //make kinematic
            coll.GetComponent<Rigidbody>().isKinematic = true;

            coll.GetComponent<Rigidbody>().useGravity = false;

            //if object has fireComplex, turn off glow shield
            if (coll.transform.Find("FireComplex"))
            {
                // Assumes an object with "FireComplex" also has a "Cloth" child with at least one
                // child.
                coll.transform.Find("Cloth").GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    public void LockDoor()
    {
        isLocked = true;
        lockHolder.gameObject.SetActive(true);
    }

    private void Update()
    {
        // Seconds since the last UseDoor. It starts at the inspector value, so with 0 the door
        // refuses use for the first 2 s.
        doorCD += Time.deltaTime;
    }

    public bool CheckDoor(int playersKeyAmount, string playersTag)
    {
        // Refused uses spend no key and remove no lock.
        if(doorCD < 2) //door has been opened too close to previous opening.
        {
            return false;
        }

        // Only Toddler and Granny can use doors. Every other tag gets false.
        if (playersTag == "Toddler" || playersTag == "Granny")
        {
            if (isLocked)
            {
                if (animator.GetBool("Open") == true)//if the door is opened, the key will not break from closing.
                {
                    UseDoor();
                    return true;
                }
                else if (playersKeyAmount > 0 || playersTag == "Granny")
                {
                    // Granny removes locks without a key. A Toddler's key is taken from the player
                    // found by tag. Each accepted use removes one lock, so 3 locks need 3 uses
                    // before the door opens.
                    if (playersKeyAmount > 0)
                        SPGameManager.FindPlayerWithTag(playersTag).GetComponent<SPIMS>().KeyAmount -= 1;
                    amountOfLocks--;
                    PlayUnLockedAudioClip();
                    UseKeyOnLock();

                    if (amountOfLocks <= 0)//if there are no amounts of locks left on the door then open.
                    {
                        UseDoor();
                        UnlockDoor();
                        return true;
                    }

                    else//if there exist locks on the door, than do not open door, but reduce amount of locks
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
            else
            {
                UseDoor();
                return true;
            }
        }
        return false;
    }

    void UseKeyOnLock()
    {
        // Shows exactly amountOfLocks children, lowest indices first. With 3 children and 1 lock
        // left, only child 0 stays visible.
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

    /// <summary>
    /// Ignores isLocked. Granny is never blocked, a Toddler only when out of keys, and any other
    /// tag always.
    /// </summary>
    public bool CheckIfDoorIsLocked(int keyAmount, string playersTag)
    {
        if (playersTag == "Granny")
        {
            return false;
        }
        else if (playersTag == "Toddler")
        {
            if (keyAmount > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        return true;
    }

    public void UnlockDoor()
    {
        EnableContainedItems();

        isLocked = false;
        lockHolder.gameObject.SetActive(false);
    }

    void PlayLockedAudioClip()
    {
        // Skipped while the source is already playing, so repeated tries don't stack the sound.
        if (!audioSource.isPlaying)
        {
            audioSource.PlayOneShot(lockedAudioClip);
        }
    }

    void PlayUnLockedAudioClip()
    {
        audioSource.PlayOneShot(unlockedAudioClip);
    }

    public void UseDoor()
    {
        EnableContainedItems();

        if (animator.GetBool("Open"))
        {
            animator.SetBool("Open", false);
            // The closing sound is delayed 0.7 s, while the opening sound plays at once.
            Invoke("PlayClosingAudioClip", .7f);

        }
        else
        {
            animator.SetBool("Open", true);
            PlayOpeningAudioClip();
        }
        doorCD = 0;
    }

    void EnableContainedItems()
    {
        //if items has been thrown into door
        if (containedItemsList.Count > 0)
        {
            //foreach item that collided with door and got stuck in its trigger, turn back on their stuff
            foreach (GameObject item in containedItemsList)
            {
                if (item != null)
                {
                    //turn on item colliders
                    item.GetComponent<Collider>().enabled = true;

                    //remove kinematic
                    item.GetComponent<Rigidbody>().isKinematic = false;

                    item.GetComponent<Rigidbody>().useGravity = true;

                    //if object has fireComplex, turn on glow shield
                    if (item.transform.Find("FireComplex"))
                    {
                        item.transform.Find("Cloth").GetChild(0).gameObject.SetActive(true);
                    }
                }
            }

            //turn off triggers on door
            foreach (BoxCollider bc in GetComponents<BoxCollider>())
            {
                if (bc.isTrigger)
                {
                    bc.enabled = false;
                }
            }

            //clear the list
            containedItemsList.Clear();
        }
    }

    void PlayOpeningAudioClip()
    {
        audioSource.clip = openingClip;
        audioSource.PlayOneShot(openingClip, 1);
    }

    void PlayClosingAudioClip()
    {
        audioSource.clip = closingClip;
        audioSource.PlayOneShot(closingClip, .5f);
    }
}
