/*
 * Hand position and rotation vectors for the granny and the toddler, each with a default pair and
 * a non-compatible pair.
 */
using UnityEngine;

public partial class SPHoldableObject
{
    #region HandPositions
    public Vector3 grannyDefaultHandPosition;
    public Vector3 grannyDefaultHandRotation;
    public Vector3 grannyNonCompatibleHandPosition;
    public Vector3 grannyNonCompatibleHandRotation;

    public Vector3 toddlerDefaultHandPosition;
    public Vector3 toddlerDefaultHandRotation;
    public Vector3 toddlerNonCompatibleHandPosition;
    public Vector3 toddlerNonCompatibleHandRotation;
    #endregion
}
