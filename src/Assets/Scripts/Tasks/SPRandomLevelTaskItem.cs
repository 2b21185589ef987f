/*
 * Inherits every SPTaskItem behaviour unchanged, adding no members of its own.
 */
using UnityEngine;

public class SPRandomLevelTaskItem : SPTaskItem
{
}
