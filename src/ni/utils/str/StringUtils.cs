using System.Collections.Generic;
using System.Text;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using UnityEngine;

namespace ni.utils.str
{
    /// <summary>
    /// Helpers that build and read the texts the game shows and stores: joined and localized
    /// strings, numbers, times and percentages, level keys, colours and vectors written as text.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>The parts joined with nothing between them.</summary>
        public static string createString(params string[] parts)
        {
            return string.Concat(parts);
        }

        /// <summary>
        /// A colour written as hex "RRGGBB" or "RRGGBBAA", as a vector with components from 0 to 1;
        /// alpha is 1 when only RRGGBB is given. Shorter text gives 0 for each missing component.
        /// </summary>
        public static UnityEngine.Vector4 vector4ColorFromHex(string hex)
        {
            float[] components = new float[4];
            for (int i = 0; i < 4; i++)
            {
                if (hex.Length >= i * 2 + 2)
                {
                    components[i] = System.Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
                }
            }
            if (hex.Length == 6)
            {
                components[3] = 1f;
            }
            return new UnityEngine.Vector4(components[0], components[1], components[2], components[3]);
        }

        /// <summary>
        /// Index of the first capital letter after position start, or -1: "doorOpenLeft" from 0
        /// gives 4.
        /// </summary>
        public static int indexOfCapitalLetter(string text, int start)
        {
            for (int i = start + 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Index of the last capital letter after position start, or -1: "walkLeftIn" from 0
        /// gives 8.
        /// </summary>
        public static int indexOfLastCapitalLetter(string text, int start)
        {
            for (int i = text.Length - 1; i > start; i--)
            {
                if (char.IsUpper(text[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The pieces of a camel-case name that start with a capital letter, without the leading
        /// lower-case piece: "doorOpenLeft" gives "Open" and "Left", "door" gives none.
        /// </summary>
        public static string[] splitByCapitals(string text)
        {
            System.Collections.Generic.List<string> pieces = new System.Collections.Generic.List<string>();
            int begin = indexOfCapitalLetter(text, -1);
            while (begin != -1)
            {
                int end = indexOfCapitalLetter(text, begin);
                pieces.Add(end == -1 ? text.Substring(begin) : text.Substring(begin, end - begin));
                begin = end;
            }
            return pieces.ToArray();
        }

        /// <summary>
        /// The number written with the digits from position start on, or 0 when there are none:
        /// "legUp2" from 5 gives 2.
        /// </summary>
        public static int readIntPostfix(string text, int start)
        {
            int value = 0;
            for (int i = start; i < text.Length && char.IsDigit(text[i]); i++)
            {
                value = value * 10 + (text[i] - '0');
            }
            return value;
        }

        /// <summary>
        /// The culture that numbers are written and parsed with, whatever the machine's settings: a
        /// point before the decimals.
        /// </summary>
        public static readonly System.Globalization.CultureInfo _cultureInfo = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// A colour written as hex "RRGGBB" or "RRGGBBAA", with or without a leading '#', read as
        /// vector4ColorFromHex reads it: "D726D0" is opaque, "" gives a clear colour.
        /// </summary>
        public static UnityEngine.Color fromHex(this string hex)
        {
            UnityEngine.Vector4 components = vector4ColorFromHex(hex.StartsWith("#") ? hex.Substring(1) : hex);
            return new UnityEngine.Color(components.x, components.y, components.z, components.w);
        }

        /// <summary>
        /// A localization key is written between percent signs, as "%attention_window%"; other text
        /// is shown as it is.
        /// </summary>
        public static bool isValidLocalizationKey(string text)
        {
            return text != null && text.Length > 2 && text[0] == '%' && text[text.Length - 1] == '%';
        }

        /// <summary>
        /// A time in milliseconds as hours, minutes and seconds: 3723000 gives "01:02:03".
        /// </summary>
        public static string millisecondsToTimeString(int milliseconds)
        {
            System.TimeSpan time = System.TimeSpan.FromMilliseconds(milliseconds);
            return ((int)time.TotalHours).ToString("00", _cultureInfo) + ":" + time.Minutes.ToString("00", _cultureInfo) + ":" + time.Seconds.ToString("00", _cultureInfo);
        }

        private static readonly StringBuilder myStaticBuilder = new StringBuilder();

        /// <summary>
        /// One shared builder, emptied for the caller; its text must be taken before the next call.
        /// </summary>
        public static StringBuilder getStaticBuilder()
        {
            myStaticBuilder.Length = 0;
            return myStaticBuilder;
        }

        /// <summary>
        /// The parts joined, each localization key among them ("%collected%") replaced by its text
        /// in the current locale; other parts stay as they are.
        /// </summary>
        public static string createLocaleString(params string[] parts)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < parts.Length; i++)
            {
                builder.Append(App.GameContext.locale.Resolve(parts[i]));
            }
            return builder.ToString();
        }

        /// <summary>The text written as a localization key: "MUSIC_FILE_1" gives "%MUSIC_FILE_1%".</summary>
        public static Str asLocalizationKey(string text)
        {
            return Str.create("%" + text + "%");
        }

        /// <summary>
        /// The name of the character an icon shows, in the current locale: the text of the key
        /// "%" + iconName + "%".
        /// </summary>
        public static string createLocalizedIconName(Str iconName)
        {
            return App.GameContext.locale.Resolve(asLocalizationKey(iconName.String).String);
        }

        /// <summary>The localization key of a level's name: 5 gives "%level5%".</summary>
        public static string createLevelKey(int level)
        {
            return "%level" + level + "%";
        }

        /// <summary>The localization key of a level's description: 71 gives "%level71_desc%".</summary>
        public static string createLevelDescKey(int level)
        {
            return "%level" + level + "_desc%";
        }

        /// <summary>The text with the first occurrence of oldText replaced by newText.</summary>
        public static string replaceFirst(string text, string oldText, string newText)
        {
            int index = text.IndexOf(oldText, System.StringComparison.Ordinal);
            if (index < 0)
            {
                return text;
            }
            return text.Substring(0, index) + newText + text.Substring(index + oldText.Length);
        }

        public static string formatInt(int value)
        {
            return value.ToString(_cultureInfo);
        }

        /// <summary>The value without its fraction: 12.7 gives "12".</summary>
        public static string formatAsInt(float value)
        {
            return formatInt((int)value);
        }

        /// <summary>A fraction as a whole percentage: 0.25 gives "25%".</summary>
        public static string floatToPercentString(float fraction)
        {
            return formatInt(Mathf.RoundToInt(fraction * 100f)) + "%";
        }

        /// <summary>
        /// Progress as "current/total" in whole numbers, after the localized prefix parts:
        /// (3, 10, '/', "%researched%", " ") gives "Researched 3/10".
        /// </summary>
        public static string getStatusString(float current, float total, char separator = '/', params string[] prefix)
        {
            return createLocaleString(prefix) + formatAsInt(current) + separator + formatAsInt(total);
        }

        /// <summary>A time in seconds as minutes and seconds: 75 gives "01:15".</summary>
        public static string secondsToMMSSTimeString(int seconds)
        {
            return (seconds / 60).ToString("00", _cultureInfo) + ":" + (seconds % 60).ToString("00", _cultureInfo);
        }

        public static string millisecondsToMMSSTimeString(int milliseconds)
        {
            return secondsToMMSSTimeString(milliseconds / 1000);
        }

        /// <summary>The colour's components as a vector (r, g, b, a).</summary>
        public static Vector4 vector4FromColor(Color color)
        {
            return new Vector4(color.r, color.g, color.b, color.a);
        }

        /// <summary>
        /// The colour as hex "RRGGBBAA", as fromHex reads it back: opaque red gives "FF0000FF".
        /// </summary>
        public static string toHex(this Color color)
        {
            return toHexByte(color.r) + toHexByte(color.g) + toHexByte(color.b) + toHexByte(color.a);
        }

        private static string toHexByte(float component)
        {
            return Mathf.RoundToInt(Mathf.Clamp01(component) * 255f).ToString("X2");
        }

        /// <summary>The vector as text "x,y,z", as stringToVector3 reads it back.</summary>
        public static string fromVector3(this Vector3 vector)
        {
            return vector.x.ToString(_cultureInfo) + "," + vector.y.ToString(_cultureInfo) + "," + vector.z.ToString(_cultureInfo);
        }

        /// <summary>The vector written as "x,y,z" or "(x,y,z)"; empty text gives zero.</summary>
        public static Vector3 stringToVector3(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Vector3.zero;
            }
            return SerializerHelper.vector3FromString(text);
        }

        /// <summary>
        /// Variables from text "name=value;name=value", with the given separator between name and
        /// value: "coins+100;points+5" with '+' gives coins 100 and points 5.
        /// </summary>
        public static List<CalcVar> createCalcVarList(Str text, char separator)
        {
            Str[] pairs = text.split(';');
            List<CalcVar> list = new List<CalcVar>(pairs.Length);
            for (int i = 0; i < pairs.Length; i++)
            {
                Str[] tok = pairs[i].split(separator);
                list.Add(new CalcVar(tok[0], NIMathUtils.ParseToFloat(tok[1].ToString()), 0, null));
            }
            return list;
        }
    }
}
