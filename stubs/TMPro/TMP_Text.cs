// Stand-in for TextMeshPro's TMPro text (TMP_Text, TextMeshProUGUI, TMP_TextInfo, TMP_CharacterInfo,
// TextAlignmentOptions, TMP_FontAsset, TMP_TextUtilities): the text and its settings are kept, and the line and
// character layout is computed from the text itself (rich-text tags left out, a glyph half an em wide, a line
// 1.2 em high, words wrapped at the rect's width). Nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514,
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public struct TMP_CharacterInfo
    {
        public Vector3 topLeft;
        public Vector3 bottomRight;
        internal int lineNumber;
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    // Concrete (TextMeshPro's is abstract) so that a scene builder can add it where a field names TMP_Text.
    public class TMP_Text : MaskableGraphic
    {
        const float GlyphWidthEm = 0.5f;
        const float LineHeightEm = 1.2f;
        const float AutoSizeMin = 18f;
        const string DefaultShader = "TextMeshPro/Distance Field";
        static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        string m_text = "";
        float m_fontSize = 36f;
        float m_fontSizeMax = 72f;
        bool m_autoSizing;
        float m_lineSpacing;
        float m_paragraphSpacing;
        TextAlignmentOptions m_alignment = TextAlignmentOptions.TopLeft;
        TMP_FontAsset m_font;
        Material m_fontMaterial;
        readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
        [System.NonSerialized] bool m_dirty = true;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; m_dirty = true; }
        }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; color = new Color(c.r, c.g, c.b, value); m_dirty = true; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; m_dirty = true; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; m_dirty = true; }
        }

        public bool enableAutoSizing
        {
            get { return m_autoSizing; }
            set { m_autoSizing = value; m_dirty = true; }
        }

        public float lineSpacing
        {
            get { return m_lineSpacing; }
            set { m_lineSpacing = value; m_dirty = true; }
        }

        public float paragraphSpacing
        {
            get { return m_paragraphSpacing; }
            set { m_paragraphSpacing = value; m_dirty = true; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_alignment; }
            set { m_alignment = value; m_dirty = true; }
        }

        public TMP_FontAsset font
        {
            get { return m_font; }
            set { m_font = value; m_dirty = true; }
        }

        // The text's own material instance, made on first use from the graphic's material (else TextMeshPro's
        // distance-field shader).
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null)
                    m_fontMaterial = material != null ? new Material(material) : new Material(Shader.Find(DefaultShader));
                return m_fontMaterial;
            }
        }

        // Brought up to date when something changed since the last layout (as rendering would do).
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_dirty) ForceMeshUpdate();
                return m_textInfo;
            }
        }

        public float preferredHeight
        {
            get
            {
                float size = LayoutSize(out float width, out float height);
                return Lay(PlainText(), width, size, null);
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            float size = LayoutSize(out float width, out float height);
            var chars = new List<TMP_CharacterInfo>();
            Lay(PlainText(), width, size, chars);
            m_textInfo.characterInfo = chars.ToArray();
            int lines = 0;
            foreach (var c in chars) lines = Mathf.Max(lines, c.lineNumber + 1);
            m_textInfo.lineCount = lines;
            m_dirty = false;
        }

        string PlainText() { return RichTextTag.Replace(m_text ?? "", ""); }

        Rect LocalRect()
        {
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0, 0, 0, 0);
        }

        // The font size the layout uses: the set size, or with auto-sizing the largest size from the maximum
        // down that lets the text fit the rect's height.
        float LayoutSize(out float width, out float height)
        {
            Rect r = LocalRect();
            width = r.width;
            height = r.height;
            if (!m_autoSizing) return m_fontSize;
            string plain = PlainText();
            float size = m_fontSizeMax;
            while (size > AutoSizeMin && height > 0 && Lay(plain, width, size, null) > height)
                size -= 1f;
            return size;
        }

        // Lays the text out in lines; fills the character boxes (local space, from the rect's top-left) when
        // a list is given; gives back the height the lines take.
        float Lay(string plain, float width, float size, List<TMP_CharacterInfo> chars)
        {
            float glyph = size * GlyphWidthEm;
            float lineHeight = size * LineHeightEm + size * 0.01f * m_lineSpacing;
            float paragraphGap = size * 0.01f * m_paragraphSpacing;

            // Break into lines: (start index, length) over the plain text, breaking at '\n' and between words.
            var lines = new List<(int start, int length, bool paragraphEnd)>();
            int lineStart = 0, lastSpace = -1;
            for (int i = 0; i <= plain.Length; i++)
            {
                if (i == plain.Length || plain[i] == '\n')
                {
                    lines.Add((lineStart, i - lineStart, i < plain.Length));
                    lineStart = i + 1;
                    lastSpace = -1;
                    continue;
                }
                if (plain[i] == ' ') { lastSpace = i; continue; }
                if (width > 0 && (i - lineStart + 1) * glyph > width && i > lineStart)
                {
                    int breakAt = lastSpace > lineStart ? lastSpace + 1 : i;
                    lines.Add((lineStart, breakAt - lineStart, false));
                    lineStart = breakAt;
                    lastSpace = -1;
                }
            }
            if (plain.Length == 0) lines.Clear();

            float total = 0;
            for (int l = 0; l < lines.Count; l++)
                total += lineHeight + (lines[l].paragraphEnd ? paragraphGap : 0);

            if (chars != null)
            {
                Rect r = LocalRect();
                bool middle = m_alignment == TextAlignmentOptions.Left || m_alignment == TextAlignmentOptions.Center;
                float y = r.yMax - (middle ? (r.height - total) / 2f : 0f);
                for (int l = 0; l < lines.Count; l++)
                {
                    var line = lines[l];
                    int shown = line.length;
                    while (shown > 0 && plain[line.start + shown - 1] == ' ') shown--;
                    float x = r.xMin + (m_alignment == TextAlignmentOptions.Center ? (r.width - shown * glyph) / 2f : 0f);
                    int end = line.start + line.length + (line.paragraphEnd ? 1 : 0);
                    for (int i = line.start; i < end; i++)
                    {
                        float left = x + (i - line.start) * glyph;
                        chars.Add(new TMP_CharacterInfo
                        {
                            topLeft = new Vector3(left, y, 0),
                            bottomRight = new Vector3(left + glyph, y - lineHeight, 0),
                            lineNumber = l,
                        });
                    }
                    y -= lineHeight + (line.paragraphEnd ? paragraphGap : 0);
                }
            }
            return total;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // The insertion index nearest to a screen position (the canvas taken as screen space), -1 without text.
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera)
        {
            TMP_CharacterInfo[] chars = textComponent.textInfo.characterInfo;
            if (chars.Length == 0) return -1;
            Vector3 local = textComponent.transform.InverseTransformPoint(position);

            int line = chars[chars.Length - 1].lineNumber;
            foreach (var c in chars)
                if (local.y >= c.bottomRight.y) { line = c.lineNumber; break; }

            int index = -1;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i].lineNumber != line) continue;
                if (local.x < (chars[i].topLeft.x + chars[i].bottomRight.x) / 2f) return i;
                index = i + 1;
            }
            return index;
        }
    }
}
