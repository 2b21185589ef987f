/*
 * A component that only holds a reference to a BehaviourPuppet.
 */
using RootMotion.Dynamics;
using UnityEngine;

public class NetworkPuppetLayers : MonoBehaviour
{
    public BehaviourPuppet puppet;
}
