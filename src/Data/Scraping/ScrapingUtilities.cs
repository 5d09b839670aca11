namespace Garvelix.Aviation.Data.Scraping
{
    using System;
    using System.Text.RegularExpressions;
    using Garvelix.Mapping;

    /// <summary>
    /// Utilities to handle "dirty" data acquired while scraping websites.
    /// </summary>
    static class ScrapingUtilities
    {
        /// <summary>
        /// Regular expression for numerical latitudes.
        /// </summary>
        public static string latitudeNumbers;

        /// <summary>
        /// Regular expression for numerical longitudes.
        /// </summary>
        public static string longitudeNumbers;

        /// <summary>
        /// Regular expression for numerical latitudes.
        /// </summary>
        public static string latitudeMatch;

        /// <summary>
        /// Regular expression for numerical longitudes.
        /// </summary>
        public static string longitudeMatch;

        /// <summary>
        /// Initializes static members of the <see cref="ScrapingUtilities" /> class.
        /// </summary>
        static ScrapingUtilities()
        {
            // um espaco pode ser o seguinte: º°'’”\"'
            string space = @"(( )|º|°|°)?";
            string minute = @"(( )|’|')?";
            string second = @"(( )|”|""|'')?";
            // Latitude takes two degree digits and longitude three; minutes are always two digits,
            // seconds optional, and seconds accept either '.' or ',' as decimal separator while
            // minutes accept only '.'.
            latitudeNumbers = @"([0-9]{2})" + space + @"([0-9]{2})(\.[0-9]{1,4})?" + minute + @"(([0-9]{2})((\.|,)[0-9]{1,4})?)?" + second;
            longitudeNumbers = @"([0-9]{3})" + space + @"([0-9]{2})(\.[0-9]{1,4})?" + minute + @"(([0-9]{2})((\.|,)[0-9]{1,4})?)?" + second;
            // Hemisphere letter may lead (with an optional space) or trail, but never both.
            latitudeMatch = @"((N|S)( )?" + latitudeNumbers + @"|" + latitudeNumbers + @"(N|S))";
            longitudeMatch = @"((E|W)( )?" + longitudeNumbers + @"|" + longitudeNumbers + @"(E|W))";
        }

        /// <summary>
        /// Finds all the number of miles (NM) within a specified string.
        /// </summary>
        /// <param name="data">String containing possible NM matches.</param>
        /// <returns>
        /// An array of successful matches of NM.
        /// </returns>
        public static int[] FindNauticalMileMatches(string data)
        {
            // Up to three digits, optional space, then "NM"; cutting the last two characters and
            // trimming leaves only the number, e.g. "25 NM" gives 25.
            MatchCollection matches = Regex.Matches(data, @"\b([0-9]{1,3})( )?NM\b");
            int[] intMatches = new int[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                string match = matches[i].Value;
                intMatches[i] = int.Parse(match.Substring(0, match.Length - 2).Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }

            return intMatches;
        }

        /// <summary>
        /// Finds all the COM/NAV radio frequencies that match a specified string.
        /// </summary>
        /// <param name="data">String containing possible frequency matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation radio frequency format.
        /// </returns>
        public static decimal[] FindFrequencyMatches(string data)
        {
            // Requires three integer digits and one to three decimals, e.g. "118.705" gives
            // 118.705m; whole numbers such as "118" are not matched.
            MatchCollection matches = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})\b");
            decimal[] intMatches = new decimal[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                string match = matches[i].Value;
                intMatches[i] = decimal.Parse(match, System.Globalization.CultureInfo.InvariantCulture);
            }

            return intMatches;
        }

        /// <summary>
        /// Finds all the angles that match a specified string.
        /// </summary>
        /// <param name="data">String containing possible angle matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation angle format.
        /// </returns>
        public static float[] FindAngleMatches(string data)
        {
            // The trailing space is part of the pattern, so an angle at the very end of the text
            // is not matched; after trimming, only the degree sign remains to be cut, e.g. "123.5°
            // " gives 123.5.
            MatchCollection matches = Regex.Matches(data, @"\b([0-9]{3})(\.[0-9]{1,3})(º|°)( )\b");
            float[] intMatches = new float[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                string match = matches[i].Value.Trim();
                intMatches[i] = float.Parse(match.Substring(0, match.Length - 1), System.Globalization.CultureInfo.InvariantCulture);
            }

            return intMatches;
        }

        /// <summary>
        /// Finds all the altitudes that match a specified string.
        /// </summary>
        /// <param name="data">String containing possible altitude matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation altitude format.
        /// </returns>
        public static float[] FindAltitudeMatches(string data)
        {
            // Units are case-sensitive here (FT, ft, M, m only), while the suffix checks below
            // ignore case.
            MatchCollection matches = Regex.Matches(data, @"\b([0-9]{1,5})(\.[0-9]{1,4})?( )?(FT|ft|M|m)\b");
            float[] altitudes = new float[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                string match = matches[i].Value;
                bool convert = false;
                if (match.EndsWith("FT", StringComparison.InvariantCultureIgnoreCase))
                {
                    match = match.Substring(0, match.Length - 2).Trim();
                }
                else if (match.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
                {
                    match = match.Substring(0, match.Length - 1).Trim();
                    convert = true;
                }

                altitudes[i] = float.Parse(match, System.Globalization.CultureInfo.InvariantCulture);
                if (convert)
                {
                    // Metres become feet by dividing by 0.3048, e.g. 1000 m gives about 3280.84.
                    altitudes[i] /= 0.3048f;
                }
            }

            return altitudes;
        }

        /// <summary>
        /// Finds all the coordinates that match a specified string.
        /// </summary>
        /// <param name="data">String containing possible coordinate matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation coordinate format.
        /// </returns>
        public static EarthPosition[] FindCleanCoordinateMatches(string data)
        {
            MatchCollection coordinateMatches = FindCoordinateMatches(data);
            EarthPosition[] coordinates;
            if (coordinateMatches.Count != 0)
            {
                coordinates = new EarthPosition[coordinateMatches.Count];
                for (int i = 0; i < coordinateMatches.Count; i++)
                {
                    coordinates[i] = EarthPosition.ParseForgiving(CleanCoordinate(coordinateMatches[i].Value));
                    // A single unparseable coordinate discards all results, so callers get either
                    // every position or none.
                    if (coordinates[i] == EarthPosition.Unknown)
                    {
                        return new EarthPosition[0];
                    }
                }
            }
            else
            {
                // Fallback for texts where latitudes and longitudes are not adjacent; they are
                // paired by order, so it only runs when both counts are equal and non-zero.
                MatchCollection latitudeMatches = Regex.Matches(data, @"\b" + latitudeMatch + @"\b");
                MatchCollection longitudeMatches = Regex.Matches(data, @"\b" + longitudeMatch + @"\b");
                if (latitudeMatches.Count != 0 && longitudeMatches.Count == latitudeMatches.Count)
                {
                    coordinates = new EarthPosition[latitudeMatches.Count];
                    for (int i = 0; i < latitudeMatches.Count; i++)
                    {
                        coordinates[i] = EarthPosition.ParseForgiving(CleanCoordinate(latitudeMatches[i].Value + " " + longitudeMatches[i].Value));
                        if (coordinates[i] == EarthPosition.Unknown)
                        {
                            return new EarthPosition[0];
                        }
                    }
                }
                else
                {
                    return new EarthPosition[0];
                }
            }

            return coordinates;
        }

        /// <summary>
        /// Finds all the vertical position (i.e. flight level, feet above ground level or
        /// feet above mean sea level) that match a specified string.
        /// </summary>
        /// <param name="data">String containing possible vertical position matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation flight level format.
        /// </returns>
        public static MatchCollection FindVerticalPositionMatches(string data)
        {
            string restrictedFlightLevelFormat = @"(FL( )?([0-9]{2,3}))";
            string feetFormat = @"(([0-9]{2,5})( )?((FT AGL)|(FT ASFC)|FT|AMSL|MSL|AGL))";
            // The text is upper-cased before matching, so returned values are upper-case and
            // indices refer to the upper-cased copy.
            return Regex.Matches(data.ToUpper(), @"\b(" + restrictedFlightLevelFormat + @"|" + feetFormat + @"|SFC|GND|UNL|MSL)\b");
        }

        /// <summary>
        /// Cleans a vertical position by putting it in a canonical form.
        /// </summary>
        /// <param name="data">Vertical position in a friendly format.</param>
        /// <returns>
        /// Vertical position in a canonical form.
        /// </returns>
        public static string CleanVerticalPosition(string data)
        {
            if (data.StartsWith("FL", StringComparison.InvariantCultureIgnoreCase))
            {
                // Flight levels are normalised by removing spaces, e.g. "fl 95" becomes "FL95".
                return data.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Replace(" ", string.Empty);
            }
            else
            {
                if (data.EndsWith("FT AGL", StringComparison.InvariantCultureIgnoreCase))
                {
                    data = data.Substring(0, data.Length - 6).Trim() + " AGL";
                }
                // Both "FT AGL" and "FT ASFC" end up as " AGL", e.g. "500FT ASFC" becomes "500
                // AGL"; other forms are returned unchanged.
                if (data.EndsWith("FT ASFC", StringComparison.InvariantCultureIgnoreCase))
                {
                    data = data.Substring(0, data.Length - 7).Trim() + " AGL";
                }
            }

            return data;
        }

        /// <summary>
        /// Finds all the geographic coordinates (latitude/longitude) that match a specified
        /// string.
        /// </summary>
        /// <param name="data">String containing possible coordinate matches.</param>
        /// <returns>
        /// An array of successful matches of a generic aviation coordinate format.
        /// </returns>
        public static MatchCollection FindCoordinateMatches(string data)
        {
            // Allows an optional comma, space and slash, in that order, between latitude and
            // longitude.
            var regex = @"\b" + latitudeMatch + @"(,)?( )?(/)?" + longitudeMatch + @"\b";
            return Regex.Matches(data, regex);
        }

        /// <summary>
        /// Cleans a geographic coordinate by putting it in a canonical form.
        /// </summary>
        /// <param name="originalCoordinate">Geographic coordinate in a friendly format.</param>
        /// <returns>
        /// Geographic coordinate in a canonical form.
        /// </returns>
        public static string CleanCoordinate(string originalCoordinate)
        {
            // A comma directly after N or S is the separator between latitude and longitude, so it
            // is parked as "N^" or "S^" while every other comma becomes a decimal point, then
            // restored.
            originalCoordinate = originalCoordinate.Replace("N,", "N^").Replace("S,", "S^").Replace(",", ".").Replace("N^", "N,").Replace("S^", "S,");
            // Read before non-coordinate characters are stripped, so index 2 still reflects the
            // raw match; a match shorter than three characters throws.
            bool startsWithOneDigitCoordinates = originalCoordinate[2] == ' ';
            string cleaned = string.Empty;
            for (int i = 0; i < originalCoordinate.Length; i++)
            {
                if (char.IsDigit(originalCoordinate, i) || originalCoordinate[i] == 'N' || originalCoordinate[i] == 'S' ||
                        originalCoordinate[i] == 'E' || originalCoordinate[i] == 'W' || originalCoordinate[i] == '.')
                {
                    cleaned += originalCoordinate[i];
                }
            }

            // Trailing hemisphere letters (e.g. "4530N01230E") split after the N/S letter; leading
            // letters (e.g. "N4530E01230") split before the E/W letter. Either way the result
            // holds one space between latitude and longitude.
            if (cleaned.EndsWith("E") || cleaned.EndsWith("W"))
            {
                int pos = cleaned.IndexOfAny(new char[] { 'N', 'S' });
                if (pos != -1)
                {
                    cleaned = cleaned.Substring(0, pos + 1) + " " + cleaned.Substring(pos + 1);
                }
            }
            else
            {
                int pos = cleaned.IndexOfAny(new char[] { 'E', 'W' });
                if (pos != -1)
                {
                    cleaned = cleaned.Substring(0, pos) + " " + cleaned.Substring(pos);
                }
            }

            int spacePos = cleaned.IndexOf(' ');
            // A dot left just before the space comes from a trailing decimal separator and is
            // dropped; when there is a space, spacePos is never 0, because a digit or hemisphere
            // letter always precedes it.
            if (spacePos != -1 && cleaned[spacePos - 1] == '.')
            {
                cleaned = cleaned.Substring(0, spacePos - 1) + cleaned.Substring(spacePos);
            }

            // The space position is the length of the latitude part; the two lengths differ by
            // one when the latitude part is one character shorter than the longitude part.
            int latitudeLength = cleaned.IndexOf(' ');
            int longitudeLength = cleaned.Length - latitudeLength - 1;
            if (latitudeLength != longitudeLength - 1)
            {
                if (startsWithOneDigitCoordinates && latitudeLength - 2 == longitudeLength - 1)
                {
                    // Drops the first two characters when the raw text had a space at index 2 and
                    // the latitude part is two characters longer than the expected balance.
                    cleaned = cleaned.Substring(2);
                }
            }

            return cleaned;
        }
    }
}
