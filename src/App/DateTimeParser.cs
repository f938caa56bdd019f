/*
 * Turns HTTP-style date strings into local DateTime values. It first strips a trailing
 * parenthesised comment and a three-letter weekday prefix. A numeric or known US zone suffix
 * becomes an hour and minute offset and is replaced by "GMT". It pads a one-digit day and expands
 * a two-digit year. It then parses the one fixed format, applies the offset to reach UTC and
 * converts to local time.
 */
using System;
using System.Collections;
using System.Globalization;

namespace App
{
    /// <summary>
    /// Parses date strings in HTTP header format.
    /// </summary>
    public static class DateTimeParser
    {
        /// <summary>
        /// Maps a zone abbreviation to its signed hour offset from UTC.
        /// </summary>
        private static readonly Hashtable _timeZones;

        private static readonly CultureInfo _cultureInfo;

        static DateTimeParser()
        {
            _timeZones = new Hashtable();
            // A fixed US culture keeps month abbreviations such as "Nov" parseable whatever the
            // machine's locale.
            _cultureInfo = new CultureInfo("en-us");
            _timeZones["EST"] = -5;
            _timeZones["EDT"] = -4;
            _timeZones["CST"] = -6;
            _timeZones["CDT"] = -5;
            _timeZones["MST"] = -7;
            _timeZones["MDT"] = -6;
            _timeZones["PST"] = -8;
            _timeZones["PDT"] = -7;
        }

        public static DateTime ParseHttpDate(string value)
        {
            if (value.EndsWith(")"))
            {
                int parenIndex = value.LastIndexOf("(");
                if (parenIndex >= 0)
                {
                    value = value.Substring(0, parenIndex).Trim();
                }
            }
            // "Sun, 06 Nov 1994 …" becomes "06 Nov 1994 …"; the test needs the comma at index 3
            // after three letters.
            if (value.IndexOf(",") == 3 && char.IsLetter(value, 0) && char.IsLetter(value, 1) && char.IsLetter(value, 2))
            {
                value = value.Substring(4).Trim();
            }
            int offsetHours = 0;
            int offsetMinutes = 0;
            int lastSpace = value.LastIndexOf(' ');
            if (lastSpace >= 0)
            {
                string zone = value.Substring(lastSpace + 1);
                if (zone[0] == '+' || zone[0] == '-')
                {
                    // The sign is inverted so that adding the offset yields UTC: "+0200" gives −2
                    // h, and "-0530" gives +5 h +30 min. The suffix must have at least five
                    // characters or Substring throws.
                    int sign = ((zone[0] == '-') ? 1 : (-1));
                    offsetHours = ni.utils.math.NIMathUtils.ParseToInt(zone.Substring(1, 2)) * sign;
                    offsetMinutes = ni.utils.math.NIMathUtils.ParseToInt(zone.Substring(3, 2)) * sign;
                    value = value.Substring(0, lastSpace + 1) + "GMT";
                }
                else if (_timeZones[zone] != null)
                {
                    // Named US zones are given in hours only, and they are inverted to convert to
                    // UTC, as for numeric offsets.
                    offsetHours = -(int)_timeZones[zone];
                    value = value.Substring(0, lastSpace + 1) + "GMT";
                }
            }
            string[] parts = value.Split(' ');
            bool changed = false;
            // "6 Nov 1994" becomes "06 Nov 1994" to match the "dd" in the format.
            if (parts.Length >= 1 && parts[0].Length == 1)
            {
                parts[0] = "0" + parts[0];
                changed = true;
            }
            if (parts.Length >= 3 && parts[2].Length == 2)
            {
                // Two-digit years are expanded through the culture's "yy" rule.
                parts[2] = DateTime.ParseExact(parts[2], "yy", _cultureInfo).Year.ToString();
                changed = true;
            }
            if (changed)
            {
                value = string.Join(" ", parts);
            }
            // Any input that does not match this exact layout throws FormatException.
            DateTime dateTime = DateTime.ParseExact(value, "dd MMM yyyy HH':'mm':'ss 'GMT'", _cultureInfo);
            dateTime = dateTime.AddHours(offsetHours);
            dateTime = dateTime.AddMinutes(offsetMinutes);
            // ParseExact leaves the Kind unspecified, which ToLocalTime treats as UTC.
            return dateTime.ToLocalTime();
        }
    }
}
