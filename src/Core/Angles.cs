namespace Seamanship.Core
{
    /// <summary>Small engine-free helpers for angles and interpolation.</summary>
    public static class Angles
    {
        /// <summary>An angle wrapped into (-180, 180].</summary>
        public static float Delta(float degrees)
        {
            // C# % keeps the dividend's sign. For example, -540 % 360 is -180, which becomes 180.
            degrees %= 360f;
            if (degrees > 180f) degrees -= 360f;
            if (degrees <= -180f) degrees += 360f;
            return degrees;
        }

        /// <summary>An angle wrapped into [0, 360).</summary>
        public static float Wrap360(float degrees)
        {
            degrees %= 360f;
            if (degrees < 0f) degrees += 360f;
            return degrees;
        }

        /// <summary>NaN passes through unchanged.</summary>
        public static float Clamp01(float v)
        {
            // Comparisons with NaN are false, so NaN falls through both tests.
            if (v < 0f) return 0f;
            if (v > 1f) return 1f;
            return v;
        }

        /// <summary>
        /// t is clamped, so this never extrapolates past a or b.
        /// </summary>
        public static float Lerp(float a, float b, float t)
            => a + (b - a) * Clamp01(t);

        public static float SmoothStep01(float t)
        {
            t = Clamp01(t);
            return t * t * (3f - 2f * t);
        }
    }
}
