// Stand-in for UnityEngine (Unity engine): Animation (legacy), AnimationState.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One clip of a legacy Animation: its time, speed and wrap mode.</summary>
    public class AnimationState
    {
        internal int fired;

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }
    }

    /// <summary>
    /// Legacy animation: the clips added (<see cref="AddClip(AnimationClip, string)"/>, or <see cref="clip"/>) play by name
    /// for their length, measured in game time; their events fire through SendMessage on this object.
    /// </summary>
    public class Animation : Behaviour, WorldLoop.ITicked
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        // clip and name pairs; copied on write so that a clone's list is its own
        KeyValuePair<string, AnimationClip>[] m_Clips = new KeyValuePair<string, AnimationClip>[0];
        [NonSerialized] List<AnimationState> m_States;
        [NonSerialized] bool m_AutoPlayed;

        public Animation()
        {
            WorldLoop.Add(WorldLoop.ticked, this);
        }

        List<AnimationState> States()
        {
            if (m_States == null)
            {
                m_States = new List<AnimationState>();
                foreach (KeyValuePair<string, AnimationClip> kv in m_Clips) m_States.Add(NewState(kv.Key, kv.Value));
            }
            if (clip != null && Find(clip.name) == null) m_States.Add(NewState(clip.name, clip));
            return m_States;
        }

        AnimationState NewState(string stateName, AnimationClip c)
        {
            return new AnimationState { clip = c, name = stateName, wrapMode = c.wrapMode };
        }

        AnimationState Find(string stateName)
        {
            foreach (AnimationState s in m_States) if (s.name == stateName) return s;
            return null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) throw new ArgumentNullException("clip");
            List<KeyValuePair<string, AnimationClip>> l = new List<KeyValuePair<string, AnimationClip>>(m_Clips);
            l.RemoveAll(kv => kv.Key == newName);
            l.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
            m_Clips = l.ToArray();
            List<AnimationState> states = States();
            states.RemoveAll(s => s.name == newName);
            states.Add(NewState(newName, clip));
        }

        public AnimationState this[string name]
        {
            get
            {
                States();
                return Find(name);
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in States()) if (s.enabled) return true;
                return false;
            }
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Plays the named clip and stops the others; a clip already playing goes on without rewinding (as in Unity).</summary>
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState o in States())
            {
                if (ReferenceEquals(o, s)) continue;
                o.enabled = false;
                o.time = 0f;
            }
            if (!s.enabled)
            {
                s.enabled = true;
                s.time = 0f;
                s.fired = 0;
            }
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States()) { s.enabled = false; s.time = 0f; s.fired = 0; }
        }

        WrapMode Wrap(AnimationState s)
        {
            if (s.wrapMode != WrapMode.Default) return s.wrapMode;
            if (wrapMode != WrapMode.Default) return wrapMode;
            return s.clip != null ? s.clip.wrapMode : WrapMode.Default;
        }

        void WorldLoop.ITicked.Tick(float dt)
        {
            if (!enabled || !gameObject.IsLive) return;
            // Autoplay starts on the first update in which the component is enabled and its object
            // is live, not when the component starts as in Unity.
            if (!m_AutoPlayed)
            {
                m_AutoPlayed = true;
                if (playAutomatically && clip != null && !isPlaying) Play();
            }
            foreach (AnimationState s in States().ToArray())
            {
                if (!s.enabled || s.clip == null) continue;
                float step = dt * s.speed;
                // A zero or negative speed leaves the state where it is, unlike Unity, where a
                // negative speed plays the clip backwards.
                if (step <= 0f) continue;
                s.time += step;
                WrapMode w = Wrap(s);
                // PingPong is handled like Loop: the time wraps back to the start instead of
                // running backwards on every other pass as it does in Unity.
                bool loop = (w == WrapMode.Loop || w == WrapMode.PingPong) && s.length > 0f;
                AnimationEvent[] ev = s.clip.sortedEvents;
                for (int guard = 0; guard < 1000; guard++)
                {
                    float upTo = Math.Min(s.time, s.length);
                    while (s.fired < ev.Length && ev[s.fired].time <= upTo)
                    {
                        AnimationEvent e = ev[s.fired++];
                        e.animationClipName = s.clip.name;
                        WorldLoop.SendEvent(gameObject, e);
                        if (this == null || !gameObject.IsLive || !s.enabled) return;
                    }
                    if (loop && s.time >= s.length)
                    {
                        s.time -= s.length;
                        s.fired = 0;
                        continue;
                    }
                    break;
                }
                if (!loop && s.time >= s.length)
                {
                    if (w == WrapMode.ClampForever) s.time = s.length;
                    else { s.enabled = false; s.time = 0f; s.fired = 0; }
                }
            }
        }
    }

}
