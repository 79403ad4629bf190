using HarmonyLib;
using Seamanship;
using UnityEngine;

namespace Seamanship.Ships
{
    /// <summary>
    /// A luffing sail sounds louder. Writes the sail's base volume only for
    /// the duration of the vanilla per-frame update, so the value beneath
    /// stays intact.
    /// </summary>
    [HarmonyPatch(typeof(ShipEffects), nameof(ShipEffects.CustomLateUpdate))]
    internal static class SailSound
    {
        [HarmonyPrefix]
        private static void Before(ShipEffects __instance, out float __state)
        {
            // NaN marks "volume not changed", so the finalizer leaves the base volume alone.
            __state = float.NaN;
            if (!ModConfig.Enabled.Value || !ModConfig.SailLuffing.Value
                || __instance.m_ship == null || __instance.m_sailSound == null)
            {
                return;
            }

            float boost = ModConfig.LuffSoundBoost.Value * ShipState.Get(__instance.m_ship).Luff;
            if (boost <= 0f) return;

            __state = __instance.m_sailBaseVol;
            // Capped at 1. For example, a base of 0.6 with a boost of 0.5 gives 0.9.
            __instance.m_sailBaseVol = Mathf.Min(1f, __state * (1f + boost));
        }

        /// <summary>
        /// A finalizer runs even if the update throws, so the saved volume is always put back.
        /// </summary>
        [HarmonyFinalizer]
        private static void After(ShipEffects __instance, float __state)
        {
            if (!float.IsNaN(__state)) __instance.m_sailBaseVol = __state;
        }
    }
}
