/*
 * Wraps a TextMeshPro TextAlignmentOptions value in a small set of shared preset instances and
 * instances parsed from strings. The private constructor converts the plain Left, Center, Right
 * and Justified values to their Midline variants, so those four always end up vertically centred.
 * Callers read the stored TMPro value through Value. getAlignments gives the preset names as
 * strings.
 */
using System;
using TMPro;

namespace ni.game.based.text
{
    public class NITextAlignmentOptions
    {
        /// <summary>
        /// Shared presets, built once. Left and MiddleLeft are separate instances that hold the
        /// same MidlineLeft value, so compare them by Value and not by reference.
        /// </summary>
        private static readonly NITextAlignmentOptions left = new NITextAlignmentOptions(TextAlignmentOptions.MidlineLeft);
        private static readonly NITextAlignmentOptions justified = new NITextAlignmentOptions(TextAlignmentOptions.MidlineJustified);
        private static readonly NITextAlignmentOptions bottom = new NITextAlignmentOptions(TextAlignmentOptions.Bottom);
        private static readonly NITextAlignmentOptions top = new NITextAlignmentOptions(TextAlignmentOptions.Top);
        private static readonly NITextAlignmentOptions topLeft = new NITextAlignmentOptions(TextAlignmentOptions.TopLeft);
        private static readonly NITextAlignmentOptions right = new NITextAlignmentOptions(TextAlignmentOptions.MidlineRight);
        private static readonly NITextAlignmentOptions center = new NITextAlignmentOptions(TextAlignmentOptions.Midline);
        /// <summary>
        /// Holds the same MidlineJustified value as justified.
        /// </summary>
        private static readonly NITextAlignmentOptions middleJustified = new NITextAlignmentOptions(TextAlignmentOptions.MidlineJustified);
        private static readonly NITextAlignmentOptions middleLeft = new NITextAlignmentOptions(TextAlignmentOptions.MidlineLeft);

        /// <summary>
        /// Always the value after the constructor's Midline conversion, never the raw argument.
        /// </summary>
        private readonly TextAlignmentOptions myValue;

        /// <summary>
        /// A new array on every call, so callers may change it freely. The entries match the preset
        /// property names, not the TMPro enum names.
        /// </summary>
        public static String[] getAlignments()
        {
            return new []{"Left", "Justified", "Bottom", "Top", "TopLeft",
            "Right", "Center", "MiddleJustified", "MiddleLeft"};
        }

        /// <summary>
        /// Example: passing TextAlignmentOptions.Center stores Midline, while Top or TopLeft are
        /// stored unchanged.
        /// </summary>
        private NITextAlignmentOptions(TextAlignmentOptions value)
        {
            if (value == TextAlignmentOptions.Left)
                myValue = TextAlignmentOptions.MidlineLeft;
            else if (value == TextAlignmentOptions.Center)
                myValue = TextAlignmentOptions.Midline;
            else if (value == TextAlignmentOptions.Right)
                myValue = TextAlignmentOptions.MidlineRight;
            else if (value == TextAlignmentOptions.Justified)
                myValue = TextAlignmentOptions.MidlineJustified;
            else
                myValue = value;
        }

        public static NITextAlignmentOptions Left
        {
            get { return left; }
        }

        public static NITextAlignmentOptions Justified
        {
            get { return justified; }
        }

        public static NITextAlignmentOptions MiddleJustified
        {
            get { return middleJustified; }
        }

        public static NITextAlignmentOptions MiddleLeft
        {
            get { return middleLeft; }
        }

        public static NITextAlignmentOptions Bottom
        {
            get { return bottom; }
        }

        public static NITextAlignmentOptions Top
        {
            get { return top; }
        }

        public static NITextAlignmentOptions TopLeft
        {
            get { return topLeft; }
        }

        public static NITextAlignmentOptions Right
        {
            get { return right; }
        }

        public static NITextAlignmentOptions Center
        {
            get { return center; }
        }

        public static NITextAlignmentOptions fromString(String alignment)
        {
            // Enum.Parse is case-sensitive and throws on a name the TMPro enum lacks. A parsed
            // plain value such as "Left" still goes through the Midline conversion.
            return new NITextAlignmentOptions((TextAlignmentOptions) Enum.Parse(typeof(TextAlignmentOptions), alignment));
        }

        public TextAlignmentOptions Value
        {
            get { return myValue; }
        }
    }
}
