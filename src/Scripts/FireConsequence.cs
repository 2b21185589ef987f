/*
 * Spreads a fire object to nearby flammable objects on a timer and removes it when extinguished.
 * On Start it registers with FireManager, which renames the object to its registry key, then
 * schedules SpreadFire; in multiplayer only the server schedules, and it checks again once a
 * second until the local player is known. Each SpreadFire call lights the nearest eligible
 * collider and reschedules itself until the spread cap is reached or no target is found.
 * DestroyFire unregisters by the object's name, and in single player or on the server
 * OnExtinguished restarts the timers of neighbouring fires before destroying this one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FireConsequence : NetworkBehaviour
{
    public LayerMask flammableLayer;
    public GameObject fire;
    public float minFireSpreadTimer;
    public float maxFireSpreadTimer;
    public float fireSpreadRadius;
    /// <summary>
    /// Cap on successful spreads from this fire; currentSpreadAmount counts them and is set back to
    /// zero in OnExtinguished.
    /// </summary>
    public int maxSpreadAmount;
    int currentSpreadAmount;

    #region Properties

    /// <summary>
    /// A fresh random delay on every read, between minFireSpreadTimer and maxFireSpreadTimer; with
    /// 5 and 15, each scheduling waits some value from 5 to 15 seconds.
    /// </summary>
    public float FireSpreadTimer
    {
        get
        {
            return Random.Range(minFireSpreadTimer, maxFireSpreadTimer);
        }
    }

    private ItemManagerScript localPlayer;

    /// <summary>
    /// Cached lookup; while GameManager has no local player registered it returns null and searches
    /// again on the next read.
    /// </summary>
    public ItemManagerScript LocalPlayer
    {
        get
        {
            if (localPlayer == null)
            {
                localPlayer = GameManager.FindLocalPlayer();
            }

            return localPlayer;
        }
    }

    public bool IsSinglePlayer
    {
        get
        {
            if (SPLevelManager.instance != null)
            {
                return true;
            }
            else
                return false;
        }
    }

    #endregion

    private void Start()
    {
        // Registration comes first so the object is counted and renamed to its FireManager key
        // before spreading starts.
        RegisterFire();

        OnSpawned();
    }

    private void RegisterFire()
    {
        if (!IsSinglePlayer)
        {
            string tempName = GetComponent<NetworkIdentity>().netId.ToString();
            FireManager.RegisterFire(tempName, this);
        }
        else
        {
            FireManager.RegisterFire("singlePlayer", this);
        }
    }

    private void OnSpawned()
    {
        if (IsSinglePlayer)
        {
            CancelInvoke("SpreadFire"); //Make sure to cancel all other invokes so it doesn't get out of hand quicker
            Invoke("SpreadFire", FireSpreadTimer);
        }
        else
        {
            if (LocalPlayer != null)
            {
                // Reads the field that the LocalPlayer check just filled. Clients never schedule
                // spreading; the server spawns new fires for them.
                if (localPlayer.isServer)
                {
                    CancelInvoke("SpreadFire"); //Make sure to cancel all other invokes so it doesn't get out of hand quicker
                    Invoke("SpreadFire", FireSpreadTimer);
                }
            }
            else
            {
                // No local player yet, so check again in one second; cancelling first keeps at
                // most one retry pending.
                CancelInvoke("RetryForLocalPlayer");
                Invoke("RetryForLocalPlayer", 1);
            }
        }
    }

    void RetryForLocalPlayer()
    {
        OnSpawned();
    }

    void SpreadFire()
    {
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, fireSpreadRadius, flammableLayer);

        Transform closestColl = null;
        // Starting bound: colliders 10000 or more units away are never chosen.
        float maxDistance = 10000f;
        float tempDistance = 0f;

        for (int i = 0; i < hitColliders.Length; i++)
        {
            GameObject coll = hitColliders[i].gameObject;

            // Only untagged objects without children qualify. The new fire is parented to its
            // target, which gives the target a child, so the same object is not picked twice.
            if (coll.tag == "Untagged")
            {
                if (coll.transform.childCount == 0)
                {
                    tempDistance = Vector3.Distance(transform.position, coll.transform.position);

                    if (tempDistance < maxDistance)
                    {
                        maxDistance = tempDistance;
                        closestColl = coll.transform;
                    }
                }
            }
        }

        if (closestColl != null)
        {
            GameObject tempFire = Instantiate(fire, closestColl.position, Quaternion.identity, closestColl);
            if (!IsSinglePlayer)
            {
                NetworkServer.Spawn(tempFire);
            }

            currentSpreadAmount++;

            // With maxSpreadAmount 3, this fire spreads at most three times. If no target was
            // found, the method returns without rescheduling, so spreading from this fire stops.
            if (currentSpreadAmount < maxSpreadAmount)
            {
                CancelInvoke("SpreadFire"); //Make sure to cancel all other invokes so it doesn't get out of hand quicker
                Invoke("SpreadFire", FireSpreadTimer);
            }
        }
    }

    public void DestroyFire()
    {
        if (IsSinglePlayer)
        {
            FireManager.RemoveFire(gameObject.name);
            OnExtinguished();
        }
        else
        {
            // Every peer removes the entry from its own registry, but only the server destroys the
            // object.
            FireManager.RemoveFire(gameObject.name);

            if (LocalPlayer != null)
            {
                if (LocalPlayer.isServer)
                {
                    OnExtinguished();
                }
            }
        }
    }

    void OnExtinguished()
    {
        currentSpreadAmount = 0;

        Collider[] hitColliders = Physics.OverlapSphere(transform.position, fireSpreadRadius, flammableLayer);

        for (int i = 0; i < hitColliders.Length; i++)
        {
            GameObject coll = hitColliders[i].gameObject;

            // Neighbouring fires on the flammable layer restart their timers, so each can try to
            // spread again.
            if (coll.tag == "Fire")
            {
                coll.GetComponent<FireConsequence>().ResetFire();
            }
        }

        if (IsSinglePlayer)
        {
            Destroy(gameObject);
        }
        else
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Restarts the spread timer without touching currentSpreadAmount.
    /// </summary>
    public void ResetFire()
    {
        CancelInvoke("SpreadFire"); //Make sure to cancel all other invokes so it doesn't get out of hand quicker
        Invoke("SpreadFire", FireSpreadTimer);
    }
}
