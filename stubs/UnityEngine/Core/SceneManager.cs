// Stand-in for UnityEngine.SceneManagement (Unity engine): SceneManager, Scene, LoadSceneMode; scenes are built by methods the host registers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        readonly SceneManager.SceneData m_Data;

        internal Scene(SceneManager.SceneData data) { m_Data = data; }

        public int handle { get { return m_Data == null ? 0 : m_Data.handle; } }
        public string name { get { return m_Data == null ? null : m_Data.name; } }
        /// <summary>
        /// Here path gives the scene's name. Unity gives the scene's asset path, ending in .unity.
        /// </summary>
        public string path { get { return m_Data == null ? "" : m_Data.name; } }
        public int buildIndex { get { return m_Data == null ? -1 : m_Data.buildIndex; } }
        public bool IsValid() { return m_Data != null; }

        public static bool operator ==(Scene a, Scene b) { return a.m_Data == b.m_Data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Data != b.m_Data; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Data == m_Data; }
        public override int GetHashCode() { return handle; }
        public override string ToString() { return name ?? ""; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded = true;
        }

        sealed class Registered
        {
            public int buildIndex;
            public string name;
            public Action build;
        }

        static readonly List<Registered> s_Registered = new List<Registered>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static int s_NextHandle = 1;
        static SceneData s_Active;
        static SceneData s_Loading;
        static SceneData s_DontDestroy;
        static Registered s_Pending;
        static LoadSceneMode s_PendingMode;
        static AsyncOperation s_PendingOp;
        internal static bool s_InLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { ResetScenes(); }

        /// <summary>Stand-in only: the scene with this build index and name is made by calling build.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_Registered.RemoveAll(r => r.buildIndex == buildIndex);
            s_Registered.Add(new Registered { buildIndex = buildIndex, name = name, build = build });
        }

        internal static SceneData DontDestroyScene { get { return s_DontDestroy; } }

        // the scene a new GameObject joins: the one being built, else the active one
        internal static SceneData SceneForNewObjects { get { return s_Loading ?? s_Active; } }

        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_Pending = null;
            s_PendingOp = null;
            s_Loading = null;
            s_InLoad = false;
            s_DontDestroy = new SceneData { handle = -1, name = "DontDestroyOnLoad", buildIndex = -1 };
            s_Active = new SceneData { handle = s_NextHandle++, name = "Untitled", buildIndex = -1 };
            s_Loaded.Add(s_Active);
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_Loaded) if (d.name == name) return new Scene(d);
            return default(Scene);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData d in s_Loaded) if (d.buildIndex == buildIndex) return new Scene(d);
            return default(Scene);
        }

        static Registered Lookup(int buildIndex)
        {
            foreach (Registered r in s_Registered) if (r.buildIndex == buildIndex) return r;
            Debug.LogError("Scene with build index: " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
            return null;
        }

        static Registered Lookup(string name)
        {
            foreach (Registered r in s_Registered)
                if (r.name == name || (name != null && name.EndsWith("/" + r.name + ".unity"))) return r;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }

        public static void LoadScene(int sceneBuildIndex) { Request(Lookup(sceneBuildIndex), LoadSceneMode.Single, null); }
        public static void LoadScene(string sceneName) { Request(Lookup(sceneName), LoadSceneMode.Single, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Request(Lookup(sceneBuildIndex), mode, null); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(Lookup(sceneName), mode, null); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        /// <summary>
        /// The returned operation completes either before this returns or at the end of the current
        /// frame, so the load never spreads over several frames as it does in Unity.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation { m_Done = false };
            Request(Lookup(sceneBuildIndex), mode, op);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { m_Done = false };
            Request(Lookup(sceneName), mode, op);
            return op;
        }

        static void Request(Registered r, LoadSceneMode mode, AsyncOperation op)
        {
            if (r == null) { if (op != null) op.Complete(); return; }
            // Outside a frame and outside another load, the scene is built during this call.
            // Unity's LoadScene always finishes on the next frame.
            if (Engine.InFrame || s_InLoad)
            {
                if (s_PendingOp != null && s_PendingOp != op) s_PendingOp.Complete();
                s_Pending = r; s_PendingMode = mode; s_PendingOp = op;
                return;
            }
            Load(r, mode);
            if (op != null) op.Complete();
        }

        // Engine calls this at the end of a frame
        internal static void RunPendingLoad()
        {
            if (s_Pending == null) return;
            Registered r = s_Pending; LoadSceneMode mode = s_PendingMode; AsyncOperation op = s_PendingOp;
            s_Pending = null; s_PendingOp = null;
            Load(r, mode);
            if (op != null) op.Complete();
        }

        static void Load(Registered r, LoadSceneMode mode)
        {
            bool outer = !s_InLoad;
            s_InLoad = true;
            try { LoadInner(r, mode); }
            finally { if (outer) s_InLoad = false; }
            if (outer && !Engine.InFrame) RunPendingLoad();
        }

        static void LoadInner(Registered r, LoadSceneMode mode)
        {
            SceneData old = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.s_GameObjects.ToArray())
                    if (!go.m_Destroyed && go.transform.parent == null && go.m_Scene != s_DontDestroy && !go.IsPrefabAsset)
                        Engine.DestroyNow(go);
                foreach (SceneData d in s_Loaded.ToArray())
                {
                    d.loaded = false;
                    s_Loaded.Remove(d);
                    if (sceneUnloaded != null) sceneUnloaded(new Scene(d));
                }
            }
            var data = new SceneData { handle = s_NextHandle++, name = r.name, buildIndex = r.buildIndex };
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single) s_Active = data;

            SceneData prevLoading = s_Loading;
            s_Loading = data;
            Engine.BeginDeferred();
            try { r.build(); }
            finally
            {
                s_Loading = prevLoading;
                Engine.EndDeferred();
            }
            Time.s_LevelLoadTime = Time.s_Time;
            if (mode == LoadSceneMode.Single && activeSceneChanged != null) activeSceneChanged(new Scene(old), new Scene(data));
            if (sceneLoaded != null) sceneLoaded(new Scene(data), mode);
            Engine.FlushDestroysOutsideFrame();
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = null;
            foreach (SceneData s in s_Loaded) if (s.handle == scene.handle) d = s;
            if (d == null) return null;
            foreach (GameObject go in Engine.s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && go.m_Scene == d && !go.IsPrefabAsset)
                    Engine.DestroyNow(go);
            d.loaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d)
            {
                // Here the last loaded scene can be unloaded, which leaves a new empty Untitled
                // scene active. Unity refuses to unload the last loaded scene.
                if (s_Loaded.Count == 0) s_Loaded.Add(new SceneData { handle = s_NextHandle++, name = "Untitled", buildIndex = -1 });
                s_Active = s_Loaded[0];
            }
            if (sceneUnloaded != null) sceneUnloaded(new Scene(d));
            // The scene's root objects are destroyed and sceneUnloaded is raised during this call,
            // whereas Unity unloads over later frames.
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
    }
}
