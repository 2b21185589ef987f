/*
 * Puts a PuppetMaster character into a tased, maced or on-fire fall and later restores it.
 * SetFallAnimation sets the minimum fall time and applies the variant's state name, muscle spring,
 * pin settings, sounds and screen overlay, then activates the Fall behaviour. ResetFallAnimation
 * undoes this: it applies "Toddler"- or "Granny"-specific resets, restores common defaults, clears
 * effects and audio, and re-poses the equipped item. Start must run before FallBehaviour is first
 * read, since the lookup goes through IMS.
 */
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;

public class FallAnimationController : NetworkBehaviour
{
    private ItemManagerScript IMS;
    private AudioSource audioSource;
    public List<AudioClip> effectAudioClips = new List<AudioClip>();
    private BehaviourFall fallBehaviour;
    public float muscleWeightDefaultValue;
    public float fireMuscleSpring;
    public float tasedMuscleSpring;
    public float macedMuscleSpring;


    public BehaviourFall FallBehaviour
    {
        get
        {
            // Found once under the PuppetMaster's "Behaviours/Fall" child and then cached.
            if (fallBehaviour == null)
            {
                fallBehaviour = IMS.PM.transform.Find("Behaviours").Find("Fall").GetComponent<BehaviourFall>();

            }
            return fallBehaviour;
        }
    }



    // Use this for initialization
    void Start()
    {
        IMS = GetComponent<ItemManagerScript>();
        audioSource = GetComponent<AudioSource>();
    }

    public void ResetFallAnimation()
    {

        FallBehaviour.stateName = "Falling";

        GetComponent<LimbDetection>().limbCheckCD = 3;
        if (tag == "Toddler")
        {
            ResetToddlersSettings();
        }
        else if (tag == "Granny")
        {
            ResetGrannysSettings();
        }
        //Reset default properties
        FallBehaviour.transitionDuration = 0.7f;
        FallBehaviour.writheHeight = 2.5f;
        FallBehaviour.writheYVelocity = 1f;
        FallBehaviour.blendSpeed = 3f;
        FallBehaviour.blendMappingSpeed = 1f;
        FallBehaviour.minTime = 1f;
        FallBehaviour.maxEndVelocity = 0.4f;

        // Restores the muscle weight that SetFallAnimation forced to 1.
        IMS.Puppet.unpinnedMuscleWeightMlp = muscleWeightDefaultValue;
        IMS.PM.muscleSpring = 100f;

        RemoveAllEffects();
        ResetAudio();
        if (IMS.equippedItem != null)
            IMS.equippedItem.SetPositionAndRotation(IMS.tag);
        // Movement is re-enabled here only for the local player.
        if (isLocalPlayer)
            IMS.CanCharacterMove(true);

    }

    void ResetToddlersSettings()
    {
        FallBehaviour.puppetMaster.pinPow = 1f;
        IMS.PM.internalCollisions = false;

        // Turns off collision between connected bodies on every muscle joint.
        foreach (var muscle in IMS.PM.muscles)
        {
            muscle.joint.enableCollision = false;
        }
        //Reset tased property
        IMS.animator.SetBool("Reload", false);

    }

    void ResetGrannysSettings()
    {

        // Turns the fire detector's collider off and straight back on.
        transform.Find("FireDetector").GetComponent<CapsuleCollider>().enabled = false;
        transform.Find("FireDetector").GetComponent<CapsuleCollider>().enabled = true;

        IMS.CanCharacterMove(true);
        IMS.Puppet.collisionThreshold = 40f;
        FallBehaviour.puppetMaster.pinPow = 1f;
        FallBehaviour.puppetMaster.pinDistanceFalloff = 10f;
        GetComponent<GrannySprintScript>().enabled = true;
        GetComponent<GrannySprintScript>().ResetSprint();

        IMS.animator.SetBool("GrabWithBat", false);
    }

    private void RemoveAllEffects()
    {
        if (tag == "Toddler")
        {
            // The green mace overlay is hidden only for the Toddler tag.
            if (transform.Find("Canvas").Find("GreenMaceScreen").gameObject.activeInHierarchy)
            {
                transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(false);
            }
        }
    }

    void ResetAudio()
    {
        audioSource.loop = false;
        audioSource.Stop();
        // Clearing the clip keeps a later Play from repeating the last effect sound.
        audioSource.clip = null;
        audioSource.volume = 1;
    }

    public void SetFallAnimation(string fallAnimation, float effectDuration)
    {
        //Minimum time for each fall
        FallBehaviour.minTime = effectDuration;

        // Any name other than these three changes only the minimum time and the muscle weight,
        // then activates the fall.
        switch (fallAnimation)
        {
            case "IsTased":
                SwitchToTasedAnimation();
                break;
            case "IsMaced":
                SwitchToMacedAnimation();
                break;
            case "OnFire":
                SwitchToOnFireAnimation();
                break;
        }

        
        // Full unpinned muscle weight is set for every variant before the Fall behaviour is
        // activated.
        IMS.Puppet.unpinnedMuscleWeightMlp = 1f;
        FallBehaviour.Activate();

    }

    private void SwitchToTasedAnimation()
    {
        FallBehaviour.stateName = "Tased";

        FallBehaviour.puppetMaster.pinPow = 8;
        IMS.PM.muscleSpring = tasedMuscleSpring;

        // List.Find gives null if no clip has this name.
        audioSource.clip = effectAudioClips.Find(x => x.name == "TaserSoundEffect");

        FallBehaviour.transitionDuration = 0f;
        FallBehaviour.blendSpeed = 30f;
        FallBehaviour.blendMappingSpeed = 30f;
        // The taser sound loops at volume 0.2 until ResetAudio stops it.
        audioSource.loop = true;
        audioSource.volume = 0.2f;

        audioSource.Play();
    }

    private void SwitchToMacedAnimation()
    {
        FallBehaviour.stateName = "Maced";

        IMS.PM.muscleSpring = macedMuscleSpring;

        // The overlay stays on until RemoveAllEffects hides it, which happens only for the Toddler
        // tag.
        transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(true);
    }

    private void SwitchToOnFireAnimation()
    {
        FallBehaviour.stateName = "OnFire";

        IMS.PM.muscleSpring = fireMuscleSpring;
        IMS.Puppet.unpinnedMuscleWeightMlp = 1f;
        FallBehaviour.puppetMaster.pinPow = 8;
        audioSource.clip = effectAudioClips.Find(x => x.name == "FireSoundEffect");

        //Added in order to play fire sound since specific fullbody fire animation is now activated whenever player is on fire.
        AudioController AC = GetComponent<AudioController>();
        AC.audioSource.clip = AC.fireSoundClip;
        AC.audioSource.loop = false;
        // The fire sound plays on two sources: once without looping on the AudioController's
        // source, and once at volume 0.7 on this component's source.
        AC.audioSource.Play();

        // ResetFallAnimation puts this back to 0.4.
        FallBehaviour.maxEndVelocity = 2f;
        audioSource.volume = 0.7f;
        audioSource.Play();

    }

}
