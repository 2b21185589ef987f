/*
 * A holdable spray weapon that Toddlers cannot pick up. While the holder stands on the ground with
 * ammo left, holding the aim key turns the character slowly and plays the shooting animation.
 * Holding the throw key drains ammo by elapsed time, shows the particles and checks each Toddler
 * in puppet state for a hit by angle, raycast and distance. A hit plays an IsMaced effect and
 * starts a cooldown of effectDuration before the next hit. An empty weapon is dropped and
 * destroyed two seconds later, and an ammo bar faces the holder's camera and hides one second
 * after its last update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;

public class ShootableObject : HoldableObject
{
    public Transform ammoUI;
    public Image taskProgressImage;
    public ParticleSystem particle;

    [SerializeField]
    float sprayDistance;
    public float effectDuration;

    public float sprayAngle;

    protected float effectCD;

    Camera cam;
    Transform toddler;
    Transform grannysCam;

    [SerializeField]
    protected float ammo;
    [SerializeField]
    protected float maxAmmo;

    public AudioSource audioSource;
    public AudioClip audioClip;
    protected override void Start()
    {
        base.Start();
        // Setup runs one second after Start: AfterStart refills ammo, finds the ParticleSystem
        // child, hides the particles and hides the item beam for Toddlers.
        Invoke("AfterStart", 1f);
    }

    protected override void AfterStart()
    {
        ammo = maxAmmo;
        particle = transform.Find("ParticleSystem").GetComponent<ParticleSystem>();
        DisableParticle();
        DisableItemBeamForCertainCharacters("Toddler");
    }

    public override void RegisterObject()
    {
        // The item is registered under its NetworkIdentity netId as a string.
        string uniqueID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterItem(uniqueID, GetComponent<IHoldable>());
    }
    protected override void UnRegisterObject()
    {
        GameManager.UnRegisterItem(name);
    }

    string playerToMace;
    public override bool CanPlayerPickUpThisObject(string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        if (player.tag == "Toddler")
            return false;
        else
            return true;
    }



    /// <summary>
    /// Counts the hit cooldown down by the frame time, and adopts a new holder as IMS, which every
    /// later method uses.
    /// </summary>
    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        if (_IMS == null) return;

        if (IMS != _IMS) IMS = _IMS;

        effectCD -= Time.deltaTime;

        if (CheckIfShootingRequirementsAreMet())
        {
            if (Input.GetKey(KeyBindings.AimWeaponKey))
            {
                AimMace();
                IMS.ApplyTurnRotation(0.3f);
            }
            else if (Input.GetKeyUp(KeyBindings.AimWeaponKey))
            {
                ResetObject();
            }
        }
    }


    protected virtual bool CheckIfShootingRequirementsAreMet() {

        // Failing any requirement also resets the weapon, so leaving the ground or running dry
        // mid-spray stops the particles and the shooting animation.
        if (!IMS.isStanding || !IMS.characterController.m_IsGrounded || ammo <= 0) {
            ResetObject();
            return false;
        } else return true;
    }

    protected void AimMace()
    {
        UpdateAmmoUI();

        if (ammo > 0)
        {
            IMS.animator.SetBool("IsShooting", true);
        }
        else
        {
            IMS.animator.SetBool("IsShooting", false);
        }

        if (Input.GetKey(KeyBindings.ThrowKey))
        {
            Shoot();
        }
        else if (Input.GetKeyUp(KeyBindings.ThrowKey))
        {
            DisableParticle();
        }
    }

    /// <summary>
    /// Ammo is measured in seconds of spraying: with maxAmmo 5, the weapon sprays for 5 seconds of
    /// held throw key. At zero, the layer becomes 0, the weapon is dropped and it is destroyed
    /// after 2 seconds. While effectCD is above zero the spray still shows, but no hit is checked.
    /// </summary>
    public virtual void Shoot()
    {
        ammo -= Time.deltaTime;
        UpdateAmmoUI();
        if (ammo <= 0)
        {
            gameObject.layer = 0;
            DropObject();
            Invoke("InvokeDestroy", 2);
            DisableParticle();
        }
        else
        {
            EnableParticle();
            if (effectCD > 0)
            {
                return;
            }
            CheckIfMaceHitAToddlersFace();
        }
    }

    public override void ResetObject()
    {
        //reset animation etc
        DisableParticle();
        IMS.animator.SetBool("IsShooting", false);
    }




    protected virtual void UpdateAmmoUI()
    {
        // The first call only caches the holder's camera; later calls turn the bar toward it.
        if (grannysCam == null)
        {
            grannysCam = GameManager.FindPlayerByID(IMS.name).cam.transform;
        }
        else
        {
            ammoUI.transform.LookAt(grannysCam, -Vector3.up);
        }

        ammoUI.gameObject.SetActive(true);

        // The bar's x scale is the ammo fraction, so 3 of 5 gives 0.6.
        float progressPercentage = ammo / maxAmmo;
        taskProgressImage.transform.localScale = new Vector3(progressPercentage, taskProgressImage.transform.localScale.y, 1);

        // Each update pushes the hide back by one second, so the bar stays up while spraying.
        CancelInvoke("DisableAmmoUI");
        Invoke("DisableAmmoUI", 1f);
    }

    protected void DisableAmmoUI()
    {
        ammoUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// While ammo remains and the throw key is held, this starts the looped clip if it is not
    /// already playing. It also keeps postponing DisableAudioSound by 0.2 seconds, so the sound
    /// stops about 0.2 seconds after these calls end.
    /// </summary>
    public virtual void CheckIfAudioIsPlaying()
    {
        if (ammo > 0 && Input.GetKey(KeyBindings.ThrowKey))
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

    protected void DisableAudioSound()
    {
        audioSource.loop = false;
        audioSource.Stop();
    }
    #region PARTICLE STUFF
    void CheckIfMaceHitAToddlersFace()
    {
        foreach (KeyValuePair<string, ItemManagerScript> keyVal in GameManager.playersList)
        {
            if (keyVal.Value.tag == "Toddler")
            {
                if (keyVal.Value.Puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Puppet)
                {
                    toddler = keyVal.Value.transform;
                    // The dot product of two unit forwards lies in -1..1: a Toddler facing the
                    // same way as the weapon gives 1 and passes only if sprayAngle is 1 or more,
                    // while one facing it gives -1.
                    if (Vector3.Dot(toddler.forward, transform.forward) <= sprayAngle) // to stop player from spraying behind his head
                    {
                        float distance = Vector3.Distance(toddler.position, Tr.position);
                        Vector3 direction = (toddler.position - Tr.position);
                        RaycastHit hit;
                        // The ray toward the Toddler must first strike a collider tagged Toddler
                        // within sprayDistance, so anything in between blocks the spray.
                        if (Physics.Raycast(Tr.position, direction, out hit, sprayDistance))//check if player is between the effect radius
                        {
                            if (hit.collider.tag == "Toddler")
                            {
                                if (distance <= sprayDistance)
                                {
                                    MaceToddler(keyVal.Value.name);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Particles are toggled through the holding player's IsParticleActive with this object's name.
    /// This happens only on a change of state and only while the object has a parent.
    /// </summary>
    protected virtual void EnableParticle()
    {
        if(!particle.gameObject.activeInHierarchy) {
            if(Tr.parent != null) {
                ItemManagerScript player = GameManager.FindPlayerByID(PlayerHoldingThisObject);
                player.IsParticleActive(true, name);
            }
        }
    }

    protected virtual void DisableParticle() {
        if(particle.gameObject.activeInHierarchy) {
            if(Tr.parent != null) {
                ItemManagerScript player = GameManager.FindPlayerByID(PlayerHoldingThisObject);
                player.IsParticleActive(false, name);
            }
        }
    }
    #endregion

    public void MaceToddler(string toddlersID)
    {
        ItemManagerScript settingPlayer = GameManager.FindPlayerByID(IMS.name);
        // Setting effectCD stops Shoot from checking hits for effectDuration seconds.
        effectCD = effectDuration;

        settingPlayer.PlayAnimationEffect("IsMaced", effectDuration, toddlersID);
    }

    /// <summary>
    /// The closest player with the parent's tag drops the item by name. The item is then unparented
    /// and handed back to physics and network transform sync.
    /// </summary>
    public override void DropObject()
    {
        cam = null;
        DisableParticle();
        if (Tr.parent != null)
        {
            if (Tr.parent.tag == "Granny")
            {
                ItemManagerScript player = GameManager.FindClosestPlayerByTag(transform.position, "Granny");
                player.DropEquippedItem(this.name, player.name, "");
                player.animator.SetBool("IsShooting", false);
            }
            else if (Tr.parent.tag == "Toddler")
            {
                ItemManagerScript player = GameManager.FindClosestPlayerByTag(transform.position, "Toddler");
                player.DropEquippedItem(this.name, player.name, "");
            }
        }
        Tr.SetParent(null);
        rb.isKinematic = false;
        NetTr.enabled = true;
    }

    /// <summary>
    /// Destroys by name through IMS, the last holder.
    /// </summary>
    protected virtual void InvokeDestroy()
    {
        IMS.DestroyObject(name);
    }

    private void UNetVersion()
    {
    }
}
