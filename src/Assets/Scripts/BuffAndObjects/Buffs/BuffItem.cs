/*
 * Base for networked pickup items. On Start each item registers with GameManager under its network
 * ID string, and on clients it hides its LightBeam child two seconds later if the local player is
 * tagged Toddler. Subclasses override AssignBuffToPlayer to apply their effect, since this version
 * does nothing. OnSerialize returns false, so no state is sent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BuffItem : NetworkBehaviour
{
    void Start()
    {
        RegisiterItem();
    }

    void RegisiterItem()
    {
        string id = GetComponent<NetworkIdentity>().netId.ToString();
        GameManager.RegisterOptionalItem(id, gameObject);
    }

    public override void OnStartClient()
    {
        Invoke("DisableLightBeamForToddler", 2f);
    }

    void DisableLightBeamForToddler()
    {
        foreach (KeyValuePair<string, ItemManagerScript> character in GameManager.playersList)
        {
            if (character.Value.isLocalPlayer && character.Value.tag == "Toddler")
            {
                transform.Find("LightBeam").gameObject.SetActive(false);
            }
        }
    }

    public virtual void AssignBuffToPlayer(ItemManagerScript playerInstance)
    {
        if (playerInstance.tag == "Granny")
        {
        }
        else if (playerInstance.tag == "Toddler")
        {

        }
    }



    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
