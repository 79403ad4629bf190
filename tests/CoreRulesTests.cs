/*
 * Runs the engine-free rules in Seamanship.Core directly, with fixed inputs and exact or ranged
 * expectations, so a change to a constant or a curve shows up here. Covered are wind level buckets
 * and weather floors, the seeded wind direction model, swell fade anchors, sail luff, yard angle,
 * slatting and the yard spring, windage shares, stress rates, tack detection and the telltale
 * ribbon's shape. Small helpers build inputs, such as sailed legs for the tack detector or ribbon
 * arrays. Others compare angles across the ±180° wrap with Angles.Delta, so a reading just past
 * the wrap is not taken as a full turn away.
 */
using System;
using Seamanship.Core;
using Xunit;

namespace Seamanship.Tests
{
    /// <summary>The rules of the engine-free Core classes, by area.</summary>
    public class CoreRulesTests
    {
        // === Wind levels

        [Theory]
        [InlineData(0.41f, WindLevel.Moderate, WindLevel.Moderate)] // over the edge, not cleared
        [InlineData(0.44f, WindLevel.Moderate, WindLevel.Fresh)]
        [InlineData(0.38f, WindLevel.Fresh, WindLevel.Fresh)]       // under the edge, not cleared
        [InlineData(0.36f, WindLevel.Fresh, WindLevel.Moderate)]
        [InlineData(0.90f, WindLevel.Light, WindLevel.Gale)]        // several edges at once
        public void LevelMovesOnlyOnceTheBoundaryIsCleared(float w, WindLevel previous, WindLevel expected)
            => Assert.Equal(expected, WindLevels.Resolve(w, previous, WeatherClass.Fair, 0.03f));

        /// <summary>
        /// Weather floors the level from below only: a wind of 0.1 is lifted to Strong in Storm and
        /// to Fresh in Rough, while a Gale stays a Gale under Rough.
        /// </summary>
        [Fact]
        public void StormAndRoughWeatherFloorTheLevelAndTheWind()
        {
            // Previous level Light and a wind of 0.1 would give a low level in Fair weather, so
            // the Strong result can only come from the Storm floor.
            Assert.Equal(WindLevel.Strong, WindLevels.Resolve(0.1f, WindLevel.Light, WeatherClass.Storm, 0.03f));
            Assert.Equal(WindLevel.Fresh, WindLevels.Resolve(0.1f, WindLevel.Light, WeatherClass.Rough, 0.03f));
            // A floor never lowers a level that is already above it.
            Assert.Equal(WindLevel.Gale, WindLevels.Resolve(0.95f, WindLevel.Gale, WeatherClass.Rough, 0.03f));
            // The floored wind itself buckets at the floor, so gust and stress levels follow it.
            Assert.Equal(WindLevel.Strong, WindLevels.Bucket(WindLevels.EffectiveWind(0.1f, 0.85f, WeatherClass.Storm)));
            // 0.1 × 0.85 is 0.085, far below Fresh, so Fresh here shows that EffectiveWind itself
            // applies the Rough floor before bucketing.
            Assert.Equal(WindLevel.Fresh, WindLevels.Bucket(WindLevels.EffectiveWind(0.1f, 0.85f, WeatherClass.Rough)));
            // In Fair weather the second argument scales the wind: 0.2 × 1.3 = 0.26.
            Assert.Equal(0.26f, WindLevels.EffectiveWind(0.2f, 1.3f, WeatherClass.Fair), 5);
            // 0.9 × 1.3 = 1.17, which is held at 1, so the effective wind never passes 1.
            Assert.Equal(1f, WindLevels.EffectiveWind(0.9f, 1.3f, WeatherClass.Fair));
        }

        // === Wind direction

        private static WindShiftParams Shifts(float eventChance)
            => new WindShiftParams { EventChance = new[] { eventChance, eventChance, eventChance, eventChance, eventChance } };

        /// <summary>
        /// The direction model must be a pure function of seed and time. A walk forward, a jump
        /// ahead and a look back all have to give the same answers as a fresh model asked once.
        /// </summary>
        [Fact]
        public void DirectionIsTheSameWhateverWasAskedBefore()
        {
            // The third argument gives a level number for each period index k. Here it cycles 1 to
            // 5, so neighbouring periods differ in level.
            WindDirectionModel Model(int seed) => new WindDirectionModel(seed, new WindShiftParams(), k => (int)(k % 5) + 1);
            var walked = Model(7);
            // Asks many earlier times in 37 s steps, so any state the model keeps from earlier
            // calls is exercised.
            for (double t = 0; t < 5000; t += 37) walked.Evaluate(t);
            double week = 7 * 24 * 3600.5;
            // A jump far ahead of the walk, before the earlier time is asked again.
            walked.Evaluate(week);

            Assert.Equal(Model(7).Evaluate(4321), walked.Evaluate(4321)); // back in time
            Assert.Equal(Model(7).Evaluate(week), walked.Evaluate(week));
            // A different seed must give a different angle at the same time.
            Assert.NotEqual(Model(8).Evaluate(week).AngleDeg, walked.Evaluate(week).AngleDeg);
        }

        /// <summary>
        /// With the event chance at zero on every level, each period holds one ordinary step whose
        /// angle moves over the transition and then holds.
        /// </summary>
        [Fact]
        public void OrdinaryStepEasesInOverItsTransition()
        {
            // Event chance 0 everywhere, and level 3 for every period.
            var m = new WindDirectionModel(3, Shifts(0f), _ => 3); // Fresh: 45 s, period 125 s
            // Start of period 4 with a 125 s period, so 500 s.
            double p = 4 * 125;
            // 22.5 s is half of the 45 s transition; 50 s is past it.
            WindShiftState start = m.Evaluate(p), mid = m.Evaluate(p + 22.5), done = m.Evaluate(p + 50);

            // The period starts where the last one settled, and is half way at half its time.
            Assert.Equal(m.Evaluate(p - 1).AngleDeg, start.AngleDeg, 3);
            // Transitioning is true at the start and half way, and false once the transition time
            // has run out.
            Assert.True(start.Transitioning && mid.Transitioning && !done.Transitioning);
            Assert.False(mid.IsEvent);
            Assert.NotEqual(0f, mid.StepDeg);
            // Half way in time the angle has moved exactly half the step. Unwrap keeps the
            // comparison clear of a 360° jump.
            Assert.Equal(start.AngleDeg + mid.StepDeg * 0.5f, Unwrap(mid.AngleDeg, start.AngleDeg), 3);
            // Once settled, the angle is the start plus the whole step.
            Assert.Equal(start.AngleDeg + mid.StepDeg, Unwrap(done.AngleDeg, start.AngleDeg), 3);
        }

        /// <summary>
        /// Returns angle as near plus Angles.Delta of their difference, so two readings either side
        /// of the wrap become close numbers.
        /// </summary>
        private static float Unwrap(float angle, float near) => near + Angles.Delta(angle - near);

        [Fact]
        public void SuddenShiftsFollowTheLevelsChanceSizeAndTime()
        {
            // Only the last level index has an event chance, and it is 1, so every Gale period
            // holds a sudden shift and no other level ever does.
            var p = new WindShiftParams { EventChance = new[] { 0f, 0f, 0f, 0f, 1f } };
            // The level function returns 9, which the model clamps to Gale, so every period takes
            // the fifth chance.
            var gale = new WindDirectionModel(5, p, _ => 9); // clamped to Gale
            // Level 1 takes the first chance of 0, so the same seed and times never give an event.
            var light = new WindDirectionModel(5, p, _ => 1);
            for (long k = 0; k < 20; k++)
            {
                // 3 s into each of twenty 125 s periods.
                double t = k * 125 + 3;
                WindShiftState s = gale.Evaluate(t);
                Assert.True(s.IsEvent);
                // A sudden shift turns between 40° and 110°, either way.
                Assert.InRange(Math.Abs(s.StepDeg), 40f, 110f);
                Assert.True(s.Transitioning);
                // Four seconds later, 7 s into the period, the event's transition is over.
                Assert.False(gale.Evaluate(t + 4).Transitioning); // Gale's 6 s
                Assert.False(light.Evaluate(t).IsEvent);
            }
        }

        /// <summary>
        /// Each weather name gets its own front offset, drawn from the seed alone.
        /// </summary>
        [Fact]
        public void EachWeatherHasItsOwnSeededFrontOffset()
        {
            var a = new WindDirectionModel(11, new WindShiftParams(), _ => 2);
            float rain = a.FrontOffsetDeg("Rain");
            Assert.InRange(Math.Abs(rain), 40f, 110f);
            // Same seed, different level function: the same offset, so levels play no part in it.
            Assert.Equal(rain, new WindDirectionModel(11, new WindShiftParams(), _ => 4).FrontOffsetDeg("Rain"));
            Assert.NotEqual(rain, a.FrontOffsetDeg("Clear"));
            // Bit 1 marks a negative offset and bit 2 a positive one, across six weather names.
            int sides = 0;
            foreach (string name in new[] { "Clear", "Rain", "ThunderStorm", "SnowStorm", "Misty", "Ashrain" })
                sides |= a.FrontOffsetDeg(name) < 0f ? 1 : 2;
            Assert.Equal(3, sides); // either way
        }

        // === Swell pacing

        [Fact]
        public void SwellFadeAnchors()
        {
            // Negative infinity marks no running fade and no weather change.
            double ninf = double.NegativeInfinity;
            // The step start is now rounded down to a multiple of the step length: 1234.5 with 100
            // gives 1200.
            double step = SwellPacing.StepStart(1234.5, 100);
            Assert.Equal(1200, step);
            // A fresh fade starts at the shared step.
            Assert.Equal(1200, SwellPacing.FadeAnchor(1234.5, step, ninf, ninf, 30));
            // One still running (started 1190, ends 1240) carries on from its start.
            Assert.Equal(1190, SwellPacing.FadeAnchor(1234.5, step, 1240, ninf, 50));
            // A weather change inside the step anchors the fade at the change, running fade or not;
            // one before the step, or not yet reached, does not.
            Assert.Equal(1210, SwellPacing.FadeAnchor(1234.5, step, 1240, 1210, 50));
            Assert.Equal(1200, SwellPacing.FadeAnchor(1234.5, step, ninf, 1150, 30));
            Assert.Equal(1200, SwellPacing.FadeAnchor(1234.5, step, ninf, 1300, 30));
            // Never later than now.
            Assert.Equal(1234.5, SwellPacing.FadeAnchor(1234.5, step, 1300, ninf, 10));
        }

        // === Sail trim

        [Fact]
        public void LuffRisesAcrossTheFadeInsideTheNoGoAngle()
        {
            // LuffAmount takes the wind angle, the no-go angle and the fade width. At or outside
            // the no-go angle the sail does not luff.
            Assert.Equal(0f, SailTrim.LuffAmount(45f, 40f, 10f));
            // The no-go edge itself still counts as outside.
            Assert.Equal(0f, SailTrim.LuffAmount(40f, 40f, 10f));
            // The sign is ignored: |−35| is half way across the 10° fade from 40° to 30°, giving
            // 0.5.
            Assert.Equal(0.5f, SailTrim.LuffAmount(-35f, 40f, 10f), 5);
            // Deeper than the fade, the luff is full.
            Assert.Equal(1f, SailTrim.LuffAmount(10f, 40f, 10f));
            // A zero fade turns the curve into a step: just inside the edge the luff is already
            // full.
            Assert.Equal(1f, SailTrim.LuffAmount(39.9f, 40f, 0f));
            // With a zero fade the edge itself still gives no luff.
            Assert.Equal(0f, SailTrim.LuffAmount(40f, 40f, 0f));
            // The same curve measures the bow's depth for the head-wind brake.
            Assert.Equal(0.5f, Windage.HeadDepth(35f, 40f, 10f), 5);
        }

        /// <summary>
        /// The yard follows the wind angle scaled by one minus the luff, keeping its sign.
        /// </summary>
        [Fact]
        public void YardTurnsTowardTheBowAsTheSailLuffs()
        {
            // Outside the no-go angle there is no luff, so the yard stays at the wind angle.
            Assert.Equal(-70f, SailTrim.YardAngle(-70f, 40f, 10f));
            // At 35° the luff is 0.5, so 35 × (1 − 0.5) = 17.5.
            Assert.Equal(17.5f, SailTrim.YardAngle(35f, 40f, 10f), 4);
            Assert.Equal(-17.5f, SailTrim.YardAngle(-35f, 40f, 10f), 4);
            // At 20° the luff is full, so the yard points straight at the bow.
            Assert.Equal(0f, SailTrim.YardAngle(20f, 40f, 10f));
        }

        /// <summary>
        /// SlatTarget gives a seeded, time-varying yard offset, but only just inside the no-go
        /// angle and with a non-zero last argument, which sets its size.
        /// </summary>
        [Fact]
        public void YardSlatsBothWaysOnlyInTheFirstDegreesOfTheStall()
        {
            // Just inside the edge, but the last argument is 0, so nothing happens.
            Assert.Equal(0f, SailTrim.SlatTarget(38f, 40f, 1f, 10, 1, 0f));   // slatting off
            Assert.Equal(0f, SailTrim.SlatTarget(41f, 40f, 1f, 10, 1, 7f));   // outside the no-go angle
            // At 30° the luff is full, so there is no slatting.
            Assert.Equal(0f, SailTrim.SlatTarget(30f, 40f, 1f, 10, 1, 7f));   // deep in the stall
            bool port = false, starboard = false;
            for (double t = 0; t < 20; t += 0.1)
            {
                // At −38°, just inside the edge, with the third argument at 1.
                float strong = SailTrim.SlatTarget(-38f, 40f, 1f, t, 99, 7f);
                // With the third argument at 1 the swing stays between half and all of the 7°
                // amplitude.
                Assert.InRange(Math.Abs(strong), 3.5f, 7f);
                // With the third argument at 0 it is halved, to between 1.75° and 3.5°.
                Assert.InRange(Math.Abs(SailTrim.SlatTarget(-38f, 40f, 0f, t, 99, 7f)), 1.75f, 3.5f);
                // The same inputs always give the same value, so the slatting is a function of
                // time and seed.
                Assert.Equal(strong, SailTrim.SlatTarget(-38f, 40f, 1f, t, 99, 7f));
                port |= strong < 0f;
                starboard |= strong > 0f;
            }
            // Over 20 s the yard has swung to both sides.
            Assert.True(port && starboard);
        }

        [Fact]
        public void YardSpringOvershootsThenSettles()
        {
            // A default YardSwing starts at rest with no offset.
            YardSwing swing = default;
            Assert.True(swing.AtRest);
            float peak = 0f;
            for (int i = 0; i < 50; i++)
            {
                // One second of 0.02 s steps toward a target of 10.
                swing.Step(10f, 0.02f);
                peak = Math.Max(peak, swing.Offset);
            }
            // Passing 11 shows the spring overshoots its target before settling.
            Assert.True(peak > 11f);
            Assert.False(swing.AtRest);
            // Five more seconds in 0.05 s steps.
            for (int i = 0; i < 100; i++) swing.Step(10f, 0.05f);
            Assert.True(swing.AtRest);
            // Once at rest the offset is exactly the target, not merely close to it.
            Assert.Equal(10f, swing.Offset);
        }

        // === Windage

        [Fact]
        public void WindageSharesAndTheHeadWindBrakesFloor()
        {
            // The first flag gives a share of 1, the second gives the third argument, and neither
            // gives the fourth.
            Assert.Equal(1f, Windage.SailFactor(true, false, 0.75f, 0.5f));
            Assert.Equal(0.75f, Windage.SailFactor(false, true, 0.75f, 0.5f));
            Assert.Equal(0.5f, Windage.SailFactor(false, false, 0.75f, 0.5f));

            // Above the fourth argument of 0.5 there is a brake. These inputs give 0.2.
            Assert.Equal(0.2f, Windage.HeadWindBrake(3f, 2f, 0.1f, 0.5f), 5);
            // Just above 0.5, the brake is held at the third argument, 0.1, rather than falling
            // toward zero.
            Assert.Equal(0.1f, Windage.HeadWindBrake(0.6f, 2f, 0.1f, 0.5f), 5); // stops at the floor
            // At or below the fourth argument there is no brake, including for negative input.
            Assert.Equal(0f, Windage.HeadWindBrake(0.5f, 2f, 0.1f, 0.5f));
            Assert.Equal(0f, Windage.HeadWindBrake(-1f, 2f, 0.1f, 0.5f));
        }

        // === Stress

        [Fact]
        public void StressBuildsPerCaseAndDrainsOtherwise()
        {
            // Rate takes the level, two sail flags, the wind angle, the skill's share and the
            // parameters. With default parameters, full sail fills stress in 180 s at Fresh, 60 s
            // at Strong and 25 s at Gale.
            var p = new StressParams();
            Assert.Equal(1f / 180f, StressModel.Rate(WindLevel.Fresh, true, false, 60f, 1f, p), 6);
            Assert.Equal(1f / 60f, StressModel.Rate(WindLevel.Strong, true, false, 60f, 1f, p), 6);
            Assert.Equal(1f / 25f, StressModel.Rate(WindLevel.Gale, true, false, 60f, 1f, p), 6);
            // Under the second sail flag a Gale fills it in 120 s.
            Assert.Equal(1f / 120f, StressModel.Rate(WindLevel.Gale, false, true, 60f, 1f, p), 6);
            // The skill's share scales the build-up only.
            Assert.Equal(0.8f / 60f, StressModel.Rate(WindLevel.Strong, true, false, 60f, 0.8f, p), 6);
            // Less off a close reach, some way before the wind.
            float run = StressModel.Rate(WindLevel.Strong, true, false, 180f, 1f, p);
            // At 180°, running before the wind, stress still builds, but more slowly than at 60°.
            Assert.InRange(run, 0.0001f, 1f / 60f - 0.001f);

            // Every case without build-up drains at one twentieth per second.
            float drain = -1f / 20f;
            // The skill share of 0.8 leaves the drain untouched.
            Assert.Equal(drain, StressModel.Rate(WindLevel.Strong, false, true, 60f, 0.8f, p), 6);
            // Moderate never builds stress.
            Assert.Equal(drain, StressModel.Rate(WindLevel.Moderate, true, false, 60f, 1f, p), 6);
            Assert.Equal(drain, StressModel.Rate(WindLevel.Gale, false, false, 60f, 1f, p), 6); // bare poles
            // At 0°, head to wind, a Gale under full sail still drains.
            Assert.Equal(drain, StressModel.Rate(WindLevel.Gale, true, false, 0f, 1f, p), 6); // head to wind
            // A fill time of zero turns off build-up at Strong, so it drains.
            p.StrongFullSeconds = 0f;
            Assert.Equal(drain, StressModel.Rate(WindLevel.Strong, true, false, 60f, 1f, p), 6);
        }

        // === Tacks

        // Tacks over legs of (seconds, wind angle at the end) at 10 Hz, turning evenly through each.
        private static int Tacks(float speed, params float[] legs)
        {
            // A fresh detector for each run, updated at 10 Hz.
            var d = new TackDetector();
            int n = 0;
            // awa starts at the first leg's end angle, so the first leg sails steadily on that
            // side.
            float t = 0f, awa = legs[1];
            for (int i = 0; i < legs.Length; i += 2)
            {
                float from = awa;
                for (float s = 0f; s < legs[i]; s += 0.1f, t += 0.1f)
                {
                    // Moves from the previous leg's end toward this leg's end along the shorter
                    // way round, reaching it on the leg's last sample.
                    awa = Angles.Delta(from + Angles.Delta(legs[i + 1] - from) * (s + 0.1f) / legs[i]);
                    // Update is given time, wind angle, speed and two further fixed arguments, and
                    // returns true at the moment a tack counts.
                    if (d.Update(t, awa, speed, 1f, true)) n++;
                }
            }
            return n;
        }

        [Fact]
        public void TackPaysOnceThroughTheWindOnly()
        {
            // Steady at 50°, turning to −50° in 5 s, then steady again: one tack.
            Assert.Equal(1, Tacks(3f, 20, 50, 5, -50, 20, -50));
            // The same turn back again counts a second tack.
            Assert.Equal(2, Tacks(3f, 20, 50, 5, -50, 20, -50, 5, 50, 20, 50));
            Assert.Equal(0, Tacks(0.5f, 20, 50, 5, -50, 20, -50));             // too slow to sail
            Assert.Equal(0, Tacks(3f, 20, 150, 5, -150, 20, -150));            // gybe through 180
            Assert.Equal(0, Tacks(3f, 20, 50, 3, 5, 60, 5, 3, -50, 20, -50));  // held head to wind
            Assert.Equal(0, Tacks(3f, 20, 50, 2, -25, 2, 25, 2, -25, 20, 50)); // wobbling across
        }

        /// <summary>
        /// Reset makes the detector forget which side it was on, so a start on the other side is
        /// not taken as a tack.
        /// </summary>
        [Fact]
        public void ResetForgetsTheSideSailed()
        {
            var d = new TackDetector();
            // Twenty seconds steady at 50° and 3 kt, enough to set the side.
            for (float t = 0; t < 20; t += 0.1f) d.Update(t, 50f, 3f, 1f, true);
            d.Reset();
            bool tack = false;
            // Twenty seconds on the opposite side after the reset must not count.
            for (float t = 20; t < 40; t += 0.1f) tack |= d.Update(t, -50f, 3f, 1f, true);
            Assert.False(tack);
        }

        // === Telltale

        private static (float[] along, float[] down, float[] side) Ribbon(float strength, float time, float phase = 0f)
        {
            // Thirteen points along the ribbon, from root at index 0 to tip at index 12.
            var r = (new float[13], new float[13], new float[13]);
            // CentreLine fills the along, down and side coordinates for each point.
            Telltale.CentreLine(strength, time, phase, r.Item1, r.Item2, r.Item3);
            return r;
        }

        [Fact]
        public void RibbonHangsInLightAirAndStreamsInStrong()
        {
            var hang = Ribbon(0f, 3f);
            // With no wind the tip hangs well down and hardly moves along.
            Assert.True(hang.down[12] > 0.7f && Math.Abs(hang.along[12]) < 0.01f);
            var stream = Ribbon(1f, 3f);
            // In strong wind the tip reaches out along the wind and barely drops.
            Assert.True(stream.along[12] > 0.55f && stream.down[12] < 0.1f);
            // Flutter: the tip swings harder in strong wind, and moves with time and phase.
            float Swing(float s) { float m = 0f; for (float t = 0; t < 3; t += 0.05f) m = Math.Max(m, Math.Abs(Ribbon(s, t).side[12])); return m; }
            // The tip's largest sideways swing over 3 s at full strength is more than twice that
            // at 0.1.
            Assert.True(Swing(1f) > 2f * Swing(0.1f));
            // A tenth of a second later the side offset has changed.
            Assert.NotEqual(stream.side[12], Ribbon(1f, 3.1f).side[12]);
            // So does it for a different phase at the same time.
            Assert.NotEqual(stream.side[12], Ribbon(1f, 3f, 1f).side[12]);
        }

        [Fact]
        public void RibbonKeepsItsLengthInsideTheBounds()
        {
            // Sweeps strength, time and phase together over their ranges.
            for (float s = 0f; s <= 1f; s += 0.1f)
                for (float t = 0f; t < 10f; t += 0.37f)
                {
                    var r = Ribbon(s, t, t * 0.7f);
                    // The root is fixed at the origin whatever the inputs.
                    Assert.Equal(0f, r.along[0] + r.down[0] + r.side[0]);
                    double length = 0;
                    for (int i = 0; i < 13; i++)
                    {
                        // No coordinate of any point reaches 0.825.
                        Assert.True(Math.Abs(r.along[i]) < 0.825f && Math.Abs(r.down[i]) < 0.825f && Math.Abs(r.side[i]) < 0.825f);
                        if (i > 0)
                            length += Math.Sqrt(Sq(r.along[i] - r.along[i - 1]) + Sq(r.down[i] - r.down[i - 1]) + Sq(r.side[i] - r.side[i - 1]));
                    }
                    // The summed segment lengths stay 0.75 to three decimals, so bending never
                    // stretches or shrinks the ribbon.
                    Assert.Equal(0.75, length, 3);
                }
        }

        private static double Sq(double v) => v * v;
    }
}
