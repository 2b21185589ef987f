/*
 * Contract for objects a player can pick up, drop, and position by player tag.
 */
using UnityEngine;

public interface IHoldable
{
    Transform Tr { get; }

    void PickUpObject(string playerTag, string playerName);
    void DropObject();
    bool CanPlayerPickUpThisObject(string playerID);
    void SetPositionAndRotation(string playerTag);
    void DetectMouseInput(ItemManagerScript _IMS);
}
