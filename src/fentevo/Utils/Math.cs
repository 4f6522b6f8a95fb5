namespace fentevo.Utils
{
    public static class Math
    {
        /// <summary>
        /// The value ratio of the way from min to max: 0 gives min, 1 gives max.
        /// </summary>
        public static float RatioRange(float min, float max, float ratio)
        {
            return min + (max - min) * ratio;
        }

        public static bool Approximately(this float a, float b, float epsilon)
        {
            return System.Math.Abs(a - b) < epsilon;
        }
    }
}
