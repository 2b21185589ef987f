// Stand-in for UnityEngine (Unity engine): Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimationClip, AnimationEvent, WrapMode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;

        internal string animationClipName;

        public AnimationEvent() { }

        /// <summary>Stand-in shorthand: an event calling <paramref name="functionName"/> at <paramref name="time"/> seconds.</summary>
        public AnimationEvent(float time, string functionName)
        {
            this.time = time;
            this.functionName = functionName;
        }
    }

    /// <summary>
    /// A blank clip: a name, a length in seconds and its events (the art is missing; the events are what the scripts need).
    /// Made with <c>new AnimationClip { name = .., length = .. }</c> or <see cref="Create"/>.
    /// </summary>
    public class AnimationClip : Object
    {
        AnimationEvent[] m_Events = new AnimationEvent[0];

        /// <summary>Seconds. Settable in the stand-in (Unity reads it from the curves).</summary>
        public float length { get; set; } = 1f;
        /// <summary>Loop makes the clip loop (in an Animator as in a legacy Animation).</summary>
        public WrapMode wrapMode { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }

        /// <summary>A copy of the events, sorted by time (as Unity returns them).</summary>
        public AnimationEvent[] events
        {
            get { return (AnimationEvent[])m_Events.Clone(); }
            set
            {
                List<AnimationEvent> list = new List<AnimationEvent>(value ?? new AnimationEvent[0]);
                list.RemoveAll(e => e == null);
                Sort(list);
                m_Events = list.ToArray();
            }
        }

        internal AnimationEvent[] sortedEvents { get { return m_Events; } }

        static void Sort(List<AnimationEvent> list)
        {
            // stable by time
            for (int i = 1; i < list.Count; i++)
            {
                AnimationEvent e = list[i];
                int j = i - 1;
                while (j >= 0 && list[j].time > e.time) { list[j + 1] = list[j]; j--; }
                list[j + 1] = e;
            }
        }

        /// <summary>Stand-in factory: a blank clip with a name, a length (seconds) and events.</summary>
        public static AnimationClip Create(string name, float length, params AnimationEvent[] events)
        {
            AnimationClip c = new AnimationClip();
            c.name = name;
            c.length = length;
            c.events = events;
            return c;
        }

    }

    /// <summary>A clip as a state of an Animator, with the parameter names whose trigger or rising bool start it.</summary>
    internal sealed class AnimatorClipEntry
    {
        internal AnimationClip clip;
        internal string[] startedBy;

        internal string state { get { return clip.name; } }

        internal bool StartedBy(string name)
        {
            if (clip.name == name) return true;
            foreach (string s in startedBy) if (s == name) return true;
            return false;
        }

        internal static AnimatorClipEntry[] Append(AnimatorClipEntry[] list, AnimationClip clip, string[] startedBy)
        {
            if (clip == null) throw new ArgumentNullException("clip");
            List<AnimatorClipEntry> l = new List<AnimatorClipEntry>(list ?? new AnimatorClipEntry[0]);
            l.RemoveAll(e => e.clip.name == clip.name);
            l.Add(new AnimatorClipEntry { clip = clip, startedBy = startedBy ?? new string[0] });
            return l.ToArray();
        }
    }

    /// <summary>
    /// Stand-in: the controller asset is missing; it carries the clips its states play (see <see cref="AddClip"/>).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal AnimatorClipEntry[] entries = new AnimatorClipEntry[0];

        /// <summary>Stand-in only: a state named like the clip, started by Play/CrossFade of that name, or by a trigger or bool named like the clip or like any of <paramref name="startedBy"/>.</summary>
        public void AddClip(AnimationClip clip, params string[] startedBy)
        {
            entries = AnimatorClipEntry.Append(entries, clip, startedBy);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        readonly float m_NormalizedTime;
        readonly float m_Length;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_Name = name ?? "";
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        /// <summary>The state's name, or its full path ("Base Layer.Name").</summary>
        public bool IsName(string name)
        {
            if (name == null || m_Name == null) return false;
            if (name == m_Name) return true;
            int dot = name.LastIndexOf('.');
            return dot >= 0 && name.Substring(dot + 1) == m_Name;
        }

        /// <summary>Loops done plus the fraction of the current one.</summary>
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
    }

    /// <summary>
    /// Parameters (bool, float, int, trigger) and, per layer, the state playing. The states are the clips given with
    /// <see cref="AddClip"/> (or held by <see cref="runtimeAnimatorController"/>): Play/CrossFade of a clip's name, a trigger
    /// named like it, or a bool named like it turning true starts it (taken up after Update, as Unity's animator does);
    /// its events then fire through SendMessage on this object once the clip's time passes theirs. A clip that does not
    /// loop returns to <see cref="defaultState"/> (if set) when it ends; a looping clip started by a bool stops when the bool turns false.
    /// </summary>
    public class Animator : Behaviour, WorldLoop.ITicked
    {
        public float speed = 1f;
        public bool applyRootMotion;

        RuntimeAnimatorController m_Controller;
        AnimatorClipEntry[] m_Clips = new AnimatorClipEntry[0];
        string m_DefaultState;

        sealed class Layer
        {
            internal string state = "";
            internal AnimatorClipEntry entry;
            internal float time;
            internal int fired;
            internal int loops;
            internal string startedBy;
        }

        struct Pending
        {
            internal bool play;      // Play/CrossFade (else a parameter)
            internal string name;
            internal int layer;
            internal float normalizedTime;
        }

        [NonSerialized] Dictionary<string, bool> m_Bools;
        [NonSerialized] HashSet<string> m_Triggers;
        [NonSerialized] Dictionary<string, float> m_Floats;
        [NonSerialized] Dictionary<string, int> m_Ints;
        [NonSerialized] List<Layer> m_Layers;
        [NonSerialized] List<Pending> m_Pending;

        public Animator()
        {
            WorldLoop.Add(WorldLoop.ticked, this);
        }

        void Init()
        {
            if (m_Bools != null) return;
            m_Bools = new Dictionary<string, bool>();
            m_Triggers = new HashSet<string>();
            m_Floats = new Dictionary<string, float>();
            m_Ints = new Dictionary<string, int>();
            m_Pending = new List<Pending>();
        }

        // ---- stand-in setup ----------------------------------------------------------------

        /// <summary>Stand-in only: a state named like the clip, started by Play/CrossFade of that name, or by a trigger or bool named like the clip or like any of <paramref name="startedBy"/>.</summary>
        public void AddClip(AnimationClip clip, params string[] startedBy)
        {
            m_Clips = AnimatorClipEntry.Append(m_Clips, clip, startedBy);
            if (m_Layers != null && m_Layers[0].entry == null && m_Layers[0].state == clip.name) m_Layers[0].entry = Lookup(clip.name, true);
        }

        /// <summary>Stand-in only: the state layer 0 starts in and returns to when a clip that does not loop ends (null: stay).</summary>
        public string defaultState
        {
            get { return m_DefaultState; }
            set
            {
                string old = m_DefaultState;
                m_DefaultState = value;
                if (m_Layers != null && m_Layers[0].state == (old ?? "")) StartState(m_Layers[0], value ?? "", 0f, null);
            }
        }

        // ---- Unity API -----------------------------------------------------------------------

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                if (ReferenceEquals(m_Controller, value)) return;
                m_Controller = value;
                // a new controller starts over from its default state with fresh parameters
                m_Layers = null;
                m_Bools = null;
            }
        }

        public bool GetBool(string name)
        {
            Init();
            bool v;
            if (m_Bools.TryGetValue(name, out v)) return v;
            return m_Triggers.Contains(name);
        }

        public void SetBool(string name, bool value)
        {
            Init();
            bool old;
            m_Bools.TryGetValue(name, out old);
            m_Bools[name] = value;
            if (value && !old) m_Pending.Add(new Pending { name = name });
        }

        public float GetFloat(string name)
        {
            Init();
            float v;
            return m_Floats.TryGetValue(name, out v) ? v : 0f;
        }

        public void SetFloat(string name, float value)
        {
            Init();
            m_Floats[name] = value;
        }

        /// <summary>Moves the value towards <paramref name="value"/> over about <paramref name="dampTime"/> seconds.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            Init();
            if (dampTime <= 0f) { m_Floats[name] = value; return; }
            float cur = GetFloat(name);
            float k = Math.Min(1f, Math.Max(0f, deltaTime / dampTime));
            m_Floats[name] = cur + (value - cur) * k;
        }

        public void SetTrigger(string name)
        {
            Init();
            m_Triggers.Add(name);
            m_Pending.Add(new Pending { name = name });
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Init();
            m_Pending.Add(new Pending { play = true, name = stateName, layer = layer < 0 ? 0 : layer, normalizedTime = normalizedTime });
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Play(stateName, -1, float.NegativeInfinity); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureLayers();
            if (layerIndex < 0 || layerIndex >= m_Layers.Count) return new AnimatorStateInfo("", 0f, 0f);
            Layer l = m_Layers[layerIndex];
            float len = Length(l);
            return new AnimatorStateInfo(l.state, len > 0f ? l.loops + l.time / len : 0f, len);
        }

        // ---- the work ----------------------------------------------------------------------

        void EnsureLayers()
        {
            if (m_Layers != null) return;
            m_Layers = new List<Layer>();
            Layer l0 = new Layer();
            m_Layers.Add(l0);
            StartState(l0, m_DefaultState ?? "", 0f, null);
        }

        void EnsureLayer(int index)
        {
            EnsureLayers();
            while (m_Layers.Count <= index) m_Layers.Add(new Layer());
        }

        AnimatorClipEntry Lookup(string name, bool byState)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int dot = name.LastIndexOf('.');
            string shortName = byState && dot >= 0 ? name.Substring(dot + 1) : name;
            if (m_Controller != null)
                foreach (AnimatorClipEntry e in m_Controller.entries)
                    if (byState ? e.state == shortName : e.StartedBy(name)) return e;
            foreach (AnimatorClipEntry e in m_Clips)
                if (byState ? e.state == shortName : e.StartedBy(name)) return e;
            return null;
        }

        static float Length(Layer l)
        {
            if (l.entry == null) return 1f;
            return l.entry.clip.length;
        }

        void StartState(Layer l, string state, float normalizedTime, string startedBy)
        {
            int dot = state.LastIndexOf('.');
            l.state = dot >= 0 ? state.Substring(dot + 1) : state;
            l.entry = Lookup(l.state, true);
            l.loops = 0;
            l.fired = 0;
            l.startedBy = startedBy;
            float len = Length(l);
            l.time = normalizedTime > 0f ? Math.Min(normalizedTime, 1f) * len : 0f;
            if (l.entry != null && l.time > 0f)
            {
                AnimationEvent[] ev = l.entry.clip.sortedEvents;
                while (l.fired < ev.Length && ev[l.fired].time < l.time) l.fired++;
            }
        }

        void WorldLoop.ITicked.Tick(float dt)
        {
            if (!enabled || !gameObject.IsLive) return;
            Advance(dt);
        }

        void Advance(float dt)
        {
            Init();
            EnsureLayers();

            // take up what was asked since the last update, in the order asked
            List<Pending> pending = new List<Pending>(m_Pending);
            m_Pending.Clear();
            foreach (Pending p in pending)
            {
                if (p.play)
                {
                    EnsureLayer(p.layer);
                    StartState(m_Layers[p.layer], p.name ?? "", p.normalizedTime, null);
                    continue;
                }
                bool isTrigger = m_Triggers.Contains(p.name);
                bool isBool = m_Bools.ContainsKey(p.name) && m_Bools[p.name];
                if (!isTrigger && !isBool) continue;
                AnimatorClipEntry e = Lookup(p.name, false);
                if (e == null) continue;
                if (isTrigger) m_Triggers.Remove(p.name);
                StartState(m_Layers[0], e.state, 0f, p.name);
            }

            // a looping state started by a bool ends when the bool turns false
            Layer l0 = m_Layers[0];
            if (l0.startedBy != null && l0.entry != null && l0.entry.clip.isLooping && m_Bools.ContainsKey(l0.startedBy) && !m_Bools[l0.startedBy])
                StartState(l0, m_DefaultState ?? "", 0f, null);

            float step = dt * speed;
            for (int i = 0; i < m_Layers.Count; i++)
            {
                if (this == null || !gameObject.IsLive) return;
                AdvanceLayer(i, m_Layers[i], step);
            }
        }

        void AdvanceLayer(int index, Layer l, float step)
        {
            if (step <= 0f) return;
            l.time += step;
            if (l.entry == null) return;
            AnimationClip clip = l.entry.clip;
            AnimationEvent[] ev = clip.sortedEvents;
            float len = clip.length;
            bool loop = clip.isLooping && len > 0f;
            for (int guard = 0; guard < 1000; guard++)
            {
                float upTo = Math.Min(l.time, Math.Max(len, 0f));
                while (l.fired < ev.Length && ev[l.fired].time <= upTo)
                {
                    AnimationEvent e = ev[l.fired++];
                    e.animationClipName = clip.name;
                    WorldLoop.SendEvent(gameObject, e);
                    // the receiver may have switched us off, or swapped the controller
                    if (this == null || !gameObject.IsLive || m_Layers == null || index >= m_Layers.Count || !ReferenceEquals(m_Layers[index], l)) return;
                    if (l.entry == null || !ReferenceEquals(l.entry.clip, clip)) return;
                }
                if (loop && l.time >= len)
                {
                    l.time -= len;
                    l.loops++;
                    l.fired = 0;
                    continue;
                }
                break;
            }
            if (!loop && l.time >= len && index == 0 && m_DefaultState != null && l.state != m_DefaultState)
                StartState(l, m_DefaultState, 0f, null);
        }
    }
}
