/*
 * On its first collision with an object tagged "Granny", this object sprays blood particles and
 * plays a random impact clip. If it has a "Knife" child, it also stops its physics and sticks to
 * the transform it hit. Start caches the AudioSource that playback needs.
 */
using UnityEngine;

public class StartMenuAudioController : MonoBehaviour {

    public AudioClip[] impactClips;

    private AudioSource source;

    /// <summary>
    /// Set on the first Granny hit and never cleared, so later collisions do nothing.
    /// </summary>
    private bool hasPlayedAudio;

    // Use this for initialization
    void Start () {
        source = GetComponent<AudioSource>();
	}

    void OnCollisionEnter(Collision coll)
    {
        if (coll.collider.tag == "Granny" && !hasPlayedAudio)
        {
            hasPlayedAudio = true;
            BloodEffect();
            PlayAudioClip();
            if(transform.Find("Knife") != null)
            {
                SetKnifeRotationAnParent(coll.transform);
            }
        }
    }

    void BloodEffect()
    {
        Transform blood = transform.Find("BloodSpray");
        blood.transform.localEulerAngles = GetComponent<Rigidbody>().velocity;
        blood.GetComponent<ParticleSystem>().Emit(5);
    }

    public void PlayAudioClip()
    {
        // The integer Random.Range excludes its maximum, so any index from 0 to Length-1 can be
        // picked.
        source.PlayOneShot(impactClips[Random.Range(0, impactClips.Length)], 0.4f);
    }

    void SetKnifeRotationAnParent(Transform hitLimb)
    {
        // With the collider off and the body kinematic, physics no longer moves it, so it follows
        // the hit limb as a child.
        GetComponent<BoxCollider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        transform.LookAt(hitLimb);
        transform.SetParent(hitLimb);
        transform.position = transform.parent.position;
    }
}
