using UnityEngine;
using UnityEngine.UI;

public class SPEscapeMenu : MonoBehaviour {

    private GameObject escapeMenuHolder;
    private GameObject localPlayer;
    public Slider masterAudioSlider;
    public Slider musicAudioSlider;

    public void SetMouseX(Toggle toggle) {
        if (toggle.isOn) {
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

    public void MouseSensitivitySlider(Slider slider) {
        PlayerPrefs.SetFloat("MouseSensitivity", slider.value);
        // 1.0 is the default sensitivity, so moving the slider to any other value unticks the
        // sibling "SetToDefault" toggle.
        if (slider.value != 1.0f)
            slider.transform.parent.Find("SetToDefault").GetComponent<Toggle>().isOn = false;
        PlayerPrefs.Save();
    }

    public void SetMouseSensitivityToDefault(Slider slider) {

            // This must match the value Start writes when the key is missing.
            slider.value = 1.0f;
            PlayerPrefs.SetFloat("MouseSensitivity", 1.0f);


        PlayerPrefs.Save();
    }


    void Start() {

        // Cache the holder
        escapeMenuHolder = transform.Find("EscapeMenuHolder").gameObject;

        // TO prevent the cameracontrollerscript throw errors because of invalid values.
        if (PlayerPrefs.GetFloat("MouseSensitivity") == 0)
            PlayerPrefs.SetFloat("MouseSensitivity", 1.0f);

        SetMouseButtonToggles();
        // This runs after the sensitivity default is written, so the saved preferences are
        // consistent before Save is called.
        SetVolumeLevel();
    }

    /// <summary>
    /// Sets the volume level for both the background audio, and the global audio (caught audio etc.)
    /// </summary>
    private void SetVolumeLevel() {
        // Get the main audiosource so we can check the level from the audiosource so they stay up to date.
        AudioSource mainAudioSource = SPLevelManager.instance.transform.parent.GetComponent<AudioSource>();

        // If we already got a key saved for the background music volume - else.
        if (PlayerPrefs.HasKey("BackgroundMusicVolume")) {
            mainAudioSource.volume = PlayerPrefs.GetFloat("BackgroundMusicVolume");
        }
        else if (!PlayerPrefs.HasKey("BackgroundMusicVolume")) {
            // The defaults used when nothing has been saved yet are 0.15 for music and 0.5 for
            // master volume.
            mainAudioSource.volume = 0.15f;
        }

        // If we already got a key saved for the master volume - else.
        if (PlayerPrefs.HasKey("MasterVolume")) {
                AudioListener.volume = PlayerPrefs.GetFloat("MasterVolume");
        }
        else {
            AudioListener.volume = 0.50f;
        }


        // Change the slider value-handle so we can see where the audio-level is at.
        Slider musicAudioSlider = transform.GetChild(0).Find("ButtonHolder").Find("MusicAudio").Find("Slider").GetComponent<Slider>();
        // The sliders are set from the values actually applied, so they show the defaults on first
        // run.
        musicAudioSlider.value = mainAudioSource.volume;

        Slider masterAudioSlider = transform.GetChild(0).Find("ButtonHolder").Find("MasterAudioHolder").Find("Slider").GetComponent<Slider>();
        masterAudioSlider.value = AudioListener.volume;

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets the mouse axis toggles from the saved preferences
    /// </summary>
    private void SetMouseButtonToggles() {
        Transform[] children = transform.GetChild(0).GetComponentsInChildren<Transform>();

        foreach (Transform item in children) {
            if (item.name == "ToggleX") {
                // GetInt returns 0 for a missing key, so both axis toggles start unticked until
                // the player changes them.
                if (PlayerPrefs.GetInt("MouseX") == 0) {
                    item.GetComponent<Toggle>().isOn = false;
                }
                else {
                    item.GetComponent<Toggle>().isOn = true;
                }
            }
            else if (item.name == "ToggleY") {
                if (PlayerPrefs.GetInt("MouseY") == 0) {
                    item.GetComponent<Toggle>().isOn = false;
                }
                else {
                    item.GetComponent<Toggle>().isOn = true;
                }
            }


        }
    }

    private void GetLocalPlayer() {
        SPGameManager gm = FindObjectOfType<SPGameManager>();

        // The local player is found by tag, with the tag chosen by SPLevelManager. It stays null
        // if no registered player carries that tag.
        if (SPLevelManager.instance.isToddler)
        {
            localPlayer = SPGameManager.FindPlayerWithTag("Toddler");
        }
        else
        {
            localPlayer = SPGameManager.FindPlayerWithTag("Granny");
        }
    }

    public void SetMasterVolumeLevel() {
        AudioListener.volume = masterAudioSlider.value;
        PlayerPrefs.SetFloat("MasterVolume", masterAudioSlider.value);
        PlayerPrefs.Save();
    }

    public void SetBackgroundMusicVolumeLevel() {
        AudioSource mainAudioSource = SPLevelManager.instance.transform.parent.GetComponent<AudioSource>();
        mainAudioSource.volume = musicAudioSlider.value;
        PlayerPrefs.SetFloat("BackgroundMusicVolume", musicAudioSlider.value);
        PlayerPrefs.Save();
    }



    void Update() {
        // If we press escape.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // Enable that mouse.
            this.EnableCursor();
        }

        if (SPGameManager.playersList.Count > 0) {
            if (Input.GetKeyUp(KeyCode.Escape)) {
                // The player is looked up lazily on the first Escape and then cached.
                if (localPlayer == null)
                    this.GetLocalPlayer();
                if (!escapeMenuHolder.activeInHierarchy)
                    this.EnableEscapeMenu();

                else
                    this.DisableEscapeMenu();
            }

            else if (Input.GetMouseButtonUp(1) && escapeMenuHolder.activeInHierarchy) {
                this.DisableEscapeMenu();
            }
        }
    }

    /// <summary>
    /// Enables the escape menu, basically freezes the game as if the game were paused, with a multitude of other things.
    /// </summary>
    public void EnableEscapeMenu() {

        // First we check if we actually have a local player.
        if (localPlayer != null) {
            // A timeScale of 0 freezes physics and scaled time while the menu is open.
            // DisableEscapeMenu restores it to 1.
            Time.timeScale = 0;

            localPlayer.transform.Find("Canvas").gameObject.SetActive(false);
            escapeMenuHolder.SetActive(true);

            // Set all the children false (Since we don't know what stays and what doesn't, just in case we make a new child).
            for (int i = 0; i < escapeMenuHolder.transform.childCount; i++) {
                // Every child is hidden first, so the menu always reopens on its main page
                // whatever sub-panel was left showing.
                escapeMenuHolder.transform.GetChild(i).gameObject.SetActive(false);
            }

            // The escape children needs to have a back-ground image, control buttons etc. So set those true the move on.
            escapeMenuHolder.transform.Find("BackgroundImage").gameObject.SetActive(true);
            escapeMenuHolder.transform.Find("ButtonHolder").gameObject.SetActive(true);
            // The confirmation text is hidden so a half-finished exit prompt does not reappear.
            escapeMenuHolder.transform.Find("ButtonHolder").Find("ExitGameButton").Find("AreYouSureText").gameObject.SetActive(false);

            this.DisablePlayerBehaviours();
            this.EnableCursor();
        }
    }


    /// <summary>
    /// Disables the escape menu, eg deactivate the holder, enables the behaviours for the player
    /// </summary>
    public void DisableEscapeMenu() {
        // First we check if we actually have a local player.
        if (localPlayer != null) {
            Time.timeScale = 1;
            localPlayer.transform.Find("Canvas").gameObject.SetActive(true);
            escapeMenuHolder.SetActive(false);
            this.EnablePlayerBehaviours();
            this.DisableCursor();
        }
    }

    /// <summary>
    /// Hides the toddler's canvas and unlocks the camera cursor while the menu is open.
    /// </summary>
    private void DisablePlayerBehaviours() {
        // This always acts on the player tagged "Toddler", not on localPlayer, and it throws if no
        // such player is registered.
        SPIMS ims = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        ims.transform.Find("Canvas").gameObject.SetActive(false);
        // Always enable this.
        ims.enabled = true;
        ims.cam.enabled = true;
        ims.cam.gameObject.GetComponent<RootMotion.CameraController>().enabled = true;
        // The camera controller is told not to lock the cursor, otherwise it would re-lock the
        // cursor that EnableCursor just freed.
        ims.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = false;


    }


    private void EnablePlayerBehaviours() {
        SPIMS ims = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        ims.transform.Find("Canvas").gameObject.SetActive(true);
        // The cursor lock is handed back to the camera controller when the menu closes.
        ims.cam.gameObject.GetComponent<RootMotion.CameraController>().lockCursor = true;
    }



    /// <summary>
    /// Activiates the screen cursor
    /// </summary>
    private void EnableCursor() {

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Deactivates the screen cursor
    /// </summary>
    private void DisableCursor() {

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
