// Stands in for Jotunn: its GUID, the network compatibility attribute, the skill manager and its
// skill config, and the ConfigurationManagerAttributes tag class (global namespace, as mods use it).
using System;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        VersionCheckOnly,
        EveryoneMustHaveMod,
        ClientMustHaveMod,
        ServerMustHaveMod
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}

namespace Jotunn.Configs
{
    public class SkillConfig
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public float IncreaseStep { get; set; } = 1f;
    }
}

namespace Jotunn.Managers
{
    public class SkillManager
    {
        private static SkillManager s_instance;

        public static SkillManager Instance => s_instance ?? (s_instance = new SkillManager());

        /// <summary>Adds the skill to the game's skills; its type is the stable hash of its identifier.</summary>
        public Skills.SkillType AddSkill(Configs.SkillConfig config)
        {
            if (string.IsNullOrEmpty(config.Identifier)) throw new ArgumentException("A skill needs an identifier.");
            Skills.SkillType type = (Skills.SkillType)config.Identifier.GetStableHashCode();
            Skills.s_definitions[type] = new Skills.SkillDef
            {
                m_skill = type,
                m_identifier = config.Identifier,
                m_name = config.Name,
                m_description = config.Description,
                m_icon = config.Icon,
                m_increaseStep = config.IncreaseStep
            };
            return type;
        }
    }
}

/// <summary>Tags read by a configuration manager window; IsAdminOnly locks a setting to the server's value.</summary>
public sealed class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
    public bool? Browsable;
    public int? Order;
}
