// Stand-in for Unity (not Unity): random numbers used by the scripts.
namespace UnityEngine
{
    public static class Random
    {
        private const int Steps = 1 << 24;
        private static readonly System.Random Rng = new System.Random();

        // 0..1, both ends included.
        public static float value => Rng.Next(Steps + 1) / (float)Steps;

        // min..max, both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min..max-1; min when max equals min (and max+1..min when max is below min).
        public static int Range(int min, int max)
        {
            if (min < max)
                return Rng.Next(min, max);
            if (min == max)
                return min;
            return Rng.Next(max + 1, min + 1);
        }

        // A point evenly spread over the inside of the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                        return p;
                }
            }
        }
    }
}
