/*
 * Registers the Seamanship skill with Jotunn and keeps the skill type it returns. LocalFactor uses
 * that type to read the local player's level as a 0..1 factor. The icon is a PNG embedded in the
 * assembly, decoded into a texture and wrapped in a sprite. Register has to run before LocalFactor
 * can return anything but 0.
 */
using System.IO;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Seamanship.Skill
{
    /// <summary>
    /// The Seamanship skill, registered through Jotunn with its own icon.
    /// </summary>
    public static class SeamanshipSkill
    {
        /// <summary>Fixed, versioned identifier. Never change it once the skill ships publicly.</summary>
        public const string Identifier = "com.elvobex.seamanship.skill";

        /// <summary>
        /// Holds its default until Register assigns it, and LocalFactor treats None as not yet
        /// registered.
        /// </summary>
        public static Skills.SkillType Type { get; private set; }

        public static void Register()
        {
            Type = SkillManager.Instance.AddSkill(new SkillConfig
            {
                Identifier = Identifier,
                Name = "Seamanship",
                Description = "Handling a boat: a livelier helm, pointing higher into the wind, and a hull that rides out gusts.",
                Icon = LoadIcon(),
                IncreaseStep = 1f,
            });
        }

        /// <summary>
        /// The local player's level as 0..1. Skill data is per-player, so this is only
        /// ever the local player's own.
        /// </summary>
        public static float LocalFactor()
        {
            Player player = Player.m_localPlayer;
            // Any of these gives 0: no local player, an unregistered type, or the skill option
            // off.
            if (player == null || Type == Skills.SkillType.None || !ModConfig.SkillEnabled.Value) return 0f;
            return Mathf.Clamp01(player.GetSkillFactor(Type));
        }

        private static Sprite LoadIcon()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Seamanship.skill_icon.png"))
            {
                if (stream == null) return null;
                var bytes = new byte[stream.Length];
                // Stream.Read may return fewer bytes than asked for, so this loops until the
                // buffer is full or the stream ends.
                for (int read = 0; read < bytes.Length; )
                {
                    int n = stream.Read(bytes, read, bytes.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
                // The 2x2 size is a placeholder that LoadImage replaces with the image's own size,
                // and a failed decode gives a null icon.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
                if (!texture.LoadImage(bytes)) return null;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.hideFlags = HideFlags.HideAndDontSave;
                return sprite;
            }
        }
    }
}
