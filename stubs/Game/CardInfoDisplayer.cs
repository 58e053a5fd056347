// Stand-in for the host game (ROUNDS): the card face — title, description and one stat row per stat, as UI texts.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The card face, 360 x 520 UI units: title (300 x 60, size 40), description (300 x 100, size 24,
/// wrapped), and grid (300 x 160, a vertical layout controlling widths) whose children are the
/// inactive template row statObject, the inactive chargeObj and one row per stat: 300 x 36 with a
/// horizontal layout (padding 10/10, spacing 10, controlling widths) holding a label (160 x 36) and
/// an amount (100 x 36), both size 22.
/// </summary>
public class CardInfoDisplayer : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI effectText;
    public GameObject grid;
    public GameObject statObject;
    public GameObject chargeObj;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawCard(CardInfoStat[] stats, string cardName, string description = "", Sprite image = null, bool charge = false)
    {
        nameText.text = cardName ?? "";
        effectText.text = description ?? "";
        effectText.gameObject.SetActive(!string.IsNullOrEmpty(description));

        var g = grid.transform;
        for (int i = g.childCount - 1; i >= 0; i--)
        {
            var row = g.GetChild(i).gameObject;
            if (row != statObject && row != chargeObj) DestroyImmediate(row);
        }
        if (stats != null)
        {
            foreach (var stat in stats)
            {
                if (stat == null) continue;
                var row = Row(g, "Stat");
                Text(row, "Label", 160f, 36f, 22f, stat.stat, stat.positive);
                Text(row, "Amount", 100f, 36f, 22f, stat.amount, stat.positive);
            }
        }
        chargeObj.SetActive(charge);
    }

    /// <summary>A card face under parent (the card's CardInfo sits on parent or above it).</summary>
    internal static CardInfoDisplayer Create(Transform parent)
    {
        var face = Rect("CardFace", parent, 360f, 520f);
        var d = face.gameObject.AddComponent<CardInfoDisplayer>();
        var layout = face.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.childControlWidth = false;
        layout.childControlHeight = false;
        layout.spacing = 10f;

        d.nameText = Text(face, "Title", 300f, 60f, 40f, "", true);
        d.effectText = Text(face, "Description", 300f, 100f, 24f, "", true);
        d.effectText.enableWordWrapping = true;

        var grid = Rect("Grid", face, 300f, 160f);
        var column = grid.gameObject.AddComponent<VerticalLayoutGroup>();
        column.childControlWidth = true;
        column.childControlHeight = false;
        column.spacing = 4f;
        d.grid = grid.gameObject;

        var template = Row(grid, "StatObject");
        Text(template, "Label", 160f, 36f, 22f, "", true);
        Text(template, "Amount", 100f, 36f, 22f, "", true);
        template.gameObject.SetActive(false);
        d.statObject = template.gameObject;

        var chargeRow = Rect("Charge", grid, 300f, 36f);
        chargeRow.gameObject.SetActive(false);
        d.chargeObj = chargeRow.gameObject;
        return d;
    }

    private static RectTransform Row(Transform parent, string name)
    {
        var row = Rect(name, parent, 300f, 36f);
        var h = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        h.padding = new RectOffset(10, 10, 0, 0);
        h.spacing = 10f;
        h.childControlWidth = true;
        h.childControlHeight = false;
        return row;
    }

    private static TextMeshProUGUI Text(Transform parent, string name, float w, float h, float size, string text, bool positive)
    {
        var rt = Rect(name, parent, w, h);
        var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
        t.fontSize = size;
        t.enableAutoSizing = false;
        t.enableWordWrapping = false;
        t.text = text ?? "";
        t.color = positive ? Color.white : new Color(1f, 0.45f, 0.4f, 1f);
        return t;
    }

    private static RectTransform Rect(string name, Transform parent, float w, float h)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = go.GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }
}
