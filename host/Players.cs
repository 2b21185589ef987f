using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

// The host's stand-ins for a second player joining, and for walking and mouse look of the local player.
public static class Players
{
    public const string SecondUserName = "Grandkid";

    // In a match, returns the joining player's object (its name is what `goto /NAME` walks to); else null.
    public static GameObject Join(string role)
    {
        int character = role == "granny" ? 1 : 0;
        if (NetworkServer.active)
        {
            NetworkConnection connection = NetworkManager.singleton.ConnectRemoteClient(new IntegerMessage(character));
            connection.playerControllers[0].gameObject.AddComponent<RemoteClient>();
            CSteamID match = SteamStandIn.CurrentLobby;
            if (character == 1 && match != CSteamID.Nil)
            {
                // what the joining granny's own game writes for the HP bars (PlayerTaskController.StoreGrannyPlayerIDAndSteamAliasForHPBars)
                SteamStandIn.SetLobbyMemberDataAs(SecondUser(match), match, connection.playerControllers[0].gameObject.name, SecondUserName);
            }
            return connection.playerControllers[0].gameObject;
        }
        if (Game.UseFacepunchLobby)
        {
            FacepunchMenuScene.Join(character);
            return null;
        }
        CSteamID lobby = SteamStandIn.CurrentLobby;
        CSteamID user = SteamStandIn.AddUser(SecondUserName);
        if (lobby == CSteamID.Nil)
        {
            // no lobby of ours to join: the second player hosts a public one, as SteamNetworkManager does, for us to find
            lobby = SteamStandIn.CreateLobbyAs(user, ELobbyType.k_ELobbyTypePublic, 2);
            SteamStandIn.SetLobbyDataAs(user, lobby, "name", SecondUserName);
        }
        else
        {
            SteamStandIn.JoinLobbyAs(user, lobby);
        }
        // what the joining player's own game does on entering, picking and readying up
        SteamStandIn.SetLobbyMemberDataAs(user, lobby, "Ready", "0");
        SteamStandIn.SetLobbyMemberDataAs(user, lobby, "Character", character.ToString());
        SteamStandIn.SetLobbyMemberDataAs(user, lobby, "Ready", "1");
        return null;
    }

    static CSteamID SecondUser(CSteamID lobby)
    {
        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(lobby); i++)
        {
            CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(lobby, i);
            if (SteamFriends.GetFriendPersonaName(member) == SecondUserName)
            {
                return member;
            }
        }
        return CSteamID.Nil;
    }

    public static Transform LocalPlayer()
    {
        ItemManagerScript ims = GameManager.FindLocalPlayer();
        if (ims != null)
        {
            return ims.transform;
        }
        foreach (GameObject player in SPGameManager.playersList.Values)
        {
            if (player.tag == "Toddler")
            {
                return player.transform;
            }
        }
        throw new System.InvalidOperationException("no local player");
    }

    public static void GoTo(Transform target)
    {
        Transform player = LocalPlayer();
        // a few steps away: the orbit camera, whose view passes above the player's head, then looks down at it
        player.position = target.position - target.forward * 3f;
        Face(target);
    }

    public static void Face(Transform target)
    {
        Transform player = LocalPlayer();
        Vector3 flat = target.position - player.position;
        flat.y = 0;
        if (flat != Vector3.zero)
        {
            player.rotation = Quaternion.LookRotation(flat);
        }
        ItemManagerScript ims = player.GetComponent<ItemManagerScript>();
        SPIMS sp = player.GetComponent<SPIMS>(); // the cameras leave their players once the level starts
        Camera cam = ims != null && ims.cam != null ? ims.cam : sp != null && sp.cam != null ? sp.cam : player.GetComponentInChildren<Camera>();
        if (cam != null)
        {
            cam.transform.LookAt(target);
            Aim(cam.GetComponent<RootMotion.CameraController>(), target.position);
        }
    }

    // the mouse look of the orbit camera: its angles put the target in the middle of the view
    static void Aim(RootMotion.CameraController orbit, Vector3 target)
    {
        if (orbit == null || orbit.target == null)
        {
            return;
        }
        // turned toward the target (the offset stays in that upright plane), then pitched until the view's middle meets it
        Vector3 flat = target - orbit.target.position;
        flat.y = 0;
        Quaternion look = flat == Vector3.zero ? orbit.transform.rotation : Quaternion.LookRotation(flat);
        for (int i = 0; i < 10; i++)
        {
            look = Quaternion.LookRotation(target - (orbit.target.position + look * orbit.offset));
        }
        Vector3 angles = look.eulerAngles;
        orbit.x = angles.y;
        orbit.y = angles.x > 180 ? angles.x - 360 : angles.x;
    }
}

// What the joining player's own game does for its player once everyone is in (LevelManager.RpcEnablePlayers there):
// its ragdoll goes live, so what hits it here moves it as it would on its own screen.
public class RemoteClient : MonoBehaviour
{
    void Update()
    {
        if (NetworkController.hasEveryoneSpawned)
        {
            GetComponent<ItemManagerScript>().OnEveryoneLoadedIn();
            Destroy(this);
        }
    }
}
