using System;

namespace Seamanship.Core
{
    /// <summary>Seconds to full hull stress on a close reach in each overpressing case.</summary>
    public sealed class StressParams
    {
        public float FreshFullSeconds = 180f;
        public float StrongFullSeconds = 60f;
        public float GaleFullSeconds = 25f;
        public float GaleHalfSeconds = 120f;
        public float RecoverSeconds = 20f;
    }

    public static class StressModel
    {
        /// <summary>The angle off the wind where the sail's load is full.</summary>
        const float CloseReachDeg = 60f;

        /// <summary>The share of the load left dead before the wind.</summary>
        const float RunShare = 0.5f;

        /// <summary>
        /// The change of hull stress per second. Too much sail for the wind builds it, full in the
        /// case's time on a close reach, scaled by the sail's load at crossingDeg and by
        /// buildShare; otherwise, or head to wind where the sail carries nothing, it drains, full
        /// in RecoverSeconds (at once for 0 or less).
        /// </summary>
        public static float Rate(
            WindLevel level, bool full, bool half, float crossingDeg, float buildShare, StressParams p)
        {
            float seconds = 0f;
            if (level >= WindLevel.Gale) seconds = full ? p.GaleFullSeconds : half ? p.GaleHalfSeconds : 0f;
            else if (full && level == WindLevel.Strong) seconds = p.StrongFullSeconds;
            else if (full && level == WindLevel.Fresh) seconds = p.FreshFullSeconds;

            // The load rises from nothing head to wind to full on a close reach, then eases off
            // to RunShare before the wind.
            float a = Math.Abs(crossingDeg);
            float load = a <= CloseReachDeg
                ? a / CloseReachDeg
                : Angles.Lerp(1f, RunShare, (a - CloseReachDeg) / (180f - CloseReachDeg));

            // A time of 0 or less builds nothing: that case counts as no load.
            if (seconds > 0f && load > 0f) return load * buildShare / seconds;
            return -1f / Math.Max(0.01f, p.RecoverSeconds);
        }
    }
}
