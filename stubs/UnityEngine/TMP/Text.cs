// Stand-in for TextMeshPro's text: held text and style; character counts and sizes computed from the text, no glyphs.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, BaselineLeft, Baseline, BaselineRight
    }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    /// <summary>A blank placeholder font.</summary>
    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new("</?[A-Za-z#][^<>]*>");
        [NonSerialized] private readonly TMP_TextInfo _textInfo = new();

        public virtual string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>The text as shown: rich-text tags left out.</summary>
        internal string parsedText => Tag.Replace(text ?? "", "");

        /// <summary>What a reader sees now: the parsed text cut at maxVisibleCharacters (a typing effect).</summary>
        internal string visibleText
        {
            get
            {
                var s = parsedText;
                return s.Length > maxVisibleCharacters ? s.Substring(0, Math.Max(0, maxVisibleCharacters)) : s;
            }
        }

        /// <summary>Counts follow the text at once here, so there is no mesh to regenerate.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        public TMP_TextInfo textInfo
        {
            get
            {
                _textInfo.characterCount = parsedText.Length;
                return _textInfo;
            }
        }

        /// <summary>Lines × fontSize × 1.2; with wrapping, a line wraps at the rect's width at about half an em a character.</summary>
        public float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                bool wraps = textWrappingMode is TextWrappingModes.Normal or TextWrappingModes.PreserveWhitespace && width > 0f;
                int lines = 0;
                foreach (var line in parsedText.Split('\n'))
                    lines += wraps ? Math.Max(1, (int)Math.Ceiling(line.Length * fontSize * 0.5f / width)) : 1;
                return lines * fontSize * 1.2f;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
