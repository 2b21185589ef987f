/*
 * Knocks the character out for a set time. It raises the get-up delay and zeroes unpinned muscle
 * weight on its PuppetMaster's "Puppet" behaviour, and Invoke restores the defaults of delay 1 and
 * weight 0.5 when the time is up. For a living character, the knockout passes from the server to
 * all clients through a command and an RPC. A character with no health gets an endless delay,
 * applied locally.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;

public class ConsciousScript : NetworkBehaviour
{
    private PuppetMaster PM;
    private HealthScript healthScript;

    public float KnockOutDuration { get; set; }

    void Start()
    {
        PM = GetComponent<ItemManagerScript>().PM;
        healthScript = GetComponent<HealthScript>();
    }

    //Puppet behavior active. will be called whenever something needs to stop player from moving
    public void OnConcussed(float _knockOutDuration)
    {

        if (_knockOutDuration < 1f)
        {
            // Durations are clamped to at least 1 second.
            _knockOutDuration = 1f;
        }
        if (healthScript.health <= 0f)
        {
            KnockOutDuration = Mathf.Infinity;
            SetPuppetMasterGetUpDelay();
        }
        else
        {
            if (isServer)
            {
                CmdOnConcussed(_knockOutDuration);

            }
        }
    }

    [Command]
    void CmdOnConcussed(float _knockOutDuration)
    {
        RpcOnConcussed(_knockOutDuration);
    }

    [ClientRpc]
    private void RpcOnConcussed(float _knockOutDuration)
    {
        // Only durations above 1 are applied here, so a clamped value of exactly 1 leaves the
        // puppet unchanged.
        if (_knockOutDuration > 1f)
        {
            KnockOutDuration = _knockOutDuration;
            if (_knockOutDuration > 1000)
            {

            }
            else
            {
                SetPuppetMasterGetUpDelay();
            }
        }
    }

    private void SetPuppetMasterGetUpDelay()
    {

        GetPuppetBehaviour().getUpDelay = KnockOutDuration;
        GetPuppetBehaviour().unpinnedMuscleWeightMlp = 0f;

        // Cancelling a pending revert means a new knockout restarts the timer and is not cut short
        // by an earlier one.
        CancelInvoke();
        Invoke("RevertToDefaultGetUpDelay", KnockOutDuration);

    }
    private void RevertToDefaultGetUpDelay()
    {
        GetPuppetBehaviour().getUpDelay = 1f;
        GetPuppetBehaviour().unpinnedMuscleWeightMlp = 0.5f;
    }
    private BehaviourPuppet GetPuppetBehaviour()
    {
        foreach (var behaviour in PM.behaviours)
        {
            if (behaviour.name == "Puppet")
            {
                return behaviour.GetComponent<BehaviourPuppet>();
            }
        }
        // Returns null when no behaviour is named "Puppet".
        return null;
    }

}
