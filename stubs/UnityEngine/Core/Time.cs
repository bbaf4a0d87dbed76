// Stand-in for the Unity engine (UnityEngine): Time, which advances a fixed step a frame, and Random, one seeded
// generator, so that runs repeat exactly.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Game time; every frame is 0.02 s long.
    /// </summary>
    public static class Time
    {
        public static float time
        {
            get { return (float)EngineHost.s_Time; }
        }

        public static float deltaTime
        {
            get { return (float)EngineHost.Step; }
        }

        public static float fixedDeltaTime
        {
            get { return (float)EngineHost.Step; }
        }

        /// <summary>
        /// Game time as well, not the wall clock, so runs repeat exactly.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)EngineHost.s_Time; }
        }

        public static int frameCount
        {
            get { return EngineHost.s_FrameCount; }
        }
    }

    /// <summary>
    /// Random numbers from one seeded generator.
    /// </summary>
    public static class Random
    {
        private static System.Random s_Random = new System.Random(0);

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        /// <summary>
        /// A float in [0, 1].
        /// </summary>
        public static float value
        {
            get { return (float)s_Random.NextDouble(); }
        }

        /// <summary>
        /// A point inside the circle of radius 1, evenly spread.
        /// </summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * 2 * Math.PI, r = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }

        /// <summary>
        /// A float between min and max.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)s_Random.NextDouble();
        }

        /// <summary>
        /// An int from min (inclusive) to max (exclusive); min when max &lt;= min.
        /// </summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : s_Random.Next(min, max);
        }
    }
}
