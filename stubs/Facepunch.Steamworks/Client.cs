// Stand-in for Facepunch.Steamworks 0.7 (the old Steam wrapper): Client, Server, Friends, SteamFriend; the client shares the in-memory Steam of the Steamworks.NET stand-in.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    /// <summary>The signed-in local user. Callbacks queue up and are delivered by Update().</summary>
    public class Client : IDisposable
    {
        public static Client Instance { get; private set; }

        public bool IsValid { get; private set; }
        public string Username { get; private set; }
        public ulong SteamId { get; private set; }
        public Lobby Lobby { get; private set; }
        public LobbyList LobbyList { get; private set; }
        public Friends Friends { get; private set; }

        readonly List<global::Steamworks.PostedCallback> m_Queue = new List<global::Steamworks.PostedCallback>();

        public Client(uint appId)
        {
            SteamId = global::Steamworks.SteamWorld.LocalUser;
            Username = global::Steamworks.SteamWorld.UserName(SteamId);
            Lobby = new Lobby(this);
            LobbyList = new LobbyList(this);
            Friends = new Friends();
            global::Steamworks.SteamWorld.Posted += OnPosted;
            IsValid = true;
            Instance = this;
        }

        void OnPosted(global::Steamworks.PostedCallback posted)
        {
            if (IsValid)
                m_Queue.Add(posted);
        }

        /// <summary>Delivers what was queued before this call.</summary>
        public void Update()
        {
            if (!IsValid || m_Queue.Count == 0)
                return;
            global::Steamworks.PostedCallback[] batch = m_Queue.ToArray();
            m_Queue.Clear();
            foreach (global::Steamworks.PostedCallback posted in batch)
            {
                try
                {
                    Lobby.Handle(posted);
                    LobbyList.Handle(posted);
                }
                catch (Exception e)
                {
                    UnityEngine.Engine.ReportException(e);
                }
            }
        }

        public void Dispose()
        {
            if (!IsValid)
                return;
            IsValid = false;
            m_Queue.Clear();
            global::Steamworks.SteamWorld.Posted -= OnPosted;
            if (Instance == this)
                Instance = null;
        }

        // The Steam stand-in was reset (Engine.OnReset): this client is gone.
        internal static void OnSteamWorldReset()
        {
            if (Instance != null)
            {
                Instance.IsValid = false;
                Instance.m_Queue.Clear();
                Instance = null;
            }
        }
    }

    /// <summary>The game server side of the wrapper; the game only holds a field of this type.</summary>
    public class Server : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Friends
    {
        /// <summary>A friend invited the local user to the game, with the connect string.</summary>
        public Action<SteamFriend, string> OnInvitedToGame;
    }

    public class SteamFriend
    {
    }
}
