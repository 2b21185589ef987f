/*
 * Runs the game flow of the third level, in which one player is tagged Granny and the other
 * Toddler. On start it plays the level music, shows the mission UI and fades in, and it lets
 * Granny grab once her third task completes. Tags routed to the server in LevelSpecificFunction
 * drive two staged sequences: Toddler calls start a police countdown and then unlock the police,
 * while Granny calls advance her insanity stage. FixedUpdate ticks the bleed-out and police
 * timers, and the bleed-out timer running out ends the game through GrannyWon and EndGame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pathfinding;
using UnityEngine.Events;


public class Level3Script : LevelManager
{
    public AudioClip audioClip;

    public GameObject policePrefab;

    /// <summary>
    /// Count how often LevelSpecificFunction has run for each tag, and so which stage the next call
    /// triggers.
    /// </summary>
    int grannyLevelSpecificIndex;
    int toddlerLevelSpecificIndex;


    private bool isPoliceComing;
    private bool isBleeding;
    public Text policeTimerText;
    public float policeTimer;

    [SerializeField]
    private float bleedOutTimer;
    public Text bleedOutTimerText;

    public UnityEvent OnPoliceArrivedEvent;

    private bool learnToCrouch;

    /// <summary>
    /// CurrentTaskIndex 2 means the third Granny task, and only then does the local Granny switch
    /// from kicking to grabbing.
    /// </summary>
    void OnTaskCompleted()
    {
        if (GrannyTaskManager.instance.CurrentTaskIndex == 2)
        {
            EnableGrabScript();
        }
    }

    protected override void AfterStart()
    {

        // The level clip replaces whatever the NetworkController's AudioSource was playing.
        NetworkController.instance.GetComponent<AudioSource>().clip = audioClip;
        NetworkController.instance.GetComponent<AudioSource>().Play();

        GrannyTaskManager.instance.TaskCompletedEvent.AddListener(OnTaskCompleted);

        EnableTextUI();

        fadeScreen.gameObject.SetActive(true);
        // The fade screen is shown at once, and fading begins after 4 seconds.
        Invoke("BeginFading", 4f);
    }

    private void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    protected override void EnablePlayersUI()
    {
        // Enables all UI for each player
        foreach (KeyValuePair<string, ItemManagerScript> currPlayer in GameManager.playersList)
        {
            currPlayer.Value.transform.Find("Canvas").gameObject.SetActive(true);
        }

        // The crouch hint is for the local Toddler only, and only while the PressCToCrouch
        // preference has never been stored.
        if (GameManager.FindLocalPlayer() != null && GameManager.FindLocalPlayer().tag == "Toddler") 
        {
            if (!PlayerPrefs.HasKey("PressCToCrouch"))
            {
                if (PlayerPrefs.GetInt("PressCToCrouch") != 1)
                {
                    // Setting learnToCrouch makes FixedUpdate watch for the crouch key, which
                    // hides the hint and saves the preference for good.
                    learnToCrouch = true;
                    EnableLearnToCrouchUI();
                    Invoke("DisableCrouchText", 30f); // disables the text after some time if the player havent learned it
                }
            }
        }
    }

    void DisableCrouchText()
    {
        transform.Find("Canvas").Find("PressCToCrouchText").gameObject.SetActive(false);
        // Clearing the flag stops FixedUpdate from saving the preference after a timeout, so the
        // hint shows again in a later session.
        learnToCrouch = false;
    }


    public override string SetPlayersStartTaskText()
    {
        // Only the first call returns the mission; later calls return an empty string, because
        // taskIndex has already moved past 0.
        string mission = "";
        if (taskIndex == 0)
        {
            mission = "Kill your grandmother.";
        }

        taskIndex++;

        return mission;
    }

    public void EnableGrabScript()
    {
        // It acts only when the local player is Granny; on a Toddler client nothing changes.
        var player = GameManager.FindLocalPlayer();
        if (player.tag == "Granny")
        {
            player.GetComponent<GrannyKickingScript>().enabled = false;
            player.GetComponent<GrabToddlerScript>().isEnabled = true;
        }
    }

    /// <summary>
    /// The first call shows the bleed-out UI and starts the countdown in FixedUpdate. Each later
    /// call takes 30 seconds off, so 90 seconds left becomes 60.
    /// </summary>
    public void StartBleedOutTimer()
    {
        if (isBleeding)
        {
            bleedOutTimer -= 30f;
        }
        else
        {
            transform.Find("Canvas").Find("BleedOutTimer").gameObject.SetActive(true);
            transform.Find("Canvas").Find("BleedOutText").gameObject.SetActive(true);

            isBleeding = true;
        }
    }

    void EnableLearnToCrouchUI()
    {
        // The prompt names the crouch key that is currently bound, not a fixed letter.
        transform.Find("Canvas").Find("PressCToCrouchText").gameObject.GetComponent<Text>().text = "Press " + KeyBindings.CrouchKey.ToString() + " to crouch into small places";
        transform.Find("Canvas").Find("PressCToCrouchText").gameObject.SetActive(true);
    }


    
    void FixedUpdate()
    {
        if (learnToCrouch)
        {
            // Holding the key counts as having learned it, and the saved preference keeps the hint
            // from showing again.
            if (Input.GetKey(KeyBindings.CrouchKey))
            {
                learnToCrouch = false;
                transform.Find("Canvas").Find("PressCToCrouchText").gameObject.SetActive(false);
                PlayerPrefs.SetInt("PressCToCrouch", 1);
                PlayerPrefs.Save();
            }
        }


        if (isBleeding)
        {
            // Time.deltaTime inside FixedUpdate gives the fixed step. The display is rounded, so
            // 12.6 seconds shows as 13.
            bleedOutTimer -= Time.deltaTime;
            bleedOutTimerText.text = Mathf.Round(bleedOutTimer).ToString();
            if (bleedOutTimer <= 0)
            {
                // The timer is clamped at 0 and isBleeding is cleared, so the game end below runs
                // only once.
                bleedOutTimer = 0;
                isBleeding = false;
                var localPlayer = GameManager.FindLocalPlayer();
                if (localPlayer.tag == "Toddler")
                {
                    // The Toddler's puppet is killed so it can't get up, and then Granny's win is
                    // declared.
                    localPlayer.Puppet.canGetUp = false;
                    localPlayer.PM.state = RootMotion.Dynamics.PuppetMaster.State.Dead;
                }
                GrannyWon();
            }
        }

        if (isPoliceComing)
        {
            policeTimer -= Time.deltaTime;
            policeTimerText.text = Mathf.Round(policeTimer).ToString();
            if (policeTimer <= 0)
            {
                OnPoliceArrivedEvent.Invoke();
                policeTimerText.text = "0";
                isPoliceComing = false;

                // Police are spawned only on the server; each client gets OnPoliceArrivedEvent and
                // the "0" text.
                if (isServer)
                {
                    CmdSpawnPolice();
                }
            }
        }
    }

    public override void FindServerToCallLevelSpecificFunction(string playerTag)
    {
        // The tag is handed to the local player's PlayerTaskController, and LevelSpecificFunction
        // then runs the server side.
        PlayerTaskController localPlayerTaskController = GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>();
        localPlayerTaskController.CallLevelSpecificFunction(playerTag);
    }

    public override void LevelSpecificFunction(string playerTag)
    {
        // Clients return at once, so the stage counters below advance only on the server.
        if (!isServer)
            return;

        if (playerTag == "Toddler")
        {
            // The first Toddler call starts the police countdown on every client. The second call
            // unlocks the police, and later calls only raise the counter.
            if (toddlerLevelSpecificIndex == 0)
            {
                if (!isPoliceComing)
                {
                    isPoliceComing = true;
                    CmdStartPoliceTimer();
                }
            }
            else if (toddlerLevelSpecificIndex == 1)
            {
                CmdEnablePolice();
            }

            toddlerLevelSpecificIndex++;
        }
        else if (playerTag == "Granny")
        {

            // The current stage number is passed before it is raised, so the first Granny call
            // passes 0 and the second passes 1.
            GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>().StartInsanity(grannyLevelSpecificIndex);
            grannyLevelSpecificIndex++;
        }
    }

    [Command]
    public void CmdStartPoliceTimer()
    {
        RpcStartPoliceTimer();
    }

    [ClientRpc]
    public void RpcStartPoliceTimer()
    {
        isPoliceComing = true;
        // Only the label is set to 60; the countdown itself starts from the policeTimer field.
        policeTimerText.text = "60";
        transform.Find("Canvas").Find("PoliceEta").gameObject.SetActive(true);
        transform.Find("Canvas").Find("Timer").gameObject.SetActive(true);
    }

    [Command]
    public void CmdSpawnPolice()
    {

        // One police instance is created at the position and rotation of each child of
        // PoliceSpawnPoints and spawned on every client.
        var spawnPos = LevelManager.instance.transform.Find("PoliceSpawnPoints");
        for (int i = 0; i < spawnPos.childCount; i++)
        {
            var child = spawnPos.GetChild(i);
            GameObject policeInstance = Instantiate(LevelManager.instance.GetComponent<Level3Script>().policePrefab, child.position, child.rotation, null);
            NetworkServer.Spawn(policeInstance);
        }
    }

    [Command]
    public void CmdEnablePolice()
    {
        RpcEnablePolice();
    }

    [ClientRpc]
    public void RpcEnablePolice()
    {
        // OnGateUnlocked is called on the first two PoliceAI objects that are found.
        var police = FindObjectsOfType<PoliceAI>();
        police[0].OnGateUnlocked();
        police[1].OnGateUnlocked();
    }


    [ClientRpc]
    public void RpcStartInsanity(int value)
    {
        foreach (KeyValuePair<string, ItemManagerScript> currPlayer in GameManager.playersList)
        {
            if (currPlayer.Value.tag == "Granny")
            {
                currPlayer.Value.GetComponent<GrabToddlerScript>().BeginInsanity();
                // Stage 1 of insanity also hands Granny the grab ability in place of kicking, as
                // EnableGrabScript does for the local player.
                if (value == 1)
                {
                    currPlayer.Value.GetComponent<GrabToddlerScript>().isEnabled = true;
                    currPlayer.Value.GetComponent<GrannyKickingScript>().enabled = false;
                }
            }
        }
    }

    public override void GrannyWon()
    {
        string toddlerText = "Granny killed you...";
        string grannyText = "Yay! You killed your grandson!";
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
        // EndGame goes on only while EscapeMenu is active, and it hides that menu itself, so a
        // second call returns here.
        if (!levelCanvas.transform.Find("EscapeMenu").gameObject.activeInHierarchy)
        {
            return;
        }

        levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);

        LobbyManager.instance.OnGameEnded();

        foreach (KeyValuePair<string, ItemManagerScript> currPlayer in GameManager.playersList)
        {
            if (currPlayer.Value.isLocalPlayer)
            {
                ItemManagerScript playerScript = currPlayer.Value;
                playerScript.CanCharacterMove(false);
                // The local player is frozen and its camera frees the cursor, so the end screen
                // can be used with the mouse.
                playerScript.enabled = false;
                playerScript.cam.GetComponent<RootMotion.CameraController>().lockCursor = false;
            }
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        endScreenText.transform.parent.gameObject.SetActive(true);
        // CancelInvoke drops any pending calls on this script, such as the crouch-hint timeout,
        // before the end screen is hidden after 4 seconds.
        CancelInvoke();
        Invoke("DisableEndScreen", 4);
    }

    void DisableEndScreen()
    {
        endScreenText.transform.parent.gameObject.SetActive(false);
    }
}
