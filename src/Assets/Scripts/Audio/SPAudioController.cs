/*
 * Plays a character's footstep and damage sounds and relays the shooting animation event. Step
 * asks GetAudio for a clip chosen by the tag of the ground under the character, then plays it
 * once. PlayTakeDamageAudioClip plays a random damage clip at most once per 2 seconds.
 * AnimationShootingEvent forwards to the shootable object in the SPIMS throwing hand, or clears
 * the animator's IsShooting flag. Start must run first, since it caches the SPIMS and transform
 * these use.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class SPAudioController : MonoBehaviour
{
    public AudioSource audioSource;

    public AudioClip[] woodSteps;

    public AudioClip[] grassSteps;

    public AudioClip[] concreteSteps;

    public AudioClip[] carpetSteps;

    public AudioClip[] damageClips;

    public AudioClip tasedAudioClip;
    public AudioClip fireSoundClip;
    Transform tr;
    public LayerMask hitLayer;

    string groundTag;
    SPIMS IMS;

    bool isAudioOnCD;
    bool audioEffectCD;
    void Start()
    {
        IMS = GetComponent<SPIMS>();
        tr = transform;
    }

    public void Step()
    {
        AudioClip clip = GetAudio();
        if (clip != null)
            audioSource.PlayOneShot(clip, audioSource.volume);

    }
    public void AnimationShootingEvent()
    {
        if(IMS.throwingHand.childCount > 0)
        {
            if(IMS.throwingHand.GetComponentInChildren<SPShootableObject>() != null)
            {
                // Only the first child's component is called, so the shootable object is expected
                // at child index 0.
                IMS.throwingHand.GetChild(0).GetComponent<SPShootableObject>().CheckIfAudioIsPlaying();
            }
            else
            {
                IMS.animator.SetBool("IsShooting", false);
            }
        }
    }

    public AudioClip GetAudio()
    {
        // Volume is reset to 1 on every call so the 0.5 set for concrete does not carry over to
        // other surfaces.
        audioSource.volume = 1;
        RaycastHit hit;

        // Casts straight down from half a unit above the origin against hitLayer; on a miss,
        // groundTag keeps the previous tag, so the last surface's sound is reused. Each step array
        // must be non-empty for its tag, since Random.Range(0, 0) gives index 0. Unknown tags
        // return null, and Step then plays nothing.
        if (Physics.Raycast(tr.position + new Vector3(0, .5f, 0), -Vector3.up, out hit, Mathf.Infinity, hitLayer))
        {
            groundTag = hit.collider.tag.ToLower();
        }

        if (groundTag == "wood")
        {
            return woodSteps[Random.Range(0, woodSteps.Length)];
        }


        if (groundTag == "grass")
        {
            return grassSteps[Random.Range(0, grassSteps.Length)];
        }

        if (groundTag == "carpet")
        {
            return carpetSteps[Random.Range(0, carpetSteps.Length)];
        }


        if (groundTag == "concrete")
        {
            audioSource.volume = 0.5f;
            return concreteSteps[Random.Range(0, concreteSteps.Length)];
        }
        return null;
    }

    

    #region Damage
    public void PlayTakeDamageAudioClip()
    {
        if(isAudioOnCD == false)
        {
            isAudioOnCD = true;

            int rand = UnityEngine.Random.Range(0, damageClips.Length);

            audioSource.PlayOneShot(damageClips[rand], 1);

            // CancelInvoke() with no argument cancels every pending Invoke on this component
            // before the 2-second cooldown reset is scheduled.
            CancelInvoke();
            Invoke("AudioCD", 2);
        }
    }

    void AudioCD()
    {
        isAudioOnCD = false;
    }
    #endregion

}
