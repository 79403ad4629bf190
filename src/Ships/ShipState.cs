using System.Runtime.CompilerServices;
using Seamanship.Core;
using Seamanship.Skill;
using Seamanship.Wind;
using UnityEngine;

namespace Seamanship.Ships
{
    /// <summary>
    /// Per-ship runtime state, kept in a weak side table so the ship prefab
    /// is not modified.
    /// </summary>
    public sealed class ShipState
    {
        /// <summary>The helm's skill, sent to the ship's owner so the handling,
        /// which runs there, can use it.</summary>
        public const string HelmSkillRpc = "Seamanship_HelmSkill";

        /// <summary>Seconds a received helm skill stays valid.</summary>
        private const float RemoteSkillLifetime = 30f;

        /// <summary>
        /// Stable hashes, so every machine uses the same ZDO keys.
        /// </summary>
        public static readonly int StressKey = StringExtensionMethods.GetStableHashCode("Seamanship_Stress");
        public static readonly int DamageCountKey =
            StringExtensionMethods.GetStableHashCode("Seamanship_StressHits");

        /// <summary>
        /// The entry lives only as long as the ship. Get creates it on first use.
        /// </summary>
        private static readonly ConditionalWeakTable<Ship, ShipState> s_states
            = new ConditionalWeakTable<Ship, ShipState>();

        public static ShipState Get(Ship ship)
        {
            return s_states.GetValue(ship, s => new ShipState
            {
                // Ship carries no health of its own: the hull's health lives in
                // WearNTear, so that is where damage has to be dealt.
                Hull = s.GetComponent<WearNTear>(),
            });
        }

        public WearNTear Hull;

        /// <summary>The smoothed wind this hull computes against and her
        /// strain builds on.</summary>
        public readonly WindProbe Wind = new WindProbe();

        /// <summary>0..1; strain on the hull from a sail beaten harder than fits.</summary>
        public float Stress;

        /// <summary>The last value written to the ZDO, to avoid syncing every frame.</summary>
        public float SyncedStress = -1f;

        /// <summary>Seconds until the next hit, while past the failure point.</summary>
        public float DamageTimer;

        /// <summary>Seconds until the warning sound may play again.</summary>
        public float WarnTimer;

        /// <summary>Hits the hull has taken from stress.</summary>
        public int DamageCount;

        /// <summary>
        /// Starts at one crew member.
        /// </summary>
        public int Crew = 1;

        /// <summary>Hull length in metres; -1 until measured.</summary>
        public float Length = -1f;

        // Vanilla values, saved while the mod scales them for one update and
        // restored after it.
        public float SavedSailForce;
        public float SavedSteerForce;
        public float SavedSteerVelForce;
        public float SavedPaddleForce;
        public float SavedRudderSpeed;
        public bool PhysicsScaled;
        public bool RudderScaled;

        // The yard swing: its target, its spring and the offset applied this
        // frame, kept for the exact undo.
        public float YardTarget;
        public YardSwing Yard;
        public float YardApplied;

        /// <summary>0..1; how far the sail is luffing inside the no-go angle.</summary>
        public float Luff;

        public bool KeelStep;
        public float KeelSteer;
        public float KeelSteerVel;
        public WaterVolume Water;
        public bool Raft;
        public float NextCrewCount;

        private float m_remoteSkill;
        /// <summary>
        /// Negative infinity keeps a remote skill stale until one is received.
        /// </summary>
        private float m_remoteSkillTime = float.NegativeInfinity;

        public void ReceiveHelmSkill(float skill)
        {
            // Clamped, so a bad value from the network stays in 0..1.
            m_remoteSkill = Mathf.Clamp01(skill);
            m_remoteSkillTime = Time.time;
        }

        /// <summary>The local helm's own skill, or the last one a remote helm
        /// sent while it is fresh; zero without a helm.</summary>
        public float HelmSkill(Ship ship)
        {
            if (!ModConfig.SkillEnabled.Value) return 0f;
            // The local helm's own skill wins. A remote value counts only while someone controls
            // her.
            if (IsLocalHelm(ship)) return SeamanshipSkill.LocalFactor();
            if (!ship.HaveControllingPlayer()) return 0f;
            // A remote skill older than 30 s counts as no skill.
            if (Time.time - m_remoteSkillTime > RemoteSkillLifetime) return 0f;
            return m_remoteSkill;
        }

        public static bool IsLocalHelm(Ship ship)
        {
            Player player = Player.m_localPlayer;
            return player != null && player.GetControlledShip() == ship;
        }

        public static float ReadStress(Ship ship)
        {
            ZNetView view = ship.m_nview;
            if (view == null || !view.IsValid()) return 0f;
            // Non-owners read the synced ZDO value. The owner reads her live value, including
            // changes not yet sent.
            if (!view.IsOwner()) return view.GetZDO().GetFloat(StressKey, 0f);
            return Get(ship).Stress;
        }

        public static int ReadDamageCount(Ship ship)
        {
            ZNetView view = ship.m_nview;
            if (view == null || !view.IsValid()) return 0;
            return view.GetZDO().GetInt(DamageCountKey, 0);
        }
    }
}
