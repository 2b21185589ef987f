/*
 * Adds private current and last position vectors to the partial DemonAI.
 */
using UnityEngine;

public partial class DemonAI
{
    Vector3 currentPosition;
    Vector3 lastPosition;
}
