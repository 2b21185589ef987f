/*
 * Makes a thrown knife stick where it lands. A hit faster than 10 on anything that is neither a
 * player nor a holdable freezes its Rigidbody and moves it to layer 4. When SPThrowableObject
 * reports a collision faster than 7 with a PuppetMaster collider, it disables its collider and
 * parents itself to the matching muscle's target. Start subscribes to that collision event, and a
 * first child named "Tiki" starts the knife frozen.
 */
using RootMotion.Dynamics;
using UnityEngine;
[RequireComponent(typeof(SPThrowableObject))]

public class SPKnifeScript : MonoBehaviour
{
    Rigidbody rb;
    SPThrowableObject itemScript;
    bool isTiki = false;

    /// <summary>
    /// Fetches the Rigidbody lazily, so collision handlers work even if they run before the field
    /// is set.
    /// </summary>
    Rigidbody RB
    {
        get
        {
            if (rb == null)
                rb = GetComponent<Rigidbody>();

            return rb;
        }
    }

    void Start()
    {
        itemScript = GetComponent<SPThrowableObject>();

        itemScript.OnCollisionEvent += ItemScript_OnCollisionEvent;

        // A "Tiki" first child marks a variant that starts kinematic on layer 4; once it is
        // reparented it moves to layer 9.
        if(transform.GetChild(0).name == "Tiki")
        {
            isTiki = true;
            RB.isKinematic = true;
            gameObject.layer = 4;
        }
    }

    private void OnTransformParentChanged()
    {
        if(isTiki)
        {
            gameObject.layer = 9;
        }
    }

    /// <summary>
    /// Player-tagged hits never freeze the knife here. Once it is kinematic, collisions with a
    /// granny-tagged collider are ignored from then on.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        var _collisionTransform = collision.transform;
        if (_collisionTransform.tag != "Toddler" && _collisionTransform.tag != "Granny")
        {
            if (RB.velocity.magnitude > 10 && _collisionTransform.GetComponent<SPIHoldable>() == null)
            {
                RB.isKinematic = true;
                gameObject.layer = 4; // Set to wall
            }
        }

        if (RB.isKinematic && collision.collider.tag == "Granny")
        {
            Physics.IgnoreCollision(GetComponent<Collider>(), collision.collider, true);
        }

    }

    /// <summary>
    /// OnEnable runs before Start, so on the first enable itemScript is still null and Start makes
    /// the subscription; later re-enables subscribe here.
    /// </summary>
    private void OnEnable()
    {
        if (itemScript != null)
            itemScript.OnCollisionEvent += ItemScript_OnCollisionEvent;
    }

    private void OnDisable()
    {
        itemScript.OnCollisionEvent -= ItemScript_OnCollisionEvent;
    }

    /// <summary>
    /// Only collisions that SPGameManager maps to a player are handled, although the collider is
    /// disabled before that check. The muscle is matched by the collider's name. If the first child
    /// is more than 0.8 units from the muscle target, the knife snaps to the target's origin; at
    /// 0.5 units it keeps its hit offset.
    /// </summary>
    private void ItemScript_OnCollisionEvent(Collider coll)
    {
        if (RB.velocity.magnitude > 7)
        {
            rb.isKinematic = true;
            GetComponent<Collider>().enabled = false;

            SPIMS IMS = null;
            if (SPGameManager.GetPlayerFromPMCollider(coll) != null)
            {
                IMS = SPGameManager.GetPlayerFromPMCollider(coll).GetComponent<SPIMS>();
            }
            else
            {
                return;
            }

            foreach (Muscle muscle in IMS.PM.muscles)
            {
                if (muscle.name == coll.name)
                {
                    float dist = Vector3.Distance(transform.GetChild(0).position, muscle.target.position);

                    transform.SetParent(muscle.target);

                    if (dist > 0.8f)
                    {
                        transform.localPosition = Vector3.zero;
                    }
                }
            }
        }
    }
}
