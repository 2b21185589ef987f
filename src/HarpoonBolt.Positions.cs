/*
 * Adds two public Vector3 positions to the partial HarpoonBolt class.
 */
using UnityEngine;

public partial class HarpoonBolt
{
    public Vector3 hitPoint;
    public Vector3 barrelPosition;
}
