/*
 * Plays an impact sound when the item hits something hard enough. OnCollisionEnter records the
 * struck object, then CheckVelocityForImpact accepts the hit only if the item's own speed exceeds
 * 1 and no cooldown is active, and starts a half-second cooldown that ResetAudioCD clears.
 * CheckIfBreakable then lets PlayImpactAudio pick a random clip from the head, flesh or default
 * set, based on the struck object's name or tag.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemAudioController : MonoBehaviour
{

    public AudioClip[] headImpactClips;
    public AudioClip[] fleshImpactClips;
    public AudioClip[] defaultAudioClips;
    private AudioSource audioSource;
    private Rigidbody rb;
    private GameObject lastHitObject;

    bool audioOnCoolDown;

	void Start ()
    {
        audioSource = GetComponent<AudioSource>();
        rb = GetComponent<Rigidbody>();
    }

    void OnCollisionEnter(Collision coll)
    {
        lastHitObject = coll.gameObject;
        if (CheckVelocityForImpact())
        {
            CheckIfBreakable();
        }
    }

    bool CheckVelocityForImpact()
    {
        if (rb != null)
        {
            if(!audioOnCoolDown)
            if (rb.velocity.magnitude > 1)
            {
                audioOnCoolDown = true;
                // Invoke finds the method by name, so this string must match ResetAudioCD or the
                // cooldown never clears.
                Invoke("ResetAudioCD", .5f);
                return true;
            }
        }
        return false;
    }

    void ResetAudioCD()
    {
        audioOnCoolDown = false;
    }
    void PlayImpactAudio()
    {
        if (lastHitObject != null)
        {
            if (audioSource.volume == 0)
            {
                audioSource.volume = 0.5f;
            }
            if (lastHitObject.name == "head")
            {
                // Integer Random.Range excludes its upper bound, so the index stays in range, but
                // each clip array needs at least one clip.
                int rand = Random.Range(0, headImpactClips.Length);
                audioSource.PlayOneShot(headImpactClips[rand]);
            }
            else if (lastHitObject.tag == "Toddler" || lastHitObject.tag == "Granny")
            {
                int rand = Random.Range(0, fleshImpactClips.Length);
                audioSource.PlayOneShot(fleshImpactClips[rand]);
            }
            else
            {
                int rand = Random.Range(0, defaultAudioClips.Length);
                audioSource.PlayOneShot(defaultAudioClips[rand]);
            }
        }
    }

    void CheckIfBreakable()
    {
        if (GetComponent<IBreakable>() == null)
        {
            PlayImpactAudio();
        }
        else if (GetComponent<IBreakable>() != null)
        {
            // An item with an IBreakable component sounds only when that component is neither
            // breakable nor broken.
            if (!GetComponent<IBreakable>().IsBreakAble && !GetComponent<IBreakable>().IsBroken)
            {
                PlayImpactAudio();
            }
        }
    }

}
