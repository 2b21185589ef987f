using UnityEngine;
using UnityEngine.Networking;

// On the player prefab: registers every spawned player (the local one and the others) with GameManager,
// and turns off the behaviours that only the local player may run on the copies of the other players.
// ChatManager and EscapeMenu switch the same behaviours off and on for the local player.
public class Player_Network : NetworkBehaviour
{
    public Behaviour[] componentsToDisable;

    // UNet calls this for every player object once it has its netId, before the Start of any of its
    // scripts, so HealthScript.Start and the others already find the player as "Player <netId>".
    public override void OnStartClient()
    {
        string netID = netId.ToString();

        if (!GameManager.playersList.ContainsKey("Player " + netID))
        {
            GameManager.RegisterPlayer(netID, GetComponent<ItemManagerScript>());
        }
    }

    void Start()
    {
        if (!isLocalPlayer)
        {
            DisableComponents();
        }
    }

    void DisableComponents()
    {
        if (componentsToDisable == null)
        {
            return;
        }

        foreach (Behaviour component in componentsToDisable)
        {
            component.enabled = false;
        }
    }

    void OnDestroy()
    {
        GameManager.UnRegisterPlayer(transform.name);
    }
}
