/*
 * Adds two private Vector3 fields, gate position and rotation, to LeverTask.
 */
using UnityEngine;

public partial class LeverTask
{
    Vector3 gatePosition;
    Vector3 gateRotation;
}
