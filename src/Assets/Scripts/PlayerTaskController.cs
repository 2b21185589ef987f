/*
 * Routes one player's gameplay requests through the networking layer. Most public wrappers call a
 * [Command] that runs on the server. The server then either acts on server-side managers (task
 * managers, level manager, game manager lookups) or sends a [ClientRpc] so every client applies
 * the same change. Chat, health-bar names, head skins, task pickups, granny damage and healing,
 * buffs, crossbow bolts and doors all take this path. Shared state is the static playersList of
 * head-skin indexes, the per-instance alias dictionary, and the isDead flag that the win and UI
 * counts read across all players.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerTaskController : NetworkBehaviour
{
    /// <summary>
    /// Cached ItemManagerScript from the same GameObject, filled on first access through IMS.
    /// </summary>
    ItemManagerScript _IMS;
    public ItemManagerScript IMS
    {
        get
        {
            // Lazy lookup: GetComponent runs only while the cache is null, so later reads reuse
            // the stored reference.
            if (_IMS == null)
            {
                _IMS = GetComponent<ItemManagerScript>();
            }
            return _IMS;
        }
    }

    /// <summary>
    /// Maps a player ID to its display alias for the health bars. It is filled only by
    /// CmdStoreGrannyPlayerIDAndSteamAliasForHPBars, so the copy that matters is the one on the
    /// server-side instance that received that command.
    /// </summary>
    public Dictionary<string, string> playersIDAndPlayersSteamAlias = new Dictionary<string, string>();

    public bool isDead = false;
    
    #region Assining/Sending text/functions through server (for chat and other)
    /// <summary>
    /// Chat path: this client calls the command, the server relays it as an RPC, and every client,
    /// the sender included, hands the text to ChatManager.
    /// </summary>
    public void SendText(string steamName, string message)
    {
        CmdSendText(steamName, message);
    }

    [Command]
    public void CmdSendText(string steamName, string message)
    {
        RpcSendText(steamName, message);
    }

    [ClientRpc]
    public void RpcSendText(string steamName, string message)
    {
        ChatManager.instance.ReceiveText(steamName, message);
    }

    #endregion


    #region PlayerList dictionary for headskins

    /// <summary>
    /// Static head-skin registry keyed by player object name, with the chosen skin index as value.
    /// It is written only inside server commands and is separate from GameManager.playersList,
    /// which maps names to players.
    /// </summary>
    public static Dictionary<string, int> playersList = new Dictionary<string, int>();

    void OnDisable()
    {
        // Only the server cleans up the entry. Dictionary.Remove on a missing name simply returns
        // false.
        if (isServer)
        {
            playersList.Remove(name);
        }
    }

    private void Start()
    {
        // On non-server Granny objects, EnableTaskObjects runs after 2 seconds. It only sends the
        // command when this object is the local player.
        if(!isServer && tag == "Granny")
        {
            Invoke("EnableTaskObjects", 2);
        }
    }

    /// <summary>
    /// The local Granny writes its own object name into the lobby member data, while a local
    /// Toddler asks the lobby manager to read names after a delay.
    /// </summary>
    public void StoreGrannyPlayerIDAndSteamAliasForHPBars()
    {
        if(isLocalPlayer && this.tag == "Granny")
        {
            LobbyManager.instance.SetNameInLobbyMemberData(this.name);
        }
        else if (isLocalPlayer && this.tag == "Toddler")
        {
            LobbyManager.instance.DelayGetNameInLobbyMemberData();
        }
    }
    
    [Command]
    public void CmdAskForHPBarNames()
    {
        // Re-sends every stored ID/alias pair, so the caller's clients can rebuild all health-bar
        // titles.
        foreach (var item in playersIDAndPlayersSteamAlias)
        {
            RpcSetHealthBarName(item.Key, item.Value);
        }
    }

    [Command]
    public void CmdStoreGrannyPlayerIDAndSteamAliasForHPBars(string playerID, string steamAlias)
    {
        // A duplicate ID keeps its first alias. All entries are broadcast afterwards, so clients
        // that joined later also receive earlier players' names.
        if (!playersIDAndPlayersSteamAlias.ContainsKey(playerID))
        {
            playersIDAndPlayersSteamAlias.Add(playerID, steamAlias);
        }
        foreach (var item in playersIDAndPlayersSteamAlias)
        {
            RpcSetHealthBarName(item.Key, item.Value);
        }
    }

    [ClientRpc]
    public void RpcSetHealthBarName(string playerID, string steamAlias)
    {
        // Expects a child of LevelCanvas named exactly as the player ID, whose first child
        // contains a HealthTitleText Text component.
        NetworkController.instance.transform.Find("LevelCanvas").Find(playerID).GetChild(0).Find("HealthTitleText").GetComponent<Text>().text = steamAlias;
    }

    public override void OnStartLocalPlayer()
    {
        // The first attempt waits one second after this object becomes the local player.
        Invoke("StorePlayersHeadSkinIndex", 1f);
    }

    void StorePlayersHeadSkinIndex()
    {
        // Retries every second until GameManager has registered this object's name, and only then
        // sends the saved skin index to the server.
        if (GameManager.playersList.ContainsKey(name))
        {
            CmdStorePlayersHeadSkinIndex(name, GetPlayersHeadIndex());
        }
        else
        {
            Invoke("StorePlayersHeadSkinIndex", 1f);
        }
    }

    int GetPlayersHeadIndex()
    {
        // Stays 0 for any tag other than Granny or Toddler. PlayerPrefs.GetInt also returns 0 when
        // the key was never saved.
        int headIndex = 0;
        if (tag == "Granny")
        {
            headIndex = PlayerPrefs.GetInt("GrannyHeadSkin");
        }
        else if (tag == "Toddler")
        {
            headIndex = PlayerPrefs.GetInt("ToddlerHeadSkin");
        }
        
        return headIndex;
    }

    [Command]
    void CmdStorePlayersHeadSkinIndex(string playerID, int headIndex)
    {
        // Dictionary.Add throws on an existing key, so each player ID may reach this command only
        // once unless OnDisable removed it first.
        playersList.Add(playerID, headIndex);

        // Broadcasts the whole registry rather than just the new entry, so a player who joined
        // later also gets the skins of players already present.
        foreach (var player in playersList)
        {
            RpcSyncHeadSkins(player.Key, player.Value);
        }
    }

    [ClientRpc]
    void RpcSyncHeadSkins(string playerName, int playersSkinIndex)
    {
        // The client needs GameManager's own player registry to resolve the name into a
        // PlayerTaskController.
        if (!GameManager.playersList.ContainsKey(playerName))
        {
            Debug.Log("COULD NOT FIND PLAYER: " + playerName);
            return;
        }
        
        PlayerTaskController PTC = GameManager.FindPlayerByID(playerName).PTC;
        Transform[] playersChildren = PTC.GetComponentsInChildren<Transform>();
        Transform skinParent = null;

        // Stays empty for tags other than Granny and Toddler, so no child name matches in the
        // search below.
        string nameID = "";

        switch (PTC.tag)
        {
            case "Granny":
                nameID = "GrannyHeadSkins(Clone)";
                break;
            case "Toddler":
                nameID = "ToddlerHeadSkins(Clone)";
                break;
        }

        // GetComponentsInChildren includes every descendant, so the skin container is found at any
        // depth under the player.
        foreach (var item in playersChildren)
        {
            if (item.name == nameID)
            {
                skinParent = item;
                break;
            }
        }

        // No container exists yet, so one is loaded from Resources and attached under the rig's
        // head bone with zero local offset and rotation.
        if (skinParent == null)
        {
            if (PTC.tag == "Toddler")
            {
                GameObject headSkinsObject = Instantiate(Resources.Load("SkinPrefabs/ToddlerHeadSkins")) as GameObject;
                skinParent = headSkinsObject.transform;
                
                Transform[] getBones = PTC.transform.Find("NewToddlerSkinMesh").Find("Unity_compliant_skeleton_001").GetComponentsInChildren<Transform>();
                // The loop does not stop at the first match. If several bones are named head, the
                // last one becomes the parent.
                for (int i = 0; i < getBones.Length; i++)
                {
                    if (getBones[i].name == "head")
                    {
                        headSkinsObject.transform.SetParent(getBones[i]);
                        headSkinsObject.transform.localPosition = new Vector3(0, 0, 0);
                        headSkinsObject.transform.localEulerAngles = new Vector3(0, 0, 0);
                        // Toddler skins are scaled by 2.127195 on every axis relative to the head
                        // bone, while Granny skins below use 10.0001.
                        headSkinsObject.transform.localScale = new Vector3(2.127195f, 2.127195f, 2.127195f);
                    }
                }
            }
            else if (PTC.tag == "Granny")
            {
                GameObject headSkinsObject = Instantiate(Resources.Load("SkinPrefabs/GrannyHeadSkins")) as GameObject;
                skinParent = headSkinsObject.transform;

                Transform[] getBones = PTC.transform.Find("GrannySkinnedMeshRenderer").Find("Unity_compliant_skeleton").GetComponentsInChildren<Transform>();
                for (int i = 0; i < getBones.Length; i++)
                {
                    if (getBones[i].name == "head")
                    {
                        headSkinsObject.transform.SetParent(getBones[i]);
                        headSkinsObject.transform.localPosition = new Vector3(0, 0, 0);
                        headSkinsObject.transform.localEulerAngles = new Vector3(0, 0, 0);
                        headSkinsObject.transform.localScale = new Vector3(10.0001f, 10.0001f, 10.0001f);
                    }
                }
            }
        }

        // Exactly one child whose position equals the index is shown and gets ActivateSkin. For
        // example, index 2 with four children shows child 2 and hides 0, 1 and 3. An index at or
        // past childCount hides all of them.
        for (int i = 0; i < skinParent.childCount; i++)
        {
            if (playersSkinIndex == i)
            {
                skinParent.GetChild(i).gameObject.SetActive(true);
                skinParent.GetChild(i).GetComponent<SkinScript>().ActivateSkin();
            }
            else
            {
                skinParent.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
    #endregion


    #region Enable task object on joined player (due to bug when joining while scan task active)
    void EnableTaskObjects()
    {
        // Start schedules this on every non-server Granny copy, but only the owning client sends
        // the command.
        if (isLocalPlayer)
        {
            CmdEnableTaskObjects();
        }
    }

    [Command]
    void CmdEnableTaskObjects()
    {
        RpcEnableTaskObjects();
    }

    [ClientRpc]
    void RpcEnableTaskObjects()
    {
        // The RPC reaches all clients, but only the host, where isServer is true, starts the next
        // Granny task.
        if (isServer)
        {
            GrannyTaskManager.instance.StartNextTask();
        }
    }

    #endregion


    #region Server handleling for task objects
    /// <summary>
    /// Runs on the interacting client. Granny may collect only Granny task objects and Toddler only
    /// the others, and each successful collection disables the item locally before reporting it to
    /// the server.
    /// </summary>
    public void HandleTaskObject(string itemID)
    {
        TaskItem taskItem = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();
        float pickUpSpeed = 1f;
        switch (tag)
        {
            case "Granny":
                if (!taskItem.IsGrannyTaskObject) return;

                // Only direct children are checked. An item with a child named Dementia is
                // collected at once, skipping the PickingUpTaskItem progress call.
                foreach (Transform child in taskItem.transform)
                {
                    if (child.name == "Dementia")
                    {
                        taskItem.DisableItem();
                        CmdOnItemCollected(taskItem.name, tag);
                        return;
                    }
                }
                // PickingUpTaskItem gets speed 1 and the player camera's transform. Collection
                // happens only when it returns true.
                if (taskItem.PickingUpTaskItem(pickUpSpeed, IMS.cam.transform))
                {
                    taskItem.DisableItem();
                    CmdOnItemCollected(taskItem.name, tag);
                }
                break;
            case "Toddler":
                if (taskItem.IsGrannyTaskObject) return;

                if (taskItem.PickingUpTaskItem(pickUpSpeed, IMS.cam.transform))
                {
                    taskItem.DisableItem();
                    CmdOnItemCollected(taskItem.name, tag);
                }
                break;
        }
    }

    [Command]
    void CmdOnItemCollected(string itemID, string playerTag)
    {
        // The server forwards the collected item to the task manager for the reporting player's
        // role. Any other tag is ignored.
        switch (playerTag)
        {
            case "Granny":
                GrannyTaskManager.instance.OnItemCollected(itemID);
                break;
            case "Toddler":
                ToddlerTaskManager.instance.OnItemCollected(itemID);
                break;
        }
    }
    #endregion


    #region Task functions

    public void StartNextTask(string playerTag)
    {
        CmdStartNextTask(playerTag);
    }

    [Command]
    void CmdStartNextTask(string playerTag)
    {
        // The same tag dispatch as item collection: Granny and Toddler each advance their own task
        // manager, and other tags do nothing.
        switch (playerTag)
        {
            case "Granny":
                GrannyTaskManager.instance.StartNextTask();
                break;
            case "Toddler":
                ToddlerTaskManager.instance.StartNextTask();
                break;
        }
    }

    public void SyncTaskAudio(bool value, string itemID)
    {
        CmdSyncTaskAudio(value, itemID);
    }

    [Command]
    void CmdSyncTaskAudio(bool value, string itemID)
    {
        // The server invokes the Granny task manager's RPC so every client sets that item's task
        // audio to the given state.
        GrannyTaskManager.instance.RpcSyncTaskAudio(value, itemID);
    }

    public void CallLevelSpecificFunction(string playerTag)
    {
        CmdCallLevelSpecificFunction(playerTag);
    }

    [Command]
    void CmdCallLevelSpecificFunction(string playerTag)
    {
        LevelManager.instance.LevelSpecificFunction(playerTag);
    }

    public void CallTaskItemSpecificFunction(string itemID, string parameter)
    {
        CmdCallTaskItemSpecificFunction(itemID, parameter);
    }

    [Command]
    void CmdCallTaskItemSpecificFunction(string itemID, string parameter)
    {
        // The server first checks that the item ID is registered and logs a warning instead of
        // calling into a missing object.
        if (GameManager.taskObjects.ContainsKey(itemID))
        {
            GameManager.GetTaskObject(itemID).GetComponent<TaskItem>().RpcTaskFunction(parameter);
        }
        else
        {
            Debug.LogWarning("Item does not exist");
        }
    }

    public void StartInsanity(int value)
    {
        CmdStartInsanity(value);
    }

    [Command]
    void CmdStartInsanity(int value)
    {
        // Only values 0 and 1 reach Level3Script's RPC. Any other value is dropped on the server.
        if(value == 0)
        {
            LevelManager.instance.GetComponent<Level3Script>().RpcStartInsanity(value);
        }
        else if (value == 1)
        {
            LevelManager.instance.GetComponent<Level3Script>().RpcStartInsanity(value);
        }
    }

    public void CopsShootGranny(float damage, string playerID)
    {
        CmdCopsShootGranny(damage, playerID);
    }
    
    [Command]
    public void CmdCopsShootGranny(float damage, string playerID)
    {
        // Damage is applied on the server to the target's HealthScript, with the target's own ID
        // passed as the second argument.
        GameManager.FindPlayerByID(playerID).GetComponent<HealthScript>().TakeDamage(damage, playerID);
    }

    public void PickUpLantern(string itemID, string playerID)
    {
        CmdPickUpItem(itemID, playerID);
    }

    [Command]
    void CmdPickUpItem(string itemID, string playerID)
    {
        RpcPickUpLantern(itemID, playerID);
    }

    [ClientRpc]
    void RpcPickUpLantern(string itemID, string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        TaskItem taskItem = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();

        // Every client runs the lantern pickup on the LanternTask component of the task object,
        // passing the picking player's ID.
        taskItem.GetComponent<LanternTask>().PickUpLantern(playerID);
    }

    public void PickUpCookingTray(string itemID, string playerID)
    {
        CmdPickUpCookingTray(itemID, playerID);
    }

    [Command]
    void CmdPickUpCookingTray(string itemID, string playerID)
    {
        RpcPickUpCookingTray(itemID, playerID);
    }

    [ClientRpc]
    void RpcPickUpCookingTray(string itemID, string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        TaskItem taskItem = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();

        // Every client runs the tray pickup on that task object's CookingTrayTask with the
        // player's ID.
        taskItem.GetComponent<CookingTrayTask>().PickUpCookingTray(playerID);
    }

    public void PickUpBuffForPlayer(string itemID, string playerID)
    {
        CmdPickUpBuffForPlayer(itemID, playerID);
    }

    [Command]
    public void CmdPickUpBuffForPlayer(string itemID, string playerID)
    {
        RpcPickUpBuffForPlayer(itemID, playerID);
    }

    [ClientRpc]
    public void RpcPickUpBuffForPlayer(string itemID, string playerID)
    {
        BuffItem buffItem = GameManager.GetOptionalItem(itemID).GetComponent<BuffItem>();
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);

        // Each client assigns the buff to its copy of the player. Afterwards only the host
        // destroys the networked buff object, which removes it everywhere.
        buffItem.AssignBuffToPlayer(player);
        if (isServer)
            NetworkServer.Destroy(buffItem.gameObject);
    }
    
    public void OnTaskCompleted(string playerTag)
    {
        CmdOnTaskCompleted(playerTag);
    }
    
    [Command]
    void CmdOnTaskCompleted(string playerTag)
    {
        // The server completes the main task of the named role's task manager, and unknown tags
        // fall through without effect.
        switch (playerTag)
        {
            case "Granny":
                GrannyTaskManager.instance.OnMainTaskCompleted();
                break;
            case "Toddler":
                ToddlerTaskManager.instance.OnMainTaskCompleted();
                break;
        }
    }

    public void ActivateRoidsOnGrannies()
    {
        CmdActivateRoidsOnGrannies();
    }

    [Command]
    void CmdActivateRoidsOnGrannies()
    {
        RpcActivateRoidsOnGrannies();

        // The RPC goes out first. Then, while the Granny task manager is still at task index 0,
        // the Toddler main task is completed through OnTaskCompleted.
        if (GrannyTaskManager.instance.CurrentTaskIndex == 0)
        {
            OnTaskCompleted("Toddler");
        }
    }

    [ClientRpc]
    void RpcActivateRoidsOnGrannies()
    {
        // Every client walks GameManager's registered players and triggers the steroid effect on
        // each Granny.
        foreach (var player in GameManager.playersList)
        {
            if (player.Value.tag == "Granny")
            {
                player.Value.GetComponent<SteroidGrabScript>().ActivateRoids();
            }
        }
    }
 
    // Use when pick up toddlers task
    public void UpdateAmountOfToddlersLeftUI()
    {
        CmdUpdateAmountOfToddlersLeftUI();
    }

    [Command]
    public void CmdUpdateAmountOfToddlersLeftUI()
    {
        // The server counts Toddlers whose isDead flag is set, and every client receives that
        // number.
        int numberOfDeadToddlers  = 0;
        foreach (var player in GameManager.playersList)
	    {
            if (player.Value.tag == "Toddler" && player.Value.PTC.isDead)
            {
                numberOfDeadToddlers++;
            }
        }

        RpcdUpdateAmountOfToddlersLeftUI(numberOfDeadToddlers);
    }
    
    [ClientRpc]
    public void RpcdUpdateAmountOfToddlersLeftUI(int numberOfDeadToddlers)
    {
        // Only a client whose local player is Granny updates the TaskSleepyByTime pickup task. Its
        // target is the total Toddler count and its progress is the dead count, so 3 Toddlers with
        // 1 dead shows 1 of 3.
        if(GameManager.FindLocalPlayer().tag == "Granny")
        {
            foreach (var item in GrannyTaskManager.instance.TaskList)
            {
                if (item.GameObject.name == "TaskSleepyByTime")
                {
                    PickUpItemsTask PIT = item.GameObject.GetComponent<PickUpItemsTask>();
                    PIT.amountOfItemsToCollect = GameManager.totalNumberOfToddlers;
                    PIT.currentCollectedTaskObjects = numberOfDeadToddlers;
                    PIT.UpdateTaskUI();
                    break;
                }
            }
        }
    }
    

    public void OnPlayerKilled()
    {
        // Only the owning client switches to spectating: scroll zoom is enabled, camera distance
        // is capped at 10, the normal canvas is hidden and the spectate canvas is shown.
        if (isLocalPlayer)
        {
            IMS.cam.GetComponent<RootMotion.CameraController>().canScrollToZoom = true;
            IMS.cam.GetComponent<RootMotion.CameraController>().maxDistance = 10;
            GetComponent<SpectateScript>().enabled = true;
            transform.Find("Canvas").gameObject.SetActive(false);
            transform.Find("SpectateCanvas").gameObject.SetActive(true);
        }
    }


    public void DealDamageToGranny(string playerID, float _damage, string itemID, string playerThatDealtTheDamage)
    {
        CmdDealDamageToGranny(playerID, _damage, itemID, playerThatDealtTheDamage);
    }
    
    [Command]
    public void CmdDealDamageToGranny(string playerID, float _damage, string itemID, string playerThatDealtTheDamage)
    {
        HealthScript playerHealthScript = GameManager.FindPlayerByID(playerID).GetComponent<HealthScript>();
        // Damage and current health are rounded to whole numbers but kept as floats. For example,
        // 12.6 damage becomes 13 and 49.4 health becomes 49.
        float dmg = Mathf.RoundToInt(_damage);
        float health = Mathf.RoundToInt(playerHealthScript.health);

		// The server sends the starting health and the damage rather than a result, so each client
		// subtracts on its own.
		RpcSyncGrannyHP(playerID, dmg, health, itemID, playerThatDealtTheDamage);
    }

    [ClientRpc]
    public void RpcSyncGrannyHP(string playerID, float _damage, float _health, string itemID, string playerThatDealtTheDamage)
    {
        HealthScript playerHealthScript = GameManager.FindPlayerByID(playerID).GetComponent<HealthScript>();

        // For example, 49 − 13 leaves 36. With 10 health, 10 − 13 gives −3, which is clamped to 0
        // and takes the death branch.
        _health -= _damage;
        if (_health <= 0)
        {
            // The death branch runs on every client that receives the RPC, so the skin event, the
            // isDead flag and the win check happen on each client.
            SkinEventListener.ListenForDeadGranny(itemID, playerThatDealtTheDamage);
            _health = 0;
            CheckForDeadGrannies(playerID);
        }
        
        playerHealthScript.UpdateHealth(_health);
    }

    /// <summary>
    /// Marks the target dead, then counts all Granny players and their dead ones. Toddlers win only
    /// when every Granny is dead, so with 2 Grannies and 1 dead nothing happens.
    /// </summary>
    void CheckForDeadGrannies (string playerID)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        player.GetComponent<PlayerTaskController>().isDead = true;
		
        int numberOfGrannies = 0;
        int numberOfDeadGrannies = 0;
        foreach (var playerPair in GameManager.playersList)
        {
            if(playerPair.Value.tag == "Granny")
            {
                numberOfGrannies++;
                if(playerPair.Value.PTC.isDead == true)
                {
                    numberOfDeadGrannies++;
                }
            }
        }

        if(numberOfGrannies == numberOfDeadGrannies)
        {
            LevelManager.instance.ToddlerWon();
        }
    }

    public void HealGranny(string playerID, float _health, string itemID)
    {
        CmdHealGranny(playerID, _health, itemID);
    }
    
    [Command]
    public void CmdHealGranny(string playerID, float _health, string itemID)
    {
        HealthScript playerHealthScript = GameManager.FindPlayerByID(playerID).GetComponent<HealthScript>();
        // Heal amount and current health are rounded to whole numbers, matching the damage path.
        float heal = Mathf.RoundToInt(_health);
        float health = Mathf.RoundToInt(playerHealthScript.health);

        RpcSyncGrannyHeal(playerID, heal, health, itemID);
    }
    
    [ClientRpc]
    public void RpcSyncGrannyHeal(string playerID, float healAmount, float _health, string itemID)
    {
        HealthScript playerHealthScript = GameManager.FindPlayerByID(playerID).GetComponent<HealthScript>();

        // Health is capped at MaxHealth. For example, 80 + 30 with a maximum of 100 becomes 100.
        _health += healAmount;
        if (_health >= playerHealthScript.MaxHealth)
        {
            _health = playerHealthScript.MaxHealth;
        }

        playerHealthScript.UpdateHealth(_health);

        // When the heal came from a registered consumable, every client plays its audio and only
        // the host destroys the networked object.
        if (GameManager.consumablesList.ContainsKey(itemID))
        {
            GameManager.GetConsumable(itemID).PlayAudioClip();

            if (isServer)
                NetworkServer.Destroy(GameManager.GetConsumable(itemID).gameObject);
        }
    }

    [Command]
    public void CmdSpawnRandomItem(string dollID, Vector3 itemPosition)
    {
        // The server looks up the doll, instantiates a random item from its RandomItemGenerator at
        // the given position, and spawns it on all clients.
        HauntedDollScript doll = GameManager.GetDoll(dollID);
        GameObject randomItem = Instantiate(doll.GetComponent<RandomItemGenerator>().GetRandomMPItem(), itemPosition, Quaternion.identity);
		
        NetworkServer.Spawn(randomItem);
    }


    // When player joins Toddler world sync tasks 
    public void GetTasksWhenPlayerJoins()
    {
        CmdSyncTasksForJoinedPlayer(this.tag);
    }

    [Command]
    void CmdSyncTasksForJoinedPlayer(string playerTag)
    {
        // Only Toddler triggers a task fetch from the server. The Granny case is an explicit
        // no-op.
        switch (playerTag)
        {
            case "Toddler":
                ToddlerTaskManager.instance.GetTasksFromServer();
                break;
            case "Granny":
                break;
        }
    }

    // Task functions that need networking
    public void ChooseTaskEnding(string taskName)
    {
        CmdChooseTaskEnding(taskName);
    }

    [Command]
    public void CmdChooseTaskEnding(string taskName)
    {
        // The server forwards the chosen ending name to the Toddler task manager.
        ToddlerTaskManager.instance.ChooseTaskEnding(taskName);
    }

    #endregion


    #region Item specific networking functions

    public void ShootCrossbowBolt(string playerID, string itemID, Vector3 dir)
    {
        CmdShootCrossbowBolt(playerID, itemID, dir);
    }

    [Command]
    public void CmdShootCrossbowBolt(string playerID, string itemID, Vector3 dir)
    {
        RpcShootCrossbowBolt(playerID, itemID, dir);
    }

    [ClientRpc]
    public void RpcShootCrossbowBolt(string playerID, string itemID, Vector3 dir)
    {
        // The item is resolved by ID on every client, and the bolt is loosed only if that item
        // carries a Crossbow component.
        IHoldable iHoldable = GameManager.GetItem(itemID);
        if (iHoldable.Tr.GetComponent<Crossbow>() != null)
        {
            iHoldable.Tr.GetComponent<Crossbow>().LooseArrow(playerID, dir);
        }
    }

    public void BreakDoor(string doorID, Vector3 dir)
    {
        // The command is sent only when this instance reports isServer. Otherwise the call does
        // nothing.
        if (isServer)
        {
            CmdBreakDoor(doorID, dir);
        }
    }

    [Command]
    public void CmdBreakDoor(string doorID, Vector3 dir)
    {
        RpcBreakDoor(doorID, dir);
    }

    [ClientRpc]
    public void RpcBreakDoor(string doorID, Vector3 dir)
    {
        // Every client breaks its copy of the door, passing the same direction vector.
        GameManager.GetDoor(doorID).GetComponent<BreakableDoor>().BreakDoor(dir);
    }
    #endregion
}
