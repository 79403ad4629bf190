using System;

namespace Seamanship.Core
{
    /// <summary>
    /// The sail near the no-go zone: how far it luffs, the wind angle it is trimmed to, and
    /// where the slatting yard is thrown. Angles in degrees, signed as WindSystem.SignedWindAngle.
    /// </summary>
    public static class SailTrim
    {
        /// <summary>The first degrees of the stall, inside the no-go angle, where the yard slats.</summary>
        const float SlatBandDeg = 5f;

        /// <summary>Seconds the yard is thrown to one side before it goes to the other.</summary>
        const float SlatSeconds = 0.9f;

        const int StreamSlatPhase = 41;
        const int StreamSlatSize = 42;

        /// <summary>0 outside the no-go angle, rising across the fade inside it to 1.</summary>
        public static float LuffAmount(float signedAngle, float noGoDeg, float fadeDeg)
        {
            float a = Math.Abs(signedAngle);
            // A zero fade is a hard step at the no-go line, as in UpwindCurve.
            if (fadeDeg <= 0f) return a < noGoDeg ? 1f : 0f;
            return Angles.Clamp01((noGoDeg - a) / fadeDeg);
        }

        /// <summary>
        /// The wind angle vanilla trims to: the real one, turned toward the bow as the sail luffs,
        /// reaching 0 (head to wind, the sail edge-on and flapping) at full luff. The side is kept.
        /// </summary>
        public static float YardAngle(float signedAngle, float noGoDeg, float fadeDeg)
            => signedAngle * (1f - LuffAmount(signedAngle, noGoDeg, fadeDeg));

        /// <summary>
        /// Where the yard is thrown now: in the first SlatBandDeg of the stall it goes to one side
        /// and then the other every SlatSeconds, each throw a seeded share (half to all) of slatDeg,
        /// scaled from half in still air to all at full wind. 0 elsewhere.
        /// </summary>
        public static float SlatTarget(
            float signedAngle, float noGoDeg, float gust01, double now, int seed, float slatDeg)
        {
            float a = Math.Abs(signedAngle);
            if (slatDeg == 0f || a >= noGoDeg || a < noGoDeg - SlatBandDeg) return 0f;

            // A seeded phase per ship, so the fleet does not slat in step.
            long slot = (long)Math.Floor(now / SlatSeconds + Hash.Value(seed, StreamSlatPhase, 0));
            float side = (slot & 1) == 0 ? 1f : -1f;
            float size = Angles.Lerp(0.5f, 1f, Hash.Value(seed, StreamSlatSize, slot));
            return side * size * slatDeg * Angles.Lerp(0.5f, 1f, gust01);
        }
    }

    /// <summary>
    /// The yard's swing offset: an underdamped spring toward its target, so each throw
    /// overshoots and shakes briefly before it settles. The default is at rest at 0.
    /// </summary>
    public struct YardSwing
    {
        /// <summary>About 2 swings a second, damped to settle within about a second and a half.</summary>
        const float Stiffness = 160f;
        const float Damping = 6f;
        const float MaxSubstep = 1f / 60f;

        private float m_velocity;
        private float m_target;

        /// <summary>The swing now, in degrees.</summary>
        public float Offset { get; private set; }

        /// <summary>Settled at the target, with no motion left.</summary>
        public bool AtRest => Math.Abs(Offset - m_target) < 0.01f && Math.Abs(m_velocity) < 0.05f;

        public void Step(float target, float dt)
        {
            m_target = target;
            if (dt <= 0f) return;
            // Semi-implicit Euler in substeps short enough to stay stable at any frame rate.
            int n = (int)Math.Ceiling(dt / MaxSubstep);
            float h = dt / n;
            for (int i = 0; i < n; i++)
            {
                m_velocity += (Stiffness * (target - Offset) - Damping * m_velocity) * h;
                Offset += m_velocity * h;
            }
            if (AtRest)
            {
                Offset = target;
                m_velocity = 0f;
            }
        }
    }
}
