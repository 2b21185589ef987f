/*
 * Runs the fourth level on top of LevelManager: it sets the music, clock and mission text, and it
 * handles networked events for baking, the oven fire, the demon offering and the end of the game.
 * Clients send named events through the local player's PlayerTaskController. On the server,
 * LevelSpecificFunction turns each event name into a ClientRpc so every client applies the same
 * change. The oven timer state (isBaking, ovenTimeRemaning and the pulsing flags) is set by those
 * RPCs and advanced each FixedUpdate. offeringAmount is written when trays are placed on the
 * pedestal and read when the offering is judged.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Level4Script : LevelManager
{

    public AudioClip backgroundMusic;
    public Text ovenTimer;
    bool isBaking = false;
    /// <summary>
    /// Seconds left to bake. It keeps counting below zero, and the negative ranges in FixedUpdate
    /// drive the warning colours and the fire.
    /// </summary>
    public float ovenTimeRemaning;

    /// <summary>
    /// Largest font size the pulsing timer grows towards. It is 75 in the yellow phase and raised
    /// to 100 in the red phase.
    /// </summary>
    float maxFontSize = 75;
    bool hasPulsingStarted;
    bool increaseScale;

    public GameObject fireConsequence;
    public GameObject candyBowl;
    bool hasFireStarted;

    public Transform leftDoor;
    public Transform rightDoor;

    public DemonAI demon;
    public GameObject verticalGate;


    /// <summary>
    /// Cookie count of the last tray placed on the pedestal. It stays 0 on a client until a tray is
    /// placed there.
    /// </summary>
    int offeringAmount;


    public void SpawnCandyBowl()
    {
        // Only the server instantiates the bowl; NetworkServer.Spawn then creates it on the
        // clients at the same fixed position.
        if (isServer)
        {
            var candyBowlInstance = Instantiate(candyBowl, new Vector3(-13.46383f, 1.822482f, 32.07332f), Quaternion.identity, null);
            NetworkServer.Spawn(candyBowlInstance);
        }
    }

 

    protected override void AfterStart()
    {

        NetworkController.instance.GetComponent<AudioSource>().clip = backgroundMusic;
        NetworkController.instance.GetComponent<AudioSource>().Play();

        EnableTextUI();

        fadeScreen.gameObject.SetActive(true);
        // BeginFading is called by name after 4 seconds. A pending call is dropped if EndGame runs
        // CancelInvoke before then.
        Invoke("BeginFading", 4f);

       
    }

    protected override void SetLevelVariables()
    {
        AmPmString = "pm";
        hourHand = 10f;
        targetTime = 12f;
        levelCanvas.transform.GetChild(0).gameObject.SetActive(true);
    }

    void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }

    protected override void EnablePlayersUI()
    {
        foreach (var player in GameManager.playersList)
        {
            player.Value.transform.Find("Canvas").gameObject.SetActive(true);
        }
    }

    public override string SetPlayersStartTaskText()
    {
        // Only the first call returns the mission text, because taskIndex is incremented on every
        // call. Later calls return an empty string.
        string taskText = "";

        if(taskIndex == 0)
        {
            taskText = "Kill your grandmother.";
        }

        taskIndex++;
        return taskText;
    }

    public override void FindServerToCallLevelSpecificFunction(string parameter)
    {
        // Does nothing when no local player is found; otherwise the event name is passed on
        // through that player's task controller.
        if (GameManager.FindLocalPlayer())
        {
            var taskController = GameManager.FindLocalPlayer().GetComponent<PlayerTaskController>();
            taskController.CallLevelSpecificFunction(parameter);
        }
        
    }

    public override void LevelSpecificFunction(string parameter)
    {
        // Runs only on the server. Each recognised event name is forwarded as an RPC so all
        // clients react, and unknown names are ignored.
        if (isServer)
        {
            if (parameter == "GrannyWonByDemon")
            {
                RpcGrannyWonByDemon();
            }
            else if (parameter == "GrannyLostByDemon")
            {
                RpcGrannyLostByDemon();
            }
            else if (parameter == "JudgeOffering")
            {
                RpcJudgeOffering();
            }
            else if (parameter == "PlaceOnPedestal")
            {
                RpcPlaceCookingTraysOnPedestal();
            }
            else
            {
                // This check is separate from the chain below, but only one name can match, so at
                // most one RPC runs per call.
                if (parameter == "DropCookingTray")
                {
                    RpcDropCookingTrays();
                }

                if (parameter == "FireStarted")
                {
                    RpcUpdateGrannysTaskUI();
                }
                else if (parameter == "OpenDoors")
                {
                    RpcOpenDoors();
                }
                else if (parameter == "FireWasExtinguished")
                {
                    // FireWasExtinguished also advances Granny's task on the server, then hides
                    // the oven timer and stops the countdown on every client.
                    GrannyTaskManager.instance.StartNextTask();
                    RpcDisableOvenTimer();
                }
                else if (parameter == "PlaceInOven")
                {
                    RpcEnableOvenTimer();
                }
                else if (parameter == "TurnOvenOff")
                {
                    RpcDisableOvenTimer();
                }
            }
        }
        
    }

    [ClientRpc]
    private void RpcDropCookingTrays()
    {
        foreach (var p in GameManager.playersList)
        {
            var player = p.Value;

            if (player.tag == "Granny")
            {
                // Only Granny players whose animator reports a held tray are touched; the flag is
                // cleared before the tray objects are removed.
                if (player.animator.GetBool("IsHoldingTray"))
                {
                              
                        player.animator.SetBool("IsHoldingTray", false);

                        #region Drop Trays

                        // Searches the whole ragdoll target hierarchy for hand_L and destroys only
                        // the direct children that carry a CookingTrayTask.
                        var children = player.HipRagdoll.target.GetComponentsInChildren<Transform>();

                        foreach (Transform child in children)
                        {
                            if (child.name == "hand_L")
                            {
                                foreach (Transform tray in child)
                                {
                                    if (tray.GetComponent<CookingTrayTask>() != null)
                                    {
                                        Destroy(tray.gameObject);
                                    }
                                }
                            }
                        }

                        #endregion
                    
                }
            }



        }
    }

    [ClientRpc]
    private void RpcPlaceCookingTraysOnPedestal()
    {
        foreach (var p in GameManager.playersList)
        {
            var player = p.Value;

            if (player.tag == "Granny")
            {
                if (player.animator.GetBool("IsHoldingTray"))
                {
                   
                    player.animator.SetBool("IsHoldingTray", false); 

                        #region Drop Trays

                        var children = player.HipRagdoll.target.GetComponentsInChildren<Transform>();

                        foreach (Transform child in children)
                        {
                            if (child.name == "hand_L")
                            {
                                foreach (Transform tray in child)
                                {
                                    if (tray.GetComponent<CookingTrayTask>() != null)
                                    {
                                        // Detaches the tray from the hand and sets it at the fixed
                                        // pedestal position and angle, so it stays put when the
                                        // player moves.
                                        tray.SetParent(null);

                                        tray.transform.position = new Vector3(-57.497f, 4.584f, -147.6f);
                                        tray.transform.localEulerAngles = new Vector3(-180, -30, -180);

                                        var trayTask = tray.GetComponent<CookingTrayTask>();

                                        // Overwritten for every tray placed, so the last tray's
                                        // cookie count is the one RpcJudgeOffering uses.
                                        offeringAmount = trayTask.CurrentAmountOfCookies;

                                        trayTask.PlaceOnPedestal();
                                    }
                                }
                            }
                        }

                   

                    #endregion

                }
            }


        }
    }

    [ClientRpc]
    void RpcJudgeOffering()
    {
        // More than 3 cookies sends the demon after the Toddler, so 4 targets the Toddler and 3
        // targets Granny. If no tray was placed on this client, 0 also picks Granny. Either way
        // the gate opens.
        if(offeringAmount > 3)
        {
            demon.SetDemonTargetWithDelay("Toddler",3f);
        }
        else
        {
            demon.SetDemonTargetWithDelay("Granny",3f);
        }
        verticalGate.GetComponent<Animator>().SetBool("Open", true);
        verticalGate.GetComponent<AudioSource>().Play();
    }

    [ClientRpc]
    void RpcUpdateGrannysTaskUI()
    {
        var localPlayer = GameManager.FindLocalPlayer();
        // Only a local Granny gets the fire message, passed as a method that returns the text.
        if (localPlayer.tag == "Granny" )
        {
            GrannyTaskManager.instance.UpdateTaskUI(OvenFireText);
        }
    }

    string OvenFireText()
    {
        return "THE OVEN IS ON FIRE! Quick, grab the fire extinguisher from the kitchen!";
    }

    #region Oven

    [ClientRpc]
    void RpcEnableOvenTimer()
    {
        ovenTimer.transform.parent.gameObject.SetActive(true);
        isBaking = true;
    }

    [ClientRpc]
    void RpcDisableOvenTimer()
    {
        ovenTimer.transform.parent.gameObject.SetActive(false);
        isBaking = false;
    }

    [ClientRpc]
    void RpcOpenDoors()
    {
        // Sets both doors' local rotations to zero.
        rightDoor.transform.localEulerAngles = new Vector3();
        leftDoor.transform.localEulerAngles = new Vector3();
    }

    protected void FixedUpdate()
    {
        if (isBaking)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step. The value is rounded to two
            // decimals so the text shows at most two decimal places.
            ovenTimeRemaning -= Time.deltaTime;
            ovenTimeRemaning = (float)Math.Round(ovenTimeRemaning, 2);

            ovenTimer.text = ovenTimeRemaning.ToString();

            // The phases are: above 0 white; 0 down to just above -10 green; above -20 yellow,
            // which starts the pulsing; above -30 red with a larger pulse. At -30 or below, the
            // fire is spawned once.
            if (ovenTimeRemaning > 0)
            {
                ovenTimer.color = Color.white;
              
            }
            else if (ovenTimeRemaning > -10 && ovenTimeRemaning <= 0)
            {
                ovenTimer.color = Color.green;
            }
            else if (ovenTimeRemaning > -20)
            {
                // The first yellow frame resets the ceiling to 75 and starts the pulse growing.
                // The flag keeps the pulse running through the red phase and afterwards.
                if (!hasPulsingStarted) {
                    maxFontSize = 75;
                    hasPulsingStarted = true;

                    increaseScale = true;
                }
                ovenTimer.color = Color.yellow;
            }
            else if(ovenTimeRemaning > -30)
            {
                maxFontSize = 100;
                ovenTimer.color = Color.red;
            }           
            else if(!hasFireStarted)
            {
                hasFireStarted = true;
                StartFireConsequence();
            }

            if (hasPulsingStarted)
            {
                // Direction is checked against the current size before the step, so the size
                // overshoots by one. From 74 the sizes go 75, 76, then back down, and the low end
                // turns at 49.
                float desiredSize = ovenTimer.fontSize;
                if (increaseScale)
                {
                    desiredSize++;
                    if(ovenTimer.fontSize >= maxFontSize)
                    {
                        increaseScale = false;
                    }
                }
                else
                {
                    desiredSize--;
                    if(ovenTimer.fontSize <= 50)
                    {
                        increaseScale = true;
                    }
                }

                ovenTimer.fontSize = (int)desiredSize;
            }
        }
    }

    #endregion

    public void StartFireConsequence()
    {
        // Only the server creates the fire, at a fixed position, and spawns it to the clients. The
        // hasFireStarted flag in FixedUpdate limits it to one call.
        if (isServer)
        {
            var fire = Instantiate(fireConsequence, new Vector3(9.559999f, 2.12f, -8f), Quaternion.identity);
            NetworkServer.Spawn(fire);
        }
    }

    [ClientRpc]
    public void RpcGrannyWonByDemon()
    {
        // Both roles see the same message; only the Toddler-wins RPC below differs.
        string toddlerText = "Granny wins!";
        string grannyText = "Granny wins!";
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    [ClientRpc]
    public void RpcGrannyLostByDemon()
    {
        string toddlerText = "Toddler wins!";
        string grannyText = "Toddler wins!";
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

    /// <summary>
    /// Not an RPC, so the end screen appears only where this method is called.
    /// </summary>
    public void HouseBurnedDown()
    {
        string toddlerText = "Yay! You burned the house down! Toddler wins";
        string grannyText = "Oh no! Your house burned down! Toddler wins";
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        EndGame();
    }

    void EndGame()
    {
        // The whole end sequence runs only while the EscapeMenu child is active in the hierarchy;
        // otherwise the call does nothing.
        if (levelCanvas.transform.Find("EscapeMenu").gameObject.activeInHierarchy)
        {
            levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);
            LobbyManager.instance.OnGameEnded();

            foreach (var p in GameManager.playersList)
            {
                if (p.Value.isLocalPlayer)
                {
                    var controller = p.Value;
                    // Stops the local character's movement and its controller, and releases the
                    // camera's cursor lock so the end screen can be clicked.
                    controller.CanCharacterMove(false);
                    controller.enabled = false;
                    controller.cam.GetComponent<RootMotion.CameraController>().lockCursor = false;
                }
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            endScreenText.transform.parent.gameObject.SetActive(true);
            // Cancels every pending Invoke on this behaviour, such as BeginFading, before
            // scheduling the end screen to hide 4 seconds later.
            CancelInvoke();

            Invoke("DisableEndScreen", 4f);
        }
    }

    void DisableEndScreen()
    {
        endScreenText.transform.parent.gameObject.SetActive(false);
    }

}
