// Stands in for Unity's UnityEngine.Random: int Range excludes max, float Range includes it.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random _random = new System.Random();

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return _random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        public static float value { get { return (float)_random.NextDouble(); } }
    }
}
