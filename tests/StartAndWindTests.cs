/*
 * Checks the plugin's start and runtime plumbing in the simulated game: the config file it writes,
 * the skill it registers, the exact set of game methods it patches, config reload from disk,
 * diagnostics in the log and the master switch. Also checks how ModConfig reads list settings and
 * sorts weather names into classes. Tests share the config file, the Harmony patch table and the
 * log. So they count log messages only from an offset taken at their start, and put back every
 * changed setting in using blocks or finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using HarmonyLib;
using Seamanship.Core;
using Seamanship.Example;
using Seamanship.Skill;
using Seamanship.UI;
using Seamanship.Wind;
using Xunit;

namespace Seamanship.Tests
{
    /// <summary>Start, config reload, diagnostics and the master switch, and ModConfig's rules.</summary>
    public class StartAndWindTests
    {
        /// <summary>
        /// The config file the plugin writes and watches.
        /// </summary>
        private static readonly string s_configPath = Path.Combine(BepInEx.Paths.ConfigPath, Plugin.Guid + ".cfg");

        /// <summary>
        /// Counts regex matches, used for log lines and config section headers.
        /// </summary>
        private static int Count(string text, string pattern) => Regex.Matches(text, pattern).Count;

        [Fact]
        public void StartWritesTheConfigRegistersTheSkillPatchesTheGameAndAddsTheFeedback()
        {
            Voyage v = Host.NewVoyage().Sail(1f);
            // Ten numbered section headers such as "[1 - ...]".
            Assert.Equal(10, Count(File.ReadAllText(s_configPath), @"(?m)^\[\d+ - .+\]"));
            Assert.Equal("Seamanship", Skills.s_definitions[SeamanshipSkill.Type].m_name);
            Assert.Equal(64, Skills.s_definitions[SeamanshipSkill.Type].m_icon.texture.width);

            // Only methods patched under this plugin's Guid, sorted ordinally, so the list
            // compares the same on any machine.
            string[] patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[]
            {
                "EnvMan.Awake", "EnvMan.SetTargetWind", "EnvMan.UpdateWindTransition", "GlobalWind.UpdateWind",
                "Hud.UpdateShipHud", "Player.UpdateStations", "Ship.ApplyControlls", "Ship.Awake", "Ship.CustomFixedUpdate",
                "Ship.GetWindAngleFactor", "Ship.UpdateSail", "ShipEffects.CustomLateUpdate",
            }, patched);
            // Once started, the mod owns the wind.
            Assert.True(WindSystem.Owned);
            Assert.NotEqual("", v.Read().HudSpeed);

            var plugin = Voyage.Plugin;
            // The stress feedback component sits on the plugin's object.
            Assert.NotNull(plugin.GetComponent<StressFeedback>());
        }

        /// <summary>Frames enough for a pending save, then real time for the watcher, then the echo window.</summary>
        private static void Settle(Voyage v)
        {
            // Game time enough for a pending save to go out.
            v.Sail(1.2f);
            // Real time for the file watcher to notice.
            Thread.Sleep(300);
            // Game time past the window in which the mod's own save would be taken as an edit.
            v.Sail(3f);
        }

        [Fact]
        public void ConfigEditsAreTakenOncePerBurstAndOwnSavesAreNotEchoed()
        {
            Voyage v = Host.NewVoyage();
            Settle(v); // whatever an earlier test left to save
            // Log offset, so only this test's messages are counted.
            int from = Host.Log.Length;
            string storms = ModConfig.StormEnvironments.Value;
            // Appends Clear to the storm list in the file text, leaving every other setting as it
            // was.
            string edited = File.ReadAllText(s_configPath).Replace("Storm weather = " + storms, "Storm weather = " + storms + ",Clear");
            try
            {
                // Two saves of the file half a second apart, as an editor might make.
                File.WriteAllText(s_configPath, edited);
                // Real time, so the watcher sees each write.
                Thread.Sleep(300);
                v.Sail(0.5f);
                File.WriteAllText(s_configPath, edited);
                Thread.Sleep(300);
                v.Sail(0.8f);
                // Writes still arriving hold off the reload.
                Assert.DoesNotContain("reloaded", Host.Log.Substring(from));
                Assert.Equal(storms, ModConfig.StormEnvironments.Value);
                // After a quiet spell the burst is read once.
                v.Sail(0.5f);
                Assert.Equal(1, Count(Host.Log.Substring(from), "Config file changed on disk; reloaded."));
                Assert.Equal(storms + ",Clear", ModConfig.StormEnvironments.Value);
                Assert.Equal("Strong", v.Read().Level); // Clear now counts as a storm

                // Set from code, as a settings window would: saved after the quiet spell, not read back.
                ModConfig.StormEnvironments.Value = storms;
                v.Sail(0.5f);
                // Half a second later the file is not saved yet.
                Assert.Contains(",Clear", File.ReadAllText(s_configPath));
                Settle(v);
                // After the quiet spell it is saved with Clear gone.
                Assert.DoesNotContain(",Clear", File.ReadAllText(s_configPath));
                // Still one reload: the mod's own save was not read back.
                Assert.Equal(1, Count(Host.Log.Substring(from), "reloaded"));
            }
            finally
            {
                // Puts the list back and lets the save finish, so later tests see the file as
                // shipped.
                ModConfig.StormEnvironments.Value = storms;
                Settle(v);
            }
        }

        /// <summary>
        /// An empty postfix, patched in under another Harmony id so the report has a second owner
        /// to name.
        /// </summary>
        public static void OtherModsPostfix()
        {
        }

        [Fact]
        public void DiagnosticsLogTheSeaLongFramesOtherModsPatchesAndEnvironments()
        {
            var other = new Harmony("test.othermod");
            other.Patch(AccessTools.Method(typeof(EnvMan), nameof(EnvMan.SetTargetWind)),
                postfix: new HarmonyMethod(typeof(StartAndWindTests), nameof(OtherModsPostfix)));
            // The report is made once per game start; this stands for a fresh start.
            typeof(Plugin).Assembly.GetType("Seamanship.Diagnostics")
                .GetField("s_patchesReported", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The foreign patch is removed in finally, whatever fails.
            try
            {
                using (Host.Set(ModConfig.DumpEnvironments, true))
                using (Host.Set(ModConfig.LogSeaStateSeconds, 2f))
                {
                    // 20.5 s with sea state logging every 2 s.
                    Voyage v = Host.NewVoyage().Sail(20.5f);
                    Assert.Contains("EnvMan.SetTargetWind is also patched by: test.othermod", Host.Log);
                    Assert.Contains("Environment Clear: wind 0.10-0.45 (Fair)", Host.Log);
                    Assert.Contains("Environment ThunderStorm: wind 0.60-1.00 (Storm)", Host.Log);
                    // At most one every 5 s.
                    Assert.InRange(Count(Host.Log, "Sea state: weather Clear, game wind "), 4, 5);

                    // A 1.9 s frame is not reported as long.
                    v.Frame(1.9f);
                    Assert.DoesNotContain("Frame took", Host.Log);
                    // A 3 s frame is, with ship, wind level, hull stress and the last mod event.
                    v.Frame(3f);
                    Assert.Matches(@"Frame took 3\.0 s aboard VikingShip\(Clone\)\. Wind \w+, hull stress \d\.\d\d\. Last mod event: ", Host.Log);
                }
            }
            finally
            {
                // Unpatches only the test's own id.
                other.UnpatchAll(other.Id);
            }
        }

        [Fact]
        public void MasterSwitchOffIsTheGameAsItIs()
        {
            Voyage v = Host.NewVoyage("--angle 45 --weather ThunderStorm");
            Reading off;
            using (Host.Set(ModConfig.Enabled, false))
            {
                // With the mod off, sails past 40 s.
                WindTests.SailPastBoundary(v, 40);
                off = v.Read();
                // The mod gives the wind back to the game.
                Assert.False(WindSystem.Owned);
                // The wind blows the way the game sets it.
                Assert.Equal(0f, Angles.Delta(WindTests.Toward() - WindTests.GameToward()), 0.1f);
                // Luff, yard, stress and lit heads are zero, and the hull is at 100.
                Assert.Equal(new[] { 0f, 0f, 0f, 100f, 0f }, new[] { off.Luff, off.Yard, off.Stress, off.HullPercent, off.LitHeads });
                // No speed or wind text on the HUD.
                Assert.Equal("", off.HudSpeed + off.HudWind);
                Assert.DoesNotContain("Skill improved", Host.Log);
            }
            // Forty seconds with the mod back on.
            Reading on = v.Sail(40f).Read();
            Assert.True(WindSystem.Owned);
            Assert.True(on.Stress > 0.5f && on.HudSpeed != "" && on.LitHeads > 0);
            // The mod's sailing model is faster here than the game's.
            Assert.True(on.Knots > off.Knots + 1f, $"on {on.Knots} off {off.Knots}");
        }

        [Fact]
        public void ListSettingsKeepDefaultsForBadOrMissingValuesAndWarnOncePerValue()
        {
            Host.NewVoyage();
            float[] defaults = { 1f, 2f, 3f, 4f, 5f };
            // Reads a list value through the same path as the XP setting, with defaults of 1 to 5.
            float[] Parse(string text)
            {
                using (Host.Set(ModConfig.XpPerSecond, text))
                {
                    return ModConfig.Levels(ModConfig.XpPerSecond, defaults);
                }
            }
            // Counts warnings naming this setting and this exact value.
            int Warnings(string text) => Count(Host.Log, "Setting \"XP per second\" \\(" + Regex.Escape(text) + "\\)");

            // "x" keeps its default of 2, and the missing fourth and fifth entries keep 4 and 5.
            Assert.Equal(new[] { 0.5f, 2f, 0.25f, 4f, 5f }, Parse("0.5, x ,0.25"));
            // The same value again must not warn again.
            Assert.Equal(new[] { 0.5f, 2f, 0.25f, 4f, 5f }, Parse("0.5, x ,0.25"));
            Assert.Equal(1, Warnings("0.5, x ,0.25")); // once for this value, though it is short as well
            // A sixth entry is dropped.
            Assert.Equal(new[] { 6f, 7f, 8f, 9f, 10f }, Parse("6,7,8,9,10,11"));
            Assert.Equal(1, Warnings("6,7,8,9,10,11"));
            // An empty value gives the defaults.
            Assert.Equal(defaults, Parse(""));
            // The defaults array itself is left unchanged.
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f }, defaults);

            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture reads a comma as the decimal mark, so this checks that list values
            // are read with a dot whatever the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { 0.25f, 1.5f, 3f, 4f, 5f }, Parse("0.25,1.5,3,4,5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The dotted values gave no warning.
            Assert.Equal(0, Warnings("0.25,1.5,3,4,5"));
            // The game's own reader keeps the shipped rates around a bad value.
            using (Host.Set(ModConfig.XpPerSecond, "0.1,x"))
            {
                // XpPerSecondByLevel keeps the shipped rates around the bad entry.
                Assert.Equal(new[] { 0.1f, 0.08f, 0.11f, 0.14f, 0.16f }, ModConfig.XpPerSecondByLevel());
            }
        }

        [Fact]
        public void WeatherNamesClassifyTrimmedAndCaseBlindWithStormFirst()
        {
            // Rain is Rough by default.
            Assert.Equal(WeatherClass.Rough, ModConfig.Classify("Rain"));
            // Spaces, an empty entry and lower case in the storm list.
            using (Host.Set(ModConfig.StormEnvironments, " rain,, Misty "))
            {
                // "rain" matches Rain, and the storm list wins over Rain's default Rough.
                Assert.Equal(WeatherClass.Storm, ModConfig.Classify("Rain"));
                Assert.Equal(WeatherClass.Storm, ModConfig.Classify("Misty"));
                // ThunderStorm, left off the storm list, falls back to Fair.
                Assert.Equal(WeatherClass.Fair, ModConfig.Classify("ThunderStorm"));
                // No name gives Fair.
                Assert.Equal(WeatherClass.Fair, ModConfig.Classify(null));
            }
            // The default storm list is back once the block ends.
            Assert.Equal(WeatherClass.Storm, ModConfig.Classify("ThunderStorm"));
        }
    }
}
