// Stands in for Valheim's Player (the states the plug-in checks, the helm, stations, skills),
// Skills with its SkillType and skill definitions, and ZSyncAnimation, the animator wrapper.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A player. States the game would work out from animation and physics are plain fields here.</summary>
public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();

    public ZNetView m_nview;
    public ZSyncAnimation m_zanim = new ZSyncAnimation();
    public Skills m_skills = new Skills();
    /// <summary>Movement input this frame; zero when standing still.</summary>
    public Vector3 m_moveDir;
    public CraftingStation m_currentStation;

    /// <summary>The ship whose helm this player holds, or null.</summary>
    public Ship m_controlledShip;
    public bool m_attached;
    public bool m_onGround = true;
    public bool m_dead, m_attacking, m_blocking, m_emoting, m_drawingBow, m_placeMode, m_teleporting, m_inInterior;
    /// <summary>The wind-control guardian power is active.</summary>
    public bool m_windControl;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = new ZSyncAnimation();
        m_skills = new Skills();
        s_players.Add(this);
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    private void Update()
    {
        UpdateStations(Time.deltaTime);
    }

    /// <summary>Leaves a station the player has walked away from.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStations(float dt)
    {
        if (m_currentStation != null
            && Vector3.Distance(m_currentStation.transform.position, transform.position) > m_currentStation.m_useDistance)
        {
            m_currentStation = null;
        }
    }

    public Ship GetControlledShip() => m_controlledShip != null ? m_controlledShip : null;

    public bool IsDead() => m_dead;
    public bool IsAttached() => m_attached;
    public bool InAttack() => m_attacking;
    public bool IsBlocking() => m_blocking;
    public bool InEmote() => m_emoting;
    public bool IsDrawingBow() => m_drawingBow;
    public bool InPlaceMode() => m_placeMode;
    public bool IsTeleporting() => m_teleporting;
    public bool IsOnGround() => m_onGround;
    public bool InInterior() => m_inInterior;

    /// <summary>Deep enough in water to swim: feet more than 1.2 m under the surface.</summary>
    public bool InLiquidSwimDepth()
    {
        WaterVolume volume = null;
        return Floating.GetWaterLevel(transform.position, ref volume) - transform.position.y > 1.2f;
    }

    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        int before = Mathf.FloorToInt(m_skills.GetSkillLevel(skill));
        m_skills.RaiseSkill(skill, value);
        int after = Mathf.FloorToInt(m_skills.GetSkillLevel(skill));
        if (after > before && this == m_localPlayer && MessageHud.instance != null)
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft,
                "Skill improved " + m_skills.GetSkillName(skill) + " (" + after + ")");
    }

    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);

}

/// <summary>A player's skill levels, and the skills the game knows.</summary>
public class Skills
{
    /// <summary>Built-in skills; added ones are the hash a mod chose.</summary>
    public enum SkillType
    {
        None = 0,
        Swim = 1,
        Run = 2
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public string m_identifier;
        public string m_name;
        public string m_description;
        public Sprite m_icon;
        public float m_increaseStep = 1f;
    }

    /// <summary>Every skill the game knows, built-in or registered by a mod.</summary>
    public static readonly Dictionary<SkillType, SkillDef> s_definitions = new Dictionary<SkillType, SkillDef>
    {
        { SkillType.Swim, new SkillDef { m_skill = SkillType.Swim, m_name = "Swim" } },
        { SkillType.Run, new SkillDef { m_skill = SkillType.Run, m_name = "Run" } },
    };

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();
    private readonly Dictionary<SkillType, float> m_accumulators = new Dictionary<SkillType, float>();

    /// <summary>Experience needed for the next level: 2, then half a point more per level.</summary>
    public static float NextLevelRequirement(float level) => 2f + 0.5f * Mathf.Floor(level);

    public void RaiseSkill(SkillType skill, float value)
    {
        if (!s_definitions.TryGetValue(skill, out SkillDef def) || value <= 0f) return;
        float level = GetSkillLevel(skill);
        if (level >= 100f) return;
        float acc = (m_accumulators.TryGetValue(skill, out float a) ? a : 0f) + value * def.m_increaseStep;
        while (acc >= NextLevelRequirement(level) && level < 100f)
        {
            acc -= NextLevelRequirement(level);
            level = Mathf.Floor(level) + 1f;
        }
        m_levels[skill] = level;
        m_accumulators[skill] = acc;
    }

    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out float l) ? l : 0f;

    public void SetSkillLevel(SkillType skill, float level)
    {
        m_levels[skill] = Mathf.Clamp(level, 0f, 100f);
        m_accumulators[skill] = 0f;
    }

    /// <summary>Level / 100.</summary>
    public float GetSkillFactor(SkillType skill) => GetSkillLevel(skill) / 100f;

    public string GetSkillName(SkillType skill) => s_definitions.TryGetValue(skill, out SkillDef d) ? d.m_name : skill.ToString();
}

/// <summary>The synced animator wrapper; keeps the values set.</summary>
public class ZSyncAnimation
{
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

    public void SetInt(string name, int value) => m_ints[name] = value;

    public int GetInt(string name) => m_ints.TryGetValue(name, out int v) ? v : 0;
}
