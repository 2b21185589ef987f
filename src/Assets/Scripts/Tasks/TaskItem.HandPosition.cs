/*
 * Part of TaskItem, adding two public Vector3 hand fields.
 */
using UnityEngine;

public partial class TaskItem
{
    public Vector3 handPosition;
    public Vector3 handRotation;
}
