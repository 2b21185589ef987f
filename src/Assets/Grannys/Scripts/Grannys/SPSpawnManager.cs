/*
 * Populates the level once, when Start runs, by instantiating prefabs at marker objects found
 * under fixed-name children of this object. Each Spawn method works the same way: it appends every
 * child of its container to a spawn-point list, hides the child's first sub-object, then
 * instantiates either one prefab per point (chests, cupboards) or a set number at randomly chosen
 * points. Each random pick removes its point from the list, so no point is used twice. The
 * small-chest and big-chest item choices alternate through the counters smallChestIndex and
 * bigChestItemIndex, which persist between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

public class SPSpawnManager : MonoBehaviour
{
    [Header("Grannys defensive item")]
    public int grannysItemsSpawnAmount;

    /// <summary>
    /// Used in array order rather than at random, wrapping to the start once the end is reached.
    /// </summary>
    public GameObject[] grannysItems;
    public List<GameObject> grannysItemsSpawnPoints = new List<GameObject>();

    [Header("Keys")]
    public int keySpawnAmount;
    public GameObject keyPrefab;
    public List<GameObject> keySpawnPoints = new List<GameObject>();

    [Header("Health Objects")]
    public int healthSpawnAmount;
    public GameObject healthObject;
    public List<GameObject> healthSpawnPoints = new List<GameObject>();

    [Header("Kitchen Objects")]
    public GameObject[] kitchenObjects;
    public List<GameObject> kitchenSpawnPoints = new List<GameObject>();

    [Header("Chests and items")]
    public GameObject chestPrefab;
    public GameObject[] knifeObjects;
    public GameObject[] toolObjects;
    public List<GameObject> chestSpawnPoints = new List<GameObject>();
    public List<GameObject> chestItemSpawnPoints = new List<GameObject>();
    /// <summary>
    /// Shared by SpawnChests and SpawnSingleCupboard, so the knife/tool alternation carries on from
    /// chests into single cupboards.
    /// </summary>
    private int smallChestIndex = 0;

    [Header("Big chest for good items")]
    public GameObject bigChestPrefab;
    /// <summary>
    /// Decremented as molotovs are handed out; once it reaches zero, big chests whose turn is
    /// molotov get no item.
    /// </summary>
    public int molotovAmount;
    public GameObject molotovPrefab;
    public int grenadeAmount;
    public GameObject grenadePrefab;
    public List<GameObject> bigChestSpawnPoints = new List<GameObject>();
    /// <summary>
    /// Cycles 0 then 1 (molotov, grenade) across all big chests.
    /// </summary>
    int bigChestItemIndex = 0;

    [Header("Single Cupboard")]
    public GameObject singleCupboardPrefab;
    public List<GameObject> singleCupboardSpawnPoints = new List<GameObject>();

    [Header("Double Cupboard")]
    public GameObject doubleCupboardPrefab;
    public List<GameObject> doubleCupboardSpawnPoints = new List<GameObject>();

    [Header("Tiki Torch")]
    public int tikiSpawnAmount;
    public GameObject tikiPrefab;
    public List<GameObject> tikiSpawnPoints = new List<GameObject>();

    [Header("Beer Bottles")]
    public int beerBottleSpawnAmount;
    public GameObject beerBottlePrefab;
    public List<GameObject> beerBottleSpawnPoints = new List<GameObject>();

    [Header("Glass Cups")]
    public int glassCupSpawnAmount;
    public GameObject glassCupPrefab;
    public List<GameObject> glassCupSpawnPoints = new List<GameObject>();

    [Header("Vases")]
    public int vaseSpawnAmount;
    public GameObject vasePrefab;
    public List<GameObject> vaseSpawnPoints = new List<GameObject>();

    [Header("Plates")]
    public int plateSpawnAmount;
    public GameObject platePrefab;
    public List<GameObject> plateSpawnPoints = new List<GameObject>();

    /// <summary>
    /// Order matters for the shared small-chest counter: with three chests (knife, tool, knife),
    /// the first single cupboard continues with a tool.
    /// </summary>
    void Start()
    {
        SpawnChests();
        SpawnBigChest();
        SpawnSingleCupboard();
        SpawnDoubleCupboard();
        SpawnGrannysItems();
        SpawnKeys();
        SpawnHealthObjects();
        SpawnKitchenObjects();
        SpawnTikiTorch();
        SpawnBeerBottles();
        SpawnGlassCups();
        SpawnPlates();
        SpawnVases();
    }

    private void SpawnKeys()
    {
        // Find looks only at direct children by name; if the container is missing, the call on its
        // result throws.
        Transform keyParent = transform.Find("KeySpawnLocations").transform;

        // Children are appended to whatever the serialized list already holds; GetChild(0)
        // requires each spawn point to have at least one child, which is hidden here.
        foreach (Transform child in keyParent)
        {
            keySpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }
        
        for (int i = 0; i < keySpawnAmount; i++)
        {
            // The integer overload of Random.Range excludes the upper bound, so the index is
            // always a valid position in the list while it is non-empty.
            var index = Random.Range(0, keySpawnPoints.Count);
            Transform spawnPos = keySpawnPoints[index].transform;

            GameObject item = Instantiate(keyPrefab, spawnPos.position, spawnPos.rotation);
            // Removing the used point keeps later picks from stacking two keys at one location.
            keySpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(keySpawnPoints);
        }
    }

    private void SpawnHealthObjects()
    {
        Transform healthParent = transform.Find("HealthSpawnLocations").transform;

        foreach (Transform child in healthParent)
        {
            healthSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < healthSpawnAmount; i++)
        {
            var index = Random.Range(0, healthSpawnPoints.Count);
            Transform spawnPos = healthSpawnPoints[index].transform;

            GameObject item = Instantiate(healthObject, spawnPos.position, spawnPos.rotation);
            healthSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(healthSpawnPoints);
        }
    }

    private void SpawnBigChest()
    {
        Transform chestParent = transform.Find("BigChestSpawnLocations").transform;

        foreach (Transform child in chestParent)
        {
            bigChestSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Unlike the random spawners, every big-chest point gets a chest, plus an item at the same
        // transform.
        for (int i = 0; i < bigChestSpawnPoints.Count; i++)
        {
            //index of spawn location
            Transform spawnPos = bigChestSpawnPoints[i].transform;

            GameObject chest = Instantiate(bigChestPrefab, spawnPos.position, spawnPos.rotation);
            GameObject chestItem = SpawnBigChestItem(spawnPos);
        }
    }

    private GameObject SpawnBigChestItem(Transform spawnPoint)
    {
        GameObject item = null;

        // Wraps the counter so it only ever takes the values 0 and 1.
        if (bigChestItemIndex >= 2)
        {
            bigChestItemIndex = 0;
        }

        // Example: molotovAmount 1, grenadeAmount 2, four big chests give molotov, grenade,
        // nothing (molotovs used up, error logged), grenade.
        if (bigChestItemIndex == 0 && molotovAmount > 0)
        {
            item = Instantiate(molotovPrefab, spawnPoint.position, spawnPoint.rotation);
            molotovAmount -= 1;
        }
        else if (bigChestItemIndex == 1 && grenadeAmount > 0)
        {
            item = Instantiate(grenadePrefab, spawnPoint.position, spawnPoint.rotation);
            grenadeAmount -= 1;
        }

        // Reached when the turn's stock is exhausted; the counter still advances, so that turn is
        // skipped rather than retried with the other item.
        if (item == null)
        {
            Debug.LogError("Chest item is null");
        }

        bigChestItemIndex += 1;

        return item;
    }

    private void SpawnChests()
    {
        Transform chestParent = transform.Find("ChestSpawnLocations").transform;

        foreach (Transform child in chestParent)
        {
            chestSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Every small-chest point gets a chest and an item from SpawnChestItem.
        for (int i = 0; i < chestSpawnPoints.Count; i++)
        {
            //index of spawn location
            Transform spawnPos = chestSpawnPoints[i].transform;

            GameObject chest = Instantiate(chestPrefab, spawnPos.position, spawnPos.rotation);
            GameObject chestItem = SpawnChestItem(spawnPos);
        }
    }

    private GameObject SpawnChestItem(Transform spawnPoint)
    {
        GameObject item = null;

        // Keeps the shared counter to 0 (knife) and 1 (tool).
        if (smallChestIndex >= 2)
            smallChestIndex = 0;

        // The knife is random among knifeObjects and spawns with no rotation, ignoring the spawn
        // point's orientation.
        if (smallChestIndex == 0)
        {
            int knifeIndex = Random.Range(0, knifeObjects.Length);
            item = Instantiate(knifeObjects[knifeIndex], spawnPoint.position, Quaternion.identity);
        }
        else if (smallChestIndex == 1)
        {
            int toolIndex = Random.Range(0, toolObjects.Length);
            // The tool keeps the spawn point's rotation, except that the first two tool prefabs
            // get fixed local angles below.
            item = Instantiate(toolObjects[toolIndex], spawnPoint.position, spawnPoint.rotation);

            //sets weapon correcly to equip rotation
            if (toolIndex == 0)
            {
                item.transform.localEulerAngles = new Vector3(0,90, 0);
            }
            else if (toolIndex == 1)
            {
                item.transform.localEulerAngles = new Vector3(0, -90, -90);
            }
        }

        smallChestIndex += 1;

        return item;
    }

    private void SpawnSingleCupboard()
    {
        Transform cupboardParent = transform.Find("SingleCupboardsSpawnLocations").transform;

        foreach (Transform child in cupboardParent)
        {
            singleCupboardSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < singleCupboardSpawnPoints.Count; i++)
        {
            //index of spawn location
            Transform spawnPos = singleCupboardSpawnPoints[i].transform;

            GameObject cupboard = Instantiate(singleCupboardPrefab, spawnPos.position, spawnPos.rotation);
            // Single cupboards draw from the same knife/tool alternation as small chests and
            // advance the same counter.
            GameObject chestItem = SpawnChestItem(spawnPos);
        }
    }

    private void SpawnDoubleCupboard()
    {
        Transform cupboardParent = transform.Find("DoubleCupboardsSpawnLocations").transform;

        foreach (Transform child in cupboardParent)
        {
            doubleCupboardSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < doubleCupboardSpawnPoints.Count; i++)
        {
            //index of spawn location
            Transform spawnPos = doubleCupboardSpawnPoints[i].transform;

            // Double cupboards get no item.
            GameObject cupboard = Instantiate(doubleCupboardPrefab, spawnPos.position, spawnPos.rotation);
        }
    }

    private void SpawnGrannysItems()
    {
        Transform GrannysItemsParent = transform.Find("GrannysItemsSpawnLocations").transform;

        foreach (Transform child in GrannysItemsParent)
        {
            grannysItemsSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        int grannysItemIndex = 0;
        for (int i = 0; i < grannysItemsSpawnAmount; i++)
        {
            // Wraps back to the first prefab; with three prefabs and an amount of 5, the sequence
            // is 0, 1, 2, 0, 1.
            if (grannysItemIndex > grannysItems.Length - 1)
            {
                grannysItemIndex = 0;
            }

            // The position is random even though the prefab order is fixed.
            var index = Random.Range(0, grannysItemsSpawnPoints.Count);
            Transform spawnPos = grannysItemsSpawnPoints[index].transform;

            GameObject item = Instantiate(grannysItems[grannysItemIndex], spawnPos.position, spawnPos.rotation);
            grannysItemsSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(grannysItemsSpawnPoints);
            grannysItemIndex += 1;
        }
    }

    private void SpawnTikiTorch()
    {
        Transform tikiParent = transform.Find("TikiSpawnLocations").transform;

        foreach(Transform child in tikiParent)
        {
            tikiSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for(int i = 0; i < tikiSpawnAmount; i++)
        {
            var index = Random.Range(0, tikiSpawnPoints.Count);
            Transform spawnPos = tikiSpawnPoints[index].transform;

            GameObject item = Instantiate(tikiPrefab, spawnPos.position, spawnPos.rotation);
            tikiSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(tikiSpawnPoints);
        }
    }

    private void SpawnBeerBottles()
    {
        Transform beerBottleParent = transform.Find("BeerBottlesSpawnLocations").transform;

        foreach (Transform child in beerBottleParent)
        {
            beerBottleSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < beerBottleSpawnAmount; i++)
        {
            var index = Random.Range(0, beerBottleSpawnPoints.Count);
            Transform spawnPos = beerBottleSpawnPoints[index].transform;

            GameObject item = Instantiate(beerBottlePrefab, spawnPos.position, spawnPos.rotation);
            beerBottleSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(beerBottleSpawnPoints);
        }
    }

    private void SpawnGlassCups()
    {
        Transform glassCupParent = transform.Find("GlassCupSpawnLocations").transform;

        foreach (Transform child in glassCupParent)
        {
            glassCupSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < glassCupSpawnAmount; i++)
        {
            var index = Random.Range(0, glassCupSpawnPoints.Count);
            Transform spawnPos = glassCupSpawnPoints[index].transform;

            GameObject item = Instantiate(glassCupPrefab, spawnPos.position, spawnPos.rotation);
            glassCupSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(glassCupSpawnPoints);
        }
    }

    private void SpawnVases()
    {
        Transform VaseParent = transform.Find("VaseSpawnLocations").transform;

        foreach (Transform child in VaseParent)
        {
            vaseSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < vaseSpawnAmount; i++)
        {
            var index = Random.Range(0, vaseSpawnPoints.Count);
            Transform spawnPos = vaseSpawnPoints[index].transform;

            GameObject item = Instantiate(vasePrefab, spawnPos.position, spawnPos.rotation);
            vaseSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(vaseSpawnPoints);
        }
    }

    private void SpawnPlates()
    {
        Transform plateParent = transform.Find("PlateSpawnLocations").transform;

        foreach (Transform child in plateParent)
        {
            plateSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        for (int i = 0; i < plateSpawnAmount; i++)
        {
            var index = Random.Range(0, plateSpawnPoints.Count);
            Transform spawnPos = plateSpawnPoints[index].transform;

            GameObject item = Instantiate(platePrefab, spawnPos.position, spawnPos.rotation);
            plateSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(plateSpawnPoints);
        }
    }

    private void SpawnKitchenObjects()
    {
        Transform kitchenSpawnParent = transform.Find("KitchenSpawnPoints").transform;

        foreach (Transform child in kitchenSpawnParent)
        {
            kitchenSpawnPoints.Add(child.gameObject);
            child.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Iterates over the prefab array rather than a count field, placing prefab i at a random
        // remaining kitchen point.
        for (int i = 0; i < kitchenObjects.Length; i++)
        {
            var index = Random.Range(0, kitchenSpawnPoints.Count);
            Transform spawnPos = kitchenSpawnPoints[index].transform;

            GameObject item = Instantiate(kitchenObjects[i], spawnPos.position, spawnPos.rotation);
            kitchenSpawnPoints.Remove(spawnPos.gameObject);
            RemoveNullObjectsFromList(kitchenSpawnPoints);
        }
    }

    private void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> copy = new List<GameObject>();
        foreach (GameObject e in objectList)
        {
            copy.Add(e);
        }
        objectList = copy;
    }
}
