/*
 * Works as a trigger sensor on or under the SPGrannyAI object, and acts only while her state is
 * PURSUETASK. When a consumable enters and her health is low enough, it reports it to the AI. When
 * a shootable interactable enters and her SPIMS has nothing equipped, it reports that too.
 */
using UnityEngine;

public class GrannyDetectObjects : MonoBehaviour
{
    SPIMS IMS;
    SPGrannyAI grannyAI;

    private void Awake()
    {
        grannyAI = GetComponentInParent<SPGrannyAI>();
        IMS = GetComponentInParent<SPIMS>();
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (grannyAI.aiState == SPGrannyAI.AIState.PURSUETASK)
        {
            if (coll.tag == "Consumable")
            {
                // Health is read from the SPHealthScript on the AI's object. For example, health
                // 70 reports the consumable and health 71 ignores it.
                if (grannyAI.GetComponent<SPHealthScript>().health <= 70)
                {
                    grannyAI.DetectedNearbyHealth(coll.transform);
                }
            }
            if(coll.tag == "Interactable")
            {
                if(IMS.equippedItem == null)
                {
                    if(coll.GetComponent<SPShootableObject>() != null)
                    {
                        grannyAI.FoundShootable(coll.transform);
                    }
                }
            }
        }
    }
}
