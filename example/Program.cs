// Plays the game's part for the plug-in: builds the stand-in world, loads the plug-in as BepInEx would
// (a GameObject with the Plugin component) and sails a voyage with a helm holding the bow at an angle
// off the wind, printing a report line every few game seconds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Seamanship;
using Seamanship.Core;
using Seamanship.Ships;
using Seamanship.Skill;
using Seamanship.Wind;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Seamanship.Example;

/// <summary>A setting that may change during the voyage: "A" or "A,B@100" (B from game second 100).</summary>
public sealed class Schedule<T>
{
    /// <summary>
    /// Entries stay in the order written, each paired with the game second from which its value
    /// holds; a first part written without a time gets 0.
    /// </summary>
    private readonly List<(float At, T Value)> m_items = new List<(float, T)>();

    /// <summary>
    /// Splits the text on commas, then each part on '@'. Only the first part may leave out its
    /// time: a later part without one, or a part with two '@', throws. "Clear,Rain@100" gives [(0,
    /// Clear), (100, Rain)]. Times are neither sorted nor checked against each other.
    /// </summary>
    public Schedule(string text, Func<string, T> parse)
    {
        foreach (string part in text.Split(','))
        {
            string[] pair = part.Split('@');
            float at = pair.Length > 1 ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 0f;
            if (pair.Length > 2 || (pair.Length == 1 && m_items.Count > 0))
            {
                throw new ArgumentException("\"" + part + "\" needs a time, as in Clear,Rain@100");
            }
            m_items.Add((at, parse(pair[0].Trim())));
        }
    }

    /// <summary>
    /// Takes the last entry in written order whose time has come, not the one with the latest time,
    /// so for "A,B@100,C@50" At(120) gives C. If no entry's time has come, as with "Rain@50" at
    /// second 10, the first entry is used. There is always a first entry, because Split never
    /// returns an empty array.
    /// </summary>
    public T At(float time) => m_items.LastOrDefault(i => i.At <= time, m_items[0]).Value;
}

public sealed class Options
{
    /// <summary>
    /// These are the defaults for a run with no options: 300 game seconds on a VikingShip at Full
    /// sail, 90° off the wind, in Clear weather over Ocean. There is no crew, the local player
    /// steers at skill 0, the seed is 1, a report comes every 10 s, and the voyage runs as fast as
    /// the machine allows.
    /// </summary>
    public float Seconds = 300f;
    public string Ship = "VikingShip";
    public Schedule<Ship.Speed> Sail = new Schedule<Ship.Speed>("Full", ParseSail);
    public Schedule<float> Angle = new Schedule<float>("90", ParseFloat);
    public Schedule<string> Weather = new Schedule<string>("Clear", s => s);
    public Heightmap.Biome Biome = Heightmap.Biome.Ocean;
    public int Crew;
    public bool Deck;
    public float Skill;
    public int Seed = 1;
    public float Report = 10f;
    public bool Realtime;

    public const string Usage = "Options: --seconds N, --ship Karve|VikingShip|Raft, --sail Stop|Back|Slow|Half|Full, " +
        "--angle DEG, --weather NAME, --biome NAME, --crew N, --deck, --skill L, --seed N, --report S, --realtime " +
        "(--sail, --angle and --weather also take a list like Clear,Rain@100).";

    /// <summary>
    /// Reads the arguments left to right, and a repeated option overwrites the earlier one. Next
    /// consumes the following argument by advancing the loop index, so the loop skips it; an option
    /// at the end with no value throws. --crew and --seed are read as numbers and truncated toward
    /// zero, so "2.7" gives 2.
    /// </summary>
    public static Options Parse(string[] args)
    {
        var o = new Options();
        for (int i = 0; i < args.Length; i++)
        {
            string name = args[i];
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(name + " needs a value");
            switch (name)
            {
                case "--seconds": o.Seconds = ParseFloat(Next()); break;
                case "--ship": o.Ship = Next(); break;
                case "--sail": o.Sail = new Schedule<Ship.Speed>(Next(), ParseSail); break;
                case "--angle": o.Angle = new Schedule<float>(Next(), ParseFloat); break;
                case "--weather": o.Weather = new Schedule<string>(Next(), s => s); break;
                case "--biome": o.Biome = ParseEnum<Heightmap.Biome>(Next()); break;
                case "--crew": o.Crew = (int)ParseFloat(Next()); break;
                case "--deck": o.Deck = true; break;
                case "--skill": o.Skill = ParseFloat(Next()); break;
                case "--seed": o.Seed = (int)ParseFloat(Next()); break;
                // The floor keeps the interval positive, so Run's next report time always moves
                // forward.
                case "--report": o.Report = Math.Max(0.02f, ParseFloat(Next())); break;
                case "--realtime": o.Realtime = true; break;
                default: throw new ArgumentException("Unknown option " + name);
            }
        }
        return o;
    }

    private static float ParseFloat(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)
        ? v : throw new ArgumentException("\"" + s + "\" is not a number");

    private static Ship.Speed ParseSail(string s) => ParseEnum<Ship.Speed>(s);

    /// <summary>
    /// Matching ignores case. The IsDefined check rejects a number such as "42", which TryParse
    /// would accept as a value with no name, and the error lists the allowed names instead.
    /// </summary>
    private static T ParseEnum<T>(string s) where T : struct => Enum.TryParse(s, true, out T v) && Enum.IsDefined(typeof(T), v)
        ? v : throw new ArgumentException("\"" + s + "\" is not one of " + string.Join(", ", Enum.GetNames(typeof(T))));
}

/// <summary>What one report line shows.</summary>
public sealed class Reading
{
    public float Time, WindFrom, WindStrength, Gust, Angle, Knots, Drift, Stress, HullPercent, Luff, Yard, Skill;
    public float SailVolume, RibbonBearing, WindToward;
    public int LitHeads;
    public string Weather, Level, Sail, HudSpeed, HudWind, BoatTint;

    /// <summary>
    /// Uses the invariant culture, so decimals are written with a point whatever the machine's
    /// locale. "000" pads bearings to three digits, e.g. 7° prints as 007°.
    /// </summary>
    public override string ToString() => string.Create(CultureInfo.InvariantCulture,
        $"t {Time:0}s {Weather}, wind from {WindFrom:000}° {WindStrength:0.00}, level {Level} gust {Gust:0.00}, angle {Angle:0}°, sail {Sail}, " +
        $"{Knots:0.0} kt, drift {Drift:0.00} m/s, stress {Stress:0.00}, hull {HullPercent:0}%, luff {Luff:0.00}, yard {Yard:0.0}°, " +
        $"skill {Skill:0.00}, HUD \"{HudSpeed}\" \"{HudWind}\" heads {LitHeads} tint {BoatTint}, sail volume {SailVolume:0.00}, " +
        $"ribbon toward {RibbonBearing:000}° (wind toward {WindToward:000}°)");
}

public sealed class Voyage
{
    /// <summary>The plug-in as BepInEx loaded it.</summary>
    public static Plugin Plugin { get; private set; }

    public readonly Options Options;
    public readonly Ship Ship;
    public readonly Player Helm;
    /// <summary>
    /// Hands standing on deck, whose paddling flag Frame rewrites on every frame.
    /// </summary>
    private readonly List<Player> m_crew = new List<Player>();
    /// <summary>
    /// Game seconds sailed so far: the sum of every frame's dt.
    /// </summary>
    private float m_time;

    /// <summary>
    /// The exit code is 0 after a full voyage and 2 for a rejected option or an unknown ship or
    /// weather. Any other exception is not caught here.
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            new Voyage(Options.Parse(args)).Run(r => Console.WriteLine(r));
            return 0;
        }
        catch (ArgumentException e)
        {
            // A wrong option, or a ship or weather the world does not have.
            Console.Error.WriteLine(e.Message + ". " + Options.Usage);
            return 2;
        }
    }

    /// <summary>Loads the plug-in once per process, as BepInEx does before the world exists.</summary>
    public static void LoadPlugin()
    {
        if (Plugin == null)
        {
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }
    }

    /// <summary>Builds the world and puts the ship to sea, bow at the first angle off the wind.</summary>
    public Voyage(Options options)
    {
        // The plug-in is loaded before the world is built. The wind is read only after the first
        // weather is set and one step of the player loop has run. Negating GetWindDir gives the
        // bearing the wind comes from, as Read does for WindFrom. With wind from 90° and a first
        // angle of 30, the ship is spawned heading 60°.
        Options = options;
        LoadPlugin();
        GameScene.Build(options.Seed, options.Biome);
        SetWeather(options.Weather.At(0f));
        PlayerLoop.Step(Time.fixedDeltaTime);

        float windFrom = Yaw(-EnvMan.instance.GetWindDir());
        Ship = GameScene.SpawnShip(options.Ship, windFrom - options.Angle.At(0f));
        Player local = Player.m_localPlayer;
        // The skill goes on the local player even when a separate helmsman steers, and Read
        // reports this player's level.
        local.m_skills.SetSkillLevel(SeamanshipSkill.Type, options.Skill);
        Helm = local;
        // With --deck a second player takes the helm, and the local player stands on deck at 2
        // instead.
        if (options.Deck)
        {
            Helm = GameScene.AddPlayer("Helmsman");
            GameScene.StandOnDeck(local, Ship, 2f);
        }
        GameScene.TakeHelm(Helm, Ship);
        // Hands are placed 1.5 apart starting at -3: -3, -1.5, 0, 1.5 and so on.
        for (int i = 0; i < options.Crew; i++)
        {
            Player hand = GameScene.AddPlayer("Crew" + (i + 1));
            GameScene.StandOnDeck(hand, Ship, -3f + 1.5f * i);
            m_crew.Add(hand);
        }
    }

    /// <summary>
    /// Without --realtime, each loop runs one fixed step at once. With it, loops sleep 1 ms until
    /// at least one fixed step of wall time has passed, then run one frame covering all the elapsed
    /// time. The loop ends at the first frame that brings m_time to Seconds or past it.
    /// </summary>
    public void Run(Action<Reading> report)
    {
        var clock = Stopwatch.StartNew();
        double last = 0;
        float nextReport = Options.Report;
        while (m_time < Options.Seconds)
        {
            float dt = Time.fixedDeltaTime;
            if (Options.Realtime)
            {
                double now = clock.Elapsed.TotalSeconds;
                if (now - last < dt)
                {
                    Thread.Sleep(1);
                    continue;
                }
                // A frame the process was held up in is one long frame, as in the game.
                dt = (float)(now - last);
                last = now;
            }
            Frame(dt);
            // The small tolerance lets a sum of steps that falls just short, such as 9.99995
            // against 10, still count. There is at most one report per frame, so if a long frame
            // passes several marks, the following frames report one mark each.
            if (m_time >= nextReport - 1e-4f)
            {
                nextReport += Options.Report;
                report(Read());
            }
        }
    }

    /// <summary>One frame: the helm's and crew's input, then the player loop.</summary>
    public void Frame(float dt)
    {
        SetWeather(Options.Weather.At(m_time));
        Ship.SetSpeedSetting(Options.Sail.At(m_time));
        // Steer to hold the angle: the rudder against the error and the rate of turn.
        float error = Angles.Delta(Options.Angle.At(m_time) - WindSystem.SignedWindAngle(Ship.transform));
        float turn = Ship.m_body.angularVelocity.y * Mathf.Rad2Deg;
        Ship.ApplyControlls(new Vector3(Mathf.Clamp(-0.05f * error - 0.1f * turn, -1f, 1f), 0f, 0f));
        // The crew's own clients raise their paddling flag while she is paddled.
        bool paddled = Ship.GetSpeedSetting() == global::Ship.Speed.Slow || Ship.GetSpeedSetting() == global::Ship.Speed.Back;
        foreach (Player hand in m_crew)
        {
            hand.m_nview.GetZDO().Set("Seamanship_Paddling".GetStableHashCode(), paddled ? 1 : 0);
        }
        // Time advances after the step, so the step runs at the same time the schedules were read
        // for.
        PlayerLoop.Step(dt);
        m_time += dt;
    }

    private static void SetWeather(string name)
    {
        // Sets the environment only when the name differs from the current one; a null current
        // environment always differs. A name that SetEnvironment refuses becomes an
        // ArgumentException, which Main reports with the usage text.
        if (EnvMan.instance.GetCurrentEnvironment()?.m_name != name && !EnvMan.instance.SetEnvironment(name))
        {
            throw new ArgumentException("No weather named " + name);
        }
    }

    public Reading Read()
    {
        EnvMan env = EnvMan.instance;
        Rigidbody body = Ship.m_body;
        ShipState state = ShipState.Get(Ship);
        Transform hud = Hud.instance.m_shipWindIndicatorRoot;
        Transform course = hud.Find("Seamanship_Course");
        Transform ribbon = Ship.transform.Find("Seamanship_Telltale");
        // Knots is the velocity along the bow converted to knots, and Drift is the sideways part,
        // positive toward the ship's right. LitHeads counts the active children Head0 to Head4 and
        // is 0 when the course marker is missing or hidden. RibbonBearing stays NaN when the ship
        // has no telltale.
        var r = new Reading
        {
            Time = m_time,
            Weather = env.GetCurrentEnvironment().m_name,
            WindFrom = Angles.Wrap360(Yaw(-env.GetWindDir())),
            WindToward = Angles.Wrap360(Yaw(env.GetWindDir())),
            WindStrength = env.GetWindIntensity(),
            Level = WindSystem.Local.Level.ToString(),
            Gust = WindSystem.Local.Gust.Strength,
            Angle = WindSystem.SignedWindAngle(Ship.transform),
            Sail = Ship.GetSpeedSetting().ToString(),
            Knots = Vector3.Dot(body.linearVelocity, Ship.transform.forward) * Hull.KnotsPerMetrePerSecond,
            Drift = Vector3.Dot(body.linearVelocity, Ship.transform.right),
            Stress = ShipState.ReadStress(Ship),
            HullPercent = Ship.GetComponent<WearNTear>().GetHealthPercentage() * 100f,
            Luff = state.Luff,
            Yard = state.YardApplied,
            Skill = Player.m_localPlayer.m_skills.GetSkillLevel(SeamanshipSkill.Type),
            HudSpeed = Text(hud, "Seamanship_Speed"),
            HudWind = Text(hud, "Seamanship_WindSpeed"),
            LitHeads = course == null || !course.gameObject.activeSelf ? 0
                : Enumerable.Range(0, 5).Count(i => course.Find("Head" + i).gameObject.activeSelf),
            BoatTint = Tint(hud.Find("Ship").GetComponent<Image>().color),
            SailVolume = Ship.GetComponent<ShipEffects>().m_sailSound.volume,
            RibbonBearing = float.NaN,
        };
        if (ribbon != null)
        {
            // From the ribbon's root to its tip, as the mesh stands now.
            Vector3[] v = ribbon.GetComponent<MeshFilter>().sharedMesh.vertices;
            // Takes the vector from the midpoint of vertices 0 and 1 to the midpoint of vertices
            // 24 and 25. It is turned into world space by the ribbon's transform, then given as a
            // bearing wrapped to 0..360.
            r.RibbonBearing = Angles.Wrap360(Yaw(ribbon.TransformDirection((v[24] + v[25]) * 0.5f - (v[0] + v[1]) * 0.5f)));
        }
        return r;
    }

    private static string Text(Transform root, string plate)
    {
        Transform t = root.Find(plate);
        // Returns an empty string when the plate is missing or inactive anywhere up its hierarchy.
        return t != null && t.gameObject.activeInHierarchy ? t.Find("Value").GetComponent<TMP_Text>().text : "";
    }

    /// <summary>
    /// Writes three channels to two decimals and leaves out alpha, e.g. "1.00/0.50/0.00".
    /// </summary>
    private static string Tint(Color c) => FormattableString.Invariant($"{c.r:0.00}/{c.g:0.00}/{c.b:0.00}");

    /// <summary>
    /// Gives a bearing in degrees clockwise from +z, ignoring height: (1,0,0) gives 90, (0,0,-1)
    /// gives 180 and (-1,0,0) gives -90. Results lie in -180..180, which is why Read wraps them to
    /// 0..360.
    /// </summary>
    private static float Yaw(Vector3 dir) => Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
}
