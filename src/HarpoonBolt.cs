/*
 * Moves a fired harpoon bolt toward its stored hitPoint and pins a player's ragdoll to it through
 * its ConfigurableJoint. It catches a player when it passes close to the targeted player or
 * touches a Toddler or Granny trigger. ShootBolt starts the MoveToHitPoint coroutine, which eases
 * the bolt forward each frame. The grabbed flag is shared by the trigger path and the coroutine,
 * so only the first catch attaches. Each catch unpins the puppet, stops it getting up and
 * schedules DisableJoint two seconds later, which lets the puppet rise again and clears the joint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class HarpoonBolt : MonoBehaviour
{
    ConfigurableJoint joint;
    Rigidbody rb;
    Collider boltCollider;
    bool grabbed;
    public string playerToHit;
    public float speed;
    void Start()
    {
        boltCollider = GetComponent<BoxCollider>();
        joint = GetComponent<ConfigurableJoint>();
        rb = GetComponent<Rigidbody>();
        Collider mainCollider = GetComponentInParent<MeshCollider>();
        foreach (BoxCollider c in GetComponents<BoxCollider>())
        {
            Physics.IgnoreCollision(c, mainCollider, true);
        }
    }
    void OnCollisionEnter(Collision collision)
    {
        // Only a free-flying bolt reacts here: hitting anything not tagged Granny, Toddler or
        // Untagged logs the tag and stops the flight coroutine, leaving the bolt where it struck.
        if (transform.parent == null)
        {
            if (collision.collider.tag != "Granny" && collision.collider.tag != "Toddler" && collision.collider.tag != "Untagged")
            {
                Debug.LogError(collision.collider.tag);
                StopAllCoroutines();
            }
        }

    }
    void OnTriggerEnter(Collider other)
    {
        if (grabbed)
            return;

        if (other.tag == "Toddler" || other.tag == "Granny")
        {
            grabbed = true;
            ItemManagerScript IMS = GameManager.FindClosestPlayerByTag(other.transform.position, other.tag).GetComponent<ItemManagerScript>();
            IMS.Puppet.SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
            IMS.Puppet.canGetUp = false;
            joint.connectedBody = other.GetComponent<Rigidbody>();
            Collider c = other.GetComponent<Collider>();
            Physics.IgnoreCollision(GetComponent<Collider>(), c, true);
            // Cancelling first restarts the two-second release timer instead of stacking a second
            // call.
            CancelInvoke("DisableJoint");
            Invoke("DisableJoint", 2f);
        }
    }
    void DisableJoint()
    {
        ItemManagerScript IMS = GameManager.FindClosestPlayerByTag(joint.connectedBody.position, joint.connectedBody.tag).GetComponent<ItemManagerScript>();
        IMS.Puppet.canGetUp = true;
        joint.connectedBody = null;
    }
    public void ShootBolt()
    {
        StartCoroutine(MoveToHitPoint());
    }
    public IEnumerator MoveToHitPoint()
    {
        float dist = Vector3.Distance(transform.position, hitPoint);
        ItemManagerScript IMS = GameManager.FindPlayerByID(playerToHit);
        while (dist > .1f)
        {
            float playerDist = IMS != null ? Vector3.Distance(IMS.transform.position, transform.position) : Mathf.Infinity;
            // Catches the player named by playerToHit once within 2 units; with no such player the
            // distance is infinite and the bolt just flies on.
            if (!grabbed && playerDist < 2)
            {
                grabbed = true;

                IMS.Puppet.SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
                IMS.Puppet.canGetUp = false;
                joint.connectedBody = IMS.HipRagdoll.transform.GetComponent<Rigidbody>();
                joint.xMotion = ConfigurableJointMotion.Locked;
                joint.yMotion = ConfigurableJointMotion.Locked;
                joint.zMotion = ConfigurableJointMotion.Locked;
                joint.angularXMotion = ConfigurableJointMotion.Locked;
                joint.angularYMotion = ConfigurableJointMotion.Locked;
                joint.angularZMotion = ConfigurableJointMotion.Locked;
                CancelInvoke("DisableJoint");
                Invoke("DisableJoint", 2f);
            }

            // Lerp covers the fraction deltaTime*speed of the remaining gap each frame: with speed
            // 10 at 50 fps that is 0.2, so 10 units left becomes 8, then 6.4, and so on until
            // under 0.1; a fraction of 1 or more is clamped and lands at once.
            transform.position = Vector3.Lerp(transform.position, hitPoint, Time.deltaTime*speed);
            dist = Vector3.Distance(transform.position, hitPoint);
            yield return null;
        }
        yield return null;
    }
}
