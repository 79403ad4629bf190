/*
 * Hooks the game's environment manager so the mod's wind system runs around its wind updates. Each
 * new wind target first goes through WindSystem.Apply, and RetimeSwell then retimes the game's
 * transition timer. After each transition step, PublishWind writes the mod's wind over the game's
 * interpolated value. On Awake, the shared wind state is reset and, if configured, each
 * environment's wind range is logged.
 */
using Seamanship.Core;
using System;
using HarmonyLib;
using UnityEngine;

namespace Seamanship.Wind
{
    [HarmonyPatch(typeof(EnvMan))]
    internal static class EnvManPatches
    {
        // The mod works out its wind first; the game's own method still runs afterwards.
        [HarmonyPatch(nameof(EnvMan.SetTargetWind))]
        [HarmonyPrefix]
        static bool SetTargetWind(EnvMan __instance, float intensity) => WindSystem.Apply(__instance, intensity);

        [HarmonyPatch(nameof(EnvMan.SetTargetWind))]
        [HarmonyPostfix]
        static void AfterSetTargetWind(EnvMan __instance) => WindSystem.RetimeSwell(__instance);

        [HarmonyPatch(nameof(EnvMan.UpdateWindTransition))]
        [HarmonyPostfix]
        static void UpdateWindTransition(EnvMan __instance) => WindSystem.PublishWind(__instance);

        // Worth proving once in the log: it tells a mod conflict apart from a plain bug.
        [HarmonyPatch(nameof(EnvMan.Awake))]
        [HarmonyPostfix]
        static void Awake(EnvMan __instance)
        {
            // Runs for every new environment manager, so a fresh world starts without the previous
            // world's model, weather or fade.
            WindSystem.Reset();
            Diagnostics.ReportSharedPatches(Plugin.Harmony);

            if (!ModConfig.DumpEnvironments.Value)
            {
                return;
            }

            Plugin.Log.LogInfo($"Vanilla wind period {__instance.m_windPeriodDuration}s, transition {__instance.m_windTransitionDuration}s");
            foreach (var environment in __instance.m_environments)
            {
                Plugin.Log.LogInfo($"Environment {environment.m_name}: wind {environment.m_windMin:0.00}-{environment.m_windMax:0.00} ({ModConfig.Classify(environment.m_name)})");
            }
        }
    }
}
