/*
 * Knocks a puppet-driven character out for a time and then brings it back. OnConcussed kills the
 * PuppetMaster and sets the Puppet behaviour's get-up delay and unpinned muscle weight. An Invoke
 * after KnockOutDuration then restores delay 1 and weight 0.5 and resurrects it. Start must run
 * before OnConcussed, because it caches the PuppetMaster and health script.
 */
using UnityEngine;
using RootMotion.Dynamics;

public class SPConsciousScript : MonoBehaviour
{
    PuppetMaster PM;
    SPHealthScript healthScript;

    public float KnockOutDuration
    {
        get;
        set;
    }

    void Start()
    {
        PM = GetComponent<SPIMS>().PM;
        healthScript = GetComponent<SPHealthScript>();
    }
    public void OnConcussed(float _knockOutDuration)
    {
        // Durations below 1 are raised to 1, so 0.3 stuns for 1 second. A duration above 1000
        // (e.g. 2000) sets the Dead state instead, with no revert scheduled.
        if(_knockOutDuration < 1)
        {
            _knockOutDuration = 1;
        }

        if(healthScript.health <= 0)
        {
            KnockOutDuration = Mathf.Infinity;

            SetPuppetMasterGetUpDelay();
        }
        else if (_knockOutDuration >= 1)
        {
            KnockOutDuration = _knockOutDuration;
            //tell puppet master to die


            if (_knockOutDuration > 1000)
            {
                PM.state = PuppetMaster.State.Dead;
            }
            else //else just stun for a little while
            {
                SetPuppetMasterGetUpDelay();
            }
        }

    }
    void SetPuppetMasterGetUpDelay()
    {
        PM.Kill();

        GetPuppetBehaviour().getUpDelay = KnockOutDuration;
        GetPuppetBehaviour().unpinnedMuscleWeightMlp = 0f;
        CancelInvoke();
        Invoke("RevertToDefaultGetUpDelay", KnockOutDuration);
    }

    void RevertToDefaultGetUpDelay()
    {
        GetPuppetBehaviour().getUpDelay = 1;
        GetPuppetBehaviour().unpinnedMuscleWeightMlp = .5f;
        PM.Resurrect();
    }

    BehaviourPuppet GetPuppetBehaviour()
    {
        // Matches on the behaviour GameObject's name "Puppet" and returns null if none is found.
        foreach(BehaviourBase behaviour in GetComponent<SPIMS>().PM.behaviours)
        {
            if(behaviour.name == "Puppet")
            {
                return behaviour.GetComponent<BehaviourPuppet>();
            }
        }
        return null;
    }
}
