// Stand-in for UnityEngine (Unity engine): AudioClip, AudioSource, AudioListener.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank clip: a name and a length in seconds.</summary>
    public class AudioClip : Object
    {
        float m_Length = 1f;

        public float length { get { return m_Length; } }

        /// <summary>Stand-in factory: a blank clip of <paramref name="lengthSeconds"/>.</summary>
        public static AudioClip Create(string name, float lengthSeconds)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.m_Length = Math.Max(0f, lengthSeconds);
            return c;
        }
    }

    /// <summary>
    /// Plays a clip for its length (scaled by pitch) in game time, measured each frame after Update; PlayOneShot sounds
    /// count as playing too. Silent: what is played is only state.
    /// </summary>
    public class AudioSource : Behaviour, WorldLoop.ITicked
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        [NonSerialized] bool m_Playing;
        [NonSerialized] bool m_Paused;
        [NonSerialized] float m_Time;
        [NonSerialized] float m_Delay;
        [NonSerialized] AudioClip m_PlayingClip;
        [NonSerialized] List<float> m_OneShots;   // seconds left
        [NonSerialized] bool m_WasActive;
        [NonSerialized] bool m_Touched;   // Play/Stop/Pause called since the source was last switched on

        public AudioSource()
        {
            WorldLoop.Add(WorldLoop.ticked, this);
        }

        bool CanPlay { get { return this != null && enabled && gameObject.IsLive; } }

        public bool isPlaying
        {
            get { return !m_Paused && (m_Playing || (m_OneShots != null && m_OneShots.Count > 0)); }
        }

        /// <summary>Seconds into the clip playing.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0f, value); }
        }

        public void Play()
        {
            Play(0f);
        }

        void Play(float delay)
        {
            m_Touched = true;
            if (!CanPlay || clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Time = 0f;
            m_Delay = Math.Max(0f, delay);
            m_PlayingClip = clip;
        }

        public void PlayDelayed(float delay)
        {
            Play(delay);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            m_Touched = true;
            if (!CanPlay || clip == null) return;
            if (m_OneShots == null) m_OneShots = new List<float>();
            m_OneShots.Add(clip.length / Math.Max(0.01f, Math.Abs(pitch)));
        }

        public void Stop()
        {
            m_Touched = true;
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_Delay = 0f;
            if (m_OneShots != null) m_OneShots.Clear();
        }

        public void Pause()
        {
            if (m_Playing || (m_OneShots != null && m_OneShots.Count > 0)) m_Paused = true;
        }

        void WorldLoop.ITicked.Tick(float dt)
        {
            bool active = CanPlay;
            // playOnAwake: a source switched on plays its clip unless a script already told it what to do
            if (active && !m_WasActive && playOnAwake && clip != null && !m_Touched) Play();
            m_WasActive = active;
            if (!active)
            {
                // a source switched off stops
                if (m_Playing || (m_OneShots != null && m_OneShots.Count > 0)) Stop();
                m_Touched = false;
                return;
            }
            if (m_Paused) return;
            if (m_OneShots != null)
            {
                for (int i = m_OneShots.Count - 1; i >= 0; i--)
                {
                    m_OneShots[i] -= dt;
                    if (m_OneShots[i] <= 0f) m_OneShots.RemoveAt(i);
                }
            }
            if (!m_Playing) return;
            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                if (m_Delay > 0f) return;
                dt = -m_Delay;
                m_Delay = 0f;
            }
            AudioClip c = m_PlayingClip ?? clip;
            if (c == null) { m_Playing = false; return; }
            m_Time += dt * Math.Abs(pitch);
            if (m_Time >= c.length)
            {
                if (loop && c.length > 0f) m_Time %= c.length;
                else { m_Playing = false; m_Time = 0f; }
            }
        }
    }

    public class AudioListener : Behaviour
    {
        /// <summary>The master volume (0..1).</summary>
        public static float volume = 1f;
    }
}
