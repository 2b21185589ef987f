/*
 * Receives particle collisions from the extinguisher spray and puts out any object tagged "Fire"
 * on layer 19.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FireExtinguisherCollision : MonoBehaviour
{
    public ParticleSystem particleLauncher;
    List<ParticleCollisionEvent> collisionEvents;

    void Start()
    {
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    public void OnParticleCollision(GameObject other)
    {
        if (other.layer == 19)
        {
            // Fills the reused list with this object's events. DestroyFire is called once for each
            // event reported, so it can run several times for one hit object.
            int _numCollisionEvents = particleLauncher.GetCollisionEvents(other, collisionEvents);
            for (int i = 0; i < _numCollisionEvents; i++)
            {
                if (other.tag == "Fire")
                {
                    other.GetComponent<FireConsequence>().DestroyFire();
                }
            }
        }
    }
}
