/*
 * Component holding a sling's ammo prefab, fire point, blood effect and a settable Transform. Both
 * player-tag methods do nothing.
 */
using UnityEngine;

public class Sling : MonoBehaviour
{
    public Transform Tr { get; set; }

    public GameObject ammoPrefab;
    public Transform fireTransform;
    public GameObject bloodParticleEffect;

    public void PickUpObject(string playerTag)
    {

    }

    public void SetPositionAndRotation(string playerTag)
    {
       
    }
}
