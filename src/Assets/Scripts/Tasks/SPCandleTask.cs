using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Candle task item. EnableItem shows the beam with the flame hidden, TaskFunction lights the
/// flame, and DisableItem hides the beam but keeps the object.
/// </summary>
public class SPCandleTask : SPTaskItem
{
    public override void OnItemCollected()
    {
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false; //we disable the mesh, because if there are multiple candles next to each other, when you retrieve the first candle
                                                          //your camera might interpret the second candle as one that is in front of the first, and thus when aiming the objective it will show the candle that is in front, not the one you picked up
    }
    public override void EnableItem()
    {
        transform.Find("LightBeam").gameObject.SetActive(true);
        transform.Find("CandleLight").gameObject.SetActive(false);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = true;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = true;
    }
    public override void TaskFunction(string parameter)
    {
        EnableLight();
    }
    public override bool DisableItem()
    {
        transform.Find("LightBeam").gameObject.SetActive(false);
        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = false;
        // The candle is never flagged for destruction; only its beam and colliders go off.
        bool destroyObject = false;
        return destroyObject;
    }

    void EnableLight()
    {
        transform.Find("CandleLight").gameObject.SetActive(true);
        // After this, transform.Find("CandleLight") on this object returns null, so a later
        // EnableItem or EnableLight call would throw.
        transform.Find("CandleLight").SetParent(null);
    }
}
