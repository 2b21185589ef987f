/*
 * Explodes a thrown object on its first collision after the throw. Every player whose hips
 * collider lies within the radius is ragdolled and launched away, and only the granny takes
 * damage. The detached particle effect outlives the grenade, which is destroyed a second later.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;

public class SPGrenade : MonoBehaviour
{
    private SPThrowableObject throwableObject;

    public float damage;
    public float radius;
    public float explosionForce;
    public LayerMask explosionLayerMask;
    public GameObject particleEffectHolder;
    bool canExplode;

    private void Start()
    {
        throwableObject = GetComponent<SPThrowableObject>();
        throwableObject.OnThrownEvent.AddListener(OnThrown);
    }

    void OnThrown()
    {
        canExplode = true;
    }

    private void OnCollisionEnter(Collision coll)
    {
        if (canExplode)
            Explode();
    }

    private void Explode()
    {
        // Cleared at once so that collisions during the second before destruction do not explode
        // it again.
        canExplode = false;
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, explosionLayerMask, QueryTriggerInteraction.Collide);
        Vector3 explosionDir = Vector3.zero;
        List<string> playersDamaged = new List<string>();

        for (int i = 0; i < colliders.Length; i++)
        {
            // Only colliders named hips count, and the player is looked up by that collider's tag.
            // The list of names stops one player from being handled twice when several of its
            // colliders overlap.
            if (colliders[i].name == "hips")
            {
                Transform ragdollHips = colliders[i].transform;

                SPIMS playerHit = SPGameManager.FindPlayerWithTag(colliders[i].tag).GetComponent<SPIMS>();

                if (!playersDamaged.Contains(playerHit.name))
                {
                    playersDamaged.Add(playerHit.name);
                    playerHit.GetComponent<SPAudioController>().PlayTakeDamageAudioClip();

                    playerHit.Puppet.GetComponent<BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);

                    explosionDir = ragdollHips.position - transform.position;

                    // The direction from grenade to hips is normalized, scaled by explosionForce
                    // and given 50 upward. A hips offset of (3,0,4) with force 10 gives (6,50,8).
                    playerHit.hipRagdoll.GetComponent<Rigidbody>().velocity = (explosionDir.normalized * explosionForce) + new Vector3(0, 50, 0);

                    if (playerHit.tag == "Granny")
                        playerHit.GetComponent<SPHealthScript>().TakeDamage(damage, "", "");
                }
            }
        }

        RemoveExplosionParticle();
       
        Destroy(this.gameObject, 1f);
    }

    private void RemoveExplosionParticle()
    {
        particleEffectHolder.gameObject.SetActive(true);
        // Unparenting keeps the effect and its audio alive after the grenade is destroyed.
        particleEffectHolder.transform.SetParent(null);
        particleEffectHolder.GetComponent<AudioSource>().Play();
    }
}
