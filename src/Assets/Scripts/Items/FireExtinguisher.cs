/*
 * Handles a fire extinguisher held by a non-Toddler player. While the aim key is held, holding the
 * throw key sprays and releasing it stops. Shoot turns the particle system toward the point under
 * the camera centre. EnableParticle and DisableParticle toggle isEmitting, a looping sound and the
 * holder's SetFireExtinguisherParticleState, and Update reads isEmitting to emit particles each
 * frame.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireExtinguisher : ShootableObject
{
    public LayerMask fireExtinguisherLayerMask;
    public int emitAmount;
    /// <summary>
    /// Shared by Update and the enable/disable pair. Both guard on it, so the sound and player
    /// state change only on a real transition.
    /// </summary>
    public bool isEmitting;

    protected override void AfterStart()
    {
        ammo = maxAmmo;
        particle = transform.Find("Fire_Extinguisher_Particle_Effect").GetComponent<ParticleSystem>();
        DisableParticle();
        DisableItemBeamForCertainCharacters("Toddler");
    }

    public override bool CanPlayerPickUpThisObject(string playerID)
    {
        ItemManagerScript _characterTryingToPickUp = GameManager.FindPlayerByID(playerID);

        if (_characterTryingToPickUp.tag == "Toddler")
            return false;

        else
            return true;
    }

    void Update()
    {
        if (isEmitting)
        {
            // Emits emitAmount particles every frame, so the spray density depends on the frame
            // rate.
            particle.Emit(emitAmount);
            particle.gameObject.SetActive(true);
        }
    }

    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        // If the item belongs to a player inside the game, detect
        if (_IMS == null)
            return;

        if (IMS != _IMS)
            IMS = _IMS;

        effectCD -= Time.deltaTime;

        // If all required things for us to shoot are met, start aiming/shooting
        if (CheckIfShootingRequirementsAreMet())
        {
            if (Input.GetKey(KeyBindings.AimWeaponKey))
            {
                AimFireExtinguisher();

                // Turn our player bit towards where we're aiming
                IMS.ApplyTurnRotation(0.3f);
            }
            else if (Input.GetKeyUp(KeyBindings.AimWeaponKey))
            {
                ResetObject();
            }
        }
    }

    protected void AimFireExtinguisher()
    {
        IMS.animator.SetBool("IsShooting", true);

        // Holding the throw key calls Shoot every frame and re-aims the spray. The EnableParticle
        // call inside Shoot acts only on the first frame.
        if (Input.GetKey(KeyBindings.ThrowKey))
        {
            Shoot();
        }
        else if (Input.GetKeyUp(KeyBindings.ThrowKey))
        {
            DisableParticle();
        }
    }

    public override void Shoot()
    {
        EnableParticle();

        Ray _ray = IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit _hit;


        // The raycast is limited to 1000 units and fireExtinguisherLayerMask. On a miss, the spray
        // keeps its last direction.
        if (Physics.Raycast(_ray, out _hit, 1000, fireExtinguisherLayerMask))
        {
            particle.transform.forward = _hit.point - particle.transform.position;
        }
    }

    protected override void EnableParticle()
    {
        if (!isEmitting)
        {
            // Acts only while the extinguisher is held, because the holder is looked up through
            // PlayerHoldingThisObject.
            if (Tr.parent != null)
            {
         
                audioSource.clip = audioClip;
                audioSource.loop = true;
                audioSource.Play();

                isEmitting = true;
                ItemManagerScript _playerHolding = GameManager.FindPlayerByID(PlayerHoldingThisObject);
                _playerHolding.SetFireExtinguisherParticleState(true, name);
                
            }
        }
    }

    protected override void DisableParticle()
    {
        if (isEmitting)
        {
            if (Tr.parent != null)
            {
                audioSource.Stop();
                isEmitting = false;
                ItemManagerScript _playerHolding = GameManager.FindPlayerByID(PlayerHoldingThisObject);
                _playerHolding.SetFireExtinguisherParticleState(false, name);
            }
        }
    }

    private void UNetVersion()
    {
    }
}
