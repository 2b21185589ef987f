/*
 * Makes a level-3 gate into a task item that the Toddler opens after the police timer runs out.
 * Start registers it with GameManager by netId, detaches it from its parent and subscribes to the
 * police-arrived and toddler-task-completed events. When its taskIndex is current and the timer is
 * over, it shows a LightBeam only on the local Toddler's client and hides the blocker object.
 * Holding the pick-up drains currentPickUpDuration, and OnItemCollected then plays the open
 * animation and clip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class GateTask : TaskItem {

    public AudioClip openingClip;
    public AudioClip closingClip;

    public AudioClip lockedAudioClip;
    public AudioClip unlockedAudioClip;


    [SerializeField]
    protected Animator animator;

    /// <summary>
    /// Blocker collider: its GameObject is deactivated when the gate is enabled, and the collider
    /// itself is turned off on collection.
    /// </summary>
    public BoxCollider boxCollider;

    protected override void Start() {

        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();

        RegisterTaskObject();

        // Detached after registration so moving or disabling the former parent no longer affects
        // the gate.
        transform.SetParent(null);

        // With no Level3Script the police event never reaches this gate.
        if (LevelManager.instance.GetComponent<Level3Script>() != null) {
            LevelManager.instance.GetComponent<Level3Script>().OnPoliceArrivedEvent.AddListener(OnPoliceArrived);
        }

        ToddlerTaskManager.instance.TaskCompletedEvent.AddListener(OnToddlerTaskCompleted);

        // In test mode Test lifts the gate 5 units after 10 seconds.
        if (ToddlerTaskManager.instance.testTaskObjects) Invoke("Test", 10); 
    }

    void Test() {
        transform.position += Vector3.up * 5;
    }

    void RegisterTaskObject() {
        // The netId string is the key GameManager stores this gate under.
        string netID = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterTaskObject(netID, gameObject);
    }

    protected virtual void PlayLockedAudioClip() {

        // Skips the locked clip while anything is playing, so repeated attempts do not stack
        // sounds.
        if (!audioSource.isPlaying) {

            audioSource.PlayOneShot(lockedAudioClip);
        }

    }

    protected virtual void PlayUnLockedAudioClip() {

        audioSource.PlayOneShot(unlockedAudioClip);

    }

    void OnToddlerTaskCompleted() {
        
        // Only the gate whose taskIndex is now current reacts, and only once policeTimer is at or
        // below zero.
        if (ToddlerTaskManager.instance.CurrentTaskIndex == taskIndex) {

            if (LevelManager.instance.GetComponent<Level3Script>().policeTimer <= 0) {
                EnableForToddler();
                boxCollider.gameObject.SetActive(false);
            }
        }
    }

    void OnPoliceArrived() {


        // Only the server instance advances the Toddler task through its own local player's
        // PlayerTaskController, then enables the gate.
        if (isServer) {


            if (ToddlerTaskManager.instance.CurrentTaskIndex == taskIndex) {

                GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>().StartNextTask("Toddler");

                EnableForToddler();
                boxCollider.gameObject.SetActive(false);
            }
        }
    }

    public override void EnableItem() {

        if (LevelManager.instance.GetComponent<Level3Script>() != null) {
            // Checks the displayed timer text against "0" rather than policeTimer.
            if (LevelManager.instance.GetComponent<Level3Script>().policeTimerText.text == "0") {

                base.EnableItem();

                // If the mesh collider is already off, as after DisableItem or a finished pick-up,
                // the beam and blocker are left alone.
                if (!GetComponent<MeshCollider>().enabled) return;


                EnableForToddler();
                boxCollider.gameObject.SetActive(false);
            }
        } 
    }
    
    public override bool DisableItem() {


        transform.Find("LightBeam").gameObject.SetActive(false);

        if (GetComponent<MeshCollider>() != null) GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null) GetComponent<BoxCollider>().enabled = false;

        // Always returns false after hiding the beam and turning off both colliders.
        return false;
    }

    void EnableForToddler() {

        // Runs on every client but shows the beam only where the local player is tagged Toddler.
        foreach (KeyValuePair<string, ItemManagerScript> pair in GameManager.playersList) {

            if (pair.Value.isLocalPlayer && pair.Value.tag == "Toddler") {

                transform.Find("LightBeam").gameObject.SetActive(true);
            }
        }
    }

    public override bool PickingUpTaskItem(float _pickUpSpeed, Transform playerCam) {

        // No progress while the police timer runs. The duration drains by speed times frame time,
        // so 2 at speed 1 needs 2 seconds of holding before true is returned.
        if (LevelManager.instance.GetComponent<Level3Script>() != null && LevelManager.instance.GetComponent<Level3Script>().policeTimer > 0f) return false;

        currentPickUpDuration -= _pickUpSpeed * Time.deltaTime;
        

        if (currentPickUpDuration <= 0) {

            GetComponent<BoxCollider>().enabled = false;
            GetComponent<MeshCollider>().enabled = false;

            CheckIfAudioIsPlaying();

            return true;
        }
        else return false;
    }

    public override void OnItemCollected() {

        GetComponent<BoxCollider>().enabled = false;
        transform.Find("LightBeam").gameObject.SetActive(false);

        // boxCollider is the assigned field and can belong to another object, so it is turned off
        // as well as the gate's own BoxCollider.
        boxCollider.enabled = false;

        animator.SetBool("Open", true);

        PlayOpeningAudioClip();
    }

    void PlayOpeningAudioClip() {

        // PlayOneShot ignores clip; assigning it only records which gate sound came last.
        audioSource.clip = openingClip;
        audioSource.PlayOneShot(openingClip, 1);
    }

    void PlayClosingAudioClip() {

        audioSource.clip = closingClip;
        audioSource.PlayOneShot(closingClip, 0.5f);
    }

    void UNetVersion() {

    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        base.OnDeserialize(reader, initialState);
    }
}
