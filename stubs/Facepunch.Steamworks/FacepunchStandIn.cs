// Stand-in for Facepunch.Steamworks 0.7 (the old Steam wrapper): FacepunchStandIn, the stand-in-only entry points that play the other users for the host's `join`.
using System.Text;
using SW = global::Steamworks;

namespace Facepunch.Steamworks
{
    /// <summary>
    /// Stand-in only. Plays other Steam users against the local Client (the same users and lobbies as Steamworks.SteamStandIn).
    /// What they do reaches the local client's Lobby events at the next Client.Update().
    /// </summary>
    public static class FacepunchStandIn
    {
        /// <summary>The local client's current lobby id (0 when none).</summary>
        public static ulong CurrentLobby
        {
            get { return Client.Instance != null ? Client.Instance.Lobby.CurrentLobby : 0; }
        }

        /// <summary>A new Steam user with its own id.</summary>
        public static ulong AddUser(string name)
        {
            return SW.SteamWorld.AddUser(name);
        }

        /// <summary>A new user that enters the local client's current lobby; returns its id (0 when there is no lobby or it is full).</summary>
        public static ulong JoinCurrentLobby(string name)
        {
            ulong lobby = CurrentLobby;
            if (lobby == 0)
                return 0;
            ulong user = AddUser(name);
            if (SW.SteamWorld.JoinLobby(user, lobby, 0) != SW.EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                return 0;
            return user;
        }

        public static void JoinLobbyAs(ulong user, ulong lobby)
        {
            SW.SteamWorld.JoinLobby(user, lobby, 0);
        }

        /// <summary>That user leaves the lobby (FacePunchLobbyManager.ReturnToLobby's Leave in its own game).</summary>
        public static void LeaveLobbyAs(ulong user, ulong lobby)
        {
            SW.SteamWorld.LeaveLobby(user, lobby);
        }

        /// <summary>Member data in the local client's current lobby (OnLobbyMemberDataUpdated(user)).</summary>
        public static void SetMemberDataAs(ulong user, string key, string value)
        {
            SW.SteamWorld.SetMemberData(user, CurrentLobby, key, value);
        }

        /// <summary>Lobby data of the current lobby; works only if that user owns it (OnLobbyDataUpdated).</summary>
        public static void SetLobbyDataAs(ulong user, string key, string value)
        {
            SW.SteamWorld.SetLobbyData(user, CurrentLobby, key, value);
        }

        /// <summary>A chat line in the current lobby (OnChatStringRecieved(user, message)).</summary>
        public static void SendChatMessageAs(ulong user, string message)
        {
            SW.SteamWorld.SendChat(user, CurrentLobby, Encoding.UTF8.GetBytes(message ?? ""), SW.EChatEntryType.k_EChatEntryTypeChatMsg);
        }

        /// <summary>A lobby made by that user, listed by LobbyList.Refresh when public and not full; returns its id.</summary>
        public static ulong CreateLobbyAs(ulong owner, Lobby.Type type, int maxMembers)
        {
            SW.ELobbyType steamType = type == Lobby.Type.FriendsOnly ? SW.ELobbyType.k_ELobbyTypeFriendsOnly
                : type == Lobby.Type.Private ? SW.ELobbyType.k_ELobbyTypePrivate
                : type == Lobby.Type.Invisible ? SW.ELobbyType.k_ELobbyTypeInvisible
                : SW.ELobbyType.k_ELobbyTypePublic;
            return SW.SteamWorld.CreateLobby(owner, steamType, maxMembers, 0);
        }

    }
}
