/*
 * Runs the first level: it shows the mission and timer panels, starts the screen fade four seconds
 * after start, and supplies each role's task text. Granny's progress steps through the pill-bottle
 * hints, and the toddler's optional tasks step through their own messages. When either side wins,
 * each local player sees their role's message, both characters and cameras are frozen, the cursor
 * is freed, and after five seconds the end text gives way to the end screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class SPLevel1Script : SPLevelManager
{

    #region Unique functions

    protected override void AfterStart()
    {
        EnableTextUI();

        //Fades the screen away
        this.fadeScreen.gameObject.SetActive(true);
        // Invoke looks the method up by name on this object, so renaming BeginFading breaks the
        // fade with no compile error.
        Invoke("BeginFading", 4f);
    }

    #endregion

    #region Method overrides

    /// <summary>
    /// Returns the same text whatever role the local player has.
    /// </summary>
    public override string SetPlayersStartTaskText()
    {
        return "Kill your grandmother.";
    }

    private void EnableTextUI()
    {
        // Turns on the parent containers, so the whole panel appears and not just the label.
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    public override void LoadToddlerTaskText()
    {
        missionText.text = "Your parents are coming to pick you up at 12:00PM. Try to kill granny before they arrive.";
    }

    public override void LoadGrannyTaskText()
    {
        missionText.text = "You were about to do something but you forgot what it was... Find your dementia medication to remember what you had to do.";
    }

    /// <summary>
    /// Any tag other than "Toddler" or "Granny" does nothing.
    /// </summary>
    public override void CheckTaskProgress(string playerTag)
    {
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
        // The index goes up before the check, so the first call shows message 1; from the fourth
        // call on, the text stays the same.
        toddlerOptionalIndex++;
        if (toddlerOptionalIndex == 1)
        {
            optionalTask.text = "I should unlock my secret room. I think granny hid the keys in the garage.";
        }
        else if (toddlerOptionalIndex == 2)
        {
            optionalTask.text = "Parkour";
        }
        else if (toddlerOptionalIndex == 3)
        {
            optionalTask.text = "Every optional task is completed";
        }
    }

    protected override void CheckGrannyTaskProgress()
    {

        // The hint is picked before the increment: index 0 shows the second-bottle hint and
        // becomes 1. At index 2 or more, no text changes, but the index still rises.
        if (grannyTaskIndex == 0)
        {
            missionText.text = "Second pill bottle is upstairs in one of the two rooms at the end of the hall.";
        }
        else if (grannyTaskIndex == 1)
        {
            missionText.text = "Third pill bottle is in the room beside the kitchen.";
        }

        grannyTaskIndex++;

        // This runs after the increment, so it sees the new index.
        ActivateLightBeamForCurrentGrannyTaskObject();

        OnGrannyTaskComplete();
    }

    public override void OnGrannyTaskComplete()
    {
    }

    public override void SetNewToddlerTask(int index)
    {
    }

    #endregion

    #region End Game Functions

    //Called when grandma wins
    public override void GrannyWon()
    {
        // The local player's role (isToddler) and the language filter pick which message is shown.
        string textForToddler = "You didnt kill your grandmother in time...";
        string textForGranny = "";
        //If Language filter is on no bad words
        if (TextManager.LanguageFilter)
        {
            textForGranny = "Yay! Granny won!";
        }
        //If language filter is off bad words
        else
        {
            textForGranny = "Yay! Haha that dumb kid sucks shit!";
        }

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        DisablePlayers();

        //Hides the escape menu
        this.levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);
        // CancelInvoke below also drops a pending BeginFading, so a fade never starts over the end
        // text.
        this.endScreenText.transform.parent.gameObject.SetActive(true);

        //Cancels invoke 
        CancelInvoke();

        //Disable end screen and shows the next one in five seconds
        Invoke("DisableEndScreen", 5.0f);
        Invoke("ShowOtherEndScreen", 5.0f);
    }


    //Called when toddler wins
    public override void ToddlerWon()
    {
        // Follows the same steps as GrannyWon, with no filtered text.
        string textForToddler = "You killed your grandmother!";
        string textForGranny = "Your grandson killed you!";

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        DisablePlayers();

        //Hides the escape menu
        this.levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);
        this.endScreenText.transform.parent.gameObject.SetActive(true);

        //Cancels invoke 
        CancelInvoke();

        //Disable end screen and shows the next one in five seconds
        Invoke("DisableEndScreen", 5.0f);
        Invoke("ShowOtherEndScreen", 5.0f);
    }


    /// <summary>
    /// Called by the five-second Invoke from both win methods.
    /// </summary>
    private void DisableEndScreen()
    {
        this.endScreenText.transform.parent.gameObject.SetActive(false);
    }

    private void ShowOtherEndScreen()
    {
        this.endScreen.gameObject.SetActive(true);
    }

    private void DisablePlayers()
    {
        // Both tagged players must exist; a missing one makes this line throw.
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        toddlerIMS.CanCharacterMove(false);
        toddlerIMS.enabled = false;
        toddlerIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;


        SPIMS grannyIMS = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
        grannyIMS.CanCharacterMove(false);
        grannyIMS.enabled = false;
        grannyIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;

        // Unlocks and shows the cursor so the end screen can be used with the mouse.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    #endregion

}
