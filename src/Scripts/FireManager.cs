/*
 * Keeps a static registry of live fires, renames each registered fire to its key, and turns the
 * fire count into level events. The first registration raises FireStarted, reaching the threshold
 * raises HouseBurnedDown and unlocks a skin, and removing the last fire raises
 * FireWasExtinguished. Single-player and networked play send these events to different level
 * managers, chosen by whether a NetworkController exists at Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FireManager : MonoBehaviour
{
    /// <summary>
    /// Checked with &gt;=, so the burned-down handling runs on the registration that reaches this
    /// count and again on each one after it.
    /// </summary>
    public static int fireAmountThreshhold = 100;

    public static FireManager instance;
    public static bool hasFireStarted;

    public static int currentAmountOfFires;
    public static Dictionary<string, FireConsequence> fireList = new Dictionary<string, FireConsequence>();

    public static event Action<string> FireEvent;
    public static bool isSinglePlayer;

    // Use this for initialization
    void Awake()
    {
        // A second FireManager destroys its own GameObject, while the static state stays shared.
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);
        
        if(NetworkController.instance == null)
        {
            isSinglePlayer = true;
        }
        else
        {
            isSinglePlayer = false;
        }
    }

    void Start()
    {
        // Static fields outlive scenes, so the count and registry are cleared when a manager
        // starts.
        ResetFireManager();
    }

    void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ResetFireManager();
    }

    void ResetFireManager()
    {
        currentAmountOfFires = 0;
        fireList.Clear();
    }

    public static void RegisterFire(string netID, FireConsequence fire)
    {
        // Only the first fire of an outbreak raises the start events; hasFireStarted marks that
        // state until RemoveFire sees the count reach zero.
        if(currentAmountOfFires == 0)
        {
            if (isSinglePlayer)
                SPLevelManager.instance.LevelSpecificFunction("FireStarted");
            else
            {
                // This guard is needed because raising an event with no subscribers throws.
                if (FireEvent != null)
                    FireEvent("FireStarted");
                LevelManager.instance.LevelSpecificFunction("FireStarted");
            }
            hasFireStarted = true;
        }

        currentAmountOfFires++;

        // Single-player fires have no net id, so the running count becomes the key: the first fire
        // is named Fire 1, the second Fire 2.
        if (netID == "singlePlayer")
        {
            netID = currentAmountOfFires.ToString();
        }

        string tempID = "Fire " + netID;

        // Add throws on a duplicate key. Renaming the object to the key is what lets DestroyFire
        // find its entry through gameObject.name.
        fireList.Add(tempID, fire);
        fire.transform.name = tempID;


        if (currentAmountOfFires >= fireAmountThreshhold)
        {
            if (isSinglePlayer)
            {
                SPLevelManager.instance.LevelSpecificFunction("HouseBurnedDown");
                SkinEventListener.UnlockVenDollSkin();
            }
            else
            {
                LevelManager.instance.GetComponent<Level4Script>().HouseBurnedDown();
                if(GameManager.FindLocalPlayer() != null)
                {
                    if (GameManager.FindLocalPlayer().tag == "Toddler")
                        SkinEventListener.UnlockVenDollSkin();
                }
            }
        }
    }

    public static FireConsequence GetFire(string fireID)
    {
        if (fireList.ContainsKey(fireID))
        {
            return fireList[fireID];
        }
        else
        {
            // Unknown ids log an error and return null, so callers must check the result.
            Debug.LogError("Object is null");
            return null;
        }
    }

    public static void RemoveFire(string fireID)
    {
        // Unknown ids change nothing here, but the zero check below still runs.
        if(fireList.ContainsKey(fireID))
        {
            --currentAmountOfFires;
            fireList.Remove(fireID);
        }

        if (hasFireStarted && currentAmountOfFires <= 0)
        {
            hasFireStarted = false;
            if (isSinglePlayer)
                SPLevelManager.instance.LevelSpecificFunction("FireWasExtinguished");
            else
            {
                if (FireEvent != null)
                    FireEvent("FireExtinguished");
                LevelManager.instance.FindServerToCallLevelSpecificFunction("FireWasExtinguished");
            }
        }
    }
}
