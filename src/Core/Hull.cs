using System;

namespace Seamanship.Core
{
    /// <summary>
    /// A ship's type and crew, as curve parameters. Pure data.
    /// </summary>
    public sealed class HullParams
    {
        // Solo speed falls with length, within bounds.
        public float SoloKnotsAt10m = 3.5f;
        public float SoloKnotsLostPerMetre = 0.07f;
        public float MinSoloKnots = 2.0f;
        public float MaxSoloKnots = 3.5f;

        // Blunt hulls move less at the same power.
        public float RaftFactor = 0.8f;

        // Seats: roughly one per three metres of hull, capped.
        public float MetresPerSeat = 3f;
        public int MaxCrew = 8;

        // Paddle speed = solo speed * crew^CrewExponent  (sub-linear).
        public float CrewExponent = 0.33f;

        public float AsternShare = 0.65f;

        // Acceleration is a power limit, not a number invented from weight:
        // the seconds to reach the paddle speed grow with length.
        public float PowerSecondsBase = 1.5f;
        public float PowerSecondsPerMetre = 0.12f;

        // Upper bound on the power factor, reached when she moves against
        // the stroke.
        public float MaxBurst = 1.6f;

        /// <summary>Share of thrust kept at full helm.</summary>
        public float HardOverThrust = 0.35f;

        // === Turning ==============================================================
        // Still, only the ship's own paddle wash flows past the keel, worth
        // SteerWashShare of the paddle speed in steering authority.

        public float SteerWashShare = 0.35f;

        public float SteerSideShare = 0.25f;

        // === Keel grip ============================================================
        // The grip when still, rising with speed over PivotShare of the length.

        public float KeelGripStill = 0.4f;

        public float PivotShare = 0.35f;

        public float KeelAft = 0.05f;

        /// <summary>Hull windage ahead.</summary>
        public float HullWindageAhead = 0.1f;
    }

    public static class Hull
    {
        /// <summary>Knots in one metre per second.</summary>
        public const float KnotsPerMetrePerSecond = 1.9438f;

        public static int Seats(float lengthM, HullParams p)
        {
            // 10 m / 3 gives 3 seats. Math.Round rounds halves to even, so 7.5 m gives 2. The seat
            // size is floored at 0.5 m.
            int n = (int)Math.Round(lengthM / Math.Max(0.5f, p.MetresPerSeat));
            // Always 1..MaxCrew.
            return Math.Max(1, Math.Min(p.MaxCrew, n));
        }

        /// <summary>Still-water speed for the hull, before oars.</summary>
        public static float SoloSpeed(float lengthM, bool raft, HullParams p)
        {
            // A 20 m hull gives 3.5 - 0.7 = 2.8 kn, which is about 1.44 m/s.
            float kn = p.SoloKnotsAt10m - p.SoloKnotsLostPerMetre * (lengthM - 10f);
            kn = Math.Max(p.MinSoloKnots, Math.Min(p.MaxSoloKnots, kn));
            if (raft) kn *= p.RaftFactor;
            return kn / KnotsPerMetrePerSecond;
        }

        public static float PaddleSpeed(float lengthM, bool raft, int crew, HullParams p)
        {
            // Crew beyond the seats does not count, and an empty crew counts as one.
            int n = Math.Max(1, Math.Min(crew, Seats(lengthM, p)));
            // Sub-linear: 8 crew is about 1.99 times the solo speed.
            return SoloSpeed(lengthM, raft, p) * (float)Math.Pow(n, p.CrewExponent);
        }

        /// <summary>Seconds to reach the paddle speed from rest, single pair of oars.</summary>
        public static float PowerSeconds(float lengthM, HullParams p)
            => Math.Max(0.5f, p.PowerSecondsBase + p.PowerSecondsPerMetre * lengthM);

        /// <summary>
        /// Speed change (m/s per second) from the hull's own power toward the
        /// target speed.
        /// </summary>
        public static float PaddleAccel(
            float speed, float target, float powerSeconds, float dragAhead, HullParams p)
        {
            // No target or no power time means no acceleration.
            if (target == 0f || powerSeconds <= 0f) return 0f;

            float sign = target > 0f ? 1f : -1f;
            float along = speed * sign;
            float purpose = target * sign;
            // At or past the target, the hull adds nothing.
            if (along >= purpose) return 0f;

            // Full power at rest, easing off as the hull nears the target,
            // and up to MaxBurst while she moves against it.
            float power = Math.Min(p.MaxBurst, 1f - along / purpose);
            float accel = purpose / powerSeconds * power;

            // Under way, the drag ahead is made up as well.
            if (along > 0f) accel += Math.Abs(dragAhead);
            return sign * accel;
        }

        /// <summary>
        /// 1 at the centre, HardOverThrust at -1/+1.
        /// </summary>
        public static float ThrustShare(float rudder, HullParams p)
            => 1f - (1f - p.HardOverThrust) * Math.Min(1f, Math.Abs(rudder));

        /// <summary>0..1; steering authority from the water flowing past the
        /// keel: the hull's own speed plus a share of the paddle wash.</summary>
        public static float SteerAuthority(float speed, float paddleSpeed, float soloSpeed, HullParams p)
        {
            float flow = Math.Abs(speed) + p.SteerWashShare * Math.Abs(paddleSpeed);
            // Solo speed is floored at 0.1 m/s, so authority never divides by near zero.
            return Math.Min(1f, flow / Math.Max(0.1f, soloSpeed));
        }

        /// <summary>The keel's grip rate: a base when still, rising with speed.</summary>
        public static float KeelGrip(float speed, float lengthM, HullParams p)
            => p.KeelGripStill + Math.Abs(speed) / Math.Max(0.5f, p.PivotShare * lengthM);

        /// <summary>The share the keel takes over a step, frame-rate independent.</summary>
        public static float KeelShare(float grip, float dt)
        {
            if (grip <= 0f || dt <= 0f) return 0f;
            // An exponential share, so two half steps take the same total as one full step. Grip 2
            // over 0.02 s takes about 0.039.
            return 1f - (float)Math.Exp(-grip * dt);
        }
    }
}
