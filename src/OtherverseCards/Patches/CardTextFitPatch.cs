using System.Collections.Generic;
using System.Text;
using TMPro;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace OtherverseCards.Patches;

/// <summary>
///   Sizes this mod's card title, description and stat texts to fit their boxes after each
///   DrawCard, without leaving TMP auto sizing on (except for texts inside a fixed-height box).
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(CardInfoDisplayer), nameof(CardInfoDisplayer.DrawCard))]
internal static class CardTextFitPatch
{
    /// <summary>Smallest share of the base size a text is shrunk to.</summary>
    private const float MinScale = 0.55f;
    /// <summary>Character counts used for the length-based estimates.</summary>
    private const int TitleChars = 14;
    private const int LabelChars = 14;
    private const int AmountChars = 6;
    private const int DescriptionChars = 70;

    /// <summary>Base size per text, read once so repeated fits do not compound.</summary>
    private static readonly Dictionary<TMP_Text, float> BaseSizes = new Dictionary<TMP_Text, float>();

    /// <summary>
    /// Limits the warning log to the first failure in the session.
    /// </summary>
    private static bool warned;

    /// <summary>Set once the first card's summary has been logged.</summary>
    private static bool logged;

    private static void Postfix(CardInfoDisplayer __instance, CardInfoStat[] stats)
    {
        try
        {
            // Leaves cards from other mods untouched.
            if (__instance == null || !IsOwnCard(__instance.transform)) return;
            FitCard(__instance, stats?.Length ?? 0);
        }
        catch (System.Exception e)
        {
            Warn(e);
        }
    }

    private static void Warn(System.Exception e)
    {
        if (warned) return;
        warned = true;
        Plugin.Log?.LogWarning($"Card text fit skipped: {e}");
    }

    /// <summary>
    /// Walks up to eight parents looking for a CustomCard, either on the transform itself or on
    /// its CardInfo's sourceCard, and checks that it comes from this assembly.
    /// </summary>
    private static bool IsOwnCard(Transform t)
    {
        var own = typeof(CardTextFitPatch).Assembly;
        // Searches at most eight levels up. The first CustomCard found decides the result, even
        // when it belongs to another assembly.
        for (var depth = 0; t != null && depth < 8; depth++, t = t.parent)
        {
            var custom = t.GetComponent<CustomCard>();
            if (custom != null) return custom.GetType().Assembly == own;

            var info = t.GetComponent<CardInfo>();
            if (info != null && info.sourceCard != null)
            {
                var source = info.sourceCard.GetComponent<CustomCard>();
                if (source != null) return source.GetType().Assembly == own;
            }
        }
        return false;
    }

    private static void FitCard(CardInfoDisplayer d, int statCount)
    {
        // A summary is built only for the first card this patch fits.
        var log = logged ? null : new StringBuilder();

        // Each part has its own try block, so a failure in the title still lets the description
        // and stats be fitted.
        try
        {
            if (d.nameText != null && !string.IsNullOrEmpty(d.nameText.text))
            {
                var size = MeasureLine(d.nameText, TitleChars, -1f, log, "title");
                ApplyLine(d.nameText, size, isTitle: true);
            }
        }
        catch (System.Exception e)
        {
            Warn(e);
        }

        try
        {
            var desc = d.effectText;
            if (desc != null && desc.gameObject.activeSelf && !string.IsNullOrEmpty(desc.text))
                FitDescription(desc, statCount >= 4 ? 2 : 3, log);
        }
        catch (System.Exception e)
        {
            Warn(e);
        }

        try
        {
            if (d.grid != null) FitStats(d, log);
        }
        catch (System.Exception e)
        {
            Warn(e);
        }

        if (log != null)
        {
            logged = true;
            string layout = "none";
            try
            {
                if (d.grid != null)
                {
                    var g = d.grid.GetComponent<LayoutGroup>();
                    if (g != null) layout = g.GetType().Name;
                }
            }
            catch { }
            Plugin.Log?.LogInfo($"Card text fit active (DrawCard postfix). First card: grid layout {layout}; {log}");
        }
    }

    private static void FitStats(CardInfoDisplayer d, StringBuilder log)
    {
        // Label text and amount text, per stat row.
        var labels = new List<TMP_Text>();
        var amounts = new List<TMP_Text>();

        var grid = d.grid.transform;
        for (int i = 0; i < grid.childCount; i++)
        {
            var row = grid.GetChild(i);
            if (row == null || !row.gameObject.activeSelf || row.childCount < 2) continue;
            if (d.statObject != null && row.gameObject == d.statObject) continue;
            if (d.chargeObj != null && row.gameObject == d.chargeObj) continue;
            // Skips the template and charge rows, and a description placed in the grid, so only
            // real label and amount rows are fitted.
            if (d.effectText != null && row == d.effectText.transform) continue;
            var label = row.GetChild(0).GetComponent<TMP_Text>();
            var amount = row.GetChild(1).GetComponent<TMP_Text>();
            if (label == null || amount == null) continue;
            labels.Add(label);
            amounts.Add(amount);
        }
        if (labels.Count == 0) return;

        // The labels are measured against 60 % of the row width and the amounts against 40 %, when
        // their width follows their content.
        FitUniform(labels, LabelChars, 0.6f, log, "stat label");
        FitUniform(amounts, AmountChars, 0.4f, log, "stat amount");
    }

    /// <summary>
    /// Gives all texts of one column the same scale, taken from the text that needs the most
    /// shrinking.
    /// </summary>
    private static void FitUniform(List<TMP_Text> texts, int refChars, float rowShare,
                                   StringBuilder log, string what)
    {
        float uniform = 1f;
        var measured = new List<KeyValuePair<TMP_Text, float>>();

        for (int i = 0; i < texts.Count; i++)
        {
            var t = texts[i];
            if (t == null || string.IsNullOrEmpty(t.text)) continue;
            float baseSize = BaseSize(t);
            if (baseSize <= 0f) continue;

            // A text whose width follows its content gets a share of the row's width instead.
            float width = -1f;
            if (WidthIsContentDriven(t.rectTransform) && t.rectTransform.parent is RectTransform parent)
            {
                var h = parent.GetComponent<HorizontalOrVerticalLayoutGroup>();
                // For example, a row 300 wide with padding 20 and spacing 10 gives labels (300 -
                // 30) * 0.6 = 162.
                width = (parent.rect.width - (h != null ? h.padding.horizontal + h.spacing : 0f)) * rowShare;
            }

            float size = MeasureLine(t, refChars, width, i == 0 ? log : null, what);
            // The column scale is the smallest ratio of any text, so every row in the column ends
            // up the same size.
            uniform = Mathf.Min(uniform, size / baseSize);
            measured.Add(new KeyValuePair<TMP_Text, float>(t, baseSize));
        }
        foreach (var m in measured) ApplyLine(m.Key, m.Value * uniform, isTitle: false);
    }

    /// <summary>
    /// Largest single-line font size that fits the text's width: an estimate from the preferred
    /// width at the base size, then reduced by 5 % steps until the measured width fits. Falls back
    /// to a length-based estimate when the box is too narrow or nothing could be measured.
    /// </summary>
    private static float MeasureLine(TMP_Text t, int refChars, float widthOverride, StringBuilder log, string what)
    {
        float baseSize = BaseSize(t);
        string text = t.text;
        float width = widthOverride > 0f ? widthOverride : UsableWidth(t.rectTransform, t);

        float size;
        bool measured = false;
        // Measuring is always done from the base size with auto sizing off, so an earlier fit does
        // not affect the result.
        t.enableAutoSizing = false;
        t.fontSize = baseSize;

        // A box narrower than 1.5 times the font size cannot be measured reliably, so the length
        // estimate is used.
        if (width > baseSize * 1.5f)
        {
            float prefWidth = t.GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x;
            if (prefWidth > 0.01f)
            {
                // Aims for 97 % of the width. For example, width 100 and preferred width 150 give
                // about 0.65 times the base size.
                size = baseSize * Mathf.Clamp(width * 0.97f / prefWidth, MinScale, 1f);
                measured = true;
                // At most six shrink steps of 5 %, never below MinScale.
                for (int tries = 0; tries < 6 && size > baseSize * MinScale + 0.01f; tries++)
                {
                    t.fontSize = size;
                    if (t.GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x <= width) break;
                    size = Mathf.Max(baseSize * MinScale, size * 0.95f);
                }
            }
            else
            {
                size = baseSize * HeuristicScale(text, refChars);
            }
        }
        else
        {
            size = baseSize * HeuristicScale(text, refChars);
        }

        // The base size is restored here; ApplyLine sets the final size.
        t.fontSize = baseSize;
        log?.Append(
            $" {what} '{Trim(text)}' w {width:0.#} base {baseSize:0.#} -> {size:0.#}{(measured ? "" : " (by length)")};");
        return size;
    }

    /// <summary>
    /// Applies a size. A title that still does not fit and has no fixed height wraps; otherwise
    /// wrapping is off, and a text in a fixed-height box auto-sizes down from the size with an
    /// ellipsis on overflow.
    /// </summary>
    private static void ApplyLine(TMP_Text t, float size, bool isTitle)
    {
        float baseSize = BaseSize(t);
        // Every size is kept between MinScale times the base size and the base size itself.
        size = Mathf.Clamp(size, baseSize * MinScale, baseSize);
        string text = t.text;

        t.enableAutoSizing = false;
        t.fontSize = size;
        float width = UsableWidth(t.rectTransform, t);
        // Texts that are too narrow, or whose width follows their content, only get the size, with
        // wrapping left as it was.
        if (!(width > baseSize * 1.5f && !WidthIsContentDriven(t.rectTransform))) return;
        bool fits = t.GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x <= width + 0.5f;
        bool fixedHeight = HeightIsBound(t, baseSize);
        if (isTitle && !fits && !fixedHeight)
        {
            t.enableWordWrapping = true;
            return;
        }
        t.enableWordWrapping = false;
        if (fixedHeight)
        {
            t.fontSizeMax = size;
            // Auto sizing can only shrink from the chosen size, down to the same lower limit as
            // the fitting.
            t.fontSizeMin = Mathf.Min(size, baseSize * MinScale);
            t.enableAutoSizing = true;
            t.overflowMode = TextOverflowModes.Ellipsis;
        }
    }

    /// <summary>
    /// Shrinks a wrapped description until its height fits the given number of lines (or the box
    /// height when that is fixed). Narrow boxes use a length-based estimate.
    /// </summary>
    private static void FitDescription(TMP_Text t, int maxLines, StringBuilder log)
    {
        float baseSize = BaseSize(t);
        if (baseSize <= 0f) return;
        string text = t.text;
        var rt = t.rectTransform;
        float width = UsableWidth(rt, t);

        t.enableAutoSizing = false;
        t.enableWordWrapping = true;
        t.fontSize = baseSize;

        float size;
        bool fixedHeight = false;
        string basis;

        if (width > baseSize * 3f)
        {
            float lineStep = t.GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).y;
            // The unwrapped preferred height serves as the height of one line. If none can be
            // measured, 1.2 times the base size is used.
            if (lineStep <= 0.01f) lineStep = baseSize * 1.2f;
            float limit = lineStep * maxLines;
            if (HeightIsBound(t, baseSize))
            {
                fixedHeight = true;
                limit = rt.rect.height - t.margin.y - t.margin.w;
            }

            size = baseSize;
            // Shrinks in steps of 2.5 % of the base size, so the loop runs at most about 18 times.
            float sizeStep = baseSize * 0.025f;
            while (size > baseSize * MinScale + 0.001f)
            {
                t.fontSize = size;
                if (t.GetPreferredValues(text, width, float.PositiveInfinity).y <= limit + 0.5f) break;
                size = Mathf.Max(baseSize * MinScale, size - sizeStep);
            }
            basis = fixedHeight ? $"rect {width:0.#}x{limit:0.#}" : $"w {width:0.#}, {maxLines} lines";
        }
        else
        {
            int length = VisibleLength(text);
            // The square root softens the length estimate. For example, 280 visible characters
            // give sqrt(70/280) = 0.5, which is clamped to 0.55.
            size = baseSize * Mathf.Clamp(Mathf.Sqrt(DescriptionChars / (float)Mathf.Max(1, length)), MinScale, 1f);
            basis = "by length";
        }

        t.fontSize = size;
        if (fixedHeight)
        {
            t.fontSizeMax = size;
            t.fontSizeMin = Mathf.Min(size, baseSize * MinScale);
            t.enableAutoSizing = true;
            t.overflowMode = TextOverflowModes.Ellipsis;
        }
        log?.Append(
            $" description ({VisibleLength(text)} chars, {basis}) base {baseSize:0.#} -> {size:0.#}{(fixedHeight ? " autosize" : "")};");
    }

    private static float BaseSize(TMP_Text t)
    {
        if (BaseSizes.TryGetValue(t, out float size)) return size;
        // Under auto sizing, fontSizeMax is the base size, because fontSize then holds the last
        // size auto sizing chose.
        size = t.enableAutoSizing && t.fontSizeMax > 0f ? t.fontSizeMax : t.fontSize;
        // Texts of destroyed cards pile up, so past 4096 entries they are dropped rather than
        // grown without limit; live texts keep the base size they were first read with.
        if (BaseSizes.Count > 4096)
            foreach (var dead in new List<TMP_Text>(BaseSizes.Keys)) if (dead == null) BaseSizes.Remove(dead);
        BaseSizes[t] = size;
        return size;
    }

    /// <summary>
    /// Line width the text gets: the grid cell width under a grid layout, the parent's inner width
    /// under a width-controlling vertical layout, else its own width; minus the text's margins.
    /// </summary>
    private static float UsableWidth(RectTransform rt, TMP_Text t)
    {
        float width = rt.rect.width;
        if (rt.parent is RectTransform parent)
        {
            var grid = parent.GetComponent<GridLayoutGroup>();
            if (grid != null && grid.enabled)
            {
                width = grid.cellSize.x;
            }
            else
            {
                var row = parent.GetComponent<VerticalLayoutGroup>();
                if (row != null && row.enabled && row.childControlWidth)
                    width = parent.rect.width - row.padding.horizontal;
            }
        }
        return width - t.margin.x - t.margin.z;
    }

    /// <summary>
    /// True when the text's width follows its content: a content size fitter that sizes the
    /// width, or a horizontal layout group that controls its children's width.
    /// </summary>
    private static bool WidthIsContentDriven(RectTransform rt)
    {
        var fit = rt.GetComponent<ContentSizeFitter>();
        if (fit != null && fit.enabled && fit.horizontalFit != ContentSizeFitter.FitMode.Unconstrained)
            return true;
        var parent = rt.parent;
        if (parent == null) return false;
        var row = parent.GetComponent<HorizontalLayoutGroup>();
        return row != null && row.enabled && row.childControlWidth;
    }

    /// <summary>
    /// True when the text sits in a box of fixed height that holds its text at the base size:
    /// no height-fitting content size fitter or height-controlling vertical layout, and a box at
    /// least 95 % of the preferred height at the base size.
    /// </summary>
    private static bool HeightIsBound(TMP_Text t, float baseSize)
    {
        var rt = t.rectTransform;
        var fit = rt.GetComponent<ContentSizeFitter>();
        if (fit != null && fit.enabled && fit.verticalFit != ContentSizeFitter.FitMode.Unconstrained)
            return false;
        var parent = rt.parent;
        if (parent != null)
        {
            var col = parent.GetComponent<VerticalLayoutGroup>();
            if (col != null && col.enabled && col.childControlHeight) return false;
        }
        float box = rt.rect.height - t.margin.y - t.margin.w;
        float current = t.fontSize;
        t.fontSize = baseSize;
        float height = t.GetPreferredValues(t.text, float.PositiveInfinity, float.PositiveInfinity).y;
        // fontSize is restored after the measurement, so this check changes no state.
        t.fontSize = current;
        return height > 0.01f && box >= height * 0.95f;
    }

    private static float HeuristicScale(string text, int refChars)
    {
        int length = VisibleLength(text);
        // For example, with 14 reference characters, a 20-character text gets a scale of 0.7.
        // Texts of 14 characters or fewer keep the full size.
        return length > refChars ? Mathf.Clamp(refChars / (float)length, MinScale, 1f) : 1f;
    }

    /// <summary>Character count outside rich-text tags.</summary>
    private static int VisibleLength(string s)
    {
        if (string.IsNullOrEmpty(s)) return 0;
        int count = 0;
        bool inTag = false;
        foreach (var ch in s)
        {
            // A '<' with no matching '>' makes the rest of the string count as a tag.
            if (ch == '<') inTag = true;
            else if (ch == '>' && inTag) inTag = false;
            else if (!inTag) count++;
        }
        return count;
    }

    private static string Trim(string s)
    {
        if (s == null) return "";
        return s.Length > 24 ? s.Substring(0, 24) + "..." : s;
    }
}
