/*
 * Base level manager that subclasses extend through virtual hooks for task text, task progress,
 * win screens and level setup. Awake makes it a static singleton and sets the Toddler as the
 * default side. Start gathers ragdoll reset points, finds the sibling LevelCanvas, caches its UI
 * text and images, and sets the starting clock. One second later it turns off the Toddler task
 * particles on the Granny side. Each Update advances an in-game clock shown in the timer text, but
 * only once more than one player is registered. The task checks compare objects against the
 * current task indices that subclasses keep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SPLevelManager : MonoBehaviour
{
    public static SPLevelManager instance;
    private float fadeTimer = 3.0f;
    public bool isToddler;
    public SPIMS playerInstance;
    protected GameObject levelCanvas;
    public GameObject endScreen;

    [SerializeField]
    [Header("Toddler optional task objects")]
    protected GameObject[] toddlerTaskObjects;
    [SerializeField]
    [Header("Granny task objects")]
    protected GameObject[] grannyTaskObjects;

    public List<Transform> resetRagdollPositions = new List<Transform>();
    protected Text missionText;
    protected Text optionalTask;
    protected Text timerText, endScreenText;
    protected Image fadeScreen;
    protected int grannyTaskIndex, toddlerTaskIndex;
    protected int toddlerOptionalIndex;
    protected int grannyOptionalTaskIndex;

    protected float hourHand, minuteHand;
    protected float targetTime;
    protected string AmPmString;

    private void Awake() {
        // Only the first instance becomes the singleton. A duplicate is destroyed, yet the rest of
        // Awake still runs on it.
        if (instance == null) {
            instance = this;
        }
        else {
            Destroy(gameObject);
        }

        SetToddlerAsDefault();
        SetPlayersStartTaskText();
    }

    void SetToddlerAsDefault() {
        isToddler = true;
    }

    public virtual string SetPlayersStartTaskText() {
        return "";
    }

    public virtual void LevelSpecificFunction(string parameter) {} //an extra virtual for element in the level not directly from task

    /// <summary>
    /// Removes the retained Steam object, returns to scene 0 and restores the normal time scale.
    /// </summary>
    public void ExitGame()
    {
        if (SteamNetworkManager.Instance != null) { //destroy the steam object retained after game entry
            Destroy(SteamNetworkManager.Instance.gameObject);
        }


        SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
        SceneManager.LoadScene(0);
        Time.timeScale = 1;
    }

    protected void Start() {
        GetRagdollResetPositions();

        // LevelCanvas must be a sibling under this object's parent. SetUpUIScriptValues and
        // SetLevelVariables read levelCanvas, so this lookup has to come first.
        levelCanvas = transform.parent.Find("LevelCanvas").gameObject;
        SetUpUIScriptValues();
        SetLevelVariables();

        Invoke("DisableLightBeamForPlayers", 1);
        AfterStart();
    }

    void GetRagdollResetPositions() {
        // Only direct children of ResetPositions are collected, in hierarchy order.
        foreach (Transform t in transform.Find("ResetPositions")) {
            resetRagdollPositions.Add(t);
        }
    }

    protected void BeginFading() {
        StartCoroutine("FadeToGameScreen");
    }

    /// <summary>
    /// The 3-second alpha fade and fadeTimer's 3-second countdown run together. When both end, the
    /// fade screen is hidden and the players' UI is shown.
    /// </summary>
    protected IEnumerator FadeToGameScreen() {
        fadeScreen.CrossFadeAlpha(0, 3f, false);
        while (fadeTimer > 0) {
            fadeTimer -= Time.deltaTime;
            yield return null;
        }
        fadeScreen.gameObject.SetActive(false);
        EnablePlayersUI();
        yield return null;
    }

    protected void EnablePlayersUI() {
        // With isToddler set, only the Toddler player's Canvas is turned on; the health bar holder
        // is shown in every case.
        foreach(KeyValuePair<string, GameObject> player in SPGameManager.playersList) {
            if (isToddler) {
                if (player.Value.tag == "Toddler") {
                    player.Value.transform.Find("Canvas").gameObject.SetActive(true);
                }
            }
        }

        levelCanvas.transform.Find("HealthBarHolder").gameObject.SetActive(true);
    }

    protected void RegisterOptionalItems() {
        foreach(Transform t in transform.Find("ToddlerOptionalTaskObjects")) {
        }
    }

    protected void DisableLightBeamForPlayers() {
        foreach(KeyValuePair<string, GameObject> player in SPGameManager.playersList) {
            if (player.Value.gameObject.tag == "Toddler") {
                foreach (GameObject grannyTaskObject in grannyTaskObjects) {
                }                
            }
            else if (player.Value.gameObject.tag == "Granny") { //disable toddler task lightbeams
                // For the Granny player, each Toddler task object's particle system stops looping
                // and is cleared. Every such object needs a ParticleSystem in its children.
                foreach (GameObject toddlerTaskObject in toddlerTaskObjects) {
                    toddlerTaskObject.GetComponentInChildren<ParticleSystem>().loop = false;
                    toddlerTaskObject.GetComponentInChildren<ParticleSystem>().Clear();
                }
            }
        }
    }

    /// <summary>
    /// Exactly the task object at grannyTaskIndex is active, and every other Granny task object is
    /// hidden.
    /// </summary>
    protected void ActivateLightBeamForCurrentGrannyTaskObject() {
        for (int i = 0; i < grannyTaskObjects.Length; i++) {
            if (i == grannyTaskIndex) {
                grannyTaskObjects[i].SetActive(true);
            }
            else {
                grannyTaskObjects[i].SetActive(false);
            }
        }
    }

    public void LoadMissionText(string playerTag) {
        if (playerTag == "Toddler") {
            LoadToddlerTaskText();
        }
        else if (playerTag == "Granny") {
            LoadGrannyTaskText();
        }
    }

    public virtual void LoadToddlerTaskText() {

    }

    public virtual void LoadGrannyTaskText() {

    }

    protected void SetUpUIScriptValues() {
        GameObject ui = levelCanvas.transform.Find("LevelUI").gameObject;
        missionText = ui.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        timerText = ui.transform.Find("TimerHolder").Find("Timer").GetComponent<Text>();
        endScreenText = ui.transform.Find("EndScreen").Find("EndText").GetComponent<Text>();
        fadeScreen = ui.transform.Find("FadeInScreen").GetComponent<Image>();
    }

    /// <summary>
    /// By default the clock starts at 11 am with a target of 12; subclasses can override this.
    /// </summary>
    protected virtual void SetLevelVariables() {
        AmPmString = "am";
        hourHand = 11;
        targetTime = 12;
        levelCanvas.transform.GetChild(0).gameObject.SetActive(true);
    }
    //Defaults
    protected virtual void AfterStart() {

    }

    protected void Update() {
        SetTimerText();
    }

    protected void SetTimerText() {
        if (hourHand >= targetTime) {
        }

        // Time only passes once at least two players are in the players list.
        if (SPGameManager.playersList.Count > 1) {
            // One in-game minute takes 4 real seconds, so an in-game hour takes 240 seconds.
            minuteHand += Time.deltaTime / 4f;
        }

        if (minuteHand >= 60f) {
            minuteHand = 0;
            hourHand += 1;

            // The clock flips am to pm when it reaches 12 and wraps 13 back to 1, so 11:59am
            // becomes 12:00pm.
            if (hourHand == 12) {
                if (AmPmString == "am") {
                    AmPmString = "pm";
                }
            }

            if (hourHand > 12) {
                hourHand = 1;
            }
        }

        // Single-digit minutes get a leading zero: hourHand 11 with minuteHand 5.7 shows
        // "11:05am".
        if (Mathf.FloorToInt(minuteHand) <= 9) {
            timerText.text = hourHand.ToString() + ":0" + Mathf.FloorToInt(minuteHand).ToString() + AmPmString;
        }
        else {
            timerText.text = hourHand.ToString() + ":" + Mathf.FloorToInt(minuteHand).ToString() + AmPmString;
        }
    }

    /// <summary>
    /// Toddler objects are matched against toddlerOptionalIndex and Granny objects against
    /// grannyTaskIndex. An index past the end of the array, or any other tag, returns false.
    /// </summary>
    public bool CheckTaskObjectWithTaskIndex(GameObject taskObject, string playerTag) {
        if (playerTag == "Toddler") {
            if (toddlerTaskObjects.Length > toddlerOptionalIndex) {
                if (taskObject == toddlerTaskObjects[toddlerOptionalIndex]) {
                    return true;
                }
            }
        }
        else if (playerTag == "Granny") {
            if (grannyTaskObjects.Length > grannyTaskIndex) {
                if (taskObject == grannyTaskObjects[grannyTaskIndex]) {
                    return true;
                }
            }

        }

        return false;
    }

    /// <summary>
    /// Calls are routed by player tag, and tags other than Toddler and Granny are ignored.
    /// </summary>
    public virtual void CheckTaskProgress(string playerTag) {
        if (playerTag == "Toddler") {
            CheckToddlerTaskProgress();
        }
        else if (playerTag == "Granny") {
            CheckGrannyTaskProgress();
        }
    }

    public virtual void CheckOptionalTaskProgress(string playerTag) {
        if (playerTag == "Toddler") {
            CheckToddlerOptionalTaskProgress();
        }
        else if (playerTag == "Granny") {
            CheckGrannyOptionalTaskProgress();
        }
    }

    protected virtual void CheckToddlerTaskProgress() {
        switch (toddlerTaskIndex) {
            case 0:
                break;
            case 1:
                break;

            case 2:
                break;

            case 3:
                break;
        }
    }

    protected virtual void CheckToddlerOptionalTaskProgress() {
        switch (toddlerOptionalIndex) {
            case 0:
                break;
            case 1:
                break;

            case 2:
                break;

            case 3:
                break;
        }
    }

    protected virtual void CheckGrannyTaskProgress() {
        switch (grannyTaskIndex) {
            case 0:
                break;

            case 1:
                break;

            case 2:
                break;

            case 3:
                break;
        }
    }

    protected virtual void CheckGrannyOptionalTaskProgress() {
        switch (grannyOptionalTaskIndex) {
            case 0:
                break;
            case 1:
                break;

            case 2:
                break;

            case 3:
                break;
        }
    }

    public virtual void GrannyWon()
    {
        Debug.Log("LevelManager Default class");

        // The end screen is the parent of the end text, and it is shown whichever side wins.
        endScreenText.transform.parent.gameObject.SetActive(true);
    }

    public virtual void ToddlerWon()
    {
        Debug.Log("LevelManager Default class");

        endScreenText.transform.parent.gameObject.SetActive(true);
    }

    public virtual void OnGrannyTaskComplete() {
        
    }

    public virtual void SetNewToddlerTask(int index) {
        
    }
}
