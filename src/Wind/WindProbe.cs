/*
 * Samples the wind at one position per call. It reads the biome's exposure at most every two
 * seconds, scales the shared base intensity by that exposure and the weather, and resolves a level
 * with hysteresis against the previous level. Gusts are then added, capped at 1.
 */
using Seamanship.Core;
using UnityEngine;

namespace Seamanship.Wind
{
    /// <summary>
    /// The wind at one point: the exposure of the biome there, the effective wind, its level and gusts.
    /// </summary>
    public sealed class WindProbe
    {
        public float W { get; private set; }
        public float WGust { get; private set; }
        /// <summary>
        /// Starts at Moderate so the first hysteresis check has a previous level to hold against.
        /// </summary>
        public WindLevel Level { get; private set; } = WindLevel.Moderate;
        public GustState Gust { get; private set; }

        private float m_exposure = 1f;
        private float m_nextBiomeCheck;

        public void Update(Vector3 position)
        {
            if (Time.time >= m_nextBiomeCheck)
            {
                m_nextBiomeCheck = Time.time + 2f;
                m_exposure = WorldGenerator.instance != null ? ModConfig.Exposure(WorldGenerator.instance.GetBiome(position)) : 1f;
            }

            var weather = WindSystem.Weather;
            W = WindLevels.EffectiveWind(WindSystem.BaseIntensity, m_exposure, weather);
            Level = WindLevels.Resolve(W, Level, weather, ModConfig.LevelHysteresis.Value);
            Gust = ModConfig.GustsEnabled.Value ? Gusts.Evaluate(WindSystem.Now, WindSystem.Seed, Level, WindSystem.GustParams) : new GustState();
            // For example, W 0.8 with gust strength 0.3 gives WGust 1, not 1.1.
            WGust = Mathf.Min(1f, W + Gust.Strength);
        }
    }
}
