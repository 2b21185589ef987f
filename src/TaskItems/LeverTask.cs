/*
 * Task item that moves a separate gate object to a spot chosen by task index, then fills a
 * progress bar while the player keeps interacting, and on collection hides the gate and light beam
 * and unregisters itself by name. SetTeskIndex places the gate. PickingUpTaskItem is meant to be
 * called over and over, and each call pushes back the audio and progress-bar timers.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class LeverTask : PlantTaskItem
{
    public GameObject gate;
    Collider coll;

    bool wasPositionSet;

    void Awake()
    {
        coll = GetComponent<Collider>();

        // Uses whatever gatePosition holds when Awake runs, as a local position under the gate's
        // current parent.
        gate.transform.localPosition = gatePosition;
    }

    public override void SetTeskIndex(int _taskIndex)
    {
        taskIndex = _taskIndex;

        SetGatePosition();
    }

    void SetGatePosition()
    {
        // The guard makes the gate placement happen at most once per instance, even if the task
        // index is set again.
        if (wasPositionSet) return;
        wasPositionSet = true;

        // An index outside 0–3 keeps the earlier gatePosition and gateRotation values.
        if (taskIndex == 0)
        {
            gatePosition = new Vector3(-188.3f, -18.80001f, -7.850003f);
            gateRotation = new Vector3(0, 180f, 0);
        }
        else if (taskIndex == 1)
        {
            gatePosition = new Vector3(-177.21600f, -18.525050f, -46.049f);
            gateRotation = new Vector3(0, -75f, 0);
        }
        else if (taskIndex == 2)
        {
            gatePosition = new Vector3(-58.095f, -3.95f, -36.857f);
            gateRotation = new Vector3(90.00001f, 0f, -178.964f);
        }
        else if (taskIndex == 3)
        {
            gatePosition = new Vector3(-58.095f, -3.95f, -36.857f);
            gateRotation = new Vector3(90.00001f, 0f, -178.964f);
        }
        // The gate is detached first so that position is world space and localEulerAngles then
        // equals its world rotation.
        gate.transform.SetParent(null);
        gate.transform.position = gatePosition;
        gate.transform.localEulerAngles = gateRotation;
    }

    public override bool DisableItem()
    {
        return false;
    }

    public override bool PickingUpTaskItem(float _pickUpSpeed, Transform playerCam)
    {
        progressTaskUIHolder.gameObject.SetActive(true);
        RotateToPlayer(playerCam);

        currentPickUpDuration += _pickUpSpeed * Time.deltaTime;

        // For example, maxPickUpDuration 4 and 2 seconds held at speed 1 give 0.5, so the bar is
        // drawn at half width.
        float progressPercentage = currentPickUpDuration / maxPickUpDuration;
        taskProgressImage.transform.localScale = new Vector3(progressPercentage, taskProgressImage.transform.localScale.y, 1);

        if (currentPickUpDuration >= maxPickUpDuration)
        {
            // Turning off the collider at completion stops further interaction with the lever.
            coll.enabled = false;

            CheckIfAudioIsPlaying();
            transform.SetParent(null);
            return true;
        }
        else
        {
            CheckIfAudioIsPlaying();

            CancelInvoke("DisableProgressBar");
            // The bar stays visible until 2 seconds after the last call.
            Invoke("DisableProgressBar", 2f);
            return false;
        }
    }

    protected override void CheckIfAudioIsPlaying()
    {
        if (maxPickUpDuration > 0)
        {
            // Each call pushes the stop back to 0.5 s. A one-shot started on a silent source also
            // gets an earlier stop at 0.2 s.
            CancelInvoke("DisableAudioSound");
            Invoke("DisableAudioSound", 0.5f);

            if (!audioSource.loop && !audioSource.isPlaying)
            {
                audioSource.PlayOneShot(audioClip, 1f);
                Invoke("DisableAudioSound", 0.2f);
            }
            else if (!audioSource.isPlaying)
            {
                audioSource.PlayOneShot(audioClip, 1f);
                Invoke("DisableAudioSound", 0.2f);
            }
        }
    }

    protected override void DisableAudioSound()
    {
        audioSource.Stop();
        if (!audioSource.loop)
        { 
            audioSource.PlayOneShot(audioClip);
        }
    }

    public override void OnItemCollected()
    {
        coll.enabled = false;
        OpenGate();
        GameManager.UnRegisterTaskObject(name);
    }

    void OpenGate()
    {
        // Transform.Find returns null when no child is named LightBeam, and then .gameObject
        // throws.
        transform.Find("LightBeam").gameObject.SetActive(false);
        PlayTaskAudioClip();
        gate.SetActive(false);
    }

    #region synchronisation
    private void UNetVersion()
    {
    }
    #endregion
}
