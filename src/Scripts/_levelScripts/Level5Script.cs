/*
 * Runs the fifth level on top of LevelManager: it swaps the background music, shows the mission
 * and timer panels, sets each role's mission text and shows the end screen when either side wins.
 * GrannyHasTakenSteroids hands the steroid effect to the local player's PlayerTaskController.
 * EndGame shows the end screen, frees the cursor and schedules the screen to hide again.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Level5Script : LevelManager
{

    public AudioClip audioClip;

    protected override void AfterStart()
    {
        NetworkController.instance.GetComponent<AudioSource>().clip = audioClip;
        NetworkController.instance.GetComponent<AudioSource>().Play();

        EnableTextUI();

        fadeScreen.gameObject.SetActive(true);
        // BeginFading is called by name after 4 seconds; CancelInvoke in EndGame drops it if it is
        // still pending.
        Invoke("BeginFading", 4f);
    }

    void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    public override void LoadToddlerTaskText()
    {
        missionText.text = "Kill your grandmother.";
    }

    public override void LoadGrannyTaskText()
    {
        missionText.text = "Take your roid medication.";
    }

    public void GrannyHasTakenSteroids()
    {
        // Assumes a local player exists and has a PlayerTaskController. The steroid effect itself
        // is applied by that controller.
        var localcontroller = GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>();
        localcontroller.ActivateRoidsOnGrannies();
    }

    public override void GrannyWon()
    {
        string toddlerText = "Granny killed you...";
        string grannyText = "Yay! You put all of the kids to sleep!";
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    public override void ToddlerWon()
    {
        string toddlerText = "Yay! Your grandmother is dead!";
        string grannyText = "You died...";
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    void EndGame()
    {
        // Runs only while the EscapeMenu child is active in the hierarchy. It then closes the
        // menu, notifies the lobby, stops local movement, frees the cursor and shows the end
        // screen.
        if (levelCanvas.transform.Find("EscapeMenu").gameObject.activeInHierarchy)
        {
            levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);
            LobbyManager.instance.OnGameEnded();

            foreach (var p in GameManager.playersList)
            {
                if (p.Value.isLocalPlayer)
                {
                    var controller = p.Value;
                    controller.CanCharacterMove(false);
                    controller.enabled = false;
                    controller.cam.GetComponent<RootMotion.CameraController>().lockCursor = false;
                }
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            endScreenText.transform.parent.gameObject.SetActive(true);
            // Clears every pending Invoke on this behaviour before the 4-second call that hides
            // the end screen.
            CancelInvoke();

            Invoke("DisableEndScreen", 4f);
        }
    }

    void DisableEndScreen()
    {
        endScreenText.transform.parent.gameObject.SetActive(false);
    }
}
