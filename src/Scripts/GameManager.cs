/*
 * Holds static registries of the objects in a level, each a dictionary keyed by a kind prefix plus
 * a net id. Every Register method builds that key, stores the object and renames its transform to
 * the key, so later code can pass an object's name as its id. Get methods index the dictionary,
 * and UnRegister methods remove from it. The player registry also keeps per-role counts, turns on
 * camera fog and offers searches for the local, closest or collider-owning player.
 * ResetGameManager clears everything, since static state survives scene loads.
 */
using RootMotion.Dynamics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VolumetricFogAndMist;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// These totals are raised by RegisterPlayer and zeroed only by ResetGameManager.
    /// </summary>
    public static int totatlNumberOfPlayers;
    public static int totalNumberOfToddlers;
    public static int totalNumberOfGrannies;

    //CashedTransforms
    public static Transform TR;

    #region Dictionary declaration
    /// <summary>
    /// The task object and toddler task object methods both use this dictionary with the same key
    /// prefix, so one net id cannot be registered through both.
    /// </summary>
    public static Dictionary<string, GameObject> taskObjects = new Dictionary<string, GameObject>();
    public static Dictionary<string, GameObject> optionalItemsList = new Dictionary<string, GameObject>();

    public static Dictionary<string, ItemManagerScript> playersList = new Dictionary<string, ItemManagerScript>();
    public static Dictionary<string, IHoldable> itemsList = new Dictionary<string, IHoldable>();
    public static Dictionary<string, Consumable> consumablesList = new Dictionary<string, Consumable>();
    public static Dictionary<string, DoorScript> doorList = new Dictionary<string, DoorScript>();
    /// <summary>
    /// Only doors named MyDoor(Clone), the name Unity gives an instantiated copy, are added here,
    /// in registration order.
    /// </summary>
    public static List<GameObject> doorObjectList = new List<GameObject>();
    public static Dictionary<string, Window> windowList = new Dictionary<string, Window>();
    public static Dictionary<string, HauntedDollScript> hauntedDollList = new Dictionary<string, HauntedDollScript>();
    #endregion

    private void Awake()
    {
        // Cached in Awake so other code can reach the manager's transform through the static
        // field.
        TR = transform;
    }

    /// <summary>
    /// Must run between levels: the dictionaries are static and would otherwise keep entries from
    /// the previous scene, and registering the same keys again would make Add throw.
    /// </summary>
    public static void ResetGameManager()
    {
        totatlNumberOfPlayers = 0;
        totalNumberOfToddlers = 0;
        totalNumberOfGrannies = 0;
        taskObjects.Clear();
        optionalItemsList.Clear();
        playersList.Clear();
        itemsList.Clear();
        consumablesList.Clear();
        doorList.Clear();
        doorObjectList.Clear();
        windowList.Clear();
        hauntedDollList.Clear();
    }

    #region Players

    /// <summary>
    /// Puts an player in the playerlist, works both for network and singleplayer
    /// /// </summary>
    public static void RegisterPlayer(string netID, ItemManagerScript player)
    {
        totatlNumberOfPlayers++;
        // With net id 3, the key and the new object name become Player 3; the ids passed to the
        // other player methods are these names.
        string tempName = "Player " + netID;
        
        playersList.Add(tempName, player);
        player.transform.name = tempName;
        // Players with any other tag count toward the total only.
        if (player.tag == "Toddler")
            totalNumberOfToddlers++;
        else if (player.tag == "Granny")
            totalNumberOfGrannies++;

        // Needs a LevelManager instance. With fog on, both fog components on the player's camera
        // are switched on.
        if (LevelManager.instance.EnableFog)
        {
            player.cam.GetComponent<VolumetricFogPosT>().enabled = true;
            player.cam.GetComponent<VolumetricFog>().enabled = true;
        }

    }

    public static void UnRegisterPlayer(string playerID)
    {
        if (playersList.ContainsKey(playerID))
        {
            // This is the same object as playersList[playerID], because registration set the
            // object's name to its key.
            ItemManagerScript itemManager = FindPlayerByID(playerID);

            // When PM is set, each of its muscles is untagged and moved to layer 4,
            // Puppet.canGetUp is cleared and PM's state becomes Dead, all before the entry is
            // removed.
            if (itemManager.PM != null)
            {
                foreach (Muscle muscle in itemManager.PM.muscles)
                {
                    muscle.transform.tag = "Untagged";
                    muscle.transform.gameObject.layer = 4;
                }

                itemManager.Puppet.canGetUp = false;
                itemManager.PM.state = PuppetMaster.State.Dead;
            }
            playersList.Remove(playerID);
        }
    }

    public static ItemManagerScript GetPlayer(string playerID)
    {
        // The indexer throws KeyNotFoundException for an unknown id, whereas FindPlayerByID
        // returns null instead.
        return playersList[playerID];
    }

    public static ItemManagerScript FindLocalPlayer()
    {
        // Linear scan that returns the first player with isLocalPlayer set, or null, for example
        // before the local player has registered.
        foreach (KeyValuePair<string, ItemManagerScript> item in playersList)
        {
            if (item.Value.isLocalPlayer)
            {
                return item.Value;
            }
        }
        return null;
    }

    public static ItemManagerScript FindPlayerByID(string playerID)
    {
        foreach (KeyValuePair<string, ItemManagerScript> item in playersList)
        {
            if (item.Value.name == playerID)
            {
                return playersList[item.Value.name];
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the closest player with set tag which is alive
    /// </summary>
    public static ItemManagerScript FindClosestPlayerByTag(Vector3 playersPosition, string playerTag)
    {
        // Players 1000 or more units away are never returned, even when they are the only match.
        float closestDistance = 1000;
        float distance = 0;
        ItemManagerScript closestPlayer = null;

        foreach (KeyValuePair<string, ItemManagerScript> item in playersList)
        {
            if (item.Value.tag == playerTag)
            {
                // Dead players are skipped: with a live Granny at 5 units and a dead one at 2
                // units, the live one is returned.
                if (!item.Value.PTC.isDead)
                {
                    distance = Vector3.Distance(item.Value.transform.position, playersPosition);

                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestPlayer = item.Value;
                    }
                }
            }
        }
        if (closestPlayer != null)
        {
            return playersList[closestPlayer.name];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Finds a player in the player list with with the players physics collider
    /// </summary>
    public static ItemManagerScript GetPlayerFromPMCollider(Collider coll)
    {
        // The collider's top-level transform is compared with each player's PM transform; a
        // collider whose root matches no player's PM yields null.
        Transform root = coll.transform.root;

        foreach (KeyValuePair<string, ItemManagerScript> item in playersList)
        {
            if (item.Value.PM.transform == root)
            {
                return playersList[item.Value.name];
            }
        }
        return null;
    }

    #endregion

    #region Consumables
    /// <summary>
    /// Puts an item in the Consumables dictionary, works both for network and singleplayer
    /// /// </summary>
    public static void RegisterConsumable(string netID, Consumable consumable)
    {
        // The key and the new name become Consumable followed by the net id; a repeated id makes
        // Add throw.
        string tempName = "Consumable " + netID;
        consumablesList.Add(tempName, consumable);
        consumable.transform.name = tempName;
    }

    public static void UnRegisterConsumable(string consumableID)
    {
        // Remove returns false for an unknown id and does not throw, as with the other UnRegister
        // methods.
        consumablesList.Remove(consumableID);
    }

    public static Consumable GetConsumable(string consumableID)
    {
        return consumablesList[consumableID];
    }
    #endregion

    #region Items
    /// <summary>
    /// Puts an throwable/holdable item in the items list, works both for network and singleplayer
    /// For normal withable item
    /// </summary>
    public static void RegisterItem(string netID, IHoldable item)
    {
        string tempName = "Item " + netID;

        itemsList.Add(tempName, item);
        item.Tr.name = tempName;
    }

    public static void UnRegisterItem(string itemID)
    {
        itemsList.Remove(itemID);
    }

    public static IHoldable GetItem(string itemID)
    {
        // Looks the component up again on the stored item's transform rather than returning the
        // stored reference.
        return itemsList[itemID].Tr.GetComponent<IHoldable>();
    }



    public static BreakableObject GetBreakable(string itemID)
    {
        // Uses the same item key but returns the BreakableObject component on that transform, or
        // null if it has none.
        return itemsList[itemID].Tr.GetComponent<BreakableObject>();
    }

 

    public static IHoldable GetGenericThrowable(string itemID)
    {
        return itemsList[itemID].Tr.GetComponent<IHoldable>();
    }
    #endregion

    #region Doors
    /// <summary>
    /// Puts a door in the door list, works both for network and singleplayer
    /// /// </summary>
    public static void RegisterDoor(string netID, DoorScript door)
    {
        // This check comes before the rename below, which would replace the (Clone) name.
        if (door.name == "MyDoor(Clone)")
        {
            doorObjectList.Add(door.gameObject);
        }
        string tempName = "Door " + netID;
        doorList.Add(tempName, door);
        door.transform.name = tempName;
    }

    public static void UnRegisterDoor(string doorID)
    {
        doorList.Remove(doorID);
    }

    public static DoorScript GetDoor(string doorID)
    {
        return doorList[doorID];
    }
    #endregion

    #region Windows
    /// <summary>
    /// Puts an window in the windowlist, works both for network and singleplayer
    /// /// </summary>
    public static void RegisterWindow(string netID, Window window)
    {
        string tempName = "Window " + netID;

        // As with the other registries, the window is renamed to its key, so its name can be
        // passed to GetWindow and UnRegisterWindow.
        windowList.Add(tempName, window);
        window.transform.name = tempName;
    }

    public static void UnRegisterWindow(string windowID)
    {
        windowList.Remove(windowID);
    }

    public static Window GetWindow(string windowID)
    {
        return windowList[windowID];
    }
    #endregion

    #region OptionalItems

    public static void RegisterOptionalItem(string netID, GameObject item)
    {
        string tempName = "OptionalItem " + netID;
        optionalItemsList.Add(tempName, item);
        item.transform.name = tempName;
    }

    public static void UnRegisterOptionalItem(string itemID)
    {
        optionalItemsList.Remove(itemID);
    }

    public static GameObject GetOptionalItem(string itemID)
    {
        return optionalItemsList[itemID];
    }
    #endregion

    #region SuspectObjects
    public static void RegisterTaskObject(string netID, GameObject taskItem)
    {
        string tempName = "Task object " + netID;
        taskObjects.Add(tempName, taskItem);
        taskItem.transform.name = tempName;
    }

    public static void UnRegisterTaskObject(string itemID)
    {
        taskObjects.Remove(itemID);
    }

    public static GameObject GetTaskObject(string itemID)
    {
        return taskObjects[itemID];
    }



    public static void RegisterToddlerTaskObject(string netID, GameObject taskItem)
    {
        string tempName = "Task object " + netID;
        taskObjects.Add(tempName, taskItem);
        taskItem.transform.name = tempName;
    }

    public static void UnRegisterToddlerTaskObject(string itemID)
    {
        taskObjects.Remove(itemID);
    }

    public static GameObject GetToddlerTaskObject(string itemID)
    {
        return taskObjects[itemID];
    }
    #endregion

    #region Dolls
    /// <summary>
    /// Puts a doll in the doll list
    /// </summary>
    public static void RegisterDoll(string netID, HauntedDollScript doll)
    {
        // The key and the object name become Doll followed by the net id.
        string tempName = "Doll " + netID;
        hauntedDollList.Add(tempName, doll);
        doll.transform.name = tempName;
    }
    public static void UnRegisterDoll(string dollID)
    {
        hauntedDollList.Remove(dollID);
    }

    /// <summary>
    /// Returns doll
    /// </summary>
    public static HauntedDollScript GetDoll(string dollID)
    {
        // Throws KeyNotFoundException for an unknown id.
        return hauntedDollList[dollID];
    }
    #endregion
}
