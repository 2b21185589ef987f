/*
 * Makes a flying arrow stick into what it hits, either by a raycast ahead of it each frame or
 * through a physics collision. Both routes disable the box collider, freeze the rigidbody, move
 * the arrow to the contact point, parent it to the hit object and disable this component so Update
 * stops running.
 */
using UnityEngine;

public class ArrowStuck : MonoBehaviour
{
    RaycastHit hit;
    public AudioClip hitSound;
    public LayerMask layerMask;

    private void Update()
    {
        // Once speed drops to 0.5 or below, the component switches itself off, so a resting arrow
        // is no longer checked.
        if (GetComponent<Rigidbody>().velocity.magnitude > 0.5f)
        {
            CheckForObstacles();
        }
        else
        {
            enabled = false;
        }
    }

    void CheckForObstacles()
    {
        float vel = GetComponent<Rigidbody>().velocity.magnitude;
        // The ray looks ahead the distance covered in 0.2 s: at 30 units/s it is 6 units long.
        float checkLength = vel * 0.2f;
        if (Physics.Raycast(transform.position, transform.forward, out hit, checkLength, layerMask))
        {
            GetComponent<AudioSource>().Stop();
            GetComponent<AudioSource>().clip = hitSound;
            GetComponent<AudioSource>().Play();

            if (hit.transform.GetComponent<Rigidbody>())
            {
                // A hit rigidbody is pushed along the arrow's facing, with more force for faster
                // arrows.
                hit.transform.GetComponent<Rigidbody>().AddForce(transform.forward * vel * 10f);
            }
            GetComponent<BoxCollider>().enabled = false;
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            transform.position = hit.point;
            transform.parent = hit.transform;

            enabled = false;
        }
        else
        {
            // With nothing ahead, the arrow is turned to point along its velocity so it follows
            // its flight arc.
            Quaternion newRot = transform.rotation;
            newRot.SetLookRotation(GetComponent<Rigidbody>().velocity);
            transform.rotation = newRot;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (GetComponent<Rigidbody>().velocity.magnitude > 5f)
        {
            if (collision.transform.tag != "Player")
            {
                if (collision.transform.gameObject.layer != LayerMask.NameToLayer("Player"))
                {
                    GetComponent<BoxCollider>().enabled = false;
                    GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
                    // Each contact overwrites the position, so the arrow ends at the last contact
                    // point.
                    foreach (ContactPoint contact in collision.contacts)
                    {
                        Vector3 newPos = contact.point;
                        transform.position = newPos;
                    }
                    transform.parent = collision.transform;
                    enabled = false;
                }
            }
        }
    }

}
