using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;

public class SPFallAnimationController : MonoBehaviour {

    SPIMS IMS;
    AudioSource audioSource;
    public List<AudioClip> effectAudioClips = new List<AudioClip>();

    public BehaviourFall fallBehaviour;

    #region MuscleSpring/WeightValues

    public float muscleWeightDefaultValue;
    public float fireMuscleSpring;
    public float taseduscleSpring;
    public float macedMuscleSpring;

    public BehaviourFall FallBehaviour {
        get {
            // IMS is assigned in Start, so reading this property before Start runs throws
            // NullReferenceException.
            if (fallBehaviour == null) {
                // Get the transform child, find the fall behaviour, get the compoent.
                fallBehaviour = IMS.PM.transform.Find("Behaviours").Find("Fall").GetComponent<BehaviourFall>();
            }
            return fallBehaviour;
        }
    }
    #endregion

    void Start() {
        // Get the IMS class on this player.
        this.IMS = GetComponent<SPIMS>();

        // Get the audiosource component on that userobject.
        this.audioSource = GetComponent<AudioSource>();

    }

    /// <summary>
    /// Resets the fall animation.
    /// </summary>
    public void ResetFallAnimation() {
        // Tag-specific settings run first. The shared values below then overwrite whatever a
        // SwitchTo method changed, such as transitionDuration 0, blendSpeed 30 or maxEndVelocity
        // 2.
        FallBehaviour.stateName = "Falling";

        // If we are the toddler
        if (tag == "Toddler") {
            this.ResetToddlersSettings();
        }
        // If we're the elder.
        else if (tag == "Granny") {
            this.ResetGrannysSettings();
        }
        #region SharedSettings
        FallBehaviour.transitionDuration = 0.7f;
        FallBehaviour.writheHeight = 2.5f;
        FallBehaviour.writheYVelocity = 1f;
        FallBehaviour.blendSpeed = 3f;
        FallBehaviour.blendMappingSpeed = 1f;
        FallBehaviour.minTime = 1f;
        FallBehaviour.maxEndVelocity = 0.4f;

        // Muscle-weight back to default. (manipulating to reset - when this is called the Player is already fallen etc.)
        IMS.Puppet.unpinnedMuscleWeightMlp = muscleWeightDefaultValue;

        // Reset it on the muscle-spring as well.
        IMS.PM.muscleSpring = 100f;

        this.RemoveAllEffects();
        // Clears the looping clip that the tased effect left playing.
        this.ResetAudio();
        #endregion

        // Movement is given back only after every fall value has been restored.
        IMS.CanCharacterMove(true);
    }

    /// <summary>
    /// Resets the toddler back to default settings.
    /// </summary>
    private void ResetToddlersSettings() {
        IMS.animator.SetBool("Reload", false);
        FallBehaviour.puppetMaster.pinPow = 1;
        IMS.PM.internalCollisions = false;
        foreach (RootMotion.Dynamics.Muscle muscle in IMS.PM.muscles) {
            muscle.joint.enableCollision = false;
        }
    }

    /// <summary>
    /// Resets the firedetection collider, since we disable it when we are on fire.
    /// </summary>
    private void ResetGrannysSettings() {
        // Turning the collider off and straight back on leaves it enabled, whatever its state was
        // before.
        transform.Find("FireDetector").GetComponent<CapsuleCollider>().enabled = false;
        transform.Find("FireDetector").GetComponent<CapsuleCollider>().enabled = true;
        FallBehaviour.puppetMaster.pinPow = 1f;
    }

    /// <summary>
    /// Removes all effects active in the fall-controller
    /// </summary>
    private void RemoveAllEffects() {
        if (tag == "Toddler") {
            if (transform.Find("Canvas").Find("GreenMaceScreen").gameObject.activeInHierarchy) {
                transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(false);
            }
        }
    }

    private void ResetAudio() {
        this.audioSource.loop = false;
        this.audioSource.Stop();
        this.audioSource.clip = null;
        this.audioSource.volume = 1f;
    }

    /// <summary>
    /// Sets the fall animation
    /// </summary>
    /// <param name="fallAnimation"> The fall animation we set</param>
    /// <param name="effectDuration">The duration of that fall-animation effect</param>
    public void SetFallAnimation(string fallAnimation, float effectDuration) {
        // minTime takes the effect length, so the fall lasts at least that long.
        // ResetFallAnimation puts it back to 1.
        FallBehaviour.minTime = effectDuration;

        // Checks which fall animation it is.
        switch (fallAnimation) {
            case "IsTased":
                this.SwitchToTasedAnimation();
                break;
            case "IsMaced":
                this.SwitchToMacedAnimation();
                break;
            case "OnFire":
                this.SwitchToOnFireAnimation();
                break;
        }
        // Set the muscle weight according to our liking per animation!
        IMS.Puppet.unpinnedMuscleWeightMlp = 1f;


        // Activated the FallBehaviour
        FallBehaviour.Activate();

        // Invoke a small delay before we set the PuppetMaster to be alive, to avoid the jerky movement.
        Invoke("InvokePMAlive", 0.1f);
    }

    /// <summary>
    /// Little hacky work around to get the PuppetMaster state "Alive" in order to resolve the minMax velocity issue we encountered.
    /// </summary>
    private void InvokePMAlive() {
        IMS.PM.state = RootMotion.Dynamics.PuppetMaster.State.Alive;
    }

    #region Fall-Switching-Animations
    private void SwitchToTasedAnimation() {
        FallBehaviour.puppetMaster.pinPow = 8;
        FallBehaviour.stateName = "Tased";
        
        // Get the soundeffect for tasered impact.
        audioSource.clip = effectAudioClips.Find(x => x.name == "TaserSoundEffect");

        // Set all the values our version of the fall-behaviour fall to be able to nicely blend to the new animation.
        FallBehaviour.transitionDuration = 0f;
        FallBehaviour.blendSpeed = 30f;
        FallBehaviour.blendMappingSpeed = 30f;

        // Loop the audio
        audioSource.loop = true;
        audioSource.volume = 0.2f;
        // Play the audio
        audioSource.Play();
    }

    private void SwitchToMacedAnimation() {
        FallBehaviour.stateName = "Maced";
        // This overlay is looked up under "Canvas" and is hidden again only for the Toddler in
        // RemoveAllEffects.
        transform.Find("Canvas").Find("GreenMaceScreen").gameObject.SetActive(true);
    }

    private void SwitchToOnFireAnimation() {
        FallBehaviour.stateName = "OnFire";
        IMS.PM.muscleSpring = fireMuscleSpring;
        IMS.Puppet.unpinnedMuscleWeightMlp = 1;
        FallBehaviour.puppetMaster.pinPow = 8;
        audioSource.clip = effectAudioClips.Find(x => x.name == "FireSoundEffect");
        var AC = GetComponent<SPAudioController>();
        AC.audioSource.clip = AC.fireSoundClip;
        AC.audioSource.loop = false;
        AC.audioSource.Play();

        // This higher end velocity holds only until ResetFallAnimation sets it back to 0.4.
        FallBehaviour.maxEndVelocity = 2f;
        audioSource.volume = 0.7f;
        audioSource.Play();
    }

    #endregion




}
