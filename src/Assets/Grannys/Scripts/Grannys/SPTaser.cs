/*
 * A single-use taser that either a player or the AI can fire. In player mode, holding the right
 * mouse button aims and releasing the left button fires. The shot raycasts from the camera centre,
 * and a hit on a "Toddler" collider triggers the tased effect. In AI mode, AITasedToddler casts a
 * ray straight to the toddler and, on a clear line, calls AIForceShoot. Both shot paths drain the
 * ammo and schedule the particle off, then the drop, then the object's destruction.
 */
using UnityEngine;

public class SPTaser : SPShootableObject
{
    /// <summary>
    /// Ensures the empty-ammo drop and destroy are scheduled once, not on every frame.
    /// </summary>
    private bool delayLastShot;

    public override void DetectMouseInput()
    {
        // The holder's SPIMS is fetched lazily; on that frame no timers or input are processed.
        if (IMS == null)
        {
            IMS = GetIMSFromParent();
        }
        else
        {
            // Both timers fall by frame time and are only compared against zero elsewhere:
            // AIDelayShot gates AI shots and effectCD gates player shots.
            AIDelayShot -= Time.deltaTime;
            effectCD -= Time.deltaTime;

            if (ammo <= 0)
            {
                if (!delayLastShot)
                {
                    // CancelInvoke by name comes first, so a drop or destroy already queued by a
                    // shot is replaced rather than run twice.
                    delayLastShot = true;
                    CancelInvoke("DropObject");
                    CancelInvoke("InvokeDestroy");
                    Invoke("DropObject", 1.0f);
                    Invoke("InvokeDestroy", 1.1f);
                }
                return;
            }

            // Player input is only read when the holder is tagged "Toddler" and has disableOnStart
            // set.
            if (IMS.disableOnStart && IMS.tag == "Toddler")
            {
                if (CheckIfShootingRequirementsAreMet())
                {
                    // Aiming holds IsShooting on and turns the holder with a factor of 0.3;
                    // releasing the right button clears it.
                    if (Input.GetMouseButton(1))
                    {
                        AimTazer();

                        IMS.ApplyTurnRotation(0.3f);
                    }
                    else if (Input.GetMouseButtonUp(1))
                        ResetObject();

                }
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
        // Aiming while not standing or not grounded immediately cancels the shooting pose and
        // particle.
        if (!IMS.isStanding || !IMS.characterController.m_IsGrounded)
        {
            ResetObject();
            return false;
        }
        else
            return true;
    }

    public void AimTazer()
    {
        UpdateAmmoUI();

        IMS.animator.SetBool("IsShooting", true);

        // Firing needs the left button released during the same frame as aiming, an expired
        // effectCD and ammo left.
        if (IMS.disableOnStart && IMS.tag == "Toddler" && Input.GetMouseButtonUp(0) && effectCD <= 0 && ammo > 0)
        {
            Shoot();
        }
    }

    public bool AITasedToddler()
    {
        bool tased = false;

        // The AI check passes if either standing or grounded, unlike the player check, which needs
        // both.
        if ((IMS.isStanding || IMS.characterController.m_IsGrounded) && ammo > 0)
        {
            UpdateAmmoUI();

            IMS.animator.SetBool("IsShooting", true);

            if (AIDelayShot < 0f)
            {
                Vector3 aimDirOff = SPGameManager.FindPlayerWithTag("Toddler").transform.position - transform.position;

                RaycastHit hit;
                // Cast from the taser itself toward the toddler, ignoring triggers and limited to
                // 100 units, so only an unobstructed toddler counts.
                if (Physics.Raycast(transform.position, aimDirOff, out hit, 100f, -1, QueryTriggerInteraction.Ignore))
                {
                    if (hit.collider.tag == "Toddler")
                    {
                        tased = true;
                        // Sets a 9-second wait, counted down in DetectMouseInput, before the AI
                        // may try again.
                        AIDelayShot = 9;
                        AIForceShoot();
                    }
                }
            }
        }
        return tased;
    }

    public void AIForceShoot()
    {
        // Subtracting 999 empties any ammo count up to 999 in one shot.
        ammo -= 999;

        CheckIfAudioIsPlaying();

        IMS.IsParticleActive(true, Tr.name);
        EnableParticle();

        // CancelInvoke with no name clears every pending invoke on this component before the new
        // chain is queued; doing it after would cancel the new ones.
        CancelInvoke();
        Invoke("DisableParticle", 0.5f);
        Invoke("DropObject", 1.0f);
        Invoke("InvokeDestroy", 1.1f);

        RaycastHit[] hitObjects = Physics.RaycastAll(IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f)));
        // RaycastAll returns hits in no set order, so they are sorted nearest-first to aim at the
        // closest non-"Granny" surface.
        System.Array.Sort(hitObjects, (a, b) => a.distance.CompareTo(b.distance));

        for (int i = 0; i < hitObjects.Length; i++)
        {
            if (hitObjects[i].collider.tag != "Granny")
            {
                particle.transform.LookAt(hitObjects[i].point);
                break;
            }
        }

        Transform target = SPGameManager.FindPlayerWithTag("Toddler").transform; // We want the direction that is to the toddler
        Vector3 aimDirOff = target.position - transform.position;

        RaycastHit hit;
        if (Physics.Raycast(transform.position, aimDirOff, out hit, 100f, -1, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == "Toddler")
            {
                // A direct line to the toddler overrides the camera-based aim so the particle
                // points at the target.
                particle.transform.LookAt(target.transform);
                IMS.IsParticleActive(true, Tr.name);
                EnableParticle();
                TazeToddler();
            }
        }
    }

    public override void Shoot()
    {
        ammo -= 999;

        // The hit check runs before the particle is enabled, so the particle is already aimed when
        // it appears.
        CheckIfWeHitToddler();

        CheckIfAudioIsPlaying();

        IMS.IsParticleActive(true, Tr.name);
        EnableParticle();

        CancelInvoke();
        Invoke("DisableParticle", 0.5f);
        Invoke("DropObject", 1.0f);
        Invoke("InvokeDestroy", 1.1f);
    }

    public override void CheckIfAudioIsPlaying()
    {
        // Plays the clip only while the particle is visible and nothing is already playing, so
        // repeated calls don't restart it.
        if (particle.gameObject.activeInHierarchy && !audioSource.isPlaying)
        {
            audioSource.clip = audioClip;
            audioSource.Play();
        }
    }

    protected void CheckIfWeHitToddler()
    {
        Ray ray = IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

        RaycastHit[] hitObjects = Physics.RaycastAll(ray);
        System.Array.Sort(hitObjects, (a, b) => a.distance.CompareTo(b.distance));

        for (int i = 0; i < hitObjects.Length; i++)
        {
            if (hitObjects[i].collider.tag != "Granny")
            {
                particle.transform.LookAt(hitObjects[i].point);
                break;
            }
        }

        RaycastHit hit;
        // The actual hit test uses the nearest non-trigger collider within 100 units; a closer
        // object blocks the toddler even though the particle aim above skips "Granny" colliders.
        if (Physics.Raycast(ray, out hit, 100f, -1, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.tag == "Toddler")
            {
                TazeToddler();
            }
        }
    }

    public void TazeToddler()
    {
        // Looks up the player by the tag of the taser's parent, that is, whoever holds it.
        SPIMS player = SPGameManager.FindPlayerWithTag(Tr.parent.tag).GetComponent<SPIMS>();

        // effectCD takes the same 15 as the effect duration, so the player fire path stays blocked
        // until it counts down.
        effectDuration = 15;
        effectCD = effectDuration;
        player.PlayAnimationEffect("IsTased", effectDuration, "Toddler");
    }

    public override void DropObject()
    {
        DisableParticle();

        // With no parent, only the particle is switched off; otherwise the holder drops the item,
        // and a "Granny" holder also leaves the shooting pose.
        if (Tr.parent != null)
        {
            if (Tr.parent.tag == "Granny")
            {
                SPIMS player = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
                player.DropEquippedItem(this.name, "Granny", "");
                player.animator.SetBool("IsShooting", false);
            }
            else if (Tr.parent.tag == "Toddler")
                SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>().DropEquippedItem(this.name, "Toddler", "");
        }
    }

    protected override void InvokeDestroy()
    {
        Destroy(gameObject);
    }
}
