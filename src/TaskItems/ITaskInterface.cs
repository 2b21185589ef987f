/*
 * Contract for a task with an index, info text, spawning, and an item-collected hook.
 */
using UnityEngine;

public interface ITaskInterface
{
    int TaskIndex { get; set; }
    GameObject GameObject { get; }

    void BeginTask();
    string GetTaskInfo();
    void SpawnTaskObjects();
    void OnItemCollected();
    void SetTaskIndex();
}
