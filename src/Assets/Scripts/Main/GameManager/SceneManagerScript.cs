/*
 * A singleton that handles scene changes between the main menu (build index 0) and levels.
 * LoadSinglePlayerLevel disables SteamNetworkManager and plays the start menu's throw. After 2
 * seconds it destroys the NetworkController and LobbyManager objects and loads the level. The
 * sceneLoaded handler re-enables SteamNetworkManager whenever scene 0 loads. LeaveGame resets
 * lobby and network state and loads scene 0 directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneManagerScript : MonoBehaviour
{
    public int levelIndex;
    public static SceneManagerScript instance;
    public NetworkController networkController;

    void Awake()
    {
        // A second instance destroys its whole GameObject, so the first one stays as instance.
        if (instance == null) instance = this; else { Destroy(gameObject); }
    }

    void Start()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex == 0)//go to main menu
        {
            if (SteamNetworkManager.Instance != null)
            {
                SteamNetworkManager.Instance.enabled = true;
            }
        }
    }
    public void LeaveGame()
    {
        LobbyManager.instance.ResetMainMenuOnce();
        networkController.ResetNetworkController();

        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }
    public void LoadMainMenu()
    {
        // Only disconnects; this method loads no scene.
        SteamNetworkManager.Instance.Disconnect();
    }
    public void LoadSinglePlayerLevel(int _levelIndex)
    {
        levelIndex = _levelIndex;
        // ThrowAtGranny below runs during the 2-second delay before the scene changes. levelIndex
        // is read only when the Invoke fires, so another call before then changes which level is
        // loaded.
        Invoke("InvokeLoadSinglePlayerLevel", 2);
        SteamNetworkManager.Instance.enabled = false;

        StartMenuScript startMenuScript = FindObjectOfType<StartMenuScript>();

        if (startMenuScript != null)
        {
            startMenuScript.ThrowAtGranny();
        }
        else
        {
            Debug.LogError("granny is null");
        }
    }
    public void LoadLevelAtIndex(int _levelIndex)
    {
        levelIndex = _levelIndex;
        UnityEngine.SceneManagement.SceneManager.LoadScene(levelIndex);
    }

    void InvokeLoadSinglePlayerLevel()
    {
        Destroy(NetworkController.instance.gameObject);
        Destroy(LobbyManager.instance.gameObject);

        UnityEngine.SceneManagement.SceneManager.LoadScene(levelIndex);
    }
    public void ExitGame()
    {
        Application.Quit();
    }
}
