/*
 * Held shooting item that players tagged "Toddler" cannot pick up. DetectMouseInput is driven with
 * the holder's item manager: it aims while the aim key is held, fires on release of the throw key,
 * and drops then destroys the taser once ammo runs out. A shot sphere-casts from the screen
 * centre, points the particle at the hits, and tases the first Toddler seen along a clear line by
 * playing the "IsTased" effect for effectDuration.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Taser : ShootableObject
{
    /// <summary>
    /// Set once ammo reaches zero. After that, every DetectMouseInput call drops the object and
    /// restarts the 1 s InvokeDestroy timer.
    /// </summary>
    bool delayLastShot;

    public override void RegisterObject()
    {
        string uniqueID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterItem(uniqueID, GetComponent<IHoldable>());
    }

    protected override void UnRegisterObject()
    {
        GameManager.UnRegisterItem(name);
    }

    public override bool CanPlayerPickUpThisObject(string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        if (player.tag == "Toddler")
            return false;
        else
            return true;
    }

    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        // A null manager is ignored, and a different one replaces the cached IMS.
        if (_IMS == null) return;
        if (IMS != _IMS)
            IMS = _IMS;
        if (delayLastShot)
        {
            DropObject();
            CancelInvoke();
            Invoke("InvokeDestroy", 1f);
            return;
        }
        effectCD -= Time.deltaTime;
        // At zero ammo this runs once: CancelInvoke clears pending calls such as DisableParticle,
        // then a drop is scheduled after 0.2 s and destruction after 1 s.
        if (ammo <= 0 && !delayLastShot)
        {
            delayLastShot = true;
            CancelInvoke();
            Invoke("DropObject", 0.2f);
            Invoke("InvokeDestroy", 1f);
            return;
        }
        // When the holder is not standing or not grounded, the check itself resets the shooting
        // state, so aiming stops that frame.
        if (CheckIfShootingRequirementsAreMet())
        {
            if (Input.GetKey(KeyBindings.AimWeaponKey))
            {
                AimTazer();
                IMS.ApplyTurnRotation(0.3f);
            }
            else if (Input.GetKeyUp(KeyBindings.AimWeaponKey))
            {
                ResetObject();
            }
        }
    }

    public override void ResetObject()
    {
        DisableParticle();
        IMS.animator.SetBool("IsShooting", false);
    }

    protected override bool CheckIfShootingRequirementsAreMet()
    {
        if (!IMS.isStanding || !IMS.characterController.m_IsGrounded)
        {
            ResetObject();
            return false;
        }
        return true;
    }

    protected void AimTazer()
    {
        UpdateAmmoUI();
        IMS.animator.SetBool("IsShooting", true);
        // A shot needs the throw key released while the aim key is held, so it fires once per
        // release and only with ammo left.
        if (Input.GetKeyUp(KeyBindings.ThrowKey) && ammo > 0)
        {
            Shoot();
        }
    }

    public override void Shoot()
    {
        ammo--;
        CheckIfWeHitToddler();
        CheckIfAudioIsPlaying();
        IMS.IsParticleActive(true, Tr.name);
        EnableParticle(); //for client side
        // The particle switches off 0.5 s after each shot.
        Invoke("DisableParticle", 0.5f);
    }

    /// <summary>
    /// Plays only while the particle is active and the source is idle, so quick repeat shots do not
    /// restart the sound.
    /// </summary>
    public override void CheckIfAudioIsPlaying()
    {
        if (particle.gameObject.activeInHierarchy)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.clip = audioClip;
                audioSource.Play();
            }
        }
    }

    /// <summary>
    /// Uses a sphere of radius 2 reaching 100 units, with layer 8 masked out. SphereCastAll returns
    /// hits in no guaranteed order, so later non-player hits overwrite the particle direction. The
    /// first visible Toddler sets the final aim and ends the loop.
    /// </summary>
    protected void CheckIfWeHitToddler()
    {
        float radius = 2f;
        Ray ray = IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit[] hits = Physics.SphereCastAll(ray, radius, 100, ~(1 << 8));
        for (int i = 0; i < hits.Length; i++)
        {
            string hitTag = hits[i].collider.tag;
            if (hitTag != "Toddler" && hitTag != "Granny") //we always want that the particle travels until the toddler or its a deadend (granny, floor)
            {
                if (hitTag != IMS.tag && name != hits[i].collider.name) //if the player shoots himself the tazer wont trigger
                {
                    particle.transform.LookAt(hits[i].point);
                }
            }
            else if (hitTag == "Toddler")
            {
                if (IsToddlerVisible(hits[i].point))
                {
                    particle.transform.LookAt(hits[i].point);
                    ItemManagerScript toddlerThatHasBeenHit = GameManager.GetPlayerFromPMCollider(hits[i].collider);
                    if (toddlerThatHasBeenHit == null)
                        return;
                    string toddlerID = toddlerThatHasBeenHit.name;
                    TazeToddler(toddlerID);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The Toddler counts as visible only if a straight ray from the taser to the hit point strikes
    /// a Toddler-tagged collider first.
    /// </summary>
    bool IsToddlerVisible(Vector3 toddlerPosition)
    {
        bool isToddlerVisible = false;
        RaycastHit hit;
        Vector3 directionToToddler = toddlerPosition - Tr.position;
        if (Physics.Raycast(Tr.position, directionToToddler, out hit, 100f, ~(1 << 8))) //our tazer wont hit the granny collider
        {
            if (hit.collider.tag == "Toddler")
            {
                isToddlerVisible = true;
            }
        }
        return isToddlerVisible;
    }

    /// <summary>
    /// Restarts the effect cooldown that DetectMouseInput counts down each frame.
    /// </summary>
    public void TazeToddler(string toddlersID)
    {
        effectCD = effectDuration;
        IMS.PlayAnimationEffect("IsTased", effectDuration, toddlersID);
    }

    /// <summary>
    /// The holder's shooting animation is cleared only when the taser's parent is tagged "Granny".
    /// </summary>
    public override void DropObject()
    {
        DisableParticle();
        ItemManagerScript player = GameManager.FindPlayerByID(PlayerHoldingThisObject);
        player.DropEquippedItem(name, PlayerHoldingThisObject, "");
        if (Tr.parent.tag == "Granny")
        {
            player.animator.SetBool("IsShooting", false);
        }
        else if (Tr.parent.tag == "Toddler")
        {
        }
    }

    /// <summary>
    /// Destruction goes through the cached manager by name, and does nothing if no manager was ever
    /// set.
    /// </summary>
    protected override void InvokeDestroy()
    {
        if (IMS != null)
        {
            IMS.DestroyObject(name);
        }
    }
}
