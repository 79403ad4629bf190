using Seamanship.Core;
using System;
using UnityEngine;

namespace Seamanship.Wind
{
    // The wind's direction follows a seeded model of shifts and weather fronts instead of the
    // game's own rolls, while its strength eases toward the intensity the game aims for. The
    // game's swell cross-fade is retimed so that it starts at a step chosen by SwellPacing.
    public static class WindSystem
    {
        /// <summary>
        /// Caps the published turn rate: a 90° change takes at least 2 s.
        /// </summary>
        private const float MaxSwingDegPerSec = 45f;

        private static WindDirectionModel s_model;
        private static int s_modelSeed;
        private static int s_modelRevision = -1;
        /// <summary>
        /// Tells the very first takeover, which starts at the game's target intensity and at the
        /// model's direction, from later ones.
        /// </summary>
        private static bool s_everOwned;

        private static bool s_owned;
        private static float s_angle;
        private static float s_intensity;

        private static Vector4 s_wind;
        private static bool s_publish;
        private static string s_standDown;

        // The intensity the game is aiming for, kept for DescribeSea.
        private static float s_gameIntensity;
        private static double s_lastSwellRelay;

        // The swell cross-fade in progress, anchored by SwellPacing; a change that lands while a
        // fade is still running carries on from where that fade had reached.
        private static bool s_fading;
        /// <summary>
        /// Negative infinity means no fade yet; s_fadeStart + span stays negative infinity, so the
        /// previous fade reads as long over.
        /// </summary>
        private static double s_fadeStart = double.NegativeInfinity;
        private static double s_weatherChangedAt = double.NegativeInfinity;

        public static readonly WindProbe Local = new WindProbe();

        /// <summary>The game's network time in seconds.</summary>
        public static double Now { get; private set; }

        public static int Seed { get; private set; }

        public static GustParams GustParams { get; private set; } = new GustParams();

        /// <summary>The eased wind intensity, before exposure and gusts.</summary>
        public static float BaseIntensity { get; private set; } = 0.3f;

        /// <summary>The class of the current weather.</summary>
        public static WeatherClass Weather { get; private set; }

        /// <summary>The name of the current environment, or empty before the first one.</summary>
        public static string EnvironmentName => s_envName ?? "";

        public static bool Owned => s_owned;

        public static WindShiftState Shift { get; private set; }

        private static float s_frontFrom, s_frontTo;
        private static double s_frontStart;
        /// <summary>
        /// Starts at 1 and is floored at 1 when set, so FrontOffset never divides by zero.
        /// </summary>
        private static float s_frontDuration = 1f;
        private static string s_envName;

        /// <summary>Whether the direction is still turning from the previous weather's offset to the current one's.</summary>
        public static bool FrontArriving { get; private set; }

        /// <summary>The full signed step between the previous weather's offset and the current one's.</summary>
        public static float FrontStepDeg => Angles.Delta(s_frontTo - s_frontFrom);

        /// <summary>
        /// The signed step of the direction change in progress: a weather front first, otherwise a
        /// shift that is still transitioning; zero when none is, or when the game drives the wind.
        /// </summary>
        public static float CurrentStepDeg
        {
            get
            {
                if (!s_owned)
                {
                    return 0;
                }

                if (FrontArriving)
                {
                    return FrontStepDeg;
                }

                return Shift.Transitioning ? Shift.StepDeg : 0;
            }
        }

        /// <summary>
        /// True while an event shift is still turning, or while a front of at least 30° either way
        /// is arriving.
        /// </summary>
        public static bool ShiftEventActive
            => s_owned && ((Shift.IsEvent && Shift.Transitioning) || (FrontArriving && Mathf.Abs(FrontStepDeg) >= 30));

        /// <summary>
        /// Clears per-world state. The model is rebuilt on the next Apply because s_model is null,
        /// and the intensity restarts from the game's target because s_everOwned is false.
        /// </summary>
        public static void Reset()
        {
            s_model = null;
            s_everOwned = false;
            s_owned = false;
            s_publish = false;
            s_standDown = null;
            s_envName = null;
            s_frontFrom = s_frontTo = 0;
            FrontArriving = false;
            s_lastSwellRelay = 0;
            s_fading = false;
            s_fadeStart = double.NegativeInfinity;
            s_weatherChangedAt = double.NegativeInfinity;
        }

        // Holds the game's wind transition timer to the mod's own fade, which starts at a step
        // chosen by SwellPacing rather than the moment the game begins its change, and never
        // runs past the game's transition duration.
        public static void RetimeSwell(EnvMan env)
        {
            if (!ModConfig.Enabled.Value || (ZNet.instance != null && ZNet.instance.IsDedicated()))
            {
                return;
            }
            // A negative timer means the game has no transition running; dropping s_fading lets
            // the next one anchor a fresh fade.
            if (env.m_windTransitionTimer < 0)
            {
                s_fading = false;
                return;
            }

            // Floored at 0.1 s so the clamp range and the span given to FadeAnchor stay positive.
            double span = Math.Max(0.1, env.m_windTransitionDuration);
            // The game resets its timer to 0 when it begins a change, so a change that follows
            // the last one without an idle step between them is anchored too.
            if (!s_fading || env.m_windTransitionTimer == 0f)
            {
                // Anchor a new fade; if a change lands while one is still running, SwellPacing
                // carries on from where that fade had reached.
                double step = SwellPacing.StepStart(Now, Math.Max(1L, env.m_windPeriodDuration / 8));
                s_fadeStart = SwellPacing.FadeAnchor(Now, step, s_fadeStart + span, s_weatherChangedAt, span);
                s_lastSwellRelay = s_fadeStart;
                s_fading = true;
                Diagnostics.Note("started a swell cross-fade");
            }

            // One step behind, since the game advances its own timer after this.
            env.m_windTransitionTimer = Mathf.Clamp(
                (float)(Now - s_fadeStart) - Time.fixedDeltaTime, 0f, (float)span);
        }

        /// <summary>
        /// Returns true on every path, so the game's SetTargetWind always runs after it.
        /// </summary>
        public static bool Apply(EnvMan env, float targetIntensity)
        {
            float dt = Time.fixedDeltaTime;
            s_publish = false;
            // Refreshed before the enabled check so the probe and gusts read current time and seed
            // even when the mod is off.
            Now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;
            Seed = WorldGenerator.instance != null ? WorldGenerator.instance.GetSeed() : 0;

            if (!ModConfig.Enabled.Value || (ZNet.instance != null && ZNet.instance.IsDedicated()))
            {
                s_owned = false;
                return true;
            }

            RefreshModel();
            UpdateWeather(env);

            string standDown = StandDown(env);
            // Logs only when the reason changes, not on every call.
            if (standDown != s_standDown)
            {
                s_standDown = standDown;
                Plugin.Log.LogInfo(standDown != null ? "Wind handed back to the game: " + standDown + "." : "Wind shifts resumed.");
            }

            if (!ModConfig.ShiftsEnabled.Value || standDown != null)
            {
                // Let the game finish its own transition. We still track its intensity target, so
                // taking over again later starts at a believable swell rather than zero.
                s_owned = false;
                BaseIntensity = s_intensity = env.GetWindIntensity();
                UpdateLocalProbe();
                return true;
            }

            // Same bounds the game itself applies (EnvMan.UpdateWind clamps to 0.05 .. 1).
            targetIntensity = Mathf.Clamp(targetIntensity, 0.05f, 1f);
            s_gameIntensity = targetIntensity;

            if (!s_owned && !s_everOwned)
            {
                // First hand-off: start at whatever the game would have read, not wherever it was paused.
                s_intensity = targetIntensity;
            }

            // Eases at 0.2 per second: going from 0.3 to 0.9 takes 3 s.
            s_intensity = Mathf.MoveTowards(s_intensity, targetIntensity, dt * 0.2f);
            BaseIntensity = s_intensity;
            UpdateLocalProbe();

            Shift = s_model.Evaluate(Now);
            float aim = Shift.AngleDeg + FrontOffset();

            if (!s_owned)
            {
                // Taking over again swings from where the game's wind points; the very first
                // takeover starts at the model's direction.
                s_angle = s_everOwned ? Yaw(env.GetWindDir()) : aim;
                s_owned = true;
                s_everOwned = true;
            }

            // MoveTowardsAngle turns the shorter way round.
            s_angle = Mathf.MoveTowardsAngle(s_angle, aim, MaxSwingDegPerSec * dt);

            // Gusts may add to the force on the sails.
            float sailing = s_intensity;
            if (ModConfig.GustsAffectSailForce.Value)
            {
                // Capped at 1, the game's own upper bound: 0.8 plus a 0.3 gust gives 1.
                sailing = Mathf.Min(1f, sailing + Local.Gust.Strength);
            }

            s_wind = Direction(s_angle, sailing);
            // Cleared at the top of Apply, so a step where the game drives the wind publishes
            // nothing.
            s_publish = true;
            return true;
        }

        // Written after the game's wind transition rather than in Apply, so the game's own
        // interpolation of m_wind does not win back every frame.
        public static void PublishWind(EnvMan env)
        {
            if (!s_publish)
            {
                return;
            }

            s_publish = false;
            env.m_wind = s_wind;
            if (env.m_clothWindZone != null)
            {
                env.m_clothWindZone.SetWindDirection(env.GetWindDir(), false);
                // Scales with the square of the intensity: 0.5 gives 25.
                env.m_clothWindZone.main = Mathf.Pow(env.GetWindIntensity(), 2f) * 100f;
            }

            // Refreshed from the wind just written so shaders do not lag a step.
            Shader.SetGlobalVector(EnvMan.s_globalWindForce, env.GetWindForce());
        }
        public static string DescribeSea(EnvMan env)
        {
            env.GetWindData(out Vector4 from, out Vector4 to, out float fade);
            string sea = fade > 0
                ? FormattableString.Invariant($"{from.w:0.00} toward {Angles.Wrap360(Yaw(from)):0}° fading to {to.w:0.00} toward {Angles.Wrap360(Yaw(to)):0}° ({fade * 100f:0}%)")
                : FormattableString.Invariant($"{from.w:0.00} toward {Angles.Wrap360(Yaw(from)):0}°");

            return FormattableString.Invariant($"Sea state: weather {EnvironmentName}, game wind {(s_owned ? s_gameIntensity : env.GetWindIntensity()):0.00}, swell {sea}, sailing wind {env.GetWindIntensity():0.00}{(Local.Gust.Active ? " (gusting)" : "")}, level {Local.Level}, wind driven by {(s_owned ? "the mod" : "the game")}, swell last redrawn {Now - s_lastSwellRelay:0} s ago.");
        }

        /// <summary>Toward, in the sense EnvMan.GetWindDir uses: sin on X, cos on Z.</summary>
        private static Vector4 Direction(float angleDeg, float intensity)
        {
            // 0° points along +Z and 90° along +X; Yaw is the inverse.
            float r = angleDeg * Mathf.Deg2Rad;
            return new Vector4(Mathf.Sin(r), 0, Mathf.Cos(r), intensity);
        }

        private static void UpdateLocalProbe()
        {
            // The local ship's position wins over the player's; with neither, the probe keeps its
            // last values.
            Ship ship = Ship.GetLocalShip();
            if (ship != null)
            {
                Local.Update(ship.transform.position);
            }
            else if (Player.m_localPlayer != null)
            {
                Local.Update(Player.m_localPlayer.transform.position);
            }
        }

        /// <summary>
        /// Why the wind should be left to the game right now, or null when the mod may drive it.
        /// </summary>
        private static string StandDown(EnvMan env)
        {
            if (env.m_debugWind)
            {
                return "debug wind is set";
            }

            Player player = Player.m_localPlayer;
            // With no local player, or indoors, the mod keeps driving.
            if (player == null || player.InInterior())
            {
                return null;
            }

            // Measured on the XZ plane from the origin against 10500 less the game's edge width.
            if (Utils.LengthXZ(player.transform.position) > 10500f - env.m_edgeOfWorldWidth)
            {
                return "edge of the world";
            }

            Ship ship = Ship.GetLocalShip();
            if (ship == null || !ship.IsWindControllActive())
            {
                return null;
            }

            return "Moder's power is active";
        }

        private static void RefreshModel()
        {
            // Rebuilt only when the world seed or the settings revision changes.
            if (s_model != null && s_modelSeed == Seed && s_modelRevision == ModConfig.Revision)
            {
                return;
            }

            s_model = new WindDirectionModel(Seed, ModConfig.ShiftParams(), GlobalLevelAtPeriod);
            GustParams = ModConfig.GustParams();
            s_modelSeed = Seed;
            s_modelRevision = ModConfig.Revision;

            // A settings recount changes the offset; without this the change runs from a value
            // that is not where the pennant is, which reads as the hand jumping.
            if (s_envName != null)
            {
                s_frontFrom = s_frontTo = FrontTarget(s_envName);
                FrontArriving = false;
            }
        }

        /// <summary>
        /// The game's wind level for a period, rebuilt from its seeded rolls at the scales 1, 2, 4 and 8.
        /// Unity's random state is saved and restored around it, so the game's own draws are not disturbed.
        /// </summary>
        private static int GlobalLevelAtPeriod(long periodIndex)
        {
            var env = EnvMan.instance;
            if (env == null)
            {
                return 2;
            }

            long time = periodIndex * Math.Max(1, s_model != null ? s_model.Params.PeriodSeconds : ModConfig.WindPeriodSeconds.Value);
            // InitState reseeds Unity's shared generator, so its state is saved first.
            var saved = UnityEngine.Random.state;

            float r = 0.5f;
            // Each of the four scales moves r by at most 0.5/n, so r lies in -0.4375..1.4375
            // before the clamp.
            for (int n = 1; n <= 8; n *= 2)
            {
                long duration = Math.Max(1L, env.m_windPeriodDuration / n);
                UnityEngine.Random.InitState((int)(time / duration));
                _ = UnityEngine.Random.value;
                r += -0.5f / n + UnityEngine.Random.value / n;
            }

            UnityEngine.Random.state = saved;
            return (int)WindLevels.Bucket(Mathf.Clamp01(r));
        }

        private static void UpdateWeather(EnvMan env)
        {
            var environment = env.GetCurrentEnvironment();
            // A missing environment counts as an empty name, so change detection still works.
            string name = environment != null ? environment.m_name : "";
            Weather = ModConfig.Classify(name);

            if (name == s_envName)
            {
                return;
            }

            // A weather change turns the direction toward the new weather's offset, over time.
            float target = FrontTarget(name);
            if (s_envName == null)
            {
                // The first weather of the world belongs to it already; only changes are slow.
                s_frontFrom = s_frontTo = target;
                FrontArriving = false;
            }
            else
            {
                // Starts from the current eased offset, so a change during a front carries on from
                // where it is.
                s_frontFrom = FrontOffset();
                s_frontTo = target;
                s_frontStart = Now;
                s_weatherChangedAt = Now;
                // The turn takes as long as an event transition at the current level; a storm takes the longest.
                int levelIndex = Weather == WeatherClass.Storm ? 4 : Math.Max((int)Local.Level - 1, 0);
                s_frontDuration = Mathf.Max(1, s_model.Params.EventTransitionSec[Mathf.Clamp(levelIndex, 0, 4)]);
                FrontArriving = true;
            }

            s_envName = name;
        }

        /// <summary>What the given weather should do to the direction; zero when that behaviour is off.</summary>
        private static float FrontTarget(string environmentName)
            => ModConfig.FrontShiftsEnabled.Value && s_model != null ? s_model.FrontOffsetDeg(environmentName) : 0;

        /// <summary>Where the pennant is this instant, travelling eased from one offset to the other.</summary>
        private static float FrontOffset()
        {
            if (!FrontArriving)
            {
                return s_frontTo;
            }

            float progress = (float)((Now - s_frontStart) / s_frontDuration);
            // Progress below zero, if network time steps back, ends the front at its target rather
            // than extrapolating.
            if (progress >= 1 || progress < 0)
            {
                FrontArriving = false;
                return s_frontTo;
            }

            // Delta takes the shorter way round; SmoothStep01 eases both ends of the turn.
            return s_frontFrom + Angles.Delta(s_frontTo - s_frontFrom) * Angles.SmoothStep01(progress);
        }
        private static float Yaw(Vector3 dir) => Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;

        /// <summary>Signed angle (deg, -180..180) from the transform's forward axis to the direction the wind blows from.</summary>
        public static float SignedWindAngle(Transform hull)
        {
            if (EnvMan.instance == null)
            {
                return 0f;
            }
            // Negated because GetWindDir points where the wind goes. 0 means a head wind, ±180 a
            // wind from astern, positive from the hull's +X side.
            Vector3 local = hull.InverseTransformDirection(-EnvMan.instance.GetWindDir());
            return Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        }
    }
}
