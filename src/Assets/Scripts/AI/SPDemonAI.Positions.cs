/*
 * Adds private current and last position vectors to the partial SPDemonAI.
 */
using UnityEngine;

public partial class SPDemonAI
{
    Vector3 currentPosition;
    Vector3 lastPosition;
}
