// Stand-in for UnityEngine (Unity engine): Time (driven by Engine: one frame is 0.02 s of unscaled time).
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameLength = 0.02f;

        internal static float s_Time;
        internal static float s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_FixedTime;
        internal static float s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;

        /// <summary>Scaled time at the start of this frame (during FixedUpdate: the fixed step's time).</summary>
        public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
        /// <summary>
        /// Once a frame has run, the unscaled delta is a fixed 0.02 s, unlike Unity, which reports
        /// the measured real time of the frame.
        /// </summary>
        public static float unscaledDeltaTime { get { return s_FrameCount > 0 ? FrameLength : 0f; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This advances with the simulated frames rather than the wall clock that Unity reads.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_UnscaledTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; }
                s_TimeScale = value;
            }
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
