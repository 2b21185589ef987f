/*
 * A Granny-side task to collect a set number of items. SpawnTaskObjects places
 * amountOfItemsToCollect random item prefabs on distinct child points of SpawnLocations and tags
 * each with TaskIndex. BeginTask enables the registered task objects that belong to the task
 * manager's current index and shows the "collected/total" progress. Each OnItemCollected call
 * increments the count. It either refreshes the UI and raises the manager's new-task event, or
 * clears the text and reports completion to SPGrannyTaskManager. Start caches the task manager and
 * the level canvas, so BeginTask and collection need Start to have run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SPPickUpItemsTask : MonoBehaviour, ITaskInterface
{
    public bool forceSpawn;
    public int forceSpawnAmount;
    public List<GameObject> spawnabletaskObjects = new List<GameObject>();
    public List<GameObject> spawnedGameObjects = new List<GameObject>();
    public List<GameObject> ItemListToFind { get { return spawnedGameObjects.FindAll(item => item.activeInHierarchy); } } // the granny AI's view: the items still lying about
    List<GameObject> spawnPoints = new List<GameObject>();
    GameObject levelCanvas;
    SPGrannyTaskManager GTM;
    public int amountOfItemsToCollect;
    public int currentCollectedTaskObjects;
    public string taskInfo;
    public string toddlerTaskInfo;
    int _TaskIndex;

    /// <summary>
    /// This is true when an SPGrannyTaskManager sits on the parent or any object above it.
    /// </summary>
    public bool IsGrannyTask { get { if (transform.parent.GetComponentInParent<SPGrannyTaskManager>()) { return true; } else return false; } }
    public int TaskIndex { get => _TaskIndex; set => _TaskIndex = value; }
    public GameObject GameObject { get { return this.gameObject; } }

    public UnityEngine.Events.UnityEvent OnItemCollectedEvent;
    public UnityEngine.Events.UnityEvent OnTaskCompletedEvent;

    public void SyncTaskIndex(int _taskIndex)
    {
        TaskIndex = _taskIndex;
    }

    private void Start()
    {
        GTM = SPGrannyTaskManager.instance;
        levelCanvas = SPLevelManager.instance.transform.parent.Find("LevelCanvas").gameObject;
    }

    public void BeginTask()
    {
        EnableTaskObjects();
        UpdateTaskUI();
    }

    void EnableTaskObjects()
    {
        foreach (var taskObject in SPGameManager.taskObjects)
        {
            if (taskObject.Value != null)
            {
                // Only objects tagged TaskObject whose SPTaskItem index matches the manager's
                // current task are enabled.
                if (taskObject.Value.tag == "TaskObject")
                {
                    if (taskObject.Value.GetComponent<SPTaskItem>().taskIndex == GTM.CurrentTaskIndex)
                    {
                        taskObject.Value.GetComponent<SPTaskItem>().EnableItem();
                    }
                }
            }
        }
    }

    public string GetToddlerTaskInfo()
    {
        return toddlerTaskInfo;
    }

    public string GetTaskInfo()
    {
        return taskInfo;
    }

    public void SetTaskIndex()
    {
        for (int i = 0; i < spawnedGameObjects.Count; i++)
        {
            // Spawned items are re-tagged with this object's sibling index rather than TaskIndex.
            spawnedGameObjects[i].GetComponent<SPTaskItem>().SetTeskIndex(transform.GetSiblingIndex());
        }
    }

    public void SpawnTaskObjects()
    {
        Transform spawnLocations = transform.Find("SpawnLocations");

        for (int i = 0; i < spawnLocations.childCount; i++)
        {
            spawnPoints.Add(spawnLocations.GetChild(i).gameObject);
            // The first child of each spawn point is hidden.
            spawnLocations.GetChild(i).transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < amountOfItemsToCollect; i++)
        {
            // Each used point is removed, so items never share a point. This needs at least as
            // many spawn points as amountOfItemsToCollect.
            int spawnIndex = Random.Range(0, spawnPoints.Count);
            if (forceSpawn)
            {
                // Forced items take index 0, which is always the next remaining point. With points
                // A, B, C and forceSpawnAmount 2, the first two items land on A, then B.
                if (i < forceSpawnAmount)
                    spawnIndex = 0;
            }
            Transform point = spawnPoints[spawnIndex].transform;
            GameObject taskItem = Instantiate(spawnabletaskObjects[Random.Range(0, spawnabletaskObjects.Count)], point.transform.position, point.rotation, this.transform);
            taskItem.GetComponent<SPTaskItem>().SetTeskIndex(TaskIndex);
            spawnedGameObjects.Add(taskItem);
            spawnPoints.Remove(point.gameObject);
            RemoveNullObjectsFromList(spawnPoints);
        }
    }

    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newList = new List<GameObject>();

        foreach (GameObject spawnPoint in objectList)
            newList.Add(spawnPoint);

        objectList = newList;
    }

    public void OnItemCollected()
    {
        currentCollectedTaskObjects += 1;
        OnItemCollectedEvent.Invoke();

        // With amountOfItemsToCollect 3, the first two collections show "1/3" and "2/3", and the
        // third clears the text and completes the task.
        if (currentCollectedTaskObjects >= amountOfItemsToCollect)
        {
            ResetTaskProgressText();
            OnTaskCompleted();
        }
        else
        {
            SPGrannyTaskManager.instance.OnNewTaskEvent();
            UpdateTaskUI();
        }
    }

    void UpdateTaskUI()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskText = levelUI.transform.Find("TaskProgress").Find("Text").GetComponent<Text>();
        taskText.text = currentCollectedTaskObjects + "/" + amountOfItemsToCollect;
    }

    void ResetTaskProgressText()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskText = levelUI.transform.Find("TaskProgress").Find("Text").GetComponent<Text>();
        taskText.text = "";
    }

    void OnTaskCompleted()
    {
        // Listeners on the object's own event run before the task manager is told the task is
        // done.
        OnTaskCompletedEvent.Invoke();
        GTM.OnTaskCompleted();
    }
}
