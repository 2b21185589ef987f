/*
 * Runs the networked, step-by-step task sequence for the player tagged "Toddler". On the server it
 * waits until a player exists, spawns this object under that player's client authority, then
 * builds an ordered task list from the "ToddlerTaskObjects" children, spawns each task's objects
 * and starts the first task. Task changes flow from a Command to a ClientRpc, so every Toddler
 * client enables only the current task's items and key items and refreshes its mission text.
 * Collected items, audio sync, the end of the game and the choice between two ending tasks all
 * travel the same Command-then-ClientRpc path. CurrentTaskIndex indexes TaskList, so the list must
 * stay sorted by TaskIndex.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;

public class ToddlerTaskManager : NetworkBehaviour
{

    /// <summary>
    /// When set, SetTaskOrder shuffles the task children before TaskList is numbered.
    /// </summary>
    public bool randomizeTaskOrder;

    /// <summary>
    /// When set, the server moves the non-key, non-Granny task items onto the "TestSpawnLocations"
    /// points two seconds after setup.
    /// </summary>
    public bool testTaskObjects;

    [HideInInspector]
    public bool hasSpawned;

    /// <summary>
    /// Singleton reference set in Awake; any later copy destroys its whole GameObject.
    /// </summary>
    public static ToddlerTaskManager instance;

    private GameObject levelCanvas;

    public List<ITaskInterface> TaskList = new List<ITaskInterface>();

    /// <summary>
    /// Position in TaskList of the running task; it only grows, by one per completed task.
    /// </summary>
    public int CurrentTaskIndex { get; private set; }

    public UnityEvent TaskCompletedEvent;

    void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this.gameObject);
    }

    public override void OnStartClient()
    {
        // Cancelling first keeps only one retry loop pending, even if this callback runs more than
        // once.
        CancelInvoke("GetTasksOnPlayerJoined");
        Invoke("GetTasksOnPlayerJoined", 1f);
    }

    void GetTasksOnPlayerJoined()
    {
        // A non-server client polls once a second until a local player exists, then lets that
        // player's PTC fetch the current tasks. The server takes no action here and schedules no
        // retry.
        if (!isServer && GameManager.playersList.Count >= 1)
        {
            if (GameManager.FindLocalPlayer() != null)
            {
                GameManager.FindLocalPlayer().PTC.GetTasksWhenPlayerJoins();
                return;
            }
        }
        if (!isServer)
        {
            CancelInvoke("GetTasksOnPlayerJoined");
            Invoke("GetTasksOnPlayerJoined", 1f);
        }

    }

    public void GetTasksFromServer()
    {
        CmdStartMainTask();
    }

    void Start()
    {
        // Looked up once here; UpdateTaskUI relies on it, so nothing may call that method before
        // Start has run.
        levelCanvas = NetworkController.instance.transform.Find("LevelCanvas").gameObject;
        if (isServer)
        {
            CancelInvoke("CheckIfServerPlayerIsConnected");
            Invoke("CheckIfServerPlayerIsConnected", 1f);
        }

    }

    void CheckIfServerPlayerIsConnected()
    {
        if (GameManager.playersList.Count > 0)
        {
            // Gives the local player's connection authority over this object, which the Cmd
            // methods need before they can be sent from that client.
            NetworkServer.SpawnWithClientAuthority(this.gameObject, GameManager.FindLocalPlayer().GetComponent<NetworkIdentity>().connectionToClient);
            SetupTasks();
        }
        else
        {
            CancelInvoke("CheckIfServerPlayerIsConnected");
            Invoke("CheckIfServerPlayerIsConnected", 1f);
        }
    }

    void SetupTasks()
    {
        // Tasks must be ordered and numbered before SpawnTasks, because spawned objects and the
        // delayed StartNextTask both use the numbering.
        SetTaskOrder();
        SpawnTasks();
        CancelInvoke("StartNextTask");
        Invoke("StartNextTask", 1f);
        CancelInvoke("TestSpawnTaskObjects");
        Invoke("TestSpawnTaskObjects", 2f);
    }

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
        Transform objectSpawnPoints = transform.Find("TestSpawnLocations");
        int i = 0;
        // i counts only the items that were moved, so placed items take spawn points 0, 1, 2... in
        // turn, skipping keys and Granny objects.
        foreach (KeyValuePair<string, GameObject> taskItemPair in GameManager.taskObjects)
        {
            if (taskItemPair.Value.tag != "Key" && !taskItemPair.Value.GetComponent<TaskItem>().IsGrannyTaskObject)
            {
                taskItemPair.Value.transform.position = objectSpawnPoints.GetChild(i).position;
                i++;
            }
        }
    }

    private Transform GetRandomSpawnPoint(List<Transform> spawnPositions)
    {
        // The int overload's upper bound is exclusive: a Count of 3 gives 0 to 2. An empty list
        // gives 0 and the index then throws.
        int randomIndex = Random.Range(0, spawnPositions.Count);
        return spawnPositions[randomIndex].transform;
    }

    private List<Transform> RemoveNullObjectsFromList(List<Transform> objectList)
    {
        // Builds a new list and leaves the input unchanged; Unity's null comparison also drops
        // objects that have been destroyed.
        List<Transform> nullFreeList = new List<Transform>();
        foreach (var objectLoc in objectList)
        {
            if (objectLoc != null)
                nullFreeList.Add(objectLoc);
        }
        return nullFreeList;
    }

    void SetTaskOrder()
    {
        Transform tasks = transform.Find("ToddlerTaskObjects");

        foreach (Transform child in tasks)
        {
            if (child.GetComponent<ITaskInterface>() != null)
            {
                TaskList.Add(child.GetComponent<ITaskInterface>());
            }
        }

        int numOfTasks = TaskList.Count;

        if (randomizeTaskOrder)
        {
            for (int i = 0; i < numOfTasks; i++)
            {
                int rand = Random.Range(0, numOfTasks);
                tasks.GetChild(i).SetSiblingIndex(rand);
            }
            // After the sort, TaskList holds C,A,B and the loop below gives them TaskIndex 0, 1
            // and 2.
            TaskList = TaskList.OrderBy(task => task.GameObject.transform.GetSiblingIndex()).ToList(); // the list and its indices take the new order
        }

        for (int i = 0; i < TaskList.Count; i++)
        {
            TaskList[i].TaskIndex = i;
        }

    }

    void SpawnTasks()
    {
        foreach (var task in TaskList)
        {
            task.SpawnTaskObjects();
        }
    }

    public void StartNextTask()
    {
        if (CurrentTaskIndex >= TaskList.Count)
        {
            Debug.LogError("player won, no code here to end game yet");
        }
        else
            CmdStartMainTask();

    }

    void StartMainTask()
    {
        Debug.LogError("StartMainTask");
        TaskList[CurrentTaskIndex].BeginTask();
        EnableCurrentTaskObjects(CurrentTaskIndex);

    }

    [Command]
    void CmdStartMainTask()
    {
        // The server begins the task on its own list, then tells every client which index to show.
        TaskList[CurrentTaskIndex].BeginTask();
        RpcEnableTaskObjects(CurrentTaskIndex, false);
    }

    [ClientRpc]
    void RpcEnableTaskObjects(int currentTaskIndex, bool isDementia)
    {
        if (GameManager.FindLocalPlayer() != null)
        {
            
            // Only the Toddler's client shows task items and mission text.
            if (GameManager.FindLocalPlayer().tag == "Toddler")
            {
                EnableCurrentTaskObjects(currentTaskIndex);
                // Finds the task by child position under "ToddlerTaskObjects" rather than through
                // TaskList, and expects it to carry a PickUpItemsTask.
                ITaskInterface managerTask = transform.Find("ToddlerTaskObjects").GetChild(currentTaskIndex).GetComponent<ITaskInterface>();
                // Passes GetTaskInfo as a delegate, so the text is read when UpdateTaskUI runs.
                UpdateTaskUI(managerTask.GetTaskInfo);
                PickUpItemsTask pickupTask = managerTask.GameObject.GetComponent<PickUpItemsTask>();
                pickupTask.UpdateTaskUI();
            }
        }
    }

    void EnableCurrentTaskObjects(int currentTaskIndex)
    {
        if (GameManager.FindLocalPlayer() == null)
            return;
        
        if (GameManager.FindLocalPlayer().tag == "Toddler")
        {            
            foreach (KeyValuePair<string, GameObject> taskItemPair in GameManager.taskObjects)
            {
                TaskItem taskItem = taskItemPair.Value.GetComponent<TaskItem>();
                if (!taskItem.IsGrannyTaskObject)
                {
                    // With current index 1, an item of index 0 is disabled, an item of index 1 is
                    // enabled, and a "Key" item is enabled whatever its index. Granny objects are
                    // never touched.
                    if (taskItem.taskIndex == currentTaskIndex || taskItem.tag == "Key")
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


    private void SetToddlersUI()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskInfoLabel = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        taskInfoLabel.text = TaskList[CurrentTaskIndex].GetTaskInfo();
    }

    public void UpdateTaskUI(System.Func<string> newTaskInfo)
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskInfoLabel = levelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        taskInfoLabel.text = newTaskInfo.Invoke();
    }

    /// <summary>Ran when client finishes a task.</summary>
    public void OnMainTaskCompleted()
    {
        // Hides the finished task before the index moves on, so the right object is deactivated.
        GetCurrentTaskObject().GameObject.SetActive(false);
        CurrentTaskIndex += 1;
        TaskCompletedEvent.Invoke();
        // Once the index passes the last task, the game ends for all clients. Otherwise the next
        // task is started.
        if (CurrentTaskIndex >= TaskList.Count)
        {
            CmdSyncEndGame();
        }
        else
        {
            CmdStartMainTask();
        }


    }

    private ITaskInterface GetCurrentTaskObject()
    {
        // Sorting by TaskIndex makes the list position match the index. Tasks numbered 2,0,1
        // become 0,1,2, and CurrentTaskIndex 1 returns the task numbered 1.
        TaskList = TaskList.OrderBy(p => p.TaskIndex).ToList();
        return TaskList[CurrentTaskIndex];
    }

    /// <summary>
    /// Called when a player collects a task object.
    /// </summary>
    public void OnItemCollected(string itemID)
    {
        if (!isServer)
        {
            Debug.LogError("You can only call this function from the server");
            return;
        }


        TaskItem item = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();
        item.PlayTaskAudioClip();


        // Gate, door and lever items handle their own collection. Any other item is disabled, and
        // it is destroyed on every client only when DisableItem returns true.
        if (item.GetComponent<GateTask>() != null || item.GetComponent<UnlockDoorTask>() != null || item.GetComponent<LeverTask>() != null)
        {
            item.OnItemCollected();
        }
        else
        {
            if (item.DisableItem())
                NetworkServer.Destroy(item.gameObject);
        }

        // final task - select ending
        if (item.taskIndex == 99)
        {
            // This path starts the main task directly and does not notify the current task.
            CmdStartMainTask();
            return;
        }

        ITaskInterface task = GetCurrentTaskObject();
        task.OnItemCollected();

    }

    [Command]
    public void CmdRemoveTaskObject(string itemID)
    {
        Debug.LogError("Not setup yet");
    }

    public void SyncTaskAudio(bool value, string itemID)
    {
        // Audio state goes from this client to the server, then out to every client.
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
        TaskItem item = GameManager.GetTaskObject(itemID).GetComponent<TaskItem>();

        if (item != null)
        {
            AudioSource source = item.transform.Find("AudioSource").GetComponent<AudioSource>();
            if (value)
            {
                // Sound is meant to be played one shot
                if (!source.loop && source.isPlaying != true)
                {
                    source.PlayOneShot(item.audioClip, 1f);
                }
                else if (source.isPlaying != true)
                {
                    source.PlayOneShot(item.audioClip, 1f);
                }
            }
            // Sound is meant to stop actively playing
            else
            {
                // Stopping cuts any looping playback; a non-looping source then plays its clip
                // once more.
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
        RpcSyncEndGame();
    }

    [ClientRpc]
    void RpcSyncEndGame()
    {
        // Runs on every client, so each one shows the Toddler win through LevelManager.
        LevelManager.instance.ToddlerWon();
    }


    void DisableEndScreen()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        GameObject endScreen = levelUI.transform.Find("EndScreen").gameObject;

        endScreen.SetActive(false);
    }

    public void ChooseTaskEnding(string taskName)
    {
        // Sent as a ClientRpc so that every client, the host included, drops the same ending and
        // renumbers the same way.
        RpcRemoveOtherTaskEndings(taskName);
    }

    [ClientRpc]
    void RpcRemoveOtherTaskEndings(string taskName)
    {
        DestroyOtherTaskEndings(taskName);
        ReAssignTaskIndex();
    }

    void DestroyOtherTaskEndings(string taskName)
    {
        Transform tasks = transform.Find("ToddlerTaskObjects");

        // The two ending names rule each other out. Any other name removes nothing and only
        // filters the list below.
        if (taskName == "TaskCrossbowEnding")
        {
            if (tasks.Find("TaskDemonEnding") != null)
            {
                TaskList.Remove(tasks.Find("TaskDemonEnding").GetComponent<ITaskInterface>());

                // The server destroys the object across the network; other clients destroy only
                // their local copy.
                if (!isServer)
                    Destroy(tasks.Find("TaskDemonEnding").gameObject);
                else
                    NetworkServer.Destroy(tasks.Find("TaskDemonEnding").gameObject);
            }
        }
        else if (taskName == "TaskDemonEnding")
        {
            if (tasks.Find("TaskCrossbowEnding") != null)
            {
                TaskList.Remove(tasks.Find("TaskCrossbowEnding").GetComponent<ITaskInterface>());

                if (!isServer)
                    Destroy(tasks.Find("TaskCrossbowEnding").gameObject);
                else
                    NetworkServer.Destroy(tasks.Find("TaskCrossbowEnding").gameObject);
            }
        }

        List<ITaskInterface> tempList = new List<ITaskInterface>();

        // Keeps only entries whose GameObject is not null under Unity's equality, such as ones not
        // destroyed earlier.
        for (int i = 0; i < TaskList.Count; i++)
        {
            if (TaskList[i].GameObject != null)
            {
                tempList.Add(TaskList[i]);
            }
        }

        TaskList = tempList;

    }

    void ReAssignTaskIndex()
    {
        // Renumbers the remaining tasks 0..n-1 and copies each number to the task and its
        // spawnable items, so EnableCurrentTaskObjects still matches them. If TaskCrossbowEnding
        // was at 2 and TaskDemonEnding at 3, choosing TaskDemonEnding leaves it at index 2.
        for (int i = 0; i < TaskList.Count; i++)
        {
            TaskList[i].TaskIndex = i;
            TaskList[i].SetTaskIndex();
            foreach (GameObject task in TaskList[i].GameObject.GetComponent<PickUpItemsTask>().spawnabletaskObjects)
            {
                task.GetComponent<TaskItem>().SetTeskIndex(i);
            }
        }
    }

}
