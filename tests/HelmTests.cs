/*
 * Drives the mod in a simulated game through Host, ShipTests and GameScene, and checks its effects
 * on play. Covered are skill XP from sailing, tacking and riding out gusts, the wider upwind range
 * skill gives, the helm skill reaching the ship's owner, the ship HUD and the telltale. Settings
 * are changed only inside using blocks around Host.Set. Voyage.Sail advances game time, and Read
 * takes a Reading of ship, wind and HUD.
 */
using System;
using System.Linq;
using Seamanship.Core;
using Seamanship.Example;
using Seamanship.Ships;
using Seamanship.Skill;
using Seamanship.Wind;
using UnityEngine;
using Xunit;

namespace Seamanship.Tests
{
    /// <summary>The Seamanship skill and the helm's instruments.</summary>
    public class HelmTests
    {
        [Fact]
        public void SkillRisesUnderSailPaysPerTackAndPointsHigher()
        {
            // Sixty seconds steadily at 45° is enough for at least one level.
            Assert.True(ShipTests.Steady("--angle 45").Sail(60).Read().Skill >= 1f);
            // Only the tack pays: "XP per tack" 2 is level 1.
            using (Host.Set(ModConfig.XpPerSecond, "0,0,0,0,0"))
            using (Host.Set(ModConfig.XpCloseHauledPerSecond, 0f))
            using (Host.Set(ModConfig.XpRideOut, 0f))
            {
                // The wind angle goes from 50° to −50° at 60 s, one tack within the 120 s.
                Assert.Equal(1f, ShipTests.Steady("--angle 50,-50@60").Sail(120).Read().Skill);
                // Without a tack nothing is earned once the other sources are at zero.
                Assert.Equal(0f, ShipTests.Steady("--angle 50").Sail(120).Read().Skill);
                // Only riding out a gust (one each 20 s) pays: under full sail, loaded and undamaged.
                using (Host.Set(ModConfig.XpTack, 0f))
                using (Host.Set(ModConfig.XpRideOut, 2f))
                using (Host.Set(ModConfig.GustChance, "1,1,1,1,1"))
                {
                    // A gust chance of 1 at every level gives a gust to ride out, and 60 s of
                    // sailing at 70° earns a level from gusts alone.
                    Assert.True(ShipTests.Steady("--angle 70").Sail(60).Read().Skill >= 1f);
                    // The same course under half sail.
                    Voyage reefed = ShipTests.Steady("--angle 70 --sail Half");
                    EnvMan.instance.m_debugWindIntensity = 1f; // a gale loads her even under half sail
                    // Under half sail nothing is earned, though she is loaded.
                    Assert.Equal(0f, reefed.Sail(60).Read().Skill);
                }
            }
            // Skill raises the upwind floor and narrows the no-go zone (40° to 34°).
            Voyage voyage = ShipTests.Steady("--angle 37").Sail(2);
            // At 37°, inside 40° but outside 34°, the wind angle factor before any skill.
            float plain = voyage.Ship.GetWindAngleFactor();
            Player.m_localPlayer.m_skills.SetSkillLevel(SeamanshipSkill.Type, 100f);
            // A skill of 100 lifts the factor at the same angle by more than 0.1.
            Assert.True(voyage.Ship.GetWindAngleFactor() > plain + 0.1f);
        }

        [Fact]
        public void HelmSkillReachesTheOwnerAndLapsesAfterThirtySeconds()
        {
            // Helm skill 60, reported to the owner as 0.6.
            Voyage voyage = Host.NewVoyage("--skill 60");
            Ship ship = voyage.Ship;
            // Another peer owns the ship, so the skill has to be sent.
            GameScene.SetOwner(ship, GameScene.NewPeer());
            voyage.Sail(0.1f); // HelmTracker sends "Seamanship_HelmSkill" to the owner
            // Seen as the owner sees it: another player at the helm, no skill of our own.
            GameScene.TakeHelm(GameScene.AddPlayer("Helmsman"), ship);
            GameScene.StandOnDeck(Player.m_localPlayer, ship);
            // The owner's own skill is zero, so any value read must be the helmsman's.
            Player.m_localPlayer.m_skills.SetSkillLevel(SeamanshipSkill.Type, 0f);
            voyage.Sail(0.02f);
            ShipState state = ShipState.Get(ship);
            // 60 out of 100 arrives as 0.6.
            Assert.Equal(0.6f, state.HelmSkill(ship), 4);
            // With no fresh report for 31 s the value lapses to 0.
            voyage.Sail(31);
            Assert.Equal(0f, state.HelmSkill(ship));
        }

        [Fact]
        public void HudShowsSpeedCourseWindShiftAndStress()
        {
            // The tint when hull stress is not shown.
            const string Stock = "0.80/0.70/0.50";
            Voyage voyage;
            Transform chevron;
            using IDisposable strong = Host.Set(ModConfig.StressStrongFullSeconds, 25f);
            using (Host.Set(ModConfig.ShowWindLevel, true))
            using (Host.Set(ModConfig.ShowWindShift, true))
            {
                voyage = Host.NewVoyage("--weather ThunderStorm,Clear@30 --angle 70");
                // Twenty-nine seconds of the storm, with the clear weather still a second away.
                Reading r = voyage.Sail(29).Read();
                // Speed shows with one decimal and "kt".
                Assert.Matches(@"^\d+\.\d kt$", r.HudSpeed);
                Assert.InRange(r.LitHeads - r.Knots / 4f, -0.1f, 1.1f); // a head per 4 kt, one more lit
                Assert.Equal(WindSystem.Local.Level.ToString(), r.HudWind);
                // Hull stress tints the boat away from the stock colours.
                Assert.NotEqual(Stock, r.BoatTint);
                using (Host.Set(ModConfig.ShowHullStress, false))
                {
                    // With stress display off the tint goes back to stock on the next frame.
                    Assert.Equal(Stock, voyage.Sail(0.1f).Read().BoatTint);
                }

                // A front comes in with the clear weather: the chevron stands while the wind shifts.
                chevron = Hud.instance.m_shipWindIconRoot.Find("Seamanship_WindShift");
                // Up to 1500 frames of 0.02 s, so 30 s at most, waiting for the front.
                for (int i = 0; i < 1500 && !WindSystem.FrontArriving; i++)
                {
                    voyage.Sail(0.02f);
                }
                // The front turns the wind by at least 3° as an ordinary shift, not a sudden
                // event.
                Assert.True(Math.Abs(WindSystem.CurrentStepDeg) >= 3f && !WindSystem.ShiftEventActive);
                Assert.True(chevron.gameObject.activeSelf);
            }
            // Outside the settings block the wind level text is empty on the next frame.
            Assert.Equal("", voyage.Sail(0.02f).Read().HudWind);
            // The chevron hides too.
            Assert.False(chevron.gameObject.activeSelf);

            using (Host.Set(ModConfig.ShowShipHud, false))
            {
                // The HUD root stays shown until a frame has run with the setting off.
                Assert.True(Hud.instance.m_shipHudRoot.activeSelf);
                voyage.Sail(0.02f);
                Assert.False(Hud.instance.m_shipHudRoot.activeSelf);
            }
        }

        [Fact]
        public void RibbonStreamsDownwindAsSheTurnsAndHidesWhenOff()
        {
            // The wind angle goes from 60° to 150° at 20 s.
            Voyage voyage = ShipTests.Steady("--angle 60,150@20");
            // Every fourth reading of the trace.
            var readings = ShipTests.Trace(voyage, 60).Where((_, i) => i % 4 == 3).ToList();
            // The turn covers more than 80°, so the ribbon's bearing is tested over a wide span.
            Assert.True(readings.Max(r => r.Angle) - readings.Min(r => r.Angle) > 80f);
            // Throughout the turn the ribbon points within 15° of where the wind blows toward.
            Assert.All(readings, r => Assert.InRange(Angles.Delta(r.RibbonBearing - r.WindToward), -15f, 15f));

            MeshRenderer ribbon = voyage.Ship.transform.Find("Seamanship_Telltale").GetComponent<MeshRenderer>();
            // Shown with the default setting.
            Assert.True(ribbon.enabled);
            using (Host.Set(ModConfig.ShowTelltale, false))
            {
                voyage.Sail(0.02f);
                Assert.False(ribbon.enabled);
            }
        }
    }
}
