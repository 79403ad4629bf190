using System;

namespace Seamanship.Core
{
    /// <summary>
    /// Stateless integer hashing: the same (seed, stream, index) is the same
    /// value on every machine and every replay.
    /// Never System.Random, never instance state.
    /// </summary>
    public static class Hash
    {
        /// <summary>A 32-bit integer mixing finalizer.</summary>
        public static uint Mix(uint x)
        {
            x ^= x >> 16;
            x *= 0x7feb352du;
            x ^= x >> 15;
            x *= 0x846ca68bu;
            x ^= x >> 16;
            return x;
        }

        public static uint Combine(int seed, int stream, long index)
        {
            // The seed, then the stream, then the index's low and high
            // halves, each mixed in turn.
            uint h = Mix((uint)seed + 0x9E3779B9u);
            // Unchecked, so the multiply wraps instead of throwing.
            h = Mix(h ^ unchecked((uint)(stream * (int)0x85EBCA6B)));
            h = Mix(h ^ (uint)index);
            // Both halves of the index are mixed, so slots 2^32 apart differ.
            return Mix(h ^ (uint)(index >> 32));
        }

        /// <summary>A uniform value in [0, 1).</summary>
        public static float Value(int seed, int stream, long index)
            => (Combine(seed, stream, index) >> 8) * (1f / 16777216f);

        /// <summary>A standard normal sample (Box-Muller).</summary>
        public static float Gaussian(int seed, int streamA, int streamB, long index)
        {
            // Floored above zero, so Log never sees 0.
            double u1 = Math.Max(Value(seed, streamA, index), 1e-7f);
            double u2 = Value(seed, streamB, index);
            return (float)(Math.Sqrt(-2.0 * Math.Log(u1))
                * Math.Cos(2.0 * Math.PI * u2));
        }

        /// <summary>Platform-stable string hash (FNV-1a): .NET's string.GetHashCode
        /// is randomized across processes, so it must not seed anything that has
        /// to agree between machines.</summary>
        public static int StableString(string s)
        {
            // FNV-1a offset basis and prime. A null string hashes to the basis.
            uint h = 2166136261u;
            if (s != null)
                for (int i = 0; i < s.Length; i++) { h ^= s[i]; h *= 16777619u; }
            return (int)h;
        }
    }
}
