/*
 * A spray item (the mace) that a player holds, aims with the right mouse button and fires with the
 * left. An AI holder fires instead when AIShoot is set and AIDelayShot has run out. Ammo drains by
 * frame time while spraying and is shown as a scaling bar that faces Granny's camera. A raycast
 * checks whether the spray reaches the Toddler, and a hit triggers an "IsMaced" effect with a
 * cooldown. When ammo runs out, the item is dropped, made non-interactive and destroyed two
 * seconds later. AfterStart runs one second after Start and sets the ammo and particle references,
 * so input handling relies on that delay having passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SPShootableObject : SPHoldableObject
{
    public Transform ammoUI;
    public Image taskProgressImage;
    public ParticleSystem particle;
    [SerializeField]
    float sprayDistance;
    Camera cam;
    Transform toddler;
    Transform grannysCam;
    public float effectDuration, sprayAngle, effectCD, ammo, maxAmmo;

    public AudioSource audioSource;
    public AudioClip audioClip;

    public bool AIShoot;
    public float AIDelayShot;

    protected override void Start()
    {
        base.Start();
        Invoke("AfterStart", 1f);
    }

    protected override void AfterStart()
    {
        // The inspector value is overwritten, so every spray starts with 500 ammo. Because Shoot
        // subtracts frame time, that equals 500 seconds of continuous spraying.
        maxAmmo = 500;
        ammo = maxAmmo;
        particle = transform.Find("ParticleSystem").GetComponent<ParticleSystem>();
        DisableParticle();
        DisableItemBeamForCertainPlayer("Toddler");
    }

    protected override void RegisterObject() => SPGameManager.RegisterItem(GetComponent<SPIHoldable>());
    protected override void UnRegisterObject() => SPGameManager.UnRegisterItem(name);

    public override void DetectMouseInput()
    {
        if (IMS == null)
        {
            // The first call only caches the holder and returns, so input is handled from the next
            // call on.
            IMS = GetIMSFromParent();
            return;
        }
        // Both timers count down every call, whether or not the player is shooting.
        effectCD -= Time.deltaTime;
        AIDelayShot -= Time.deltaTime;

        if (IMS.disableOnStart && IMS.tag == "Toddler")
        {
            if (!CheckIfShootingRequirementsAreMet())
                return;

            if (Input.GetMouseButton(1))
            {
                AimMace();
                IMS.ApplyTurnRotation(0.3f);
            }
            else if (Input.GetMouseButtonUp(1))
            {
                ResetObject();
            }
        }
    }

    protected virtual bool CheckIfShootingRequirementsAreMet()
    {
        // Being off the ground, not standing, or out of ammo cancels aiming and stops the spray.
        if (!IMS.isStanding || !IMS.characterController.m_IsGrounded || ammo <= 0)
        {
            ResetObject();
            return false;
        }
        else
            return true;
    }

    public void AimMace()
    {
        UpdateAmmoUI();

        if (ammo > 0)
            IMS.animator.SetBool("IsShooting", true);
        else
            IMS.animator.SetBool("IsShooting", false);

        // Only a human-controlled Toddler holder reads the mouse, and every other holder falls
        // through to the AI branch.
        if (SPLevelManager.instance.isToddler && IMS.tag == "Toddler")
        {
            if (Input.GetMouseButton(0)) // LeftClick
            {
                Shoot();
            }
            else if (Input.GetMouseButtonUp(0)) // LeftClick
            {
                DisableParticle();
            }
        }
        else
        {
            // The AI fires once its delay has elapsed, if it is either standing or grounded with
            // ammo left, and only when AIShoot is set.
            if(AIDelayShot < 0)
                if(IMS.isStanding || (IMS.characterController.m_IsGrounded && ammo > 0))
                    if (AIShoot)
                        Shoot();
        }
    }

    public virtual void Shoot()
    {
        // Ammo falls by frame time, not per shot; at 60 fps a second of spraying costs 1 ammo.
        ammo -= Time.deltaTime;
        UpdateAmmoUI();

        if ((ammo) <= 0)
        {
            gameObject.layer = 0; //make uninteractable
            DropObject();
            // The two-second delay lets the dropped item fall before it is removed.
            Invoke("InvokeDestroy", 2);
            DisableParticle();
        }
        else
        {
            EnableParticle();

            // effectCD is counted down in DetectMouseInput, so the raycast runs only once the
            // cooldown has expired.
            if (effectCD <= 0)
                if (MaceHitToddlersFace())
                    MaceToddler();
        }
    }

    public override void ResetObject()
    {
        DisableParticle();
        IMS.animator.SetBool("IsShooting", false);
    }

    protected void UpdateAmmoUI()
    {
        // The first call only caches Granny's camera; the bar starts facing it on later calls.
        if (grannysCam == null)
            grannysCam = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>().cam.transform;
        else
            ammoUI.transform.LookAt(grannysCam, -Vector3.up);

        ammoUI.gameObject.SetActive(true);
        // For example, ammo 250 of 500 gives progress 0.5, and the bar's x scale becomes half.
        float progress = ammo / maxAmmo;

        taskProgressImage.transform.localScale = new Vector3(progress, taskProgressImage.transform.localScale.y, 1);

        // Restarting the timer keeps the bar visible while updates continue, then hides it one
        // second after the last one.
        CancelInvoke("DisableAmmoUI");
        Invoke("DisableAmmoUI", 1);
    }

    protected void DisableAmmoUI() => ammoUI.gameObject.SetActive(false);

    /// <summary>
    /// While the left button is held with ammo left, this starts the looping clip once and keeps
    /// pushing its stop 0.2 s ahead. The sound therefore ends 0.2 s after the button is released.
    /// </summary>
    public virtual void CheckIfAudioIsPlaying()
    {
        if (ammo > 0) {
            if (Input.GetMouseButton(0))
            {
                CancelInvoke("DisableAudioSound");
                if (!audioSource.loop && !audioSource.isPlaying)
                {
                    audioSource.loop = true;

                    audioSource.clip = audioClip;

                    audioSource.Play();
                }
                Invoke("DisableAudioSound", 0.2f);
            }
        }
    }

    protected void DisableAudioSound()
    {
        audioSource.loop = false;
        audioSource.Stop();
    }

    public bool MaceHitToddlersFace()
    {
        // The first call only caches the Toddler's transform and reports a miss.
        if (toddler == null)
        {
            if (SPGameManager.FindPlayerWithTag("Toddler") != null)
                toddler = SPGameManager.FindPlayerWithTag("Toddler").transform;
            return false;
        }

        float dist = Vector3.Distance(transform.position, toddler.position);
        Vector3 dir = (toddler.position - Tr.position);
        RaycastHit hit;

        // The ray is capped at sprayDistance, and its first hit must be the Toddler, so any
        // collider in between blocks the spray.
        if (Physics.Raycast(Tr.position, dir, out hit, sprayDistance))
        {
            if (hit.collider.tag == "Toddler")
            {
                if (dist <= sprayDistance)
                {
                    return true;
                }
            }
        }

        return false;
    }

    protected void EnableParticle()
    {
        if (particle.gameObject.activeInHierarchy == false) {

            // The spray only turns on while the item has a parent, meaning while it is held.
            if (Tr.parent != null) {
                particle.gameObject.SetActive(true);
            }
            else {
                particle.gameObject.SetActive(false);
            }
        }
    }

    protected void DisableParticle()
    {
        if (particle.gameObject.activeInHierarchy == true)
        {
            particle.gameObject.SetActive(false);
        }
    }

    public void MaceToddler()
    {
        if (effectCD <= 0)
        {
            SPGameManager.FindPlayerWithTag(Tr.parent.tag).GetComponent<SPIMS>().PlayAnimationEffect("IsMaced", effectDuration, "Toddler");
            // The cooldown is longer than the effect: with effectDuration 3, the next mace is
            // possible after 8 seconds.
            effectCD = effectDuration + 5;
        }
    }

    public override void DropObject()
    {
        cam = null;
        DisableParticle();

        // The holder found by tag is told to drop the item before it is detached; Granny's
        // shooting animation is also cleared.
        if (Tr.parent != null)
            if (Tr.parent.tag == "Granny")
            {
                SPIMS IMS = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
                IMS.DropEquippedItem(name, "Granny", "");
                IMS.animator.SetBool("IsShooting", false);
            }
            else if (Tr.parent.tag == "Toddler")
                SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>().DropEquippedItem(name, "Toddler", "");


        // Once detached, the item falls under physics again and can be collided with.
        Tr.SetParent(null);
        rb.isKinematic = false;
        itemCollider.enabled = true;
    }

    protected virtual void InvokeDestroy() => Destroy(gameObject);
}
