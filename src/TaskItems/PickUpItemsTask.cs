/*
 * Runs a networked collect-N-items task. On the server, SpawnTaskObjects places
 * amountOfItemsToCollect items from spawnabletaskObjects at distinct child points of the
 * SpawnLocations transform and tags each item with TaskIndex. Each OnItemCollected call counts one
 * item, raises OnItemCollectedEvent and sends the new count to clients through RpcUpdateTaskUI.
 * That RPC shows collected/total only to players whose tag matches the task's parent,
 * GrannyTaskObjects or ToddlerTaskObjects. When the count reaches the target, OnTaskCompleted
 * tells the Granny or Toddler task manager that its main task is done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Collections.Generic;

public class PickUpItemsTask : NetworkBehaviour, ITaskInterface
{
    public bool forceSpawn;
    public int forceSpawnAmount;

    protected GameObject levelCanvas;

    public int amountOfItemsToCollect;
    public int currentCollectedTaskObjects;
    public List<GameObject> spawnabletaskObjects = new List<GameObject>();
    public List<GameObject> spawnedGameObjects = new List<GameObject>();
    protected List<GameObject> spawnPoints = new List<GameObject>();
    
    public string taskInfo;

    public int TaskIndex { get; set; }

    /// <summary>
    /// True when an ancestor above the parent holds a GrannyTaskManager; this decides which manager
    /// OnTaskCompleted reports to.
    /// </summary>
    public bool IsGrannyTask { get { if (transform.parent.GetComponentInParent<GrannyTaskManager>() != null) { return true; } else { return false; } } }

    public GameObject GameObject { get { return gameObject; } }

    protected void Start()
    {
        levelCanvas = NetworkController.instance.transform.Find("LevelCanvas").gameObject;
}

    public virtual void BeginTask() {
    }

    /// <summary>
    /// Enables items in GameManager.taskObjects that are tagged TaskObject and whose taskIndex
    /// matches the current index of this task's side. Only items whose IsGrannyTaskObject flag
    /// matches that side are enabled. The side is chosen by a GrannyTaskManager on the grandparent,
    /// which is a narrower test than IsGrannyTask.
    /// </summary>
    protected void EnableTaskObjects()
    {
        foreach (KeyValuePair<string, GameObject> taskObject in GameManager.taskObjects)
        {
            if (taskObject.Value != null)
            {
                if (taskObject.Value.tag == "TaskObject")
                {
                    TaskItem taskItem = taskObject.Value.GetComponent<TaskItem>();
                    if (transform.parent.parent.GetComponent<GrannyTaskManager>())
                    {
                        if (taskItem.taskIndex == GrannyTaskManager.instance.CurrentTaskIndex)
                        {
                            if (taskItem.IsGrannyTaskObject)
                            {
                                taskItem.EnableItem();
                            }
                        }
                    }
                    else
                    {
                        if (taskItem.taskIndex == ToddlerTaskManager.instance.CurrentTaskIndex)
                        {
                            if (!taskItem.IsGrannyTaskObject)
                            {
                                taskItem.EnableItem();
                            }

                        }
                    }
                }
            }
        }
    }

    public string GetTaskInfo()
    {
        return taskInfo;
    }

    /// <summary>
    /// Re-applies TaskIndex to every spawned item still alive, covering an index set after
    /// spawning.
    /// </summary>
    public void SetTaskIndex()
    {
        for (int i = 0; i < spawnedGameObjects.Count; i++)
        {
            if (spawnedGameObjects[i] != null)
            {
                spawnedGameObjects[i].GetComponent<TaskItem>().SetTeskIndex(TaskIndex);
            }
        }
    }

    public virtual void SpawnTaskObjects()
    {
        // Clients return here; the items reach them through NetworkServer.Spawn.
        if (!isServer) return;
        //spawn task objects
        Transform _spawnLocationParent = transform.Find("SpawnLocations");

        int locationIndex;
        // Every spawn point is collected and its first child is hidden.
        for (locationIndex = 0; locationIndex < _spawnLocationParent.childCount; locationIndex++)
        {
            spawnPoints.Add(_spawnLocationParent.GetChild(locationIndex).gameObject);
            _spawnLocationParent.GetChild(locationIndex).transform.GetChild(0).gameObject.SetActive(false);
        }

        int itemIndex = 0;
        for (int i = 0; i < amountOfItemsToCollect; i++)
        {
            // A random point is picked from those still free. With forceSpawn, the first
            // forceSpawnAmount items take index 0 instead, which is whichever point is first after
            // earlier removals.
            int spawnIndex = UnityEngine.Random.Range(0, spawnPoints.Count);
            if (forceSpawn)
            {
                if (i < forceSpawnAmount)
                {
                    spawnIndex = 0;
                }
            }

            if (spawnPoints[spawnIndex] == null)
            {
                Debug.LogError(name);
            }
            Transform spawnPoint = spawnPoints[spawnIndex].transform;
            GameObject spawnedObject = null;
            // With forceSpawn and more than one prefab, prefabs are used in turn and wrap around:
            // with 3 prefabs and 5 items the order is 0, 1, 2, 0, 1. Otherwise each item gets a
            // random prefab.
            if (forceSpawn && spawnabletaskObjects.Count > 1)
            {
                spawnedObject = Instantiate(spawnabletaskObjects[itemIndex], spawnPoint.position, spawnPoint.rotation, transform);
                itemIndex++;
                if (itemIndex >= spawnabletaskObjects.Count)
                    itemIndex = 0;
            }
            else
            {
                spawnedObject = Instantiate(spawnabletaskObjects[UnityEngine.Random.Range(0, spawnabletaskObjects.Count)], spawnPoint.position, spawnPoint.rotation, transform);
            }

            if (spawnedObject.GetComponent<CoffinTaskObject>() != null)
            {
                // Coffin items get their spawn order as endingIndex.
                spawnedObject.GetComponent<CoffinTaskObject>().endingIndex = i;
            }
            NetworkServer.Spawn(spawnedObject);
            spawnedObject.GetComponent<TaskItem>().SetTeskIndex(TaskIndex);
            spawnedGameObjects.Add(spawnedObject);
            // The used point is removed so no two items share a point. amountOfItemsToCollect must
            // therefore not exceed the number of points, or indexing the emptied list throws.
            spawnPoints.Remove(spawnPoint.gameObject);

            RemoveNullObjectsFromList(spawnPoints);
        }
    }

    protected void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> tempList = new List<GameObject>();
        foreach (GameObject spawnPoint in objectList)
        {
            tempList.Add(spawnPoint);
        }
        objectList = tempList;
    }

    /// <summary>
    /// Called once per collected item, and both branches send the count to clients. Once the count
    /// reaches amountOfItemsToCollect, each call also runs OnTaskCompleted.
    /// </summary>
    public void OnItemCollected()
    {
        currentCollectedTaskObjects++;
        OnItemCollectedEvent.Invoke();

        if (currentCollectedTaskObjects >= amountOfItemsToCollect)
        {
            RpcUpdateTaskUI(currentCollectedTaskObjects, amountOfItemsToCollect);
            OnTaskCompleted();
        }
        else
        {
            RpcUpdateTaskUI(currentCollectedTaskObjects, amountOfItemsToCollect);
        }
    }

   

    #region RPC TASK UI
    /// <summary>
    /// Runs on every client: it copies the server's counts, then updates the progress text for
    /// players on the task's side and clears it for everyone else.
    /// </summary>
    [ClientRpc]
    void RpcUpdateTaskUI(int collectedTaskObjects, int itemsToCollect) {

        currentCollectedTaskObjects = collectedTaskObjects;
        amountOfItemsToCollect = itemsToCollect;

        if(transform.parent.name == "GrannyTaskObjects" &&
            GameManager.FindLocalPlayer().tag == "Granny") {

            UpdateTaskUI();
        } else if(transform.parent.name == "ToddlerTaskObjects" &&
            GameManager.FindLocalPlayer().tag == "Toddler") {

            UpdateTaskUI();
        } else ResetTaskProgressText();
    }

    /// <summary>
    /// Looks up LevelCanvas again and stores it, and ResetTaskProgressText reuses that value. Once
    /// the target is reached the text is cleared; otherwise 2 of 5 shows "2/5".
    /// </summary>
    public void UpdateTaskUI()
    {
        levelCanvas = NetworkController.instance.transform.Find("LevelCanvas").gameObject;
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskprogressText = levelUI.transform.Find("TaskProgress").Find("Text").GetComponent<Text>();
        if (currentCollectedTaskObjects >= amountOfItemsToCollect)
        {
            ResetTaskProgressText();
            return;
        }
        else if (amountOfItemsToCollect == 0)
        {
            taskprogressText.text = "";
        }
        else
        {
            taskprogressText.text = currentCollectedTaskObjects + "/" + amountOfItemsToCollect;
        }
    }

    /// <summary>
    /// Relies on levelCanvas having been set by Start or UpdateTaskUI.
    /// </summary>
    protected void ResetTaskProgressText()
    {
        GameObject levelUI = levelCanvas.transform.Find("LevelUI").gameObject;
        Text taskprogressText = levelUI.transform.Find("TaskProgress").Find("Text").GetComponent<Text>();
        taskprogressText.text = "";
    }
	#endregion

    public UnityEvent OnItemCollectedEvent;
    public UnityEvent OnTaskCompletedEvent;
    /// <summary>
    /// Raises OnTaskCompletedEvent first, then reports to the Granny manager if IsGrannyTask, else
    /// to the Toddler manager.
    /// </summary>
    protected void OnTaskCompleted()
    {
        OnTaskCompletedEvent.Invoke();
        if (IsGrannyTask)
        {
            GrannyTaskManager.instance.OnMainTaskCompleted();
        }
        else
        {
            ToddlerTaskManager.instance.OnMainTaskCompleted();
        }
    }

    public void DisableOnTaskCompleted() {
    }




    #region synchronisation
    private void UNetVersion()
    {
    }    
    #endregion
}
