/*
 * A recursive-descent reader. Parse hands the text to parseValue, which skips whitespace and picks
 * a reader by the first character, and parseObject and parseArray call parseValue again for each
 * member or element. All readers share one position index passed by ref, and each leaves it just
 * past what it consumed. A reader that meets bad input returns null and every caller passes that
 * null straight up, so one error anywhere makes Parse give null, with no partial tree.
 */
namespace ni.utils.json.decode
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Reads standard JSON text into a tree: objects, arrays, strings with their escapes
    /// (\uXXXX included), numbers, true, false and null. A whole number that fits a long becomes
    /// a JSONLong, any other number a JSONNumber.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Returns null when the text is not one JSON value with nothing but whitespace around it,
        /// such as empty text, a missing bracket or quote, or a trailing comma. It never throws
        /// for bad text, so callers check for null.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            int position = 0;
            JSONNode node = parseValue(text, ref position);
            if (node == null)
                return null;

            skipWhitespace(text, ref position);
            // Text left after the value fails the whole parse. For "[1] x" the array ends at index
            // 3 and whitespace is skipped to 4; 4 is not the length 5, so the result is null.
            return position == text.Length ? node : null;
        }

        private static void skipWhitespace(string text, ref int position)
        {
            // Only space, tab, line feed and carriage return are skipped, the four JSON whitespace
            // characters. Any other character, such as a form feed, stops here and is then
            // rejected by the caller.
            while (position < text.Length)
            {
                char c = text[position];
                if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
                    return;
                position++;
            }
        }

        private static JSONNode parseValue(string text, ref int position)
        {
            skipWhitespace(text, ref position);
            // Empty text, or text of only whitespace, has no value, so the result is null.
            if (position >= text.Length)
                return null;

            char c = text[position];
            switch (c)
            {
                case '{':
                    return parseObject(text, ref position);
                case '[':
                    return parseArray(text, ref position);
                case '"':
                    string value = parseString(text, ref position);
                    return value == null ? null : new JSONString(value);
                case 't':
                    // parseWord checks only the word itself. "trueX" matches here and the stray X
                    // is rejected by the caller's next check, as in "[nulls]", where s is neither
                    // ',' nor ']'.
                    return parseWord(text, ref position, "true") ? new JSONBool(true) : null;
                case 'f':
                    return parseWord(text, ref position, "false") ? new JSONBool(false) : null;
                case 'n':
                    return parseWord(text, ref position, "null") ? new JSONNull() : null;
                default:
                    // A number must start with '-' or a digit; a leading '+' or '.' falls through
                    // to null.
                    if (c == '-' || (c >= '0' && c <= '9'))
                        return parseNumber(text, ref position);
                    return null;
            }
        }

        private static JSONNode parseObject(string text, ref int position)
        {
            JSONObject jsonObject = new JSONObject();
            position++; // '{'
            skipWhitespace(text, ref position);
            // An empty object is handled before the loop because the loop demands a key first.
            if (position < text.Length && text[position] == '}')
            {
                position++;
                return jsonObject;
            }

            while (true)
            {
                skipWhitespace(text, ref position);
                // Keys must be quoted strings. This check also rejects a trailing comma:
                // "{"a":1,}" reaches here with '}' after the comma.
                if (position >= text.Length || text[position] != '"')
                    return null;
                string key = parseString(text, ref position);
                if (key == null)
                    return null;

                skipWhitespace(text, ref position);
                if (position >= text.Length || text[position] != ':')
                    return null;
                position++;

                JSONNode value = parseValue(text, ref position);
                if (value == null)
                    return null;
                jsonObject.Add(key, value);

                skipWhitespace(text, ref position);
                if (position >= text.Length)
                    return null;
                // Reads and consumes the separator: '}' ends the object, ',' loops back for
                // another member, and anything else fails.
                char c = text[position++];
                if (c == '}')
                    return jsonObject;
                if (c != ',')
                    return null;
            }
        }

        private static JSONNode parseArray(string text, ref int position)
        {
            JSONArray jsonArray = new JSONArray();
            position++; // '['
            skipWhitespace(text, ref position);
            if (position < text.Length && text[position] == ']')
            {
                position++;
                return jsonArray;
            }

            while (true)
            {
                // After a comma parseValue must find another element, so "[1,]" fails on ']',
                // which no value begins with.
                JSONNode value = parseValue(text, ref position);
                if (value == null)
                    return null;
                jsonArray.Add(value);

                skipWhitespace(text, ref position);
                if (position >= text.Length)
                    return null;
                char c = text[position++];
                if (c == ']')
                    return jsonArray;
                if (c != ',')
                    return null;
            }
        }

        /// <summary>
        /// Starts at the opening quote and ends after the closing one. Null for an unknown escape,
        /// a bad \u escape, a control character or a missing closing quote.
        /// </summary>
        private static string parseString(string text, ref int position)
        {
            position++; // '"'
            // start marks the beginning of the run of plain characters not yet copied; it is reset
            // after each escape.
            int start = position;
            // Text without escapes is taken in one piece; the builder is made at the first '\'.
            StringBuilder builder = null;
            while (position < text.Length)
            {
                char c = text[position];
                if (c == '"')
                {
                    // Without escapes the result is one Substring; with them, the last plain run
                    // is appended after the last escape.
                    string result = builder == null
                        ? text.Substring(start, position - start)
                        : builder.Append(text, start, position - start).ToString();
                    position++;
                    return result;
                }

                // JSON requires raw characters below space, such as a literal tab or line break,
                // to be escaped, so the string fails.
                if (c < ' ')
                    return null;

                if (c != '\\')
                {
                    position++;
                    continue;
                }

                if (builder == null)
                    builder = new StringBuilder();
                // Copies the plain run before the backslash so the escaped character lands in
                // order.
                builder.Append(text, start, position - start);
                position++;
                if (position >= text.Length)
                    return null;

                char escape = text[position++];
                switch (escape)
                {
                    case '"': builder.Append('"'); break;
                    case '\\': builder.Append('\\'); break;
                    case '/': builder.Append('/'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        int code;
                        if (position + 4 > text.Length
                            || int.TryParse(text.AsSpan(position, 4), NumberStyles.AllowHexSpecifier,
                                CultureInfo.InvariantCulture, out code) == false)
                            return null;
                        builder.Append((char) code);
                        position += 4;
                        break;
                    default:
                        return null;
                }
                start = position;
            }

            // The text ended before a closing quote.
            return null;
        }

        private static bool parseWord(string text, ref int position, string word)
        {
            // Compares at most word.Length characters from position, so text that ends early, such
            // as "tru", compares unequal and fails.
            if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
                return false;
            position += word.Length;
            return true;
        }

        /// <summary>
        /// -?(0|[1-9][0-9]*)(.[0-9]+)?([eE][+-]?[0-9]+)?
        /// </summary>
        private static JSONNode parseNumber(string text, ref int position)
        {
            int start = position;
            // A lone '-', or one followed by a non-digit, fails below because skipDigits finds no
            // digits.
            if (text[position] == '-')
                position++;

            // A leading 0 is taken alone, since JSON allows no leading zeros. "012" reads as 0,
            // and the 1 left behind then fails the caller.
            if (position < text.Length && text[position] == '0')
                position++;
            else if (skipDigits(text, ref position) == 0)
                return null;

            // whole stays true only when there is neither a fraction nor an exponent, so "1.0" and
            // "1e2" become JSONNumber even though their values are whole.
            bool whole = true;
            if (position < text.Length && text[position] == '.')
            {
                whole = false;
                position++;
                // At least one digit must follow the point, so "1." fails.
                if (skipDigits(text, ref position) == 0)
                    return null;
            }

            if (position < text.Length && (text[position] == 'e' || text[position] == 'E'))
            {
                whole = false;
                position++;
                if (position < text.Length && (text[position] == '+' || text[position] == '-'))
                    position++;
                if (skipDigits(text, ref position) == 0)
                    return null;
            }

            string number = text.Substring(start, position - start);
            long longValue;
            // A whole number beyond long's range, such as 9223372036854775808, fails TryParse and
            // falls through to a double. "-0" parses as long 0, losing its sign.
            if (whole && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
                return new JSONLong(longValue);

            return new JSONNumber(double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns how many digits were passed, so callers can require at least one.
        /// </summary>
        private static int skipDigits(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && text[position] >= '0' && text[position] <= '9')
                position++;
            return position - start;
        }
    }
}
