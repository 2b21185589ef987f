/*
 * Runs a networked level as a single shared instance. On Start it collects ragdoll reset points,
 * finds the level UI under the network manager's "LevelCanvas" and sets the in-game clock. It then
 * calls a subclass hook and fades the screen in. Progress and win events are sent by player tag
 * ("Toddler" or "Granny") to virtual per-role handlers that subclasses override. Networked events
 * go from a Command on the server to a ClientRpc on every client. Each client then reacts only for
 * its own local player, found by scanning the static GameManager.playersList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LevelManager : NetworkBehaviour {
    public bool EnableFog = false;
    /// <summary>
    /// Holds the first LevelManager to wake; any later one destroys its own GameObject in Awake.
    /// </summary>
    public static LevelManager instance;
    protected GameObject levelCanvas;
    protected Text missionText, optionalTask, timerText, endScreenText;
    protected Image fadeScreen;
    protected int grannyTaskIndex, toddlerTaskIndex, toddlerOptionalIndex, grannyOptionalTaskIndex;
    protected float hourHand, minuteHand, targetTime;
    protected string AmPmString;
    public List<Transform> resetRagdollPositions = new List<Transform>();
    public float fadeTimer = 3f;
    public int taskIndex = 0;

    public virtual void FindServerToCallLevelSpecificFunction(string playerTag) {
    }
    public virtual void LevelSpecificFunction(string playerTag) {
    }

    private void Awake() {
        if(instance == null) 
            instance = this; 
        else 
            Destroy(gameObject);
    }

    /// <summary>
    /// Order matters here: levelCanvas must be found before SetUpUIScriptValues reads children
    /// under it. The UI fields must be set before SetLevelVariables and Update, since Update writes
    /// timerText every frame.
    /// </summary>
    protected void Start() {
        GetRagdollResetPositions();
        levelCanvas = NetworkManager.singleton.transform.Find("LevelCanvas").gameObject;
        SetUpUIScriptValues();
        SetLevelVariables();
        AfterStart();
        if(NetworkController.instance.isTesting)
            FindObjectOfType<SpawnManager>().ForceSpawnForTesting();
    }
    /// <summary>
    /// Needs a child named "ResetPositions"; its children are added in hierarchy order.
    /// </summary>
    void GetRagdollResetPositions() {
        Transform resetFolder = transform.Find("ResetPositions");
        foreach(Transform pos in resetFolder)
            resetRagdollPositions.Add(pos);
    }
    protected void BeginFading() {
        StartCoroutine("FadeToGameScreen");
    }
    public virtual string SetPlayersStartTaskText() { Debug.LogError("Task UI not set");  return "Task UI not set"; }
    /// <summary>
    /// CrossFadeAlpha runs for 3 seconds while fadeTimer counts down separately each frame, so the
    /// image is hidden once fadeTimer reaches zero. With the default of 3 both finish together.
    /// fadeTimer is not reset, so if it is already zero the loop is skipped.
    /// </summary>
    protected IEnumerator FadeToGameScreen() {
        fadeScreen.CrossFadeAlpha(0, 3f, false);
        while(fadeTimer > 0) {
            fadeTimer -= Time.deltaTime;
            yield return null;
        }

        fadeScreen.gameObject.SetActive(false);
        EnablePlayersUI();
        // Only the local player's object asks the server whether everyone has spawned, so each
        // client sends this once.
        foreach(var player in GameManager.playersList) {
            if(player.Value.isLocalPlayer)
                player.Value.CallCmdCheckIfEveryoneSpawned();
        }
        ChatManager.instance.ChatHolder.gameObject.SetActive(true);
        ChatManager.instance.ChatLogs.gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Runs on the server and passes the call on to every client.
    /// </summary>
    [Command]
    public void CmdEnablePlayers() {
        RpcEnablePlayers();
    }
    [ClientRpc]
    void RpcEnablePlayers() {
        NetworkController.hasEveryoneSpawned = true;
        LobbyManager.instance.DisableAllUI();
        LobbyManager.instance.transform.Find("CanvasConnectingText").Find("WaitingForPlayers").gameObject.SetActive(false);
        foreach(var player in GameManager.playersList) {
            // Every client runs this, but each one acts only for its own local player.
            if(player.Value.isLocalPlayer) {
                player.Value.PTC.StoreGrannyPlayerIDAndSteamAliasForHPBars();
                player.Value.OnEveryoneLoadedIn();
            }
        }
    }

    /// <summary>
    /// Turns on the "Canvas" child of every listed player, not just the local one.
    /// </summary>
    protected virtual void EnablePlayersUI() {
        foreach(var player in GameManager.playersList) {
            player.Value.transform.Find("Canvas").gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Registers each child under its network id string, so each child must have a NetworkIdentity.
    /// </summary>
    protected void RegisterOptionalItems() {
        foreach(Transform optionalTaskObject in transform.Find("ToddlerOptionalTaskObjects")) {
            GameManager.RegisterOptionalItem(optionalTaskObject.GetComponent<NetworkIdentity>().netId.ToString(), optionalTaskObject.gameObject);
        }
    }
    /// <summary>
    /// Tags other than "Toddler" or "Granny" do nothing.
    /// </summary>
    public void LoadMissionText(string playerTag) {
        if(playerTag == "Toddler") {
            LoadToddlerTaskText();
        } else if(playerTag == "Granny") {
            LoadGrannyTaskText();
        }
    }
    public virtual void LoadToddlerTaskText() {
        
    }
    public virtual void LoadGrannyTaskText() {
        
    }
    //initial set up 
    protected void SetUpUIScriptValues() {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        missionText = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        timerText = levelUI.transform.Find("TimerHolder").Find("Timer").GetComponent<Text>();
        endScreenText = levelUI.transform.Find("EndScreen").Find("EndText").GetComponent<Text>();
        fadeScreen = levelUI.transform.Find("FadeInScreen").GetComponent<Image>();
    }
    /// <summary>
    /// The clock starts at 11:00am with targetTime 12. A host is both client and server, so only a
    /// pure client asks the server for its current time.
    /// </summary>
    protected virtual void SetLevelVariables() {
        AmPmString = "am";
        hourHand = 11;
        targetTime = 12;
        if(isClient) {
            if(!isServer)
                CmdSetClientServerTime();
        }
    }

    protected virtual void AfterStart() {}
    protected void Update() {
        SetTimerText();
    }
    /// <summary>
    /// The clock moves only while more than one player is listed. deltaTime/4 gives one in-game
    /// minute per 4 real seconds, so one hour takes 240 seconds.
    /// </summary>
    protected void SetTimerText() {
        if(GameManager.playersList.Count > 1)
            minuteHand += Time.deltaTime / 4f;

        // Example: minuteHand passes 60 at 11:59 am. It resets to 0 and hourHand becomes 12, which
        // switches "am" to "pm", showing 12:00pm. This only ever switches am to pm. An hour of 13
        // wraps to 1.
        if(minuteHand >= 60) {
            minuteHand = 0;
            hourHand += 1;

            //Sets  AM and PM Time
            if(hourHand == 12) {
                if(AmPmString == "am")
                    AmPmString = "pm";
            }
            if(hourHand > 12)
                hourHand = 1;
        }

        //Display correct time
        if(Mathf.FloorToInt(minuteHand) <= 9)   
            timerText.text = hourHand.ToString() + ":0" + Mathf.FloorToInt(minuteHand).ToString() + AmPmString;
        else
            timerText.text = hourHand.ToString() + ":" + Mathf.FloorToInt(minuteHand).ToString() + AmPmString;
    }
    /// <summary>
    /// Sends the check to the handler for the given role; unknown tags do nothing.
    /// </summary>
    public virtual void CheckTaskProgress(string playerTag) {
        if(playerTag == "Toddler") {
            CheckToddlerTaskProgress();
        } else if(playerTag == "Granny") {
            CheckGrannyTaskProgress();
        }
    }
    public virtual void CheckOptionalTaskProgress(string playerTag) {
        if(playerTag == "Toddler") {
            CheckToddlerOptionalTaskProgress();
        } else if(playerTag == "Granny") {
            CheckGrannyOptionalTaskProgress();
        }
    }

    /// <summary>
    /// Subclasses override these role handlers, keyed by each role's task index.
    /// </summary>
    protected virtual void CheckToddlerTaskProgress() {
        switch(toddlerTaskIndex) {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            default:
                break;
        }
    }
    protected virtual void CheckToddlerOptionalTaskProgress() {
        switch(toddlerOptionalIndex) {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// In this base class, grannyTaskIndex 3 is the only index that does anything: it starts the
    /// Granny win through the server.
    /// </summary>
    protected virtual void CheckGrannyTaskProgress() {
        switch(grannyTaskIndex) {
            case 0:
                break;
            case 1: 
                break;
            case 2:
                break;
            case 3:
                CmdGrannyWon();
                break;
            default:        
                break;
        }
    }
    protected virtual void CheckGrannyOptionalTaskProgress() {
        switch(grannyOptionalTaskIndex) {
            case 0:
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Server-side relay that makes every client show the Granny win screen.
    /// </summary>
    [Command]
    public void CmdGrannyWon() {
        RpcGrannyWon();
    }
    [ClientRpc]
	public virtual void RpcGrannyWon () {
        string toddlerText = "LevelManager Default class";
        string grannyText = "LevelManager Default class";
        Debug.Log("LevelManager Default class");
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        endScreenText.transform.parent.gameObject.SetActive(true);
	}
	public virtual void GrannyWon () {
        
    }
    public virtual void ToddlerWon () {

    }
    [Command]
    public void CmdToddlerWon () {
        RpcToddlerWon();
    }
    [ClientRpc]
	public virtual void RpcToddlerWon () {
        string toddlerText = "LevelManager Default class";
        string grannyText = "LevelManager Default class";
        Debug.Log("LevelManager Default class");
        SetLocalPlayersEndScreenText(toddlerText, grannyText);
        endScreenText.transform.parent.gameObject.SetActive(true);
    }
    /// <summary>
    /// Picks the message for the role of this client's local player. If no listed player is local,
    /// the text is left unchanged.
    /// </summary>
    protected void SetLocalPlayersEndScreenText(string _toddler, string _granny) {
         if(endScreenText == null)
            return;

        foreach(var player in GameManager.playersList) {
            if(player.Value.tag == "Toddler") {
                if(player.Value.GetComponent<NetworkIdentity>().isLocalPlayer) {
                    endScreenText.text = _toddler;
                }
            } else if(player.Value.tag == "Granny") {
                if(player.Value.GetComponent<NetworkIdentity>().isLocalPlayer) {
                    endScreenText.text = _granny;
                }
            }
        }
    }
    /// <summary>
    /// A host calls the Rpc directly; a client goes through the Command so the server broadcasts
    /// it. Either way RpcOnTaskComplete runs on every client.
    /// </summary>
    protected virtual void UpdateBothPlayersTaskText() {
        if(isServer)
            RpcOnTaskComplete();
        else 
            CmdOnTaskComplete();
    }
    public virtual void OnGrannyTaskComplete() {
     
    }
    [Command]
	public virtual void CmdOnGrannyCompletedTask (int index) {

	}
    [ClientRpc]
    protected virtual void RpcOnGrannyCompletedTask(int index) {

    }

    public virtual void SetNewToddlerTask(int index) {
        
    }

    [Command]
	public virtual void CmdOnTaskComplete () {
        RpcOnTaskComplete();
    }
    [ClientRpc]
    public virtual void RpcOnTaskComplete() {
        foreach(var player in GameManager.playersList) {
            if(player.Value.tag == "Toddler") {
                if(player.Value.GetComponent<NetworkIdentity>().isLocalPlayer) {
                    CheckTaskProgress(player.Value.tag);
                }
            } else if(player.Value.tag == "Granny") {
                if(player.Value.GetComponent<NetworkIdentity>().isLocalPlayer) {
                    CheckTaskProgress(player.Value.tag);
                }
            }
        }
    }
    /// <summary>
    /// The server replies with its own hour, minute and am/pm. Because the reply is a ClientRpc,
    /// every client, including the host, receives and applies it.
    /// </summary>
    [Command]
    public virtual void CmdSetClientServerTime () {
        RpcGetServerTime(hourHand, minuteHand, AmPmString);
    }
    [ClientRpc]
    public virtual void RpcGetServerTime (float serverHour, float serverMinute, string merdianTime) {
        // Turns on the first child of the level canvas, then overwrites the local clock so it
        // continues from the server's time.
        levelCanvas.transform.GetChild(0).gameObject.SetActive(true);
        hourHand = serverHour;
        minuteHand = serverMinute;
        AmPmString = merdianTime;
    }
}
