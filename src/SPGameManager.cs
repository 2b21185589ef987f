using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A Manager class handles keeping track of all game related logic.
/// </summary>
public class SPGameManager : MonoBehaviour {

    #region ItemManager

    /// <summary>
    /// Used only to build item names, so each item gets the next number and no name is handed out
    /// twice until ResetGameManager sets it back to zero.
    /// </summary>
    public static int AmountOfItems;

    public static int AmountOfPlayers, AmountOfConsumables;

    public static Dictionary<string, GameObject> taskObjects = new Dictionary<string, GameObject>();

    public static Dictionary<string, GameObject> optionalItemsList = new Dictionary<string, GameObject>();

    #endregion

    /// <summary>
    /// Dictionary containing all the players in the game. Key is a string containing a playerID. Value is the gamebject
    /// </summary>
    public static Dictionary<string, GameObject> playersList = new Dictionary<string, GameObject>();

    /// <summary>
    /// The <see cref="itemsList"/> class handles IHoldables.. Otherwise known as throwables.
    /// It's dual purpose since we use this dictionary to update the rigidbodies.
    /// </summary>
    public static Dictionary<string, SPIHoldable> itemsList = new Dictionary<string, SPIHoldable>();

    /// <summary>
    /// Dictionary containing all the consumables in the game. Key is a string containing a consumableID. Value is the consumable
    /// </summary>
    public static Dictionary<string, SPConsumable> consumablesList = new Dictionary<string, SPConsumable>();

    /// <summary>
    /// Doorlist, holding all our transforms for the doors.
    /// </summary>
    public static Dictionary<string, SPDoorScript> doorList = new Dictionary<string, SPDoorScript>();

    /// <summary>
    /// A game object list for the doors, used mainly to iterate over them when we need to reset states, etc.
    /// </summary>
    public static List<GameObject> doorObjectList = new List<GameObject>();

    /// <summary>
    /// Called when the gameObject is activated
    /// </summary>
    void Awake() {
        // Add an action that checks and calls the method SceneManager_activeSceneChanged
        SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
    }

    /// <summary>
    /// If an active scene has changed from any scene to any other scene. From x to x
    /// We then reset the gamemanager.
    /// </summary>
    /// <param name="current"></param>
    /// <param name="next"></param>
    private void SceneManager_activeSceneChanged(Scene current, Scene next) {
        // Static dictionaries outlive the scene, so they are cleared here or they would keep
        // entries for objects the old scene destroyed.
        ResetGameManager();
    }

    /// <summary>
    /// Resets the gameManager
    /// </summary>
    public static void ResetGameManager() {
        // Counters go back to zero so numbering restarts at "Player 0", "Item 0" and "Consumable
        // 0" in the next scene.
        AmountOfItems = 0;
        AmountOfPlayers = 0;
        AmountOfConsumables = 0;
        taskObjects.Clear();
        optionalItemsList.Clear();
        playersList.Clear();
        itemsList.Clear();
        consumablesList.Clear();
        doorList.Clear();
        doorObjectList.Clear();
    }

    #region PlayerManager

    /// <summary>
    /// Registers a new player to the <see cref="playersList"/>.
    /// The playerName's are defaulted to Player 0, 1, 2, 3.
    /// </summary>
    /// <param name="player">The player object</param>
    public static void RegisterPlayer(GameObject player) {
        // Gets the amount of players registrered.
        string playerName = "Player " + AmountOfPlayers;

        // Adds the player to the list.
        playersList.Add(playerName, player);

        // Sets the gameObjects name to the playerName so we can find it later.
        player.transform.name = playerName;
        // The counter is only ever incremented here and never decremented on removal, so a removed
        // player's name is not reused. For example, after Player 0 and Player 1 are registered and
        // Player 0 is removed, the next one is "Player 2".
        AmountOfPlayers++;
    }

    /// <summary>
    /// Removes a player from the list in GameManager.
    /// </summary>
    /// <param name="playerID">The Id of that player</param>
    public static void UnRegisterPlayer(string playerID) {
        playersList.Remove(playerID);
    }

    /// <summary>
    /// Returns a player object based on the playerID, Remember to cache it if you need it multiple times.
    /// </summary>
    /// <param name="playerID">The Id of that player</param>
    /// <returns></returns>
    public static GameObject GetPlayer(string playerID) {
        // The indexer throws KeyNotFoundException for an unknown ID rather than returning null.
        return playersList[playerID];
    }

    /// <summary>
    /// Gets the player from the puppetmaster collider. Used mainly to check for hits deeemed valid.
    /// If not found returns null.
    /// </summary>
    /// <param name="coll"></param>
    /// <returns></returns>
    public static GameObject GetPlayerFromPMCollider(Collider coll) {
        // A hit can land on any bone collider, so the match is made on the hierarchy root rather
        // than on the collider itself.
        Transform root = coll.transform.root;

        foreach (KeyValuePair<string, GameObject> item in SPGameManager.playersList) {
            if (item.Value.GetComponent<SPIMS>().PM.transform == root) {
                // Looking up by the object's name works only because RegisterPlayer set that name
                // to the key. Renaming a player afterwards makes this throw KeyNotFoundException.
                return playersList[item.Value.name];
            }

        }
        // Null is returned when no registered player's PM transform matches the collider's root.
        return null;
    }

    /// <summary>
    /// Finds player with the given tag
    /// </summary>
    /// <param name="playerTag">The players tag</param>
    /// <returns></returns>
    public static GameObject FindPlayerWithTag(string playerTag) {
        foreach (KeyValuePair<string, GameObject> item in playersList) {
            if (item.Value.tag == playerTag) {
                // If several players share the tag, the one returned is the first found by
                // dictionary enumeration.
                return playersList[item.Value.name];

            }
        }
        return null;
    }
    #endregion

    #region consumables

    /// <summary>
    /// Registers a consumable item
    /// </summary>
    /// <param name="consumable">The consumable gameObject</param>
    public static void RegisterConsumable(SPConsumable consumable) {
        // Gets a name and count for said item.
        string consumableName = "Consumable " + AmountOfConsumables;

        // Adds it to the list
        consumablesList.Add(consumableName, consumable);

        // Renames it so it's in line with the number.
        consumable.transform.name = consumableName;
        AmountOfConsumables++;
    }


    /// <summary>
    /// Removes a consumable from the list based on the consumableID
    /// </summary>
    /// <param name="consumableID">The Id of that item</param>
    public static void UnRegisterConsumable(string consumableID) {
        consumablesList.Remove(consumableID);
    }

    /// <summary>
    /// Retrieves an consumable based on the consumableID
    /// </summary>
    /// <param name="consumableID">The Id of that item</param>
    /// <returns></returns>
    public static SPConsumable GetConsumable(string consumableID) {
        return consumablesList[consumableID];
    }

    #endregion

    #region Items



    /// <summary>
    /// Should only be used for the same of adding a transform to the itemlist. We also use this
    /// function to register and transform that spawns later during gameplay, as this makes sure the
    /// transform holds a generic tag as well.
    /// </summary>
    /// <param name="item"></param>
    public static void RegisterItem(SPIHoldable item) {

        // The key is also written into the transform's name, so IDs passed by name resolve
        // straight back to this entry.
        string itemName = "Item " + AmountOfItems;

        // Adds it to the list
        itemsList.Add(itemName, item);

        // Renames it so it's in line with the number.
        item.Tr.name = itemName;
        AmountOfItems++;
    }



    /// <summary>
    /// Removes a item from the list based on the itemID
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    public static void UnRegisterItem(string itemID) {
        itemsList.Remove(itemID);
    }

    /// <summary>
    /// Retrieves an item based on the itemID (often called by the Id passed trhough command, such as 'Item 1')
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    /// <returns></returns>
    public static SPIHoldable GetItem(string itemID) {
        // Returns the SPIHoldable component found on the item's transform, not the stored
        // reference itself.
        return itemsList[itemID].Tr.GetComponent<SPIHoldable>();
    }

    /// <summary>
    /// Getter for specialized breakable items. Used to grab certain values tied to Speed- and pushability.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    /// <returns></returns>
    public static BreakableObject GetBreakable(string itemID) {
        // Returns null when the item's object has no BreakableObject. An unknown ID throws.
        return itemsList[itemID].Tr.GetComponent<BreakableObject>();
    }

    /// <summary>
    /// Returns items based on their generic functions, such as attack, creation, destruction and resetting.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    /// <returns></returns>
    public static SPIHoldable GetGenericThrowable(string itemID) {
        return itemsList[itemID].Tr.GetComponent<SPIHoldable>();
    }


    #endregion

    #region Doors

    public static void RegisterDoor(SPDoorScript door) {

        // Only objects with this exact name go into doorObjectList. Every door still gets a
        // doorList entry.
        if (door.name == "MyDoor(Clone)") {
            doorObjectList.Add(door.gameObject);
        }


        // The name comes from the current count rather than a counter. With three doors
        // registered, the next one is "Door 3". Add throws ArgumentException if that key already
        // exists.
        string doorName = "Door " + doorList.Count;

        // Adds it to the list
        doorList.Add(doorName, door);

        // Renames it so it's in line with the number.
        door.transform.name = doorName;
    }

    /// <summary>
    /// Removes a door from the list based on the doorID
    /// </summary>
    /// <param name="doorID">The Id of that door</param>
    public static void UnRegisterDoor(string doorID) {
        doorList.Remove(doorID);
    }

    /// <summary>
    /// Retrieves a door based on the doorID (often called by the Id passed trhough command, such as 'Door 1')
    /// </summary>
    /// <param name="doorID">The Id of that door</param>
    /// <returns></returns>
    public static SPDoorScript GetDoor(string doorID) {
        return doorList[doorID];
    }

    #endregion

    #region Optional Items

    /// <summary>
    /// Registers an Optional item to the list.
    /// An optional item is an item the client can use to trigger events.
    /// Such as activating events - respawn events, etc.
    /// </summary>
    /// <param name="item">The item object</param>
    public static void RegisterOptionalItem(GameObject item) {
        // Gets the amount of items registrered.
        string tempName = "OptionalItem " + optionalItemsList.Count;

        // Adds the item to the list.
        optionalItemsList.Add(tempName, item);

        // Sets the gameObjects name to the tempName so we can find it later.
        item.transform.name = tempName;
    }

    /// <summary>
    /// Removes a Optional item from the list in GameManager.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    public static void UnRegisterOptionalItem(string itemID) {
        optionalItemsList.Remove(itemID);
    }

    /// <summary>
    /// Returns a Optional item object based on the itemID, Remember to cache it if you need it multiple times.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    /// <returns></returns>
    public static GameObject GetOptionalItem(string itemID) {
        return optionalItemsList[itemID];
    }

    #endregion

    #region Tasks

    /// <summary>
    /// Registers a Task item(which is hidden items for events started/ended by tasks).
    /// </summary>
    /// <param name="taskItem">The item object</param>
    public static void RegisterTaskObject(GameObject taskItem) {
        // Gets the amount of task objects registrered.
        string tempName = "Task object " + taskObjects.Count;

        // Adds the task object to the list.
        taskObjects.Add(tempName, taskItem);

        // Sets the gameObjects name to the tempName so we can find it later.
        taskItem.transform.name = tempName;
    }

    /// <summary>
    /// Removes a Task item from the list in GameManager.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    public static void UnRegisterTaskObject(string itemID) {
        // Unlike the other UnRegister methods, the key is checked first. Dictionary.Remove already
        // returns false for a missing key, so the outcome is the same.
        if (taskObjects.ContainsKey(itemID)) {
            taskObjects.Remove(itemID);
        }
    }

    /// <summary>
    /// Returns a Task item object based on the itemID, Remember to cache it if you need it multiple times.
    /// </summary>
    /// <param name="itemID">The Id of that item</param>
    /// <returns></returns>
    public static GameObject GetTaskObject(string itemID) {
        return taskObjects[itemID];
    }

    #endregion

}
