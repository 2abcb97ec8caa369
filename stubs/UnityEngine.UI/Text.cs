// Stand-in for Unity UI's Text (UnityEngine.UI): holds the string and its font settings. Nothing is
// rendered; preferredWidth/preferredHeight are measured with a fixed average glyph width (half the
// font size) and a line height of 1.15 x font size, wrapping at the rect width when wrapping is on.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private const float GlyphWidth = 0.5f, LineHeight = 1.15f;
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                var fitter = GetComponent<ContentSizeFitter>();
                if (fitter != null) fitter.Fit(this);
            }
        }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;

        public float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (var line in Shown().Split('\n')) widest = Math.Max(widest, line.Length * GlyphWidth * fontSize);
                return widest;
            }
        }

        public float preferredHeight
        {
            get
            {
                float width = horizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0f;
                return Lines(Shown(), width).Count * LineHeight * fontSize;
            }
        }

        // The string as shown: with rich text on, Unity's tags (b, i, size, color, material, quad) are
        // markup, not glyphs; any other angle-bracket text stays visible.
        internal string Shown() => supportRichText ? RichTag.Replace(_text, "") : _text;
        private static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^<>]*)?>|<quad[^<>]*>");

        // Greedy word wrap at the given width (no wrapping when it is 0 or less); a word longer than
        // a line is broken between characters.
        private List<string> Lines(string shown, float width)
        {
            var lines = new List<string>();
            int perLine = width > 0f ? Math.Max(1, (int)(width / (GlyphWidth * Math.Max(1, fontSize)))) : int.MaxValue;
            foreach (var paragraph in shown.Split('\n'))
            {
                string line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= perLine) { line = candidate; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    while (line.Length > perLine) { lines.Add(line.Substring(0, perLine)); line = line.Substring(perLine); }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
