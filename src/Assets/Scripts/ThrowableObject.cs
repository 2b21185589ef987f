/*
 * Lets a player charge and throw a held item, then applies the hit to whatever the item lands on.
 * While the throw key is held, DetectMouseInput checks stance and cancel input and grows a power
 * bar that the player's energy caps. On release it charges energy and calls the player's
 * ThrowItem, and ThrowItem here sets damage and knockout time from the power ratio and frees the
 * body. OnCollisionEnter acts only while isThrown is set: it clears the flag, may break the item,
 * shows blood, and for a Granny hit deals damage on the server and a concussion on head hits.
 * knockOutTimer and isThrown are synced with dirty bits 1 and 2, and the server pushes its
 * starting velocity to clients by RPC.
 */
using System;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ThrowableObject : HoldableObject, IHoldable
{
    /// <summary>
    /// Raised with the struck collider only when a thrown item hits something tagged Granny or
    /// Toddler.
    /// </summary>
    public event Action<Collider> OnCollisionEvent;

    [Header("Items Variables")]
    public float damage;
    public float maxDamage;
    public float energyCost;
    /// <summary>
    /// Throw ratio from 0 to 1 as set by ThrowItem. Assign it through Power so that damage follows.
    /// </summary>
    protected float power;
    [SyncVar]
    public float knockOutTimer;
    public float maxKnockOutTimer;
    protected float playersThrowPower;
    [SyncVar]
    public bool isThrown;
    /// <summary>
    /// Name of the player who held the item, set in SetPositionAndRotation. It is passed as the
    /// attacker with damage and cleared after a hit on another player's Granny.
    /// </summary>
    public string lastKnownPlayerID;
    /// <summary>
    /// Set when the cancel key is pressed during a charge. It blocks further charging until the
    /// throw key is released.
    /// </summary>
    protected bool cancelThrow;
    protected bool collisionCD;
    public ParticleSystem bloodParticleEffect;

    public UnityEngine.Events.UnityEvent OnThrownEvent;

    public float PlayersThrowPower
    {
        get
        {
            return playersThrowPower;
        }
        set
        {
            // knockOutTimer is written through the synced property. For example, a ratio of 0.5
            // with maxKnockOutTimer 4 gives a 2 second knockout.
            playersThrowPower = value;
            NetworkknockOutTimer = playersThrowPower * maxKnockOutTimer;
        }
    }

    public float Power
    {
        get => power;
        set
        {
            // For example, power 0.5 with maxDamage 30 sets damage to 15.
            power = value;
            damage = power * maxDamage;
        }
    }

    #region General Methods
    public bool CheckAuthority()
    {
        if (hasAuthority)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    //! ThrowableObject
    protected override void AfterStart()
    {
        DisableAudioOnStart();
        DisableItemBeamForCertainCharacters("Granny");

        // Only the server sends its current velocity, so clients start the body with the same
        // motion.
        if(isServer)
        {
            CallRpcSetVelocity(GetComponent<Rigidbody>().velocity);
        }

        if(rotationIsNotCompatible)
        {

        }

        // Layer 4 is also the layer ResetLayer restores once the item is no longer parented.
        gameObject.layer = 4;
    }

    protected void DisableAudioOnStart()
    {
        AudioSource.volume = 0;
        // Cancelling first means repeated calls leave a single pending restore, three seconds
        // after the latest call.
        CancelInvoke("EnableAudio");
        Invoke("EnableAudio", 3);
    }

    protected void EnableAudio()
    {
        AudioSource.volume = 1;
    }
    #endregion

    #region GameManager Methods
    public override void RegisterObject()
    {
        // The key is the netId. An existing key is left alone, so a second call does not register
        // the item twice.
        string key = GetComponent<NetworkIdentity>().netId.ToString();
        var value = GetComponent<ThrowableObject>();

        if (GameManager.itemsList.ContainsKey(key))
            return;

        GameManager.RegisterItem(key, value);
    }

    protected override void UnRegisterObject()
    {
        GameManager.UnRegisterItem(transform.name);
    }
    #endregion

    #region Throwing Methods
    protected void UpdatePowerBar()
    {
        // For example, with max 10 and multiplier 5, power grows by 5 per second up to 10. If
        // power reaches 8 (80%) while energy is 30 of 100 (30%), power drops to 3, so the bar
        // never shows a higher percentage than the remaining energy.
        if (IMS.throwPower < IMS.maxThrowPower)
        {
            IMS.throwPower += Time.deltaTime * IMS.throwPowerMultiplier;
        }

        if (IMS.throwPower >= IMS.maxThrowPower)
        {
            IMS.throwPower = IMS.maxThrowPower;
        }

        float _throwPower = (IMS.throwPower / IMS.maxThrowPower) * 100;
        float energy = (IMS.energy / IMS.maxEnergy) * 100;
        if(energy < _throwPower)
        {
            float newThrowPower = (energy / 100) * IMS.maxThrowPower;
            IMS.throwPower = newThrowPower;
        }

        //update the powerbar
        IMS.powerBarHolder.gameObject.SetActive(true);
        float throwPower = IMS.throwPower / IMS.maxThrowPower;
        IMS.greenPowerBar.transform.localScale = new Vector3(1 * throwPower, 1, 1);
    }

    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        if (_IMS == null)
            return;
        // Caches the player passed in, because every other throwing method reads IMS.
        if (IMS != _IMS)
            IMS = _IMS;

        // After a cancel, holding the key does nothing. On release, ThrowObject does nothing
        // because ResetObject already cleared throwing, and cancelThrow is cleared for the next
        // throw.
        if (!cancelThrow && Input.GetKey(KeyBindings.ThrowKey))
        {
            if (CheckIfThrowingRequirementsAreMet())
            {
                ThrowingObject();
            }
        }
        else if (Input.GetKeyUp(KeyBindings.ThrowKey))
        {
            ThrowObject();
            cancelThrow = false;
        }
    }

    protected bool CheckIfThrowingRequirementsAreMet()
    {
        // Each failing check resets the throw, so a bad stance mid-charge drops the power to 0 and
        // ends the animation. The stance test allows only the Grounded Directional and Crouching
        // states on layer 0.
        if(Input.GetKey(KeyBindings.CancelThrowKey))
        {
            cancelThrow = true;
            ResetObject();
            return false;
        }
        else if (IMS.Puppet.state == BehaviourPuppet.State.Unpinned)
        {
            ResetObject();
            return false;
        }
        else if (!IMS.animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
            if (!IMS.animator.GetCurrentAnimatorStateInfo(0).IsName("Crouching"))
            {
                ResetObject();
                return false;
            }
        return true;   
    }

    protected void ThrowingObject()
    {
        UpdatePowerBar();
        IMS.ApplyTurnRotation(0);

        // The throwing animation starts only on the first charging frame, while throwing is still
        // false.
        if (!IMS.throwing)
        {
            IMS.throwing = true;
            SetThrowingAnimation(true);
        }
    }

    protected void ThrowObject()
    {
        if (IMS.throwing)
        {
            SetThrowingAnimation(false);
            IMS.throwing = false;
            // Energy is charged from the charged throwPower, and this happens before IMS.ThrowItem
            // runs.
            ThrowingEnergyCost();
            IMS.ThrowItem();
        }
    }

    public override void ResetObject()
    {
        // Uses the same animator values as SetThrowingAnimation(false), and also sets throwPower
        // to 0.
        IMS.throwing = false;
        IMS.throwPower = 0;
        IMS.animator.speed = 1;
        IMS.animator.SetBool("IsThrowing", false);
        IMS.animator.SetFloat("AnimationSpeed", 5);
    }

    protected void ThrowingEnergyCost()
    {
        float throwPower = (IMS.throwPower / IMS.maxThrowPower) * 100;
        // The power is a percentage, so energyCost applies per percent. For example, energyCost
        // 0.2 at 50% costs 10 energy.
        float _energyCost = energyCost * throwPower;
        IMS.energy -= _energyCost;
    }

    protected virtual void SetThrowingAnimation(bool value)
    {
        if (value)
        {
            // Starting a throw sets AnimationSpeed to 0. Ending it restores animator speed 1 and
            // AnimationSpeed 5.
            IMS.animator.SetBool("IsThrowing", true);
            IMS.animator.SetFloat("AnimationSpeed", 0);
        }
        else
        {
            IMS.animator.speed = 1;
            IMS.animator.SetBool("IsThrowing", false);
            IMS.animator.SetFloat("AnimationSpeed", 5);
        }

    }

    public virtual void ThrowItem(Vector3 throwDir, float power, float _throwPower, float _maxThrowPower)
    {
        // Both values get the same 0 to 1 ratio, so knockOutTimer and damage are set together.
        PlayersThrowPower = _throwPower / _maxThrowPower;
        Power = _throwPower / _maxThrowPower;

        // Setting isThrown arms OnCollisionEnter. The body is unparented, made dynamic and turned
        // to face throwDir, but no force is applied here.
        NetworkisThrown = true;
        Tr.SetParent(null);
        rb.isKinematic = false;
        transform.rotation = Quaternion.LookRotation(throwDir);
    }

    public void SyncVelocity(Vector3 v)
    {
        // Only a body exactly at rest takes the given velocity, so one that is already moving
        // keeps its own.
        if (rb.velocity == Vector3.zero)
        {
            rb.velocity = v;
        }
    }
    #endregion

    protected virtual void OnCollisionEnter(Collision coll)
    {
        // Without an AudioSource the collision is ignored entirely, including the layer reset.
        if (AudioSource == null)
            return;

        //! Do Damage
        string playerID = coll.transform.root.name;
        string hitTag = coll.transform.tag.ToString();       
        // Overwrites playerID with the target root name of the hit root's PuppetMaster, or with an
        // empty string when the root has none.
        DidWeHitThePlayerThatIsThrowingUs(out playerID, coll.transform.root);

        // Only the first collision after a throw applies effects, because isThrown is cleared
        // straight away.
        if (isThrown)
        {
            NetworkisThrown = false;
            NetTr.enabled = true;
            OnThrownEvent.Invoke();

            CheckIfBreakable(damage, coll.gameObject);

            //! Player Hit
            if(hitTag == "Granny" || hitTag == "Toddler")
            {
                if (OnCollisionEvent != null)
                {
                    OnCollisionEvent(coll.collider);
                }

                CheckIfItemIsFastEnoughToDrawBlood();
            }

            // Collisions with the thrower are turned back on after the first hit.
            SetIgnoreCollisionStateWithPlayer(lastKnownPlayerID, false);

            // Hits on anything that is not a registered player, including the empty ID, stop here,
            // so damage and concussion reach only players.
            if (!GameManager.playersList.ContainsKey(playerID))
                return;

            ItemManagerScript itemManager = GameManager.FindPlayerByID(playerID);

            // Both the local player and the hit player get a 3 second limb check cooldown.
            GameManager.FindLocalPlayer().GetComponent<LimbDetection>().limbCheckCD = 3f;
            itemManager.GetComponent<LimbDetection>().limbCheckCD = 3f;

            if(hitTag == "Granny")
            {
                // Damage is applied only on the server. The sound and concussion run on each peer
                // where the hit player is not the local one.
                if(isServer)
                {
                    SendDamageToPlayer(playerID, damage);
                }

                if (itemManager != GameManager.FindLocalPlayer())
                {
                    PlayAudio(playerID);

                    if (coll.collider.name == "head")
                    {
                        SendConcussionToPlayer(playerID, knockOutTimer);
                    }
                   
                    lastKnownPlayerID = "";  
                }             
            }

            // Sets the field directly, so damage keeps its value until Power is assigned again.
            power = 0;
        }

        // Every collision, thrown or not, reschedules ResetLayer one second later.
        CancelInvoke("ResetLayer");
        Invoke("ResetLayer", 1);
    }

    private void ResetLayer()
    {
        // A held item stays on the layer set in SetPositionAndRotation, and only a free item
        // returns to layer 4.
        if(Tr.parent == null)
        {
            gameObject.layer = 4;
        }
    }

    protected bool DidWeHitThePlayerThatIsThrowingUs(out string playerID, Transform topMostParent)
    {
        if (topMostParent.GetComponent<PuppetMaster>() != null)
        {
            playerID = topMostParent.GetComponent<PuppetMaster>().targetRoot.name;
            // True only when the struck body belongs to the player who last held the item.
            if (lastKnownPlayerID == playerID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        playerID = "";
        return false;
    }

    protected void CheckIfBreakable(float _damage, GameObject hitObject)
    {
        // For example, maxDamage 30 gives a threshold of 20. Only damage above 20, which means a
        // throw ratio above two thirds, breaks an item that has an IBreakable.
        float breakDamageThreshold = maxDamage / 1.5f;

        if (_damage > breakDamageThreshold && GetComponent<IBreakable>() != null)
        {
            Transform particleEffect = transform.Find("CollisionParticle");
            // The CollisionParticle child is unparented before the break, so it is no longer part
            // of the item.
            if (particleEffect != null)
                particleEffect.SetParent(null);
            GetComponent<IBreakable>().ForceBreakObject(hitObject);
        }
    }

    protected void CheckIfItemIsFastEnoughToDrawBlood()
    {
        // The effect points along the item's velocity, and 5 particles are emitted only above 8
        // units per second.
        bloodParticleEffect.transform.forward = rb.velocity;

        if (rb.velocity.magnitude > 8)
        {
            bloodParticleEffect.Emit(5);
        }
    }

    protected void PlayAudio(string playerID)
    {
        GameManager.FindPlayerByID(playerID).GetComponent<AudioController>().PlayTakeDamageAudioClip();
    }

    protected void SendDamageToPlayer(string playerID, float _damage)
    {
        // Passes this object's name and the thrower's ID along with the damage.
        GameManager.FindPlayerByID(playerID).PTC.DealDamageToGranny(playerID, _damage, name, lastKnownPlayerID);
    }

    protected void SendConcussionToPlayer(string playerID, float _knockOutTimer)
    {
        GameManager.FindPlayerByID(playerID).GetComponent<ConsciousScript>().OnConcussed(_knockOutTimer);
    }

    #region Network
    /// <summary>
    /// Runs on clients and copies the server's velocity onto the body.
    /// </summary>
    [ClientRpc]
    public void RpcSetVelocity(Vector3 velocity)
    {
        GetComponent<Rigidbody>().velocity = velocity;
    }

    public override void SetPositionAndRotation(string playerTag)
    {
        // A held item moves to layer 9 and records its holder as lastKnownPlayerID for later hit
        // checks.
        gameObject.layer = 9;
        base.SetPositionAndRotation(playerTag);
        lastKnownPlayerID = PlayerHoldingThisObject;
    }
    #endregion

    #region UNet
    void UNetVersion() { }

    public float NetworkknockOutTimer
    {
        get { return knockOutTimer; }
        // Dirty bit 1 must match the bit OnSerialize and OnDeserialize test for knockOutTimer, and
        // isThrown uses bit 2.
        set { SetSyncVar(value, ref knockOutTimer, 1); }
    }

    public bool NetworkisThrown
    {
        get { return isThrown; }
        set { SetSyncVar(value, ref isThrown, 2); }
    }

    protected static void InvokeRpcRpcSetVelocity(NetworkBehaviour obj, NetworkReader reader)
    {
        // The call is rejected unless a client is active, and only the velocity is read from the
        // message.
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetVelocity called on server.");
            return;
        }
        ((ThrowableObject)obj).RpcSetVelocity(reader.ReadVector3());
    }

    public void CallRpcSetVelocity(Vector3 velocity)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetVelocity called on client.");
            return;
        }
        // Writes the header, the RPC id, this object's netId and then the velocity, and sends it
        // on channel 0. The handler reads back only the velocity.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcSetVelocity);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(velocity);
        SendRPCInternal(networkWriter, 0, "RpcSetVelocity");
    }

    /// <summary>
    /// The same id is used for registration and for sending, so both must keep this value.
    /// </summary>
    private static int kRpcRpcSetVelocity = 1313546634;

    static ThrowableObject()
    {
        // Registers the velocity handler once for the type, before any instance receives the RPC.
        RegisterRpcDelegate(typeof(ThrowableObject), kRpcRpcSetVelocity, new CmdDelegate(InvokeRpcRpcSetVelocity));
        NetworkCRC.RegisterBehaviour("ThrowableObject", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result;
        bool dirty = base.OnSerialize(writer, forceAll);
        // A full update writes both values with no mask. A delta writes the dirty mask once before
        // the first changed value, or on its own when nothing changed. For example, when only
        // isThrown is dirty, mask 2 is written and then the bool.
        if (forceAll)
        {
            writer.Write(knockOutTimer);
            writer.Write(isThrown);
            return true;
        }
        result = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(knockOutTimer);
        }
        if ((base.syncVarDirtyBits & 2u) != 0u)
        {
            if (!result)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                result = true;
            }
            writer.Write(isThrown);
        }
        if (!result)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return result || dirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Must read in the same order OnSerialize writes: both values for the initial state,
        // otherwise the mask and then each flagged value.
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            knockOutTimer = reader.ReadSingle();
            isThrown = reader.ReadBoolean();
            return;
        }
        int dirty = (int)reader.ReadPackedUInt32();
        if ((dirty & 1) != 0)
        {
            knockOutTimer = reader.ReadSingle();
        }
        if ((dirty & 2) != 0)
        {
            isThrown = reader.ReadBoolean();
        }
    }
    #endregion
}
