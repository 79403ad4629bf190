using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using Seamanship.Core;
using UnityEngine;

namespace Seamanship.Ships
{
    /// <summary>
    /// Keel handling. While enabled, the mod takes the steering and astern forces away
    /// from vanilla, applies steering scaled by rudder authority, adds paddle thrust
    /// that depends on hull length and crew, and lets a keel resist sideways slip.
    /// </summary>
    internal static class KeelHandling
    {
        /// <summary>Whether the keel model is in charge of this hull.</summary>
        public static bool Active { get { return ModConfig.HandlingKeel.Value; } }

        /// <summary>Called before the vanilla FixedUpdate, while the hull is still ours.</summary>
        public static void TakeOver(Ship ship, ShipState state)
        {
            // Marks that vanilla's forces were taken away this step. Apply only acts after a
            // matching TakeOver, and it clears the mark.
            state.KeelStep = Active;
            if (!state.KeelStep) return;

            // The steering factors are kept before zeroing, because the mod's own steering is
            // built from them. ShipPatches.AfterPhysics puts all three back after the step.
            state.KeelSteer = ship.m_stearForce;
            state.KeelSteerVel = ship.m_stearVelForceFactor;
            ship.m_stearForce = 0f;
            ship.m_stearVelForceFactor = 0f;
            ship.m_backwardForce = 0f;
        }

        /// <summary>Called after vanilla has added its share of this turn's forces.</summary>
        public static void Apply(Ship ship, ShipState state, float dt)
        {
            if (!state.KeelStep) return;
            state.KeelStep = false;

            Rigidbody rb = ship.m_body;
            if (rb == null || ship.m_floatCollider == null) return;

            Measure(ship, state);

            Transform t = ship.transform;
            Vector3 com = rb.worldCenterOfMass;

            float depth = DepthFactor(ship, state, com);
            // Out of the water, the hull gets none of the mod's steering, thrust or keel force
            // this step.
            if (depth <= 0f) return;

            HullParams p = ModConfig.HullParams();
            Vector3 fwd = t.forward, right = t.right;
            float surge = Vector3.Dot(rb.linearVelocity, fwd);
            float rudder = ship.m_rudderValue;
            Ship.Speed gear = ship.m_speed;
            bool paddling = gear == Ship.Speed.Slow || gear == Ship.Speed.Back;
            bool backing = gear == Ship.Speed.Back;

            // The paddle force setting; the speeds follow its square root.
            float paddleScale = Mathf.Sqrt(Mathf.Max(0.01f, ModConfig.HandlingPaddleForce.Value));

            float soloSpeed = Hull.SoloSpeed(state.Length, state.Raft, p) * paddleScale;

            float paddledSpeed = 0f;
            if (paddling)
            {
                state.Crew = Rowing.Crew(ship, state);
                // Astern, the target speed turns negative and is scaled by AsternShare.
                paddledSpeed = Hull.PaddleSpeed(state.Length, state.Raft, state.Crew, p) * paddleScale
                               * (backing ? -p.AsternShare : 1f);
            }

            // Vanilla's steering force, only while paddling and scaled by rudder authority.
            float paddleYaw = paddling
                ? state.KeelSteer * (backing ? -1f : 1f) * Hull.SteerAuthority(surge, paddledSpeed, soloSpeed, p)
                : 0f;

            // The rudder's sign is reversed here. The second term grows with forward speed and
            // applies under sail as well.
            float yaw = (paddleYaw + surge * state.KeelSteerVel) * -rudder;

            if (yaw != 0f)
            {
                // Scaling by mass and dt makes yaw behave as an acceleration, whatever the hull
                // weighs.
                Vector3 push = right * (yaw * rb.mass * dt);
                Vector3 pivot = t.position + fwd * ship.m_stearForceOffset;
                // The turning torque comes from the push acting at the steering pivot. Only a
                // SteerSideShare of the push also moves the hull sideways.
                rb.AddTorque(Vector3.Cross(pivot - com, push), ForceMode.Impulse);
                rb.AddForce(push * p.SteerSideShare, ForceMode.Impulse);
            }

            if (paddling)
            {
                // Water drag on forward speed, charged against the paddle thrust.
                float drag = surge * surge * ship.m_dampingForward * depth / dt;
                float thrust = Hull.PaddleAccel(surge, paddledSpeed, Hull.PowerSeconds(state.Length, p), drag, p)
                               * Hull.ThrustShare(rudder, p);
                // VelocityChange ignores mass, so the thrust is applied as an acceleration.
                if (thrust != 0f) rb.AddForce(fwd * (thrust * dt), ForceMode.VelocityChange);
            }

            // The horizontal sideways direction. It vanishes when the hull lies on its side.
            Vector3 sidewaysHere = Vector3.ProjectOnPlane(right, Vector3.up);
            if (sidewaysHere.sqrMagnitude < 0.0001f) return;
            sidewaysHere.Normalize();

            // The keel point lies KeelAft times the hull length behind the centre of mass.
            Vector3 keel = com - fwd * (p.KeelAft * state.Length);
            float slip = Vector3.Dot(rb.GetPointVelocity(keel), sidewaysHere);
            // Grip reaches full strength once the depth factor is 0.5 or more.
            float share = Hull.KeelShare(Hull.KeelGrip(surge, state.Length, p), dt) * Mathf.Clamp01(depth * 2f);
            float response = PointResponse(rb, keel - com, sidewaysHere);
            if (response > 0f)
            {
                // An impulse of -slip / response cancels all the sideways velocity at the keel
                // point, so this cancels only the fraction given by share.
                rb.AddForceAtPosition(sidewaysHere * (-slip * share / response), keel, ForceMode.Impulse);
            }
        }

        /// <summary>
        /// Where the wind's force acts on the hull: a share of the length ahead of the
        /// centre of mass, or at the mast while the sail is set.
        /// </summary>
        public static Vector3 CentreOfEffort(Ship ship, ShipState state, Vector3 com)
        {
            Measure(ship, state);
            Vector3 fwd = ship.transform.forward;

            float ahead = ModConfig.HullParams().HullWindageAhead * state.Length;

            // Under sail the force acts at the mast.
            if ((ship.m_speed == Ship.Speed.Full || ship.m_speed == Ship.Speed.Half)
                && ship.m_mastObject != null)
            {
                // The signed distance along the forward axis from the centre of mass to the mast,
                // negative if the mast stands aft of it.
                ahead = Vector3.Dot(ship.m_mastObject.transform.position - com, fwd);
            }

            return com + fwd * ahead;
        }

        private static readonly HashSet<string> s_logged = new HashSet<string>();

        private static void Measure(Ship ship, ShipState state)
        {
            // Measured once per hull state. A positive length marks it as already done.
            if (state.Length > 0f) return;

            Transform collider = ship.m_floatCollider.transform;
            // The float collider's length in world units, never below 2 m.
            state.Length = Mathf.Max(2f, ship.m_floatCollider.size.z *
                                         Mathf.Abs(collider.lossyScale.z));
            state.Raft = ship.name.StartsWith("Raft");

            // Log each hull's figures once per prefab.
            string prefab = ship.name.Replace("(Clone)", "");
            if (!s_logged.Add(prefab)) return;

            Rigidbody rb = ship.m_body;
            HullParams p = ModConfig.HullParams();
            Plugin.Log.LogInfo(string.Format(CultureInfo.InvariantCulture,
                "Hull {0}: {1:0.0} m, {2:0} kg, inertia {3}, {4} paddling hands, {5:0.0} kt single-handed, {6:0.0} kt full crew.",
                prefab, state.Length, rb.mass, rb.inertiaTensor,
                Hull.Seats(state.Length, p),
                Hull.PaddleSpeed(state.Length, state.Raft, 1, p) * Hull.KnotsPerMetrePerSecond,
                Hull.PaddleSpeed(state.Length, state.Raft, 99, p) * Hull.KnotsPerMetrePerSecond));
        }

        private static float DepthFactor(Ship ship, ShipState state, Vector3 com)
        {
            float water = Floating.GetWaterLevel(com, ref state.Water);
            float depth = com.y - water - ship.m_waterLevelOffset;

            // Above the disable level, no forces are applied.
            if (depth > ship.m_disableLevel) return 0f;
            // Depth over the force distance, clamped to 0..1. For example, 0.5 m with a force
            // distance of 1 gives 0.5. The floor of 0.01 avoids dividing by zero.
            return Mathf.Clamp01(Mathf.Abs(depth) / Mathf.Max(0.01f, ship.m_forceDistance));
        }

        /// <summary>1/mass + (I^-1 (r x n)) . (r x n): what a unit impulse at this point returns.</summary>
        private static float PointResponse(Rigidbody body, Vector3 arm, Vector3 dir)
        {
            Quaternion pr = body.rotation * body.inertiaTensorRotation;
            // Move into the principal inertia frame and divide by the diagonal, skipping any zero
            // axis, then rotate back.
            Vector3 c = Quaternion.Inverse(pr) * Vector3.Cross(arm, dir);
            Vector3 t = body.inertiaTensor;
            c.x = t.x > 1E-06f ? c.x / t.x : 0f;
            c.y = t.y > 1E-06f ? c.y / t.y : 0f;
            c.z = t.z > 1E-06f ? c.z / t.z : 0f;
            Vector3 cross = pr * c;
            return 1f / body.mass + Vector3.Dot(Vector3.Cross(cross, arm), dir);
        }
    }

    /// <summary>
    /// A postfix that runs for every player, though only the local player publishes a flag.
    /// </summary>
    [HarmonyPatch(typeof(Player), "UpdateStations")]
    internal static class Rowing
    {
        /// <summary>Animator 'crafting' value played while paddling.</summary>
        private const int StrokeAnimation = 3;
        private const string CraftingParameter = "crafting";

        /// <summary>How long the player must have stood still before the flag goes up.</summary>
        private const float SettleSeconds = 0.6f;

        private const float CrewRecountSeconds = 0.5f;

        private static float s_still;
        private static bool s_published;
        private static bool s_animating;

        /// <summary>
        /// Hands on the paddles right now. Read only from synced flags, so every client
        /// computes the same number and there is nothing to send.
        /// </summary>
        public static int Crew(Ship ship, ShipState state)
        {
            // The crew is recounted at most every 0.5 s. In between, the cached count is returned.
            if (Time.time < state.NextCrewCount) return state.Crew;

            state.NextCrewCount = Time.time + CrewRecountSeconds;
            // The count starts at one for the helm, and each player with a published paddling flag
            // adds a hand.
            int hands = 1;

            if (ModConfig.HandlingCrew.Value)
            {
                foreach (Player player in ship.m_players)
                {
                    if (player == null || player.m_nview == null || !player.m_nview.IsValid()) continue;
                    if (player.m_nview.GetZDO().GetInt(PaddlingKey, 0) == 1) hands++;
                }
            }

            return state.Crew = hands;
        }

        [HarmonyPostfix]
        private static void After(Player __instance, float dt)
        {
            if (__instance != Player.m_localPlayer) return;
            if (__instance.m_nview == null || !__instance.m_nview.IsValid()) return;

            Ship ship = Ship.GetLocalShip();
            bool able = CanPaddle(__instance, ship);

            // Any frame that rules out paddling resets the timer, so a player needs 0.6 s in a row
            // to qualify.
            s_still = able ? s_still + dt : 0f;
            bool want = able && s_still >= SettleSeconds;

            // The synced flag is written only when it changes.
            if (want != s_published)
            {
                s_published = want;
                __instance.m_nview.GetZDO().Set(PaddlingKey, want ? 1 : 0);
            }

            // Play the stroke while paddling away from any station, and clear it afterwards.
            if (want && __instance.m_currentStation == null)
            {
                __instance.m_zanim.SetInt(CraftingParameter, StrokeAnimation);
                s_animating = true;
            }
            else if (s_animating)
            {
                s_animating = false;
                // At a station the animation value is left alone, so the station's own value
                // stands.
                if (__instance.m_currentStation == null) __instance.m_zanim.SetInt(CraftingParameter, 0);
            }
        }

        private static bool CanPaddle(Player player, Ship ship)
        {
            if (!ModConfig.Enabled.Value || !KeelHandling.Active || !ModConfig.HandlingCrew.Value) return false;
            if (ship == null || !ship.IsPlayerInBoat(player) || !ship.HaveControllingPlayer()) return false;

            Ship.Speed gear = ship.GetSpeedSetting();
            if (gear != Ship.Speed.Slow && gear != Ship.Speed.Back) return false;

            // Anything else the player is busy with rules out paddling.
            if (player.IsDead() || player.IsAttached() || player.InAttack() || player.IsBlocking()
                || player.InEmote() || player.IsDrawingBow() || player.InPlaceMode()
                || player.IsTeleporting() || player.m_currentStation != null) return false;

            if (!player.IsOnGround() || player.InLiquidSwimDepth()) return false;

            // Counts as standing still while the move input is under 0.1 in length.
            return player.m_moveDir.sqrMagnitude < 0.01f;
        }

        /// <summary>
        /// Stable across processes, unlike <c>string.GetHashCode</c>, so every client
        /// reads the same key.
        /// </summary>
        public static readonly int PaddlingKey = StringExtensionMethods.GetStableHashCode("Seamanship_Paddling");
    }
}
