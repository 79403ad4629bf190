using System;

namespace Seamanship.Core
{
    /// <summary>
    /// Tells a completed tack: sailing on one side of the wind, the bow through the wind, then
    /// sailing on the other side, within a bounded time.
    /// </summary>
    public sealed class TackDetector
    {
        /// <summary>A side counts only this far off the wind, so wobbling across it does not.</summary>
        const float SideDeg = 20f;

        /// <summary>Seconds of sailing on a side before it counts as established.</summary>
        const float HoldSeconds = 8f;

        /// <summary>Longest time from leaving one side to sailing on the other.</summary>
        const float MaxTackSeconds = 30f;

        private int m_side;      // the established side: +1, -1, or 0 for none yet
        private float m_leftAt;  // last time seen sailing on it
        private int m_run;       // the side sailed now, 0 when not sailing
        private float m_runStart;
        private bool m_gybed;    // the stern went through the wind since leaving the side
        private float m_prevAwa = float.NaN;

        /// <summary>True once, in the frame a tack completes.</summary>
        public bool Update(float time, float awaDeg, float speed, float minSpeed, bool sailSet)
        {
            // A change of side the long way round, through ±180, is a gybe, not a tack. NaN (no
            // previous frame) compares false.
            if (awaDeg * m_prevAwa < 0f && Math.Abs(awaDeg - m_prevAwa) > 180f)
                m_gybed = true;
            m_prevAwa = awaDeg;

            bool sailing = sailSet && speed >= minSpeed && Math.Abs(awaDeg) >= SideDeg;
            int side = sailing ? Math.Sign(awaDeg) : 0;
            if (side != m_run)
            {
                m_run = side;
                m_runStart = time;
            }
            if (side == 0) return false;

            if (side == m_side)
            {
                // Still, or back, on the established side.
                m_leftAt = time;
                m_gybed = false;
                return false;
            }
            if (time - m_runStart < HoldSeconds) return false;

            // Established on the other side: a tack if it came through the wind in time.
            bool tack = m_side != 0 && !m_gybed && m_runStart - m_leftAt <= MaxTackSeconds;
            m_side = side;
            m_leftAt = time;
            m_gybed = false;
            return tack;
        }

        /// <summary>Forgets any tack in progress.</summary>
        public void Reset()
        {
            m_side = m_run = 0;
            m_gybed = false;
            m_prevAwa = float.NaN;
        }
    }
}
