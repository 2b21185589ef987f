// Stand-in for Facepunch.Steamworks 0.7 (the old Steam wrapper): Lobby, the local user's current lobby, over the in-memory Steam of the Steamworks.NET stand-in.
using System;
using System.Text;
using SW = global::Steamworks;

namespace Facepunch.Steamworks
{
    public class Lobby
    {
        public enum Type
        {
            Private,
            FriendsOnly,
            Public,
            Invisible,
            Error,
        }

        /// <summary>The data of the current lobby; only the owner can set it.</summary>
        public class LobbyData
        {
            readonly Lobby m_Lobby;

            internal LobbyData(Lobby lobby)
            {
                m_Lobby = lobby;
            }

            /// <summary>"" when not set (or not in a lobby).</summary>
            public string GetData(string k)
            {
                return SW.SteamWorld.GetLobbyData(m_Lobby.CurrentLobby, k);
            }

            public bool SetData(string k, string v)
            {
                return SW.SteamWorld.SetLobbyData(m_Lobby.m_Client.SteamId, m_Lobby.CurrentLobby, k, v);
            }
        }

        readonly Client m_Client;
        readonly System.Collections.Generic.HashSet<ulong> m_Calls = new System.Collections.Generic.HashSet<ulong>();

        internal Lobby(Client client)
        {
            m_Client = client;
            CurrentLobbyData = new LobbyData(this);
        }

        /// <summary>The lobby id, 0 when not in a lobby.</summary>
        public ulong CurrentLobby { get; private set; }
        public LobbyData CurrentLobbyData { get; private set; }
        public bool IsValid { get { return CurrentLobby != 0; } }

        public Action<bool> OnLobbyCreated;
        public Action<bool> OnLobbyJoined;
        public Action OnLobbyDataUpdated;
        public Action<ulong> OnLobbyMemberDataUpdated;
        public Action<ulong> OnLobbyJoinRequested;
        public Action<ulong, string> OnChatStringRecieved;

        /// <summary>The lobby's "name" data.</summary>
        public string Name
        {
            get { return CurrentLobbyData.GetData("name"); }
            set { CurrentLobbyData.SetData("name", value); }
        }

        /// <summary>Setting it hands the lobby to that member; only the owner can (as in Steam).</summary>
        public ulong Owner
        {
            get
            {
                SW.SteamWorld.LobbyRecord record = SW.SteamWorld.Find(CurrentLobby);
                return record == null ? 0 : record.owner;
            }
            set { SW.SteamWorld.SetOwner(m_Client.SteamId, CurrentLobby, value); }
        }

        public bool IsOwner { get { return IsValid && Owner == m_Client.SteamId; } }

        /// <summary>OnLobbyCreated(true) then OnLobbyJoined(true) at the next Client.Update().</summary>
        public void Create(Type lobbyType, int maxMembers)
        {
            ulong call = SW.SteamWorld.NewCall();
            m_Calls.Add(call);
            SW.SteamWorld.CreateLobby(m_Client.SteamId, ToSteam(lobbyType), maxMembers, call);
        }

        /// <summary>OnLobbyJoined(success) at the next Client.Update().</summary>
        public void Join(ulong lobbyID)
        {
            ulong call = SW.SteamWorld.NewCall();
            m_Calls.Add(call);
            SW.SteamWorld.JoinLobby(m_Client.SteamId, lobbyID, call);
        }

        public void Leave()
        {
            if (CurrentLobby != 0)
                SW.SteamWorld.LeaveLobby(m_Client.SteamId, CurrentLobby);
            CurrentLobby = 0;
        }

        /// <summary>Every member, the sender too, gets OnChatStringRecieved.</summary>
        public bool SendChatMessage(string message)
        {
            return SW.SteamWorld.SendChat(m_Client.SteamId, CurrentLobby, Encoding.UTF8.GetBytes(message ?? ""), SW.EChatEntryType.k_EChatEntryTypeChatMsg);
        }

        public void SetMemberData(string key, string value)
        {
            SW.SteamWorld.SetMemberData(m_Client.SteamId, CurrentLobby, key, value);
        }

        public string GetMemberData(ulong steamID, string key)
        {
            return SW.SteamWorld.GetMemberData(CurrentLobby, steamID, key);
        }

        public ulong[] GetMemberIDs()
        {
            SW.SteamWorld.LobbyRecord record = SW.SteamWorld.Find(CurrentLobby);
            return SW.SteamWorld.IsMember(record, m_Client.SteamId) ? record.members.ToArray() : new ulong[0];
        }

        /// <summary>Prints what the Steam overlay would open.</summary>
        public void OpenFriendInviteOverlay()
        {
            SW.SteamFriends.ActivateGameOverlayInviteDialog(new SW.CSteamID(CurrentLobby));
        }

        static SW.ELobbyType ToSteam(Type type)
        {
            switch (type)
            {
                case Type.Private: return SW.ELobbyType.k_ELobbyTypePrivate;
                case Type.FriendsOnly: return SW.ELobbyType.k_ELobbyTypeFriendsOnly;
                case Type.Invisible: return SW.ELobbyType.k_ELobbyTypeInvisible;
                default: return SW.ELobbyType.k_ELobbyTypePublic;
            }
        }

        internal void Handle(SW.PostedCallback posted)
        {
            object data = posted.data;
            if (data is SW.LobbyCreated_t)
            {
                if (!m_Calls.Contains(posted.apiCall))
                    return;
                SW.LobbyCreated_t created = (SW.LobbyCreated_t)data;
                bool ok = created.m_eResult == SW.EResult.k_EResultOK;
                if (!ok)
                    m_Calls.Remove(posted.apiCall);
                if (ok)
                    CurrentLobby = created.m_ulSteamIDLobby;
                if (OnLobbyCreated != null)
                    OnLobbyCreated(ok);
            }
            else if (data is SW.LobbyEnter_t)
            {
                if (!m_Calls.Remove(posted.apiCall))
                    return;
                SW.LobbyEnter_t enter = (SW.LobbyEnter_t)data;
                bool ok = enter.m_EChatRoomEnterResponse == (uint)SW.EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                if (ok)
                    CurrentLobby = enter.m_ulSteamIDLobby;
                if (OnLobbyJoined != null)
                    OnLobbyJoined(ok);
            }
            else if (data is SW.LobbyDataUpdate_t)
            {
                SW.LobbyDataUpdate_t update = (SW.LobbyDataUpdate_t)data;
                if (update.m_ulSteamIDLobby != CurrentLobby || CurrentLobby == 0)
                    return;
                if (update.m_ulSteamIDMember == update.m_ulSteamIDLobby)
                {
                    if (OnLobbyDataUpdated != null)
                        OnLobbyDataUpdated();
                }
                else if (OnLobbyMemberDataUpdated != null)
                    OnLobbyMemberDataUpdated(update.m_ulSteamIDMember);
            }
            else if (data is SW.LobbyChatMsg_t)
            {
                SW.LobbyChatMsg_t msg = (SW.LobbyChatMsg_t)data;
                if (msg.m_ulSteamIDLobby != CurrentLobby || CurrentLobby == 0)
                    return;
                SW.SteamWorld.ChatEntry entry = SW.SteamWorld.GetChat(msg.m_ulSteamIDLobby, (int)msg.m_iChatID);
                if (entry != null && OnChatStringRecieved != null)
                    OnChatStringRecieved(entry.user, Encoding.UTF8.GetString(entry.body));
            }
            else if (data is SW.GameLobbyJoinRequested_t)
            {
                SW.GameLobbyJoinRequested_t request = (SW.GameLobbyJoinRequested_t)data;
                if (OnLobbyJoinRequested != null)
                    OnLobbyJoinRequested(request.m_steamIDLobby.m_SteamID);
            }
        }
    }
}
