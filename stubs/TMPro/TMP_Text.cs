// Stand-in for TextMesh Pro (TMPro): text components as data, measured plainly from font size and character count.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes
    {
        Ellipsis
    }

    /// <summary>
    /// Text as data. GetPreferredValues measures plainly: rich-text tags are dropped, each character is 0.55 x
    /// fontSize wide, each line 1.2 x fontSize high, and lines wrap at word boundaries at the given width when word
    /// wrapping is on (a word longer than a line is broken). Margins are not included.
    /// </summary>
    public abstract class TMP_Text : Graphic
    {
        public const float CharWidth = 0.55f;
        public const float LineHeight = 1.2f;

        private static readonly Regex Tags = new Regex("<[^<>]*>");

        private string textValue = "";

        public string text
        {
            get => textValue;
            set => textValue = value ?? "";
        }

        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; }
        public bool enableWordWrapping { get; set; } = true;

        public Vector2 GetPreferredValues(string text, float width, float height) => Measure(text, width);

        private static string Plain(string s)
        {
            s = (s ?? "").Replace("\r", "").Replace("<br>", "\n");
            return Tags.Replace(s, "");
        }

        private Vector2 Measure(string s, float width)
        {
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
            return new Vector2(widest * cw, lines * lh);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
