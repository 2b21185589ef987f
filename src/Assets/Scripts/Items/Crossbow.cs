/*
 * Handles a crossbow held by a player. Each frame DetectMouseInput checks the shooting
 * requirements, aims while the aim key is held, and fires one bolt when the throw key is released
 * if the crossbow is loaded. Shoot raycasts from the centre of the holder's camera to pick a
 * direction and hands the force to the player's PTC. LooseArrow spawns the bolt, keeps it from
 * hitting the shooter and plays the shot sound. A single loaded flag allows one shot per reload,
 * and a hint under the level Canvas prompts the player to reload until they do.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Crossbow : ShootableObject
{
    public AudioClip reloadClip;
    public GameObject boltPrefab;
    public Transform fireTransform;
    public float boltSpeed;

    /// <summary>
    /// Allows one bolt per load. A shot in AimCrossbow clears it and ReloadCrossbow sets it again.
    /// </summary>
    bool isloaded = true;

    bool haveWeReloadedYet;
    /// <summary>
    /// Setting this, whether to true or false, also hides the first child of the level Canvas,
    /// which is the reload hint text that ShowPlayerHowToReload shows.
    /// </summary>
    public bool HaveWeReloadedYet
    {
        get
        {
            return haveWeReloadedYet;
        }
        set
        {
            haveWeReloadedYet = value;
            Text _text = LevelManager.instance.transform.Find("Canvas").GetChild(0).GetComponent<Text>();
            _text.gameObject.SetActive(false);
        }
    }

    protected override void AfterStart()
    {
        ammo = maxAmmo;
        // Hides the item beam for "Granny" players, who are refused in CanPlayerPickUpThisObject.
        DisableItemBeamForCertainCharacters("Granny");
    }

    public override void RegisterObject()
    {
        string _itemID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterItem(_itemID, GetComponent<IHoldable>());
    }

    void ShowPlayerHowToReload()
    {
        if (!haveWeReloadedYet)
        {
            Text _text = LevelManager.instance.transform.Find("Canvas").GetChild(0).GetComponent<Text>();
            _text.gameObject.SetActive(true);
            _text.text = "Press " + KeyBindings.ReloadKey.ToString() + " to reload";
        }
    }

    public override bool CanPlayerPickUpThisObject(string playerID)
    {
        ItemManagerScript _characterTryingToPickUp = GameManager.FindPlayerByID(playerID);

        if (_characterTryingToPickUp.tag == "Granny")
            return false;

        else
            return true;
    }

    public override void DetectMouseInput(ItemManagerScript _IMS)
    {
        if (_IMS == null)
            return;

        // Caches the holder so the aiming, shooting and reload methods can use IMS.
        if (IMS != _IMS)
            IMS = _IMS;

        effectCD -= Time.deltaTime;

        // If all required things for us to shoot are met, start aiming/shooting
        if (CheckIfShootingRequirementsAreMet())
        {
            if (Input.GetKey(KeyBindings.AimWeaponKey))
            {
                AimCrossbow();

                // Turn our player bit towards where we're aiming
                IMS.ApplyTurnRotation(0.0f);
            }
            else if (Input.GetKeyUp(KeyBindings.AimWeaponKey))
            {
                ResetObject();
            }
        }

        // Reloading is checked even when the shooting requirements fail, but only after a shot has
        // cleared isloaded.
        if (!isloaded && Input.GetKeyUp(KeyBindings.ReloadKey))
        {
            ReloadCrossbow();
        }
    }

    protected override bool CheckIfShootingRequirementsAreMet()
    {
        // Fails when the holder is not standing, when they are airborne with ammo left, or when
        // the Reload bool is set or the reload animation is playing. Each failure also clears
        // IsShooting through ResetObject.
        if (!IMS.isStanding || (!IMS.characterController.m_IsGrounded && ammo > 0 || (IMS.animator.GetBool("Reload") || IMS.animator.GetCurrentAnimatorStateInfo(0).IsName("CrossbowReloadAnim"))))
        {
            ResetObject();
            return false;
        }
        return true;
    }

    void ReloadCrossbow()
    {
        IMS.animator.SetBool("Reload", true);
        IMS.animator.SetBool("IsShooting", false);
        isloaded = true;

        HaveWeReloadedYet = true;

        // Cancelling first keeps repeated reload presses from stacking callbacks. The Reload bool
        // is pulsed for 0.2 s and the sound follows at 0.7 s.
        CancelInvoke("ResetReloadBool");
        Invoke("ResetReloadBool", 0.2f);

        CancelInvoke("PlayReloadAudioClip");
        Invoke("PlayReloadAudioClip", 0.7f);
    }

    void PlayReloadAudioClip()
    {
        // Check again to see if toddler is out of bounds. Fixes a bug that the reload swing happens after toddler is outofbounds
        if (IMS != null)
        {
            ResetReloadBool();
        }

        AudioSource.PlayOneShot(reloadClip);
    }

    void ResetReloadBool()
    {
        IMS.animator.SetBool("Reload", false);
    }


    protected void AimCrossbow()
    {
        IMS.animator.SetBool("IsShooting", true);

        // Fires on key release rather than while held, so one press shoots at most once.
        if (Input.GetKeyUp(KeyBindings.ThrowKey))
        {
            if (!isloaded)
            {
                if (!isloaded)
                {
                    // Writes the field rather than the property, so the hint is shown without the
                    // setter hiding it again.
                    haveWeReloadedYet = false;
                    ShowPlayerHowToReload();
                }
            }
            else
            {
                isloaded = false;
                Shoot();
                // After a shot, haveWeReloadedYet decides whether the hint appears. It stays false
                // until the player first reloads through the HaveWeReloadedYet setter.
                ShowPlayerHowToReload();
            }
        }
    }

    public override void Shoot()
    {
        Ray _ray = IMS.cam.ViewportPointToRay(new Vector3(.5f, .5f, 0));
        RaycastHit[] _raycastHits = Physics.RaycastAll(_ray);
        // RaycastAll returns hits in no set order. Sorting them nearest first lets the loop take
        // the first usable hit.
        System.Array.Sort(_raycastHits, (a, b) => a.distance.CompareTo(b.distance));

        Vector3 _dir = Vector3.zero;
        float _minDist = 10000000;

        if (_raycastHits.Length == 0)
        {
            _dir = IMS.cam.transform.forward * boltSpeed;
        }
        else
        {
            // The first enemy-team hit wins. The crossbow's own collider and teammates are
            // skipped, and any other hit whose tag differs from this crossbow's and whose name
            // differs from Tr's is taken, which the sort and break make the nearest such hit. If
            // every hit is skipped, _dir stays zero and the force sent is zero.
            foreach (RaycastHit hit in _raycastHits)
            {
                // Fix direct hitting your own dude. Shooting your own team = nope
                if (hit.collider.tag == "Granny" && IMS.tag == "Toddler" || hit.collider.tag == "Toddler" && IMS.tag == "Granny")
                {
                    _dir = hit.point - fireTransform.position;
                    break;
                }
                else
                {
                    if (hit.collider == GetComponent<Collider>())
                    {
                        continue;
                    }
                    else if (IMS.tag == "Toddler" && hit.collider.tag == "Toddler" || IMS.tag == "Granny" && hit.collider.tag == "Granny")
                    {
                        continue;
                    }
                    float dist = Vector3.Distance(hit.point, fireTransform.position);

                    if (dist < _minDist)
                    {
                        if (hit.transform.tag != tag && hit.collider.name != Tr.name)
                        {
                            _dir = hit.point - fireTransform.position;
                            _minDist = dist;
                            break;
                        }
                    }
                }
            }
        }

        // With no hits, _dir is already camera forward times boltSpeed. Normalizing removes that
        // scale, so the result is still forward times boltSpeed.
        Vector3 _shootingForce = _dir.normalized * boltSpeed;
        IMS.PTC.ShootCrossbowBolt(IMS.name, name, _shootingForce);
    }


    public void LooseArrow(string playerID, Vector3 dir)
    {
        GameObject _bolt = Instantiate(boltPrefab, fireTransform.position, Quaternion.LookRotation(dir));
        Collider _myCol = GetComponent<Collider>();
        Collider _boltCol = _bolt.GetComponent<Collider>();
        ItemManagerScript _player = GameManager.FindPlayerByID(playerID);

        // Ignores collisions between the bolt and every ragdoll muscle, the crossbow and the
        // player's collider, so the bolt does not hit its shooter when it spawns.
        foreach (RootMotion.Dynamics.Muscle m in _player.PM.muscles)
        {
            Physics.IgnoreCollision(_boltCol, m.transform.GetComponent<Collider>());
        }

        Physics.IgnoreCollision(_boltCol, _myCol);
        Physics.IgnoreCollision(_boltCol, _player.GetComponent<Collider>());

        _bolt.GetComponent<BoltStickScript>().OnShot(dir, _player.name);
        AudioSource.PlayOneShot(audioClip);
    }

    public override void ResetObject()
    {
        IMS.animator.SetBool("IsShooting", false);
    }

    public override void DropObject()
    {
        // Tells the closest player with the parent's tag to drop this item, and for a Granny also
        // clears IsShooting. The crossbow is then unparented, made physical and network-synced
        // again, whether or not it had a parent.
        if (Tr.parent != null)
        {
            if (Tr.parent.tag == "Granny")
            {
                ItemManagerScript _closestGranny = GameManager.FindClosestPlayerByTag(transform.position, "Granny");
                _closestGranny.DropEquippedItem(transform.name, _closestGranny.name, "");
                _closestGranny.animator.SetBool("IsShooting", false);
            }
            else if (Tr.parent.tag == "Toddler")
            {
                ItemManagerScript _closestToddler = GameManager.FindClosestPlayerByTag(transform.position, "Toddler");
                _closestToddler.DropEquippedItem(transform.name, _closestToddler.name, "");
            }
        }

        Tr.SetParent(null);
        rb.isKinematic = false;
        NetTr.enabled = true;
    }

    private void UNetVersion()
    {
    }
}
