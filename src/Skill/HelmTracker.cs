using Seamanship.Core;
using Seamanship.Ships;
using UnityEngine;

namespace Seamanship.Skill
{
    /// <summary>
    /// Earns the Seamanship skill. Decided locally from state the client already has,
    /// so nothing is sent per frame; what does cross the wire is one packet every
    /// <see cref="SkillSendInterval"/> seconds, only while the hull is owned by someone
    /// else, and it repeats harmlessly.
    /// </summary>
    public static class HelmTracker
    {
        private static Ship s_ship;
        private static float s_grace;
        private static float s_sendTimer;
        /// <summary>
        /// The owner that last received our factor. When the owner changes, SendSkill sends again
        /// before the throttle runs out.
        /// </summary>
        private static long s_sentToOwner;
        private static float s_pendingXp;
        private static float s_flushTimer;

        private const float SkillSendInterval = 10f;
        private const float CloseHauledBand = 15f;

        public static void Update(float dt)
        {
            Player player = Player.m_localPlayer;
            Ship ship = player != null ? player.GetControlledShip() : null;

            // Experience collected without a player is dropped, so it is never credited later.
            if (player == null)
                s_pendingXp = 0f;

            // A new hull, or none, restarts the grace period, the send throttle, the squall watch
            // and tack detection.
            if (ship != s_ship)
            {
                s_ship = ship;
                s_grace = ModConfig.XpGraceSeconds.Value;
                s_sendTimer = 0f;
                s_riding = false;
                s_tack.Reset();
            }

            if (ship == null || !ModConfig.Enabled.Value || !ModConfig.SkillEnabled.Value) return;

            // Runs before the grace check, so the hull's owner has our factor even during the
            // grace period.
            SendSkill(ship, dt);

            // Teleporting restarts the grace period.
            if (player.IsTeleporting())
            {
                s_grace = ModConfig.XpGraceSeconds.Value;
                s_tack.Reset();
            }
            s_grace -= dt;
            bool earning = s_grace <= 0f;

            bool sailSet = ship.IsSailUp();
            float speed = ship.GetSpeed();
            // A tack needs only the grace period to have ended. Steady experience also needs the
            // sail set and the minimum speed.
            bool earningUnderSail = earning && sailSet && speed >= ModConfig.XpMinSpeed.Value;
            float awa = Wind.WindSystem.SignedWindAngle(ship.transform);
            float angle = Mathf.Abs(awa);
            WindLevel level = Wind.WindSystem.Local.Level;

            if (s_tack.Update(Time.time, awa, speed, ModConfig.XpMinSpeed.Value, sailSet) && earning)
            {
                s_pendingXp += ModConfig.XpTack.Value;
            }

            if (earningUnderSail)
            {
                // Steady experience by wind strength.
                float[] perSecond = ModConfig.XpPerSecondByLevel();
                // Wind levels are counted from 1, so level 1 reads entry 0. The table needs one
                // entry per level.
                s_pendingXp += perSecond[(int)level - 1] * dt;

                // Extra for sailing close-hauled, just outside the no-go angle.
                float noGo = ShipPatches.NoGoAngle(SeamanshipSkill.LocalFactor());
                // A band 15 degrees wide, so a no-go angle of 45 pays between 45 and 60 degrees.
                if (angle >= noGo && angle <= noGo + CloseHauledBand)
                    s_pendingXp += ModConfig.XpCloseHauledPerSecond.Value * dt;
            }

            UpdateRideOut(ship, earningUnderSail);

            // Flush once a second rather than raising the skill every frame.
            s_flushTimer -= dt;
            if (s_flushTimer <= 0f)
            {
                s_flushTimer = 1f;
                if (s_pendingXp > 0f)
                {
                    // The multiplier is applied once per flush to the whole batch.
                    player.RaiseSkill(SeamanshipSkill.Type, s_pendingXp * ModConfig.XpMultiplier.Value);
                    s_pendingXp = 0f;
                }
            }
        }

        /// <summary>State of the current squall: sail setting held throughout, load taken, no damage.</summary>
        private static bool s_riding, s_rideValid, s_rideLoaded;
        private static int s_rideDamage;

        private static void UpdateRideOut(Ship ship, bool earning)
        {
            bool squalling = Wind.WindSystem.Local.Gust.Active || Wind.WindSystem.ShiftEventActive;
            bool fullSail = ship.GetSpeedSetting() == Ship.Speed.Full;
            // A change in the damage count means the hull was hurt during the squall.
            int damage = ShipState.ReadDamageCount(ship);

            if (squalling)
            {
                if (!s_riding)
                {
                    s_riding = true;
                    // A squall counts only if it starts under full sail and while earning. Any
                    // later change of setting or new damage voids it.
                    s_rideValid = fullSail && earning;
                    s_rideLoaded = false;
                    s_rideDamage = damage;
                }
                else if (!fullSail || damage != s_rideDamage)
                    s_rideValid = false;

                // The hull has to take real load, stress above 0.05 at some moment, for riding out
                // the squall to count.
                if (ShipState.ReadStress(ship) > 0.05f) s_rideLoaded = true;
            }
            else if (s_riding)
            {
                s_riding = false;
                // Paid when the squall ends, and only if the grace period is over by then.
                if (s_rideValid && s_rideLoaded && s_grace <= 0f)
                    s_pendingXp += ModConfig.XpRideOut.Value;
            }
        }

        /// <summary>
        /// Sends the local skill factor to the hull's owner by RPC. Throttled, and sent
        /// again at once when ownership changes; nothing is sent while we own the hull.
        /// </summary>
        private static void SendSkill(Ship ship, float dt)
        {
            ZNetView nview = ship.m_nview;
            if (nview == null || !nview.IsValid()) return;

            long owner = nview.GetZDO().GetOwner();
            s_sendTimer -= dt;
            // Waits out the throttle unless the owner has changed since the last send.
            if (s_sendTimer > 0f && owner == s_sentToOwner) return;

            s_sendTimer = SkillSendInterval;
            s_sentToOwner = owner;

            // The timer and owner are recorded even while we own the hull, so a later change of
            // owner triggers one send at once.
            if (nview.IsOwner()) return;
            nview.InvokeRPC(ShipState.HelmSkillRpc, SeamanshipSkill.LocalFactor());
        }

        private static readonly TackDetector s_tack = new TackDetector();
    }
}
