// Stand-in for UnityEngine (Unity engine): the per-frame work of the world components (physics step, animators, audio, particles, nav agents).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only. Keeps the world components that need a per-frame tick and hooks them to
    /// <see cref="Engine.FixedStep"/> (physics) and <see cref="Engine.AfterUpdate"/> (animators, audio, particles, agents).
    /// Components register themselves when constructed; destroyed ones are dropped as they are met.
    /// </summary>
    internal static class WorldLoop
    {
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<ITicked> ticked = new List<ITicked>();

        static bool s_Hooked;

        internal interface ITicked
        {
            void Tick(float dt);
        }

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.FixedStep += PhysicsStep.Step;
            Engine.AfterUpdate += AfterUpdate;
            Engine.OnReset += Reset;
        }

        internal static void Add<T>(List<T> list, T item) where T : class
        {
            Ensure();
            list.Add(item);
        }

        /// <summary>True while the component is not destroyed and its object is active in a scene (not a prefab asset).</summary>
        internal static bool Alive(Component c)
        {
            return c != null && !ReferenceEquals(c.gameObject, null) && c.gameObject.IsLive;
        }

        /// <summary>Drops destroyed entries; returns a snapshot of the rest.</summary>
        internal static List<T> Live<T>(List<T> list) where T : Object
        {
            list.RemoveAll(x => x == null);
            return new List<T>(list);
        }

        static void AfterUpdate(float dt)
        {
            ticked.RemoveAll(x => (x as Object) == null);
            foreach (ITicked t in ticked.ToArray())
            {
                Component c = t as Component;
                if (c == null) continue;
                try
                {
                    t.Tick(dt);
                }
                catch (Exception e)
                {
                    Engine.ReportException(e);
                }
            }
        }

        static void Reset()
        {
            colliders.Clear();
            rigidbodies.Clear();
            cameras.Clear();
            ticked.Clear();
            Physics.ResetSettings();
            PhysicsStep.Reset();
            AudioListener.volume = 1f;
            RenderSettings.ResetSettings();
        }

        /// <summary>
        /// Sends a message the way Unity's animation events do: the argument is chosen by the receiving method's parameter.
        /// </summary>
        internal static void SendEvent(GameObject go, AnimationEvent e)
        {
            if (go == null || string.IsNullOrEmpty(e.functionName)) return;
            Type paramType = null;
            bool found = false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (System.Reflection.MethodInfo m in t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != e.functionName) continue;
                        System.Reflection.ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length > 1) continue;
                        found = true;
                        if (ps.Length == 1 && paramType == null) paramType = ps[0].ParameterType;
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + (e.animationClipName ?? "") + "' has no receiver! Are you missing a component?");
                return;
            }
            object arg = null;
            if (paramType == typeof(string)) arg = e.stringParameter;
            else if (paramType == typeof(float)) arg = e.floatParameter;
            else if (paramType == typeof(int)) arg = e.intParameter;
            else if (paramType == typeof(AnimationEvent)) arg = e;
            else if (paramType != null && typeof(Object).IsAssignableFrom(paramType)) arg = e.objectReferenceParameter;
            if (arg == null) go.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
            else go.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
