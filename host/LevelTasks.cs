using Pathfinding;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// The tasks and events of the multiplayer levels, with blank art: the granny's and the toddlers' task managers with their
// tasks (PickUpItemsTask children, each with its SpawnLocations) and the task items they spawn; Level 3's police, spawn
// points and texts; Level 4's oven timer, pedestal, doors, vertical gate and demon. A task's UnityEvents call the level
// functions (LevelManager.FindServerToCallLevelSpecificFunction and the like), as the scenes' inspector wired them.
public static class LevelTasks
{
    public static void Build(int level, LevelManager manager)
    {
        Transform granny = Manager<GrannyTaskManager>("GrannyTaskManager", "GrannyTaskObjects", level == 3 || level == 5);
        switch (level)
        {
            case 1:
                Dementia(granny, 2);
                Task(granny, "TaskLaundry", "Put the laundry away.", Item("Laundry", "Granny"), 1, new Vector3(4, 0, 6));
                Task(granny, "TaskPlants", "Water the plants.", Plant("Plant", "Granny", 2), 1, new Vector3(-4, 0, 6));
                break;
            case 2:
                Dementia(granny, 2);
                Task(granny, "TaskGenerator", "Get the power back on.", Plant("Generator", "Granny", 3), 1, new Vector3(-4, 0, 6));
                Transform toddler = Manager<ToddlerTaskManager>("ToddlerTaskManager", "ToddlerTaskObjects", false);
                Task(toddler, "TaskToys", "Find your toys.", Item("Toy", "Toddler"), 2, new Vector3(4, 0, 6), new Vector3(6, 0, 6));
                Task(toddler, "TaskFuseBox", "Pull the lever to open the gate.", Lever(), 1, new Vector3(0, 0, 8));
                break;
        }
    }

    // A task manager, built inactive so that its Awake reads the fields set here (GrannyTaskManager.skipDementia).
    static Transform Manager<T>(string name, string tasksName, bool skipDementia) where T : NetworkBehaviour
    {
        GameObject go = Ui.Node(null, name, false);
        go.AddComponent<NetworkIdentity>();
        Transform tasks = Ui.Node(go.transform, tasksName).transform;
        T manager = go.AddComponent<T>();
        GrannyTaskManager grannys = manager as GrannyTaskManager;
        if (grannys != null)
        {
            grannys.skipDementia = skipDementia;
        }
        go.SetActive(true);
        return tasks;
    }

    // The pills that come before each of the granny's main tasks, one on each point of DementiaSpawnLocations.
    static void Dementia(Transform grannyTasks, int amount)
    {
        GrannyTaskManager manager = grannyTasks.parent.GetComponent<GrannyTaskManager>();
        manager.DementiaMedicationPrefab = Item("DementiaPills", "Granny");
        Ui.Node(manager.DementiaMedicationPrefab.transform, "Dementia");
        manager.dementiaSpawnAmount = amount;
        Points(manager.transform, "DementiaSpawnLocations", new Vector3(0, 0, -6), new Vector3(3, 0, -6));
    }

    static PickUpItemsTask Task(Transform tasks, string name, string info, GameObject item, int amount, params Vector3[] points)
    {
        GameObject go = Ui.Node(tasks, name);
        go.AddComponent<NetworkIdentity>();
        Points(go.transform, "SpawnLocations", points);
        PickUpItemsTask task = go.AddComponent<PickUpItemsTask>();
        task.taskInfo = info;
        task.amountOfItemsToCollect = amount;
        if (item != null)
        {
            task.spawnabletaskObjects.Add(item);
        }
        return task;
    }

    // Spawn points "Point0", "Point1".. each with its marker (child 0, hidden when the tasks spawn).
    static void Points(Transform parent, string name, params Vector3[] positions)
    {
        Transform holder = Ui.Node(parent, name).transform;
        for (int i = 0; i < positions.Length; i++)
        {
            Transform point = Ui.Node(holder, "Point" + i).transform;
            point.position = positions[i];
            Ui.Node(point, "Marker");
        }
    }

    // A task item: tagged TaskObject, its LightBeam tagged with the side that collects it, its sound on child "AudioSource".
    static GameObject Item(string name, string side)
    {
        return Item<TaskItem>(name, side).gameObject;
    }

    static T Item<T>(string name, string side) where T : TaskItem
    {
        GameObject item = Engine.CreatePrefab(name);
        item.tag = "TaskObject";
        item.AddComponent<NetworkIdentity>();
        item.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        Ui.Node(item.transform, "LightBeam").tag = side;
        Ui.Add<AudioSource>(item.transform, "AudioSource");
        T task = item.AddComponent<T>();
        task.audioClip = AudioClip.Create(name, 0.7f);
        return task;
    }

    // Held for maxPickUpDuration seconds: its world-space bar fills and its looping sound plays.
    static GameObject Plant(string name, string side, float seconds)
    {
        return Holding(Item<PlantTaskItem>(name, side), seconds).gameObject;
    }

    static T Holding<T>(T item, float seconds) where T : PlantTaskItem
    {
        item.maxPickUpDuration = seconds;
        item.transform.Find("AudioSource").GetComponent<AudioSource>().loop = true;
        item.progressTaskUIHolder = Ui.Node(item.transform, "ProgressUI", false).transform;
        item.taskProgressImage = Ui.Picture(item.progressTaskUIHolder, "ProgressBar");
        return item;
    }

    // The lever and the gate it opens (LeverTask puts the gate where its task index says).
    static GameObject Lever()
    {
        LeverTask lever = Holding(Item<LeverTask>("Lever", "Toddler"), 2);
        lever.gate = Ui.Node(lever.transform, "Gate");
        lever.gate.AddComponent<BoxCollider>().size = new Vector3(4, 3, 0.2f);
        return lever.gameObject;
    }
}
