/*
 * Contract for holdable items: exposes their transform, a pickup by player tag, and a mouse-input
 * handler.
 */
using UnityEngine;

public interface SPIHoldable
{
    Transform Tr { get; }

    void PickUpObject(string playerTag);
    void DetectMouseInput();
}
