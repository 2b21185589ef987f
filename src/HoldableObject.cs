/*
 * Gives networked items a player can carry their shared pick-up, hold and drop behaviour. Start
 * fetches components, then calls the RegisterObject and AfterStart hooks that subclasses override.
 * Picking up makes the item ignore collisions with the player's body and puppet muscles, snaps it
 * to a per-character hand pose and freezes its physics and network sync. The pose is applied again
 * a quarter second later, and DropObject undoes the parenting, physics and sync. Each pose has a
 * default and an alternative set, chosen by rotationIsNotCompatible. Disabling the item
 * unregisters it, and destroying it also destroys it across the network.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;

public partial class HoldableObject : NetworkBehaviour, IHoldable
{
    #region Variables

    #region Encapsulated Variables
    private ItemManagerScript ims;
    private Transform tr;
    private NetworkTransform netTr;
    #endregion

    #region Non Encapsulated Variables

    public bool rotationIsNotCompatible;

    protected bool touched;
    protected AudioSource AudioSource;
    protected Rigidbody rb;

    #endregion

    #region Properties
    public ItemManagerScript IMS
    {
        get { return ims; }
        protected set { ims = value; }

    }
    public Transform Tr
    {
        get { return tr; }
        protected set { tr = value; }
    }
    public NetworkTransform NetTr
    {
        get { return netTr; }
        protected set { netTr = value; }
    }
    /// <summary>
    /// Reads the holder from the hierarchy root: the name of the PuppetMaster's target root if the
    /// root has one, otherwise an empty string, which SetIgnoreCollisionStateWithPlayer treats as
    /// no player.
    /// </summary>
    public string PlayerHoldingThisObject
    {
        get
        {
            string playerID = "";
            Transform root = transform.root;
            if (root.GetComponent<PuppetMaster>() != null)
            {
                playerID = root.GetComponent<PuppetMaster>().targetRoot.name;
            }
            return playerID;
        }
    }

    /// <summary>
    /// Each of the four pose getters returns the alternative value when rotationIsNotCompatible is
    /// set and the default otherwise.
    /// </summary>
    public Vector3 GrannyHandPosition
    {
        get
        {
            if (rotationIsNotCompatible)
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
            if (rotationIsNotCompatible)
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
    #endregion

    #region Mono Methods

    protected virtual void Start ()
    {
        // Order matters: AfterStart overrides can rely on the components gathered and the
        // registration done first.
        InitializeComponents();
        RegisterObject();
        AfterStart();
    }

    protected void InitializeComponents()
    {
        Tr = GetComponent<Transform>();
        NetTr = GetComponent<NetworkTransform>();
        AudioSource = GetComponent<AudioSource>();
        rb = GetComponent<Rigidbody>();

        // Default poses are applied as local position and Euler angles relative to the item's
        // parent.
        toddlerDefaultHandPosition = new Vector3(-.865f, -.142f, .231f);
        toddlerDefaultHandRotation = new Vector3(21.268f, -79.30601f, 168.236f);

        grannyDefaultHandPosition = new Vector3(-.944f, -.577f, .34f);
        grannyDefaultHandRotation = new Vector3(120.876f, 85.491f, 320.737f);

        // Clients make the body dynamic; on the server the Rigidbody keeps its own setting.
        if (!isServer)
        {
            rb.isKinematic = false;
        }

    }

    public virtual void RegisterObject()
    {

    }
    protected virtual void UnRegisterObject()
    {

    }

    private void OnDisable()
    {
        UnRegisterObject();
    }

    private void OnDestroy()
    {
        NetworkServer.Destroy(gameObject);
    }

    protected virtual void AfterStart()
    {

    }

    protected void DisableItemBeamForCertainCharacters(string playerTag)
    {
        ItemManagerScript localIMS = GameManager.FindLocalPlayer();
        if (localIMS == null)
            return;
        if (localIMS.tag == playerTag)
        {
            transform.Find("LightBeam").gameObject.SetActive(false);
        }
    }

    #endregion

    #region Methods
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
        // While held, network transform sync and physics are turned off so neither moves the item
        // out of the pose.
        NetTr.enabled = false;
        rb.isKinematic = true;
        // CancelInvoke with no name clears every pending invoked call on this behaviour, including
        // ones a subclass scheduled, before the pose check is queued.
        CancelInvoke();
        Invoke("ConfirmHandPosition", .25f);
    }

    protected void ConfirmHandPosition()
    {
        // Runs only while the item has a parent. If no item manager is stored yet, it is resolved
        // from the parent's collider before collisions with that player are ignored. The pose is
        // then set again from the parent's tag.
        if (Tr.parent != null)
        {
            if (IMS != null)
            {
                SetIgnoreCollisionStateWithPlayer(IMS.name, true);
            }
            else
            {
                IMS = GameManager.GetPlayerFromPMCollider(Tr.parent.GetComponent<Collider>());
                SetIgnoreCollisionStateWithPlayer(IMS.name, true);
            }
            string playerTag = Tr.parent.tag;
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

        }
    }

    public virtual void ResetObject()
    {

    }
    
    public virtual void DetectMouseInput(ItemManagerScript _IMS)
    {

    }

    public virtual bool CanPlayerPickUpThisObject(string playerID)
    {
        return true;
    }
    public virtual void PickUpObject(string playerTag, string playerName)
    {
        SetIgnoreCollisionStateWithPlayer(playerName, true);
        SetPositionAndRotation(playerTag);
        DisableLightBeam();
    }

    protected void SetIgnoreCollisionStateWithPlayer(string playerName, bool value)
    {
        // An empty name means no holder, and nothing is changed.
        if (playerName == "")
            return;
        Collider[] itemColliders = GetComponents<Collider>();
        ItemManagerScript player = GameManager.FindPlayerByID(playerName);
        // The player's own collider and each PuppetMaster muscle collider are each paired with
        // every collider on the item.
        foreach (Collider c in itemColliders)
        {
            Physics.IgnoreCollision(c, player.GetComponent<Collider>(), value);
        }
        foreach (Muscle m in player.PM.muscles)
        {
            foreach (Collider c in itemColliders)
            {
                Physics.IgnoreCollision(c, m.transform.GetComponent<Collider>(), value);
            }

        }
    }

    /// <summary>
    /// Reverses SetPositionAndRotation: the item is unparented and both physics and network sync
    /// come back on.
    /// </summary>
    public virtual void DropObject()
    {
        Tr.SetParent(null);
        rb.isKinematic = false;
        NetTr.enabled = true;
    }

    public void DisableLightBeam()
    {
        // touched makes this a one-time action; later calls do nothing even if the beam is shown
        // again.
        if (!touched)
        {
            touched = true;
            Tr.Find("LightBeam").gameObject.SetActive(false);

        }
    }
    public virtual void DisableLightBeamForCertainPlayer(string playerTag)
    {

    }
  
    #endregion
}
