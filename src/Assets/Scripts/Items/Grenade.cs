/*
 * Makes a thrown object explode on its first collision after the throw. It listens to
 * ThrowableObject's thrown event, records the thrower and arms itself. The explosion finds ragdoll
 * hips in a sphere, knocks each player back once and damages grannies on the server only. It then
 * shows the detached effect and destroys the grenade after one second.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grenade : MonoBehaviour
{
    ThrowableObject throwableObject;
    bool canExplode;
    public float damage;
    public float radius;
    public float explosionForce;
    public LayerMask explosionLayerMask;
    public GameObject particleEffectHolder;
    string playerThatThrewUs;

    void Start()
    {
        throwableObject = GetComponent<ThrowableObject>();
        // Requires a ThrowableObject on the same object. Collisions before the first throw do
        // nothing because canExplode stays false.
        throwableObject.OnThrownEvent.AddListener(OnThrown);

    }

    void OnThrown()
    {
        playerThatThrewUs = throwableObject.lastKnownPlayerID;
        canExplode = true;
        foreach (KeyValuePair<string, ItemManagerScript> entry in GameManager.playersList)
        {
            entry.Value.GetComponent<LimbDetection>().limbCheckCD = 5;
        }
    }

    void OnCollisionEnter(Collision coll)
    {
        if (canExplode)
        {
            Explode();
        }
    }

    void Explode()
    {
        // Disarmed first, so collisions during the one-second delay do not trigger another
        // explosion.
        canExplode = false;

        Collider[] _colliders = Physics.OverlapSphere(transform.position, radius, explosionLayerMask, QueryTriggerInteraction.Ignore);

        Vector3 _explosionDir;
        // Handle character hurting code. Look through all explosion colliders. If you find a hips, you know its a playerheart you can hurt
        List<string> _playersDamaged = new List<string>();
        for (int i = 0; i < _colliders.Length; i++)
        {
            if (_colliders[i].name == "hips")
            {
                // Grab ragdolls hips transform from the collider we found
                Transform _ragdollHips = _colliders[i].transform;

                // Grab the iteminamanger script and PM muscle script to move the granny and make ragdoll fall
                ItemManagerScript _playerHit = GameManager.GetPlayerFromPMCollider(_colliders[i]).GetComponent<ItemManagerScript>();
                // Several hips colliders of one player can fall in range. The name list makes sure
                // each player is hurt and pushed only once.
                if (!_playersDamaged.Contains(_playerHit.name))
                {
                    _playersDamaged.Add(_playerHit.name);
                    _playerHit.GetComponent<AudioController>().PlayTakeDamageAudioClip();
                    _playerHit.Puppet.GetComponent<RootMotion.Dynamics.BehaviourPuppet>().SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
                    _explosionDir = _ragdollHips.position - transform.position;
                    // Example: with explosionForce 20, the hips get 20 units of velocity away from
                    // the blast plus 50 upward.
                    _playerHit.HipRagdoll.transform.GetComponent<Rigidbody>().velocity = (_explosionDir.normalized * explosionForce) + new Vector3(0, 50, 0);


                    if (_playerHit.tag == "Granny")
                    {
                        if (throwableObject.isServer)
                        {
                            _playerHit.PTC.DealDamageToGranny(_playerHit.name, damage, name, playerThatThrewUs);
                        }
                    }
                }
            }
        }

        RemoveExplosionParticle();
        Destroy(gameObject, 1);
    }

    void RemoveExplosionParticle()
    {
        particleEffectHolder.gameObject.SetActive(true);
        // Detached so the effect and its sound survive the grenade's destruction.
        particleEffectHolder.transform.SetParent(null);
        particleEffectHolder.GetComponent<AudioSource>().Play();
    }
}
