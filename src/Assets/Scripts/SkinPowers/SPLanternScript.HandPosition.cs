/*
 * Adds hand position and rotation vectors to the partial SPLanternScript.
 */
using UnityEngine;

public partial class SPLanternScript
{
    public Vector3 handPosition;
    public Vector3 handRotation;
}
