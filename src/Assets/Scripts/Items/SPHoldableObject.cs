/*
 * Base behaviour for items a player can carry. It caches the item's transform, audio, rigidbody
 * and collider, and poses the item in a Toddler's or Granny's hand using one of two preset
 * position/rotation sets. Start runs InitializeComponents, then the RegisterObject and AfterStart
 * hooks that subclasses override, and OnDisable calls UnRegisterObject. PickUpObject stores the
 * holder's SPIMS, stops collisions between the item and that player's body and muscles, poses the
 * item and hides its light beam. SetPositionAndRotation makes the item kinematic and collider-less
 * and reapplies the pose 0.25 s later from the parent's tag. DropObject unparents the item and
 * restores physics.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class SPHoldableObject : MonoBehaviour, SPIHoldable
{
    public SPIMS IMS { get; protected set; }
    public Transform Tr { get; protected set; }

    /// <summary>
    /// Selects which of two pose sets the four hand properties below return; false gives the
    /// default set assigned in InitializeComponents.
    /// </summary>
    public bool rotationIsNotCompatible;

    /// <summary>
    /// Set once the light beam is hidden, so DisableLightBeam acts only on its first call.
    /// </summary>
    protected bool touched;

    protected AudioSource AudioSource;

    protected Rigidbody rb;
    protected Collider itemCollider;

	#region HandPositionPicks
    public Vector3 GrannyHandPosition
    {
        get
        {
            if(rotationIsNotCompatible)
            {
                return grannyNonCompatibleHandPosition;
            }
            else
            {
                return grannyDefaultHandPosition;
            }
        }
    }
    public Vector3 GrannyHandRotation
    {
        get
        {
            if (rotationIsNotCompatible)
            {
                return grannyNonCompatibleHandRotation;
            }
            else
            {
                return grannyDefaultHandRotation;
            }
        }
    }
    public Vector3 ToddlerHandPosition
    {
        get
        {
            if (rotationIsNotCompatible)
            {
                return toddlerNonCompatibleHandPosition;
            }
            else
            {
                return toddlerDefaultHandPosition;
            }
        }
    }
    public Vector3 ToddlerHandRotation
    {
        get
        {
            if(rotationIsNotCompatible)
            {
                return toddlerNonCompatibleHandRotation;
            }
            else
            {
                return toddlerDefaultHandRotation;
            }
        }
    }
	#endregion

	protected virtual void Start()
	{
		InitializeComponents();
        RegisterObject();
        AfterStart();
	}
	protected void InitializeComponents()
	{
		Tr = GetComponent<Transform>();
		AudioSource = GetComponent<AudioSource>();
		rb = GetComponent<Rigidbody>();
		itemCollider = GetComponent<Collider>();

        toddlerDefaultHandPosition = new Vector3(-0.865f, -0.142f, 0.231f);
        toddlerDefaultHandRotation = new Vector3(21.268f, -79.30601f, 168.236f);

        grannyDefaultHandPosition = new Vector3(-0.944f, -0.577f, 0.34f);
		grannyDefaultHandRotation = new Vector3(120.876f, 85.491f, 320.737f);

        // Starts non-kinematic, so an item lying in the level is moved by physics until it is
        // picked up.
        rb.isKinematic = false;
	}
    protected virtual void RegisterObject()
    {
    }
    protected virtual void UnRegisterObject()
    {
    }
    void OnDisable()
    {
        UnRegisterObject();
    }


    protected virtual void AfterStart()
    {

    }
    
    protected void DisableItemBeamForCertainPlayer(string playerTag)
    {
        // Hides the beam if any registered player carries the given tag.
        foreach (KeyValuePair<string, GameObject> entry in SPGameManager.playersList)
        {
            if (entry.Value.tag == playerTag)
            {
                transform.Find("LightBeam").gameObject.SetActive(false);
                transform.Find("LightBeam").gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Tags other than Toddler and Granny leave the pose untouched but still disable physics and
    /// schedule the confirm step.
    /// </summary>
    public virtual void SetPositionAndRotation(string playerTag)
    {
        if (playerTag == "Toddler")
        {
            Tr.localPosition = ToddlerHandPosition;
            Tr.localEulerAngles = ToddlerHandRotation;
        }
        else if (playerTag == "Granny")
        {
            Tr.localPosition = GrannyHandPosition;
            Tr.localEulerAngles = GrannyHandRotation;
        }

        //Disable the rigidbody
        itemCollider.enabled = false;
        rb.isKinematic = true;

        // CancelInvoke with no name drops every pending Invoke on this component, so only the
        // newest ConfirmHandPosition runs.
        CancelInvoke();
        Invoke("ConfirmHandPosition", 0.25f);
    }

    /// <summary>
    /// Reapplies the pose from the tag of the current parent, not from the tag passed earlier, so
    /// the pose matches whoever holds the item 0.25 s after the last pickup.
    /// </summary>
    protected void ConfirmHandPosition()
    {
        //If this item was never parented to any characters, return
        if (Tr.parent == null)
            return;

        string itemPlayerParentTag = Tr.parent.tag;

        if (itemPlayerParentTag == "Toddler")
        {
            Tr.localPosition = ToddlerHandPosition;
            Tr.localEulerAngles = ToddlerHandRotation;
        }
        else if (itemPlayerParentTag == "Granny")
        {
            Tr.localPosition = GrannyHandPosition;
            Tr.localEulerAngles = GrannyHandRotation;
        }
    }

    public virtual void ResetObject()
    {

    }

    /// <summary>
    /// Resolves the holder's SPIMS from the parent's tag. Returns null when unparented, when the
    /// parent is neither Toddler nor Granny, or when the found player has no SPIMS.
    /// </summary>
    protected SPIMS GetIMSFromParent()
    {
        //Check for null
        if (Tr.parent == null)
            return null;

        if (Tr.parent.tag != "Toddler" && Tr.parent.tag != "Granny")
            return null;

            GameObject player = SPGameManager.FindPlayerWithTag(Tr.parent.tag);
        SPIMS IMS = player.GetComponent<SPIMS>();
        if (IMS != null)
            return IMS;

        Debug.Log("There is no " + Tr.parent.tag + " in the current game");
        return null;
    }
    public virtual void DetectMouseInput()
    {
        
    }

    /// <summary>
    /// The IMS property keeps the holder's SPIMS after this call.
    /// </summary>
    public virtual void PickUpObject(string playerTag)
    {
        GameObject player = SPGameManager.FindPlayerWithTag(playerTag);
        IMS = player.GetComponent<SPIMS>();

        //if another player is holding this item, ignore that collision, and then reset it after
        SetIgnoreCollisionStateWithPlayer(playerTag, true);

        SetPositionAndRotation(playerTag);

        DisableLightBeam();
    }
    /// <summary>
    /// Passing false undoes the ignore, and an empty tag returns without touching collisions. Every
    /// collider on the item is paired with the player's root collider and with the collider of each
    /// muscle.
    /// </summary>
    protected void SetIgnoreCollisionStateWithPlayer(string playerTag, bool value)
    {
        if(playerTag == "")
            return;

        Collider[] itemColliders = GetComponents<Collider>();
        SPIMS IMS = SPGameManager.FindPlayerWithTag(playerTag).GetComponent<SPIMS>();

        //Itembox vs Player body
        foreach (Collider itemCollider in itemColliders)
        {
            Physics.IgnoreCollision(itemCollider, IMS.GetComponent<Collider>(), value);
        }

        //Itembox vs Player Limbs
        foreach (RootMotion.Dynamics.Muscle m in IMS.PM.muscles)
        {
            foreach (Collider itemCollider in itemColliders)
            {
                Physics.IgnoreCollision(itemCollider, m.transform.GetComponent<Collider>(), value);
            }
        }
    }

    public virtual void DropObject()
    {
        // SetParent(null) keeps the world pose where the hand left it; re-enabling the collider
        // and dynamic physics then lets the item fall.
        Tr.SetParent(null);

        rb.isKinematic = false;
        itemCollider.enabled = true;
    }

    public void DisableLightBeam()
    {
        if (!touched)
        {
            touched = true;
            Tr.Find("LightBeam").gameObject.SetActive(false);
        }
    }
    public virtual void DisableLightBeamForCertainPlayer(string playerTag)
    {

    }

}
