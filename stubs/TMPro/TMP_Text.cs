// Stand-in for TextMesh Pro (TMPro): text components as data, measured plainly from font size and character count.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Masking,
        Truncate,
        ScrollRect,
        Page,
        Linked
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal,
        PreserveWhitespace,
        PreserveWhitespaceNoWrap
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        TopJustified = 264,
        Left = 513,
        Center = 514,
        Right = 516,
        Justified = 520,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        BaselineLeft = 2049,
        Baseline = 2050,
        BaselineRight = 2052,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
        CaplineLeft = 8193,
        Capline = 8194,
        CaplineRight = 8196
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int lineCount;
        public int pageCount = 1;
    }

    /// <summary>
    /// Text as data. GetPreferredValues measures plainly: rich-text tags are dropped, each character is 0.55 x
    /// fontSize wide, each line 1.2 x fontSize high, and lines wrap at word boundaries at the given width when word
    /// wrapping is on (a word longer than a line is broken). Margins are not included.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        public const float CharWidth = 0.55f;
        public const float LineHeight = 1.2f;

        private static readonly Regex Tags = new Regex("<[^<>]*>");

        private string textValue = "";
        private TextWrappingModes wrapping = TextWrappingModes.Normal;

        public string text
        {
            get => textValue;
            set
            {
                textValue = value ?? "";
                havePropertiesChanged = true;
            }
        }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; }
        public bool richText { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int pageToDisplay { get; set; } = 1;
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public bool isOverlay { get; set; }
        public bool enableKerning { get; set; } = true;
        public bool extraPadding { get; set; }
        public bool parseCtrlCharacters { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public bool autoSizeTextContainer { get; set; }
        public bool havePropertiesChanged { get; set; }

        public bool enableWordWrapping
        {
            get => wrapping == TextWrappingModes.Normal || wrapping == TextWrappingModes.PreserveWhitespace;
            set => wrapping = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        public TextWrappingModes textWrappingMode
        {
            get => wrapping;
            set => wrapping = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        private float InnerWidth => rectTransform != null ? rectTransform.rect.width - margin.x - margin.z : float.PositiveInfinity;
        private float InnerHeight => rectTransform != null ? rectTransform.rect.height - margin.y - margin.w : float.PositiveInfinity;

        public float preferredWidth => Measure(textValue, float.PositiveInfinity, out _).x;

        public float preferredHeight => Measure(textValue, InnerWidth, out _).y;

        public float renderedWidth => Math.Min(preferredWidth, InnerWidth);

        public float renderedHeight => Math.Min(preferredHeight, InnerHeight);

        public bool isTextOverflowing => preferredHeight > InnerHeight + 0.01f || (!enableWordWrapping && preferredWidth > InnerWidth + 0.01f);

        public TMP_TextInfo textInfo
        {
            get
            {
                string plain = GetParsedText();
                Measure(textValue, InnerWidth, out int lines);
                var info = new TMP_TextInfo { characterCount = plain.Length, lineCount = lines };
                foreach (char ch in plain)
                {
                    if (ch == ' ') info.spaceCount++;
                }
                info.wordCount = plain.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                return info;
            }
        }

        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);

        public Vector2 GetPreferredValues(string text) => Measure(text, float.PositiveInfinity, out _);

        public Vector2 GetPreferredValues(float width, float height) => Measure(textValue, width, out _);

        public Vector2 GetPreferredValues(string text, float width, float height) => Measure(text, width, out _);

        public string GetParsedText() => Plain(textValue);

        private string Plain(string s)
        {
            s = (s ?? "").Replace("\r", "").Replace("<br>", "\n");
            return richText ? Tags.Replace(s, "") : s;
        }

        private Vector2 Measure(string s, float width, out int lineCount)
        {
            lineCount = 0;
            string plain = Plain(s);
            if (plain.Length == 0) return Vector2.zero;
            float cw = CharWidth * fontSize, lh = LineHeight * fontSize;
            bool wrap = enableWordWrapping && width > 0f && !float.IsInfinity(width) && cw > 0f;
            int maxCols = wrap ? Math.Max(1, (int)Math.Floor(width / cw + 1e-4f)) : int.MaxValue;
            int lines = 0, widest = 0;
            foreach (var paragraph in plain.Split('\n'))
            {
                lines++;
                if (!wrap)
                {
                    widest = Math.Max(widest, paragraph.Length);
                    continue;
                }
                int cur = -1;
                foreach (var word in paragraph.Split(' '))
                {
                    int need = cur < 0 ? word.Length : cur + 1 + word.Length;
                    if (need <= maxCols)
                    {
                        cur = need;
                        continue;
                    }
                    if (cur >= 0)
                    {
                        widest = Math.Max(widest, cur);
                        lines++;
                    }
                    int len = word.Length;
                    while (len > maxCols)
                    {
                        widest = maxCols;
                        lines++;
                        len -= maxCols;
                    }
                    cur = len;
                }
                widest = Math.Max(widest, Math.Max(cur, 0));
            }
            lineCount = lines;
            return new Vector2(widest * cw, lines * lh);
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f);

        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1, 0f);

        public void SetText(string sourceText, float arg0, float arg1, float arg2) => text = Format(sourceText, arg0, arg1, arg2);

        /// <summary>{n} is the nth argument, {n:d} the same with d decimals.</summary>
        private static string Format(string s, float a0, float a1, float a2)
        {
            if (s == null) return "";
            float[] args = { a0, a1, a2 };
            return Regex.Replace(s, @"\{([0-2])(?::(\d+))?\}", m =>
            {
                float v = args[m.Groups[1].Value[0] - '0'];
                return m.Groups[2].Success
                    ? v.ToString("F" + m.Groups[2].Value, CultureInfo.InvariantCulture)
                    : v.ToString(CultureInfo.InvariantCulture);
            });
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => havePropertiesChanged = false;

        public void UpdateMeshPadding()
        {
        }

        public void Rebuild()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>World-space text; sorting goes to its MeshRenderer.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public Renderer renderer => GetComponent<MeshRenderer>();

        public int sortingOrder
        {
            get => renderer != null ? renderer.sortingOrder : 0;
            set
            {
                if (renderer != null) renderer.sortingOrder = value;
            }
        }

        public int sortingLayerID
        {
            get => renderer != null ? renderer.sortingLayerID : 0;
            set
            {
                if (renderer != null) renderer.sortingLayerID = value;
            }
        }
    }
}
