using System;

namespace Seamanship.Core
{
    /// <summary>How gusts are distributed over time.</summary>
    public sealed class GustParams
    {
        /// <summary>Chance of a gust in a slot, per wind level.</summary>
        public float[] ChancePerSlot = { 0f, 0f, 0.25f, 0.40f, 0.55f };

        /// <summary>
        /// One possible gust per 20 s slot.
        /// </summary>
        public float SlotSeconds = 20f;

        public float MinDuration = 4f;
        public float MaxDuration = 10f;
        public float MinStrength = 0.05f;
        public float MaxStrength = 0.15f;
    }

    /// <summary>A slot's gust and id at one moment.</summary>
    public struct GustState
    {
        public float Strength;

        /// <summary>The slot's index; -1 with zero strength. Equal ids are the
        /// same gust, so strain can be attributed to a gust once.</summary>
        public long Id;

        public bool Active { get { return Strength > 0f; } }
    }

    public static class Gusts
    {
        // Each slot's own outcome, duration, start and strength, never the
        // elapsed time.
        const int StreamChance = 21;
        /// <summary>
        /// Separate streams, so a slot's chance, duration, start and strength are independent
        /// draws.
        /// </summary>
        const int StreamDuration = 22;
        const int StreamStart = 23;
        const int StreamStrength = 24;

        /// <summary>Each slot may hold one gust of random length, start and
        /// strength, eased in and out; windier levels make gusts likelier.</summary>
        public static GustState Evaluate(
            double timeSeconds, int worldSeed, WindLevel level, GustParams p)
        {
            GustState none = new GustState { Strength = 0f, Id = -1 };
            // A null config, a non-positive slot or negative time gives no gust.
            if (p == null || p.SlotSeconds <= 0f || timeSeconds < 0d) return none;

            long slot = (long)Math.Floor(timeSeconds / p.SlotSeconds);
            // Levels are clamped to 1..5 and mapped to indices 0..4 of ChancePerSlot.
            int li = Math.Min(Math.Max((int)level, 1), 5) - 1;
            if (Hash.Value(worldSeed, StreamChance, slot) >= p.ChancePerSlot[li]) return none;

            float duration = Angles.Lerp(p.MinDuration, p.MaxDuration,
                Hash.Value(worldSeed, StreamDuration, slot));
            // A gust never runs past its slot.
            duration = Math.Min(duration, p.SlotSeconds);
            // The start is placed so the whole gust fits inside the slot.
            float start = Hash.Value(worldSeed, StreamStart, slot)
                * (p.SlotSeconds - duration);

            // Worked in double, so large world times keep sub-second precision.
            float inSlot = (float)(timeSeconds - slot * (double)p.SlotSeconds) - start;
            if (inSlot < 0f || inSlot > duration) return none;

            // Zero at both ends, easing in and out over a quarter of the gust each.
            float x = inSlot / duration;
            // At x 0.125, the ease-in is SmoothStep01(0.5) = 0.5. From x 0.25 to 0.75 the envelope
            // is 1.
            float envelope = Angles.SmoothStep01(x / 0.25f)
                * Angles.SmoothStep01((1f - x) / 0.25f);

            float mag = Angles.Lerp(p.MinStrength, p.MaxStrength,
                Hash.Value(worldSeed, StreamStrength, slot));
            // The slot index is the id, so the same gust gives the same id on every machine.
            return new GustState { Strength = mag * envelope, Id = slot };
        }
    }
}
