/*
 * Drives voyages built by Host through fixed frames and longer sails, reads the wind that EnvMan
 * reports as a yaw, and checks the mod's wind system against it. The tests cover how the wind
 * veers and backs within a turning cap, how it is handed back to the game and retaken, how weather
 * changes ease in an offset, how exposure and storms set the wind level, how gusts agree for every
 * probe, and where the swell's fade is anchored. Host.Set applies a config value for the span of a
 * using block. Host.Log gathers the messages that the assertions search.
 */
using System;
using System.Text.RegularExpressions;
using Seamanship.Core;
using Seamanship.Example;
using Seamanship.Wind;
using UnityEngine;
using Xunit;

namespace Seamanship.Tests
{
    /// <summary>Wind shifts, fronts, levels, gusts and the swell's retimed fade.</summary>
    public class WindTests
    {
        /// <summary>Where the wind blows toward, in degrees (0 = +Z), as EnvMan gives it.</summary>
        public static float Toward() => Yaw(EnvMan.instance.GetWindDir());

        /// <summary>Where the game's own target wind blows toward.</summary>
        public static float GameToward() => Yaw(EnvMan.instance.m_windDir2);

        /// <summary>
        /// Atan2 of x over z puts 0° on +Z and 90° on +X, so a direction of (1, 0, 0) reads as 90°.
        /// </summary>
        private static float Yaw(Vector3 dir) => Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;

        /// <summary>Sails to the given game period boundary (125 s periods) plus some seconds.</summary>
        internal static void SailPastBoundary(Voyage voyage, double after, long boundary = 0)
        {
            double now = WindSystem.Now;
            // With no boundary given, this takes the next multiple of 125 after now: for now =
            // 260, 260 / 125 truncates to 2, giving 375, so with after = 20 the voyage sails 135
            // s.
            boundary = boundary != 0 ? boundary : ((long)now / 125 + 1) * 125;
            voyage.Sail((float)(boundary + after - now));
        }

        [Fact]
        public void WindVeersAndBacksWithinTheTurnCapAndOffFollowsTheGamesRoll()
        {
            Voyage v = Host.NewVoyage("--seed 3");
            // last feeds the rate for each frame, and periodStart feeds the net turn across each
            // 125 s period.
            float last = Toward(), periodStart = last, maxRate = 0f;
            long period = (long)WindSystem.Now / 125;
            int veers = 0, backs = 0;
            for (int i = 0; i < 75000; i++) // 1500 s, a dozen periods
            {
                v.Frame(0.02f);
                float now = Toward();
                // The change over one 0.02 s frame, divided by that frame, gives degrees per
                // second.
                maxRate = Math.Max(maxRate, Math.Abs(Angles.Delta(now - last)) / 0.02f);
                last = now;
                // On entering a new period, a net turn beyond 1° counts as a veer if positive or a
                // back if negative; smaller turns count as neither.
                if ((long)WindSystem.Now / 125 != period)
                {
                    float turned = Angles.Delta(now - periodStart);
                    veers += turned > 1f ? 1 : 0;
                    backs += turned < -1f ? 1 : 0;
                    period = (long)WindSystem.Now / 125;
                    periodStart = now;
                }
            }
            Assert.True(veers > 0 && backs > 0, $"veers {veers}, backs {backs}");
            // The fastest frame must stay within the 45°/s cap, with 0.01 of slack, and above 0.01
            // to show the wind really moved.
            Assert.InRange(maxRate, 0.01f, 45.01f);

            // Debug wind hands the wind back; taking it again swings at the capped rate.
            EnvMan.instance.m_debugWindAngle = Toward() + 180f;
            EnvMan.instance.m_debugWind = true;
            v.Sail(20f);
            Assert.Contains("Wind handed back to the game: debug wind is set.", Host.Log);
            Assert.Equal(0f, Angles.Delta(Toward() - EnvMan.instance.m_debugWindAngle), 0.5f);
            EnvMan.instance.m_debugWind = false;
            maxRate = 0f;
            // Over these 5 s the wind is retaken. A top rate from 44 to 45.01 °/s shows it swung
            // at the cap instead of snapping.
            for (int i = 0; i < 250; i++)
            {
                last = Toward();
                v.Frame(0.02f);
                maxRate = Math.Max(maxRate, Math.Abs(Angles.Delta(Toward() - last)) / 0.02f);
            }
            Assert.Contains("Wind shifts resumed.", Host.Log);
            Assert.InRange(maxRate, 44f, 45.01f);

            // Off: the game's own direction, steady through its period and snapping at the next.
            using (Host.Set(ModConfig.ShiftsEnabled, false))
            {
                // 20 s past a boundary the reading matches the game's target, and 90 s more
                // reaches 110 s, still inside the 125 s period, so the reading must not move. The
                // next boundary must turn it by more than 1°.
                SailPastBoundary(v, 20);
                float early = Toward();
                Assert.Equal(0f, Angles.Delta(early - GameToward()), 0.1f);
                v.Sail(90f);
                Assert.Equal(early, Toward(), 0.1f);
                SailPastBoundary(v, 20);
                Assert.Equal(0f, Angles.Delta(Toward() - GameToward()), 0.1f);
                Assert.True(Math.Abs(Angles.Delta(Toward() - early)) > 1f);
            }
        }

        [Theory]
        [InlineData("edge of the world")]
        [InlineData("Moder's power is active")]
        public void WindIsHandedBackAtTheEdgeAndUnderModersPower(string reason)
        {
            Voyage v = Host.NewVoyage().Sail(2f);
            // Cause turns on or off the chosen condition: the ship at x = 13000 for the world's
            // edge, or the helm's wind control for Moder's power. Returning to x = 0 keeps the
            // ship's height.
            void Cause(bool on)
            {
                if (reason == "edge of the world")
                {
                    v.Ship.transform.position = new Vector3(on ? 13000f : 0f, v.Ship.transform.position.y, 0f);
                }
                else
                {
                    v.Helm.m_windControl = on;
                }
            }
            Cause(true);
            SailPastBoundary(v, 20); // the game's own change of direction has faded in
            Assert.Contains("Wind handed back to the game: " + reason + ".", Host.Log);
            // Owned stays false for as long as the game holds the wind.
            Assert.False(WindSystem.Owned);
            Assert.Equal(0f, Angles.Delta(Toward() - GameToward()), 0.1f);
            Cause(false);
            // One second without the condition is enough for the wind to be retaken.
            v.Sail(1f);
            Assert.Contains("Wind shifts resumed.", Host.Log);
            Assert.True(WindSystem.Owned);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AChangeOfWeatherTurnsTheWindToItsOffsetEased(bool fronts)
        {
            Voyage v = Host.NewVoyage("--weather Clear,Rain@100 --seed 7"); // Clear -42°, Rain +70°
            using (Host.Set(ModConfig.FrontShiftsEnabled, fronts))
            {
                // Stopping 0.1 s before the change at 100 s leaves the wind settled on Clear's
                // offset.
                v.Sail(99.9f);
                // A fresh model on the same seed and shift settings reproduces each weather's
                // front offset. With fronts off, both expected offsets are zero.
                var model = new WindDirectionModel(WindSystem.Seed, ModConfig.ShiftParams(), _ => 1);
                float clear = fronts ? model.FrontOffsetDeg("Clear") : 0f, rain = fronts ? model.FrontOffsetDeg("Rain") : 0f;
                // Subtracting the base shift angle leaves only the weather's part of the
                // direction.
                float Offset() => Angles.Delta(Toward() - WindSystem.Shift.AngleDeg);

                Assert.Equal(0f, Angles.Delta(Offset() - clear), 0.5f);
                v.Sail(1f);
                // 0.9 s into the change, the offset may have covered at most a tenth of the gap
                // plus 0.5°. With Clear at -42° and Rain at +70°, that is 11.2 + 0.5 = 11.7°.
                Assert.True(Math.Abs(Angles.Delta(Offset() - clear)) <= 0.1f * Math.Abs(Angles.Delta(rain - clear)) + 0.5f);
                v.Sail(30f);
                Assert.Equal(0f, Angles.Delta(Offset() - rain), 0.5f);
            }
        }

        [Fact]
        public void StormsNeverReadBelowStrongAndExposureSetsTheLevel()
        {
            Voyage v = Host.NewVoyage("--weather ThunderStorm --biome Mistlands");
            using (Host.Set(ModConfig.ExposureMistlands, 0.2f))
            {
                v.Sail(2f); // the biome's exposure is looked up every 2 s
                // Exposure 0.2 alone keeps the level at Moderate or below, as the later drop
                // shows, yet a ThunderStorm must read Strong every second for 30 s.
                for (int i = 0; i < 30; i++)
                {
                    Assert.Equal("Strong", v.Sail(1f).Read().Level);
                }
                // Naming only SnowStorm as a storm lifts the floor from ThunderStorm, so within 3
                // s the level falls back to what exposure gives.
                using (Host.Set(ModConfig.StormEnvironments, "SnowStorm"))
                {
                    v.Sail(3f);
                    Assert.True(WindSystem.Local.Level <= WindLevel.Moderate);
                }
            }
            using (Host.Set(ModConfig.ExposureMistlands, 10f))
            {
                Assert.Equal("Gale", v.Sail(3f).Read().Level);
            }
        }

        [Fact]
        public void GustsBlowFromFreshUpwardTheSameForEveryProbe()
        {
            Voyage v = Host.NewVoyage("--biome Mistlands");
            // This probe stands at another position and must still see the identical gust. The
            // next assertion shows the gust is fixed by time, seed, level and params alone.
            var elsewhere = new WindProbe();
            int gusts = 0;
            using (Host.Set(ModConfig.ExposureMistlands, 10f))
            {
                v.Sail(2f);
                for (int i = 0; i < 200; i++)
                {
                    v.Sail(1f);
                    elsewhere.Update(new Vector3(800f, 0f, -300f));
                    GustState g = WindSystem.Local.Gust;
                    Assert.Equal(WindLevel.Gale, WindSystem.Local.Level);
                    Assert.Equal(g, elsewhere.Gust);
                    Assert.Equal(g, Gusts.Evaluate(WindSystem.Now, WindSystem.Seed, WindLevel.Gale, new GustParams()));
                    // The gust is added to the wind the boat sails in.
                    Assert.Equal(Mathf.Min(1f, WindSystem.BaseIntensity + g.Strength), EnvMan.instance.GetWindIntensity(), 4);
                    gusts += g.Active ? 1 : 0;
                }
            }
            Assert.True(gusts > 0);
            using (Host.Set(ModConfig.ExposureMistlands, 0.2f))
            {
                // Two seconds let the exposure lookup pick up the lower value before the checks
                // begin.
                v.Sail(2f);
                for (int i = 0; i < 100; i++)
                {
                    v.Sail(1f);
                    Assert.True(WindSystem.Local.Level <= WindLevel.Moderate);
                    Assert.False(WindSystem.Local.Gust.Active);
                }
            }
        }

        [Fact]
        public void SwellFadesFromOneWindToTheNextFromTheSharedStep()
        {
            Voyage v = Host.NewVoyage("--weather Clear,Rain@150.3");
            EnvMan env = EnvMan.instance;
            int changes = 0;
            using (Host.Set(ModConfig.LogSeaStateSeconds, 5f))
            {
                // Each pass waits frame by frame for a change in the game's target wind. The loop
                // stops after the change that comes with Rain.
                for (bool rain = false; !rain; changes++)
                {
                    Vector4 target = env.m_windDir2;
                    do
                    {
                        v.Frame(0.02f);
                    }
                    while (env.m_windDir2 == target);
                    // Each change of the game's wind starts (or carries on) a fade from the start of the
                    // 15 s step it falls in (125 / 8), on network time; a change of weather from itself.
                    rain = env.GetCurrentEnvironment().m_name == "Rain";
                    // If the step began at 30 s and now is 40 s, the expected fade is 10 / 15 ≈
                    // 0.67.
                    double anchor = rain ? WindSystem.Now : SwellPacing.StepStart(WindSystem.Now, 15);
                    env.GetWindData(out _, out _, out float fade);
                    Assert.True(env.m_windTransitionTimer >= 0f, "The swell jumped to the new wind at " + WindSystem.Now);
                    Assert.Equal((float)(WindSystem.Now - anchor) / 15f, fade, 0.01f);
                }
            }
            // changes counts every change observed, including the one that brought Rain.
            Assert.True(changes > 5);
            // With LogSeaStateSeconds at 5, the log must hold a sea-state line for Clear that
            // gives the fade, the bearing and a percentage.
            Assert.Matches(new Regex(@"Sea state: weather Clear, .* fading to \d\.\d\d toward \d+° \(\d+%\)"), Host.Log);
        }
    }
}
