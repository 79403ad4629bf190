using System;
using System.Collections.Generic;
using System.Linq;
using Seamanship.Core;
using Seamanship.Example;
using Seamanship.Ships;
using UnityEngine;
using Xunit;

namespace Seamanship.Tests
{
    /// <summary>Handling, sail, windage and overpressing, then Hull's and UpwindCurve's rules.</summary>
    public class ShipTests
    {
        /// <summary>
        /// A new voyage in the game's steady debug wind (the plug-in leaves it to the game), so the
        /// helm holds her angle and runs compare alike, whatever the seeded wind does at this point
        /// of the process's clock (it runs on from voyage to voyage).
        /// </summary>
        internal static Voyage Steady(string args)
        {
            Voyage voyage = Host.NewVoyage(args);
            Vector3 toward = EnvMan.instance.GetWindDir();
            EnvMan.instance.m_debugWind = true;
            EnvMan.instance.m_debugWindAngle = Mathf.Atan2(toward.x, toward.z) * Mathf.Rad2Deg;
            EnvMan.instance.m_debugWindIntensity = 0.4f;
            return voyage;
        }

        /// <summary>The voyage's readings every half second.</summary>
        internal static List<Reading> Trace(Voyage voyage, float seconds)
            => Enumerable.Range(0, (int)(seconds * 2)).Select(_ => voyage.Sail(0.5f).Read()).ToList();

        [Fact]
        public void UpwindFloorDrivesHerCloseHauled()
        {
            float on = Steady("--angle 45").Sail(60).Read().Knots;
            using (Host.Set(ModConfig.UpwindEnabled, false))
            {
                Assert.True(on > Steady("--angle 45").Sail(60).Read().Knots + 1f);
            }
        }

        [Fact]
        public void SailLuffsAndYardSlatsNearTheNoGoZoneOnly()
        {
            Voyage voyage = Steady("--angle 38");
            List<Reading> close = Trace(voyage, 30);
            Assert.All(close, r => Assert.True(r.Luff > 0.1f));
            Assert.True(close.Max(r => r.Yard) > 3f && close.Min(r => r.Yard) < -3f);
            // Vanilla trims to the yard's wind, but the real wind is back once it is done.
            Vector4 wind = EnvMan.instance.m_wind;
            voyage.Ship.UpdateSail(0.02f);
            Assert.Equal(wind, EnvMan.instance.m_wind);

            Reading beam = Steady("--angle 90").Sail(30).Read();
            Assert.Equal(0f, beam.Luff);
            Assert.Equal(0f, beam.Yard);
        }

        [Fact]
        public void LuffingSailSoundsLouder()
        {
            Voyage voyage = Steady("--angle 35").Sail(20);
            Reading luffing = voyage.Read();
            Assert.True(luffing.Luff > 0.1f);
            Assert.Equal(0.5f * (1f + 0.6f * luffing.Luff), luffing.SailVolume, 3); // boost 0.6 at full luff
            Assert.Equal(0.5f, voyage.Ship.GetComponent<ShipEffects>().m_sailBaseVol); // put back after the update
            using (Host.Set(ModConfig.LuffSoundBoost, 0f))
            {
                Assert.Equal(0.5f, voyage.Sail(1).Read().SailVolume);
            }
        }

        [Fact]
        public void WeatherParticlesAreCarriedHarderOnlyDuringTheUpdate()
        {
            Host.NewVoyage("--weather ThunderStorm").Sail(5);
            GlobalWind particles = Camera.main.GetComponentInChildren<GlobalWind>();
            particles.UpdateWind();
            float boosted = particles.m_appliedVelocity.magnitude;
            Assert.Equal(1f, particles.m_multiplier);
            using (Host.Set(ModConfig.ParticleWindBoost, 0f))
            {
                particles.UpdateWind();
                Assert.Equal(EnvMan.instance.GetWindIntensity(), particles.m_appliedVelocity.magnitude, 3);
                Assert.True(boosted > particles.m_appliedVelocity.magnitude * 1.05f);
            }
        }

        [Fact]
        public void SailForceSettingDrivesHerHarder()
        {
            float normal = Steady("").Sail(30).Read().Knots;
            using (Host.Set(ModConfig.HandlingSailForce, 2f))
            {
                Voyage voyage = Steady("").Sail(30);
                Assert.True(voyage.Read().Knots > normal + 2f);
                Assert.Equal(1.8f, voyage.Ship.m_sailForceFactor); // the prefab's own, put back after each step
            }
        }

        [Fact]
        public void KeelHoldsHerAgainstSideSlip()
        {
            // The only test on a raft, so the hull's figures are logged in it whatever ran before.
            float keel = Steady("--ship Raft --angle 90").Sail(30).Read().Drift;
            Assert.Contains("Hull Raft: 4.0 m", Host.Log);
            using (Host.Set(ModConfig.HandlingKeel, false))
            {
                Assert.True(Steady("--ship Raft --angle 90").Sail(30).Read().Drift < 5f * keel);
            }
        }

        [Fact]
        public void CrewOnDeckPaddleAndAreCounted()
        {
            Voyage voyage = Host.NewVoyage("--deck --sail Slow");
            Player me = Player.m_localPlayer;
            Assert.Equal(0, me.m_zanim.GetInt("crafting"));
            voyage.Sail(2);
            Assert.Equal(0.5f, voyage.Ship.m_stearForce); // the keel takes it each step, and it is put back after
            Assert.Equal(1, me.m_nview.GetZDO().GetInt("Seamanship_Paddling".GetStableHashCode()));
            Assert.Equal(3, me.m_zanim.GetInt("crafting"));

            Reading solo = Steady("--sail Slow").Sail(30).Read(), crew = Steady("--crew 3 --sail Slow").Sail(30).Read();
            Assert.Matches(@"^\d+\.\d kt$", solo.HudSpeed);
            Assert.Matches(@"^\d+\.\d kt x4$", crew.HudSpeed);
            Assert.True(crew.Knots > solo.Knots + 0.5f);
        }

        [Fact]
        public void WindagePushesToLeewardAndBrakesHeadToWindDownToTheMinimum()
        {
            // The keel holds most of the leeward push off, but not all of it.
            Assert.True(Steady("--angle 90").Sail(30).Read().Drift < -0.02f);
            using (Host.Set(ModConfig.WindageEnabled, false))
            {
                Assert.Equal(0f, Steady("--angle 90").Sail(30).Read().Drift, 3);
            }
            // Head to wind from t 40: the brake takes her down to 0.5 m/s by t 47, but no further
            // (she would still make over 1 m/s without it, and would stop dead without the floor).
            using (Host.Set(ModConfig.WindageHeadWind, 5f))
            {
                float speed = Steady("--angle 70,0@40").Sail(48).Read().Knots / Hull.KnotsPerMetrePerSecond;
                Assert.InRange(speed, 0.45f, 0.5f);
            }
        }

        [Fact]
        public void OverpressingDamagesTheHullToItsFloorUntilReefed()
        {
            using (Host.Set(ModConfig.StressStrongFullSeconds, 25f))
            using (Host.Set(ModConfig.StressDamageInterval, 0.5f))
            using (Host.Set(ModConfig.StressDamagePercent, 20f))
            using (Host.Set(ModConfig.StressMinHullPercent, 50f))
            {
                Voyage voyage = Host.NewVoyage("--weather ThunderStorm --sail Full,Slow@60 --angle 70");
                Reading pressed = voyage.Sail(59).Read();
                Assert.Equal(1f, pressed.Stress);
                Assert.Equal(50f, pressed.HullPercent, 2);
                Assert.Contains("[Sound] sfx_wood_hit", Host.Log);
                Assert.Contains("[Sound] sfx_wood_break", Host.Log);

                Assert.Equal(0f, voyage.Sail(30).Read().Stress);
                Assert.Equal(0f, voyage.Ship.m_nview.GetZDO().GetFloat(ShipState.StressKey, -1f)); // synced
            }
        }

        [Fact]
        public void StressIsFeltAtTheHelm()
        {
            const string Groan = "The rigging groans. Reef the sail!";
            using IDisposable strong = Host.Set(ModConfig.StressStrongFullSeconds, 25f);
            Voyage voyage = Host.NewVoyage("--weather ThunderStorm --angle 70").Sail(5);
            Assert.DoesNotContain(Groan, Host.Log);
            Assert.Equal(0f, GameCamera.instance.m_lastShake);
            voyage.Sail(30);
            Assert.Contains("[Message Center] " + Groan, Host.Log);
            Assert.True(GameCamera.instance.m_lastShake > 0f);
        }

        // === Hull rules

        [Fact]
        public void PaddleSpeedCountsHandsUpToTheSeats()
        {
            var p = new HullParams();
            float solo = Hull.PaddleSpeed(20f, false, 1, p);
            Assert.Equal(2.8f, solo * Hull.KnotsPerMetrePerSecond, 3);
            Assert.Equal(solo, Hull.PaddleSpeed(20f, false, 0, p));                            // none paddles as one
            Assert.Equal(solo * MathF.Pow(2f, 0.33f), Hull.PaddleSpeed(20f, false, 2, p), 4);  // sub-linear
            Assert.Equal(Hull.PaddleSpeed(20f, false, 7, p), Hull.PaddleSpeed(20f, false, 99, p)); // 7 seats
            Assert.True(Hull.PaddleSpeed(20f, false, 7, p) > Hull.PaddleSpeed(20f, false, 6, p));
            Assert.Equal(2, Hull.Seats(7.5f, p));
            Assert.Equal(1, Hull.Seats(1f, p));
            Assert.Equal(8, Hull.Seats(60f, p));
            // Solo speed held between its bounds, a raft slower.
            Assert.Equal(2f, Hull.PaddleSpeed(60f, false, 1, p) * Hull.KnotsPerMetrePerSecond, 3);
            Assert.Equal(3.5f * 0.8f, Hull.PaddleSpeed(4f, true, 1, p) * Hull.KnotsPerMetrePerSecond, 3);
        }

        [Fact]
        public void KeelShareIsFrameRateIndependentAndFollowsTheGripSetting()
        {
            float grip = Hull.KeelGrip(3f, 20f, new HullParams());
            float half = Hull.KeelShare(grip, 0.01f);
            Assert.Equal(Hull.KeelShare(grip, 0.02f), 1f - (1f - half) * (1f - half), 5);
            Assert.Equal(0f, Hull.KeelShare(0f, 0.02f));
            Assert.Equal(0f, Hull.KeelShare(grip, 0f));
            using (Host.Set(ModConfig.HandlingKeelGrip, 2f))
            {
                Assert.Equal(0.8f, ModConfig.HullParams().KeelGripStill, 5);
                Assert.Equal(grip * 2f, Hull.KeelGrip(3f, 20f, ModConfig.HullParams()), 4);
            }
            Assert.Equal(0.4f, ModConfig.HullParams().KeelGripStill, 5); // rebuilt once restored
        }

        // === UpwindCurve rules: floor 0.15, no-go 40, bonus 0.2

        [Theory]
        [InlineData(0f, 30f, 10f, 15f, 0f)]         // fade starts: nothing yet
        [InlineData(0f, 35f, 10f, 15f, 0.0825f)]    // half the floor, half the bonus
        [InlineData(0f, -35f, 10f, 15f, 0.0825f)]   // either side alike
        [InlineData(0f, 40f, 10f, 15f, 0.18f)]      // full floor, full bonus at the no-go line
        [InlineData(0f, 47.5f, 10f, 15f, 0.165f)]   // bonus half gone across the band
        [InlineData(0f, 60f, 10f, 15f, 0.15f)]      // past the band: the floor alone
        [InlineData(0f, 41f, 10f, 0f, 0.15f)]       // no band: no bonus past the line
        [InlineData(0f, 39.9f, 0f, 15f, 0f)]        // no fade: a hard step
        [InlineData(0f, 40f, 0f, 15f, 0.18f)]
        [InlineData(0.5f, 50f, 10f, 15f, 0.53333f)] // bonus on vanilla's own drive
        [InlineData(0.95f, 41f, 10f, 15f, 1f)]      // capped at 1
        [InlineData(1f, 180f, 10f, 15f, 1f)]
        public void UpwindCurveFadesToTheFloorWithACloseHauledBonus(float vanilla, float angle, float fade, float band, float expected)
            => Assert.Equal(expected, UpwindCurve.Apply(vanilla, angle, 0.15f, 40f, fade, 0.2f, band), 4);
    }
}
