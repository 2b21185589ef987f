/*
 * Runs a harpoon launcher held by a player. DetectMouseInput aims while the right mouse button is
 * held and fires on left-button release. Shoot spends ammo, launches the bolt object along the
 * camera's centre ray and drops the gun at once. When ammo is used up, the next input call resets
 * the pose, drops the gun after 0.2 s and destroys it after 1 s. A Toddler's local view has the
 * light beam hidden at start.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HarpoonGun : ShootableObject
{
    public GameObject harpoonBolt;
    protected override void AfterStart()
    {
        ammo = maxAmmo;
        DisableItemBeamForCertainCharacters("Toddler");
    }
    public override void RegisterObject()
    {
        string myID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterItem(myID, GetComponent<IHoldable>());
    }
    protected override void UnRegisterObject()
    {
        GameManager.UnRegisterItem(name);
    }
    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        if (_IMS == null)
            return;

        if (IMS != _IMS)
            IMS = _IMS;

        // The cooldown ticks down by frame time on each call; AimHarpoon fires only once it is
        // zero or below.
        effectCD -= Time.deltaTime;

        if (ammo <= 0)
        {
            ResetObject();
            // The IsInvoking guard schedules drop and destroy only once across repeated calls;
            // CancelInvoke first clears any other pending invoked call on this behaviour.
            if (!IsInvoking("InvokeDestroy"))
            {
                CancelInvoke();
                Invoke("DropObject", 0.2f);
                Invoke("InvokeDestroy", 1f);
            }
        }
        else
        {
            if (CheckIfShootingRequirementsAreMet())
            {
                if (Input.GetMouseButton(1))
                {
                    AimHarpoon();
                    IMS.ApplyTurnRotation(0.3f);
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    ResetObject();
                }
            }
        }
    }
    public override void ResetObject()
    {
        IMS.animator.SetBool("IsShooting", false);
    }
    protected override bool CheckIfShootingRequirementsAreMet()
    {
        // Aiming needs the holder standing and grounded; otherwise the shooting animation is
        // switched off on each call.
        if (!IMS.isStanding || !IMS.characterController.m_IsGrounded)
        {
            ResetObject();
            return false;
        }

        return true;
    }

    protected void AimHarpoon()
    {
        IMS.animator.SetBool("IsShooting", true);
        if (Input.GetMouseButtonUp(0) && effectCD <= 0 && ammo > 0)
        {
            Shoot();
        }
    }
    protected override void UpdateAmmoUI()
    {
    }
    protected override void DisableParticle()
    {
    }
    public override void Shoot()
    {
        ammo -= 1;
        audioSource.clip = audioClip;
        audioSource.Play();
        audioSource.loop = false;
        ShootHarpoon();
        // The gun leaves the holder's hand after every shot.
        DropObject();
    }
    protected void ShootHarpoon()
    {
        harpoonBolt.transform.SetParent(null);
        foreach (BoxCollider c in harpoonBolt.GetComponents<BoxCollider>())
        {
            c.enabled = true;
        }
        Ray ray = IMS.cam.ViewportPointToRay(new Vector3(.5f, .5f, 0));
        RaycastHit[] hits = Physics.RaycastAll(ray);
        // RaycastAll returns hits in no fixed order, so they are sorted nearest first and both
        // loops below take the closest match.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        for (int i = 0; i < hits.Length; i++)
        {
            string hitTag = hits[i].collider.tag;
            // Picks the nearest hit on the opposing character type and records the player closest
            // to that point as the bolt's target.
            if ((hitTag == "Toddler" && IMS.tag == "Granny") || (hitTag == "Granny" && IMS.tag == "Toddler"))
            {
                harpoonBolt.transform.LookAt(hits[i].point);
                harpoonBolt.GetComponent<HarpoonBolt>().playerToHit = GameManager.FindClosestPlayerByTag(hits[i].point, hitTag).name;
                break;
            }
        }
        for (int i = 0; i < hits.Length; i++)
        {
            // The bolt only flies when the ray meets Grass, whose point becomes its destination;
            // without such a hit it stays detached where it is.
            if (hits[i].collider.tag == "Grass")
            {
                harpoonBolt.GetComponent<HarpoonBolt>().barrelPosition = transform.position;
                harpoonBolt.GetComponent<HarpoonBolt>().hitPoint = hits[i].point;
                harpoonBolt.GetComponent<HarpoonBolt>().ShootBolt();
                harpoonBolt.transform.LookAt(hits[i].point);
                break;
            }
        }
    }
    public override void DropObject()
    {
        // Granny and Toddler holders are each found by the holder name and drop the gun through
        // their own item manager; only Granny also has IsShooting turned off.
        if (Tr.parent.tag == "Granny")
        {
            ItemManagerScript grannyIMS = GameManager.FindPlayerByID(PlayerHoldingThisObject).GetComponent<ItemManagerScript>();
            grannyIMS.DropEquippedItem(this.name, grannyIMS.name, "");
            grannyIMS.animator.SetBool("IsShooting", false);
        }
        else if (Tr.parent.tag == "Toddler")
        {
            ItemManagerScript toddlerIMS = GameManager.FindPlayerByID(PlayerHoldingThisObject).GetComponent<ItemManagerScript>();
            toddlerIMS.DropEquippedItem(this.name, toddlerIMS.name, "");
        }
    }
    protected override void InvokeDestroy()
    {
        if (IMS != null)
        {
            IMS.DestroyObject(this.name);

        }
    }
}
