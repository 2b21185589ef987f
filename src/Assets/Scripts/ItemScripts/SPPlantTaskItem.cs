/*
 * Shows a progress bar over a task item while the player keeps picking it up, and reports
 * completion once enough time has built up. Each call shows the bar, turns it toward the toddler's
 * camera and plays the clip if the source is idle. Each unfinished call also restarts a two-second
 * timer that hides the bar once calls stop.
 */
using UnityEngine;
using UnityEngine.UI;

public class SPPlantTaskItem : SPTaskItem
{
    public Transform progressTaskUIHolder;

    public Image taskProgressImage;

    /// <summary>
    /// Called each frame of pick-up and returns true once the duration reaches the maximum; with
    /// speed 1 and a maximum of 3, that takes about three seconds of calls.
    /// </summary>
    public override bool PickingUpTaskItem(float _pickUpSpeed, Transform playerCam)
    {
        progressTaskUIHolder.gameObject.SetActive(true);
        RotateToPlayer(playerCam);
        currentPickUpDuration += _pickUpSpeed * Time.deltaTime;
        float progress = currentPickUpDuration / maxPickUpDuration;

        taskProgressImage.transform.localScale = new Vector3(progress, taskProgressImage.transform.localScale.y, 1);

        if (currentPickUpDuration >= maxPickUpDuration)
        {
            CheckIfAudioIsPlaying();
            return true;
        }
        else
        {
            CheckIfAudioIsPlaying();
            // Cancelling before each Invoke restarts the countdown, so the bar hides only two
            // seconds after the last unfinished call.
            CancelInvoke("DisableProgressBar");
            Invoke("DisableProgressBar", 2);
            return false;
        }
    }

    void RotateToPlayer(Transform playerCam)
    {
        Transform cam = null;

        // When isToddler is false the bar keeps its current rotation.
        if (SPLevelManager.instance.isToddler)
        {
            cam = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>().cam.transform;
            progressTaskUIHolder.transform.LookAt(cam, -Vector3.up);
        }
        else
        {

        }
    }

    void DisableProgressBar()
    {
        progressTaskUIHolder.gameObject.SetActive(false);
    }

    protected override void CheckIfAudioIsPlaying()
    {

        // A maximum of zero or less plays no sound.
        if (maxPickUpDuration > 0)
        {
            CancelInvoke("DisableAudioSound");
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

    /// <summary>
    /// Stops the source, then replays the clip once if it does not loop.
    /// </summary>
    protected override void DisableAudioSound()
    {
        audioSource.Stop();
        if (!audioSource.loop) {
            audioSource.PlayOneShot(audioClip);
        }
    }

    public override void PlayTaskAudioClip()
    {
        // Removes the audio source's GameObject two seconds after this call.
        Destroy(audioSource.gameObject, 2f);
    }

    
}
