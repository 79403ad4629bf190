using Seamanship.Core;
using HarmonyLib;
using UnityEngine;
using static Seamanship.Wind.WindSystem;

namespace Seamanship.Wind
{
    /// <summary>
    /// Raises the multiplier GlobalWind applies to its particles by the local wind, gusts included,
    /// for the duration of GlobalWind.UpdateWind, and restores it afterwards.
    /// </summary>
    [HarmonyPatch(typeof(GlobalWind), nameof(GlobalWind.UpdateWind))]
    internal static class WeatherParticles
    {
        // __state holds the multiplier to restore, or NaN when it was left alone.
        [HarmonyPrefix]
        static void Before(GlobalWind __instance, out float __state)
        {
            __state = float.NaN;
            if (!ModConfig.Enabled.Value || __instance.m_ps == null)
            {
                return;
            }

            // Zero leaves the game's particles as they are.
            float boost = ModConfig.ParticleWindBoost.Value;
            if (boost <= 0)
            {
                return;
            }

            // Saved before scaling so the finalizer restores the exact value and the boost never
            // compounds: boost 0.5 at WGust 0.8 multiplies by 1.4.
            __state = __instance.m_multiplier;
            __instance.m_multiplier *= 1f + boost * Mathf.Clamp01(Local.WGust);
        }

        // Restored even when UpdateWind throws.
        [HarmonyFinalizer]
        static void After(GlobalWind __instance, float __state)
        {
            if (!float.IsNaN(__state))
            {
                __instance.m_multiplier = __state;
            }
        }
    }
}
