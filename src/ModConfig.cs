/*
 * Binds the mod's BepInEx settings into static entries and turns some of them into the parameter
 * objects that the wind, gust, stress, hull and experience code reads. Bind must run first,
 * because every other member reads the entries it stores. Most entries go through Synced, which
 * marks them admin-only; the Instruments section and the environment log are bound directly. Bind
 * also hooks the file's change and reload events to bump Revision. Classify, StressParams,
 * HullParams and XpPerSecondByLevel cache what they build and rebuild only when Revision has moved
 * on, while ShiftParams and GustParams build a fresh object on every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using Seamanship.Core;

namespace Seamanship
{
    /// <summary>
    /// Every entry field below is null until Bind has run, so no getter in this class may be called
    /// before then.
    /// </summary>
    public static class ModConfig
    {
        public static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Bound without Synced, so each installation decides for itself whether to log the
        /// environment list.
        /// </summary>
        public static ConfigEntry<bool> DumpEnvironments;

        /// <summary>
        /// Read only through Exposure, which maps each biome to one of these multipliers and gives
        /// 1.0 to any biome without a case.
        /// </summary>
        public static ConfigEntry<float> ExposureOcean, ExposureDeepNorth, ExposurePlains, ExposureAshlands,
            ExposureMountain, ExposureMistlands, ExposureSheltered;
        /// <summary>
        /// Comma-separated weather names, parsed by Classify into case-insensitive sets.
        /// </summary>
        public static ConfigEntry<string> StormEnvironments, RoughEnvironments;
        public static ConfigEntry<float> LevelHysteresis, ParticleWindBoost;

        public static ConfigEntry<bool> ShiftsEnabled;
        public static ConfigEntry<int> WindPeriodSeconds;
        /// <summary>
        /// Each holds five comma-separated numbers, Light to Gale, which ShiftParams turns into
        /// arrays through Levels.
        /// </summary>
        public static ConfigEntry<string> NormalShiftSigma, NormalShiftTransition, ShiftEventChance, ShiftEventTransition;
        public static ConfigEntry<float> ShiftEventMinDeg, ShiftEventMaxDeg;
        public static ConfigEntry<bool> FrontShiftsEnabled;

        public static ConfigEntry<bool> GustsEnabled;
        /// <summary>
        /// Five comma-separated chances, Light to Gale, parsed by GustParams through Levels.
        /// </summary>
        public static ConfigEntry<string> GustChance;
        public static ConfigEntry<float> GustMinStrength, GustMaxStrength;
        public static ConfigEntry<bool> GustsAffectSailForce;

        public static ConfigEntry<bool> UpwindEnabled;
        public static ConfigEntry<float> UpwindFloor, NoGoAngle, NoGoFade;
        public static ConfigEntry<float> CloseHauledBonus, CloseHauledBand;

        public static ConfigEntry<bool> SkillEnabled;
        public static ConfigEntry<float> SkillSailForce, SkillRudder, SkillUpwindFloor, SkillNoGoAngle, SkillWindage, SkillStress;
        /// <summary>
        /// Five comma-separated rates, Light to Gale, parsed and cached by XpPerSecondByLevel.
        /// </summary>
        public static ConfigEntry<string> XpPerSecond;
        public static ConfigEntry<float> XpCloseHauledPerSecond, XpTack, XpRideOut, XpMinSpeed, XpGraceSeconds, XpMultiplier;

        public static ConfigEntry<bool> WindageEnabled;
        public static ConfigEntry<float> WindageLeeway, WindageBowFallOff, WindageHeadWind;
        public static ConfigEntry<float> WindageHeadWindMinSpeed, WindageHalfSail, WindageBarePoles;

        public static ConfigEntry<bool> StressEnabled;
        public static ConfigEntry<float> StressFreshFullSeconds, StressStrongFullSeconds, StressGaleFullSeconds;
        public static ConfigEntry<float> StressGaleHalfSeconds, StressRecoverSeconds, StressWarnAt, StressDangerAt;
        public static ConfigEntry<float> StressDamagePercent, StressDamageInterval, StressMinHullPercent;
        public static ConfigEntry<string> StressWarnSound, StressDamageSound;

        public static ConfigEntry<float> HandlingSailForce, HandlingPaddleForce, HandlingTurnSail,
            HandlingTurnPaddle, HandlingRudderSpeed;
        public static ConfigEntry<bool> HandlingKeel, HandlingCrew;
        public static ConfigEntry<float> HandlingKeelGrip;

        /// <summary>
        /// None of the Instruments entries go through Synced, so each player keeps their own
        /// display settings.
        /// </summary>
        public static ConfigEntry<bool> ShowShipHud, ShowInstruments;
        public static ConfigEntry<bool> ShowSpeed, ShowSpeedTrend, ShowCourseArrow;
        public static ConfigEntry<bool> ShowWindLevel, ShowWindShift, ShowHullStress, ShowRiggingWarning, ShowTelltale;
        public static ConfigEntry<bool> SailLuffing;
        public static ConfigEntry<float> YardSlatDeg, LuffSoundBoost;
        public static ConfigEntry<float> CourseArrowOpacity, CourseArrowKnots;
        public static ConfigEntry<bool> CameraShake;
        public static ConfigEntry<float> LogStutterSeconds, LogSeaStateSeconds;

        /// <summary>Counts changes to any setting, so cached parses know when to redo themselves.</summary>
        public static int Revision { get; private set; }

        /// <summary>
        /// Settings bound through Synced are marked admin-only, so they follow the server and a client cannot edit them.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            // With this off, binding dozens of entries does not rewrite the file after each one;
            // the single Save at the end of Bind writes them all at once.
            config.SaveOnConfigSet = false;

            // 1 General
            Enabled = Synced(config, "1 - General", "Enabled", true,
                "Master switch for the whole mod. Off is exactly vanilla: wind, handling, windage, hull " +
                "stress, experience and the HUD readouts all stop. The skill stays in the list and keeps its level. " +
                "The mod must still be installed on the server and every client.");
            // Plain config.Bind rather than Synced, so this entry carries no admin-only attribute.
            DumpEnvironments = config.Bind("1 - General", "Log environments", false,
                "Log the game's weather list and wind ranges once at start-up, to check them after a game update.");

            // 2 Wind levels
            ExposureOcean = Synced(config, "2 - Wind levels", "Exposure Ocean", 1.30f, "Wind multiplier over open ocean.");
            ExposureDeepNorth = Synced(config, "2 - Wind levels", "Exposure Deep North", 1.20f, "");
            ExposurePlains = Synced(config, "2 - Wind levels", "Exposure Plains", 1.00f, "");
            ExposureAshlands = Synced(config, "2 - Wind levels", "Exposure Ashlands", 1.00f, "");
            ExposureMountain = Synced(config, "2 - Wind levels", "Exposure Mountain", 0.95f, "");
            ExposureMistlands = Synced(config, "2 - Wind levels", "Exposure Mistlands", 0.90f, "");
            ExposureSheltered = Synced(config, "2 - Wind levels", "Exposure sheltered", 0.85f, "Black Forest, Swamp and Meadows coasts.");
            // Classify checks the storm set before the rough set, so a name that appears in both
            // lists reads as Storm.
            StormEnvironments = Synced(config, "2 - Wind levels", "Storm weather", "ThunderStorm,SnowStorm,Twilight_SnowStorm",
                "Weather names that never read below Strong.");
            RoughEnvironments = Synced(config, "2 - Wind levels", "Rough weather", "Rain", "Weather names that never read below Fresh.");
            // Uses the overload without a range, so any float is accepted here.
            LevelHysteresis = Synced(config, "2 - Wind levels", "Level hysteresis", 0.03f,
                "How far the wind must clear a boundary before the level changes.");
            // The trailing 0f, 1f pick the float overload of Synced, which attaches an
            // AcceptableValueRange so BepInEx keeps the value between 0 and 1.
            ParticleWindBoost = Synced(config, "2 - Wind levels", "Weather particle boost", 0.25f,
                "How much harder the game's wind-blown particles (rain, snow, ash and the like) are carried as the " +
                "wind rises, gusts included. 0.25 is up to 25% faster at full strength; 0 is vanilla. Looks only: " +
                "nothing sails differently.", 0f, 1f);

            // 3 Wind shifts
            ShiftsEnabled = Synced(config, "3 - Wind shifts", "Enabled", true,
                "Replace vanilla's snap to a new random direction with slow veers and occasional sudden shifts.");
            // ShiftParams raises anything under 10 to 10, so 5 runs as a 10-second period.
            WindPeriodSeconds = Synced(config, "3 - Wind shifts", "Period seconds", 125,
                "How often a new veer or back is drawn.");
            // Levels reads the first five values; missing or unreadable slots keep the
            // WindShiftParams defaults.
            NormalShiftSigma = Synced(config, "3 - Wind shifts", "Normal shift degrees", "8,10,12,15,20",
                "Standard deviation of an ordinary shift, Light to Gale.");
            NormalShiftTransition = Synced(config, "3 - Wind shifts", "Normal shift seconds", "60,60,45,40,30",
                "Time an ordinary shift takes to ease in, Light to Gale.");
            ShiftEventChance = Synced(config, "3 - Wind shifts", "Sudden shift chance", "0.02,0.03,0.05,0.10,0.20",
                "Chance per period of a sudden shift, Light to Gale.");
            ShiftEventTransition = Synced(config, "3 - Wind shifts", "Sudden shift seconds", "20,20,15,10,6",
                "Time a sudden shift takes to arrive, Light to Gale.");
            ShiftEventMinDeg = Synced(config, "3 - Wind shifts", "Sudden shift min degrees", 40f, "");
            ShiftEventMaxDeg = Synced(config, "3 - Wind shifts", "Sudden shift max degrees", 110f, "");
            FrontShiftsEnabled = Synced(config, "3 - Wind shifts", "Weather fronts", true,
                "A change of weather arrives with a wind shift.");

            // 4 Gusts
            GustsEnabled = Synced(config, "4 - Gusts", "Enabled", true, "Short gusts from Fresh upward.");
            // The two zeros fill the Light and Moderate slots, so by default gusts start at the
            // third level.
            GustChance = Synced(config, "4 - Gusts", "Gust chance", "0,0,0.25,0.40,0.55",
                "Chance of a gust in each 20 second window, Light to Gale.");
            GustMinStrength = Synced(config, "4 - Gusts", "Min strength", 0.05f, "");
            GustMaxStrength = Synced(config, "4 - Gusts", "Max strength", 0.15f, "");
            GustsAffectSailForce = Synced(config, "4 - Gusts", "Gusts push the boat", true,
                "Add the gust to vanilla wind intensity (never above 1.0). Off keeps gusts to stress, " +
                "windage and the instruments.");

            // 5 Upwind
            UpwindEnabled = Synced(config, "5 - Upwind", "Enabled", true, "Keep some drive close to the wind.");
            UpwindFloor = Synced(config, "5 - Upwind", "Floor", 0.15f, "Minimum wind-angle factor outside the no-go zone at skill 0.");
            NoGoAngle = Synced(config, "5 - Upwind", "No-go angle", 40f, "Half-width of the no-go zone at skill 0, degrees off the wind.");
            NoGoFade = Synced(config, "5 - Upwind", "No-go fade", 10f, "Degrees inside the no-go edge over which drive fades to nothing.");
            CloseHauledBonus = Synced(config, "5 - Upwind", "Close-hauled bonus", 0.20f,
                "Extra drive at the no-go edge. 0.20 is roughly 10% better progress to windward.");
            CloseHauledBand = Synced(config, "5 - Upwind", "Close-hauled band", 30f,
                "Degrees beyond the no-go edge over which the bonus tapers away.");

            // 6 Seamanship skill
            SkillEnabled = Synced(config, "6 - Seamanship skill", "Enabled", true,
                "Skill effects and experience. The skill itself is always registered.");
            // The skill effects here are values at skill 100, read directly through their entries.
            SkillSailForce = Synced(config, "6 - Seamanship skill", "Sail force at 100", 0.05f, "Fractional gain in sail force.");
            SkillRudder = Synced(config, "6 - Seamanship skill", "Rudder response at 100", 0.10f,
                "Fractional gain in steering force and rudder speed.");
            SkillUpwindFloor = Synced(config, "6 - Seamanship skill", "Upwind floor at 100", 0.25f, "");
            SkillNoGoAngle = Synced(config, "6 - Seamanship skill", "No-go angle at 100", 34f, "");
            SkillWindage = Synced(config, "6 - Seamanship skill", "Windage at 100", 0.70f, "Share of windage left at full skill.");
            SkillStress = Synced(config, "6 - Seamanship skill", "Stress build-up at 100", 0.80f,
                "Share of stress build-up left at full skill.");
            // The fallback array in XpPerSecondByLevel holds these same five numbers, so an
            // unreadable slot falls back to the shipped rate.
            XpPerSecond = Synced(config, "6 - Seamanship skill", "XP per second", "0.05,0.08,0.11,0.14,0.16",
                "Experience per second at the helm under sail, Light to Gale.");
            XpCloseHauledPerSecond = Synced(config, "6 - Seamanship skill", "XP close-hauled", 0.05f,
                "Extra per second within 15 degrees of the no-go edge.");
            XpTack = Synced(config, "6 - Seamanship skill", "XP per tack", 2.0f, "");
            XpRideOut = Synced(config, "6 - Seamanship skill", "XP ride-out", 1.5f,
                "For holding full sail through a gust or shift without damage.");
            XpMinSpeed = Synced(config, "6 - Seamanship skill", "XP min speed", 1.0f, "Boat speed below which no experience is earned.");
            // The range overload keeps the multiplier between 0 and 10.
            XpMultiplier = Synced(config, "6 - Seamanship skill", "XP multiplier", 1.0f,
                "Scales every source of Seamanship experience. 2 levels twice as fast.", 0f, 10f);
            XpGraceSeconds = Synced(config, "6 - Seamanship skill", "XP grace seconds", 10f,
                "No experience this soon after taking the helm or teleporting.");

            // 7 Windage
            WindageEnabled = Synced(config, "7 - Windage", "Enabled", true,
                "Wind pushes the hull to leeward, turns the bow off the wind and brakes her head to wind. " +
                "Only while someone is at the helm.");
            WindageLeeway = Synced(config, "7 - Windage", "Leeway", 0.15f,
                "Sideways push as a share of the boat's rowing thrust, at baseline wind.");
            WindageBowFallOff = Synced(config, "7 - Windage", "Bow fall-off", 0.15f,
                "Turning moment as a share of rowing rudder force, at baseline wind. Turns the hull without pushing it.");
            WindageHeadWind = Synced(config, "7 - Windage", "Head wind", 0.25f,
                "Braking with the bow in the no-go zone, as a share of the boat's rowing thrust, at baseline wind " +
                "and full sail. 0 is vanilla.");
            WindageHeadWindMinSpeed = Synced(config, "7 - Windage", "Head wind minimum speed", 0.5f,
                "Head wind never slows the boat below this (m/s), so she keeps enough way on to finish a tack.");
            WindageHalfSail = Synced(config, "7 - Windage", "Half sail factor", 0.75f,
                "Share of full-sail windage with the sail half up.");
            WindageBarePoles = Synced(config, "7 - Windage", "Bare poles factor", 0.5f,
                "Share of full-sail windage with no sail up, paddling or stopped.");

            // 8 Overpressing
            StressEnabled = Synced(config, "8 - Overpressing", "Enabled", true,
                "Too much sail in strong wind stresses the hull.");
            StressFreshFullSeconds = Synced(config, "8 - Overpressing", "Fresh full sail seconds", 180f,
                "Time to damage on a close reach at Full sail in Fresh wind.");
            StressStrongFullSeconds = Synced(config, "8 - Overpressing", "Strong full sail seconds", 60f, "");
            StressGaleFullSeconds = Synced(config, "8 - Overpressing", "Gale full sail seconds", 25f, "");
            StressGaleHalfSeconds = Synced(config, "8 - Overpressing", "Gale half sail seconds", 120f, "");
            StressRecoverSeconds = Synced(config, "8 - Overpressing", "Recover seconds", 20f,
                "Time for full stress to drain once the load is off.");
            StressWarnAt = Synced(config, "8 - Overpressing", "Warn at", 0.5f, "");
            StressDangerAt = Synced(config, "8 - Overpressing", "Danger at", 0.8f, "");
            StressDamagePercent = Synced(config, "8 - Overpressing", "Damage percent", 1.5f,
                "Hull health lost per tick at full stress, percent of maximum.");
            StressDamageInterval = Synced(config, "8 - Overpressing", "Damage interval", 3f, "Seconds between damage ticks.");
            StressMinHullPercent = Synced(config, "8 - Overpressing", "Min hull percent", 15f,
                "Overpressing never takes the hull below this.");
            StressWarnSound = Synced(config, "8 - Overpressing", "Warn sound", "sfx_wood_hit",
                "Effect prefab played as stress builds. Empty for none.");
            StressDamageSound = Synced(config, "8 - Overpressing", "Damage sound", "sfx_wood_break",
                "Effect prefab played on a damage tick. Empty for none.");

            // 10 Handling
            HandlingSailForce = Synced(config, "10 - Handling", "Sail force", 1.0f,
                "Multiplies every boat's sail drive. Speed follows the square root: 1.2 is about 10% faster.", 0.25f, 3f);
            HandlingPaddleForce = Synced(config, "10 - Handling", "Paddle force", 1.0f,
                "Multiplies paddling thrust, forward and back. Speed follows the square root. " +
                "With the keel on, it scales the paddling speeds the same way.", 0.25f, 3f);
            HandlingTurnSail = Synced(config, "10 - Handling", "Turning under sail", 1.0f,
                "Multiplies rudder force while sailing. Turn rate scales directly: 0.8 turns 20% slower.",
                0.25f, 3f);
            HandlingTurnPaddle = Synced(config, "10 - Handling", "Turning under paddle", 1.0f,
                "Multiplies rudder force while paddling.", 0.25f, 3f);
            HandlingRudderSpeed = Synced(config, "10 - Handling", "Rudder speed", 1.0f,
                "Multiplies how fast the rudder swings from side to side.", 0.25f, 3f);
            HandlingKeel = Synced(config, "10 - Handling", "Keel and rudder", true,
                "The hull grips the water sideways and turns about its fore part instead of skidding; the " +
                "steering oar needs way on; the helm hard over still leaves some drive; and paddling speed " +
                "follows the hull and the number of hands paddling. Turning rates under sail are vanilla's. " +
                "Off is vanilla handling.");
            // HullParams multiplies KeelGripStill by this and divides PivotShare by it. For
            // example, 2 doubles the sideways grip and halves the pivot share.
            HandlingKeelGrip = Synced(config, "10 - Handling", "Keel grip", 1.0f,
                "How hard the keel grips sideways. Higher: less leeway and skid, and a turn closer to the hull's middle. " +
                "Needs \"Keel and rudder\".", 0.25f, 3f);
            HandlingCrew = Synced(config, "10 - Handling", "Crew paddling", true,
                "Players standing still aboard while the boat is paddling take up a paddle and add to her speed, " +
                "up to one hand per 3 m of hull. Needs \"Keel and rudder\".");

            // 9 Instruments
            ShowShipHud = config.Bind("9 - Instruments", "Sailing HUD", true,
                "Show the sailing HUD at all. Off hides the whole ship HUD while you steer, the game's own wind " +
                "and rudder indicator included, along with the mod's readouts.");
            // Bound without ConfigurationManagerAttributes, so these entries are not admin-only
            // and are not marked for syncing.
            ShowInstruments = config.Bind("9 - Instruments", "Show on ship HUD", true,
                "Add the mod's readouts to the vanilla ship HUD. Off leaves the vanilla HUD exactly as it is; " +
                "the switches below pick individual readouts.");
            ShowSpeed = config.Bind("9 - Instruments", "Speed", true, "Speed in knots under the boat icon.");
            ShowSpeedTrend = config.Bind("9 - Instruments", "Speed trend arrow", false,
                "Green or red arrow beside the speed while it is changing.");
            ShowCourseArrow = config.Bind("9 - Instruments", "Course arrow", true,
                "Arrow on the boat icon pointing where the boat is really travelling.");
            ShowWindLevel = config.Bind("9 - Instruments", "Wind level", false, "Wind level named beside the wind icon.");
            ShowWindShift = config.Bind("9 - Instruments", "Wind shift arrow", false,
                "Arrow beside the wind icon while the wind is shifting.");
            ShowHullStress = config.Bind("9 - Instruments", "Hull stress tint", true,
                "Hull stress reddens the boat icon.");
            ShowRiggingWarning = config.Bind("9 - Instruments", "Rigging warning", true,
                "Message in the middle of the screen when hull stress turns dangerous.");
            ShowTelltale = config.Bind("9 - Instruments", "Masthead ribbon", true,
                "A short ribbon at every boat's masthead that streams downwind, standing out and fluttering " +
                "harder as the wind rises.");
            SailLuffing = config.Bind("9 - Instruments", "Sail flaps when depowered", true,
                "Turn the sail edge-on to the wind as it loses drive near the no-go zone, so it starts to flap there " +
                "instead of only dead into the wind. Looks only.");
            // The range is passed inside a ConfigDescription because the plain Bind overload takes
            // no bounds; BepInEx keeps the value between 0 and 15.
            YardSlatDeg = config.Bind("9 - Instruments", "Yard slatting degrees", 7f,
                new ConfigDescription("How far the yard swings either side as it slats, in the first few degrees of the " +
                "stall, in a strong wind (light air half as far). Each swing overshoots and shakes briefly before it " +
                "settles. 0 turns slatting off and leaves the sail just luffing. " +
                "Needs \"Sail flaps when depowered\" on.", new AcceptableValueRange<float>(0f, 15f)));
            LuffSoundBoost = config.Bind("9 - Instruments", "Luffing sail volume boost", 0.6f,
                new ConfigDescription("How much louder the game's own sail-flapping sound gets while the sail luffs " +
                    "and slats, near the no-go zone. 0.6 is 60% louder at most (never past full volume); 0 is " +
                    "vanilla. Needs \"Sail flaps when depowered\" on.", new AcceptableValueRange<float>(0f, 1f)));
            CourseArrowOpacity = config.Bind("9 - Instruments", "Course arrow opacity", 0.55f,
                new ConfigDescription("How solid the course arrow on the boat icon is drawn.",
                    new AcceptableValueRange<float>(0.1f, 1f)));
            CourseArrowKnots = config.Bind("9 - Instruments", "Course arrow knots per head", 4f,
                new ConfigDescription("The course arrow gains an arrowhead for every this many knots, up to five.",
                    new AcceptableValueRange<float>(1f, 10f)));
            CameraShake = config.Bind("9 - Instruments", "Camera shake", true,
                "Shake the camera as hull stress builds.");
            LogStutterSeconds = config.Bind("9 - Instruments", "Log stutters over seconds", 2f,
                new ConfigDescription("Log any frame longer than this while aboard a ship, with the last thing the " +
                    "mod did. 0 turns it off.", new AcceptableValueRange<float>(0f, 10f)));
            LogSeaStateSeconds = config.Bind("9 - Instruments", "Log sea state every seconds", 0f,
                new ConfigDescription("While aboard a ship, log the weather, the game's wind strength and the " +
                    "strength the waves are using. 0 turns it off.", new AcceptableValueRange<float>(0f, 600f)));

            // Both a single edit and a reload from disk bump Revision. Every cached parse compares
            // its saved revision against this counter, so either event makes it rebuild on next
            // use.
            config.SettingChanged += (_, _) => Revision++;
            config.ConfigReloaded += (_, _) => Revision++;
            // One write puts every bound key into the file, defaults included, since automatic
            // saving was turned off at the top of Bind.
            config.Save();
        }

        /// <summary>
        /// Generic, so one helper serves the bool, int, float and string entries. Passing null for
        /// the acceptable values leaves the entry unbounded apart from its type.
        /// </summary>
        private static ConfigEntry<T> Synced<T>(ConfigFile config, string section, string key, T value, string description)
        {
            ConfigurationManagerAttributes attribs = new ConfigurationManagerAttributes { IsAdminOnly = true };
            return config.Bind(section, key, value, new ConfigDescription(description, null, attribs));
        }

        /// <summary>
        /// Same as the generic Synced, but adds an AcceptableValueRange so BepInEx keeps the float
        /// between min and max.
        /// </summary>
        private static ConfigEntry<float> Synced(ConfigFile config, string section, string key, float value,
            string description, float min, float max)
        {
            ConfigurationManagerAttributes attribs = new ConfigurationManagerAttributes { IsAdminOnly = true };
            return config.Bind(section, key, value,
                new ConfigDescription(description, new AcceptableValueRange<float>(min, max), attribs));
        }

        /// <summary>Five comma-separated values, Light to Gale. Missing or bad values keep the default, with one warning each.</summary>
        public static float[] Levels(ConfigEntry<string> entry, float[] fallback)
        {
            // The clone keeps the caller's defaults untouched and gives each call its own array.
            // For example, "0.1,x" against five defaults sets slot 0 to 0.1 and keeps slot 1 and
            // slots 2 to 4 at their defaults.
            float[] result = (float[])fallback.Clone();
            // A null value is treated as empty. An empty string splits into one empty part, which
            // fails to parse, so an empty setting gives all defaults.
            string[] parts = (entry.Value ?? "").Split(',');
            // Stops at the shorter of the two arrays, so parts beyond the fifth are ignored here;
            // they still show up in the count check below.
            for (int i = 0; i < result.Length && i < parts.Length; i++)
            {
                // InvariantCulture keeps the decimal point as '.' whatever the system locale is;
                // the comma is already taken as the separator between values.
                if (float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                {
                    result[i] = v;
                }
                else
                {
                    WarnOnce(entry, "\"" + parts[i].Trim() + "\" is not a number; using " +
                        result[i].ToString(CultureInfo.InvariantCulture));
                }
            }
            // For example, "1,2,3" gives 3 parts against 5 slots, so slots 3 and 4 keep their
            // defaults and this warning applies.
            if (parts.Length != result.Length)
            {
                WarnOnce(entry, string.Format(CultureInfo.InvariantCulture,
                    "expected {0} comma-separated values, Light to Gale, found {1}; defaults fill the gaps",
                    result.Length, parts.Length));
            }
            return result;
        }

        /// <summary>
        /// Holds one "key=value" string for each setting value that has warned. Nothing here ever
        /// clears it, so the set grows by one for each new bad value.
        /// </summary>
        private static readonly HashSet<string> s_warned = new HashSet<string>();

        private static void WarnOnce(ConfigEntry<string> entry, string problem)
        {
            // The key joins the setting name with its current value. A setting therefore logs at
            // most once per value, and only for the first problem reached with that value; editing
            // it to a different value can warn again.
            string key = entry.Definition.Key + "=" + entry.Value;
            if (!s_warned.Add(key))
            {
                return;
            }
            // If Plugin.Log is null nothing is printed, but the key is already recorded, so that
            // value will not warn later either.
            Plugin.Log?.LogWarning("Setting \"" + entry.Definition.Key + "\" (" + entry.Value + "): " + problem + ".");
        }

        /// <summary>
        /// Parsed name sets for Classify, replaced whenever Revision changes.
        /// </summary>
        private static HashSet<string> s_storm = new HashSet<string>();
        private static HashSet<string> s_rough = new HashSet<string>();
        /// <summary>
        /// Starting at -1 forces the first Classify call to parse, since Revision begins at 0 and
        /// only counts up.
        /// </summary>
        private static int s_weatherRevision = -1;

        public static WeatherClass Classify(string environmentName)
        {
            // The sets are rebuilt before the empty-name check, so the first call needs Bind to
            // have run, even when the name is empty.
            if (s_weatherRevision != Revision)
            {
                s_storm = ParseNames(StormEnvironments.Value);
                s_rough = ParseNames(RoughEnvironments.Value);
                s_weatherRevision = Revision;
            }
            // A null or empty weather name counts as Fair without a lookup.
            if (string.IsNullOrEmpty(environmentName))
            {
                return WeatherClass.Fair;
            }
            // Storm is tested first. A name in both lists is Storm, and a name in neither list is
            // Fair.
            if (s_storm.Contains(environmentName))
            {
                return WeatherClass.Storm;
            }
            if (s_rough.Contains(environmentName))
            {
                return WeatherClass.Rough;
            }
            return WeatherClass.Fair;
        }

        private static HashSet<string> ParseNames(string list)
        {
            // OrdinalIgnoreCase makes "rain" match "Rain". Blank parts from doubled or trailing
            // commas are skipped, and duplicate names collapse into one.
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (list ?? "").Split(','))
            {
                string name = part.Trim();
                if (name.Length > 0)
                {
                    set.Add(name);
                }
            }
            return set;
        }

        /// <summary>Exposure for the biome a boat is off. Anything unlisted stays at 1.0.</summary>
        public static float Exposure(Heightmap.Biome biome)
        {
            // Black Forest, Swamp and Meadows share the sheltered value. Any other biome value, a
            // combined one included, falls to the default of 1.0.
            switch (biome)
            {
                case Heightmap.Biome.Ocean: return ExposureOcean.Value;
                case Heightmap.Biome.DeepNorth: return ExposureDeepNorth.Value;
                case Heightmap.Biome.Plains: return ExposurePlains.Value;
                case Heightmap.Biome.AshLands: return ExposureAshlands.Value;
                case Heightmap.Biome.Mountain: return ExposureMountain.Value;
                case Heightmap.Biome.Mistlands: return ExposureMistlands.Value;
                case Heightmap.Biome.BlackForest:
                case Heightmap.Biome.Swamp:
                case Heightmap.Biome.Meadows:
                    return ExposureSheltered.Value;
                default: return 1f;
            }
        }

        public static WindShiftParams ShiftParams()
        {
            // Built fresh on every call, so all four strings are parsed again each time. The
            // defaults instance only supplies fallback arrays for Levels.
            WindShiftParams defaults = new WindShiftParams();
            return new WindShiftParams
            {
                NormalSigmaDeg = Levels(NormalShiftSigma, defaults.NormalSigmaDeg),
                NormalTransitionSec = Levels(NormalShiftTransition, defaults.NormalTransitionSec),
                EventChance = Levels(ShiftEventChance, defaults.EventChance),
                EventTransitionSec = Levels(ShiftEventTransition, defaults.EventTransitionSec),
                EventMinDeg = ShiftEventMinDeg.Value,
                EventMaxDeg = ShiftEventMaxDeg.Value,
                PeriodSeconds = Math.Max(10, WindPeriodSeconds.Value)
            };
        }

        public static GustParams GustParams()
        {
            // Like ShiftParams, this is not cached. Each call parses the gust chances again and
            // copies the current strengths.
            GustParams defaults = new GustParams();
            return new GustParams
            {
                ChancePerSlot = Levels(GustChance, defaults.ChancePerSlot),
                MinStrength = GustMinStrength.Value,
                MaxStrength = GustMaxStrength.Value
            };
        }

        private static StressParams s_stressParams;
        private static int s_stressRevision = -1;

        public static StressParams StressParams()
        {
            // Between changes every caller receives the same instance, rebuilt only after Revision
            // moves on.
            if (s_stressParams != null && s_stressRevision == Revision)
            {
                return s_stressParams;
            }
            // The revision is recorded before the object is built; the object is then stored and
            // returned in a single assignment.
            s_stressRevision = Revision;
            return s_stressParams = new StressParams
            {
                FreshFullSeconds = StressFreshFullSeconds.Value,
                StrongFullSeconds = StressStrongFullSeconds.Value,
                GaleFullSeconds = StressGaleFullSeconds.Value,
                GaleHalfSeconds = StressGaleHalfSeconds.Value,
                RecoverSeconds = StressRecoverSeconds.Value
            };
        }

        private static HullParams s_hullParams;
        private static int s_hullRevision = -1;

        /// <summary>Hull parameters scaled by the keel grip setting.</summary>
        public static HullParams HullParams()
        {
            if (s_hullParams != null && s_hullRevision == Revision)
            {
                return s_hullParams;
            }
            s_hullRevision = Revision;
            // Flooring at 0.05 keeps the division below from using zero or a negative value. A
            // grip of 0 would run as 0.05, which multiplies PivotShare by 20.
            float grip = Math.Max(0.05f, HandlingKeelGrip.Value);
            HullParams p = new HullParams();
            // Starts from the HullParams defaults and scales only these two fields; every other
            // field keeps its default.
            p.KeelGripStill *= grip;
            p.PivotShare /= grip;
            return s_hullParams = p;
        }

        private static float[] s_xpPerSecond;
        private static int s_xpRevision = -1;

        public static float[] XpPerSecondByLevel()
        {
            // Cached like StressParams, so all callers share the same array until the next change
            // to any setting.
            if (s_xpPerSecond != null && s_xpRevision == Revision)
            {
                return s_xpPerSecond;
            }
            s_xpRevision = Revision;
            // Falls back to the shipped per-level rates for any slot that is missing or does not
            // parse.
            return s_xpPerSecond = Levels(XpPerSecond, new[] { 0.05f, 0.08f, 0.11f, 0.14f, 0.16f });
        }
    }
}
