/*
 * Breaks a door apart when a Toddler or Granny ragdoll enters its trigger fast enough.
 * OnTriggerEnter accepts only colliders under a root named PuppetMaster, maps the collider to its
 * player and asks CheckForCollision whether that puppet is unpinned with hip speed above
 * breakThreshold. BreakDoor then swaps the intact door for its pieces and pushes them away from
 * the player.
 */
using UnityEngine;

public class SPBreakableDoor : MonoBehaviour {

    public GameObject ObjectPiecesHolder;
    public GameObject originalDoor;
    public AudioClip doorBreakingClip;

    [SerializeField]
    private float breakThreshold = 8;

    public void BreakDoor(Vector3 dir) {
        // Pieces copy the door's local rotation before being shown and unparented, so they start
        // aligned and then move on their own.
        ObjectPiecesHolder.transform.localEulerAngles = originalDoor.transform.localEulerAngles;
        originalDoor.gameObject.SetActive(false);
        ObjectPiecesHolder.gameObject.SetActive(true);
        ObjectPiecesHolder.transform.SetParent(null);



        foreach (Transform child in ObjectPiecesHolder.transform) {
            // Each child needs a Rigidbody and gets the same impulse of 25 along dir, whatever the
            // hit speed.
            child.GetComponent<Rigidbody>().AddForce(dir.normalized * 25, ForceMode.Impulse);
        }

        ObjectPiecesHolder.GetComponent<AudioSource>().PlayOneShot(doorBreakingClip, 1);
    }

    void OnTriggerEnter(Collider coll) {

        if (coll.tag == "Toddler" || coll.tag == "Granny") {

            if (coll.transform.root.name == "PuppetMaster") {

                if (CheckForCollision(SPGameManager.GetPlayerFromPMCollider(coll).name)) {

                    // dir points from the player to the door, so pieces fly away from the player.
                    Vector3 dir = (transform.position - SPGameManager.GetPlayerFromPMCollider(coll).transform.position);
                    BreakDoor(dir);
                }
            }
        }
    }

    bool CheckForCollision(string playerID) {

        bool shouldBreak = false;

        SPIMS player = SPGameManager.GetPlayer(playerID).GetComponent<SPIMS>();

        // Only an unpinned puppet can break the door; a pinned character never does, whatever its
        // speed.
        if (player.Puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Unpinned) {

            if (player.hipRagdoll.GetComponent<Rigidbody>().velocity.magnitude > breakThreshold) {

                shouldBreak = true;
            }

            else shouldBreak = false;
        }

        else shouldBreak = false;

        return shouldBreak;
    }
}
