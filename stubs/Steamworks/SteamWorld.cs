// Stand-in for Steamworks.NET (Steam API wrapper): the in-memory Steam of this process (users, lobbies, lobby data and chat), shared with the Facepunch.Steamworks stand-in; SteamStandIn drives the other users.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Steamworks
{
    /// <summary>
    /// Stand-in only. One local user (name from env STEAM_USER_NAME, default "Player") and the other users the host adds;
    /// lobbies kept in memory. Every change posts the callbacks the local user would get; SteamAPI.RunCallbacks delivers them.
    /// </summary>
    internal static class SteamWorld
    {
        internal const ulong UserIdBase = 76561197960265728UL;   // individual accounts: base + account id
        internal const ulong LobbyIdBase = 109775240917622784UL; // chat/lobby ids: base + n

        internal sealed class ChatEntry
        {
            public ulong user;
            public EChatEntryType type;
            public byte[] body;
        }

        internal sealed class LobbyRecord
        {
            public ulong id;
            public ulong owner;
            public ELobbyType type;
            public int maxMembers;
            public bool joinable = true;
            public readonly List<ulong> members = new List<ulong>();
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly Dictionary<ulong, Dictionary<string, string>> memberData = new Dictionary<ulong, Dictionary<string, string>>();
            public readonly List<ChatEntry> chat = new List<ChatEntry>();
        }

        internal sealed class StringFilter
        {
            public string key;
            public string value;
            public ELobbyComparison comparison;
        }

        static readonly Dictionary<ulong, string> s_Users = new Dictionary<ulong, string>();
        static readonly List<LobbyRecord> s_Lobbies = new List<LobbyRecord>();
        static ulong s_NextAccount;
        static ulong s_NextLobby;
        static ulong s_NextCall;
        static ulong s_LastEnteredByLocal;

        /// <summary>Each posted callback goes to the Steamworks.NET queue and to these (the Facepunch client).</summary>
        internal static event Action<PostedCallback> Posted;

        internal static ulong LocalUser { get; private set; }

        static SteamWorld()
        {
            UnityEngine.Engine.OnReset += Reset;
            Clear();
        }

        /// <summary>Makes sure the world exists and is hooked to Engine.OnReset (its static constructor has run).</summary>
        internal static void Touch()
        {
        }

        /// <summary>Forgets everything: users, lobbies, queued callbacks, registered Callback/CallResult objects, the Facepunch client.</summary>
        internal static void Reset()
        {
            Clear();
            CallbackDispatcher.Reset();
            SteamMatchmaking.ResetState();
            Posted = null;
            Facepunch.Steamworks.Client.OnSteamWorldReset();
        }

        // The users and lobbies only; the local user made again.
        static void Clear()
        {
            s_Users.Clear();
            s_Lobbies.Clear();
            s_NextAccount = 1;
            s_NextLobby = 1;
            s_NextCall = 1;
            s_LastEnteredByLocal = 0;

            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            LocalUser = AddUser(string.IsNullOrEmpty(name) ? "Player" : name);
        }

        internal static ulong AddUser(string name)
        {
            ulong id = UserIdBase + s_NextAccount++;
            s_Users[id] = name ?? "";
            return id;
        }

        internal static bool IsUser(ulong id)
        {
            return s_Users.ContainsKey(id);
        }

        internal static string UserName(ulong id)
        {
            string name;
            return s_Users.TryGetValue(id, out name) ? name : "[unknown]";
        }

        internal static ulong NewCall()
        {
            return s_NextCall++;
        }

        internal static LobbyRecord Find(ulong lobby)
        {
            foreach (LobbyRecord record in s_Lobbies)
                if (record.id == lobby)
                    return record;
            return null;
        }

        internal static bool IsMember(LobbyRecord record, ulong user)
        {
            return record != null && record.members.Contains(user);
        }

        /// <summary>The lobby the local user entered last and is still in, else 0.</summary>
        internal static ulong CurrentLobbyOfLocal
        {
            get
            {
                if (IsMember(Find(s_LastEnteredByLocal), LocalUser))
                    return s_LastEnteredByLocal;
                for (int i = s_Lobbies.Count - 1; i >= 0; i--)
                    if (s_Lobbies[i].members.Contains(LocalUser))
                        return s_Lobbies[i].id;
                return 0;
            }
        }

        static void Post(object data, ulong apiCall, ulong[] lobbyList = null)
        {
            PostedCallback posted = new PostedCallback { data = data, apiCall = apiCall, lobbyList = lobbyList };
            CallbackDispatcher.Enqueue(posted);
            Action<PostedCallback> handlers = Posted;
            if (handlers != null)
                handlers(posted);
        }

        // Callbacks about a lobby reach the local user only while it is a member.
        static void PostToLobby(LobbyRecord record, object data)
        {
            if (IsMember(record, LocalUser))
                Post(data, 0);
        }

        internal static ulong CreateLobby(ulong owner, ELobbyType type, int maxMembers, ulong apiCall)
        {
            if (maxMembers < 1 || maxMembers > 250 || !IsUser(owner))
            {
                if (owner == LocalUser)
                    Post(new LobbyCreated_t { m_eResult = EResult.k_EResultFail, m_ulSteamIDLobby = 0 }, apiCall);
                return 0;
            }
            LobbyRecord record = new LobbyRecord { id = LobbyIdBase + s_NextLobby++, owner = owner, type = type, maxMembers = maxMembers };
            record.members.Add(owner);
            record.memberData[owner] = new Dictionary<string, string>();
            s_Lobbies.Add(record);
            if (owner == LocalUser)
            {
                s_LastEnteredByLocal = record.id;
                Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = record.id }, apiCall);
                Post(new LobbyEnter_t { m_ulSteamIDLobby = record.id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess }, apiCall);
            }
            return record.id;
        }

        internal static EChatRoomEnterResponse JoinLobby(ulong user, ulong lobby, ulong apiCall)
        {
            LobbyRecord record = Find(lobby);
            EChatRoomEnterResponse response;
            if (record == null || !IsUser(user))
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            else if (record.members.Contains(user))
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            else if (!record.joinable)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            else if (record.members.Count >= record.maxMembers)
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            else
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                record.members.Add(user);
                record.memberData[user] = new Dictionary<string, string>();
                if (user != LocalUser)
                {
                    PostToLobby(record, new LobbyChatUpdate_t
                    {
                        m_ulSteamIDLobby = lobby,
                        m_ulSteamIDUserChanged = user,
                        m_ulSteamIDMakingChange = user,
                        m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered,
                    });
                }
            }
            if (user == LocalUser)
            {
                if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                    s_LastEnteredByLocal = lobby;
                Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby, m_EChatRoomEnterResponse = (uint)response }, apiCall);
            }
            return response;
        }

        internal static void LeaveLobby(ulong user, ulong lobby)
        {
            LobbyRecord record = Find(lobby);
            if (!IsMember(record, user))
                return;
            record.members.Remove(user);
            record.memberData.Remove(user);
            if (record.members.Count == 0)
            {
                s_Lobbies.Remove(record);
                return;
            }
            bool ownerChanged = false;
            if (record.owner == user)
            {
                record.owner = record.members[0];
                ownerChanged = true;
            }
            PostToLobby(record, new LobbyChatUpdate_t
            {
                m_ulSteamIDLobby = lobby,
                m_ulSteamIDUserChanged = user,
                m_ulSteamIDMakingChange = user,
                m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft,
            });
            if (ownerChanged)
                PostToLobby(record, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = lobby, m_bSuccess = 1 });
        }

        /// <summary>Only the owner may set lobby data. A change posts LobbyDataUpdate_t (member = the lobby); an unchanged value posts nothing.</summary>
        internal static bool SetLobbyData(ulong user, ulong lobby, string key, string value)
        {
            LobbyRecord record = Find(lobby);
            if (record == null || record.owner != user || key == null)
                return false;
            value = value ?? "";
            string old;
            if (record.data.TryGetValue(key, out old) && old == value)
                return true;
            record.data[key] = value;
            PostToLobby(record, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = lobby, m_bSuccess = 1 });
            return true;
        }

        internal static string GetLobbyData(ulong lobby, string key)
        {
            LobbyRecord record = Find(lobby);
            string value;
            if (record != null && key != null && record.data.TryGetValue(key, out value))
                return value;
            return "";
        }

        /// <summary>A member sets its own data. A change posts LobbyDataUpdate_t (member = the user).</summary>
        internal static void SetMemberData(ulong user, ulong lobby, string key, string value)
        {
            LobbyRecord record = Find(lobby);
            if (!IsMember(record, user) || key == null)
                return;
            value = value ?? "";
            Dictionary<string, string> data = record.memberData[user];
            string old;
            if (data.TryGetValue(key, out old) && old == value)
                return;
            data[key] = value;
            PostToLobby(record, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = user, m_bSuccess = 1 });
        }

        internal static string GetMemberData(ulong lobby, ulong user, string key)
        {
            LobbyRecord record = Find(lobby);
            Dictionary<string, string> data;
            string value;
            if (record != null && key != null && record.memberData.TryGetValue(user, out data) && data.TryGetValue(key, out value))
                return value;
            return "";
        }

        /// <summary>Only the owner may hand the lobby to another member.</summary>
        internal static bool SetOwner(ulong user, ulong lobby, ulong newOwner)
        {
            LobbyRecord record = Find(lobby);
            if (record == null || record.owner != user || !record.members.Contains(newOwner))
                return false;
            if (newOwner != user)
            {
                record.owner = newOwner;
                PostToLobby(record, new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = lobby, m_bSuccess = 1 });
            }
            return true;
        }

        internal static bool SendChat(ulong user, ulong lobby, byte[] body, EChatEntryType type)
        {
            LobbyRecord record = Find(lobby);
            if (!IsMember(record, user) || body == null)
                return false;
            record.chat.Add(new ChatEntry { user = user, type = type, body = body });
            PostToLobby(record, new LobbyChatMsg_t
            {
                m_ulSteamIDLobby = lobby,
                m_ulSteamIDUser = user,
                m_eChatEntryType = (byte)type,
                m_iChatID = (uint)(record.chat.Count - 1),
            });
            return true;
        }

        internal static ChatEntry GetChat(ulong lobby, int chatId)
        {
            LobbyRecord record = Find(lobby);
            if (record == null || chatId < 0 || chatId >= record.chat.Count)
                return null;
            return record.chat[chatId];
        }

        /// <summary>Public lobbies that are joinable, not full and pass the filters, in creation order; posts LobbyMatchList_t.</summary>
        internal static void RequestLobbyList(List<StringFilter> filters, int maxResults, ulong apiCall)
        {
            List<ulong> found = new List<ulong>();
            foreach (LobbyRecord record in s_Lobbies)
            {
                if (record.type != ELobbyType.k_ELobbyTypePublic || !record.joinable || record.members.Count >= record.maxMembers)
                    continue;
                if (filters != null && !filters.All(f => Passes(record, f)))
                    continue;
                found.Add(record.id);
                if (maxResults > 0 && found.Count >= maxResults)
                    break;
            }
            Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count }, apiCall, found.ToArray());
        }

        static bool Passes(LobbyRecord record, StringFilter filter)
        {
            string value;
            record.data.TryGetValue(filter.key ?? "", out value);
            value = value ?? "";
            int cmp = string.CompareOrdinal(value, filter.value ?? "");
            switch (filter.comparison)
            {
                case ELobbyComparison.k_ELobbyComparisonEqual: return cmp == 0;
                case ELobbyComparison.k_ELobbyComparisonNotEqual: return cmp != 0;
                case ELobbyComparison.k_ELobbyComparisonLessThan: return cmp < 0;
                case ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan: return cmp <= 0;
                case ELobbyComparison.k_ELobbyComparisonGreaterThan: return cmp > 0;
                case ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan: return cmp >= 0;
            }
            return true;
        }

        /// <summary>Another user invites the local user (posts GameLobbyJoinRequested_t).</summary>
        internal static void Invite(ulong from, ulong lobby)
        {
            Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby), m_steamIDFriend = new CSteamID(from) }, 0);
        }
    }

    /// <summary>
    /// Stand-in only: what the host (its `join` command) and the tests use to play the other Steam users:
    /// add users, make lobbies as them, join/leave, set data and chat as them. Their changes reach the local
    /// user as the callbacks Steam would send, delivered at the next SteamAPI.RunCallbacks().
    /// </summary>
    public static class SteamStandIn
    {
        /// <summary>The local user (SteamUser.GetSteamID()).</summary>
        public static CSteamID LocalUser { get { return new CSteamID(SteamWorld.LocalUser); } }

        /// <summary>The lobby the local user is in (the one it entered last), or CSteamID.Nil.</summary>
        public static CSteamID CurrentLobby { get { return new CSteamID(SteamWorld.CurrentLobbyOfLocal); } }

        /// <summary>A new Steam user with this persona name and its own 64-bit id.</summary>
        public static CSteamID AddUser(string name)
        {
            return new CSteamID(SteamWorld.AddUser(name));
        }

        /// <summary>A lobby owned by that user (it is its first member); Nil when maxMembers is out of range.</summary>
        public static CSteamID CreateLobbyAs(CSteamID owner, ELobbyType type, int maxMembers)
        {
            return new CSteamID(SteamWorld.CreateLobby(owner.m_SteamID, type, maxMembers, 0));
        }

        /// <summary>The user enters the lobby if it exists and has room; the local user, if a member, gets LobbyChatUpdate_t (entered).</summary>
        public static void JoinLobbyAs(CSteamID user, CSteamID lobby)
        {
            SteamWorld.JoinLobby(user.m_SteamID, lobby.m_SteamID, 0);
        }

        public static void SetLobbyMemberDataAs(CSteamID user, CSteamID lobby, string key, string value)
        {
            SteamWorld.SetMemberData(user.m_SteamID, lobby.m_SteamID, key, value);
        }

        /// <summary>Works only when the user owns the lobby, as in Steam.</summary>
        public static void SetLobbyDataAs(CSteamID user, CSteamID lobby, string key, string value)
        {
            SteamWorld.SetLobbyData(user.m_SteamID, lobby.m_SteamID, key, value);
        }

        /// <summary>A chat message (UTF-8 bytes of text, no terminator) from that member.</summary>
        public static void SendLobbyChatMsgAs(CSteamID user, CSteamID lobby, string text)
        {
            SteamWorld.SendChat(user.m_SteamID, lobby.m_SteamID, Encoding.UTF8.GetBytes(text ?? ""), EChatEntryType.k_EChatEntryTypeChatMsg);
        }

        /// <summary>Forgets every user, lobby, queued callback and registered Callback/CallResult; the local user is made again. Runs on Engine.OnReset.</summary>
        public static void Reset()
        {
            SteamWorld.Reset();
        }
    }
}
