using System;

namespace Seamanship.Core
{
    /// <summary>Wind levels, counted from 1 (tables are indexed by level - 1).</summary>
    public enum WindLevel
    {
        Light = 1,
        Moderate,
        Fresh,
        Strong,
        Gale
    }

    /// <summary>How a weather counts toward the wind level.</summary>
    public enum WeatherClass
    {
        Fair,
        Rough,
        Storm
    }

    public static class WindLevels
    {
        /// <summary>
        /// The lower edges of Moderate, Fresh, Strong and Gale in wind strength 0..1. The only
        /// place the boundaries live.
        /// </summary>
        private static readonly float[] s_from = { 0.2f, 0.4f, 0.6f, 0.8f };

        /// <summary>The level of a wind strength; a boundary value belongs to the level above.</summary>
        public static WindLevel Bucket(float w)
        {
            int level = 1;
            // NaN is below no edge, so it reads Light.
            while (level <= s_from.Length && w >= s_from[level - 1]) level++;
            return (WindLevel)level;
        }

        /// <summary>The eased strength times the biome's exposure, within 0..1, raised in storm
        /// and rough weather to the lower edge of Strong and Fresh.</summary>
        public static float EffectiveWind(float baseIntensity, float exposure, WeatherClass weather)
        {
            float w = Angles.Clamp01(baseIntensity * exposure);
            return Math.Max(w, From(Floor(weather)));
        }

        /// <summary>
        /// The level of w with hysteresis: it moves up only once w - hysteresis has crossed the
        /// boundary, and down only once w + hysteresis has, so a wind hovering at a boundary keeps
        /// the previous level. Never below the weather's floor.
        /// </summary>
        public static WindLevel Resolve(float w, WindLevel previous, WeatherClass weather, float hysteresis)
        {
            hysteresis = Math.Max(0f, hysteresis);
            WindLevel up = Bucket(w - hysteresis);
            WindLevel down = Bucket(w + hysteresis);
            // up <= down always, so at most one of these holds.
            WindLevel level = up > previous ? up : down < previous ? down : previous;
            WindLevel floor = Floor(weather);
            return level < floor ? floor : level;
        }

        public static string Name(WindLevel level)
        {
            switch (level)
            {
                case WindLevel.Light: return "Light";
                case WindLevel.Moderate: return "Moderate";
                case WindLevel.Fresh: return "Fresh";
                case WindLevel.Strong: return "Strong";
                default: return "Gale";
            }
        }

        /// <summary>Storm weather never reads below Strong, rough weather never below Fresh.</summary>
        private static WindLevel Floor(WeatherClass weather)
            => weather == WeatherClass.Storm ? WindLevel.Strong
                : weather == WeatherClass.Rough ? WindLevel.Fresh : WindLevel.Light;

        /// <summary>The lower edge of a level; 0 for Light.</summary>
        private static float From(WindLevel level)
            => level <= WindLevel.Light ? 0f : s_from[(int)level - 2];
    }
}
