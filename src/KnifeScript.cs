/*
 * Makes a thrown knife stick where it hits hard. Start subscribes to ThrowableObject's collision
 * event, and a knife whose first child is named "Tiki" starts frozen on layer 4, then moves to
 * layer 9 when reparented. A hit faster than 6 on an object that is neither a character nor
 * holdable freezes the knife. A fast hit reported through the event also turns off its collider
 * and NetworkTransform and, if the collider belongs to a player's puppet, parents the knife to the
 * matching muscle target. OnDisable removes the subscription.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(ThrowableObject))]
public class KnifeScript : NetworkBehaviour
{
    Rigidbody rb;
    ThrowableObject itemScript;
    bool isTiki;
    /// <summary>
    /// Fetches the Rigidbody on first use, so the collision handlers do not depend on Start having
    /// run.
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
        itemScript = GetComponent<ThrowableObject>();
        itemScript.OnCollisionEvent += ItemScript_OnCollisionEvent;

        if (transform.GetChild(0).name == "Tiki")
        {
            isTiki = true;
            RB.isKinematic = true;
            gameObject.layer = 4;
        }
    }

    private void OnTransformParentChanged()
    {
        if (isTiki)
        {
            gameObject.layer = 9;
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        string hitObjectTag = collision.transform.tag;
        // Hits on objects tagged Toddler or Granny never freeze the knife here.
        if (hitObjectTag != "Toddler" && hitObjectTag != "Granny")
        {
            
            if (RB.velocity.magnitude > 6 && collision.transform.GetComponent<IHoldable>() == null)
            {
                RB.isKinematic = true;
                gameObject.layer = 4;
            }
        }
    }

    void OnDisable()
    {
        if (itemScript != null)
        {
            itemScript.OnCollisionEvent -= ItemScript_OnCollisionEvent;
        }

    }

    private void ItemScript_OnCollisionEvent(Collider coll)
    {
        if (RB.velocity.magnitude > 6)
        {
            GetComponent<Collider>().enabled = false;
            gameObject.layer = 4;
            RB.isKinematic = true;
            GetComponent<Collider>().enabled = false;
            GetComponent<NetworkTransform>().enabled = false;
            ItemManagerScript IMS = GameManager.GetPlayerFromPMCollider(coll);
            if (IMS != null)
            {
                foreach (Muscle m in IMS.PM.muscles)
                {
                    if (m.name == coll.name)
                    {
                        float dist = Vector3.Distance(transform.GetChild(0).position, m.target.position);
                        transform.SetParent(m.target);
                        // A knife more than 0.8 from the muscle target snaps to the target's
                        // origin; for example, at 0.5 it keeps its hit position, and at 1.2 it
                        // moves to the origin.
                        if (dist > .8f)
                        {
                            transform.localPosition = Vector3.zero;
                        }
                    }
                }
            }
        }
    }
}
