/*
 * Runs the granny's task sequence as a singleton. Start scatters dementia medication. Timed calls
 * then number the task children, optionally shuffled, and show the dementia prompt; 0.2 s in, they
 * sort the tasks by TaskIndex and spawn their objects. Between tasks the granny must collect the
 * medication unless skipDementia is set. Collection callbacks then start the current task and set
 * the mission text, which differs for the toddler and the granny. OnTaskCompleted advances
 * CurrentTaskIndex, and finishing the last task tells the level manager the granny won.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SPGrannyTaskManager : MonoBehaviour
{
    public static SPGrannyTaskManager instance;

    GameObject levelCanvas;

    public List<SPPickUpItemsTask> TaskList = new List<SPPickUpItemsTask>();
    private List<GameObject> dementiaSpawnLocations = new List<GameObject>();
    public List<GameObject> spawnedDementiaList = new List<GameObject>();
    public bool randomizeTaskOrder;
    public bool skipDementia;
    public bool timeForDementia;
    public bool speedRun;

    public GameObject DementiaMedicationPrefab;
    public int dementiaSpawnAmount;

    public int CurrentTaskIndex { get; private set; }

    public UnityEvent NewTaskEvent;
    public UnityEvent DementiaTaskEvent;

    private void Awake()
    {
        // The first instance becomes the shared instance, and any later one destroys its own
        // GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }

        if (!skipDementia)
            timeForDementia = true;
    }

    public void OnNewTaskEvent()
    {
        NewTaskEvent.Invoke();
    }

    public void OnDementiaTaskEvent()
    {
        DementiaTaskEvent.Invoke();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!skipDementia)
        {
            SpawnDementiaMedication();
            Invoke("FindDementiaMedicationForNextTask", .1f);
        }

        levelCanvas = SPLevelManager.instance.transform.parent.Find("LevelCanvas").gameObject;
        // The delays order start-up: InitializeTasksOnLocalGrannyClient calls SyncTaskIndex at 0.1
        // s, before PopulateTaskList sorts by TaskIndex at 0.2 s.
        Invoke("InitializeTasksOnLocalGrannyClient", .1f);

        Invoke("PopulateTaskList", .2f);
    }

    private void PopulateTaskList()
    {
        TaskList.Clear();
        Transform tasks = transform.Find("GrannyTaskObjects");
        for (int i = 0; i < tasks.childCount; i++)
        {
            TaskList.Add(tasks.GetChild(i).GetComponent<SPPickUpItemsTask>());
        }

        // Detaching and re-parenting in sorted order makes the sibling order under
        // GrannyTaskObjects match TaskIndex order.
        TaskList = TaskList.OrderBy(p => p.TaskIndex).ToList();
        tasks.DetachChildren();
        for (int i = 0; i < TaskList.Count; i++)
        {
            TaskList[i].transform.SetParent(tasks);
        }


        SpawnAllTaskObjects();

        // With no dementia phase, the first task starts 1 s later and its event follows 0.1 s
        // after that. Cancelling first prevents duplicate starts.
        if(skipDementia)
        {
            EnableDementiaMedication(false);
            CancelInvoke("StartNextTask");
            Invoke("StartNextTask", 1f);
            CancelInvoke("OnNewTaskEvent");
            Invoke("OnNewTaskEvent", 1.1f);
        }
    }

    /// <summary>
    /// True when any registered player carries the Granny tag.
    /// </summary>
    private bool CheckIfAGrannyIsInTheGame()
    {
        foreach (KeyValuePair<string, GameObject> entry in SPGameManager.playersList)
        {
            if (entry.Value.tag == "Granny")
            {
                return true;
            }
        }

        return false;
    }

    private void SpawnAllTaskObjects()
    {
        foreach (SPPickUpItemsTask taskObject in TaskList)
        {
            taskObject.GetComponent<ITaskInterface>().SpawnTaskObjects();
        }
    }

    private void InitializeTasksOnLocalGrannyClient()
    {
        if (randomizeTaskOrder)
        {
            RandomizeTaskOrder();
        }
        else
        {
            DontRandomizeTaskOrder();
        }
    }

    private void RandomizeTaskOrder()
    {
        Transform tasks = transform.Find("GrannyTaskObjects");
        int taskCount = tasks.childCount;
        for (int i = 0; i < taskCount; i++)
        {
            // Each child in turn moves to a random sibling position from 0 to count minus 1. The
            // second loop then hands out indices 0 upward in the resulting order, so every task
            // gets a distinct index.
            int taskIndex = UnityEngine.Random.Range(0, taskCount);
            tasks.GetChild(i).SetSiblingIndex(taskIndex);
        }
        for (int i = 0; i < taskCount; i++)
        {
            tasks.GetChild(i).GetComponent<SPPickUpItemsTask>().SyncTaskIndex(i);
        }
    }

    private void DontRandomizeTaskOrder()
    {
        Transform tasks = transform.Find("GrannyTaskObjects");
        int taskCount = tasks.childCount;
        for (int i = 0; i < taskCount; i++)
        {
            tasks.GetChild(i).GetComponent<SPPickUpItemsTask>().SyncTaskIndex(i);
        }
    }

    private void SpawnDementiaMedication()
    {
        Transform spawnLocations = transform.Find("DementiaSpawnLocations");
        foreach (Transform spawnLocation in spawnLocations)
        {
            dementiaSpawnLocations.Add(spawnLocation.transform.gameObject);
            spawnLocation.transform.GetChild(0).gameObject.SetActive(false);
        }

        //instantiate all
        for (int i = 0; i < dementiaSpawnAmount; i++)
        {
            // Each pick removes its location from the list, so no two pills share a spot.
            int index = UnityEngine.Random.Range(0, dementiaSpawnLocations.Count);

            Transform spawnLocation = dementiaSpawnLocations[index].transform;
            GameObject spawnedObj = GameObject.Instantiate(DementiaMedicationPrefab, spawnLocation.position, spawnLocation.rotation, null);
            spawnedDementiaList.Add(spawnedObj);
            // Task index 99 marks medication, and OnItemCollected checks for it to tell pills
            // apart from task items.
            spawnedObj.GetComponent<SPTaskItem>().SetTeskIndex(99);

            dementiaSpawnLocations.Remove(spawnLocation.gameObject);
            RemoveNullObjectsFromList(dementiaSpawnLocations);
        }
    }

    private void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newObjectList = new List<GameObject>();
        foreach (GameObject location in objectList)
        {
            newObjectList.Add(location);
        }
        objectList = newObjectList;
    }

    private void FindDementiaMedicationForNextTask()
    {
        CheckIfTheLocalPlayerIsTheGranny();
    }

    /// <summary>
    /// The toddler gets its start text. The granny gets the medication made collectible and the
    /// dementia prompt. DementiaTaskEvent fires for both.
    /// </summary>
    private void CheckIfTheLocalPlayerIsTheGranny()
    {
        if (SPLevelManager.instance.isToddler)
        {
            SetToddlersUI();
        }
        else
        {
            EnableDementiaMedication(true);
            UpdateTaskUI(GetDementiaTaskInfo);
        }

        OnDementiaTaskEvent();
    }

    private void SetToddlersUI()
    {
        GameObject LevelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text missionUI = LevelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        missionUI.text = SPLevelManager.instance.SetPlayersStartTaskText();
    }

    private string GetDementiaTaskInfo()
    {
        return "I can't remember what I have to do. I need my dementia pills. I think they're the green pill bottles.";
    }

    public void UpdateToddlersTaskUI(System.Func<string> newTaskInfo)
    {
        GameObject LevelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text missionUI = LevelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();
        missionUI.text = newTaskInfo.Invoke();
    }

    /// <summary>
    /// The text delegate is invoked here, so the text reflects the task's state at the moment of
    /// the update.
    /// </summary>
    public void UpdateTaskUI(System.Func<string> newTaskInfo)
    {
        GameObject LevelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text missionUI = LevelUI.transform.Find("TaskInfo").Find("MissionText").GetComponent<Text>();

        missionUI.text = newTaskInfo.Invoke();
    }

    public void OnDementiaMedicationCollected(string itemID, string playerTag)
    {
        timeForDementia = false;
        // Removes the collected pill from the spawned list and turns off collectability on all
        // remaining pills before the next task starts.
        spawnedDementiaList.Remove(SPGameManager.GetTaskObject(itemID));
        EnableDementiaMedication(false);
        DisableTaskObject(itemID);
        StartNextTask();
        OnNewTaskEvent();
    }

    /// <summary>
    /// Acts on every registered task object that has a direct child named Dementia, toggling its
    /// BoxCollider and its LightBeam child. Null entries are skipped.
    /// </summary>
    private void EnableDementiaMedication(bool value)
    {
        foreach (KeyValuePair<string, GameObject> taskObject in SPGameManager.taskObjects)
        {
            if (taskObject.Value != null)
            {
                foreach (Transform child in taskObject.Value.transform)
                {
                    if (child.name == "Dementia")
                    {
                        taskObject.Value.GetComponent<BoxCollider>().enabled = value;
                        taskObject.Value.transform.Find("LightBeam").gameObject.SetActive(value);
                    }
                }
            }
        }
    }

    private void DisableTaskObject(string itemID)
    {
        GameObject taskObject = SPGameManager.GetTaskObject(itemID);
        if (taskObject == null)
        {
            return;
        }
        taskObject.GetComponent<SPTaskItem>().DisableItem();

        // DisableItem runs every time. The audio, deactivation and unregistering happen only while
        // the object is still active, so repeated calls for the same ID do them once.
        if (!taskObject.activeInHierarchy)
        {
            return;
        }

        taskObject.GetComponent<SPTaskItem>().PlayTaskAudioClip();
        taskObject.SetActive(false);
        SPGameManager.UnRegisterTaskObject(itemID);
    }

    private void StartNextTask()
    {
        ITaskInterface task = GetCurrentTaskObject();

        task.BeginTask();

        // The toddler's text comes from GetToddlerTaskInfo and the granny's from GetTaskInfo, both
        // on the same current task.
        if(SPLevelManager.instance.isToddler)
        {
            UpdateTaskUI(GetCurrentTaskObject().GetToddlerTaskInfo);
        }
        else
        {
            UpdateTaskUI(task.GetTaskInfo);
        }
    }

    public void OnTaskCompleted()
    {
        GetCurrentTaskObject().gameObject.SetActive(false);
        // With three tasks, completing index 2 raises the index to 3. That equals the count, so
        // the game ends as a granny win.
        CurrentTaskIndex++;

        if (CurrentTaskIndex >= TaskList.Count)
        {
            SPLevelManager.instance.GrannyWon();
        }
        else
        {
            if(!skipDementia)
            {
                timeForDementia = true;
                FindDementiaMedicationForNextTask();
            }
            else
            {
                StartNextTask();
                OnNewTaskEvent();
            }
        }
    }

    public SPPickUpItemsTask GetCurrentTaskObject()
    {
        // Sorting on every call keeps CurrentTaskIndex tied to TaskIndex order, even after the
        // list has been rebuilt.
        TaskList = TaskList.OrderBy(p => p.TaskIndex).ToList();

        return TaskList[CurrentTaskIndex];
    }

    public void OnItemCollected(string itemID)
    {
        SPTaskItem item = SPGameManager.GetTaskObject(itemID).GetComponent<SPTaskItem>();
        item.TaskFunction("");
        item.OnItemCollected();

        // A pill ends the dementia phase and starts the current task without going through
        // DisableTaskObject. Other items fetch the current task first, then are disabled and
        // reported to that task.
        if (item.taskIndex == 99)
        {
            timeForDementia = false;
            StartNextTask();
        }
        else
        {
            ITaskInterface taskObject = GetCurrentTaskObject();
            DisableTaskObject(itemID);
            taskObject.OnItemCollected();
        }
    }

    public void SyncTaskAudio(bool value, string itemID)
    {
        SPTaskItem taskItem = SPGameManager.GetTaskObject(itemID).GetComponent<SPTaskItem>();

        if (taskItem != null)
        {
            AudioSource audioSource = taskItem.transform.Find("AudioSource").GetComponent<AudioSource>();

            if (value)
            {
                // Both branches play the clip once, and only when nothing is playing, so a true
                // value never overlaps playback.
                if (!audioSource.loop && !audioSource.isPlaying)
                {
                    audioSource.PlayOneShot(taskItem.audioClip, 1f);
                }

                else if (!audioSource.isPlaying)
                {
                    audioSource.PlayOneShot(taskItem.audioClip, 1f);
                }
            }
            else
            {
                // A false value stops playback. A non-looping source then plays its clip once more
                // from the start.
                audioSource.Stop();

                if (!audioSource.loop)
                {
                    audioSource.PlayOneShot(taskItem.audioClip);
                }
            }
        }
    }

    private void SyncEndScreenText()
    {
        GameObject LevelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        GameObject EndScreen = LevelUI.transform.Find("EndScreen").gameObject;
        EndScreen.SetActive(true);
        // CancelInvoke drops every pending delayed call on this component, so it must come before
        // the 5 s hide is scheduled.
        CancelInvoke();
        Invoke("DisableEndScreen", 5f);
        Text endScreenText = EndScreen.transform.Find("EndText").GetComponent<Text>();

        if (SPLevelManager.instance.isToddler)
        {
            endScreenText.text = "Granny won. You didnt kill her in time.";
        }
        else
        {
            endScreenText.text = "Granny wins! That kid sucks ass!";
        }

        LobbyManager.instance.OnGameEnded();
    }

    private void DisableEndScreen()
    {
        GameObject LevelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        GameObject EndScreen = LevelUI.transform.Find("EndScreen").gameObject;
        EndScreen.SetActive(false);
    }
}
