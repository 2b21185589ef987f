// Stand-in for Steamworks.NET (Steam API wrapper): Callback<T>, CallResult<T> and the lobby callback structs; queued, delivered by SteamAPI.RunCallbacks().
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        /// <summary>An EChatRoomEnterResponse; 1 = success.</summary>
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        /// <summary>The member whose data changed, or the lobby itself for lobby data.</summary>
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
        public ulong m_ulSteamIDMakingChange;
        /// <summary>EChatMemberStateChange flags.</summary>
        public uint m_rgfChatMemberStateChange;
    }

    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        /// <summary>An EChatEntryType.</summary>
        public byte m_eChatEntryType;
        /// <summary>Index for SteamMatchmaking.GetLobbyChatEntry.</summary>
        public uint m_iChatID;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
        public CSteamID m_steamIDFriend;
    }

    /// <summary>A broadcast callback: every registered Callback&lt;T&gt; gets each T posted.</summary>
    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate m_Func;
        private bool m_bRegistered;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        /// <summary>
        /// The bGameServer argument is ignored in this stub, which always registers the same way;
        /// Steamworks.NET uses it to register the callback for the game server instead of the
        /// client.
        /// </summary>
        public Callback(DispatchDelegate func, bool bGameServer = false)
        {
            Register(func);
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null)
                throw new ArgumentNullException("func");
            m_Func = func;
            SteamWorld.Touch();
            if (!m_bRegistered)
            {
                CallbackDispatcher.callbacks.Add(this);
                m_bRegistered = true;
            }
        }

        public void Unregister()
        {
            CallbackDispatcher.callbacks.Remove(this);
            m_bRegistered = false;
        }

        public void Dispose()
        {
            Unregister();
        }

        internal void Dispatch(T param)
        {
            if (m_bRegistered && m_Func != null)
                m_Func(param);
        }
    }

    /// <summary>The answer to one asynchronous call: Set(handle) waits for the T posted for that handle, once.</summary>
    public sealed class CallResult<T> : IDisposable where T : struct
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public SteamAPICall_t Handle { get { return m_hAPICall; } }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        public CallResult(APIDispatchDelegate func = null)
        {
            m_Func = func;
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            if (m_Func == null)
                throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or in Set()");
            m_hAPICall = hAPICall;
            SteamWorld.Touch();
            if (!CallbackDispatcher.callResults.Contains(this))
                CallbackDispatcher.callResults.Add(this);
        }

        public bool IsActive()
        {
            return m_hAPICall != SteamAPICall_t.Invalid;
        }

        public void Cancel()
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            CallbackDispatcher.callResults.Remove(this);
        }

        public void Dispose()
        {
            Cancel();
        }

        internal bool Waits(ulong apiCall)
        {
            return apiCall != 0 && m_hAPICall.m_SteamAPICall == apiCall;
        }

        internal void Dispatch(T param)
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            CallbackDispatcher.callResults.Remove(this);
            // bIOFailure is always false in this stub, so a handler never sees a failed call;
            // Steamworks.NET passes true when the call failed with an I/O failure.
            if (m_Func != null)
                m_Func(param, false);
        }
    }

    /// <summary>Stand-in only: one posted callback (a struct above), with the call handle it answers (0 for none).</summary>
    internal sealed class PostedCallback
    {
        public object data;
        public ulong apiCall;
        /// <summary>For LobbyMatchList_t: the lobbies found.</summary>
        public ulong[] lobbyList;
    }

    /// <summary>Stand-in only: the queue of posted callbacks and the registered Callback/CallResult objects.</summary>
    internal static class CallbackDispatcher
    {
        internal static readonly List<object> callbacks = new List<object>();
        internal static readonly List<object> callResults = new List<object>();
        static readonly List<PostedCallback> s_Queue = new List<PostedCallback>();

        internal static void Enqueue(PostedCallback posted)
        {
            s_Queue.Add(posted);
        }

        internal static int Pending { get { return s_Queue.Count; } }

        internal static void Clear()
        {
            s_Queue.Clear();
        }

        internal static void Reset()
        {
            s_Queue.Clear();
            callbacks.Clear();
            callResults.Clear();
        }

        /// <summary>Delivers what was queued before this call; callbacks posted by the handlers wait for the next run.</summary>
        internal static void Run()
        {
            if (s_Queue.Count == 0)
                return;
            PostedCallback[] batch = s_Queue.ToArray();
            s_Queue.Clear();
            foreach (PostedCallback posted in batch)
            {
                if (posted.data is LobbyMatchList_t)
                    SteamMatchmaking.SetLobbyList(posted.lobbyList);

                if (posted.data is LobbyCreated_t) Deliver((LobbyCreated_t)posted.data, posted.apiCall);
                else if (posted.data is LobbyEnter_t) Deliver((LobbyEnter_t)posted.data, posted.apiCall);
                else if (posted.data is LobbyDataUpdate_t) Deliver((LobbyDataUpdate_t)posted.data, posted.apiCall);
                else if (posted.data is LobbyChatUpdate_t) Deliver((LobbyChatUpdate_t)posted.data, posted.apiCall);
                else if (posted.data is LobbyChatMsg_t) Deliver((LobbyChatMsg_t)posted.data, posted.apiCall);
                else if (posted.data is LobbyMatchList_t) Deliver((LobbyMatchList_t)posted.data, posted.apiCall);
                else if (posted.data is GameLobbyJoinRequested_t) Deliver((GameLobbyJoinRequested_t)posted.data, posted.apiCall);
            }
        }

        static void Deliver<T>(T data, ulong apiCall) where T : struct
        {
            foreach (object o in callResults.ToArray())
            {
                CallResult<T> result = o as CallResult<T>;
                if (result != null && result.Waits(apiCall))
                    Guard(() => result.Dispatch(data));
            }
            foreach (object o in callbacks.ToArray())
            {
                Callback<T> callback = o as Callback<T>;
                if (callback != null)
                    Guard(() => callback.Dispatch(data));
            }
        }

        // As in Unity, an exception in one handler is logged and the other callbacks still run.
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                UnityEngine.Engine.ReportException(e);
            }
        }
    }
}
