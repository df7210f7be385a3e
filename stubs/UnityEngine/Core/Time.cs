// Stand-in for Unity's UnityEngine.Time: headless; the clock advances by the frames EngineLoop runs.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Counts from this class's initialization, not from application start as in Unity.
        /// </summary>
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_timeScale = 1f;
        static double s_time;

        public static float deltaTime { get; internal set; }

        public static float time { get { return (float)s_time; } }

        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float delta)
        {
            frameCount++;
            deltaTime = delta * s_timeScale;
            s_time += deltaTime;
        }

        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
    }
}
