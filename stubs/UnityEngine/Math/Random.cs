// Stand-in for UnityEngine.Random: the engine's seeded random numbers (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object _lock = new object();
        private static int _seed = Environment.TickCount;
        private static System.Random _random = new System.Random(_seed);

        public static int seed
        {
            get => _seed;
            set => InitState(value);
        }

        public static void InitState(int seed)
        {
            lock (_lock)
            {
                _seed = seed;
                _random = new System.Random(seed);
            }
        }

        private static double NextDouble()
        {
            lock (_lock)
            {
                return _random.NextDouble();
            }
        }

        /// <summary>
        /// NextDouble stays below 1, so value never returns 1 and float Range never returns max,
        /// unlike Unity, whose value and float Range both include their upper end.
        /// </summary>
        public static float value => (float)NextDouble();

        public static float Range(float min, float max) => min + (float)NextDouble() * (max - min);

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            lock (_lock)
            {
                // Unity: min inclusive, max exclusive; with max < min the range is (max, min].
                return min < max ? _random.Next(min, max) : max + 1 + _random.Next(min - max);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
