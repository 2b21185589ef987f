/*
 * Interactable task item with a progress bar that fills while the player holds interaction and
 * faces the camera. It hides the bar 2 seconds after the last call. It also plays a looping or
 * one-shot sound and sends the sound's on/off state to the local player's PlayerTaskController.
 * That happens only for items whose name is a key in GameManager.taskObjects. PickingUpTaskItem
 * returns true once the accumulated time reaches maxPickUpDuration.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlantTaskItem : TaskItem
{
    public Transform progressTaskUIHolder;
    public Image taskProgressImage;

    public override bool PickingUpTaskItem(float _pickUpSpeed, Transform playerCam)
    {
        progressTaskUIHolder.gameObject.SetActive(true);
        RotateToPlayer(playerCam);

        currentPickUpDuration += _pickUpSpeed * Time.deltaTime;

        float progressPercentage = currentPickUpDuration / maxPickUpDuration;
        taskProgressImage.transform.localScale = new Vector3(progressPercentage, taskProgressImage.transform.localScale.y, 1);

        // Time keeps adding up across calls and is never reset here, so once full, every later
        // call also returns true.
        if (currentPickUpDuration >= maxPickUpDuration)
        {
            CheckIfAudioIsPlaying();
            return true;
        }
        else
        {
            CheckIfAudioIsPlaying();

            CancelInvoke("DisableProgressBar");
            Invoke("DisableProgressBar", 2f);
            return false;
        }
    }

    protected void RotateToPlayer(Transform playerCam)
    {
        // Passing -Vector3.up as the up hint aims the holder's up axis downward while its forward
        // points at the camera.
        progressTaskUIHolder.transform.LookAt(playerCam, -Vector3.up);
    }

    void DisableProgressBar()
    {
        progressTaskUIHolder.gameObject.SetActive(false);
    }

    protected override void CheckIfAudioIsPlaying()
    {
        if (maxPickUpDuration > 0)
        {
            // The audio is handled only when maxPickUpDuration is positive. While calls keep
            // coming, the pending stop is cancelled and set again for 0.5 s.
            CancelInvoke("DisableAudioSound");
            Invoke("DisableAudioSound", 0.5f);

            if (!audioSource.loop && !audioSource.isPlaying)
            {
                SetAudio(true); 
                audioSource.PlayOneShot(audioClip, 1f);
                Invoke("DisableAudioSound", 0.2f);
            }
            else if (!audioSource.isPlaying)
            {
                SetAudio(true);
                audioSource.PlayOneShot(audioClip, 1f);
                Invoke("DisableAudioSound", 0.2f);
            }
        }
    }

    void SetAudio(bool value)
    {
        if (IsGrannyTaskObject)
        {
            // The sync call is made only when this object's name is registered. The same call is
            // made whatever IsGrannyTaskObject holds.
            if (GameManager.taskObjects.ContainsKey(name))
            {
                GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>().SyncTaskAudio(value, name);
            }
        }
        else
        {
            if (GameManager.taskObjects.ContainsKey(name))
            {
                GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>().SyncTaskAudio(value, name);
            }
        }
    }

    protected override void DisableAudioSound()
    {
        SetAudio(false);
        audioSource.Stop();
        if (!audioSource.loop)
        {
            audioSource.PlayOneShot(audioClip);
        }
    }

    public override void PlayTaskAudioClip()
    {
        // The whole GameObject holding audioSource is destroyed after 2 seconds. If that is this
        // item's own object, the item goes too.
        Destroy(audioSource.gameObject, 2);
    }

    private void UNetVersion()
    {
    }
}
