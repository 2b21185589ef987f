/*
 * Runs the text chat UI. Update watches Enter and Escape to open the chat bar, send its text, and
 * close it again; text goes out through the local player's PlayerTaskController or, when there is
 * none, through SteamNetworkManager. Opening chat frees the cursor and switches off the local
 * player's control components, and closing chat relocks them and schedules a fade. ReceiveText
 * adds each incoming line to the log, trims old lines and restarts the fade timer. Every Invoke of
 * DisableChat or FadeTextBox is preceded by a CancelInvoke, so at most one of each is pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;

    /// <summary>
    /// Each UI reference below is looked up once under LobbyManager.instance and then cached; if a
    /// named child is missing, Find returns null and the .gameObject access throws.
    /// </summary>
    GameObject chatHolder;
    public GameObject ChatHolder { get { if (chatHolder == null) { chatHolder = LobbyManager.instance.transform.Find("ChatCanvas").Find("ChatHolder").gameObject; } return chatHolder; } }

    GameObject chatLogs;
    public GameObject ChatLogs { get { if (chatLogs == null) { chatLogs = LobbyManager.instance.transform.Find("ChatCanvas").Find("ChatHolder").Find("ChatLogs").gameObject; } return chatLogs; } }

    GameObject textMiniPrefab;
    public GameObject TextMiniPrefab { get { if (textMiniPrefab == null) { textMiniPrefab = ChatHolder.transform.Find("ChatLogs").Find("TextMiniPrefab").gameObject; } return textMiniPrefab; } }

    GameObject textHolder;
    public GameObject TextHolder { get { if (textHolder == null) { textHolder = ChatHolder.transform.Find("ChatLogs").Find("TextHolder").gameObject; } return textHolder; } }

    PlayerTaskController localPlayer;
    public PlayerTaskController LocalPlayer
    {
        get
        {
            // Unity objects compare equal to null once destroyed, so a stale or missing player
            // triggers a fresh search; if no entry has isLocalPlayer, this stays null and callers
            // fall back.
            if (localPlayer == null)
            {
                foreach (KeyValuePair<string, ItemManagerScript> character in GameManager.playersList)
                {
                    if (character.Value.isLocalPlayer)
                    {
                        localPlayer = character.Value.PTC;
                        break;
                    }
                }
            }
            return localPlayer;
        }
    }

    InputField inputField;
    public InputField InputField { get { if (inputField == null) { inputField = ChatHolder.transform.Find("ChatBar").GetComponent<InputField>(); } return inputField; } }

    public bool IsTyping
    {
        get
        {
            if (InputField.isFocused)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    [SerializeField] float chatFadeTimer;
    [SerializeField] float maxChatFadeTimer;
    /// <summary>
    /// Seconds left before Update reacts to keys again; set to maxChatCD after each send, so for
    /// 0.2 s all chat keys are ignored.
    /// </summary>
    float chatCD;
    float maxChatCD = 0.2f;

    private void Awake()
    {
        // Keeps the first instance; any later ChatManager destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void MoveToLobbyPosition()
    {
        ChatHolder.transform.position = ChatHolder.transform.parent.Find("InLobbyPosition").transform.position;

        ChatHolder.gameObject.SetActive(true);
        ChatLogs.transform.Find("BlackBackGround").GetComponent<Image>().enabled = true;
        EnableChat();

    }
    public void MoveToInGamePosition()
    {
        ChatHolder.transform.position = ChatHolder.transform.parent.Find("InGamePosition").transform.position;

        ChatHolder.gameObject.SetActive(false);
        ChatLogs.transform.Find("BlackBackGround").GetComponent<Image>().enabled = false;
        DisableChat();
    }
    private void OnDestroy()
    {
        // Drops pending DisableChat or FadeTextBox calls so they cannot fire on a destroyed
        // object.
        CancelInvoke();
    }
    // Update is called once per frame
    void Update()
    {
        if (chatCD > 0)
        {
            chatCD -= Time.deltaTime;
        }
        else
        {

            //for when in main menu
            if ( StartMenuScript.instance == null)
            {
                // Without a StartMenuScript, chat input waits until every player has spawned and
                // any level fade has finished.
                if ( GameManager.playersList.Count > 0 && !NetworkController.hasEveryoneSpawned )
                {
                    return;
                }

                if ( LevelManager.instance != null && LevelManager.instance.fadeTimer > 0f )
                {
                    return;
                }
            }

            if ( EscapeMenu.isEscapeEnabled ) return;


            if (Input.GetKeyUp(KeyCode.Return))
            {
                // Enter while the bar is focused sends. The player path sends even empty text,
                // while the Steam path skips empty text.
                if (IsTyping && InputField.isFocused)
                {
                    if (LocalPlayer != null)
                    {
                        LocalPlayer.SendText(LobbyManager.instance.PlayersSteamAlias, InputField.text);
                        InputField.text = "";
                        chatCD = maxChatCD;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(InputField.text))
                        {
                            SteamNetworkManager.Instance.SendChatMessage(InputField.text);
                            InputField.text = "";
                            chatCD = maxChatCD;
                        }
                    }

                }
                else
                {
                    // Enter while not typing opens the chat bar instead of sending.
                    EnableChat();
                }
            }

            if (IsTyping)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    CancelInvoke("DisableChat");
                    // The 0.1 s delay defers DisableChat to a later frame rather than running it
                    // during this key handling.
                    Invoke("DisableChat", 0.1f);
                    InputField.text = "";
                }
            }
        }
    }

    public void EnableChat()
    {
        ChatLogs.gameObject.SetActive(true);
        DisablePlayerBehaviours();
        InputField.Select();
        // Cancels a scheduled fade and stops any running FadeChatBox coroutine, then restores full
        // visibility.
        CancelInvoke("FadeTextBox");
        StopAllCoroutines();
        ResetAlphaToChatUI();
    }
    public void InputFieldOnLoseFocus()
    {
        CancelInvoke("DisableChat");
        Invoke("DisableChat", 0.1f);
        InputField.text = "";
    }
    void DisableChat()
    {
        CancelInvoke("FadeTextBox");
        Invoke("FadeTextBox", 3f);
        EnablePlayerBehaviours();
    }
    /// <summary>
    /// Does nothing to components while spectating, but the cursor is still unlocked below.
    /// </summary>
    void DisablePlayerBehaviours()
    {
        if ( LocalPlayer == null ) return;


        if (!LocalPlayer.IMS.GetComponent<SpectateScript>().enabled)
        {

            Behaviour[] componentsToDisable = LocalPlayer.GetComponent<Player_Network>().componentsToDisable;
            foreach (Behaviour component in componentsToDisable)
            {
                component.enabled = false;
            }
            if (!NetworkController.hasEveryoneSpawned)
            {
                // After the loop, IMS and its camera are switched on; once everyone has spawned,
                // IMS's Canvas child is shown as well.
                LocalPlayer.IMS.enabled = true;
                LocalPlayer.IMS.cam.enabled = true;
            }
            else
            {
                LocalPlayer.IMS.enabled = true;
                LocalPlayer.IMS.cam.enabled = true;
                LocalPlayer.IMS.transform.Find("Canvas").gameObject.SetActive(true);
            }
            LocalPlayer.IMS.CanCharacterMove(false);
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    void EnablePlayerBehaviours()
    {
        // Mirror of DisablePlayerBehaviours: it re-enables the same component list and locks and
        // hides the cursor.
        if (LocalPlayer == null) return;

        if (!LocalPlayer.IMS.GetComponent<SpectateScript>().enabled)
        {
            Behaviour[] componentsToDisable = LocalPlayer.GetComponent<Player_Network>().componentsToDisable;
            LocalPlayer.IMS.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = true;

            foreach (Behaviour component in componentsToDisable)
            {
                component.enabled = true;
            }
            LocalPlayer.IMS.CanCharacterMove(true);
        }
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    public void ReceiveText(string steamName, string message)
    {
        ChatLogs.gameObject.SetActive(true);
        ResetAlphaToChatUI();

        // Destroy is deferred to the end of the frame, so childCount does not shrink during the
        // loop; with 7 lines, indices 5 and 6 are removed, and with the new line added, 6 remain
        // until the next message.
        for (int i = 0; i < TextHolder.transform.childCount; i++)
        {
            if (i >= 5)
            {
                Destroy(TextHolder.transform.GetChild(i).gameObject);
            }
        }

        GameObject newText = Instantiate(TextMiniPrefab, TextHolder.transform);
        // For this exact message value, only the sender name is shown, without a colon or message
        // text.
        if ( message == "1072972-01987" )
        {
            newText.GetComponent<Text>().text = steamName;
        }
        else
        {
            newText.GetComponent<Text>().text = steamName + ": " + message;
        }
        

        // Index 0 puts the newest line first in TextHolder.
        newText.transform.SetSiblingIndex(0);

        CancelInvoke("FadeTextBox");
        Invoke("FadeTextBox", 5f);
    }
    public Coroutine FadeTextBoxCoroutine;
    /// <summary>
    /// While the user is typing, the fade is pushed back another 5 s instead of starting.
    /// </summary>
    void FadeTextBox()
    {
        if (InputField.isFocused)
        {
            CancelInvoke("FadeTextBox");
            Invoke("FadeTextBox", 5f);
        }
        else
        {
            FadeTextBoxCoroutine = null;
            FadeTextBoxCoroutine = StartCoroutine(FadeChatBox());
        }
    }
    /// <summary>
    /// Starts 3 s alpha fades on the backgrounds and lines, then hides ChatLogs after
    /// maxChatFadeTimer seconds.
    /// </summary>
    protected IEnumerator FadeChatBox()
    {
        chatFadeTimer = maxChatFadeTimer;

        while ( chatFadeTimer > 0 )
        {
            chatFadeTimer -= Time.deltaTime;
            ChatLogs.GetComponent<Image>().CrossFadeAlpha( 0f, 3f, false );
            ChatLogs.transform.Find("BlackBackGround").GetComponent<Image>().CrossFadeAlpha( 0f, 3f, false );
            foreach(Transform child in TextHolder.transform)
            {
                child.GetComponent<Text>().CrossFadeAlpha( 0f, 3f, false );
            }

            yield return null;
        }

        ChatLogs.gameObject.SetActive( false );
        yield return null;
    }
    void ResetAlphaToChatUI()
    {
        // A 0 s duration applies the alpha at once: 0.84 for the backgrounds and fully opaque for
        // each text line.
        ChatLogs.GetComponent<Image>().CrossFadeAlpha(0.84f, 0f, false);
        ChatLogs.transform.Find("BlackBackGround").GetComponent<Image>().CrossFadeAlpha(0.84f, 0f, false);
        foreach( Transform child in TextHolder.transform)
        {
            child.GetComponent<Text>().CrossFadeAlpha(1f, 0f, false);
        }
    }
}
