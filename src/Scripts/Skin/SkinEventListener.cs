/*
 * Shows a timed pop-up when the player unlocks a skin and records each unlock in PlayerPrefs,
 * under keys that SkinScript compares with its object names. A single persistent instance owns the
 * pop-up canvas, and the static properties find and cache its parts on first use, so the instance
 * must exist before any of them is read. Each unlock shows its text and schedules a fade five
 * seconds later; a newer unlock restarts that schedule. The ninja skin is unlocked from kill
 * reports when the killing item is a shuriken.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SkinEventListener : MonoBehaviour
{
    // define instance
    public static SkinEventListener instance;

    /// <summary>
    /// Cached once found; all three lookups go through instance, so reading them before Awake has
    /// set instance fails.
    /// </summary>
    private static GameObject skinCanvas;
    public static GameObject SkinCanvas
    {
        get
        {
            if (skinCanvas == null)
            {
                skinCanvas = instance.transform.Find("SkinPopUpCanvas").gameObject;
            }
            return skinCanvas;
        }
    }

    private static Image textBackGround;
    public static Image TextBackGround
    {
        get
        {
            if (textBackGround == null)
            {
                textBackGround = SkinCanvas.transform.Find("BackgroundImage").GetComponent<Image>();
            }
            return textBackGround;
        }
    }

    private static Text skinUnlockText;
    public static Text SkinUnlockText
    {
        get
        {
            if (skinUnlockText == null)
            {
                skinUnlockText = SkinCanvas.transform.Find("Text").GetComponent<Text>();
            }
            return skinUnlockText;
        }
    }

    private static Coroutine FadeSkinPopUpCoroutine;
    /// <summary>
    /// Decided by which game manager is in the scene, searched on each read. A GameManager means
    /// multiplayer, otherwise an SPGameManager means single player; if neither exists, an error is
    /// logged and single player is assumed.
    /// </summary>
    public static bool IsSinglePlayer
    {
        get
        {
            if (FindObjectOfType<GameManager>() != null)
            {
                return false;
            }
            else if (FindObjectOfType<SPGameManager>() != null)
            {
                return true;
            }
            else
            {
                Debug.LogError("Not in SP or MP?");
                return true;
            }
        }
    }
    void Awake()
    {
        // The first listener survives scene loads and subscribes to sceneLoaded once; any later
        // copy destroys its whole GameObject.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);

            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }
        else
        {

            Destroy(this.gameObject);
        }
    }

    //when another scene loads, granny/toddler canvas needs to be disabled
    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        //disable canvas
        SkinCanvas.SetActive(false);
    }

    ////events when unlocking a skin//////
    private static void OnSkinUnlocked(string _text)
    {
        //activate canvas
        SkinCanvas.SetActive(true);

        //Give UI text a custom string about unlocking something!
        SkinUnlockText.text = _text;
        //set timer to disable canvas, stop a fade still running from the last pop up
        instance.CancelInvoke("FadeSkinPopUp");
        // A fade already running is stopped and the alpha snapped back, so a second unlock shown
        // mid-fade is not left partly transparent.
        if (FadeSkinPopUpCoroutine != null)
        {
            instance.StopCoroutine(FadeSkinPopUpCoroutine);
            instance.ResetSkinPopUpAlpha();
        }
        // Cancelling first means only the latest unlock's timer fires, so the pop-up stays up five
        // seconds after the last unlock.
        instance.Invoke("FadeSkinPopUp", 5f);
    }

    private void FadeSkinPopUp()
    {
        FadeSkinPopUpCoroutine = StartCoroutine(FadePopUpSkinUI());
    }

    //fade pop up text after 5 seconds
    protected IEnumerator FadePopUpSkinUI()
    {
        // The graphics fade to zero over three seconds while this timer waits five, so the canvas
        // is hidden about two seconds after it is fully transparent. In total a pop-up lasts
        // roughly ten seconds after the unlock.
        float timer = 5;
        TextBackGround.CrossFadeAlpha(0, 3, false);
        SkinUnlockText.CrossFadeAlpha(0, 3, false);

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        //disable canvas
        SkinCanvas.SetActive(false);
        // Restoring alpha while the canvas is hidden lets the next pop-up appear at once.
        ResetSkinPopUpAlpha();
        yield return null;
    }

    private void ResetSkinPopUpAlpha()
    {
        // A duration of zero applies the 0.84 alpha immediately instead of fading to it.
        TextBackGround.CrossFadeAlpha(0.84f, 0, false);
        SkinUnlockText.CrossFadeAlpha(0.84f, 0, false);
    }

    public void OnGameStart()
    {
    }

    //////////////////////
    /// Listen for when player unlocks something
    /////////////////

    public static void ListenForDeadGranny(string itemID, string playerThatDealtTheDamage)
    {
        // Both the item and the damaging player must be named, otherwise no unlock check runs.
        if(itemID != "" && playerThatDealtTheDamage != "")
        {
            CheckForNinjaSkin(itemID, playerThatDealtTheDamage);
        }
    }
    private static void CheckForNinjaSkin(string itemID, string playerThatDealtTheDamage)
    {
        //player already has the skin, break
        //make sure to save in player prefs
        if (PlayerPrefs.HasKey("NinjaSkin"))
        {
            // Any stored value counts as already unlocked, since only the key's presence is
            // checked.
            return;
        }

        if(IsSinglePlayer)
        {
            // Unknown item IDs are ignored before GetItem is called.
            if(!SPGameManager.itemsList.ContainsKey(itemID))
            {
                return;
            }
            SPIHoldable item = SPGameManager.GetItem(itemID);
            //if item has a SPKnifeScript
            if (item.Tr.GetComponent<SPKnifeScript>() != null)
            {
                SPKnifeScript knife = item.Tr.GetComponent<SPKnifeScript>();

                //Check for shurikens
                string materialName = knife.GetComponent<MeshRenderer>().material.name;
                // Reading .material gives a per-renderer material copy, which Unity names with "
                // (Instance)" appended, so the comparison includes that suffix.
                if (materialName == "Shuriken7 (Instance)" || materialName == "Shuriken8 (Instance)")
                {
                    //it is a ninja shuriken
                    //get player
                    SPIMS ims = SPGameManager.FindPlayerWithTag(playerThatDealtTheDamage).GetComponent<SPIMS>();
                    if (ims = SPGameManager.FindPlayerWithTag(playerThatDealtTheDamage).GetComponent<SPIMS>())
                    {
                        //unlock ninja skin
                        OnSkinUnlocked("Ninja skin Unlocked!");
                        PlayerPrefs.SetInt("NinjaSkin", 1);
                        PlayerPrefs.Save();
                    }
                }
            }
        }
        else
        {
            if(!GameManager.itemsList.ContainsKey(itemID))
            {
                return;
            }
            IHoldable item = GameManager.GetItem(itemID);
            //if item has a knifescript
            if (item.Tr.GetComponent<KnifeScript>() != null)
            {
                KnifeScript knife = item.Tr.GetComponent<KnifeScript>();

                //Check for shurikens
                string materialName = knife.GetComponent<MeshRenderer>().material.name;
                if (materialName == "Shuriken7 (Instance)" || materialName == "Shuriken8 (Instance)")
                {
                    //it is a ninja shuriken
                    //get player
                    ItemManagerScript ims = GameManager.GetPlayer(playerThatDealtTheDamage);
                    // Every multiplayer client hears the kill, but only the client whose local
                    // player dealt the damage unlocks and saves the skin.
                    if (ims == GameManager.FindLocalPlayer())
                    {
                        //unlock ninja skin
                        OnSkinUnlocked("Ninja skin Unlocked!");
                        PlayerPrefs.SetInt("NinjaSkin", 1);
                        PlayerPrefs.Save();
                    }
                }
            }
        }
    }

    public static void UnlockVenDollSkin()
    {
        // GetInt returns 0 for a missing key, so the first call always unlocks; later calls return
        // before the pop-up shows again.
        if (PlayerPrefs.GetInt("VenDollSkin") == 1)
        {
            return;
        }
        OnSkinUnlocked("Ventriloquist doll skin Unlocked!");
        PlayerPrefs.SetInt("VenDollSkin", 1);
        PlayerPrefs.Save();
    }

    public static void UnlockCreepyDollSkin()
    {
        // The creepy doll is stored under BabyDollSkin, the same name SkinScript uses for that
        // doll's mesh.
        if (PlayerPrefs.GetInt("BabyDollSkin") == 1)
        {
            return;
        }
        OnSkinUnlocked("Creepy doll skin Unlocked!");
        PlayerPrefs.SetInt("BabyDollSkin", 1);
        PlayerPrefs.Save();
    }

    public static void UnlockPumkinHeadSkin()
    {
        // Stored as PumpkinHead, a name SkinScript also checks.
        if (PlayerPrefs.GetInt("PumpkinHead") == 1)
        {
            return;
        }
        OnSkinUnlocked("Pumpkin head skin Unlocked!");
        PlayerPrefs.SetInt("PumpkinHead", 1);
        PlayerPrefs.Save();
    }
}
