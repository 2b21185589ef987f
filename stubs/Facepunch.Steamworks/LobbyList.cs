// Stand-in for Facepunch.Steamworks 0.7 (the old Steam wrapper): LobbyList (find public lobbies), over the in-memory Steam of the Steamworks.NET stand-in.
using System;
using System.Collections.Generic;
using SW = global::Steamworks;

namespace Facepunch.Steamworks
{
    public class LobbyList
    {
        /// <summary>What Refresh asks for: string equality filters and a result count.</summary>
        public class Filter
        {
            public Dictionary<string, string> StringFilters = new Dictionary<string, string>();
            public int? MaxResults;
        }

        /// <summary>One lobby found, as it was when the list arrived.</summary>
        public class Lobby
        {
            public ulong LobbyID { get; private set; }
            public string Name { get; private set; }
            public ulong Owner { get; private set; }
            public int MemberLimit { get; private set; }
            public int NumMembers { get; private set; }

            readonly Dictionary<string, string> m_Data;

            internal Lobby(SW.SteamWorld.LobbyRecord record)
            {
                LobbyID = record.id;
                Owner = record.owner;
                MemberLimit = record.maxMembers;
                NumMembers = record.members.Count;
                m_Data = new Dictionary<string, string>(record.data);
                Name = GetData("name");
            }

            internal string GetData(string k)
            {
                string value;
                return k != null && m_Data.TryGetValue(k, out value) ? value : "";
            }
        }

        ulong m_Call;

        /// <summary>
        /// The client argument is not kept in this stub, unlike Facepunch.Steamworks, whose lobby
        /// list makes its Steam queries through the client it is given.
        /// </summary>
        internal LobbyList(Client client)
        {
            Lobbies = new List<Lobby>();
        }

        public List<Lobby> Lobbies { get; private set; }
        public bool Finished { get; private set; }
        public Action OnLobbiesUpdated;

        /// <summary>Clears Lobbies; at the next Client.Update() they hold the public lobbies with room, then OnLobbiesUpdated.</summary>
        public void Refresh(Filter filter = null)
        {
            Lobbies.Clear();
            Finished = false;
            List<SW.SteamWorld.StringFilter> filters = new List<SW.SteamWorld.StringFilter>();
            if (filter != null && filter.StringFilters != null)
                foreach (KeyValuePair<string, string> pair in filter.StringFilters)
                    filters.Add(new SW.SteamWorld.StringFilter { key = pair.Key, value = pair.Value, comparison = SW.ELobbyComparison.k_ELobbyComparisonEqual });
            m_Call = SW.SteamWorld.NewCall();
            SW.SteamWorld.RequestLobbyList(filters, filter != null && filter.MaxResults.HasValue ? filter.MaxResults.Value : 0, m_Call);
        }

        internal void Handle(SW.PostedCallback posted)
        {
            if (!(posted.data is SW.LobbyMatchList_t) || posted.apiCall != m_Call || m_Call == 0)
                return;
            m_Call = 0;
            Lobbies.Clear();
            foreach (ulong id in posted.lobbyList)
            {
                SW.SteamWorld.LobbyRecord record = SW.SteamWorld.Find(id);
                if (record != null)
                    Lobbies.Add(new Lobby(record));
            }
            Finished = true;
            if (OnLobbiesUpdated != null)
                OnLobbiesUpdated();
        }
    }
}
