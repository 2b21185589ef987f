/*
 * Swaps an intact door for loose physics pieces and throws them outward. The trigger only decides
 * whether a hit counts: the player's ragdoll must be unpinned and its hip moving fast enough. It
 * then hands the break to the local player's PTC with the door root's name and a direction.
 * BreakDoor does the visual swap itself and sets isBroken, but it does not check that flag.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class BreakableDoor : MonoBehaviour
{

    [SerializeField]
    private float breakThreshold = 8;
    /// <summary>
    /// Set before the break request is sent, so later trigger entries from any player are ignored
    /// on this instance.
    /// </summary>
    bool isBroken;

    public GameObject ObjectPiecesHolder;
    public GameObject originalDoor;
    public AudioClip doorBreakingClip;
    public bool isDoubleDoor;
    public Transform leftDoor;
    public Transform rightDoor;

    public LayerMask mask;
    public void BreakDoor(Vector3 dir)
    {
        isBroken = true;
        if (isDoubleDoor)
        {
            // For double doors the pieces sit under child transforms named LeftDoor and RightDoor.
            // Copying the intact leaves' angles first makes the pieces start where each leaf
            // currently stands.
            Transform leftDoorObj = ObjectPiecesHolder.transform.Find("LeftDoor");
            Transform rightDoorObj = ObjectPiecesHolder.transform.Find("RightDoor");

            leftDoorObj.localEulerAngles = leftDoor.localEulerAngles;
            rightDoorObj.localEulerAngles = rightDoor.localEulerAngles;

            // GetChild(0) is taken each pass because reparenting shrinks the child list. Moving
            // the pieces up to the holder lets the loop below, which only walks direct children,
            // reach them.
            while (leftDoorObj.childCount > 0)
            {
                leftDoorObj.GetChild(0).SetParent(ObjectPiecesHolder.transform);
            }
            while (rightDoorObj.childCount > 0)
            {
                rightDoorObj.GetChild(0).SetParent(ObjectPiecesHolder.transform);
            }
        }
        else
        {
            ObjectPiecesHolder.transform.localEulerAngles = originalDoor.transform.localEulerAngles;
        }
        originalDoor.gameObject.SetActive(false);
        ObjectPiecesHolder.gameObject.SetActive(true);
        // Detaching the holder keeps the pieces from following the door's parent after the break.
        ObjectPiecesHolder.transform.SetParent(null);

        foreach (Transform child in ObjectPiecesHolder.transform)
        {
            Rigidbody rb = child.GetComponent<Rigidbody>();
            // Children without a Rigidbody, such as the emptied LeftDoor and RightDoor transforms,
            // are skipped.
            if(rb != null)
            {
                rb.isKinematic = false;
                // VelocityChange ignores mass, so every piece gets 25 units/s along dir, whatever
                // its weight or dir's length.
                rb.AddForce(dir.normalized * 25, ForceMode.VelocityChange);
            }
        }

        ObjectPiecesHolder.GetComponent<AudioSource>().PlayOneShot(doorBreakingClip,1);
    }

    void OnTriggerEnter(Collider coll)
    {
        if (!isBroken)
        {

            if(coll.tag == "Toddler" || coll.tag == "Granny")
            {
                // Only colliders of a player ragdoll, whose root is named PuppetMaster, can break
                // the door.
                if(coll.transform.root.name == "PuppetMaster")
                {
                    if (CheckForCollision(GameManager.GetPlayerFromPMCollider(coll).name))
                    {
                        isBroken = true;
                        Vector3 dir = transform.position - GameManager.GetPlayerFromPMCollider(coll).transform.position;
                        GameManager.FindLocalPlayer().PTC.BreakDoor(transform.root.name, dir);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the player's puppet is Unpinned and its hip rigidbody's speed exceeds
    /// breakThreshold. A standing player never breaks the door, however fast it moves.
    /// </summary>
    bool CheckForCollision(string playerID)
    {
        bool shouldBreak = false;

        var playerItem = GameManager.FindPlayerByID(playerID);

        if (playerItem.Puppet.state == BehaviourPuppet.State.Unpinned)
        {
            if (playerItem.HipRagdoll.rigidbody.velocity.magnitude > breakThreshold)
            {
                shouldBreak = true;
            }
            else
            {
                shouldBreak = false;
            }
        }
        else
        {
            shouldBreak = false;
        }
        return shouldBreak;
    }
}
