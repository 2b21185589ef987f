/*
 * Handles a bolt once OnShot has launched it, reacting only to its first collision. It plays a
 * sound chosen by the hit object's tag. It then either freezes on scenery or, on a player body
 * part, attaches itself to the matching animated bone after a short delay. Damage to a "Granny"
 * target is dealt only when the local player is the server.
 */
using UnityEngine;
using RootMotion.Dynamics;
using UnityEngine.Networking;

public class BoltStickScript : MonoBehaviour
{
    public string playerWhoShotUs;
    public float damage;
    /// <summary>
    /// Set by OnShot and cleared on the first collision, so any later contacts are ignored.
    /// </summary>
    bool isShot;
    Rigidbody rb;
    Collider thisCollider;
    Collider colliderWeHit;
    Transform tr;
    Transform targetToStickInto;
    float stickDist;
    /// <summary>
    /// When the bolt is farther than this from the bone at stick time, it snaps onto the bone's
    /// origin.
    /// </summary>
    public float maxStickDist;


    public AudioClip[] fleshImpact;
    public AudioClip[] woodImpact;
    public AudioClip[] dirtImpact;
    public AudioClip[] rockImpact;
    AudioSource audioSource = null;

    /// <summary>
    /// Fetched on first use and cached afterwards.
    /// </summary>
    Rigidbody RB
    {
        get
        {
            if(rb == null)
            {
                rb = GetComponent<Rigidbody>();
            }
            return rb;
        }
    }

    AudioSource _AudioSource
    {
        get
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            return audioSource;
        }
    }


    private void Awake()
    {
        tr = GetComponent<Transform>();
        thisCollider = GetComponent<Collider>();
    }

    public void OnShot(Vector3 dir, string _playerWhoShotUs)
    {
        isShot = true;
        RB.velocity = dir;
        playerWhoShotUs = _playerWhoShotUs;
    }





    void OnCollisionEnter(Collision collision)
    {
        if (!isShot) return;

        isShot = false;




        string hitTag = collision.transform.tag;



        PlayImpactClip(hitTag);








        // Hitting another bolt also falls to the else branch; there GetPlayerFromPMCollider
        // decides whether anything happens.
        if (hitTag != "Toddler" && hitTag != "Granny" && collision.transform.GetComponent<BoltStickScript>() == null)
        {
            RB.isKinematic = true;
            gameObject.layer = 4; //Put the bolt on the "Water Layer"
        }
        else
        {
            ItemManagerScript IMS = GameManager.GetPlayerFromPMCollider(collision.collider);



            if (IMS != null) //We have collided with a player, not a prop.
            {
                foreach (Muscle M in IMS.PM.muscles)
                {
                    // Each match cancels any pending DelayStick before scheduling a new one, so
                    // only one call runs.
                    if (M.name == collision.transform.name)
                    {
                        colliderWeHit = collision.collider;
                        targetToStickInto = M.target;
                        CancelInvoke("DelayStick");
                        // Sticking is deferred by a tiny Invoke delay rather than done inside the
                        // collision callback.
                        Invoke("DelayStick", 0.001f);
                    }
                }

                if (IMS.tag == "Granny")
                {
                    // Damage is applied only on the server, so clients do not each deal it.
                    if(GameManager.FindLocalPlayer().isServer)
                    {
                        GameManager.FindPlayerByID(IMS.name).PTC.DealDamageToGranny(IMS.name, damage, gameObject.name, playerWhoShotUs);
                    }
                }
            }
        }
    }

    void DelayStick()
    {
        RB.isKinematic = true;
        thisCollider.enabled = false;

        // Measured in world space before parenting. With maxStickDist 0.5, a distance of 0.8 snaps
        // the bolt to the bone's origin; 0.3 keeps the hit point, now relative to the bone.
        stickDist = Vector3.Distance(tr.position, targetToStickInto.position);
        transform.SetParent(targetToStickInto);
        
        if(stickDist > maxStickDist)
        {
            tr.localPosition = Vector3.zero;
        }

    }

    public void PlayImpactClip(string hitTag)
    {
        if (hitTag == "Granny" || hitTag == "Toddler")
        {
            // The integer Random.Range excludes its upper bound, so the index stays within the
            // array.
            _AudioSource.clip = fleshImpact[Random.Range(0, fleshImpact.Length)];
        }
        else if (hitTag == "Wood" || hitTag == "Door")
        {
            _AudioSource.clip = woodImpact[Random.Range(0, woodImpact.Length)];
        }
        else if (hitTag == "Grass")
        {
            _AudioSource.clip = dirtImpact[Random.Range(0, dirtImpact.Length)];
        }
        else
        {
            // Any tag not listed above uses the rock sounds.
            _AudioSource.clip = rockImpact[Random.Range(0, rockImpact.Length)];
        }

        _AudioSource.Play();
    }

}
