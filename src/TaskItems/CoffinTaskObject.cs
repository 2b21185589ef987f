/*
 * Component that only stores one public integer, endingIndex, which Unity serializes.
 */
using UnityEngine;

public class CoffinTaskObject : MonoBehaviour
{
    public int endingIndex;
}
