using System;

namespace Seamanship.Core
{
    /// <summary>
    /// The upwind floor on the wind-angle factor: never below vanilla's
    /// value, rising to the floor across the fade below the no-go angle,
    /// with an optional bonus for sailing close-hauled.
    /// </summary>
    public static class UpwindCurve
    {
        public static float Apply(
            float vanillaFactor,
            float angleOffWind,
            float floor,
            float noGoDeg,
            float fadeDeg,
            float bonus,
            float bonusBandDeg)
        {
            // The curve is symmetric about the wind, so only the size of the angle matters.
            angleOffWind = Math.Abs(angleOffWind);

            // A zero fade makes a hard step at the no-go line.
            float t = fadeDeg <= 0f
                ? (angleOffWind >= noGoDeg ? 1f : 0f)
                : Angles.Clamp01((angleOffWind - (noGoDeg - fadeDeg)) / fadeDeg);

            // With no-go 45 and fade 5, an angle of 42.5 gives t 0.5, so half the floor.
            float result = Math.Max(vanillaFactor, floor * t);

            // Close-hauled bonus: full at the no-go line, following the fade
            // inside it and falling off across the band beyond it.
            if (bonus > 0f)
            {
                // Past the no-go line the bonus falls off across the band; inside it, it follows
                // t.
                float close = angleOffWind >= noGoDeg
                    ? (bonusBandDeg <= 0f
                        ? 0f
                        : Angles.Clamp01(1f - (angleOffWind - noGoDeg) / bonusBandDeg))
                    : t;
                result *= 1f + bonus * close;
            }

            // Capped at 1, but never below vanilla's own factor.
            return Math.Max(vanillaFactor, Math.Min(result, 1f));
        }
    }
}
