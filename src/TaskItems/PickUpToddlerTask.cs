/*
 * Pick-up task whose spawn step does nothing and whose start only refreshes the task UI.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class PickUpToddlerTask : PickUpItemsTask
{
    public override void SpawnTaskObjects()
    {
    }

    public override void BeginTask()
    {
        UpdateTaskUI();
    }

    private void UNetVersion()
    {
    }
}
