using System;

namespace Seamanship.Core
{
    /// <summary>How the wind veers, backs and shifts. Arrays hold five values, Light to Gale.</summary>
    public sealed class WindShiftParams
    {
        public float[] NormalSigmaDeg = { 8f, 10f, 12f, 15f, 20f };
        public float[] NormalTransitionSec = { 60f, 60f, 45f, 40f, 30f };
        public float[] EventChance = { 0.02f, 0.03f, 0.05f, 0.10f, 0.20f };
        public float[] EventTransitionSec = { 20f, 20f, 15f, 10f, 6f };
        public float EventMinDeg = 40f;
        public float EventMaxDeg = 110f;
        public int PeriodSeconds = 125;
    }

    /// <summary>The model's direction at one moment.</summary>
    public struct WindShiftState
    {
        /// <summary>Where the wind is aimed, in degrees (0 along +Z, 90 along +X).</summary>
        public float AngleDeg;

        /// <summary>The current period's step is still easing in.</summary>
        public bool Transitioning;

        /// <summary>The signed step of the current period.</summary>
        public float StepDeg;

        /// <summary>The current step is a sudden shift.</summary>
        public bool IsEvent;
    }

    /// <summary>
    /// The wind's direction as a seeded random walk: each period adds one step, a sudden shift
    /// or an ordinary veer or back, drawn from Hash by the period's index and eased in.
    /// </summary>
    public sealed class WindDirectionModel
    {
        const int StreamStart = 31;
        const int StreamEvent = 32;
        const int StreamEventSize = 33;
        const int StreamEventSign = 34;
        const int StreamNormalA = 35;
        const int StreamNormalB = 36;
        const int StreamFrontSize = 37;
        const int StreamFrontSign = 38;

        private readonly int m_seed;
        private readonly Func<long, int> m_levelAtPeriod;
        private readonly double m_start;

        // The sum of the steps of every period before m_summedTo, added in period order. Only a
        // cache: adding onward from it gives the very sum a fresh model would reach, so the state
        // never depends on what was asked before.
        private long m_summedTo;
        private double m_sum;

        public WindShiftParams Params { get; }

        public WindDirectionModel(int seed, WindShiftParams p, Func<long, int> levelAtPeriod)
        {
            m_seed = seed;
            Params = p;
            m_levelAtPeriod = levelAtPeriod;
            m_start = Hash.Value(seed, StreamStart, 0) * 360.0;
        }

        public WindShiftState Evaluate(double timeSeconds)
        {
            double period = Math.Max(1, Params.PeriodSeconds);
            timeSeconds = Math.Max(0d, timeSeconds);
            long n = (long)Math.Floor(timeSeconds / period);

            // Time going back (rare) sums again from zero; going on adds only the new periods.
            if (n < m_summedTo)
            {
                m_summedTo = 0;
                m_sum = 0d;
            }
            for (; m_summedTo < n; m_summedTo++) m_sum += Step(m_summedTo, out _, out _);

            float step = Step(n, out bool isEvent, out float seconds);
            float into = (float)(timeSeconds - n * period);
            float eased = seconds > 0f ? Angles.SmoothStep01(into / seconds) : 1f;
            return new WindShiftState
            {
                AngleDeg = Angles.Wrap360((float)((m_start + m_sum) % 360.0) + step * eased),
                Transitioning = into < seconds,
                StepDeg = step,
                IsEvent = isEvent
            };
        }

        /// <summary>Each weather's own offset for this seed: a sudden shift's size, either way.</summary>
        public float FrontOffsetDeg(string environmentName)
        {
            long key = Hash.StableString(environmentName);
            float size = Angles.Lerp(Params.EventMinDeg, Params.EventMaxDeg, Hash.Value(m_seed, StreamFrontSize, key));
            return Hash.Value(m_seed, StreamFrontSign, key) < 0.5f ? -size : size;
        }

        /// <summary>Period k's signed step, whether it is a sudden shift, and its easing time.</summary>
        private float Step(long k, out bool isEvent, out float seconds)
        {
            int li = Math.Min(Math.Max(m_levelAtPeriod(k), 1), 5) - 1;
            WindShiftParams p = Params;
            float step;
            isEvent = Hash.Value(m_seed, StreamEvent, k) < p.EventChance[li];
            if (isEvent)
            {
                step = Angles.Lerp(p.EventMinDeg, p.EventMaxDeg, Hash.Value(m_seed, StreamEventSize, k));
                if (Hash.Value(m_seed, StreamEventSign, k) < 0.5f) step = -step;
                seconds = p.EventTransitionSec[li];
            }
            else
            {
                step = Hash.Gaussian(m_seed, StreamNormalA, StreamNormalB, k) * p.NormalSigmaDeg[li];
                seconds = p.NormalTransitionSec[li];
            }
            // A step has fully arrived before the next period draws its own.
            seconds = Math.Min(seconds, Math.Max(1, p.PeriodSeconds));
            return step;
        }
    }
}
