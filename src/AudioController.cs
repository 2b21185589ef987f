/*
 * Picks and plays footstep, damage and shooting sounds for a character, through public methods
 * that other code or animation events call. Step and CreepyStep both use GetAudio, which raycasts
 * down to find the surface tag and returns a random clip from the matching array. Along the way
 * GetAudio also sets the shared AudioSource volume. CreepyStep only plays when the animator's
 * Insanity value is at least 1 and there is movement input. Damage sounds are rate-limited by a
 * flag that an Invoke clears two seconds later.
 */
using UnityEngine;
using UnityEngine.AI;
using RootMotion.Dynamics;


public class AudioController : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] woodSteps;
    public AudioClip[] grassSteps;
    public AudioClip[] concreteSteps;
    public AudioClip[] carpetSteps;
    public AudioClip[] metalSteps;
    public AudioClip[] damageClips;
    public AudioClip tasedAudioClip;
    public AudioClip fireSoundClip;

    Transform tr;
    public LayerMask hitLayer;
    string groundTag;
    ItemManagerScript IMS;

    bool isAudioOnCD;
    bool audioEffectCD;

    void Start()
    {
        IMS = GetComponent<ItemManagerScript>();
        tr = transform;
    }

    public void Step()
    {
        AudioClip clip = GetAudio();
        if (clip != null)
            audioSource.PlayOneShot(clip, audioSource.volume);
    }

    public void CreepyStep()
    {
        // Below 1, creepy steps stay silent; for example, an Insanity of 0.9 returns here.
        if (IMS.animator.GetFloat("Insanity") < 1f)
        {
            return;
        }

        float v = Input.GetAxis("Vertical");
        float h = Input.GetAxis("Horizontal");

        if (v == 0 && h == 0)
            return;

        AudioClip clip = GetAudio();
        if (clip != null)
            audioSource.PlayOneShot(clip, audioSource.volume);
    }

    public void AnimationShootingEvent()
    {
        if (IMS.throwingHand.childCount > 0)
        {
            if (IMS.throwingHand.GetComponentInChildren<ShootableObject>() != null)
            {
                // The first child's ShootableObject decides about its own audio; with no
                // ShootableObject in the hand, the shooting flag is cleared instead.
                IMS.throwingHand.GetChild(0).GetComponent<ShootableObject>().CheckIfAudioIsPlaying();
            }
            else
            {
                IMS.animator.SetBool("IsShooting", false);
            }
        }   
    }

    public AudioClip GetAudio()
    {
        // The volume is reset on every call so that the 0.5 set for concrete or metal does not
        // carry over to later surfaces.
        audioSource.volume = 1f;
        RaycastHit hit;
        // Starting half a unit above the position lets the ray hit a floor that the transform
        // rests exactly on.
        if (Physics.Raycast(tr.position + new Vector3(0, 0.5f, 0), -Vector3.up, out hit, Mathf.Infinity, hitLayer))
        {
            // Lowercasing lets a tag such as "Wood" match "wood".
            groundTag = hit.collider.tag.ToLower();
        }
        else
        {
            groundTag = "";
        }


        if (groundTag == "wood")
            return woodSteps[Random.Range(0, woodSteps.Length)];

        if (groundTag == "grass")
            return grassSteps[Random.Range(0, grassSteps.Length)];

        if (groundTag == "carpet")
            return carpetSteps[Random.Range(0, carpetSteps.Length)];

        if (groundTag == "concrete")
        {
            audioSource.volume = 0.5f;
            return concreteSteps[Random.Range(0, concreteSteps.Length)];
        }
        if (groundTag == "metal")
        {
            audioSource.volume = 0.5f;
            return metalSteps[Random.Range(0, metalSteps.Length)];
        }
            

        // No hit or an unlisted tag yields null, which Step and CreepyStep treat as silence.
        return null;
    }

    public void PlayTakeDamageAudioClip()
    {
        if (!isAudioOnCD)
        {
            isAudioOnCD = true;

            int i = UnityEngine.Random.Range(0, damageClips.Length);

            audioSource.PlayOneShot(damageClips[i], 1f);

            // CancelInvoke clears every pending Invoke on this component, so only the new
            // two-second reset remains.
            CancelInvoke();
            Invoke("AudioCD", 2f);
        }
    }



    void AudioCD()
    {
        isAudioOnCD = false;
    }



}
