/*
 * Runs the in-game pause menu and keeps player settings in PlayerPrefs. Start reads the saved
 * values, applies the mouse-axis toggles, the music AudioSource on NetworkController and the
 * global AudioListener volume, then copies those volumes back onto the sliders. UI callbacks write
 * each change to PlayerPrefs and save it at once. Update watches for Escape unless a level fade is
 * running or chat reports typing, and once any player is listed it switches between
 * EnableEscapeMenu and DisableEscapeMenu. Opening turns off the local player's componentsToDisable
 * but keeps the camera running with an unlocked cursor, and closing restores them and relocks it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class EscapeMenu : NetworkBehaviour {

    /// <summary>
    /// Singleton set in Awake; any later EscapeMenu destroys its own GameObject, so the first one
    /// stays.
    /// </summary>
    public static EscapeMenu instance;
    GameObject escapeMenuHolder;
    /// <summary>
    /// Filled lazily by GetLocalPlayer on an Escape press; while null, Enable and DisableEscapeMenu
    /// only change isEscapeEnabled.
    /// </summary>
    ItemManagerScript localPlayer;

    public Slider masterAudioSlider;
    public Slider musicAudioSlider;

    /// <summary>
    /// Static flag for other scripts; it is set even when localPlayer is null and nothing is shown.
    /// </summary>
    public static bool isEscapeEnabled = false;

    bool wasVolumeLevelSetAtStart = false;

    /// <summary>
    /// Stores 1 for on and 0 for off under MouseX; SetMouseButtonToggles treats any non-zero value
    /// as on.
    /// </summary>
    public void SetMouseX(Toggle toggle) {

        if(toggle.isOn) {
            PlayerPrefs.SetInt("MouseX", 1);
        }

        else {
            PlayerPrefs.SetInt("MouseX", 0);
        }

        PlayerPrefs.Save();
    }
    public void SetMouseY(Toggle toggle) {

        if (toggle.isOn) {
            PlayerPrefs.SetInt("MouseY", 1);
        }

        else {
            PlayerPrefs.SetInt("MouseY", 0);
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Saves the raw slider value; any value other than 1 clears the sibling SetToDefault toggle,
    /// which must exist under the slider's parent.
    /// </summary>
    public void MouseSensitivitySlider(Slider slider) {
        PlayerPrefs.SetFloat("MouseSensitivity", slider.value);

        if(slider.value != 1) slider.transform.parent.Find("SetToDefault").GetComponent<Toggle>().isOn = false;

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Resets both slider and stored preference to 1, the same default Start writes when the key is
    /// missing.
    /// </summary>
    public void SetMouseSensitivityToDefault(Slider slider) {

        slider.value = 1;
        PlayerPrefs.SetFloat("MouseSensitivity", 1f);

        PlayerPrefs.Save();
    }

    public void SetMasterVolumeLevel() {

        // AudioListener.volume scales every sound heard, so this slider is the master level;
        // SetVolumeLevel restores the saved value next start.
        AudioListener.volume = masterAudioSlider.value;

        PlayerPrefs.SetFloat("MasterVolume", masterAudioSlider.value);

        PlayerPrefs.Save();
    }

    public void SetBackgroundMusicVolumeLevel() {

        // Music plays from the AudioSource on NetworkController's object, so only that source
        // changes here.
        AudioSource audioSource = NetworkController.instance.GetComponent<AudioSource>();

        audioSource.volume = musicAudioSlider.value;

        PlayerPrefs.SetFloat("BackgroundMusicVolume", musicAudioSlider.value);

        PlayerPrefs.Save();
    }


    private void Awake() {

        if (instance == null) {

            instance = this;
        }

        else {

            Destroy(gameObject);
        }
    }

    void Start() {

        escapeMenuHolder = transform.Find("EscapeMenuHolder").gameObject;

        // Seeds a sensitivity of 1 on first run; the Save in SetVolumeLevel writes it out.
        if (!PlayerPrefs.HasKey("MouseSensitivity") ) PlayerPrefs.SetFloat("MouseSensitivity", 1f);

        SetMouseButtonToggles();
        SetVolumeLevel();

        wasVolumeLevelSetAtStart = true;


    }

    void SetMouseButtonToggles() {

        // Without includeInactive only active transforms are returned. Missing MouseX or MouseY
        // keys read as 0, so a first run shows both toggles off.
        Transform[] children = transform.GetChild(0).GetComponentsInChildren<Transform>();

        foreach (Transform trans in children) {

            if (trans.name == "ToggleX") {

                if (PlayerPrefs.GetInt("MouseX") == 0) {
                    trans.GetComponent<Toggle>().isOn = false;
                }

                else {
                    trans.GetComponent<Toggle>().isOn = true;
                }
            }

            else if (trans.name == "ToggleY") {

                if (PlayerPrefs.GetInt("MouseY") == 0) {
                    trans.GetComponent<Toggle>().isOn = false;
                }

                else {
                    trans.GetComponent<Toggle>().isOn = true;
                }
            }
        }
    }

    void SetVolumeLevel() {

        AudioSource audioSource = NetworkController.instance.GetComponent<AudioSource>();

        if (PlayerPrefs.HasKey("BackgroundMusicVolume")) {

            audioSource.volume = PlayerPrefs.GetFloat("BackgroundMusicVolume");
        }
        else if (!PlayerPrefs.HasKey("BackgroundMusicVolume")) {

            // With no saved music level the source starts at 0.15, and the master level at 0.5.
            // These defaults are applied but not written to PlayerPrefs.
            audioSource.volume = 0.15f;

        }

        if (PlayerPrefs.HasKey("MasterVolume")) {

            AudioListener.volume = PlayerPrefs.GetFloat("MasterVolume");
        }
        else {
            AudioListener.volume = 0.5f;
        }

        // These locals shadow the public slider fields; found by hierarchy path, they are set from
        // the volumes just applied so the UI shows whichever saved or default value was used.
        Slider musicAudioSlider = transform.GetChild(0).Find("ButtonHolder").Find("MusicAudio").Find("Slider").GetComponent<Slider>();
        musicAudioSlider.value = audioSource.volume;

        Slider masterAudioSlider = transform.GetChild(0).Find("ButtonHolder").Find("MasterAudioHolder").Find("Slider").GetComponent<Slider>();
        masterAudioSlider.value = AudioListener.volume;

        PlayerPrefs.Save();

    }

    void GetLocalPlayer() {

        GameManager gm = FindObjectOfType<GameManager>();

        // Without a GameManager localPlayer stays null, so the next Escape press looks again.
        if (gm != null) {

            localPlayer = GameManager.FindLocalPlayer();

        }
    }

    void Update() {

        // Escape is ignored during a level fade and while chat is typing.
        if(LevelManager.instance != null && LevelManager.instance.fadeTimer > 0) {
            return;
        }
        
        if (ChatManager.instance.IsTyping) {
            return;
        }


        // The cursor is freed on every Escape release, even with no players; when the press closes
        // the menu, DisableEscapeMenu relocks it later in the same frame.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            EnableCursor();
        }


        if (GameManager.playersList.Count > 0) {

                if (Input.GetKeyUp(KeyCode.Escape)) {

                    if (localPlayer == null) GetLocalPlayer();

                    // Decided by the holder's active state, not isEscapeEnabled; the two differ if
                    // Escape was pressed while localPlayer was null.
                    if (!escapeMenuHolder.activeInHierarchy) {


                        EnableEscapeMenu();
                    }

                    else {

                        DisableEscapeMenu();

                    }
                    
                }
        }
            
    }

    public void EnableEscapeMenu() {

        isEscapeEnabled = true;

        if(localPlayer != null) {

            // Opens on the main screen: all holder children are hidden, then the background, close
            // button and button holder are shown, and the exit confirmation text is reset to
            // hidden.
            escapeMenuHolder.SetActive(true);

            // disable all menu screens
            for (int i = 0; i < escapeMenuHolder.transform.childCount; i++) escapeMenuHolder.transform.GetChild(i).gameObject.SetActive(false);

            // set the first screen in the hirearchy as the default
            escapeMenuHolder.transform.Find("BackgroundImage").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("CloseMenuButton").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("ButtonHolder").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("ButtonHolder").Find("ExitGameButton").Find("AreYouSureText").gameObject.SetActive(false);

            DisablePlayerBehaviours();
            EnableCursor();
        }
    }

    public void DisableEscapeMenu() {

        isEscapeEnabled = false;


        if(localPlayer != null) {

            escapeMenuHolder.SetActive(false);

            EnablePlayerBehaviours();
            DisableCursor();
        }
    }

    void DisablePlayerBehaviours() {

        // Turns off every listed component, then re-enables the item script, its camera and camera
        // controller with lockCursor off, so the view keeps rendering while the mouse is free.
        Behaviour[] componentsInPlayers = localPlayer.GetComponent<Player_Network>().componentsToDisable;

        foreach (Behaviour b in componentsInPlayers) {

            b.enabled = false;
        }

        // After everyone has spawned the third-person control and character components are also
        // re-enabled; before that only the item script and camera are.
        if (!NetworkController.hasEveryoneSpawned) {

            ItemManagerScript ims = localPlayer;
            ims.enabled = true;
            ims.cam.enabled = true;
            ims.cam.gameObject.GetComponent<RootMotion.CameraController>().enabled = true;
            ims.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = false;
        }

        else {

            localPlayer.GetComponent<MyThirdPersonUserControl>().enabled = true;
            localPlayer.GetComponent<MyThirdPersonCharacter>().enabled = true;

            ItemManagerScript ims = localPlayer;
            ims.enabled = true;
            ims.cam.enabled = true;
            ims.cam.gameObject.GetComponent<RootMotion.CameraController>().enabled = true;
            ims.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = false;
        }
    }

    void EnablePlayerBehaviours() {

        // Before everyone has spawned nothing is restored, so the listed components stay off and
        // lockCursor stays false, though DisableEscapeMenu still locks the cursor.
        if (!NetworkController.hasEveryoneSpawned) return;

        Behaviour[] componentsInPlayers = localPlayer.GetComponent<Player_Network>().componentsToDisable;

        ItemManagerScript ims = localPlayer;
        ims.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = true;

        foreach (Behaviour b in componentsInPlayers) {

            b.enabled = true;
        }
    }

    void EnableCursor() {

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void DisableCursor() {

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void UNetVersion() {

    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
        // Returning false reports no changed state, so this behaviour adds nothing to network
        // updates.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
    }
}
