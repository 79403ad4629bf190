/*
 * Harmony patches on Ship that briefly alter vanilla fields around vanilla's own per-frame
 * methods. Each prefix saves a field into ShipState or into Harmony's __state, then scales or
 * replaces it, and the matching finalizer writes the saved value back, so vanilla's values never
 * stay changed between calls. The physics pair lets the keel take over, then restores the forces
 * and, only on the owner, applies keel handling, wind push and hull stress. The sail pair bends
 * the global wind to the yard's angle while vanilla trims the sail, puts the real wind back, and
 * adds a swinging offset to the mast that the next frame removes first. Stress builds toward 1, is
 * shared through the ship's ZDO, and past the limit damages the hull's WearNTear and plays effect
 * prefabs.
 */
using System;
using HarmonyLib;
using Seamanship.Core;
using Seamanship.Skill;
using Seamanship.UI;
using Seamanship.Wind;
using UnityEngine;

namespace Seamanship.Ships
{
    [HarmonyPatch(typeof(Ship))]
    internal static class ShipPatches
    {
        /// <summary>
        /// No-go angle and fade used for luffing when the upwind feature is off, so the sail still
        /// luffs along that line.
        /// </summary>
        private const float VanillaNoGoDeg = 41.4f;
        private const float VanillaNoGoFadeDeg = 4.5f;

        /// <summary>The handling runs only where the ship is simulated: on the owner of her ZDO, with the mod on.</summary>
        private static bool Simulating(Ship ship) => ModConfig.Enabled.Value
            && ship.m_nview != null && ship.m_nview.IsValid() && ship.m_nview.IsOwner();

        // === Skill ================================================================

        [HarmonyPatch(nameof(Ship.Awake))]
        [HarmonyPostfix]
        private static void Awake(Ship __instance)
        {
            // Without a ZDO, neither the RPC nor the telltale ribbon is set up.
            ZNetView view = __instance.m_nview;
            if (view == null || view.GetZDO() == null) return;

            Ship ship = __instance;
            // The handler stores the sent skill on this ship's state, where HelmSkill reads it
            // back while it is less than RemoteSkillLifetime seconds old.
            view.Register<float>(ShipState.HelmSkillRpc,
                (_, skill) => ShipState.Get(ship).ReceiveHelmSkill(skill));

            TelltaleRibbon.Attach(ship);
        }

        // === The simulation: forces ===============================================

        /// <summary>
        /// All force changes happen around the vanilla FixedUpdate, then undone.
        /// Scaling the inputs (not the results) is what makes the hull feel
        /// different rather than merely faster: a paddle stroke has to
        /// accelerate her, and turning authority has to respond to water flow.
        /// </summary>
        [HarmonyPatch(nameof(Ship.CustomFixedUpdate))]
        [HarmonyPrefix]
        private static void BeforePhysics(Ship __instance)
        {
            // Returning before the save leaves PhysicsScaled false, so the finalizer restores
            // nothing it did not change.
            if (!Simulating(__instance)) return;

            ShipState state = ShipState.Get(__instance);
            state.Wind.Update(__instance.transform.position);

            float helm = state.HelmSkill(__instance);
            // The saved values go back in AfterPhysics. Without that, each frame would scale the
            // previous frame's already scaled value, and the forces would grow or shrink without
            // bound.
            state.SavedSailForce = __instance.m_sailForceFactor;
            state.SavedSteerForce = __instance.m_stearForce;
            state.SavedSteerVelForce = __instance.m_stearVelForceFactor;
            state.SavedPaddleForce = __instance.m_backwardForce;
            state.PhysicsScaled = true;

            // For example, SkillRudder 0.5 and helm skill 0.4 give 1.2, a fifth more turning force
            // from both paddle and sail steering.
            float turnSkill = 1f + ModConfig.SkillRudder.Value * helm;
            __instance.m_sailForceFactor *= ModConfig.HandlingSailForce.Value
                * (1f + ModConfig.SkillSailForce.Value * helm);
            __instance.m_backwardForce *= ModConfig.HandlingPaddleForce.Value;
            __instance.m_stearForce *= ModConfig.HandlingTurnPaddle.Value * turnSkill;
            __instance.m_stearVelForceFactor *= ModConfig.HandlingTurnSail.Value * turnSkill;

            KeelHandling.TakeOver(__instance, state);
        }

        /// <summary>
        /// As a finalizer, this runs even when the vanilla update throws, so the restore cannot be
        /// skipped.
        /// </summary>
        [HarmonyPatch(nameof(Ship.CustomFixedUpdate))]
        [HarmonyFinalizer]
        private static void AfterPhysics(Ship __instance, float fixedDeltaTime)
        {
            ShipState state = ShipState.Get(__instance);
            // Keyed on the flag rather than on Simulating, because ownership or the config can
            // change between prefix and finalizer.
            if (state.PhysicsScaled)
            {
                __instance.m_sailForceFactor = state.SavedSailForce;
                __instance.m_stearForce = state.SavedSteerForce;
                __instance.m_stearVelForceFactor = state.SavedSteerVelForce;
                __instance.m_backwardForce = state.SavedPaddleForce;
                state.PhysicsScaled = false;
            }

            // Off the owner or with the mod off, only the keel flag is cleared, and stress is
            // cleared only when the mod itself is off.
            if (!Simulating(__instance))
            {
                state.KeelStep = false;
                ClearStressIfSwitchedOff(__instance, state);
                return;
            }

            // Order matters here: the forces are back to vanilla values first, and windage reads
            // the restored m_backwardForce and m_stearForce and checks KeelHandling.Active.
            KeelHandling.Apply(__instance, state, fixedDeltaTime);
            float skill = state.HelmSkill(__instance);
            ApplyWindage(__instance, state, skill, fixedDeltaTime);
            UpdateStress(__instance, state, skill, fixedDeltaTime);
        }

        /// <summary>With the mod switched off, the owner clears the stress left on the hull so the shared value drops to zero.</summary>
        private static void ClearStressIfSwitchedOff(Ship ship, ShipState state)
        {
            if (ModConfig.Enabled.Value || state.Stress <= 0f) return;
            // Only the owner writes the ZDO, so other machines leave the shared value alone.
            if (ship.m_nview == null || !ship.m_nview.IsValid() || !ship.m_nview.IsOwner()) return;

            state.Stress = 0f;
            SyncStress(ship, state);
        }

        // === Handling speeds ======================================================

        [HarmonyPatch(nameof(Ship.ApplyControlls))]
        [HarmonyPrefix]
        private static void BeforeControls(Ship __instance)
        {
            // No ownership check: rudder input is applied wherever ApplyControlls runs, so the
            // local player's own skill is used, not HelmSkill.
            if (!ModConfig.Enabled.Value) return;

            float helm = SeamanshipSkill.LocalFactor();
            ShipState state = ShipState.Get(__instance);
            state.SavedRudderSpeed = __instance.m_rudderSpeed;
            state.RudderScaled = true;
            // For example, a rudder speed multiplier of 1.5 with SkillRudder 0.5 and skill 1 turns
            // the rudder 2.25 times as fast.
            __instance.m_rudderSpeed *= ModConfig.HandlingRudderSpeed.Value
                * (1f + ModConfig.SkillRudder.Value * helm);
        }

        [HarmonyPatch(nameof(Ship.ApplyControlls))]
        [HarmonyFinalizer]
        private static void AfterControls(Ship __instance)
        {
            ShipState state = ShipState.Get(__instance);
            // Only a value saved by the prefix is written back.
            if (!state.RudderScaled) return;

            __instance.m_rudderSpeed = state.SavedRudderSpeed;
            state.RudderScaled = false;
        }

        // === Upwind ===============================================================

        [HarmonyPatch(nameof(Ship.GetWindAngleFactor))]
        [HarmonyPostfix]
        private static void WindAngleFactor(Ship __instance, ref float __result)
        {
            // As a postfix, this reshapes vanilla's already computed factor and leaves it alone
            // when the feature is off.
            if (!ModConfig.Enabled.Value || !ModConfig.UpwindEnabled.Value
                || EnvMan.instance == null)
            {
                return;
            }

            float skill = ShipState.Get(__instance).HelmSkill(__instance);
            float angleOffWind = Mathf.Abs(WindSystem.SignedWindAngle(__instance.transform));
            // UpwindCurve returns no less than vanilla's own factor and no more than 1, unless
            // vanilla's is already higher.
            __result = UpwindCurve.Apply(
                __result, angleOffWind,
                UpwindFloor(skill), NoGoAngle(skill),
                ModConfig.NoGoFade.Value,
                ModConfig.CloseHauledBonus.Value, ModConfig.CloseHauledBand.Value);
        }

        /// <summary>
        /// While the sail luffs, the yards swing and slat, and vanilla trims
        /// the sail to a wind turned to the yard's angle. The real wind is
        /// put back in the finalizer.
        /// </summary>
        [HarmonyPatch(nameof(Ship.UpdateSail))]
        [HarmonyPrefix]
        private static void BeforeTrimSail(Ship __instance, out Vector4 __state)
        {
            // A NaN in x means the wind was not replaced, and the finalizer then leaves EnvMan's
            // wind alone.
            __state = new Vector4(float.NaN, 0f, 0f, 0f);

            ShipState state = ShipState.Get(__instance);
            // The old swing is removed and the target and luff are zeroed before any early return.
            // A ship that stops luffing then eases its yard back to rest rather than holding last
            // frame's values.
            UnapplyYardSwing(__instance, state);
            state.YardTarget = 0f;
            state.Luff = 0f;

            EnvMan env = EnvMan.instance;
            if (!ModConfig.Enabled.Value || !ModConfig.SailLuffing.Value
                || env == null || __instance.m_mastObject == null)
            {
                return;
            }
            // Luffing applies only with the sail set at Full or Half.
            if (__instance.m_speed != Ship.Speed.Full && __instance.m_speed != Ship.Speed.Half)
            {
                return;
            }

            Transform hull = __instance.transform;
            // Wind strength measured in the hull's plane; with almost none there is nothing to
            // luff against.
            float wind = Vector3.ProjectOnPlane(env.GetWindDir(), hull.up).magnitude;
            if (wind < 0.0001f) return;

            float noGo = VanillaNoGoDeg;
            float fade = VanillaNoGoFadeDeg;
            if (ModConfig.UpwindEnabled.Value)
            {
                // With the upwind feature on, luffing starts at the same skill-dependent no-go
                // angle the wind-angle factor uses.
                noGo = NoGoAngle(state.HelmSkill(__instance));
                fade = ModConfig.NoGoFade.Value;
            }

            float signedAngle = WindSystem.SignedWindAngle(hull);
            // Seeded by the ship, so every machine sees the same slatting.
            state.YardTarget =
                SailTrim.SlatTarget(signedAngle, noGo,
                    Mathf.Clamp01(WindSystem.Local.WGust), WindSystem.Now,
                    SlatSeed(__instance), ModConfig.YardSlatDeg.Value);
            // SailSound reads this value to raise the sail's volume.
            state.Luff = SailTrim.LuffAmount(signedAngle, noGo, fade);

            // The wind vanilla trims to, turned to the yard's angle.
            float yardRad = SailTrim.YardAngle(signedAngle, noGo, fade) * Mathf.Deg2Rad;
            // A local direction at the yard angle, where 0 is the bow. Negated and scaled below,
            // it becomes a wind of the real strength blowing toward the yard's angle from the
            // stern side, in world space.
            Vector3 sideways = new Vector3(Mathf.Sin(yardRad), 0f, Mathf.Cos(yardRad));
            Vector3 along = -hull.TransformDirection(sideways) * wind;

            // The whole vector is saved, and its w component is carried over unchanged into the
            // replacement.
            __state = env.m_wind;
            env.m_wind = new Vector4(along.x, along.y, along.z, __state.w);
        }

        /// <summary>Takes off the swing the last frame put on the mast, so the
        /// vanilla rotation starts from its own value.</summary>
        private static void UnapplyYardSwing(Ship ship, ShipState state)
        {
            // A rotation by the negative angle about the same local up axis cancels the offset
            // multiplied on last frame.
            if (state.YardApplied != 0f && ship.m_mastObject != null)
            {
                ship.m_mastObject.transform.localRotation *=
                    Quaternion.AngleAxis(-state.YardApplied, Vector3.up);
            }
            state.YardApplied = 0f;
        }

        [HarmonyPatch(nameof(Ship.UpdateSail))]
        [HarmonyFinalizer]
        private static void AfterTrimSail(Ship __instance, Vector4 __state, float dt)
        {
            ShipState state = ShipState.Get(__instance);
            // The real wind goes back only when the prefix replaced it.
            if (!float.IsNaN(__state.x) && EnvMan.instance != null)
            {
                EnvMan.instance.m_wind = __state;
            }
            // Applied after vanilla has set the mast's rotation, so the offset rides on top of
            // vanilla's own.
            ApplyYardSwing(__instance, state, dt);
        }

        private static void ApplyYardSwing(Ship ship, ShipState state, float dt)
        {
            if (ship.m_mastObject == null) return;

            // The spring moves toward the target each frame. Once the target is zero and the
            // spring has settled, its state is reset and no offset is added, leaving YardApplied
            // at the zero set in the prefix.
            state.Yard.Step(state.YardTarget, dt);
            if (state.YardTarget == 0f && state.Yard.AtRest)
            {
                state.Yard = default;
                return;
            }

            // The offset is applied on the mast's local up axis.
            ship.m_mastObject.transform.localRotation *=
                Quaternion.AngleAxis(state.Yard.Offset, Vector3.up);
            // Held so the next frame can take exactly this offset off again.
            state.YardApplied = state.Yard.Offset;
        }

        /// <summary>Stable across machines where the ship has a ZDO.</summary>
        private static int SlatSeed(Ship ship)
        {
            // GetInstanceID only holds within one process, so without a ZDO the slatting may
            // differ between machines.
            ZDO zdo = ship.m_nview != null ? ship.m_nview.GetZDO() : null;
            return zdo == null ? ship.GetInstanceID() : zdo.m_uid.GetHashCode();
        }

        // === Helm skill curves ====================================================

        /// <summary>
        /// The floor on the wind-angle factor, eased from the base value
        /// toward the skilled one by helm skill.
        /// </summary>
        public static float UpwindFloor(float skill)
            => Mathf.Lerp(ModConfig.UpwindFloor.Value, ModConfig.SkillUpwindFloor.Value, skill);

        /// <summary>
        /// Mathf.Lerp clamps skill to 0..1: skill 0 gives the base no-go angle, skill 1 the skilled
        /// one.
        /// </summary>
        public static float NoGoAngle(float skill)
            => Mathf.Lerp(ModConfig.NoGoAngle.Value, ModConfig.SkillNoGoAngle.Value, skill);

        // === Windage ==============================================================

        private static void ApplyWindage(Ship ship, ShipState state, float skill, float dt)
        {
            // Called from AfterPhysics, after the vanilla forces are restored.
            if (!ModConfig.WindageEnabled.Value || EnvMan.instance == null) return;

            // The vanilla short-circuit: an abandoned hull feels no wind.
            if (!ship.HaveControllingPlayer()) return;

            Rigidbody body = ship.m_body;
            if (body == null || !Afloat(ship, body)) return;

            Transform hull = ship.transform;
            Vector3 windDir = EnvMan.instance.GetWindDir();
            Vector3 right = hull.right;
            // The share of the wind crossing the hull: near ±1 with the wind abeam, near 0 with it
            // along the keel.
            float crossing = Vector3.Dot(windDir, right);

            // Gustier wind pushes harder, within bounds.
            float gust = Mathf.Clamp(state.Wind.WGust / 0.35f, 0.25f, 1.7f);
            gust *= Mathf.Lerp(1f, ModConfig.SkillWindage.Value, skill);
            // Vanilla sail states scale it.
            gust *= Windage.SailFactor(ship.m_speed == Ship.Speed.Full,
                    ship.m_speed == Ship.Speed.Half,
                    ModConfig.WindageHalfSail.Value, ModConfig.WindageBarePoles.Value);

            // Scaling by mass and dt makes the impulse a velocity change per second that is the
            // same for light and heavy hulls.
            Vector3 perpendicular = right * (crossing * gust * body.mass * dt);
            // m_backwardForce is vanilla's restored value here, so the configured leeway ratio
            // applies to the unscaled paddle force.
            Vector3 leeward = perpendicular * (
                ModConfig.WindageLeeway.Value * ship.m_backwardForce);
            if (KeelHandling.Active)
            {
                // While the keel handles her, the push acts at its centre of effort.
                body.AddForceAtPosition(leeward,
                    KeelHandling.CentreOfEffort(ship, state, body.worldCenterOfMass), ForceMode.Impulse);
            }
            else
            {
                // Applied at the centre of mass, this push adds no turn; the separate fall-off
                // below supplies the turn.
                body.AddForceAtPosition(leeward, body.worldCenterOfMass, ForceMode.Impulse);
                ApplyBowFallOff(ship, hull, perpendicular);
            }

            HeadWindBrake(ship, body, hull, gust, skill, dt);
        }

        /// <summary>Equal and opposite pushes at either end of the steering
        /// lever: a turn without sideways push, so the hull falls off the
        /// wind.</summary>
        private static void ApplyBowFallOff(Ship ship, Transform hull, Vector3 leeward)
        {
            Rigidbody body = ship.m_body;
            // Half the strength at each end, so the two opposite pushes add up to a pure turn with
            // no net force.
            Vector3 twist = leeward * (0.5f * ModConfig.WindageBowFallOff.Value * ship.m_stearForce);
            Vector3 ends = hull.forward * ship.m_stearForceOffset;
            // The two pushes act m_stearForceOffset ahead of and behind the hull's position, along
            // its forward axis.
            body.AddForceAtPosition(twist, hull.position - ends, ForceMode.Impulse);
            body.AddForceAtPosition(-twist, hull.position + ends, ForceMode.Impulse);
        }

        private static void HeadWindBrake(
            Ship ship, Rigidbody body, Transform hull, float strength, float skill, float dt)
        {
            // Depth is zero outside the head-wind region, so the brake only works when she points
            // into the wind.
            float depth = Windage.HeadDepth(
                WindSystem.SignedWindAngle(hull), NoGoAngle(skill), ModConfig.NoGoFade.Value);
            if (depth <= 0f) return;

            Vector3 ahead = hull.forward;
            float brake = ModConfig.WindageHeadWind.Value * ship.m_backwardForce
                * strength * depth;
            // The loss depends on her forward speed and, as a VelocityChange below, ignores mass.
            float loss = Windage.HeadWindBrake(
                Vector3.Dot(body.linearVelocity, ahead), brake, dt,
                ModConfig.WindageHeadWindMinSpeed.Value);
            if (loss > 0f)
            {
                body.AddForce(-ahead * loss, ForceMode.VelocityChange);
            }
        }

        // === Stress ===============================================================

        /// <summary>
        /// Out of the water, past vanilla's disable level plus a metre, the
        /// wind does not push her.
        /// </summary>
        private static bool Afloat(Ship ship, Rigidbody body)
        {
            // With no ZoneSystem, a sea level of 30 is assumed.
            float sea = ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
            // The height of the centre of mass above the water, less the ship's own offset, is
            // compared with vanilla's disable level plus one metre.
            return body.worldCenterOfMass.y - sea - ship.m_waterLevelOffset
                <= ship.m_disableLevel + 1f;
        }

        private static void UpdateStress(Ship ship, ShipState state, float skill, float dt)
        {
            // With stress switched off, any remaining value is zeroed and sent once, then nothing
            // more is done.
            if (!ModConfig.StressEnabled.Value)
            {
                if (state.Stress > 0f)
                {
                    state.Stress = 0f;
                    SyncStress(ship, state);
                }
                return;
            }

            bool full = ship.m_speed == Ship.Speed.Full;
            bool half = ship.m_speed == Ship.Speed.Half;
            float crossing = Mathf.Abs(WindSystem.SignedWindAngle(ship.transform));

            // The gust's level, but never below the probe's steady level.
            WindLevel level = WindLevels.Bucket(state.Wind.WGust);
            // WindLevel compares as an enum, so the larger of the two levels wins.
            if (level < state.Wind.Level) level = state.Wind.Level;
            // Skill 0 leaves the rate as it is; skill 1 scales it by SkillStress.
            float changing = Mathf.Lerp(1f, ModConfig.SkillStress.Value, skill);

            float rate = StressModel.Rate(
                level, full, half, crossing, changing, ModConfig.StressParams());
            // Clamped to 0..1. For example, a rate of 0.05 per second over a 0.02 s step adds
            // 0.001.
            state.Stress = Mathf.Clamp01(state.Stress + rate * dt);

            // A warning sound plays while the stress builds, more often near danger.
            if (state.Stress >= ModConfig.StressWarnAt.Value && rate > 0f)
            {
                // The timer is zero when stress first crosses the warning level, so the first
                // warning plays at once. Later warnings come every 4 s, or every 1.5 s at the
                // danger level.
                state.WarnTimer -= dt;
                if (state.WarnTimer <= 0f)
                {
                    state.WarnTimer = state.Stress >= ModConfig.StressDangerAt.Value ? 1.5f : 4f;
                    PlayEffect(ModConfig.StressWarnSound.Value, ship);
                }
            }
            else
            {
                state.WarnTimer = 0f;
            }

            // Past the limit the hull takes a hit at each damage interval.
            if (state.Stress >= 1f)
            {
                // The first hit comes at most one second after stress reaches 1, then one every
                // configured interval, but no more often than every half second.
                state.DamageTimer -= dt;
                if (state.DamageTimer <= 0f)
                {
                    state.DamageTimer = Mathf.Max(0.5f, ModConfig.StressDamageInterval.Value);
                    DamageHull(ship, state);
                }
            }
            else
            {
                // Below the limit, the timer is held at the interval, capped at 1 s, ready for the
                // next time the limit is reached.
                state.DamageTimer = Mathf.Min(1f, ModConfig.StressDamageInterval.Value);
            }
            SyncStress(ship, state);
        }

        /// <summary>One hit to the hull, never taking it below the configured floor.</summary>
        private static void DamageHull(Ship ship, ShipState state)
        {
            WearNTear hull = state.Hull;
            if (hull == null) return;

            ZDO zdo = ship.m_nview.GetZDO();
            float maxHealth = hull.m_health;
            // Current health lives in the ZDO and defaults to the WearNTear's full health.
            float health = zdo.GetFloat(ZDOVars.s_health, maxHealth);
            float floor = maxHealth * ModConfig.StressMinHullPercent.Value / 100f;
            // For example, with 1000 health, a 25% floor and 5% hits, a hull at 270 takes only 20,
            // and one at 250 takes none.
            float damage = Mathf.Min(maxHealth * ModConfig.StressDamagePercent.Value / 100f, health - floor);
            if (damage <= 0f) return;

            HitData hit = new HitData();
            hit.m_damage.m_damage = damage;
            hit.m_point = ship.m_mastObject != null
                ? ship.m_mastObject.transform.position : ship.transform.position;
            hit.m_dir = Vector3.down;
            hull.Damage(hit);
            Diagnostics.Note("overpressing damaged the hull");

            state.DamageCount++;
            // Written to the ZDO so ReadDamageCount gives the same count on every machine.
            zdo.Set(ShipState.DamageCountKey, state.DamageCount, false);
            PlayEffect(ModConfig.StressDamageSound.Value, ship);
        }

        /// <summary>Small changes wait; the drop to zero is always sent.</summary>
        private static void SyncStress(Ship ship, ShipState state)
        {
            // A change of less than 0.02 is held back. SyncedStress starts at -1, so the first
            // call always writes.
            if (Mathf.Abs(state.Stress - state.SyncedStress) < 0.02f
                && !(state.Stress <= 0f && state.SyncedStress > 0f))
            {
                return;
            }

            state.SyncedStress = state.Stress;
            ship.m_nview.GetZDO().Set(ShipState.StressKey, state.Stress);
        }

        // === The effects ==========================================================

        private static void PlayEffect(string prefabName, Ship ship)
        {
            // No effect is played with no prefab name set or no ZNetScene.
            if (string.IsNullOrEmpty(prefabName) || ZNetScene.instance == null) return;

            try
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
                if (prefab == null)
                {
                    // HashSet.Add returns false for a name already seen, so each missing prefab is
                    // warned about once.
                    if (s_missingEffects.Add(prefabName))
                    {
                        Plugin.Log.LogWarning("Sound \"" + prefabName
                            + "\" does not exist in this game version; nothing will play.");
                    }
                    return;
                }

                Diagnostics.Note("played " + prefabName);
                Vector3 point = ship.m_mastObject != null
                    ? ship.m_mastObject.transform.position : ship.transform.position;
                // The effect prefab is spawned at the mast, or at the hull without one.
                UnityEngine.Object.Instantiate(prefab, point, Quaternion.identity);
            }
            catch (Exception e)
            {
                // Purely cosmetic: a sound that fails to play must not stop
                // the handling.
                Plugin.Log.LogDebug("Could not play " + prefabName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Names of effect prefabs already reported as missing.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> s_missingEffects
            = new System.Collections.Generic.HashSet<string>();
    }
}
