/*
 * Lets a held item be charged and thrown, then deal damage when it lands. While the throw key is
 * held, each call charges IMS.throwPower, which is capped by its maximum and by the player's
 * energy. Releasing the key deducts energy and hands the throw to IMS.ThrowItem. ThrowItem turns
 * the charge ratio into damage and knock-out time, then frees the rigidbody. The first collision
 * after a throw fires the events, may break the item, and damages or concusses a Granny-tagged
 * player, all through state shared with IMS.
 */
using System;
using RootMotion.Dynamics;
using UnityEngine;

public class SPThrowableObject : SPHoldableObject, SPIHoldable
{
    /// <summary>
    /// Raised with the struck collider only when a thrown item's first hit lands on a Granny- or
    /// Toddler-tagged object.
    /// </summary>
    public event Action<Collider> OnCollisionEvent;

    [Header("Items Variables")]
    public float damage;
    public float maxDamage;
    public float energyCost;
    protected float power;
    public float knockOutTimer;
    public float maxKnockOutTimer;
    protected float playersThrowPower;
    public bool isThrown;
    public string lastKnownPlayerTag;
    protected bool cancelThrow;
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
            playersThrowPower = value;
            // The setter derives the knock-out time from the charge ratio, e.g. 0.5 ×
            // maxKnockOutTimer 4 gives 2.
            knockOutTimer = playersThrowPower * maxKnockOutTimer;
        }
    }

    public float Power
    {
        get => power;
        set
        {
            power = value;
            // The setter derives damage, e.g. a power of 0.75 × maxDamage 40 gives 30.
            damage = power * maxDamage;
        }
    }

    #region General Methods
    protected override void AfterStart()
    {
        DisableAudioOnStart();

        // Layer 4 is the resting layer; SetPositionAndRotation moves the item to 9 while held, and
        // ResetLayer returns it to 4.
        gameObject.layer = 4;
    }

    protected void DisableAudioOnStart()
    {
        AudioSource.volume = 0;
        CancelInvoke("EnableAudio");
        // Cancelling first leaves only one pending restore, so volume comes back three seconds
        // after the latest call.
        Invoke("EnableAudio", 3);
    }

    protected void EnableAudio()
    {
        AudioSource.volume = 1;
    }
    #endregion

    #region GameManager Methods
    protected override void RegisterObject() => SPGameManager.RegisterItem(GetComponent<SPIHoldable>());
    protected override void UnRegisterObject() => SPGameManager.UnRegisterItem(name);
    #endregion

    #region Throwing Methods
    /// <summary>
    /// Worked example: max 10 and charge 8 is 80%; with energy 50 of 100 (50%), the charge drops to
    /// 5, and the bar's x scale becomes 0.5.
    /// </summary>
    protected void UpdatePowerBar()
    {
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
        if (energy < _throwPower)
        {
            float newThrowPower = (energy / 100) * IMS.maxThrowPower;
            IMS.throwPower = newThrowPower;
        }

        //update the powerbar
        IMS.powerBarHolder.gameObject.SetActive(true);
        float throwPower = IMS.throwPower / IMS.maxThrowPower;
        IMS.greenPowerBar.transform.localScale = new Vector3(1 * throwPower, 1, 1);
    }

    /// <summary>
    /// After a cancel, cancelThrow blocks charging while the key stays down. On release,
    /// ThrowObject finds throwing already cleared by ResetObject, so nothing is thrown and
    /// cancelThrow is cleared for the next press.
    /// </summary>
    public override void DetectMouseInput()
    {
        if (IMS == null)
            return;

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

    /// <summary>
    /// The checks run in order: cancel key, an unpinned puppet, then animator layer 0 being in
    /// neither "Grounded Directional" nor "Crouching". Each failure resets the charge.
    /// </summary>
    protected bool CheckIfThrowingRequirementsAreMet()
    {
        if (Input.GetKey(KeyBindings.CancelThrowKey))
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

        // The flag makes the throwing animation start once per charge rather than every frame.
        if (!IMS.throwing)
        {
            IMS.throwing = true;
            SetThrowingAnimation(true);
        }
    }

    /// <summary>
    /// The energy cost is taken while IMS.throwPower still holds the charged value, before
    /// IMS.ThrowItem runs.
    /// </summary>
    protected void ThrowObject()
    {
        if (IMS.throwing)
        {
            SetThrowingAnimation(false);
            IMS.throwing = false;
            ThrowingEnergyCost();
            IMS.ThrowItem();
        }
    }

    public override void ResetObject()
    {
        IMS.throwing = false;
        IMS.throwPower = 0;
        IMS.animator.speed = 1;
        IMS.animator.SetBool("IsThrowing", false);
        IMS.animator.SetFloat("AnimationSpeed", 5);
    }

    protected void ThrowingEnergyCost()
    {
        float throwPower = (IMS.throwPower / IMS.maxThrowPower) * 100;
        // e.g. energyCost 0.2 at 60% charge removes 12 energy.
        float _energyCost = energyCost * throwPower;
        IMS.energy -= _energyCost;
    }

    /// <summary>
    /// Charging freezes the AnimationSpeed parameter at 0; release sets it to 5, matching
    /// ResetObject.
    /// </summary>
    protected virtual void SetThrowingAnimation(bool value)
    {
        if (value)
        {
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
        // Both setters get the same ratio, e.g. 6 of 10 gives 0.6 for knock-out time and damage
        // alike.
        PlayersThrowPower = _throwPower / _maxThrowPower;
        Power = _throwPower / _maxThrowPower;

        isThrown = true;
        Tr.SetParent(null);
        rb.isKinematic = false;
        itemCollider.enabled = true; //picking up turned it off
        transform.rotation = Quaternion.LookRotation(throwDir);
    }
    #endregion

    protected virtual void OnCollisionEnter(Collision coll)
    {
        if (AudioSource == null)
            return;

        //! Do Damage
        string hitTag = coll.transform.tag.ToString();

        if (isThrown)
        {
            // Clearing isThrown first means only the first contact after a throw deals damage or
            // fires events.
            isThrown = false;
            OnThrownEvent.Invoke();

            CheckIfBreakable(damage, coll.gameObject);

            //! Player Hit
            if (hitTag == "Granny" || hitTag == "Toddler")
            {
                if (OnCollisionEvent != null)
                {
                    OnCollisionEvent(coll.collider);
                }

                CheckIfItemIsFastEnoughToDrawBlood();
            }

            // Called with false for the tag of the player who last held the item.
            SetIgnoreCollisionStateWithPlayer(lastKnownPlayerTag, false);

            GameObject playerHit = SPGameManager.GetPlayerFromPMCollider(coll.collider);
            // A non-player hit returns here, skipping the power reset and the layer timer.
            if (playerHit == null)
                return;

            // Only Granny-tagged hits take damage and audio; a Toddler hit gets only the event and
            // blood.
            if (hitTag == "Granny")
            {
                SendDamageToPlayer(playerHit, damage);
                PlayAudio(playerHit);

                if (coll.collider.name == "head")
                {
                    SendConcussionToPlayer(playerHit, knockOutTimer);
                }

                lastKnownPlayerTag = "";
            }

            // This writes the backing field without the setter, so damage keeps its last value.
            power = 0;
        }

        CancelInvoke("ResetLayer");
        // The layer returns to resting one second after the latest collision.
        Invoke("ResetLayer", 1);
    }

    private void ResetLayer()
    {
        // A parent means the item is held again, so the held layer stays.
        if (Tr.parent == null)
        {
            gameObject.layer = 4;
        }
    }

    protected void CheckIfBreakable(float _damage, GameObject hitObject)
    {
        // e.g. maxDamage 30 gives a threshold of 20; damage must exceed it.
        float breakDamageThreshold = maxDamage / 1.5f;

        if (_damage > breakDamageThreshold && GetComponent<IBreakable>() != null)
        {
            Transform particleEffect = transform.Find("CollisionParticle");
            // The CollisionParticle child is unparented before ForceBreakObject runs.
            if (particleEffect != null)
                particleEffect.SetParent(null);
            GetComponent<IBreakable>().ForceBreakObject(hitObject);
        }
    }

    protected void CheckIfItemIsFastEnoughToDrawBlood()
    {
        bloodParticleEffect.transform.forward = rb.velocity;

        // The blood faces the travel direction and emits 5 particles only above 8 units per
        // second.
        if (rb.velocity.magnitude > 8)
        {
            bloodParticleEffect.Emit(5);
        }
    }

    protected void PlayAudio(GameObject player)
    {
        player.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();
    }

    protected void SendDamageToPlayer(GameObject player, float _damage)
    {
        player.GetComponent<SPHealthScript>().TakeDamage(_damage, name, lastKnownPlayerTag);
    }

    protected void SendConcussionToPlayer(GameObject player, float _knockOutTimer)
    {
        player.GetComponent<SPConsciousScript>().OnConcussed(_knockOutTimer);
    }

    public override void SetPositionAndRotation(string playerTag)
    {
        gameObject.layer = 9;
        base.SetPositionAndRotation(playerTag);
        // The holder's tag is later passed to TakeDamage and used to restore collisions after the
        // throw.
        lastKnownPlayerTag = playerTag;
    }
}
