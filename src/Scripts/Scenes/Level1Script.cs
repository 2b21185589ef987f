using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Level1Script : LevelManager
{
    public AudioClip audioClip;

    protected override void AfterStart ()
    {
        // The clip plays on the NetworkController's AudioSource, so the music belongs to that
        // object and not to this level object.
        NetworkController.instance.GetComponent<AudioSource>().clip = audioClip;
        NetworkController.instance.GetComponent<AudioSource>().Play();

        EnableTextUI();
        fadeScreen.gameObject.SetActive(true);

        // The method is invoked by its string name, so renaming BeginFading breaks this without a
        // compile error.
        Invoke("BeginFading", 4.0f);
    }

    void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    public override string SetPlayersStartTaskText()
    {
        string taskText = "";
        // Only the first call gets the task. taskIndex still increments on every call, and every
        // later call returns an empty string.
        if (taskIndex == 0)
        {
            taskText = "Kill your grandmother.";
        }

        taskIndex++;
        return taskText;
    }

    public override void LoadToddlerTaskText()
    {
        missionText.text = "Your parents are coming to pick you up at 12:00PM. Try to kill granny before they arrive.";
    }

    public override void LoadGrannyTaskText()
    {
        missionText.text = "You were about to do something but you forgot what it was... Find your dementia medication to remember what you had to do.";
    }

    public override void CheckTaskProgress(string playerTag)
    {
        // Tags other than "Toddler" or "Granny" are ignored.
        if (playerTag == "Toddler")
        {
            CheckToddlerTaskProgress();
        }
        else if (playerTag == "Granny")
        {
            CheckGrannyTaskProgress();
        }
    }

    protected override void CheckToddlerOptionalTaskProgress()
    {
        // The index is incremented before it is checked, so the first call shows the first task. A
        // fourth or later call leaves the text unchanged.
        toddlerOptionalIndex++;

        // hard coding because it makes no difference in the long run
        // optionalTask is the UI you see below the mission text

        if (toddlerOptionalIndex == 1)
        {
            optionalTask.text = "I should unlock my secret room. I think granny hid the keys in the garage.";
        }
        else if (toddlerOptionalIndex == 2)
        {
            optionalTask.text = "Parkour";
        }
        else if(toddlerOptionalIndex == 3)
        {
            optionalTask.text = "Every optional task is completed";
        }
    }

    public override void GrannyWon()
    {
        string toddlerText = "Granny won. You didn't kill her in time...";
        string grannyText = "Granny wins! That kid sucks ass!";

        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    public override void ToddlerWon()
    {
        string toddlerText = "You killed your grandmother!";
        string grannyText = "Your grandson killed you!";

        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    /// <summary>
    /// CancelInvoke stops every pending Invoke on this object, including BeginFading if the game
    /// ends within 4 seconds of starting. DisableEndScreen must be scheduled after it, or it would
    /// be cancelled too.
    /// </summary>
    void EndGame()
    {
        // this allows for the two toddlers side by side bug
        levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);

        LobbyManager.instance.OnGameEnded();

        // Lock each player
        foreach (KeyValuePair<string, ItemManagerScript> item in GameManager.playersList)
        {
            // Only the local player's entry is locked on this machine.
            if (item.Value.isLocalPlayer)
            {
                ItemManagerScript itemManagerScript = item.Value;
                itemManagerScript.CanCharacterMove(false);
                // due to the ieunmerator in CanCharacterMove, this is need to make sure that the player doens't move
                itemManagerScript.enabled = false;
                // This hands the cursor back from the camera controller, so the unlock below
                // sticks.
                itemManagerScript.cam.GetComponent<RootMotion.CameraController>().lockCursor = false;
            }
        }

        // I want the user's cursor to be displayed, not necessary though
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        // Activate Game End endScreen
        endScreenText.transform.parent.gameObject.SetActive(true);

        // Cancel Update timer Invoke
        CancelInvoke();

        // Provide 4sec for players to watch each other die
        Invoke("DisableEndScreen", 4);
    }

    void DisableEndScreen()
    {
        endScreenText.transform.parent.gameObject.SetActive(false);
    }
}
