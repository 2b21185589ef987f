// Stand-in for UnityEngine (Unity engine): the player loop (stand-in only: Engine drives frames, messages, Invoke, Destroy; Unity has no such class).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Stand-in only: Unity's player loop, run by the host and the tests.</summary>
    public static class Engine
    {
        internal enum Phase { Outside, Fixed, Update, EndOfFrame }

        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static Phase s_Phase = Phase.Outside;
        internal static double s_TimeD, s_UnscaledD, s_FixedD;
        static bool s_InFrame;
        static int s_DeferDepth;

        /// <summary>Physics integrates and fires trigger/collision messages here, once per fixed step (argument: fixedDeltaTime).</summary>
        public static event Action<float> FixedStep;
        /// <summary>After every Update of the frame (argument: Time.deltaTime).</summary>
        public static event Action<float> AfterUpdate;
        /// <summary>Raised by Reset(), after everything is cleared.</summary>
        public static event Action OnReset;
        /// <summary>An exception thrown by a script's message, Invoke or coroutine (it is also logged, and the loop goes on, as in Unity).</summary>
        public static event Action<Exception> ScriptException;

        /// <summary>True while a frame runs.</summary>
        public static bool InFrame { get { return s_InFrame; } }

        /// <summary>Runs n frames of 0.02 s each (unscaled).</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                if (Application.quitRequested) return;
                Frame();
            }
        }

        /// <summary>Runs the frames that make s seconds of unscaled time.</summary>
        public static void RunSeconds(float s)
        {
            RunFrames((int)Math.Ceiling(s / Time.FrameLength - 1E-4));
        }

        /// <summary>Destroys every object (no messages; prefabs too, but those registered in Resources), clears invokes, coroutines,
        /// pending destroys and loads, scenes, Time, Input, Cursor and Application.quitRequested, reseeds Random, then raises OnReset.
        /// Registered scenes and Resources stay, as do the subscribers of Engine's events; SceneManager's events are emptied.</summary>
        public static void Reset()
        {
            var kept = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
            foreach (Object o in Resources.Registered)
            {
                var rg = o as GameObject;
                if (!ReferenceEquals(rg, null)) kept.Add(rg.transform.root.gameObject);
            }
            foreach (GameObject go in s_GameObjects)
            {
                if (kept.Contains(go.transform.root.gameObject)) continue;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    var mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null)) mb.m_Live = false;
                }
                go.m_Destroyed = true;
            }
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Destroyed && go.transform.m_Parent != null && !go.transform.m_Parent.m_GameObject.m_Destroyed)
                    go.transform.m_Parent.m_Children.Remove(go.transform);
            }
            Compact();
            s_Invokes.Clear();
            Coroutine.Clear();
            s_PendingDestroys.Clear();
            s_DeferDepth = 0;
            s_InFrame = false;
            s_Phase = Phase.Outside;
            s_TimeD = s_UnscaledD = s_FixedD = 0;
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            Application.quitRequested = false;
            Random.InitState(12345);
            SceneManager.ResetScenes();
            var r = OnReset;
            if (r != null) r();
        }

        /// <summary>Makes go (a root) a prefab asset: outside every scene, no messages, not found by Find*; Instantiate makes live copies.
        /// Build its children by parenting them to it before adding their components.</summary>
        public static void MakePrefab(GameObject go)
        {
            if (go.transform.m_Parent != null) go.transform.SetParent(null, false);
            go.m_IsPrefabRoot = true;
            RefreshTree(go);
        }

        /// <summary>A new, empty prefab asset (see MakePrefab).</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsPrefabRoot = true;
            return go;
        }

        // ---------------- the frame ----------------

        static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.RunFrames called inside a frame");
            s_InFrame = true;
            try
            {
                Time.s_FrameCount++;
                double dt = Time.FrameLength * (double)Time.timeScale;
                s_UnscaledD += Time.FrameLength;
                s_TimeD += dt;
                Time.s_UnscaledTime = (float)s_UnscaledD;
                Time.s_Time = (float)s_TimeD;
                Time.s_DeltaTime = (float)dt;

                s_Phase = Phase.Update;
                Input.BeginFrame();
                RunStarts();

                s_Phase = Phase.Fixed;
                int steps = 0;
                float fdt = Time.fixedDeltaTime;
                while (fdt > 0f && s_FixedD + fdt <= s_TimeD + 1E-7)
                {
                    // At most 10 fixed steps run per frame; past that, fixed time jumps to game
                    // time and the rest are dropped. For example, at timeScale 20 a frame adds 0.4
                    // s, which needs 20 steps of 0.02, but only 10 run. Unity bounds catch-up by
                    // Time.maximumDeltaTime rather than by a step count.
                    if (++steps > 10) { s_FixedD = s_TimeD; break; }
                    s_FixedD += fdt;
                    Time.s_FixedTime = (float)s_FixedD;
                    Time.s_InFixedStep = true;
                    try
                    {
                        Broadcast("FixedUpdate");
                        Raise(FixedStep, fdt);
                        Coroutine.RunPhase(Phase.Fixed);
                    }
                    finally { Time.s_InFixedStep = false; }
                }

                s_Phase = Phase.Update;
                RunInvokes();
                RunStarts();
                Broadcast("Update");
                Raise(AfterUpdate, Time.s_DeltaTime);
                Coroutine.RunPhase(Phase.Update);
                Broadcast("LateUpdate");

                s_Phase = Phase.EndOfFrame;
                Coroutine.RunPhase(Phase.EndOfFrame);
                FlushDestroys();
                Compact();
            }
            finally
            {
                s_InFrame = false;
                s_Phase = Phase.Outside;
            }
            SceneManager.RunPendingLoad();
        }

        static void Raise(Action<float> e, float dt)
        {
            if (e == null) return;
            try { e(dt); }
            catch (Exception ex) { ReportException(ex); }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Live || mb.m_Started) continue;
                mb.m_Started = true;
                CallMessage(mb, "Start", null, false);
            }
        }

        static void Broadcast(string message)
        {
            // FixedUpdate, Update and LateUpdate reach behaviours in the order their components
            // were added. Unity's Script Execution Order settings are not applied here.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Live || !mb.m_Started) continue;
                CallMessage(mb, message, null, false);
            }
        }

        /// <summary>Sends a message (no argument) to every MonoBehaviour on an active scene object.</summary>
        internal static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.m_GameObject.IsLive) CallMessage(mb, message, null, false);
        }

        static void Compact()
        {
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        // ---------------- messages ----------------

        sealed class Target
        {
            public MethodInfo method;
            public Type param;        // null: no parameter
        }

        static readonly Dictionary<Type, Dictionary<string, Target[]>> s_MethodCache = new Dictionary<Type, Dictionary<string, Target[]>>();

        static Target[] Candidates(Type type, string name)
        {
            Dictionary<string, Target[]> byName;
            if (!s_MethodCache.TryGetValue(type, out byName)) { byName = new Dictionary<string, Target[]>(); s_MethodCache[type] = byName; }
            Target[] r;
            if (byName.TryGetValue(name, out r)) return r;
            var list = new List<Target>();
            var seen = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length > 1 || (ps.Length == 1 && ps[0].ParameterType.IsByRef)) continue;
                    MethodInfo bd = m.GetBaseDefinition();
                    bool overridden = false;
                    foreach (MethodInfo s in seen) if (s == bd) { overridden = true; break; }
                    if (overridden) continue;
                    seen.Add(bd);
                    list.Add(new Target { method = m, param = ps.Length == 1 ? ps[0].ParameterType : null });
                }
            }
            r = list.ToArray();
            byName[name] = r;
            return r;
        }

        static Target Pick(Type type, string name, bool hasValue, object value)
        {
            Target[] cands = Candidates(type, name);
            if (cands.Length == 0) return null;
            if (hasValue)
            {
                foreach (Target m in cands)
                    if (m.param != null && (value == null ? !m.param.IsValueType : m.param.IsInstanceOfType(value))) return m;
                foreach (Target m in cands) if (m.param == null) return m;
                return null;
            }
            foreach (Target m in cands) if (m.param == null) return m;
            return cands[0];
        }

        /// <summary>The method a message or Invoke of this name calls on the type (private and inherited ones too), or null.</summary>
        internal static MethodInfo FindMethod(Type type, string name, bool hasValue, object value)
        {
            Target t = Pick(type, name, hasValue, value);
            return t == null ? null : t.method;
        }

        /// <summary>Calls the message on mb if its type has it; an IEnumerator result is started as a coroutine. True when found.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            Target t = Pick(mb.GetType(), name, hasValue, value);
            if (t == null) return false;
            Invoke(mb, t.method, t.param, value);
            return true;
        }

        static readonly object[] s_NoArgs = new object[0];

        static void Invoke(MonoBehaviour mb, MethodInfo m, Type param, object value)
        {
            object[] args = s_NoArgs;
            if (param != null) args = new[] { value == null && param.IsValueType ? Activator.CreateInstance(param) : value };
            object result;
            try { result = m.Invoke(mb, args); }
            catch (TargetInvocationException ex) { ReportException(ex.InnerException ?? ex); return; }
            var e = result as IEnumerator;
            if (e != null && !mb.m_Destroyed && mb.m_GameObject.IsLive) Coroutine.Start(mb, e, m.Name);
        }

        internal static void ReportException(Exception e)
        {
            // Script exceptions are written straight to standard output and raised on
            // ScriptException; this path does not call Debug. Unity reports them to its log as
            // LogType.Exception, where Application.logMessageReceived sees them.
            Console.Out.WriteLine("LogError: " + DescribeException(e));
            var h = ScriptException;
            if (h != null) h(e);
        }

        internal static string DescribeException(Exception e)
        {
            string where = "";
            if (e.StackTrace != null)
            {
                foreach (string line in e.StackTrace.Split('\n'))
                {
                    string l = line.Trim();
                    if (l.Length == 0) continue;
                    where = " (" + l + ")";
                    break;
                }
            }
            return e.GetType().Name + ": " + e.Message + where;
        }

        // ---------------- lifecycle ----------------

        internal static bool Deferred { get { return s_DeferDepth > 0; } }

        internal static void BeginDeferred() { s_DeferDepth++; }

        /// <summary>Ends a deferred build: Awake and OnEnable for the active objects, in creation order.</summary>
        internal static void EndDeferred()
        {
            if (--s_DeferDepth > 0) return;
            foreach (GameObject go in s_GameObjects.ToArray()) RefreshObject(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null)) return;
            s_Behaviours.Add(mb);
            if (!Deferred) RefreshBehaviour(mb);
        }

        internal static void RefreshBehaviour(Behaviour b)
        {
            var mb = b as MonoBehaviour;
            if (ReferenceEquals(mb, null) || Deferred) return;
            RefreshOne(mb);
        }

        static void RefreshOne(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            GameObject go = mb.m_GameObject;
            if (go.IsLive)
            {
                if (!mb.m_Awoken)
                {
                    mb.m_Awoken = true;
                    CallMessage(mb, "Awake", null, false);
                    if (mb.m_Destroyed || !go.IsLive) return;
                }
                if (mb.m_Enabled && !mb.m_Live)
                {
                    mb.m_Live = true;
                    CallMessage(mb, "OnEnable", null, false);
                }
                else if (!mb.m_Enabled && mb.m_Live)
                {
                    mb.m_Live = false;
                    CallMessage(mb, "OnDisable", null, false);
                }
            }
            else if (mb.m_Live)
            {
                mb.m_Live = false;
                CallMessage(mb, "OnDisable", null, false);
            }
        }

        static void RefreshObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (!ReferenceEquals(mb, null)) RefreshOne(mb);
            }
            if (!go.IsLive) Coroutine.StopAllOn(go);
        }

        /// <summary>After an active-state change: Awake/OnEnable/OnDisable for the object and its children, as their state now asks.</summary>
        internal static void RefreshTree(GameObject root)
        {
            if (Deferred) return;
            foreach (GameObject go in Tree(root)) RefreshObject(go);
        }

        static List<GameObject> Tree(GameObject root)
        {
            var list = new List<GameObject>();
            AddTree(root.transform, list);
            return list;
        }

        static void AddTree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children) AddTree(c, list);
        }

        internal static void OnParentChanged(Transform t)
        {
            RefreshTree(t.m_GameObject);
            if (Deferred) return;
            foreach (GameObject go in Tree(t.m_GameObject))
            {
                if (!go.IsLive) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && !mb.m_Destroyed) CallMessage(mb, "OnTransformParentChanged", null, false);
                }
            }
        }

        internal static IEnumerable<object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || go.IsPrefabAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------------- Invoke ----------------

        sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string name;
            public MethodInfo method;
            public double due;
            public double repeat;
            public bool dead;
            public long order;
        }

        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static long s_InvokeOrder;

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, false, null);
            if (m == null || m.GetParameters().Length != 0)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { target = mb, name = name, method = m, due = s_TimeD + Math.Max(0f, time), repeat = repeat, order = s_InvokeOrder++ });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.target, mb) && (name == null || e.name == name)) e.dead = true;
            s_Invokes.RemoveAll(e => e.dead);
        }

        internal static bool IsInvoking(MonoBehaviour mb, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.dead && ReferenceEquals(e.target, mb) && (name == null || e.name == name)) return true;
            return false;
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            var due = new List<InvokeEntry>();
            foreach (InvokeEntry e in s_Invokes) if (!e.dead && e.due <= s_TimeD + 1E-6) due.Add(e);
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (InvokeEntry e in due)
            {
                int guard = 0;
                while (!e.dead && e.due <= s_TimeD + 1E-6 && guard++ < 100)
                {
                    if (e.target.m_Destroyed) { e.dead = true; break; }
                    if (e.repeat > 0) e.due += e.repeat;
                    else if (e.repeat == 0) e.due = s_TimeD + 1E-5;
                    else e.dead = true;
                    // as Unity: called on a disabled behaviour and on an inactive GameObject too (only destroying it cancels)
                    if (!e.target.m_GameObject.m_Destroyed && !e.target.m_GameObject.IsPrefabAsset) Invoke(e.target, e.method, null, null);
                    if (e.repeat == 0) break;
                }
            }
            s_Invokes.RemoveAll(e => e.dead || e.target.m_Destroyed);
        }

        // ---------------- Destroy ----------------

        sealed class PendingDestroy
        {
            public Object obj;
            public double due;
        }

        static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroys.Add(new PendingDestroy { obj = obj, due = s_TimeD + Math.Max(0f, t) });
        }

        static void FlushDestroys()
        {
            if (s_PendingDestroys.Count == 0) return;
            var now = new List<PendingDestroy>();
            foreach (PendingDestroy p in s_PendingDestroys) if (p.due <= s_TimeD + 1E-6) now.Add(p);
            foreach (PendingDestroy p in now)
            {
                s_PendingDestroys.Remove(p);
                if (!p.obj.m_Destroyed) DestroyNow(p.obj);
            }
        }

        internal static void FlushDestroysOutsideFrame()
        {
            if (!s_InFrame) { FlushDestroys(); Compact(); }
        }

        static readonly HashSet<Object> s_Destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || s_Destroying.Contains(obj)) return;
            s_Destroying.Add(obj);
            try { DestroyNowInner(obj); }
            finally { s_Destroying.Remove(obj); }
        }

        static void DestroyNowInner(Object obj)
        {
            var go = obj as GameObject;
            if (!ReferenceEquals(go, null)) { DestroyGameObject(go); return; }
            var tr = obj as Transform;
            if (!ReferenceEquals(tr, null))
            {
                Debug.LogError("Can't destroy Transform component of '" + tr.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                return;
            }
            var c = obj as Component;
            if (!ReferenceEquals(c, null)) { DestroyComponent(c); return; }
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = Tree(root);
            foreach (GameObject go in tree) s_Destroying.Add(go);
            try { DestroyTree(root, tree); }
            finally { foreach (GameObject go in tree) s_Destroying.Remove(go); }
        }

        static void DestroyTree(GameObject root, List<GameObject> tree)
        {
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.m_Live && !mb.m_Destroyed)
                    {
                        mb.m_Live = false;
                        CallMessage(mb, "OnDisable", null, false);
                    }
                }
            foreach (GameObject go in tree)
                foreach (Component c in go.m_Components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (!ReferenceEquals(mb, null) && mb.m_Awoken && !mb.m_Destroyed)
                        CallMessage(mb, "OnDestroy", null, false);
                }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components) MarkDestroyed(c);
                go.m_Destroyed = true;
            }
            Transform rt = root.transform;
            if (rt.m_Parent != null) { rt.m_Parent.m_Children.Remove(rt); rt.m_Parent = null; }
        }

        static void DestroyComponent(Component c)
        {
            var mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
            {
                if (mb.m_Live) { mb.m_Live = false; CallMessage(mb, "OnDisable", null, false); }
                if (mb.m_Awoken && !mb.m_Destroyed) CallMessage(mb, "OnDestroy", null, false);
            }
            MarkDestroyed(c);
            c.m_GameObject.m_Components.Remove(c);
        }

        static void MarkDestroyed(Component c)
        {
            if (c.m_Destroyed) return;
            c.m_Destroyed = true;
            var mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null)) return;
            mb.m_Live = false;
            Coroutine.StopAll(mb);
            foreach (InvokeEntry e in s_Invokes) if (ReferenceEquals(e.target, mb)) e.dead = true;
        }
    }
}
