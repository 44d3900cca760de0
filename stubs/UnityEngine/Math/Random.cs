// Stand-in for UnityEngine: Random, the engine's shared random numbers.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        /// <summary>The engine starts from the same seed on every run, so a run of typed commands repeats itself.</summary>
        internal static void Reset() { rng = new System.Random(0); }

        // Uniform in [0, 1], both ends included.
        static float Unit() => rng.Next(0x1000001) / (float)0x1000000;

        public static float value => Unit();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * Unit();
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Unit() * 2f - 1f, Unit() * 2f - 1f, Unit() * 2f - 1f);
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = insideUnitSphere;
                    if (p.sqrMagnitude > 1e-4f) return p.normalized;
                }
            }
        }
    }
}
