/*
 * Contract for objects whose breakability and broken state can be read or set, and which can be
 * forced to break.
 */
using UnityEngine;

public interface IBreakable
{
    bool IsBreakAble { get; set; }
    bool IsBroken { get; set; }

    void ForceBreakObject(GameObject hitObject);
}
