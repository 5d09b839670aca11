using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// A Metar is a weather report
    /// </summary>
    /// <remarks>
    /// Use the <see cref="Parse"/> method to parse an encoded metar
    /// </remarks>
    public class Metar
    {
        /// <summary>
        /// Use the <see cref="Parse"/> method to create new Metar objects
        /// </summary>
        private Metar()
        {
            this.cloudLayers = new List<CloudInformation>();
            this.weatherInformation = new List<WeatherInformation>();
            this.visibilityInformation = new List<VisibilityInformation>();
            this.runwayVisualRanges = new List<RunwayVisualRange>();
        }

        /// <summary>
        /// Determines whether this weather report should be discarded
        /// </summary>
        public bool ShouldDiscard()
        {
            // Discard data entries that are older than 9 hours			
            return (DateTime.UtcNow - this.Observed).TotalHours >= 9;
        }

        private IcaoEntity entity;
        /// <summary>
        /// MinValue means no time has been found yet. Parse uses this to let a date prefix win over
        /// the DDHHMMZ group and to reject reports without a time.
        /// </summary>
        private DateTime observed = DateTime.MinValue;
        private DateTime recorded = DateTime.UtcNow;

        // undecoded tokens
        private string undecodedTokens;

        private WindInformation wind;
        private VerticalVisibility verticalVisibility;

        // layers of cloud in the atmosphere
        private List<CloudInformation> cloudLayers;

        // layers of weather in the atmosphere
        private List<WeatherInformation> weatherInformation;

        // List of visibility information
        private List<VisibilityInformation> visibilityInformation;

        private TemperatureInformation temperatureInformation;

        /// <summary>
        /// Gets the undecoded tokens.
        /// </summary>
        public string UndecodedTokens
        {
            get { return this.undecodedTokens; }
            private set { this.undecodedTokens = value; }
        }

        private void AddUndecodedToken(string part)
        {
            if (this.UndecodedTokens == null)
            {
                this.UndecodedTokens = part;
            }
            else
            {
                this.UndecodedTokens = this.UndecodedTokens + " " + part;
            }
        }

        private string text = string.Empty;

        /// <summary>
        /// Parses an encoded Metar
        /// </summary>
        /// <exception cref="FormatException">If the metar could not be correctly parsed</exception>
        public static Metar Parse(string originalData)
        {
            Metar newMetar = new Metar();

            // Embedded NUL characters are removed first so that they neither break the prefix
            // check nor end up in a token.
            originalData = originalData.Replace("\0", "");

            string metarData = originalData.Trim();

            // Does the line contain a date & time prefix?
            if (metarData.Length > 17 && metarData[16] == '\r' && metarData[17] == '\n')
            {
                // Try to read the prefix
                string metarDataDate = metarData.Substring(0, 16);
                if (Regex.IsMatch(metarDataDate, @"^([0-9]{4})/([0-9]{2})/([0-9]{2}) ([0-9]{2}):([0-9]{2})$"))
                {
                    DateTime parsedObservedDate = DateTime.ParseExact(metarDataDate, "yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                    parsedObservedDate = System.DateTime.SpecifyKind(parsedObservedDate, System.DateTimeKind.Utc);
                    newMetar.observed = parsedObservedDate;

                    metarData = metarData.Substring(18);
                }
            }

            // The stored text keeps the original visibility groups, because the fraction rewrite
            // below happens after this point.
            newMetar.text = metarData;
            metarData = metarData.Replace("\r\n", "\n");

            // Must run before splitting, because "1 1/2SM" spans two space-separated tokens.
            metarData = Metar.ReplaceAmericanFractionalVisibilityGroup(metarData);

            string[] parts = metarData.Split(new char[] { ' ', '\n', '\r' });

            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];

                // Remove separator signs
                string currentPart = part;
                bool isMaintenanceIndicatorGroup = true;
                for (int j = 0; j < currentPart.Length; j++)
                {
                    if (currentPart[j] != '/')
                    {
                        isMaintenanceIndicatorGroup = false;
                        break;
                    }
                }
                // Empty tokens from repeated separators and groups made only of slashes, such as
                // "////", are skipped.
                if (isMaintenanceIndicatorGroup || currentPart.Length == 0) continue;

                // Matches anywhere in the token, so everything after remarks or a trend group is
                // ignored. That includes tokens that merely contain one of these words.
                if (Regex.IsMatch(currentPart, @"RMK|TEMPO|BECMG|INTER|NOSIG"))
                {
                    // Stop parsing after the remarks section
                    break;
                }
                else if (currentPart == "METAR" || currentPart == "SPECI" || currentPart == "COR" || currentPart == "AMD")
                {
                    // Skip
                }
                else if (currentPart == "WS" && i < parts.Length - 1 && parts[(i + 1)].StartsWith("RWY"))
                {
                    // Windshear alert!
                    string additionalAlert = "Windshear runway " + parts[(i + 1)].Substring(3);
                    newMetar.AdditionalAlerts.Add(additionalAlert);

                    i++;
                }
                else if (Regex.IsMatch(currentPart, @"^[A-Z]{4}$", RegexOptions.IgnoreCase) && newMetar.Entity == null)
                {
                    // It's an ICAO identifier, actually
                    newMetar.entity = IcaoEntity.GetIcaoEntity(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase))
                {
                    // First match is forecast day of month
                    // Second match is forecast hour
                    // Third match is forecast minutes
                    if (newMetar.observed == System.DateTime.MinValue)
                    {
                        newMetar.observed = ParseWeatherReportMonthHourMinute(currentPart.Substring(0, currentPart.Length - 1));
                    }
                }
                else if (Regex.IsMatch(currentPart, @"^([0-9]{3}|VRB|///)([0-9]{2,3}|//)G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase))
                {
                    // Wind data
                    newMetar.wind = WindInformation.Parse(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^([0-9]{3})V([0-9]{3})$", RegexOptions.IgnoreCase) && newMetar.wind != null)
                {
                    // Wind direction variation
                    newMetar.wind.ParseVariable(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^([0-9]{4})(N|E|W|S|NE|NW|SE|SW|NDV)?$") ||
                    Regex.IsMatch(currentPart, @"^([0-9]{1,2})(/[0-9]{1,2})?SM$") ||
                    Regex.IsMatch(currentPart, @"^([0-9]{1,2})KM$"))
                {
                    // Visibility information
                    VisibilityInformation visInfo = VisibilityInformation.Parse(currentPart);
                    // The first visibility without a direction becomes the prevailing visibility.
                    // Every visibility group is still added to the list.
                    if (!visInfo.DirectionSpecified && newMetar.prevailingVisibility == null)
                    {
                        newMetar.prevailingVisibility = visInfo;
                    }

                    newMetar.Visibility.Add(visInfo);
                }
                else if (Regex.IsMatch(currentPart, @"^R([0-9]{2})([A-Z]{1})?/((M|P)?([0-9]{3,4}))(V(M|P)?([0-9]{3,4}))?(D|U|N)?(FT)?$"))
                {
                    // Runway visual range
                    RunwayVisualRange rvr = RunwayVisualRange.Parse(currentPart);
                    if (rvr != null)
                    {
                        newMetar.runwayVisualRanges.Add(rvr);
                    }
                }
                else if (Regex.IsMatch(currentPart, @"^Q(([0-9]{3,4})|////)$"))
                {
                    // QNH air pressure in hectopascals (or millibars)
                    if (currentPart != "Q////")
                    {
                        newMetar.Qnh = float.Parse(currentPart.Substring(1), CultureInfo.InvariantCulture);
                    }
                }
                else if (Regex.IsMatch(currentPart, @"^A([0-9]{4})$"))
                {
                    // A is inches of mercury
                    newMetar.Qnh = float.Parse(currentPart.Substring(1), CultureInfo.InvariantCulture) * 0.338637f;
                }
                else if (Regex.IsMatch(currentPart, @"^" + CloudInformation.Regex + @"$", RegexOptions.IgnoreCase))
                {
                    // cloud information
                    CloudInformation cloudInfo = CloudInformation.Parse(currentPart);
                    if (cloudInfo != null)
                    {
                        newMetar.cloudLayers.Add(cloudInfo);
                    }
                }
                else if (Regex.IsMatch(currentPart, @"^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase))
                {
                    // vertical visibility
                    newMetar.verticalVisibility = VerticalVisibility.Parse(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^" + TemperatureInformation.Regex + @"$"))
                {
                    // Temperature/dew point
                    newMetar.temperatureInformation = TemperatureInformation.Parse(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^(VC|RE)?(-|\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$"))
                {
                    // temporary weather information
                    newMetar.weatherInformation.AddRange(WeatherInformation.Parse(currentPart));
                }
                else if (Regex.IsMatch(currentPart, @"NSC"))
                {
                    // No significant cloud
                    newMetar.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;
                }
                else if (currentPart == "AUTO")
                {
                    // Automated observation
                    newMetar.Automatic = true;
                }
                else if (Regex.IsMatch(currentPart, @"(COR|RTD|CC[A-Z]|RR[A-Z])"))
                {
                    // Special code
                }
                else if (Regex.IsMatch(currentPart, @"CAVOK"))
                {
                    // Ceiling and Visibility OK
                    // chances are there may be no cloud below 5000 ft (or minimum sector altitude) and more than 10km visibility
                    newMetar.CloudCoverage |= CloudCoverageDescription.Cavok;
                }
                else if (Regex.IsMatch(currentPart, @"^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase))
                {
                    newMetar.CloudCoverage |= CloudCoverageDescription.SkyClear;
                }
                else if (Regex.IsMatch(currentPart, @"^(BLACK)?(BLU|WHT|GRN|YLO(1|2)?|AMB|RED)$", RegexOptions.IgnoreCase))
                {
                    // Military color code
                    newMetar.MilitaryColorCode = ParseMilitaryColorCode(currentPart);
                }
                else if (Regex.IsMatch(currentPart, @"^([0-9]{2})((([0-9]{1}|/)([0-9]{1}|/)([0-9]{2}|//))|CLRD)(([0-9]{2})|//)$", RegexOptions.IgnoreCase))
                {
                    newMetar.AddUndecodedToken(currentPart);
                }
                else if (currentPart == "SNOCLO")
                {
                    newMetar.ClosedDueSnow = true;
                }
                else
                {
                    newMetar.AddUndecodedToken(currentPart);
                }
            }

            // A report without a station or an observation time cannot be placed in time or space,
            // so it is dropped.
            if (newMetar.Entity == null || newMetar.observed == DateTime.MinValue)
            {
                newMetar = null;
            }

            return newMetar;
        }

        /// <summary>
        /// Returns the text of the weather report
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }

        /// <summary>
        /// Rewrites a whole-plus-fraction statute-mile group into a four-digit metre value that the
        /// visibility regex accepts. For example, "1 1/2SM" becomes 1.5 * 1609.344 = 2414.016,
        /// written as "2414".
        /// </summary>
        internal static string ReplaceAmericanFractionalVisibilityGroup(string metarData)
        {
            Match americanVisibilityMatch = Regex.Match(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b");
            if (americanVisibilityMatch.Success)
            {
                // Need to replace
                float realNumber = int.Parse(americanVisibilityMatch.Value.Substring(0, 1)) + (float)int.Parse(americanVisibilityMatch.Value.Substring(2, 1)) / int.Parse(americanVisibilityMatch.Value.Substring(4, 1));
                realNumber *= 1609.344f; // convert to meters
                metarData = Regex.Replace(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b", realNumber.ToString("0000"));
            }

            return metarData;
        }

        /// <summary>
        /// Parses the special military color code
        /// </summary>
        /// <param name="code">The encoded color code</param>
        private static MilitaryColorCode ParseMilitaryColorCode(string code)
        {
            // The length check keeps a bare "BLACK" unchanged so it maps to Black. "BLACKRED" is
            // reduced to "RED".
            if (code.StartsWith("BLACK") && code.Length > 5)
            {
                // some ANSP's use BLACK prefix for color codes
                code = code.Substring(5);
            }

            switch (code)
            {
                case "BLACK":
                    return MilitaryColorCode.Black;
                case "BLU":
                    return MilitaryColorCode.Blue;
                case "WHT":
                    return MilitaryColorCode.White;
                case "GRN":
                    return MilitaryColorCode.Green;
                case "YLO":
                case "YLO1":
                case "YLO2":
                    return MilitaryColorCode.Yellow;
                case "AMB":
                    return MilitaryColorCode.Amber;
                case "RED":
                    return MilitaryColorCode.Red;
                default:
                    Console.WriteLine(code);
                    throw new NotSupportedException();
            }
        }

        private MilitaryColorCode militaryColorCode;

        private List<string> additionalAlerts;

        private CloudCoverageDescription ft;
        private float qnh = float.NaN;
        private bool closedDueSnow;


        /// <summary>
        /// Gets a collection of runway visual ranges
        /// </summary>
        public System.Collections.Generic.ICollection<RunwayVisualRange> RunwayVisualRanges
        {
            get { return this.runwayVisualRanges; }
        }



        /// <summary>
        /// Gets a list of runway visual ranges
        /// </summary>
        private List<RunwayVisualRange> runwayVisualRanges;

        /// <summary>
        /// The prevailing visibility
        /// </summary>
        private VisibilityInformation prevailingVisibility;

        /// <summary>
        /// Gets the prevailing visibility information
        /// </summary>
        public VisibilityInformation PrevailingVisibility
        {
            get { return this.prevailingVisibility; }
        }

        /// <summary>
        /// Gets a list of visibility information
        /// </summary>
        public List<VisibilityInformation> Visibility
        {
            get { return this.visibilityInformation; }
        }

        /// <summary>
        /// The forecast ADRSP/ANSP/weather station
        /// </summary>
        public IcaoEntity Entity
        {
            get { return this.entity; }
        }

        /// <summary>
        /// Date/time on which the server has recorded these weather details
        /// </summary>
        public DateTime Recorded
        {
            get { return this.recorded; }
        }

        /// <summary>
        /// Date/time on which the report was observed
        /// </summary>
        public DateTime Observed
        {
            get { return this.observed; }
        }

        /// <summary>
        /// The current wind
        /// </summary>
        public WindInformation Wind
        {
            get { return this.wind; }
        }

        /// <summary>
        /// QNH in hectopascals
        /// </summary>
        public float Qnh
        {
            get { return this.qnh; }
            private set { this.qnh = value; }
        }

        /// <summary>
        /// Gets a collection of cloud layers
        /// </summary>
        public System.Collections.Generic.ICollection<CloudInformation> CloudLayers
        {
            get { return this.cloudLayers; }
        }

        /// <summary>
        /// Gets a collection of weather details
        /// </summary>
        public System.Collections.Generic.ICollection<WeatherInformation> Weather
        {
            get { return this.weatherInformation; }
        }

        /// <summary>
        /// Gets the current temperature and dew point
        /// </summary>
        public TemperatureInformation TemperatureInformation
        {
            get { return this.temperatureInformation; }
        }

        /// <summary>
        /// Is the airport closed due to snow?
        /// </summary>
        public bool ClosedDueSnow
        {
            get { return this.closedDueSnow; }
            private set { this.closedDueSnow = value; }
        }

        /// <summary>
        /// Whether or not this weather report is automatically generated
        /// </summary>
        public bool Automatic
        {
            get { return this.automatic; }
            private set { this.automatic = value; }
        }

        /// <summary>
        /// Gets the vertical visibility
        /// </summary>
        public VerticalVisibility VerticalVisibility
        {
            get { return this.verticalVisibility; }
        }

        /// <summary>
        /// Gets the cloud coverage
        /// </summary>
        public CloudCoverageDescription CloudCoverage
        {
            get { return this.ft; }
            private set { this.ft = value; }
        }

        /// <summary>
        /// Gets the special military color code
        /// </summary>
        public MilitaryColorCode MilitaryColorCode
        {
            get { return this.militaryColorCode; }
            private set { this.militaryColorCode = value; }
        }

        /// <summary>
        /// Gets a collection of attention-drawing alerts that the pilot should be aware of
        /// </summary>
        public List<string> AdditionalAlerts
        {
            get
            {
                // Created on first access, so this property never returns null.
                if (additionalAlerts == null)
                {
                    additionalAlerts = new List<string>();
                }

                return additionalAlerts;
            }
        }

        private bool automatic;

        /// <summary>
        /// Parses a metar date time (format day-hour-minute)
        /// </summary>
        /// <param name="monthHourMinute"></param>
        public static DateTime ParseWeatherReportMonthHourMinute(string monthHourMinute)
        {
            DateTime parsedTime = Metar.ParseWeatherReportMonth(monthHourMinute.Substring(0, 2));

            parsedTime = new DateTime(parsedTime.Year, parsedTime.Month, parsedTime.Day, int.Parse(monthHourMinute.Substring(2, 2)), int.Parse(monthHourMinute.Substring(4, 2)), 0);
            parsedTime = System.DateTime.SpecifyKind(parsedTime, System.DateTimeKind.Utc);

            return parsedTime;
        }

        /// <summary>
        /// Parses a weather report month and day
        /// </summary>
        /// <param name="dayOfMonth"></param>
        public static DateTime ParseWeatherReportMonth(string dayOfMonth)
        {
            // Reports carry only the day of the month, so the month and year are inferred from the
            // current UTC date.
            DateTime parsedDate = DateTime.UtcNow.Date;
            int parsedDay = int.Parse(dayOfMonth);

            DateTime tomorrow = parsedDate.AddDays(1);

            // A day equal to tomorrow's date is taken as tomorrow. This allows for reports stamped
            // just after midnight UTC ahead of the local clock.
            if (parsedDay == tomorrow.Day)
            {
                return tomorrow;
            }

            // Metar/Taf only says: day of month + time in UTC
            if (parsedDay > DateTime.UtcNow.Day)
            {
                parsedDate = parsedDate.AddMonths(-1);
            }

            parsedDate = new DateTime(parsedDate.Year, parsedDate.Month, parsedDay);
            parsedDate = DateTime.SpecifyKind(parsedDate, DateTimeKind.Utc);

            return parsedDate;
        }

        /// <summary>
        /// Date and time in UTC
        /// </summary>
        public static DateTime Datum = System.DateTime.SpecifyKind(new DateTime(2013, 01, 01), DateTimeKind.Utc);

        /// <summary>
        /// Date and time in UTC
        /// </summary>
        public static DateTime Datum2 = System.DateTime.SpecifyKind(new DateTime(2016, 01, 01), DateTimeKind.Utc);
    }
}
