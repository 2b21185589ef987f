// Stand-in for Steamworks.NET (Steam API wrapper): SteamAPI, SteamUser, SteamFriends, SteamMatchmaking over the in-memory Steam of SteamWorld.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Always succeeds here (the local user is signed in).</summary>
        public static bool Init()
        {
            SteamWorld.Touch();
            return true;
        }

        /// <summary>Delivers the queued callbacks and call results.</summary>
        public static void RunCallbacks()
        {
            CallbackDispatcher.Run();
        }

        /// <summary>Drops the callbacks not yet delivered. The lobbies stay (Steam keeps them for the other users).</summary>
        public static void Shutdown()
        {
            CallbackDispatcher.Clear();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamWorld.LocalUser);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamWorld.UserName(SteamWorld.LocalUser);
        }

        /// <summary>The name of any user the stand-in knows; "[unknown]" otherwise.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return SteamWorld.UserName(steamIDFriend.m_SteamID);
        }

        /// <summary>Prints `Steam overlay: &lt;dialog&gt;`.</summary>
        public static void ActivateGameOverlay(string pchDialog)
        {
            Console.Out.WriteLine("Steam overlay: " + pchDialog);
        }

        /// <summary>Prints `Steam overlay: invite dialog for lobby &lt;id&gt;`.</summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            Console.Out.WriteLine("Steam overlay: invite dialog for lobby " + steamIDLobby);
        }
    }

    /// <summary>Lobbies for the local user. Calls that answer later post their callback for the next SteamAPI.RunCallbacks().</summary>
    public static class SteamMatchmaking
    {
        static readonly List<SteamWorld.StringFilter> s_Filters = new List<SteamWorld.StringFilter>();
        static int s_MaxResults;
        static ulong[] s_LobbyList = new ulong[0];

        internal static void ResetState()
        {
            s_Filters.Clear();
            s_MaxResults = 0;
            s_LobbyList = new ulong[0];
        }

        internal static void SetLobbyList(ulong[] lobbies)
        {
            s_LobbyList = lobbies ?? new ulong[0];
        }

        static ulong Me { get { return SteamWorld.LocalUser; } }

        /// <summary>LobbyCreated_t (call result and callback), then LobbyEnter_t for the creator.</summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong call = SteamWorld.NewCall();
            SteamWorld.CreateLobby(Me, eLobbyType, cMaxMembers, call);
            return new SteamAPICall_t(call);
        }

        /// <summary>Lists the public lobbies with room that pass the filters added since the last request; LobbyMatchList_t.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            ulong call = SteamWorld.NewCall();
            SteamWorld.RequestLobbyList(new List<SteamWorld.StringFilter>(s_Filters), s_MaxResults, call);
            s_Filters.Clear();
            s_MaxResults = 0;
            return new SteamAPICall_t(call);
        }

        /// <summary>From the last delivered LobbyMatchList_t; Nil when out of range.</summary>
        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            if (iLobby < 0 || iLobby >= s_LobbyList.Length)
                return CSteamID.Nil;
            return new CSteamID(s_LobbyList[iLobby]);
        }

        /// <summary>LobbyEnter_t (call result and callback); the other members get LobbyChatUpdate_t (entered).</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            ulong call = SteamWorld.NewCall();
            SteamWorld.JoinLobby(Me, steamIDLobby.m_SteamID, call);
            return new SteamAPICall_t(call);
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamWorld.LeaveLobby(Me, steamIDLobby.m_SteamID);
        }

        /// <summary>0 unless the local user is in the lobby, as in Steam.</summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            SteamWorld.LobbyRecord record = SteamWorld.Find(steamIDLobby.m_SteamID);
            return SteamWorld.IsMember(record, Me) ? record.members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamWorld.LobbyRecord record = SteamWorld.Find(steamIDLobby.m_SteamID);
            if (!SteamWorld.IsMember(record, Me) || iMember < 0 || iMember >= record.members.Count)
                return CSteamID.Nil;
            return new CSteamID(record.members[iMember]);
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            SteamWorld.LobbyRecord record = SteamWorld.Find(steamIDLobby.m_SteamID);
            return record == null ? CSteamID.Nil : new CSteamID(record.owner);
        }

        /// <summary>"" when the key is not set.</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            return SteamWorld.GetLobbyData(steamIDLobby.m_SteamID, pchKey);
        }

        /// <summary>Owner only (false otherwise); a change posts LobbyDataUpdate_t to the members.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return SteamWorld.SetLobbyData(Me, steamIDLobby.m_SteamID, pchKey, pchValue);
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            return SteamWorld.GetMemberData(steamIDLobby.m_SteamID, steamIDUser.m_SteamID, pchKey);
        }

        /// <summary>The local user's own data in that lobby; a change posts LobbyDataUpdate_t to the members.</summary>
        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamWorld.SetMemberData(Me, steamIDLobby.m_SteamID, pchKey, pchValue);
        }

        /// <summary>Sends the first cubMsgBody bytes (zero-padded if the array is shorter); every member, the sender too, gets LobbyChatMsg_t.</summary>
        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            if (pvMsgBody == null || cubMsgBody < 0)
                return false;
            byte[] body = new byte[cubMsgBody];
            Array.Copy(pvMsgBody, body, Math.Min(cubMsgBody, pvMsgBody.Length));
            return SteamWorld.SendChat(Me, steamIDLobby.m_SteamID, body, EChatEntryType.k_EChatEntryTypeChatMsg);
        }

        /// <summary>Copies the message into pvData (at most cubData bytes) and returns its length; 0 for an unknown chat id.</summary>
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            SteamWorld.ChatEntry entry = SteamWorld.GetChat(steamIDLobby.m_SteamID, iChatID);
            if (entry == null)
            {
                pSteamIDUser = CSteamID.Nil;
                peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
                return 0;
            }
            pSteamIDUser = new CSteamID(entry.user);
            peChatEntryType = entry.type;
            int count = Math.Min(entry.body.Length, Math.Min(cubData, pvData == null ? 0 : pvData.Length));
            if (count > 0)
                Array.Copy(entry.body, pvData, count);
            return count;
        }

        public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
        {
            SteamWorld.LobbyRecord record = SteamWorld.Find(steamIDLobby.m_SteamID);
            return record == null ? 0 : record.maxMembers;
        }

    }
}
