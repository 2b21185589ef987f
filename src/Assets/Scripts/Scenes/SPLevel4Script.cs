using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Level 4 manager. It runs the oven fire side quest, the demon offering puzzle and this level's
/// end screens.
/// </summary>
public class SPLevel4Script : SPLevelManager
{
    #region Ovens fields

    public AudioClip backgroundMusic;

    /// <summary>A reference to the oven text timer which grandma sees</summary>
    public Text ovenTimer;
    /// <summary>Describes if the oven is currently baking something or not</summary>
    private bool isBaking = false;
    /// <summary>The amount of time left for the oven to bake food</summary>
    public float ovenTimeRemaning = 0;
    /// <summary>A check to make sure the font pulsing of the oven timer is not started again</summary>
    private bool hasPulsingStarted = false;
    /// <summary>If the oven text scale is increasing, used to make the bake timer pulse</summary>
    private bool increaseScale = false;

    /// <summary>The prefab fire that starts if the grandma did not take the food out of the oven in time</summary>
    public GameObject fireConsequence;
    /// <summary>The candy bowl the toddler must steal from for granny to see this puzzle</summary>
    public GameObject candyBowl;
    /// <summary>Describes if the fire hazard has already started or not</summary>
    private bool hasFireStarted = false;
    //Describes the max size the fonts needs to get to
    private float maxFontSize = 75;
    #endregion

    #region Demon fields

    /// <summary>The left gate door</summary>
    public Transform leftDoor;
    /// <summary>The right gate door</summary>
    public Transform rightDoor;
    
    /// <summary> A reference to the demon</summary>
    public SPDemonAI demon;
    /// <summary> the vertical gate in front of the toddler and grandma</summary>
    public GameObject verticalGate;
    /// <summary> The amount of candy the toddler gave the demon</summary>
    private int offeringAmount = 0;
    #endregion
    #region Unique functions

    /// <summary>
    /// The fade screen is shown first, and BeginFading runs 4 seconds later.
    /// </summary>
    protected override void AfterStart()
    {
        EnableTextUI();

        //Fades the screen away
        this.fadeScreen.gameObject.SetActive(true);
        Invoke("BeginFading", 4f);
    }

    /// <summary>
    /// The clock starts at 10:00 pm. No server time request is made here, and the first level
    /// canvas child is shown directly.
    /// </summary>
    protected override void SetLevelVariables()
    {
        AmPmString = "pm";

        hourHand = 10;
        targetTime = 12;

        levelCanvas.transform.GetChild(0).gameObject.SetActive(true);
    }

    private void EnableTextUI()
    {
        missionText.transform.parent.gameObject.SetActive(true);
        timerText.transform.parent.gameObject.SetActive(true);
    }


    /// <summary>
    /// This manages the optional quest on the fire task that the grandma has to do. If she does not do this task, a fire starts in the oven.
    /// </summary>
    protected void FixedUpdate()
    {
        #region Ovens

        //If the toddler placed the pizza in the oven, it will start a clock, which is running in this update loop. If this clock ever ends before the grandma notices the pizza, a fire will start. 
        if (isBaking)
        {
            //We remove the time remaning from delta time. 
            ovenTimeRemaning -= Time.deltaTime;

            //Round the variable so we don't get floats which are very huge
            ovenTimeRemaning = (float)System.Math.Round(ovenTimeRemaning, 2);

            //Display the time on screen
            ovenTimer.text = ovenTimeRemaning.ToString();

            // Remaining time keeps counting below zero. Above 0 is white, 0 to -10 green, -10 to
            // -20 yellow and pulsing, -20 to -30 red with a cap of 100, and below -30 starts the
            // fire.
            if (ovenTimeRemaning > 0)//If the oven time is still greater than 0
            {
                //Change the color back to white since it has alot of time left
                ovenTimer.color = Color.white;
            }
            else if (ovenTimeRemaning > -10 && ovenTimeRemaning <= 0)//If the oven time is between -10 and 0
            {
                //Change the color to green since the timer has run out
                ovenTimer.color = Color.green;

            }
            else if(ovenTimeRemaning > -20)//If the oven time is between -10 and -20
            {
                //If the font pulsing is not started
                if (hasPulsingStarted == false)
                {
                    // Pulsing starts at a cap of 75 in the yellow band. Once started it never
                    // stops while baking, even after the red band.
                    maxFontSize = 75;
                    //Start the pulsing and make sure the font increase is set to yes. 
                    hasPulsingStarted = true;
                    increaseScale = true;
                }
                //Change the color to yellow since it is running out of time, and the timer sign is in a pulsing effect 
                ovenTimer.color = Color.yellow;

            }
            else if (ovenTimeRemaning > -30)//If the oven time is between -20 and -30
            {
                //Increase the max font size 
                maxFontSize = 100;
                //Change the color to red since its no bueno 
                ovenTimer.color = Color.red;
            }
            else
            {
                //We then check if the fire is started. If it is not, then it will start
                if (hasFireStarted == false)
                {
                    // The flag is set before spawning, so the fire is created once even though
                    // baking keeps counting down.
                    hasFireStarted = true;
                    StartFireConsequence();
                }
            }

            //We then check if the font pulsing is running
            if (hasPulsingStarted == true)
            {

                //Get the font size scale
                float fontSize = ovenTimer.fontSize;
                //Get the increase scale, if  the timer is going up or not
                if (increaseScale == true)
                {

                    //We then increase the font size var so that the text grows
                    fontSize++;
                    // The current size is checked before the step applies, so the size overshoots
                    // by one. With a cap of 75, the text ranges from 49 to 76.
                    if (ovenTimer.fontSize >= maxFontSize)
                    {
                        //Stop the increase
                        increaseScale = false;
                    }
                }
                //if the increase value is false, then decrease the font size value so that the text shrink
                else
                {
                    //subtract it 
                    fontSize--;
                    if (ovenTimer.fontSize <= 50)
                    {
                        //Increase it again
                        increaseScale = true;
                    }
                }
                ovenTimer.fontSize = (int)fontSize;
            }
        }

        #endregion
    }

    public void StartFireConsequence()
    {
        // Spawns at a fixed world position, not relative to any object.
        GameObject.Instantiate(fireConsequence, new Vector3(9.56f, 2.12f, -8), Quaternion.identity);
    }

    /// <summary>
    /// Exact string match. Strings that match no branch do nothing.
    /// </summary>
    public override void LevelSpecificFunction(string parameter)
    {
        if(parameter== "FireWasExtinguished"){
            FireWasExtinguished();
        }
        else if (parameter == "HouseBurnedDown")
        {
            ToddlerWonByHouseBurning();
        }
        else if (parameter == "GrannyWonByDemon")
        {
            GrannyWonByDemon();
        }
        else if (parameter == "GrannyLostByDemon")
        {
            GrannyLostByDemon();
        }
        else if (parameter == "JudgeOffering")
        {
            JudgeOffering();
        }
        else if (parameter == "PlaceOnPedestal")
        {
            PlaceCookingTraysOnPedestal();
        }
        else
        {
            if (parameter == "DropCookingTray")
            {
                DropCookingTrays();
            }

            if (parameter == "FireStarted")
            {
                UpdateGrannysTaskUI();
            }
            else if (parameter == "OpenDoors")
            {
                OpenDoors();
            }
            else if(parameter == "FireWasExtinguished")
            {
                //We must update the task UI tho 
                GrannyTaskManager.instance.StartNextTask();
                DisableOvenTimer();
            }
            else if (parameter == "PlaceInOven")
            {
                EnableOvenTimer();
            }
            else if (parameter == "TurnOvenOff")
            {
                DisableOvenTimer();
            }
        }
    }


    //Drop cooking trays function
    private void DropCookingTrays()
    {
        // Only affects a granny whose animator has IsHoldingTray set. The flag is cleared, and any
        // cooking tray under a "hand_L" transform is destroyed.
        foreach (KeyValuePair<string, GameObject> player in SPGameManager.playersList)
        {
            SPIMS player_IMS = player.Value.GetComponent<SPIMS>();

            if (player_IMS.tag == "Granny")
            {
                //Check if she's holding something
                if(player_IMS.animator.GetBool("IsHoldingTray") == true)
                {
                    player_IMS.animator.SetBool("IsHoldingTray", false);
                    
                    //If she is, loop through her children until you find hand_L
                    //That's where cooking tray should be
                    Transform[] children = player_IMS.hipTarget.GetComponentsInChildren<Transform>();

                    foreach(Transform child in children)
                    {
                        if (child.name == "hand_L")
                        {
                            foreach (Transform grandchild in child)
                            {
                                //Found her cooking tray
                                if(grandchild.GetComponent<SPCookingTrayTask>() != null)
                                {
                                    //Remove the tray
                                    GameObject.Destroy(grandchild.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
    
    
    /// <summary>
    /// Moves the held tray to a fixed pedestal pose in world space and records its cookie count for
    /// JudgeOffering.
    /// </summary>
    private void PlaceCookingTraysOnPedestal()
    {
        foreach (KeyValuePair<string, GameObject> player in SPGameManager.playersList)
        {
            SPIMS player_IMS = player.Value.GetComponent<SPIMS>();

            if (player_IMS.tag == "Granny")
            {
                //Check if she's holding something
                if (player_IMS.animator.GetBool("IsHoldingTray") == true)
                {
                    player_IMS.animator.SetBool("IsHoldingTray", false);

                    //If she is, loop through her children until you find hand_L
                    //That's where cooking tray should be
                    Transform[] children = player_IMS.hipTarget.GetComponentsInChildren<Transform>();

                    foreach (Transform child in children)
                    {
                        if (child.name == "hand_L")
                        {
                            foreach (Transform grandchild in child)
                            {
                                //Found her cooking tray
                                if (grandchild.GetComponent<SPCookingTrayTask>() != null)
                                {
                                    // Unparented first, so the position and angles set next are
                                    // world values, not offsets from the hand.
                                    grandchild.SetParent(null);

                                    grandchild.transform.position = new Vector3(-57.497f, 4.584f, -147.600f);
                                    grandchild.transform.localEulerAngles = new Vector3(-180f, -30f, -180.000f);

                                    SPCookingTrayTask cookingTray = grandchild.GetComponent<SPCookingTrayTask>();

                                    // The last tray placed overwrites the offering; amounts never
                                    // add up.
                                    offeringAmount = cookingTray.CurrentAmountOfCookies;

                                    cookingTray.PlaceOnPedestal();
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 4 or more cookies sends the demon after the toddler, and 3 or fewer after the granny, each
    /// with a 3 second delay. The gate opens in both cases.
    /// </summary>
    private void JudgeOffering()
    {
        if(offeringAmount > 3)
        {
            demon.SetDemonTargetWithDelay("Toddler", 3f);
        }
        else
        {
            demon.SetDemonTargetWithDelay("Granny", 3f);
        }

        verticalGate.GetComponent<Animator>().SetBool("Open", true);
        verticalGate.GetComponent<AudioSource>().Play();

    }
    private void UpdateGrannysTaskUI()
    {
    }

    //Display text labeling the fire
    private string OvenFireText()
    {
        return "THE OVEN IS ON FIRE! Quick, grab the fire extinguisher from the kitchen!";
    }

    //Control ovens timer
    private void EnableOvenTimer()
    {
        //Enable oven timer
        ovenTimer.transform.parent.gameObject.SetActive(true);
        //Let oven timer tick
        isBaking = true;
    }
    //Control ovens timer
    private void DisableOvenTimer()
    {
        //Disable oven timer
        ovenTimer.transform.parent.gameObject.SetActive(false);
        //Stop oven timer
        isBaking = false;
    }


    /// <summary>
    /// Open the gates. This comes into play for the demon final puzzle
    /// </summary>
    private void OpenDoors()
    {
        // A zero local rotation is the open pose for both doors.
        rightDoor.localEulerAngles = new Vector3();

        leftDoor.localEulerAngles = new Vector3();
    }

    /// <summary>
    /// Reports the task as done and stops the oven countdown, so the colour bands and fire no
    /// longer advance.
    /// </summary>
    private void FireWasExtinguished()
    {
        SPGrannyTaskManager.instance.OnTaskCompleted();

        DisableOvenTimer();
    }
    #endregion

    #region End Game Functions

    /// <summary>
    /// This is an end game function, the demon will lead to the grandchild's doom in this case.
    /// </summary>
    public void GrannyWonByDemon()
    {
        // The text shown depends on whether the local player is the toddler, and EndGame then
        // freezes both players.
        string textForToddler = "The demon killed you...";
        string textForGranny = "Yay the demon killed your grandson!";

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        EndGame();
    }

    /// <summary>
    /// This is an end game function, the demon will lead to the grandmas doom in this case. 
    /// </summary>
    public void GrannyLostByDemon()
    {
        string textForToddler = "Yay the demon killed your grandma!";
        string textForGranny = "Yay the demon killed your grandma!";

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        EndGame();
    }

    //Called when grandma wins
    public override void GrannyWon()
    {
        string textForToddler = "You didnt kill your grandmother in time...";
        // The granny's text depends on the language filter setting.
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
        //END GAME
        EndGame();
    }

    /// <summary>
    /// This is an end game function, the child has burned the house down, so the toddler wins. Similar to the functions above
    /// </summary>
    public void ToddlerWonByHouseBurning()
    {
        string textForToddler = "Yay! You burned the house down! Toddler wins";
        string textForGranny = "Oh no! Your house burned down! Toddler wins";

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        EndGame();
    }

    /// <summary>
    /// This is an end game function, basically the main way to win the game; The toddler kills the grandma
    /// </summary>
    public override void ToddlerWon()
    {
        string textForToddler = "Yay! The granny died!";
        string textForGranny = "Yay! The granny died!";

        //Display the end text for the local player
        if (isToddler)
        {
            this.endScreenText.text = textForToddler;
        }
        else
        {
            this.endScreenText.text = textForGranny;
        }

        EndGame();
    }

    /// <summary>
    /// handle the end game; Disable the text and other components from de main game loop
    /// </summary>
    private void EndGame()
    {
        // Both players are frozen before the end UI appears.
        DisablePlayers();

        //Hides the escape menu
        this.levelCanvas.transform.Find("EscapeMenu").gameObject.SetActive(false);
        // CancelInvoke then drops every pending Invoke on this component, including a BeginFading
        // that has not run yet, before the end-screen steps are scheduled.
        this.endScreenText.transform.parent.gameObject.SetActive(true);

        //Cancels invoke 
        CancelInvoke();

        //Disable end screen and shows the next one in five seconds
        Invoke("DisableEndScreen", 5.0f);
        // Both steps fire 5 seconds after the game ends, so the end text hides and the next screen
        // shows together.
        Invoke("ShowOtherEndScreen", 5.0f);
    }

    /// <summary>
    /// Hides the end text
    /// </summary>
    private void DisableEndScreen()
    {
        this.endScreenText.transform.parent.gameObject.SetActive(false);
    }
    /// <summary>
    /// Shows the end screen
    /// </summary>
    private void ShowOtherEndScreen()
    {
        this.endScreen.gameObject.SetActive(true);
    }

    /// <summary>
    /// Expects both a toddler and a granny to be found, since each result is used directly. The
    /// cursor is freed so the end screen can be clicked.
    /// </summary>
    private void DisablePlayers()
    {
        //Find toddler
        SPIMS toddlerIMS = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        //Prevent movement and actions
        toddlerIMS.CanCharacterMove(false);
        //Disable the IMS
        toddlerIMS.enabled = false;
        //Stop the camera movement
        toddlerIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;

        //Find grandma
        SPIMS grannyIMS = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
        //Prevent movement and actions
        grannyIMS.CanCharacterMove(false);
        //Disable the IMS
        grannyIMS.enabled = false;
        //Stop the camera movement
        grannyIMS.cam.GetComponent<RootMotion.CameraController>().enabled = false;

        //Unlock the cursor
        Cursor.lockState = CursorLockMode.None;
        //Make it visible
        Cursor.visible = true;

    }

    #endregion
}
