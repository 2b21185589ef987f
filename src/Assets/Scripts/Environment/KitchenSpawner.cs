/*
 * Fills a kitchen with doors and props when SpawnObjects is called, finding spawn points as
 * children of named child transforms under this object. Each spawn routine hides the marker under
 * every point. In single player it then instantiates the SP prefabs locally. In multiplayer it
 * instantiates the MP prefabs and hands them to NetworkController. The SpawnManager found in the
 * parent decides the mode and supplies the knife and tool prefab arrays for chest items.
 * smallChestIndex persists across calls, so chest contents keep alternating between knives and
 * tools.
 */
using System.Collections.Generic;
using UnityEngine;

public class KitchenSpawner : MonoBehaviour, ISpawner
{
    /// <summary>
    /// Filled by the SpawnManager property on first access; null until then.
    /// </summary>
    private SpawnManager spawnManager;
    /// <summary>
    /// Cycles 0, 1 across SpawnChestItem calls to alternate knife and tool items, and is never
    /// reset between SpawnObjects calls.
    /// </summary>
    private int smallChestIndex;

    /// <summary>
    /// Each type has an MP prefab for multiplayer and an SP prefab for single player, chosen at
    /// spawn time by the SpawnManager mode.
    /// </summary>
    public GameObject cupboardDoorPrefabMP, cupboardDoorPrefabSP;
    public GameObject singleCupboardDoorPrefabMP, singleCupboardDoorPrefabSP;
    public GameObject doubleCupboardDoorPrefabMP, doubleCupboardDoorPrefabSP;
    public GameObject topFreezerDoorPrefabMP, topFreezerDoorPrefabSP;
    public GameObject botFreezerDoorPrefabMP, botFreezerDoorPrefabSP;
    public GameObject topOvenDoorPrefabMP, topOvenDoorPrefabSP;
    public GameObject botOvenDoorPrefabMP, botOvenDoorPrefabSP;
    /// <summary>
    /// Paired by index: kitchenObjectsSP must be at least as long as kitchenObjectsMP, because
    /// SpawnKitchenObjects indexes both with the same loop counter.
    /// </summary>
    public GameObject[] kitchenObjectsMP, kitchenObjectsSP;

    public SpawnManager SpawnManager
    {
        get
        {
            // GetComponentInParent also checks this object itself; if no SpawnManager is found,
            // the field stays null and the lookup is repeated on the next access.
            if (spawnManager == null)
                spawnManager = GetComponentInParent<SpawnManager>();

            return spawnManager;
        }
    }

    public bool IsSinglePlayer
    {
        get
        {
            return SpawnManager.IsSinglePlayer;
        }
    }

    /// <summary>
    /// Each of these lists is replaced by GetNewList when its spawn routine runs, so values set in
    /// the Inspector are overwritten.
    /// </summary>
    [Header("CupboardDoor")]
    public List<GameObject> cupboardDoorSpawnPoints = new List<GameObject>();
    [Header("SingleCupboardDoor")]
    public List<GameObject> singleCupboardDoorSpawnPoints = new List<GameObject>();
    [Header("DoubleCupboardDoor")]
    public List<GameObject> doubleCupboardDoorSpawnPoints = new List<GameObject>();
    [Header("FreezerDoors")]
    public List<GameObject> freezerDoorSpawnPoints = new List<GameObject>();
    [Header("OvenDoors")]
    public List<GameObject> OvenDoorSpawnPoints = new List<GameObject>();
    [Header("Kitchen Objects")]
    public List<GameObject> kitchenSpawnPoints = new List<GameObject>();

    #region Functions

    public void SpawnObjects()
    {
        // Single player spawns everything locally. In multiplayer only the server instance spawns,
        // so clients do nothing here.
        if (SpawnManager.IsSinglePlayer)
        {
            SpawnCupboardDoors();
            SpawnFreezerDoors();
            SpawnKitchenObjects();
            SpawnOvenDoors();
            SpawnSingleCupboards();
            SpawnDoubleCupboards();
        }

        else
        {
            if (LevelManager.instance != null && LevelManager.instance.isServer)
            {
                SpawnCupboardDoors();
                SpawnFreezerDoors();
                SpawnKitchenObjects();
                SpawnOvenDoors();
                SpawnSingleCupboards();
                SpawnDoubleCupboards();
            }
        }

    }

    /// <summary>
    /// Saves the different spawn points for the kitchen spawner to the list and also disables all the gameobjects
    /// </summary>
    private List<GameObject> GetNewList(string childName)
    {
        List<GameObject> newList = new List<GameObject>();

        // Returns null rather than an empty list when the named child is missing, and every caller
        // returns early on null.
        if (transform.Find(childName) == null)
        {
            return null;
        }

        Transform spawnPointParent = transform.Find(childName);

        foreach (Transform child in spawnPointParent)
        {
            // Each spawn point is expected to have a child at index 0, the marker that is hidden
            // next.
            newList.Add(child.gameObject);

            //Disables the gameobject that indicates where a specific gameobject can be spawned
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        return newList;
    }

    private void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> tempList = new List<GameObject>();

        foreach (GameObject item in objectList)
        {
            tempList.Add(item);
        }

        objectList = tempList;
    }

    private void SpawnCorrectGameobject(GameObject mpObject, GameObject spObject, Transform spawnPoint)
    {
        GameObject gameobjectToSpawn = null;

        //Spawn locally
        if (SpawnManager.IsSinglePlayer)
        {
            // Single-player copies stay local and are not passed to NetworkController.
            gameobjectToSpawn = Instantiate(spObject, spawnPoint.position, spawnPoint.rotation);
        }
        //Spawn on server
        else
        {
            gameobjectToSpawn = Instantiate(mpObject, spawnPoint.position, spawnPoint.rotation);
            // The instance is created first, then passed to NetworkController so it is spawned for
            // the network.
            NetworkController.instance.SpawnObjectForSpawnManager(gameobjectToSpawn);
        }
    }

    private void SpawnCupboardDoors()
    {
        //Get all the possible spawn locations
        cupboardDoorSpawnPoints = GetNewList("CupboardDoorSpawnLocations");

        if (cupboardDoorSpawnPoints == null)
            return;

        //Cicle thru the list and spawn all the cupboard doors
        for (int i = 0; i < cupboardDoorSpawnPoints.Count; i++)
        {
            Transform spawnPoint = cupboardDoorSpawnPoints[i].transform;

            // One door per spawn point, using that point's position and rotation.
            SpawnCorrectGameobject(cupboardDoorPrefabMP, cupboardDoorPrefabSP, spawnPoint);
        }

    }

    private void SpawnSingleCupboards()
    {
        //Get all the spawn points for single cupboards
        singleCupboardDoorSpawnPoints = GetNewList("SingleCupboardsSpawnLocations");

        if (singleCupboardDoorSpawnPoints == null)
            return;

        for (int i = 0; i < singleCupboardDoorSpawnPoints.Count; i++)
        {
            Transform spawnPoint = singleCupboardDoorSpawnPoints[i].transform;

            SpawnCorrectGameobject(singleCupboardDoorPrefabMP, singleCupboardDoorPrefabSP, spawnPoint);

            // Each single cupboard also gets a chest item at the same point. In multiplayer it is
            // registered here because SpawnChestItem only instantiates it.
            var chestItemGO = SpawnChestItem(spawnPoint);

            if (!IsSinglePlayer)
                NetworkController.instance.SpawnObjectForSpawnManager(chestItemGO);
        }

    }

    private void SpawnDoubleCupboards()
    {
        //Get all the spawn points for double cupboards
        doubleCupboardDoorSpawnPoints = GetNewList("DoubleCupboardsSpawnLocations");

        if (doubleCupboardDoorSpawnPoints == null)
            return;

        for (int i = 0; i < doubleCupboardDoorSpawnPoints.Count; i++)
        {
            Transform spawnPoint = doubleCupboardDoorSpawnPoints[i].transform;

            SpawnCorrectGameobject(doubleCupboardDoorPrefabMP, doubleCupboardDoorPrefabSP, spawnPoint);

            
        }

    }

    private GameObject SpawnChestItem(Transform spawnPoint)
    {
        GameObject gameobjectToSpawn = null;

        // Wraps the counter so it cycles 0, 1, 0, 1. For example, three single cupboards get a
        // knife, a tool, then a knife.
        if (smallChestIndex >= 2)
            smallChestIndex = 0;

        if (smallChestIndex == 0)
        {
            int randomIndex = Random.Range(0, SpawnManager.knifeObjectsMP.Length);
            // Knife items use identity rotation, ignoring the spawn point's rotation.
            gameobjectToSpawn = Instantiate(!IsSinglePlayer ? SpawnManager.knifeObjectsMP[randomIndex] : SpawnManager.knifeObjectsSP[randomIndex], spawnPoint.position, Quaternion.identity);
        }
        else if (smallChestIndex == 1)
        {
            int randomIndex = Random.Range(0, SpawnManager.toolObjectsMP.Length);

            gameobjectToSpawn = Instantiate(!IsSinglePlayer ? SpawnManager.toolObjectsMP[randomIndex] : SpawnManager.toolObjectsSP[randomIndex], spawnPoint.position, spawnPoint.rotation);

            // The first two tool prefabs get fixed local angles that replace the spawn point's
            // rotation; any other index keeps it.
            if(randomIndex == 0)
            {
                //Correct the rotation of the toolbox pieces
                gameobjectToSpawn.transform.localEulerAngles = new Vector3(0, 90, 0);
            }else if(randomIndex == 1)
            {
                gameobjectToSpawn.transform.localEulerAngles = new Vector3(0, -90, -90);
            }
        }

        // Advanced after spawning so the next call picks the other category.
        smallChestIndex++;
        return gameobjectToSpawn;
    }

    private void SpawnFreezerDoors()
    {
        //Get all the spawn points for freezer doors
        freezerDoorSpawnPoints = GetNewList("FreezerDoorSpawnLocations");

        if (freezerDoorSpawnPoints == null)
            return;

        //Cicle thru the list and spawn all the freezer doors
        for (int i = 0; i < freezerDoorSpawnPoints.Count; i++)
        {
            
            Transform spawnPoint = freezerDoorSpawnPoints[i].transform;

            //Spawn locally
            if (SpawnManager.IsSinglePlayer)
            {
                // A spawn point named exactly "Top" gets the top door; any other name gets the
                // bottom door.
                GameObject bDoorGO = Instantiate(spawnPoint.name == "Top" ? topFreezerDoorPrefabSP : botFreezerDoorPrefabSP, spawnPoint.position, spawnPoint.rotation);
            }
            //Spawn on server
            else
            {
                GameObject bDoorGO = Instantiate(spawnPoint.name == "Top" ? topFreezerDoorPrefabMP : botFreezerDoorPrefabMP, spawnPoint.position, spawnPoint.rotation);
                NetworkController.instance.SpawnObjectForSpawnManager(bDoorGO);
            }
        }
    }

    private void SpawnOvenDoors()
    {
        OvenDoorSpawnPoints = GetNewList("OvenDoorSpawnLocations");

        if (OvenDoorSpawnPoints == null)
            return;

        for (int i = 0; i < OvenDoorSpawnPoints.Count; i++)
        {
            Transform spawnPoint = OvenDoorSpawnPoints[i].transform;

            //Spawn locally
            if (SpawnManager.IsSinglePlayer)
            {
                // Same rule as freezer doors: "Top" selects the top oven door and any other name
                // the bottom one.
                GameObject bDoorGO = Instantiate(spawnPoint.name == "Top" ? topOvenDoorPrefabSP : botOvenDoorPrefabSP, spawnPoint.position, spawnPoint.rotation);
            }
            //Spawn on server
            else
            {
                GameObject bDoorGO = Instantiate(spawnPoint.name == "Top" ? topOvenDoorPrefabMP : botOvenDoorPrefabMP, spawnPoint.position, spawnPoint.rotation);
                NetworkController.instance.SpawnObjectForSpawnManager(bDoorGO);

            }
        }
    }

    private void SpawnKitchenObjects()
    {
        kitchenSpawnPoints = GetNewList("KitchenSpawnPoints");

        if (kitchenSpawnPoints == null)
            return;

        //Cicle thru the list and spawn all the kitchen objects
        for (int i = 0; i < kitchenObjectsMP.Length; i++)
        {
            int randomIndex = Random.Range(0, kitchenSpawnPoints.Count);
            Transform spawnPoint = kitchenSpawnPoints[randomIndex].transform;
            SpawnCorrectGameobject(kitchenObjectsMP[i], kitchenObjectsSP[i], spawnPoint);
            // Removing the used point keeps two objects from sharing it. For example, with 3
            // objects and 5 points, 2 points stay empty.
            kitchenSpawnPoints.Remove(spawnPoint.gameObject);
            RemoveNullObjectsFromList(kitchenSpawnPoints);
        }
    }

    #endregion
}
