/*
 * Runs the granny player's task sequence in a networked level. The server waits for a player to
 * exist, spawns this object with that player's client authority, scatters dementia pills, orders
 * the child tasks and spawns their objects, then puts a dementia phase before each main task.
 * CurrentTaskIndex and timeForDementia are the shared state that StartNextTask, OnItemCollected
 * and OnMainTaskCompleted read to choose between the dementia task and the next main one. Starting
 * a task goes through a Command to the server, which sends an Rpc so each Granny client enables
 * only the items whose taskIndex matches and updates its mission text. When the index passes the
 * last task, every client is told the granny won.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GrannyTaskManager : NetworkBehaviour
{
    ///////////////////////////////////////////////
    ///// Variables ///////////////////////////////
    ///////////////////////////////////////////////

    public bool randomizeTaskOrder;

    /// <summary>
    /// When true, SetupTasks later moves the granny task objects onto the TestSpawnLocations points
    /// on every client.
    /// </summary>
    public bool testTaskObjects;

    public bool hasSpawned;

    /// <summary>
    /// Set for levels without a dementia phase: no pills are spawned, and each completed task leads
    /// straight to the next main task.
    /// </summary>
    public bool skipDementia;

    /// <summary>
    /// True while the dementia phase is active. Awake sets it unless skipDementia, so the first
    /// task started is the dementia one; collecting a pill clears it.
    /// </summary>
    public bool timeForDementia;

    public static GrannyTaskManager instance;

    private GameObject levelCanvas;

    // the dementia task ID = 99
    public int CurrentTaskIndex { get; private set; }

    public bool IsCurrentTaskDementia
    {
        get
        {
            return timeForDementia;
        }
    }


    ///////////////////////////////////////////////
    ///// SEtup Variables /////////////////////////
    ///////////////////////////////////////////////
    // Dementia

    public GameObject DementiaMedicationPrefab;

    /// <summary>
    /// Each pill takes a distinct location, so this must not exceed the number of
    /// DementiaSpawnLocations children, or the random pick runs on an empty list.
    /// </summary>
    public int dementiaSpawnAmount;

    /// <summary>
    /// Filled from the GrannyTaskObjects children in SetTaskOrder. After that, each task's position
    /// in the list equals its TaskIndex, which is what CurrentTaskIndex indexes.
    /// </summary>
    public List<ITaskInterface> TaskList = new List<ITaskInterface>();

    /// <summary>
    /// Raised after every main task completion, before the next task or the end of the game is
    /// started.
    /// </summary>
    public UnityEvent TaskCompletedEvent;



    ///////////////////////////////////////////////
    ///// UNITY FUNCTIONS /////////////////////////
    ///////////////////////////////////////////////

    void Awake()
    {
        // The first manager keeps the static instance; any later one destroys its own GameObject.
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);

        if (!skipDementia)
            timeForDementia = true;

        levelCanvas = NetworkController.instance.transform.Find("LevelCanvas").gameObject;
    }

    private void Start()
    {
        // Setup runs only on the server; clients receive state through the Rpcs below.
        if (!isServer)
            return;

        // Cancelling first leaves a single pending connection check on this component.
        CancelInvoke();
        Invoke("CheckIfServerPlayerIsConnected", 1f);

    }

    void CheckIfServerPlayerIsConnected()
    {
        // Polls once a second until GameManager lists at least one player. The local player's
        // connection is then given client authority over this object so it can issue the Command
        // methods below.
        if (GameManager.playersList.Count > 0)
        {
            // have to spawn it here because it is not set up properly to be in the scene.
            // This ensures good sync.
            NetworkServer.SpawnWithClientAuthority(gameObject, GameManager.FindLocalPlayer().GetComponent<NetworkIdentity>().connectionToClient);
            SetupTasks();
        }
        else
        {
            CancelInvoke();
            Invoke("CheckIfServerPlayerIsConnected", 1f);
        }
    }

    void SetupTasks()
    {
        // SpawnTasks iterates TaskList, so SetTaskOrder must fill it first.
        if (!skipDementia)
            SpawnDementia();
        SetTaskOrder();
        SpawnTasks();

        // The test placement is scheduled to run after the first task has been started.
        Invoke("StartNextTask", 1f);
        Invoke("TestSpawnTaskObjects", 2f);
    }


    ///////////////////////////////////////////////
    ///// TESTING /////////////////////////////////
    ///////////////////////////////////////////////
    void TestSpawnTaskObjects()
    {
        if (testTaskObjects)
        {
            RpcTestSpawnTaskObjects();
        }
    }

    [ClientRpc]
    void RpcTestSpawnTaskObjects()
    {
        Transform testSpawnLocations = transform.Find("TestSpawnLocations");
        int childIndex = 0;

        foreach (KeyValuePair<string, GameObject> taskObject in GameManager.taskObjects)
        {
            // Skips objects tagged Key and non-granny items. Each remaining object takes the next
            // child of TestSpawnLocations in dictionary order, so there must be at least as many
            // children as such objects.
            if (taskObject.Value.tag != "Key" && taskObject.Value.GetComponent<TaskItem>().IsGrannyTaskObject)
            {
                taskObject.Value.transform.position = testSpawnLocations.GetChild(childIndex).position;
                childIndex++;
            }
        }
    }

    ///////////////////////////////////////////////
    ///// SPAWN OBJECTS ///////////////////////////
    ///////////////////////////////////////////////
    void SpawnDementia()
    {
        List<Transform> spawnPositions = new List<Transform>();

        Transform spawnLocations = transform.Find("DementiaSpawnLocations");
        // Collects every location and hides its first child, so the markers are off whether or not
        // a pill lands there.
        foreach (Transform point in spawnLocations)
        {
            spawnPositions.Add(point.transform);
            point.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < dementiaSpawnAmount; i++)
        {
            Transform spawnPoint = GetRandomSpawnPoint(spawnPositions);

            GameObject spawnInstance = Instantiate(DementiaMedicationPrefab, spawnPoint.position, spawnPoint.rotation);
            NetworkServer.Spawn(spawnInstance);

            // This ensures that when the object is removed from the spawn list
            // it immediately registers that the object isn't there.
            // If it waits for the destroy, more than one object can be spawned
            // if the dementia hasn't been updated yet.
            spawnInstance.GetComponent<TaskItem>().SetTeskIndex(99); //  the dementiatask index
            // Removing the used point keeps pills apart: with 5 points and dementiaSpawnAmount 3,
            // the picks come from 5, then 4, then 3 remaining points.
            spawnPositions.Remove(spawnPoint);
            spawnPositions = RemoveNullObjectsFromList(spawnPositions);
        }
    }

    Transform GetRandomSpawnPoint(List<Transform> spawnPositions)
    {
        int randNum = Random.Range(0, spawnPositions.Count);
        return spawnPositions[randNum].transform;
    }
    /// <summary>
    /// Returns a new list holding the same entries in the same order.
    /// </summary>
    List<Transform> RemoveNullObjectsFromList(List<Transform> objectList)
    {
        List<Transform> newObjectList = new List<Transform>();
        foreach (Transform location in objectList)
            newObjectList.Add(location);
        return newObjectList;
    }

    void SetTaskOrder()
    {
        Transform objectHolder = transform.Find("GrannyTaskObjects");
        foreach (Transform childObject in objectHolder)
        {
            // Only children with a component implementing ITaskInterface become tasks.
            if (childObject.GetComponent<ITaskInterface>() != null)
            {
                TaskList.Add(childObject.GetComponent<ITaskInterface>());
            }


        }

        Transform tasks = transform.Find("GrannyTaskObjects");
        int count = TaskList.Count;
        if (randomizeTaskOrder)
        {
            // Each pass moves the child at position i to a random position from 0 to count-1, so
            // only the first count children are shuffled.
            for (int i = 0; i < count; i++)
            {
                int pos = Random.Range(0, count);
                tasks.GetChild(i).SetSiblingIndex(pos);
            }
            TaskList = TaskList.OrderBy(task => task.GameObject.transform.GetSiblingIndex()).ToList(); // the list and its indices take the new order
        }


        // TaskIndex follows list order: with three tasks, the first gets 0 and the last 2.
        // EnableCurrentTaskObjects matches these values against TaskItem.taskIndex.
        for (int i = 0; i < TaskList.Count; i++)
        {
            TaskList[i].TaskIndex = i; // bad way to set this.
        }

    }

    void SpawnTasks()
    {
        foreach (ITaskInterface task in TaskList)
        {
            task.SpawnTaskObjects();
        }
    }

    ////////////////////////////////////////////////
    /////// DEMENTIA TASK LOGIC ////////////////////
    ////////////////////////////////////////////////

    public void StartNextTask()
    {
        // Once CurrentTaskIndex reaches TaskList.Count there is no task left to start, so this
        // only logs and returns.
        if (CurrentTaskIndex >= TaskList.Count)
        {
            Debug.LogError("player won, no code here to end game yet");
            return;
        }

        if (IsCurrentTaskDementia)
        {
            CmdStartDementiaTask();
        }
        else
        {
            CmdStartMainTask();
        }
    }

    void StartDementiaTask()
    {
        // Local-only start that enables the pill items (index 99) on this machine without any Rpc.
        EnableCurrentTaskObjects(99);
    }

    void StartMainTask()
    {
        TaskList[CurrentTaskIndex].BeginTask();
        EnableCurrentTaskObjects(CurrentTaskIndex);
    }

    [Command]
    void CmdStartDementiaTask()
    {
        // The true flag makes clients show the dementia mission text instead of a task's own text.
        RpcEnableTaskObjects(99, true);
    }

    [Command]
    void CmdStartMainTask()
    {
        // BeginTask runs on the server only; clients just enable the matching items and refresh
        // their text.
        TaskList[CurrentTaskIndex].BeginTask();
        RpcEnableTaskObjects(CurrentTaskIndex, false);
    }

    [ClientRpc]
    void RpcEnableTaskObjects(int currentTaskIndex, bool isDementia)
    {
        EnableCurrentTaskObjects(currentTaskIndex);
        if (isDementia)
        {
            if (GameManager.FindLocalPlayer() != null && GameManager.FindLocalPlayer().tag == "Granny")
            {
                UpdateTaskUI(GetDementiaTaskInfo);
            }
        }
        else
        {
            // because collider is disabled with no one at the station
            // causes problems with noone at drugstation being able to pick items up.
            if (GameManager.FindLocalPlayer() != null && GameManager.FindLocalPlayer().tag == "Granny")
            {
                // Looks the task up by sibling position. This equals TaskIndex only when every
                // child of GrannyTaskObjects is a task, because SetTaskOrder numbered tasks in
                // sibling order. The task must also carry a PickUpItemsTask component.
                ITaskInterface task = transform.Find("GrannyTaskObjects").GetChild(currentTaskIndex).GetComponent<ITaskInterface>();
                UpdateTaskUI(task.GetTaskInfo);
                task.GameObject.GetComponent<PickUpItemsTask>().UpdateTaskUI();
            }
        }
    }

    void EnableCurrentTaskObjects(int currentTaskIndex)
    {
        // Returns early when there is no local player; only a Granny player's items are toggled.
        if (GameManager.FindLocalPlayer() == null)
            return;

        if (GameManager.FindLocalPlayer().tag == "Granny")
        {
            foreach (KeyValuePair<string, GameObject> taskObject in GameManager.taskObjects)
            {
                TaskItem taskItem = taskObject.Value.GetComponent<TaskItem>();

                if (taskItem.IsGrannyTaskObject)
                {
                    // Every granny item outside the current task is disabled, including the pills
                    // while a main task runs.
                    if (taskItem.taskIndex == currentTaskIndex)
                    {
                        taskItem.EnableItem();
                    }
                    else
                    {
                        taskItem.DisableItem();
                    }
                }

            }
        }
    }

    /// <summary>
    /// Fills the mission text from LevelManager's start text, using the same LevelUI path as
    /// UpdateTaskUI.
    /// </summary>
    void SetToddlersUI()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject; // enabled, getting found...

        Text playerTaskText = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();

        playerTaskText.text = LevelManager.instance.SetPlayersStartTaskText();
    }

    string GetDementiaTaskInfo()
    {
        return "I can't remember what I have to do. I need my dementia pills. I think they're the green pill bottles.";
    }

    /// <summary>
    /// The function is called here, so the text reflects the task's state at the moment of the
    /// update.
    /// </summary>
    public void UpdateTaskUI(System.Func<string> newTaskInfo)
    {

        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject; // enabled, getting found...


        Text playerTaskText = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        playerTaskText.text = newTaskInfo();
    }

    ///////////////////////////////////////////////
    ///// CHECK OBJECTIVES/////////////////////////
    ///////////////////////////////////////////////
    // Check if current objective is complete and begin the next one
    public void OnMainTaskCompleted()
    {
        // GetCurrentTaskObject re-sorts TaskList by TaskIndex before the task at the current index
        // is hidden.
        GetCurrentTaskObject().GameObject.SetActive(false);
        // With three tasks, finishing index 2 makes it 3, which equals TaskList.Count and ends the
        // game below.
        CurrentTaskIndex += 1;

        // a bit of a redundant function... but need for drug timer
        // and potentiall other things in the future.
        TaskCompletedEvent.Invoke();

        if (CurrentTaskIndex >= TaskList.Count)
        {
            CmdSyncEndGame();
        }
        else
        {
            // Unless the level skips it, a dementia phase comes before every later main task;
            // collecting a pill in OnItemCollected then starts the next main task.
            if (!skipDementia)
            {
                timeForDementia = true;
                CmdStartDementiaTask();
            }
            else
            {
                CmdStartMainTask(); // this level doesnt have a dementia task so we go right into the next task
            }
        }
    }

    // so order stays in inspector even though we are iterating through the index list...
    ITaskInterface GetCurrentTaskObject()
    {
        // Sorting by TaskIndex keeps each list position equal to the index assigned in
        // SetTaskOrder.
        TaskList = TaskList.OrderBy(p => p.TaskIndex).ToList();

        return TaskList[CurrentTaskIndex];
    }

    public void OnItemCollected(string itemID) // called after server acknowledges items has been picked up
    {
        // Only the server may route pickups; a client call logs an error and does nothing.
        if (!isServer)
        {
            Debug.LogError("Server function called on client");
            return;
        }

        // Find the item to determine if it is a dementia or main task item
        TaskItem item = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();
        // turn off the item clientside here.
        item.RpcTaskFunction("");

        // A pill ends the dementia phase and starts the main task at the unchanged
        // CurrentTaskIndex. Any other item is passed to the current task, which handles it through
        // its own OnItemCollected.
        if (item.taskIndex == 99)
        {
            timeForDementia = false;
            CmdStartMainTask();
        }
        else // is main task item
        {
            ITaskInterface task = GetCurrentTaskObject();

            task.OnItemCollected();
        }
    }

    // this is the item pickup
    [Command]
    public void CmdRemoveTaskObject(string itemID)
    {
        Debug.LogError("Not setup yet");
    }

    public void SyncTaskAudio(bool value, string itemID)
    {
        // Goes through a Command so the server relays the audio change to all clients.
        CmdSyncTaskAudio(value, itemID);
    }

    [Command]
    public void CmdSyncTaskAudio(bool value, string itemID)
    {
        RpcSyncTaskAudio(value, itemID);
    }

    [ClientRpc]
    public void RpcSyncTaskAudio(bool value, string itemID)
    {
        // Clients that do not hold the item in GameManager.taskObjects ignore the call.
        if (!GameManager.taskObjects.ContainsKey(itemID))
            return;

        TaskItem item = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();

        if (item != null)
        {
            AudioSource source = item.transform.Find("AudioSource").GetComponent<AudioSource>();

            // With value true, both branches play the clip once only when nothing is playing,
            // whether the source loops or not. With false, playback stops, and a non-looping
            // source then plays the clip once.
            if (value)
            {
                if (!source.loop && !source.isPlaying)
                {
                    source.PlayOneShot(item.audioClip);
                }
                else if (!source.isPlaying)
                {
                    source.PlayOneShot(item.audioClip);
                }
            }
            else
            {
                source.Stop();

                if (!source.loop)
                {
                    source.PlayOneShot(item.audioClip);
                }
            }
        }
    }

    [Command]
    void CmdSyncEndGame()
    {
        // The server relays the win to every client, each of which runs LevelManager.GrannyWon
        // locally.
        RpcSyncEndGame();
    }

    [ClientRpc]
    void RpcSyncEndGame()
    {
        LevelManager.instance.GrannyWon();
    }

    void DisableEndScreen()
    {
        // Hides the EndScreen object found under LevelUI.
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        GameObject endScreen = levelUI.transform.Find("EndScreen").gameObject;

        endScreen.SetActive(false);
    }
}
