/*
 * Places breakable props at random spawn points under this object: beer bottles, glass cups, vases
 * and then plates, each from its own named group of child points. SpawnObjects runs the four
 * categories locally in single player, or only on the server in multiplayer.
 * SpawnCorrectGameobject picks the single- or multiplayer prefab for each item. A point is removed
 * from its list once used, so no two items share a point. The nextItemisBeerBottle flag tells the
 * shared helper when to boost damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakablesSpawner : MonoBehaviour, ISpawner
{
    [Header("Beer Bottles")]
    public int beerBottleSpawnAmount;
    public List<GameObject> beerBottleSpawnPoints = new List<GameObject>();
    public GameObject beerBottlePrefabMP;
    public GameObject beerBottlePrefabSP;

    [Header("Glass Cups")]
    public int glassCupSpawnAmount;
    public List<GameObject> glassCupSpawnPoints = new List<GameObject>();
    public GameObject glassCupPrefabMP;
    public GameObject glassCupPrefabSP;

    [Header("Vases")]
    public int vaseSpawnAmount;
    public List<GameObject> vaseSpawnPoints = new List<GameObject>();
    public GameObject vasePrefabMP;
    public GameObject vasePrefabSP;

    [Header("Plates")]
    public int plateSpawnAmount;
    public List<GameObject> plateSpawnPoints = new List<GameObject>();
    public GameObject platePrefabMP;
    public GameObject platePrefabSP;

    

    /// <summary>
    /// Set only while SpawnBeerBottles runs, so SpawnCorrectGameobject can tell beer bottles apart
    /// from the other categories that share it.
    /// </summary>
    bool nextItemisBeerBottle;
    /// <summary>
    /// Returns the direct children of the named child as spawn points and hides each point's first
    /// child, which every point is expected to have. A missing group gives an empty list, so the
    /// loops below spawn nothing for that category.
    /// </summary>
    List<GameObject> GetNewList(string childName)
    {
        List<GameObject> list = new List<GameObject>();
        if (transform.Find(childName) == null)
        {
            return list;
        }

        foreach (Transform t in transform.Find(childName))
        {
            list.Add(t.gameObject);
            t.transform.GetChild(0).gameObject.SetActive(false);
        }
        return list;
    }

    void RemoveNullObjectsFromList(List<GameObject> objectList)
    {
        List<GameObject> newList = new List<GameObject>();
        foreach (GameObject go in objectList)
        {
            newList.Add(go);
        }
        objectList = newList;
    }

    /// <summary>
    /// Nothing spawns on multiplayer clients or when no LevelManager exists; the server's objects
    /// reach clients through NetworkController.
    /// </summary>
    public void SpawnObjects()
    {
        if (SpawnManager.IsSinglePlayer)
        {   
            SpawnBeerBottles();
            SpawnGlassCups();
            SpawnVases();
            SpawnPlates();
        }
        else
        {

            if (LevelManager.instance != null && LevelManager.instance.isServer)
            {
                SpawnBeerBottles();
                SpawnGlassCups();
                SpawnVases();
                SpawnPlates();
            }
        }
    }

    /// <summary>
    /// In single player the SP prefab is created locally; otherwise the MP prefab is created and
    /// registered through NetworkController.
    /// </summary>
    void SpawnCorrectGameobject(GameObject mpObject, GameObject spObject, Transform spawnPoint)
    {
        
        if (SpawnManager.IsSinglePlayer)
        {
            GameObject go = Instantiate(spObject, spawnPoint.position, spawnPoint.rotation);
            // Beer bottles spawned in single player get four times their prefab's maxDamage, e.g.
            // 10 becomes 40.
            if(nextItemisBeerBottle)
            {
                go.GetComponent<SPThrowableObject>().maxDamage *= 4;
            }
        }
        else
        {
            GameObject go = Instantiate(mpObject, spawnPoint.position, spawnPoint.rotation);
            NetworkController.instance.SpawnObjectForSpawnManager(go);
        }

    }
    void SpawnBeerBottles()
    {
        // The inspector value is overwritten on every call, so at most five bottles spawn; with
        // only three points the Count check stops the loop after three.
        beerBottleSpawnAmount = 5;
        beerBottleSpawnPoints = GetNewList("BeerBottlesSpawnLocations");
        nextItemisBeerBottle = true;
        for (int i = 0; i < beerBottleSpawnAmount && beerBottleSpawnPoints.Count > 0; i++)
        {
            // pick a random point
            int randomPoint = Random.Range(0, beerBottleSpawnPoints.Count);
            Transform spawnPoint = beerBottleSpawnPoints[randomPoint].transform;

            SpawnCorrectGameobject(beerBottlePrefabMP, beerBottlePrefabSP, spawnPoint);

            //destroy spawnpoint
            beerBottleSpawnPoints.Remove(spawnPoint.gameObject);

            RemoveNullObjectsFromList(beerBottleSpawnPoints);
        }

        // Clearing the flag keeps cups, vases and plates at their normal damage.
        nextItemisBeerBottle = false;
    }
    void SpawnGlassCups()
    {
        glassCupSpawnPoints = GetNewList("GlassCupSpawnLocations");
        // Two points are always left empty: 6 points give 4 cups. With fewer than 3 points the
        // amount is zero or negative and the loop does not run. Because the amount is two below
        // the starting count, points remain on every pass without a Count check.
        glassCupSpawnAmount = glassCupSpawnPoints.Count - 2;

        for (int i = 0; i < glassCupSpawnAmount; i++)
        {
            // pick a random point
            int randomPoint = Random.Range(0, glassCupSpawnPoints.Count);
            Transform spawnPoint = glassCupSpawnPoints[randomPoint].transform;

            SpawnCorrectGameobject(glassCupPrefabMP, glassCupPrefabSP, spawnPoint);

            //destroy spawnpoint
            glassCupSpawnPoints.Remove(spawnPoint.gameObject);

            RemoveNullObjectsFromList(glassCupSpawnPoints);
        }
    }
    void SpawnVases()
    {
        vaseSpawnPoints = GetNewList("VaseSpawnLocations");

        // Unlike the other categories, the vase count comes from the inspector, capped by the
        // number of points.
        for (int i = 0; i < vaseSpawnAmount && vaseSpawnPoints.Count > 0; i++)
        {
            // pick a random point
            int randomPoint = Random.Range(0, vaseSpawnPoints.Count);
            Transform spawnPoint = vaseSpawnPoints[randomPoint].transform;

            SpawnCorrectGameobject(vasePrefabMP, vasePrefabSP, spawnPoint);

            //destroy spawnpoint
            vaseSpawnPoints.Remove(spawnPoint.gameObject);

            RemoveNullObjectsFromList(vaseSpawnPoints);
        }
    }
    void SpawnPlates()
    {
        plateSpawnPoints = GetNewList("PlateSpawnLocations");
        // One point is always left empty: 4 points give 3 plates.
        plateSpawnAmount = plateSpawnPoints.Count - 1;
        for (int i = 0; i < plateSpawnAmount; i++)
        {
            // pick a random point
            int randomPoint = Random.Range(0, plateSpawnPoints.Count);
            Transform spawnPoint = plateSpawnPoints[randomPoint].transform;

            SpawnCorrectGameobject(platePrefabMP, platePrefabSP, spawnPoint);

            //destroy spawnpoint
            plateSpawnPoints.Remove(spawnPoint.gameObject);

            RemoveNullObjectsFromList(plateSpawnPoints);
        }
    }
}
