// Stands in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI, TMP_FontAsset and the text enums.
// The text holds what is set; with no font metrics, its preferred width is 0.55 em per character.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private Material m_sharedMaterial;

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        /// <summary>The material set here, else the font's.</summary>
        public Material fontSharedMaterial
        {
            get => m_sharedMaterial != null ? m_sharedMaterial : font != null ? font.material : null;
            set => m_sharedMaterial = value;
        }

        /// <summary>The longest line at 0.55 × fontSize per character.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in (text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
                return 0.55f * fontSize * longest;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
