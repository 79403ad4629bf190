using System;

namespace Seamanship.Core
{
    /// <summary>
    /// When the swell's cross-fade counts as started, on network time, so every machine's sea
    /// fades together whenever its own game noticed the change.
    /// </summary>
    public static class SwellPacing
    {
        /// <summary>The start of the step of stepSeconds that now falls in.</summary>
        public static double StepStart(double now, long stepSeconds)
        {
            double step = Math.Max(1L, stepSeconds);
            return Math.Floor(now / step) * step;
        }

        /// <summary>
        /// The moment the fade the game has just begun counts as started:
        /// - a weather change inside this step (weatherChangedAt in step..now) anchors the fade at
        ///   the change itself. UpdateWeather stamps the change on network time the moment the
        ///   environment switches, the same moment on every machine, and the new weather brings a
        ///   new sea, so it fades over the whole span from then rather than jumping part way in
        ///   from the earlier step start, and it does not carry on an older fade;
        /// - otherwise, while the previous fade is still running (now before previousFadeEnd),
        ///   the fade carries on from where that one had reached, so it keeps its start;
        /// - otherwise the start of the step.
        /// Never later than now.
        /// </summary>
        public static double FadeAnchor(
            double now, double step, double previousFadeEnd, double weatherChangedAt, double span)
        {
            double anchor;
            if (weatherChangedAt >= step && weatherChangedAt <= now) anchor = weatherChangedAt;
            else if (now < previousFadeEnd) anchor = previousFadeEnd - span;
            else anchor = step;
            return Math.Min(anchor, now);
        }
    }
}
