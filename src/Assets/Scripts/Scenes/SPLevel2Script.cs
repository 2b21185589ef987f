using UnityEngine;
using UnityEngine.UI;

public class SPLevel2Script : SPLevelManager {

    #region Unique fields

    protected int taskIndex = 0;

    #endregion

    #region Unique functions

    protected override void AfterStart()
    {

        // Needs an AudioSource on this object. The sound starts two seconds in, before the fade at
        // four.
        this.GetComponent<AudioSource>().PlayDelayed(2.0f);
        EnableTextUI();

        //Fades the screen away
        this.fadeScreen.gameObject.SetActive(true);
        Invoke("BeginFading", 4f);


    }

    #endregion

    #region Method overrides

    public override string SetPlayersStartTaskText()
    {

        
        string startTaskText = "";

        // With no granny task manager the text is empty and taskIndex is not raised.
        if (SPGrannyTaskManager.instance == null)
        {
            return startTaskText;
        }


        // The granny always gets empty text here.
        if (isToddler)
        {
            // At index 0 the opening text is shown; any later index gets the follow-up text.
            if (SPGrannyTaskManager.instance.CurrentTaskIndex == 0)
            {
                startTaskText = "I cut the power, Now's the time to strike. Kill your grandmother.";
            }
            else
            {
                startTaskText = "She is trying to get the power back on. I need to stop her.";
            }
        }

        // Counts every call that passes the null check, for either player.
        taskIndex++;
        return startTaskText;
    }

    private void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    #endregion

    #region End Game Functions

    //Called when grandma wins
    public override void GrannyWon()
    {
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
        this.endScreenText.transform.parent.gameObject.SetActive(true);

        //Cancels invoke 
        CancelInvoke();

        //Disable end screen and shows the next one in five seconds
        Invoke("DisableEndScreen", 5.0f);
        // CancelInvoke must stay before these calls, or it would drop them too. It also drops a
        // fade that has not started yet.
        Invoke("ShowOtherEndScreen", 5.0f);
    }

    //Called when toddler wins
    public override void ToddlerWon()
    {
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


    private void DisableEndScreen()
    {
        this.endScreenText.transform.parent.gameObject.SetActive(false);
    }

    private void ShowOtherEndScreen()
    {
        this.endScreen.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stops both characters and their camera controllers, then frees the cursor for the end
    /// screen.
    /// </summary>
    private void DisablePlayers()
    {
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        toddlerIMS.CanCharacterMove(false);
        toddlerIMS.enabled = false;
        toddlerIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;


        SPIMS grannyIMS = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
        grannyIMS.CanCharacterMove(false);
        grannyIMS.enabled = false;
        grannyIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    #endregion

}
