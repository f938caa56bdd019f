// Stand-in for TextMesh Pro's TMPro.TMP_Text (TextMesh Pro can't be had here): holds its text, font,
// material, colour, size, alignment and settings and draws nothing. Layout is a plain estimate: each
// character is half the font size wide, each line the font size high (times unitScale), placed in
// the rect by the alignment; with word wrapping, lines break where the rect's width is full.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex ourTags = new Regex("<[^>]*>");
        private static TMP_FontAsset ourDefaultFont;

        private string myText = "";
        private TMP_FontAsset myFont;
        private Material mySharedMaterial;

        public virtual string text
        {
            get { return myText; }
            set { myText = value ?? ""; }
        }

        /// <summary>With no font given, TextMesh Pro's default font, as TMP_Settings gives it.</summary>
        public TMP_FontAsset font
        {
            get
            {
                if (myFont != null) return myFont;
                if (ourDefaultFont == null)
                {
                    ourDefaultFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    ourDefaultFont.name = "LiberationSans SDF";
                }
                return ourDefaultFont;
            }
            set
            {
                if (value == myFont) return;
                myFont = value;
                // A new font brings its own material, as in TextMesh Pro.
                mySharedMaterial = null;
            }
        }

        /// <summary>The material given, else the font's.</summary>
        public Material fontSharedMaterial
        {
            get { return mySharedMaterial != null ? mySharedMaterial : font.material; }
            set { mySharedMaterial = value; }
        }

        public float fontSize { get; set; } = 36f;

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool enableAutoSizing { get; set; }

        public bool autoSizeTextContainer { get; set; }

        public bool enableWordWrapping { get; set; } = true;

        public TextOverflowModes overflowMode { get; set; }

        public float lineSpacing { get; set; }

        public float characterSpacing { get; set; }

        public int maxVisibleCharacters { get; set; } = 99999;

        /// <summary>The layout of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get { return layout(myText); }
        }

        /// <summary>The area the laid out text covers, in local space.</summary>
        public Bounds bounds
        {
            get
            {
                TMP_LineInfo[] lines = layout(myText).lineInfo;
                Bounds result = new Bounds();
                for (int i = 0; i < lines.Length; i++)
                {
                    Extents e = lines[i].lineExtents;
                    if (i == 0) result.SetMinMax(e.min, e.max);
                    else result.SetMinMax(Vector3.Min(result.min, e.min), Vector3.Max(result.max, e.max));
                }
                return result;
            }
        }

        /// <summary>The width of the longest line, unwrapped.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in plainText(myText).Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * characterWidth();
            }
        }

        /// <summary>The height of the lines as laid out in the rect.</summary>
        public float preferredHeight
        {
            get { return layout(myText).lineInfo.Length * lineHeight(); }
        }

        /// <summary>How the given text would be laid out, leaving the text as it is.</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            return layout(text);
        }

        /// <summary>The layout is worked out whenever it is asked for, so there is nothing to update.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        /// <summary>Nothing is drawn, so there is no padding to work out.</summary>
        public void UpdateMeshPadding()
        {
        }

        /// <summary>Local units a font size unit takes: 1 on a canvas; TextMeshPro's 3D text is a tenth.</summary>
        internal virtual float unitScale
        {
            get { return 1f; }
        }

        private float characterWidth()
        {
            return fontSize * unitScale * 0.5f;
        }

        private float lineHeight()
        {
            return fontSize * unitScale;
        }

        private static string plainText(string source)
        {
            return ourTags.Replace(source ?? "", "");
        }

        private TMP_TextInfo layout(string source)
        {
            string plain = plainText(source);
            float charWidth = characterWidth();
            float height = lineHeight();
            Rect area = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            int perLine = enableWordWrapping && charWidth > 0f && area.width > 0f ? Math.Max(1, (int) (area.width / charWidth)) : int.MaxValue;

            List<int> lengths = new List<int>();
            if (plain.Length > 0)
            {
                foreach (string line in plain.Split('\n'))
                {
                    int length = line.Length;
                    do
                    {
                        lengths.Add(Math.Min(length, perLine));
                        length -= perLine;
                    } while (length > 0);
                }
            }

            int horizontal = (int) alignment & 0xFF;
            int vertical = (int) alignment & 0xFF00;
            float blockHeight = lengths.Count * height;
            float top;
            if (vertical == 0x100 || vertical == 0x2000) top = area.yMax;
            else if (vertical == 0x400 || vertical == 0x800) top = area.y + blockHeight;
            else top = area.y + (area.height + blockHeight) / 2f;

            TMP_TextInfo info = new TMP_TextInfo();
            info.characterCount = plain.Length;
            info.lineInfo = new TMP_LineInfo[lengths.Count];
            info.lineCount = lengths.Count;
            for (int i = 0; i < lengths.Count; i++)
            {
                float width = lengths[i] * charWidth;
                float left;
                if (horizontal == 0x4) left = area.xMax - width;
                else if (horizontal == 0x2 || horizontal == 0x20) left = area.x + (area.width - width) / 2f;
                else left = area.x;
                info.lineInfo[i].lineExtents = new Extents(new Vector2(left, top - (i + 1) * height), new Vector2(left + width, top - i * height));
            }
            return info;
        }
    }
}
