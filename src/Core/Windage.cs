using System;

namespace Seamanship.Core
{
    /// <summary>The wind's push on hull and rig: its share by sail set, and the head-wind brake.</summary>
    public static class Windage
    {
        /// <summary>1 at Full, halfFactor at Half, barePolesFactor with no sail set.</summary>
        public static float SailFactor(bool full, bool half, float halfFactor, float barePolesFactor)
            => full ? 1f : half ? halfFactor : barePolesFactor;

        /// <summary>0..1, how deep the bow is in the no-go zone: the same curve as the sail's luff.</summary>
        public static float HeadDepth(float signedAngle, float noGoDeg, float fadeDeg)
            => SailTrim.LuffAmount(signedAngle, noGoDeg, fadeDeg);

        /// <summary>
        /// The speed (m/s) to take off this step: brake × dt, but never taking the forward speed
        /// below minSpeed, and nothing at or under it.
        /// </summary>
        public static float HeadWindBrake(float forwardSpeed, float brake, float dt, float minSpeed)
        {
            if (forwardSpeed <= minSpeed) return 0f;
            return Math.Min(brake * dt, forwardSpeed - minSpeed);
        }
    }
}
