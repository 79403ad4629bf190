/*
 * Logs diagnostics for the mod. Note records the latest mod event and when it happened in real
 * time. Update runs per frame: it writes a sea-state line at a throttled interval and, when a
 * frame exceeds the configured stutter threshold aboard the local ship, logs the stall with wind
 * level, hull stress and the last noted event. ReportSharedPatches lists, once, other Harmony
 * owners patching the given instance's methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using Seamanship.Ships;
using Seamanship.Wind;
using UnityEngine;

namespace Seamanship;

internal static class Diagnostics
{
    private static string s_lastEvent = "nothing yet";
    /// <summary>
    /// Stays 0 until Note is called, so before any event "since" is the time since startup.
    /// </summary>
    private static float s_lastEventTime;
    private static bool s_patchesReported;
    private static float s_nextSeaState;

    public static void Note(string what)
    {
        s_lastEvent = what;
        s_lastEventTime = Time.realtimeSinceStartup;
    }

    public static void Update()
    {
        LogSeaState();

        float maxFrame = ModConfig.LogStutterSeconds.Value;
        float frame = Time.unscaledDeltaTime;
        // A threshold of zero or less turns stutter logging off.
        if (maxFrame <= 0f || frame < maxFrame || !ModConfig.Enabled.Value)
        {
            return;
        }

        Ship? ship = Ship.GetLocalShip();
        if (ship == null)
        {
            return;
        }

        float since = Time.realtimeSinceStartup - s_lastEventTime;
        // The event counts as part of the slow frame if it fell within the frame's length plus 0.1
        // s. For example, with a 1.5 s frame and an event 1.2 s ago, 1.2 <= 1.6 gives "during it".
        string nearby = since <= frame + 0.1f ? "during it" : "not during it";
        // InvariantCulture keeps '.' as the decimal separator whatever the player's locale is.
        Plugin.Log.LogInfo(string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "Frame took {0:0.0} s aboard {1}. Wind {2}, hull stress {3:0.00}. Last mod event: {4}, {5:0.0} s ago ({6}).",
            frame, ship.name, WindSystem.Local.Level, ShipState.ReadStress(ship), s_lastEvent, since, nearby));
    }

    private static void LogSeaState()
    {
        float every = ModConfig.LogSeaStateSeconds.Value;
        if (every <= 0f || !ModConfig.Enabled.Value || Time.unscaledTime < s_nextSeaState)
        {
            return;
        }
        if (EnvMan.instance == null || Ship.GetLocalShip() == null)
        {
            return;
        }

        // The interval is at least 5 s, so a setting of 2 still logs every 5 s. The timer moves
        // only after every guard passes, so a missing EnvMan or ship retries next frame.
        s_nextSeaState = Time.unscaledTime + Mathf.Max(5f, every);
        Plugin.Log.LogInfo(WindSystem.DescribeSea(EnvMan.instance));
    }

    /// <summary>
    ///     Overhauling a ship can hide another mod's patch of the same methods, or even undo it.
    ///     Say which other mods share our methods, because when something misbehaves that is the
    ///     first thing to blame.
    /// </summary>
    public static void ReportSharedPatches(Harmony own)
    {
        if (s_patchesReported)
        {
            return;
        }
        // The flag is set before the loop, so a later call reports nothing, even with a different
        // Harmony instance.
        s_patchesReported = true;

        foreach (MethodBase method in own.GetPatchedMethods())
        {
            Patches? info = Harmony.GetPatchInfo(method);
            if (info == null)
            {
                continue;
            }

            IEnumerable<string> owners = info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers)
                .Concat(info.Finalizers)
                .Select(patch => patch.owner)
                .Where(owner => owner != own.Id)
                .Distinct();
            string others = string.Join(", ", owners);
            if (others.Length > 0)
            {
                Plugin.Log.LogInfo($"{method.DeclaringType?.Name}.{method.Name} is also patched by: {others}");
            }
        }
    }
}
