// Stand-in for Unity's Random: one shared generator built on System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new();

        // Unity's value can also be exactly 1; System.Random never gives 1.
        public static float value => (float)_rng.NextDouble();

        // Max is exclusive; an empty range gives min.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive;

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;
    }
}
