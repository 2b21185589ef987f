/*
 * Places the level's interactive objects at hand-placed spawn points, found as named children of
 * this object, with each of their own children marking one point. Start picks a branch: in single
 * player objects are instantiated locally from the SP prefabs, while in multiplayer only the
 * server instantiates the MP prefabs and hands each one to NetworkController; windows are then
 * spawned on every instance. Most categories put one object on every point, while counted
 * categories draw random points and remove each used one so that no point is filled twice. Chest
 * contents alternate through two persistent index fields. After spawning, DelayMPSpawns polls
 * until players exist, and then SyncDoorScale matches networked doors to their points.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prefab fields come in MP and SP pairs where SpawnCorrectGameobject chooses between them by mode;
/// categories with a single prefab skip that method and instantiate the prefab directly.
/// </summary>
public class SpawnManager : MonoBehaviour {

    [Header("Big Throwable Items")]
    public GameObject breakableCabinet;
    public GameObject breakableChair;
    public GameObject breakableOfficeChair;
    public GameObject breakableLamp;
    public GameObject breakableSingleCouch;
    public GameObject breakableTV;
    public GameObject breakableSpeaker;
    /// <summary>
    /// Shared by all seven big throwable methods, and each one overwrites it with its own
    /// category's points, so after a full pass it holds only the speaker points.
    /// </summary>
    public List<GameObject> bigThrowableItemsSpawnPoints = new List<GameObject>();

    [Header("Grannys defensive item")]
    public int grannysItemsSpawnAmount;
    /// <summary>
    /// Used in parallel with grannysItemsSP: one index selects from both, so the SP array needs the
    /// same order and at least as many entries as the MP array.
    /// </summary>
    public GameObject[] grannysItemsMP;
    public GameObject[] grannysItemsSP;
    public List<GameObject> grannysItemsSpawnPoints = new List<GameObject>();

    [Header("Fire Extinguisher")]
    public GameObject fireExtinguisherMP;
    [Header("Fire Extinguisher")]
    public GameObject fireExtinguisherSP;
    public List<GameObject> fireExtinguisherSpawnPoints = new List<GameObject>();

    [Header("Item Buffs")]
    public int buffedItemsSpawnAmount;
    /// <summary>
    /// Indexed together with buffedItemsSP in the same way as the granny item arrays, so both need
    /// matching order.
    /// </summary>
    public GameObject[] buffedItemsMP;
    public GameObject[] buffedItemsSP;
    public List<GameObject> buffedItemsSpawnPoints = new List<GameObject>();

    [Header("Windows")]
    public int windowSpawnAmount;
    public GameObject windowPrefab;
    public List<GameObject> windowSpawnPoints = new List<GameObject>();

    [Header("Door")]
    public bool useVictorianDoor;
    public GameObject victorianDoorPrefab;
    public GameObject doorPrefab;
    public List<GameObject> doorSpawnPoints = new List<GameObject>();
    /// <summary>
    /// Filled by SyncDoorScale with the children of DoorSpawnLocations in hierarchy order, so entry
    /// i is the point paired with door i of GameManager.doorObjectList.
    /// </summary>
    public List<Transform> doorScaleList = new List<Transform>();

    [Header("Coffin")]
    public GameObject coffinPrefab;
    public List<GameObject> coffinSpawnPoints = new List<GameObject>();

    [Header("Locker")]
    public GameObject lockerPrefab;
    public List<GameObject> lockerSpawnPoints = new List<GameObject>();

    [Header("Keys")]
    public int keySpawnAmount;
    public GameObject keyPrefabMP;
    public GameObject keyPrefabSP;
    public List<GameObject> keySpawnPoints = new List<GameObject>();

    [Header("Health Objects")]
    public int healthSpawnAmount;
    public GameObject healthObjectMP;
    public GameObject healthObjectSP;
    public List<GameObject> healthSpawnPoints = new List<GameObject>();

    [Header("Tiki Torch")]
    public int tikiSpawnAmount;
    public GameObject tikiPrefabMP;
    public GameObject tikiPrefabSP;
    public List<GameObject> tikiSpawnPoints = new List<GameObject>();

    [Header("Chests and items")]
    public GameObject chestPrefabMP;
    public GameObject chestPrefabSP;
    public GameObject[] knifeObjectsMP;
    public GameObject[] knifeObjectsSP;
    public GameObject[] toolObjectsMP;
    public GameObject[] toolObjectsSP;
    /// <summary>
    /// Alternates between 0 and 1 across calls to SpawnChestItem and is not reset between spawn
    /// passes, so the knife and tool pattern continues from where the previous chest left off.
    /// </summary>
    int smallChestIndex;
    public List<GameObject> chestSpawnPoints = new List<GameObject>();
    public List<GameObject> chestItemSpawnPoints = new List<GameObject>();

    [Header("Big chest for good items")]
    public GameObject bigChestPrefabMP;
    public GameObject bigChestPrefabSP;
    /// <summary>
    /// Decremented by SpawnBigChestItem each time a molotov is placed, so once spawning starts it
    /// is a remaining budget rather than a fixed setting.
    /// </summary>
    public int molotovAmount;
    public GameObject molotovPrefabMP;
    public GameObject molotovPrefabSP;
    public int grenadeAmount;
    public GameObject grenadePrefabMP;
    public GameObject grenadePrefabSP;
    /// <summary>
    /// Cycles between 0 and 1 to choose a molotov, then a grenade, for successive big chests.
    /// </summary>
    int bigChestItemIndex;
    public List<GameObject> bigChestSpawnPoints = new List<GameObject>();
    
    [Header("Closet")]
    public GameObject closetPrefabMP;
    public List<GameObject> closetSpawnPoints = new List<GameObject>();

    [Header("Toddlers Closet")]
    public GameObject toddlersClosetPrefabMP;

    [Header("Secret Bookcase")]
    public GameObject secretBookcasePrefab;

    [Header("Rocks")]
    public int rockSpawnAmount;
    public GameObject rockPrefabMP;
    public GameObject rockPrefabSP;
    public List<GameObject> rockSpawnPoints = new List<GameObject>();

    /// <summary>
    /// Gets a value indicating whether this instance is in single player.
    /// True when the single player level manager exists.
    /// </summary>
    public static bool IsSinglePlayer
    {
        // Evaluated on each access, so every spawn method sees the mode given by
        // SPLevelManager.instance at the moment it runs.
        get
        {
            if (SPLevelManager.instance != null)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Repeats Start's multiplayer server path: it asks each child that has an ISpawner to spawn,
    /// then runs every category method in the same order. Unlike Start it spawns no windows, and it
    /// starts the door-sync polling even when this instance is not the server.
    /// </summary>
    public void ForceSpawnForTesting()
    {
        // Loop all spawnmanager spawns as this doesn't work when the script is enabled
        if(LevelManager.instance != null && LevelManager.instance.isServer)
        {
            // Iterating a transform visits only its direct children, and children without an
            // ISpawner component are skipped.
            foreach (Transform tr in transform)
            {
                if (tr.GetComponent<ISpawner>() != null)
                {
                    tr.GetComponent<ISpawner>().SpawnObjects();
                }
            }
            SpawnBigThrowableCabinet();
            SpawnBigThrowableChair();
            SpawnBigThrowableOfficeChair();
            SpawnBigThrowableLamp();
            SpawnBigThrowableSingleCouch();
            SpawnBigThrowableTV();
            SpawnBigThrowableSpeaker();
            SpawnBuffedItems();
            SpawnChests();
            SpawnBigChest();
            SpawnToddlersCloset();
            SpawnSecretBookcase();
            SpawnCloset();
            SpawnLockers();
            SpawnDoors();
            SpawnCoffins();
            SpawnGrannysItems();
            SpawnKeys();
            SpawnHealthObjects();
            SpawnTikiTorch();
            SpawnFireExtinguisher();
            SpawnRocks();
            
        }
        DelayMPSpawns();
    }

    /// <summary>
    /// Both branches run the same child ISpawner pass before the category methods. Single player
    /// calls only a subset, leaving out the big throwables, buffed items, the toddlers closet,
    /// closets and the fire extinguisher, and SpawnDoors returns immediately there anyway.
    /// </summary>
    void Start()
    {
        if (IsSinglePlayer)
        {
            // Loop all spawnmanager spawns as this doesn't work when the script is enabled

            foreach (Transform tr in transform)
            {
                
                // Children are activated before their ISpawner is called; the multiplayer branch
                // leaves their active state unchanged.
                tr.gameObject.SetActive(true);
                if (tr.GetComponent<ISpawner>() != null)
                {
                    tr.GetComponent<ISpawner>().SpawnObjects();
                }
            }
            // We are in single player, spawn 
            SpawnChests();
            SpawnBigChest();
            SpawnSecretBookcase();
            SpawnLockers();
            SpawnDoors();
            SpawnCoffins();
            SpawnGrannysItems();
            SpawnKeys();
            SpawnHealthObjects();
            SpawnTikiTorch();
            SpawnRocks();

        }
        else
        {
            // Clients skip all category spawning here, so only the server instantiates and
            // registers networked objects.
            if (LevelManager.instance != null && LevelManager.instance.isServer)
            {
                foreach (Transform tr in transform)
                {
                    if (tr.GetComponent<ISpawner>() != null)
                    {
                        tr.GetComponent<ISpawner>().SpawnObjects();
                    }
                }
                SpawnBigThrowableCabinet();
                SpawnBigThrowableChair();
                SpawnBigThrowableOfficeChair();
                SpawnBigThrowableLamp();
                SpawnBigThrowableSingleCouch();
                SpawnBigThrowableTV();
                SpawnBigThrowableSpeaker();
                SpawnBuffedItems();
                SpawnChests();
                SpawnBigChest();
                SpawnToddlersCloset();
                SpawnSecretBookcase();
                SpawnCloset();
                SpawnLockers();
                SpawnDoors();
                SpawnCoffins();
                SpawnGrannysItems();
                SpawnKeys();
                SpawnHealthObjects();
                SpawnTikiTorch();
                SpawnFireExtinguisher();
                SpawnRocks();
            }
        }
        // Runs on every instance in both modes, outside the server check, and each instance picks
        // its window points with its own random draws.
        SpawnWindows();
        // Starts polling for players; in single player the door sync it eventually schedules
        // returns at once.
        DelayMPSpawns();  
    }

    /// <summary>
    /// We delay MP spawns so that all clients can be spawned and linked together if any spawns depend on it
    /// </summary>
    void DelayMPSpawns()
    {
        // Reschedules itself every second while GameManager.playersList is empty, and once at
        // least one player exists it schedules SyncDoorScale one second later. Calling
        // CancelInvoke before each Invoke keeps at most one pending call of each method, so calls
        // from both Start and ForceSpawnForTesting do not stack.
        if(GameManager.playersList.Count <= 0)
        {
            CancelInvoke("DelayMPSpawns");
            Invoke("DelayMPSpawns", 1f);
        }
        else
        {
            CancelInvoke("SyncDoorScale");
            Invoke("SyncDoorScale", 1f);
        }
    }

    /// <summary>
    /// Return spawn points List
    /// </summary>
    /// <param name="childName"></param>
    /// <returns></returns>
    List<GameObject> GetNewList(string childName)
    {
        // Returns null rather than an empty list when the named child is absent, so callers that
        // skip the null check need that child to exist. Every point must have at least one child,
        // because its first child is deactivated here.
        List<GameObject> list = new List<GameObject>();
        if (transform.Find(childName) == null)
        {            
            return null;
        }
        Transform trans = transform.Find(childName);

        foreach (Transform tr in trans)
        {
            list.Add(tr.gameObject);
            tr.transform.GetChild(0).gameObject.SetActive(false);
        }

        return list;

    }

    /// <summary>
    /// Instantiates at the point's position and rotation. Single player uses spObject locally;
    /// otherwise mpObject is instantiated and passed to
    /// NetworkController.instance.SpawnObjectForSpawnManager, which needs an existing
    /// NetworkController.
    /// </summary>
    void SpawnCorrectGameobject(GameObject mpObject, GameObject spObject, Transform spawnPoint)
    {
        GameObject _spawned = null;
        if (IsSinglePlayer)
        {
            _spawned = Instantiate(spObject, spawnPoint.position, spawnPoint.rotation);
        }
        else
        {
            _spawned = Instantiate(mpObject, spawnPoint.position, spawnPoint.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_spawned);
        }

    }
    void SpawnFireExtinguisher()
    {
        // This category tolerates a missing FireExtinguisherSpawnLocations child and then spawns
        // nothing.
        fireExtinguisherSpawnPoints = GetNewList("FireExtinguisherSpawnLocations");

        if(fireExtinguisherSpawnPoints == null)
        {
            return;
        }
        for (int i = 0; i < fireExtinguisherSpawnPoints.Count; i++)
        {
            Transform _sp = fireExtinguisherSpawnPoints[i].transform;
            SpawnCorrectGameobject(fireExtinguisherMP, fireExtinguisherSP, _sp);
        }
    }
    /// <summary>
    /// Called only from the multiplayer server paths; one cabinet is placed on every point of
    /// CabinetSpawnLocations and network-spawned. The other big throwable methods below follow the
    /// same pattern, each with its own child name and prefab.
    /// </summary>
    void SpawnBigThrowableCabinet()
    {
        bigThrowableItemsSpawnPoints = GetNewList("CabinetSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _cabinet = Instantiate(breakableCabinet, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_cabinet);
        }
    }

    void SpawnBigThrowableChair()
    {
        bigThrowableItemsSpawnPoints = GetNewList("ChairSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _chair = Instantiate(breakableChair, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_chair);
        }
    }

    void SpawnBigThrowableOfficeChair()
    {
        bigThrowableItemsSpawnPoints = GetNewList("OfficeChairSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _officeChair = Instantiate(breakableOfficeChair, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_officeChair);
        }
    }

    void SpawnBigThrowableLamp()
    {
        bigThrowableItemsSpawnPoints = GetNewList("LampSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _lamp = Instantiate(breakableLamp, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_lamp);
        }
    }

    void SpawnBigThrowableSingleCouch()
    {
        bigThrowableItemsSpawnPoints = GetNewList("SingleCouchSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _singleCouch = Instantiate(breakableSingleCouch, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_singleCouch);
        }
    }

    void SpawnBigThrowableTV()
    {
        bigThrowableItemsSpawnPoints = GetNewList("TVSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _tv = Instantiate(breakableTV, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_tv);
        }
    }

    void SpawnBigThrowableSpeaker()
    {
        bigThrowableItemsSpawnPoints = GetNewList("SpeakerSpawnLocations");
        for (int i = 0; i < bigThrowableItemsSpawnPoints.Count; i++)
        {
            Transform _sp = bigThrowableItemsSpawnPoints[i].transform;
            GameObject _speaker = Instantiate(breakableSpeaker, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_speaker);
        }
    }

    void SpawnToddlersCloset()
    {
        // Uses the first child of ToddlersDoor as the single spawn point; unlike GetNewList, this
        // needs that child to exist and hides nothing.
        Transform _sp = transform.Find("ToddlersDoor").GetChild(0);
        GameObject _toddlersCloset = Instantiate(toddlersClosetPrefabMP, _sp.position, _sp.rotation);
        NetworkController.instance.SpawnObjectForSpawnManager(_toddlersCloset);
    }

    void SpawnSecretBookcase()
    {
        // Optional: when SecretDoorBookCaseSpawnLocations is absent no bookcase is spawned, and
        // when present only its first child is used as the point.
        if (transform.Find("SecretDoorBookCaseSpawnLocations") != null)
        {
            Transform _sp = transform.Find("SecretDoorBookCaseSpawnLocations").GetChild(0);
            GameObject _secretBookcase = Instantiate(secretBookcasePrefab, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_secretBookcase);
        }

    }

    void SpawnBigChest()
    {
        // Each point gets a chest and, at the same spot, one item from SpawnBigChestItem. The
        // chest goes through SpawnCorrectGameobject, but the item is instantiated inside
        // SpawnBigChestItem and is registered with the network here only when not in single
        // player.
        bigChestSpawnPoints = GetNewList("BigChestSpawnLocations");

        for (int i = 0; i < bigChestSpawnPoints.Count; i++)
        {
            Transform _sp = bigChestSpawnPoints[i].transform;
            SpawnCorrectGameobject(bigChestPrefabMP, bigChestPrefabSP, _sp);
            GameObject _chestItem = SpawnBigChestItem(_sp);
            if(!IsSinglePlayer)
                NetworkController.instance.SpawnObjectForSpawnManager(_chestItem);
        }
    }

    GameObject SpawnBigChestItem(Transform spawnPoint)
    {
        GameObject _itemToSpawn = null;
        // Wraps the cycle so items alternate between molotov (0) and grenade (1). Example with
        // molotovAmount 1 and grenadeAmount 1 over three big chests: index 0 places a molotov (the
        // count goes from 1 to 0), index 1 places a grenade, then the index wraps to 0 with no
        // molotovs left, so no item is created, the error is logged and null is returned.
        if (bigChestItemIndex >= 2)
        {
            bigChestItemIndex = 0;
        }

        if (bigChestItemIndex == 0 && molotovAmount > 0)
        {
            _itemToSpawn = Instantiate(IsSinglePlayer ? molotovPrefabSP : molotovPrefabMP, spawnPoint.position, spawnPoint.rotation);
            molotovAmount--;
        }
        else if (bigChestItemIndex == 1 && grenadeAmount > 0)
        {
            _itemToSpawn = Instantiate(IsSinglePlayer ? grenadePrefabSP : grenadePrefabMP, spawnPoint.position, spawnPoint.rotation);
            grenadeAmount--;
        }

        if(_itemToSpawn == null)
        {
            Debug.LogError("Chest item is null");
        }
        // Advances even when nothing was spawned, so an exhausted item type does not shift the
        // alternation for later chests.
        bigChestItemIndex++;
        return _itemToSpawn;
    }

    void SpawnChests()
    {
        // As with big chests, the chest prefab goes through SpawnCorrectGameobject, and the item
        // from SpawnChestItem is network-registered here only in multiplayer.
        chestSpawnPoints = GetNewList("ChestSpawnLocations");
        for (int i = 0; i < chestSpawnPoints.Count; i++)
        {
            Transform _sp = chestSpawnPoints[i].transform;
            SpawnCorrectGameobject(chestPrefabMP, chestPrefabSP, _sp);
            GameObject _chestItem = SpawnChestItem(_sp);
            if(!IsSinglePlayer)
                NetworkController.instance.SpawnObjectForSpawnManager(_chestItem);
        }
    }

    GameObject SpawnChestItem(Transform spawnPoint)
    {
        GameObject _itemToSpawn = null;
        // Alternates between knife (0) and tool (1): three chests in one pass starting from 0 hold
        // a knife, a tool and a knife, and the next pass starts with a tool.
        if (smallChestIndex >= 2)
            smallChestIndex = 0;

        if (smallChestIndex == 0)
        {
            // The index is drawn from the MP array's length and used on whichever array matches
            // the mode, so knifeObjectsSP needs at least as many entries in the same order. Knives
            // spawn with identity rotation, ignoring the point's rotation.
            int index = Random.Range(0, knifeObjectsMP.Length);
            // Spawns knife
            _itemToSpawn = Instantiate(IsSinglePlayer ? knifeObjectsSP[index] : knifeObjectsMP[index], spawnPoint.position, Quaternion.identity);
        }
        else if (smallChestIndex == 1)
        {
            int index = Random.Range(0, toolObjectsMP.Length);
            _itemToSpawn = Instantiate(IsSinglePlayer ? toolObjectsSP[index] : toolObjectsMP[index], 
                spawnPoint.position, 
                spawnPoint.rotation);

            // Tools 0 and 1 get fixed Euler angles that replace the point's rotation, while other
            // tool indices keep it. The item has no parent, so these local angles are also its
            // world angles.
            if (index == 0)
            {
                _itemToSpawn.transform.localEulerAngles = new Vector3(0, 90, 0);
            }
            else if (index == 1)
            {
                _itemToSpawn.transform.localEulerAngles = new Vector3(0, -90, -90);
            }
        }
        smallChestIndex++;
        return _itemToSpawn;
    }

    void SpawnCloset()
    {
        closetSpawnPoints = GetNewList("ClosetSpawnLocations");

        for (int i = 0; i < closetSpawnPoints.Count; i++)
        {
            Transform _sp = closetSpawnPoints[i].transform;
            // Instantiated and network-spawned on every closet point; this method is called only
            // from the multiplayer server paths.
            GameObject _closet = Instantiate(closetPrefabMP, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_closet);
        }
    }


    void SpawnWindows()
    {
        // Unlike the other categories, each window is instantiated as a child of its spawn point
        // and is not passed to NetworkController. windowSpawnAmount must not exceed the number of
        // window points, since each used point is removed and the next draw picks from the rest.
        windowSpawnPoints = GetNewList("WindowSpawnLocations");


        for (int i = 0; i < windowSpawnAmount; i++)
        {
            int index = Random.Range(0, windowSpawnPoints.Count);
            Transform _sp = windowSpawnPoints[index].transform;


            GameObject _window = Instantiate(windowPrefab, _sp.position, _sp.rotation, _sp);
            // Registered under the loop counter as a string, so the keys are "0", "1" and so on in
            // spawn order, whichever points were chosen.
            GameManager.RegisterWindow(i.ToString(), _window.GetComponent<Window>());

            windowSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(windowSpawnPoints);
        }
    }

    void SpawnLockers()
    {
        lockerSpawnPoints = GetNewList("LockerSpawnLocations");


        for (int i = 0; i < lockerSpawnPoints.Count; i++)
        {
            Transform _sp = lockerSpawnPoints[i].transform;
            GameObject _locker = Instantiate(lockerPrefab, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_locker);           
        }
    }

    void SpawnDoors()
    {
        // Doors are multiplayer only; in single player nothing is spawned here, and SyncDoorScale
        // also returns early.
        if (IsSinglePlayer)
            return;

        doorSpawnPoints = GetNewList("DoorSpawnLocations");

        for (int i = 0; i < doorSpawnPoints.Count; i++)
        {
            Transform _sp = doorSpawnPoints[i].transform;
            // useVictorianDoor selects the prefab for every door in the level.
            GameObject _door = Instantiate(!useVictorianDoor ? doorPrefab : victorianDoorPrefab, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_door);
        }

    }

    /// <summary>
    /// Pairs doors and points by their position in each list: entry i of GameManager.doorObjectList
    /// is matched with child i of DoorSpawnLocations, so the doors must be registered in the same
    /// order as the points and must not outnumber them.
    /// </summary>
    void SyncDoorScale()
    {
        if (IsSinglePlayer)
            return;

        Transform transforms = transform.Find("DoorSpawnLocations");
        // we need to get all scale objects manually, we can't use tags as they are not set when the doors are
        // spawned into the game.
        for (int i = 0; i < transforms.childCount; i++)
        {
            doorScaleList.Add(transforms.GetChild(i));
        }
        
        // Fix scaling and also disable door model when the door is closed
        for (int i = 0; i < GameManager.doorObjectList.Count; i++)
        {
            Transform _me = GameManager.doorObjectList[i].transform;
            Transform _scaleTr = doorScaleList[i];

            // If we have a door that should be closed, lock it (destroy it)
            if(_scaleTr.localScale.x < 0.5f)
            {
                _me.GetComponent<DoorScript>().LockDoor();
            }

            // Parenting the door and then setting local scale to one and local position to zero
            // gives it the point's position and full scale, and the rotation is copied in world
            // space. SetParent(null) keeps the world transform by default, so the door keeps this
            // placement after it is detached.
            _me.SetParent(_scaleTr);
            _me.localScale = Vector3.one;
            _me.localPosition = Vector3.zero;
            _me.rotation = _scaleTr.rotation;
            
            _me.SetParent(null);
        }       
    }

    void SpawnCoffins()
    {
        coffinSpawnPoints = GetNewList("CoffinSpawnLocations");
        // Optional category: a missing CoffinSpawnLocations child means no coffins.
        if(coffinSpawnPoints == null)
            return;

        for (int i = 0; i < coffinSpawnPoints.Count; i++)
        {
            Transform _sp = coffinSpawnPoints[i].transform;
            GameObject _coffin = Instantiate(coffinPrefab, _sp.position, _sp.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(_coffin);
        }
    }

    void SpawnKeys()
    {
        keySpawnPoints = GetNewList("KeySpawnLocations");

        // Draws keySpawnAmount distinct points, because each chosen point is removed so it cannot
        // be drawn again. Random.Range with ints excludes the upper bound, so the index stays
        // within the current list. The amount must not exceed the point count; for example, 4
        // points and an amount of 2 draw first from 4 points, then from the remaining 3.
        for (int i = 0; i < keySpawnAmount; i++)
        {
            int index = Random.Range(0, keySpawnPoints.Count);
            Transform _sp = keySpawnPoints[index].transform;
            SpawnCorrectGameobject(keyPrefabMP, keyPrefabSP, _sp);
            keySpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(keySpawnPoints);
        }
    }

    void SpawnHealthObjects()
    {
        healthSpawnPoints = GetNewList("HealthSpawnLocations");

        // Uses the same distinct-point draw as SpawnKeys, with healthSpawnAmount as the count.
        for (int i = 0; i < healthSpawnAmount; i++)
        {
            int index = Random.Range(0, healthSpawnPoints.Count);
            Transform _sp = healthSpawnPoints[index].transform;
            SpawnCorrectGameobject(healthObjectMP, healthObjectSP, _sp);
        
            healthSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(healthSpawnPoints);
        }
    }

    void SpawnGrannysItems()
    {
        // First disable all the possible visible objects
        Transform trans = transform.Find("GrannysItemsSpawnLocations");

        // Reads GrannysItemsSpawnLocations directly instead of through GetNewList, so that child
        // must exist; its points are added to the existing grannysItemsSpawnPoints field, and the
        // first child of each is deactivated.
        foreach (Transform tr in trans)
        {
            grannysItemsSpawnPoints.Add(tr.gameObject);
            tr.transform.GetChild(0).gameObject.SetActive(false);
        }


        int index = 0;

        for (int i = 0; i < grannysItemsSpawnAmount; i++)
        {
            // The prefab index cycles through grannysItemsMP while points are drawn at random
            // without reuse: with three prefabs and grannysItemsSpawnAmount 5, prefabs 0, 1, 2, 0
            // and 1 go to five different random points.
            if (index > grannysItemsMP.Length - 1)
            {
                index = 0;
            }
            int sp_index = Random.Range(0, grannysItemsSpawnPoints.Count);
            Transform _sp = grannysItemsSpawnPoints[sp_index].transform;

            SpawnCorrectGameobject(grannysItemsMP[index], grannysItemsSP[index], _sp);

            grannysItemsSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(grannysItemsSpawnPoints);
            index++;
        }

    }

    void SpawnBuffedItems()
    {
        // First disable all the possible visible objects
        Transform trans = transform.Find("BuffedItemsSpawnLocations");

        // Follows the same scheme as SpawnGrannysItems with the buffed arrays, but runs only in
        // the multiplayer server paths.
        foreach (Transform tr in trans)
        {
            buffedItemsSpawnPoints.Add(tr.gameObject);
            tr.transform.GetChild(0).gameObject.SetActive(false);
        }


        int index = 0;

        for (int i = 0; i < buffedItemsSpawnAmount; i++)
        {
            if (index > buffedItemsMP.Length - 1)
            {
                index = 0;
            }
            int sp_index = Random.Range(0, buffedItemsSpawnPoints.Count);
            Transform _sp = buffedItemsSpawnPoints[sp_index].transform;

            SpawnCorrectGameobject(buffedItemsMP[index], buffedItemsSP[index], _sp);

            
            buffedItemsSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(buffedItemsSpawnPoints);
            index++;
        }

    }

    void SpawnTikiTorch()
    {
        tikiSpawnPoints = GetNewList("TikiSpawnLocations");

        // Uses the same draw without reuse as SpawnKeys, with tikiSpawnAmount as the count.
        for (int i = 0; i < tikiSpawnAmount; i++)
        {
            int index = Random.Range(0, tikiSpawnPoints.Count);
            Transform _sp = tikiSpawnPoints[index].transform;
            SpawnCorrectGameobject(tikiPrefabMP, tikiPrefabSP, _sp);
            tikiSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(tikiSpawnPoints);
        }
    }

    void SpawnRocks()
    {

        rockSpawnPoints = GetNewList("RocksSpawnLocations");
        // RocksSpawnLocations is optional; when it is present, rockSpawnAmount distinct random
        // points each get a rock.
        if (rockSpawnPoints == null)
            return;

        for (int i = 0; i < rockSpawnAmount; i++)
        {
            int index = Random.Range(0, rockSpawnPoints.Count);
            Transform _sp = rockSpawnPoints[index].transform;
            SpawnCorrectGameobject(rockPrefabMP, rockPrefabSP, _sp);
            rockSpawnPoints.Remove(_sp.gameObject);
            RemoveNullObjectsFromList(rockSpawnPoints);
        }
    }

    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newObjects = new List<GameObject>();
        foreach (GameObject obj in objectList)
        {
            newObjects.Add(obj);
        }

        objectList = newObjects;
    }
}
