using System;

namespace Seamanship.Core
{
    /// <summary>The masthead ribbon's centre line.</summary>
    public static class Telltale
    {
        const int Stations = 12;

        /// <summary>
        /// The ribbon's length. Each station lies at most this far from the anchor, inside the
        /// mesh's 0.825 m bounds with room for the strip's half-width.
        /// </summary>
        const float Length = 0.75f;

        /// <summary>
        /// Fills stations 0 (root, at the anchor) to 12 (tip), in metres: along = downwind,
        /// down = below the anchor, side = across the wind. Built from equal segments, so the
        /// length holds. Each segment stands out from hanging toward downwind as drag beats
        /// weight (tan = 11 strength², about 45° at 0.3), and swings sideways on a wave running
        /// to the tip, its swing growing toward the tip and with strength, its pace with strength.
        /// </summary>
        public static void CentreLine(float strength, float time, float phase, float[] along, float[] down, float[] side)
        {
            float s = Angles.Clamp01(strength);
            double lift = Math.Atan(11.0 * s * s);
            double swing = (6.0 + 29.0 * s) * Math.PI / 180.0;
            double pace = 2.0 + 12.0 * s;
            const double segment = Length / Stations;

            along[0] = down[0] = side[0] = 0f;
            double x = 0d, y = 0d, z = 0d;
            for (int i = 0; i < Stations; i++)
            {
                // The segment's middle sets its swing; the wave moves tipward as time grows.
                double f = (i + 0.5) / Stations;
                double psi = swing * f * Math.Sin(pace * time - 0.6 * i + phase);
                x += segment * Math.Sin(lift) * Math.Cos(psi);
                y += segment * Math.Cos(lift) * Math.Cos(psi);
                z += segment * Math.Sin(psi);
                along[i + 1] = (float)x;
                down[i + 1] = (float)y;
                side[i + 1] = (float)z;
            }
        }
    }
}
