/*
 * Parents the object to the assigned hand, freezes its physics and collider, then after one second
 * sets the holder's animator holding flag.
 */
using RootMotion.Dynamics;
using UnityEngine;

public partial class SPLanternScript : MonoBehaviour
{
    public Transform grannysLeftHand;
    private Rigidbody rb;
    private MeshCollider meshColl;

    private void Start()
    {
        InitializeComponents();
        PickUpLantern();

        // AfterStart is invoked by its string name, so renaming that method silently stops the
        // delayed call.
        this.Invoke("AfterStart", 1f);
    }

    private void InitializeComponents()
    {
        rb = GetComponent<Rigidbody>();
        meshColl = GetComponent<MeshCollider>();
    }

    private void PickUpLantern()
    {
        transform.SetParent(grannysLeftHand);
        transform.position = transform.parent.position;
        transform.localPosition = handPosition;
        transform.localEulerAngles = handRotation;

        // A kinematic body is not moved by physics, so it stays with the hand.
        rb.isKinematic = true;
        meshColl.enabled = false;
    }

    private void AfterStart()
    {
        SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>().animator.SetBool("IsHoldingLantern", true);
    }
}
