// Stand-in for UnityEngine (Unity engine): Debug, Application, Cursor, CursorLockMode, Screen, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message)
        {
            if (message == null) return "Null";
            var o = message as Object;
            if (!ReferenceEquals(o, null) && o == null) return "null";
            return message.ToString();
        }

        /// <summary>
        /// Writes to standard output; the overloads that take a context drop it, where Unity uses
        /// it to point at the object in the Editor.
        /// </summary>
        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("LogWarning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Out.WriteLine("LogError: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Console.Out.WriteLine("LogError: " + Engine.DescribeException(exception)); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        /// <summary>
        /// Debug drawing and Break do nothing here; in Unity they draw in the Scene view and pause
        /// the Editor.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void Break() { }
    }

    public static class Application
    {
        /// <summary>Stand-in only: set by Quit(); the host's loop ends when it is true.</summary>
        public static bool quitRequested;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }

        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Engine.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Only prints the URL, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        internal static void Reset() { visible = true; lockState = CursorLockMode.None; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity Screen.width and Screen.height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registry = new Dictionary<string, Object>();

        /// <summary>Stand-in only: what Resources.Load(path) returns. A GameObject becomes a prefab (an asset outside the scene, see Engine.MakePrefab).</summary>
        public static void Register(string path, Object obj)
        {
            var go = obj as GameObject;
            if (!ReferenceEquals(go, null)) Engine.MakePrefab(go);
            s_Registry[path] = obj;
        }

        internal static IEnumerable<Object> Registered { get { return s_Registry.Values; } }

        public static Object Load(string path)
        {
            Object o;
            if (path != null && s_Registry.TryGetValue(path, out o) && o != null) return o;
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o = Load(path);
            return o != null && systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
    }
}
