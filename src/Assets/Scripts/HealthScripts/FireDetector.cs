/*
 * Applies fire damage when a collider tagged "Fire" touches this object while its parent is tagged
 * "Granny", then blocks repeat hits for fireDamageDelay seconds. TakeDamage clears canTakeDamage
 * and disables the collider, and a delayed FireDamageCD restores both. In multiplayer only the
 * local player's copy stays enabled and damage goes through the parent PlayerTaskController. In
 * single player it damages the SPHealthScript of the object tagged "Granny". Health at or below
 * zero after a hit unlocks a skin.
 */
using UnityEngine;

public class FireDetector : MonoBehaviour
{
    bool canTakeDamage = true;
    AudioSource audioSource;
    public AudioClip audioClip;
    PlayerTaskController ptc;
    Collider coll;
    public float fireDamage, fireDamageDelay;
    public bool isSinglePlayer = false;

    /// <summary>
    /// Looked up among parents on first use and then cached, so later reads skip the search.
    /// </summary>
    public PlayerTaskController PTC
    {
        get
        {
            if (ptc == null)
            {
                ptc = GetComponentInParent<PlayerTaskController>();
            }
            return ptc;
        }
    }

    void Start()
    {
        if (!isSinglePlayer) {
            if (!PTC.isLocalPlayer)
            {
                this.enabled = false;
                return;
            }
        }
        coll = GetComponent<Collider>();
        audioSource = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isSinglePlayer) {
            if (!PTC.isLocalPlayer)
            {
                this.enabled = false;
                return;
            }
        }
        if (canTakeDamage)
        {
            if (other.tag == "Fire")
            {
                if (transform.parent.tag == "Granny")
                {
                    TakeDamage();
                    // Cancelling any pending reset first leaves exactly one cooldown timer, timed
                    // from this hit.
                    CancelInvoke("FireDamageCD");
                    Invoke("FireDamageCD", fireDamageDelay);
                }
            }
        }
    }

    void TakeDamage()
    {
        canTakeDamage = false;
        coll.enabled = false;
        audioSource.PlayOneShot(audioClip);
        if (!isSinglePlayer) {
            PTC.DealDamageToGranny(transform.parent.name, fireDamage, "", "");

            if (PTC.GetComponent<HealthScript>().health <= 0)
            {
                SkinEventListener.UnlockVenDollSkin();
            }
        }
        else {
            SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPHealthScript>().TakeDamage(fireDamage, "", "");

            if (SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPHealthScript>().health <= 0)
            {
                SkinEventListener.UnlockVenDollSkin();
            }
        }
    }

    void FireDamageCD()
    {
        canTakeDamage = true;
        coll.enabled = true;
    }
}
