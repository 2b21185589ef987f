/*
 * Spawns one haunted doll at each point under HauntedDollsSpawnLocations. This happens locally in
 * single player, or only on the server in multiplayer, where each doll is also registered with the
 * network controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class HalloweenSpawner : MonoBehaviour, ISpawner
{
    [Header("HauntedDolls")]
    public GameObject[] hauntedDolls;
    public List<GameObject> hauntedDollsSpawnPoints = new List<GameObject>();

    /// <summary>
    /// Children of the named group become spawn points, and each point's first child is hidden; a
    /// missing group yields no points.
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

    public void SpawnObjects()
    {
        if (SpawnManager.IsSinglePlayer)
        {
            SpawnHauntedDolls();
        }
        else
        {
            if (LevelManager.instance != null && LevelManager.instance.isServer)
            {
                SpawnHauntedDolls();
            }
        }
    }

    void SpawnHauntedDolls()
    {
        hauntedDollsSpawnPoints = GetNewList("HauntedDollsSpawnLocations");

        // Dolls and points pair by index, so hauntedDolls needs at least as many entries as there
        // are points; with 3 points, dolls 0 to 2 spawn, one at each.
        for (int i = 0; i < hauntedDollsSpawnPoints.Count; i++)
        {
            Transform spawnPoint = hauntedDollsSpawnPoints[i].transform;

            GameObject go = Instantiate(hauntedDolls[i], spawnPoint.position, spawnPoint.rotation);

            // Single-player dolls stay local and skip network registration.
            if (SpawnManager.IsSinglePlayer)
            {
                continue;
            }
            NetworkController.instance.SpawnObjectForSpawnManager(go);
        }
    }
}
