using System;
using Garvelix.Mapping;
using System.Globalization;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Provides options used to format aviation units.
    /// </summary>
    public class FormattingOptions
    {
        private static FormattingOptions _default = null;
        private DistanceType distanceType;
        private LiquidVolumeType liquidVolumeType;
        private VerticalDistanceType verticalDistanceType;
        private MassType massType;
        private PositionType positionType;
        private PressureType pressureType;
        private VisibilityType visibilityType;
        private bool showLocalTime;
        private string customDateFormat;

        /// <summary>
        /// Occurs when options are changed.
        /// </summary>
        public event EventHandler OptionsChanged;

        /// <summary>
        /// Gets the default formatting options.
        /// </summary>
        /// <value>The default <see cref="FormattingOptions"/>.</value>
        public static FormattingOptions Default
        {
            get
            {
                // Created on first access and then shared by every caller of Default. Changes made
                // through it are visible to all of them.
                if (_default == null)
                    _default = new FormattingOptions();
                return _default;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingOptions"/> class.
        /// </summary>
        public FormattingOptions()
        {
            // False is already the field's default, so the setter raises no event here. The unit
            // types keep their enum defaults until set.
            this.ShowLocalTime = false;
            this.customDateFormat = "dd MMM yyyy";
        }

        /// <summary>
        /// Gets the country code of the current locale.
        /// </summary>
        /// <value>The country code.</value>
        public static string CountryCode
        {
            get 
            {
                // Returns null when no current region is available.
                if (RegionInfo.CurrentRegion != null)
                    return RegionInfo.CurrentRegion.TwoLetterISORegionName;
                return null; 
            }
        }

        /// <summary>
        /// Calls the <see cref="OptionsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> describing the event.</param>
        protected virtual void OnOptionsChanged(EventArgs e)
        {
            // The handler is copied to a local first, so an unsubscription between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = OptionsChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Formats a wind umerical value for display.
        /// </summary>
        /// <param name="velocity">The <see cref="Velocity"/> to format.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatWindVector(Velocity velocity)
        {
            // The direction is normalized and then zero-padded to three digits. The speed is
            // converted using DistanceType and padded to two digits, so 270 degrees at 5 kt gives
            // "270/05".
            double direction = BearingUtilities.Normalize(velocity.Direction);
            return direction.ToString("000") + "/" + ConvertSpeed(velocity.Speed).ToString("00");
        }

        /// <summary>
        /// Gets or sets the <see cref="PositionType"/> used for formatting.
        /// </summary>
        /// <value>A <see cref="PositionType"/> value.</value>
        public PositionType PositionType
        {
            get { return positionType; }
            set
            {
                // The event is raised only on an actual change. Assigning the current value again
                // notifies nobody. All the option setters follow this rule.
                if (value != positionType)
                {
                    positionType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Formats an <see cref="EarthPosition"/> for display.
        /// </summary>
        /// <param name="position">The <see cref="EarthPosition"/> to format.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatPosition(EarthPosition position)
        {
            switch (this.PositionType)
            {
                case PositionType.Dm:
                    // Degrees-minutes use two decimal places for minutes, while the DMS form shows
                    // whole seconds.
                    return position.ToStringDm(System.Globalization.CultureInfo.CurrentCulture, 2);
                case PositionType.Dms:
                    return position.ToStringDms(System.Globalization.CultureInfo.CurrentCulture, 0);
                case PositionType.Degrees:
                    // The separator between latitude and longitude is the culture's list
                    // separator, not a fixed comma. This keeps it distinct from the decimal
                    // separator in cultures that use a decimal comma.
                    return position.LatitudeInDegrees.ToString("f3", CultureInfo.CurrentCulture)
                        + CultureInfo.CurrentCulture.TextInfo.ListSeparator + position.LongitudeInDegrees.ToString("f3", CultureInfo.CurrentCulture);

                default:
                    // Any PositionType outside the three handled values cannot be formatted.
                    throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PressureType"/> used for formatting and validation.
        /// </summary>
        /// <value>The <see cref="PressureType"/>.</value>
        public PressureType PressureType
        {
            get { return pressureType; }
            set
            {
                if (value != pressureType)
                {
                    pressureType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the pressure units.
        /// </summary>
        /// <returns></returns>
        public string GetPressureUnits()
        {
            switch (this.PressureType)
            {
                case PressureType.Inches:
                return "Hg";

                default:
                return "hPa";
            }
        }

        /// <summary>
        /// Formats a pressure value with specified units for display.
        /// </summary>
        /// <param name="pressureHPa">The pressure to format, in hPa.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatPressure(float pressureHPa)
        {
            return FormatPressure(pressureHPa, true);
        }

        /// <summary>
        /// Formats a pressure value with specified units for display.
        /// </summary>
        /// <param name="pressureHPa">The pressure to format, in hPa.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatPressure(float pressureHPa, bool units)
        {
            float convertedValue = this.ConvertPressure(pressureHPa);
            // The unit is separated by one space, which is the same suffix the parse methods strip
            // again.
            string unitString = units ? " " + GetPressureUnits() : string.Empty;
            switch (this.PressureType)
            {
                case PressureType.Inches:
                    // Inches are shown to two decimals and hPa as a whole number. 1013.25 hPa
                    // gives "29.92 Hg" or "1013 hPa".
                    return convertedValue.ToString("f2") + unitString;
                default:
                    return convertedValue.ToString("f0") + unitString;
            }
        }

        /// <summary>
        /// Converts a pressure value from the native format.
        /// </summary>
        public float ConvertPressure(float pressureHPa)
        {
            switch (this.PressureType)
            {
                case PressureType.Inches:
                    // There are 33.8637 hPa per inch of mercury. For example, 1013.25 / 33.8637 is
                    // about 29.92.
                    return pressureHPa / 33.8637f;
                default:
                    return pressureHPa;
            }
        }

        /// <summary>
        /// Converts a pressure value back to the native format.
        /// </summary>
        public float ConvertPressureBack(float displayValue)
        {
            switch (this.PressureType)
            {
                case PressureType.Inches:
                    // This is the inverse of ConvertPressure, so 29.92 becomes about 1013.2 hPa.
                    displayValue *= 33.8637f;
                    break;
            }
            return displayValue;
        }

        /// <summary>
        /// Converts a string input back to the native format.
        /// </summary>
        public float ConvertPressureBack(string input)
        {
            string displayUnits = GetPressureUnits();
            // The unit suffix is compared case-sensitively under the current culture and is only
            // stripped when it is the current display unit. Text in any other unit fails to parse
            // and yields NaN. A null input throws here before any parsing.
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
                return this.ConvertPressureBack((float)result);
            else
                return float.NaN;
        }

        /// <summary>
        /// Gets or sets the <see cref="VisibilityType"/> used for formatting and validation.
        /// </summary>
        /// <value>The <see cref="VisibilityType"/>.</value>
        public VisibilityType VisibilityType
        {
            get { return visibilityType; }
            set 
            {
                if (value != visibilityType)
                {
                    visibilityType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the visibility units.
        /// </summary>
        /// <returns></returns>
        public string GetVisibilityUnits()
        {
            switch (this.VisibilityType)
            {
                case VisibilityType.StatuteMiles:
                    return "mi";
                default:
                    return "m";
            }
        }

        /// <summary>
        /// Formats a visibility value with specified units for display.
        /// </summary>
        /// <param name="visibilityMetres">The visibility to format, in metres.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatVisibility(float visibilityMetres)
        {
            return FormatVisibility(visibilityMetres, true);
        }

        /// <summary>
        /// Formats a visibility value with specified units for display.
        /// </summary>
        /// <param name="visibilityMetres">The visibility to format, in metres.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatVisibility(float visibilityMetres, bool units)
        {
            float convertedValue = this.ConvertVisibility(visibilityMetres);
            string unitString = units ? " " + GetVisibilityUnits() : string.Empty;
            switch (this.VisibilityType)
            {
                case VisibilityType.StatuteMiles:
                    // Miles are shown to two decimals and metres as a whole number. 8000 m gives
                    // "4.97 mi".
                    return convertedValue.ToString("f2") + unitString;
                default:
                    return convertedValue.ToString("f0") + unitString;
            }
        }

        /// <summary>
        /// Converts a visibiltiy value from the native format.
        /// </summary>
        public float ConvertVisibility(float visibilityMetres)
        {
            switch (this.VisibilityType)
            {
                case VisibilityType.StatuteMiles:
                    // One statute mile is 1609.344 m.
                    return visibilityMetres / 1609.344f;
                default:
                    return visibilityMetres;
            }
        }

        /// <summary>
        /// Converts a visibility value back to the native format.
        /// </summary>
        public float ConvertVisibilityBack(float displayValue)
        {
            switch (this.VisibilityType)
            {
                case VisibilityType.StatuteMiles:
                    displayValue *= 1609.344f;
                    break;
            }
            return displayValue;
        }

        /// <summary>
        /// Converts a visibility input back to the native format.
        /// </summary>
        public float ConvertVisibilityBack(string input)
        {
            string displayUnits = GetVisibilityUnits();
            // With metres selected, an input ending in "mi" is not stripped, so it yields NaN
            // rather than being read as miles.
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
                return this.ConvertVisibilityBack((float)result);
            else
                return float.NaN;
        }

        /// <summary>
        /// Gets or sets the <see cref="MassType"/> used for formatting and validation.
        /// </summary>
        /// <value>The <see cref="MassType"/>.</value>
        public MassType MassType
        {
            get { return massType; }
            set
            {
                if (value != massType)
                {
                    massType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the mass units.
        /// </summary>
        /// <returns></returns>
        public string GetMassUnits()
        {
            switch (this.MassType)
            {
                case MassType.Pounds:
                    return "lb";
                default:
                    return "kg";
            }
        }

        /// <summary>
        /// Formats a mass value with specified units for display.
        /// </summary>
        /// <param name="mass">The mass to format, in kilograms.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatMass(double mass)
        {
            return FormatMass(mass, true);
        }

        /// <summary>
        /// Formats a mass value with specified units for display.
        /// </summary>
        /// <param name="mass">The mass to format, in kilograms.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatMass(double mass, bool units)
        {
            mass = ConvertMass(mass);
            string unitString = units ? " " + GetMassUnits() : string.Empty;
            // Mass is always shown to one decimal place, whatever the unit.
            return mass.ToString("f1") + unitString;
        }

        /// <summary>
        /// Converts a mass value from the native format.
        /// </summary>
        public double ConvertMass(double mass)
        {
            switch (this.MassType)
            {
                case MassType.Pounds:
                    // One pound is 0.45359237 kg, so 100 kg is about 220.5 lb.
                    return mass / 0.45359237;
                default:
                    return mass;
            }
        }

        /// <summary>
        /// Converts a mass value back to the native format.
        /// </summary>
        public double ConvertMassBack(double input)
        {
            switch (this.MassType)
            {
                case MassType.Pounds:
                    input *= 0.45359237;
                    break;
            }
            return input;
        }

        /// <summary>
        /// Converts a mass input back to the native format.
        /// </summary>
        public double ConvertMassBack(string input)
        {
            double result;
            // Mass input may carry either unit, compared case-insensitively, whatever MassType is
            // set. "10 LB" always becomes about 4.54 kg. Only a bare number is read in the current
            // display unit.
            if (input.EndsWith("lb", StringComparison.InvariantCultureIgnoreCase))
            {
                input = input.Substring(0, input.Length - 2).Trim();
                if (this.TryParseDouble(input, out result))
                    return result * 0.45359237;
                else
                    return double.NaN;
            }
            else if (input.EndsWith("kg", StringComparison.InvariantCultureIgnoreCase))
            {
                input = input.Substring(0, input.Length - 2).Trim();
                if (this.TryParseDouble(input, out result))
                    return result;
                else
                    return double.NaN;
            }
            else if (this.TryParseDouble(input, out result))
                return this.ConvertMassBack(result);
            else
                return double.NaN;
        }

        /// <summary>
        /// Gets or sets the liquid volume type.
        /// </summary>
        /// <value>The liquid volume type.</value>
        public LiquidVolumeType LiquidVolumeType
        {
            get { return liquidVolumeType; }
            set
            {
                if (value != liquidVolumeType)
                {
                    liquidVolumeType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the liquid volume units.
        /// </summary>
        /// <returns></returns>
        public string GetLiquidVolumeUnits()
        {
            switch (this.LiquidVolumeType)
            {
                case LiquidVolumeType.Litres:
                    return "ltr";
                default:
                    return "gal";
            }
        }

        /// <summary>
        /// Formats a liquid volume value with specified units for display.
        /// </summary>
        /// <param name="volume">The volume to format, in litres.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatLiquidVolume(double volume)
        {
            return FormatLiquidVolume(volume, true);
        }

        /// <summary>
        /// Formats a liquid volume value with specified units for display.
        /// </summary>
        /// <param name="volume">The volume to format, in litres.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatLiquidVolume(double volume, bool units)
        {
            volume = ConvertLiquidVolume(volume);
            string unitString = units ? " " + GetLiquidVolumeUnits() : string.Empty;
            return volume.ToString("f1") + unitString;
        }

        /// <summary>
        /// Converts a liquid volume value from the native format.
        /// </summary>
        public double ConvertLiquidVolume(double volume)
        {
            // Litres are converted to gallons, so 100 l is about 26.4 US gal or 22.0 imperial gal.
            // An unhandled type throws.
            switch (this.LiquidVolumeType)
            {
                case LiquidVolumeType.USGallons:
                    return volume * 0.264172052;
                case LiquidVolumeType.ImperialGallons:
                    return volume * 0.219969157;
                case LiquidVolumeType.Litres:
                    return volume;
                default:
                    throw (new NotSupportedException());
            }
        }

        /// <summary>
        /// Converts a liquid volume value back to the native format.
        /// </summary>
        public double ConvertLiquidVolumeBack(double input)
        {
            // Litres, and any other type, are returned unchanged.
            switch (this.LiquidVolumeType)
            {
                case LiquidVolumeType.USGallons:
                    input = input / 0.264172052;
                    break;
                case LiquidVolumeType.ImperialGallons:
                    input = input / 0.219969157;
                    break;
            }
            return input;
        }

        /// <summary>
        /// Converts a liquid volume input back to the native format.
        /// </summary>
        public double ConvertLiquidVolumeBack(string input)
        {
            string displayUnits = GetLiquidVolumeUnits();
            // The unit returned is "gal" for both gallon types. The stripped number is then
            // converted by whichever gallon type is currently set.
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
                return this.ConvertLiquidVolumeBack(result);
            else
                return double.NaN;
        }

        /// <summary>
        /// Gets the speed units.
        /// </summary>
        /// <returns></returns>
        public string GetSpeedUnits()
        {
            switch (this.DistanceType)
            {
                case DistanceType.NauticalMiles:
                    return "kt";
                case DistanceType.StatuteMiles:
                    return "mph";
                default:
                    return "kph";
            }
        }

        /// <summary>
        /// Converts a speed value from knots to the current speed.
        /// </summary>
        public double ConvertSpeed(double speedInKnots)
        {
            switch (this.DistanceType)
            {
                case DistanceType.StatuteMiles:
                    // Converts knots to display units: 100 kt is about 115.1 mph or 185.2 kph.
                    // Nautical miles pass through unchanged.
                    speedInKnots /= 0.868976242;
                    break;
                case DistanceType.Kilometres:
                    speedInKnots /= 0.539956803;
                    break;
            }
            return speedInKnots;
        }

        /// <summary>
        /// Converts a speed value from the current distance type back to knots.
        /// </summary>
        public double ConvertSpeedBack(double speedInConvertedUnits)
        {
            switch (this.DistanceType)
            {
                case DistanceType.StatuteMiles:
                    // This is the inverse of ConvertSpeed, so 115.1 mph becomes about 100 kt.
                    speedInConvertedUnits = speedInConvertedUnits * 0.868976242;
                    break;
                case DistanceType.Kilometres:
                    speedInConvertedUnits = speedInConvertedUnits * 0.539956803;
                    break;
            }
            return speedInConvertedUnits;
        }

        /// <summary>
        /// Formats a speed value with specified units for display.
        /// </summary>
        /// <param name="speed">The speed to format, in knots.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatSpeed(double speed)
        {
            return FormatSpeed(speed, true);
        }

        /// <summary>
        /// Formats a speed value with specified units for display.
        /// </summary>
        /// <param name="speed">The speed to format, in knots.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        /// <remarks>The number of decimal places varies according to the range of the number.</remarks>
        public string FormatSpeed(double speed, bool units)
        {
            speed = ConvertSpeed(speed);
            string unitString = units ? " " + GetSpeedUnits() : string.Empty;
            // The 9.95 boundary matches where "n1" would round up to "10.0". At 9.94 the result is
            // "9.9", and at 9.96 the whole-number branch prints "10", so a single decimal only
            // appears below ten.
            if (speed < 9.95)
                return speed.ToString("n1") + unitString;
            else
                return speed.ToString("n0") + unitString;
        }

        /// <summary>
        /// Converts a speed input back to the native format.
        /// </summary>
        public double ConvertSpeedBack(string input)
        {
            string displayUnits = GetSpeedUnits();
            // Only the unit matching the current DistanceType is removed, for example "kt" when
            // nautical miles are selected.
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
            {
                return this.ConvertSpeedBack(result);
            }
            else
                return double.NaN;
        }

        /// <summary>
        /// Gets the distance units.
        /// </summary>
        /// <returns></returns>
        public string GetDistanceUnits()
        {
            switch (this.DistanceType)
            {
                case DistanceType.NauticalMiles:
                    return "nm";
                case DistanceType.StatuteMiles:
                    return "mi";
                default:
                    return "km";
            }
        }

        /// <summary>
        /// Formats a distance value with specified units for display.
        /// </summary>
        /// <param name="distance">The distance to format.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatDistance(double distance)
        {
            return FormatDistance(distance, true);
        }

        /// <summary>
        /// Converts a distance value from nautical miles to the current distance type.
        /// </summary>
        public double ConvertDistance(double distance)
        {
            switch (this.DistanceType)
            {
                case DistanceType.StatuteMiles:
                    // These are the same factors as for speed, so 10 nm is about 11.5 mi or 18.5
                    // km.
                    distance /= 0.868976242;
                    break;
                case DistanceType.Kilometres:
                    distance /= 0.539956803;
                    break;
            }
            return distance;
        }

        /// <summary>
        /// Formats a distance value with specified units for display.
        /// </summary>
        /// <param name="distance">The distance to format.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        /// <remarks>The number of decimal places varies according to the range of the number.</remarks>
        public string FormatDistance(double distance, bool units)
        {
            distance = ConvertDistance(distance);
            string unitString = units ? " " + GetDistanceUnits() : string.Empty;
            // Same boundary as for speed: anything that would display as "10.0" or more is shown
            // with no decimals. For example, 9.96 prints as "10" and 3.25 as "3.3".
            if (distance < 9.95)
                return distance.ToString("n1") + unitString;
            else
                return distance.ToString("n0") + unitString;
        }

        /// <summary>
        /// Converts a distance value back to the native format.
        /// </summary>
        public double ConvertDistanceBack(double input)
        {
            switch (this.DistanceType)
            {
                case DistanceType.StatuteMiles:
                    input = input * 0.868976242;
                    break;
                case DistanceType.Kilometres:
                    input = input * 0.539956803;
                    break;
            }
            return input;
        }

        /// <summary>
        /// Converts a distance input back to the native format.
        /// </summary>
        public double ConvertDistanceBack(string input)
        {
            string displayUnits = GetDistanceUnits();
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
                return this.ConvertDistanceBack(result);
            else
                return double.NaN;
        }

        /// <summary>
        /// Gets or sets the custom date format.
        /// </summary>
        /// <value>The custom date format.</value>
        public string CustomDateFormat
        {
            get
            {
                return customDateFormat;
            }
            set
            {
                if (value != customDateFormat)
                {
                    customDateFormat = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Formats the <see cref="TimeSpan"/> value.
        /// </summary>
        /// <param name="elapsed">The <see cref="TimeSpan"/> to format.</param>
        /// <returns>A formatted string.</returns>
        /// <remarks>The string returned is <i>verbose</i>.</remarks>
        public string FormatTimeSpan(TimeSpan elapsed)
        {
            return FormatTimeSpan(elapsed, true);
        }

        /// <summary>
        /// Formats the <see cref="TimeSpan"/> value.
        /// </summary>
        /// <param name="elapsed">The <see cref="TimeSpan"/> to format.</param>
        /// <param name="verbose">A value indicating whether to use verbose text.</param>
        /// <returns>A formatted string.</returns>
        public string FormatTimeSpan(TimeSpan elapsed, bool verbose)
        {
            if (verbose)
            {
                // The cast truncates the total hours, while Minutes is only the 0 to 59 remainder.
                // For example, 90.5 minutes gives "1 hr 30 m". In the minutes branch, "n0" rounds,
                // so 59.7 minutes shows as "60 min".
                if (elapsed.TotalHours >= 1.0)
                    return (int)elapsed.TotalHours + " hr " + elapsed.Minutes.ToString("n0") + " m";
                else if (elapsed.TotalMinutes >= 1.0)
                    return elapsed.TotalMinutes.ToString("n0") + " min";
                else
                    return elapsed.TotalSeconds.ToString("n0") + " sec";
            }
            else
            {
                // The compact form uses the same hour, minute and second rules as the verbose form
                // above, with single-letter suffixes.
                if (elapsed.TotalHours >= 1.0)
                    return (int)elapsed.TotalHours + "h " + elapsed.Minutes.ToString("n0") + "m";
                else if (elapsed.TotalMinutes >= 1.0)
                    return elapsed.TotalMinutes.ToString("n0") + "m";
                else
                    return elapsed.TotalSeconds.ToString("n0") + "s";
            }
        }

        /// <summary>
        /// Converts the supplied time into universal for the purpose of calculation.
        /// </summary>
        /// <param name="dateTime">The time to convert back (in local or Zulu time as defined by <see cref="ShowLocalTime"/>).</param>
        /// <returns>The corresponding universal date time.</returns>
        public DateTime ConvertDateTimeBack(DateTime dateTime)
        {
            // SpecifyKind relabels the value without shifting the clock. The entered time is
            // therefore read as being in the zone currently shown. With ShowLocalTime false, 14:00
            // is taken as 14:00Z whatever its original kind.
            dateTime = DateTime.SpecifyKind(dateTime, this.ShowLocalTime ? DateTimeKind.Local : DateTimeKind.Utc);

            /// Always work internally in UTC.
            if (dateTime.Kind == DateTimeKind.Local)
                dateTime =dateTime.ToUniversalTime();
            
            return dateTime;
        }

        /// <summary>
        /// Converts the supplied time into local or Zulu format suitable for display.
        /// </summary>
        /// <param name="dateTime">The time to convert.</param>
        /// <returns>The corresponding date time in the correct format.</returns>
        public DateTime ConvertDateTime(DateTime dateTime)
        {
            /// Select the format for display.
            if (dateTime.Kind == DateTimeKind.Utc && this.ShowLocalTime)
                return dateTime.ToLocalTime();
            else if (dateTime.Kind == DateTimeKind.Local && !this.ShowLocalTime)
                return dateTime.ToUniversalTime();
        
            return dateTime;
        }

        /// <summary>
        /// Gets the time units.
        /// </summary>
        /// <returns></returns>
        public string GetTimeUnits()
        {
            if (this.ShowLocalTime)
                return "L";
            else
                return "Z";
        }

        /// <summary>
        /// Formats a time value with specified units for display.
        /// </summary>
        /// <param name="time">The time to format.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatTime(DateTime time)
        {
            return FormatTime(time, true);
        }

        /// <summary>
        /// Formats a time value with specified units for display.
        /// </summary>
        /// <param name="time">The time to format.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatTime(DateTime time, bool units)
        {
            time = ConvertDateTime(time);
            string unitString = units ? " " + GetTimeUnits() : string.Empty;
            // The time is converted to the display zone first and shown on a 24-hour clock. 14:05Z
            // prints as "14:05 Z".
            return time.ToString("HH:mm") + unitString;
        }

        /// <summary>
        /// Formats a <see cref="DateTime"/> object as a date for display.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> object to format.</param>
        /// <param name="friendly">A value indicating whether to format the date using local date if possible.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatDate(DateTime dateTime, bool friendly)
        {
            DateTime localTime = ConvertDateTime(dateTime);
            // The friendly words are only produced when local time is shown. The comparison uses
            // the local date of the original value against the current local date.
            if (friendly && this.ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date)
                return "Today";

            else if (friendly && this.ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(1))
                return "Tomorrow";

            else if (friendly && this.ShowLocalTime && dateTime.ToLocalTime().Date == DateTime.Now.Date.AddDays(-1))
                return "Yesterday";

            else if (this.customDateFormat != null && this.customDateFormat.Length > 0)
                return localTime.ToString(this.customDateFormat);

            else
                return localTime.ToShortDateString();
        }

        /// <summary>
        /// Formats a <see cref="DateTime"/> object as a date and time for display.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> object to format.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatDateTime(DateTime dateTime)
        {
            return FormatDateTime(dateTime, false);
        }

        /// <summary>
        /// Formats a <see cref="DateTime"/> object as a date and time for display.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> object to format.</param>
        /// <param name="friendly">A value indicating whether to format the date using local date if possible.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatDateTime(DateTime dateTime, bool friendly)
        {
            // The time part always carries its L or Z suffix.
            return FormatDate(dateTime, friendly) + " " + FormatTime(dateTime);
        }

        /// <summary>
        /// Gets or sets a value indicating whether times are viewed in local time rather than Z (UTC).
        /// </summary>
        /// <value><b>True</b> if local time will be used; otherwise <b>false</b>.</value>
        public bool ShowLocalTime
        {
            get
            {
                return showLocalTime;
            }
            set
            {
                if (value != showLocalTime)
                {
                    showLocalTime = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical distance type.
        /// </summary>
        /// <value>The vertical distance type.</value>
        public VerticalDistanceType VerticalDistanceType
        {
            get { return verticalDistanceType; }
            set 
            {
                if (value != verticalDistanceType)
                {
                    verticalDistanceType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the distance units.
        /// </summary>
        /// <returns></returns>
        public string GetVerticalDistanceUnits()
        {
            switch (this.VerticalDistanceType)
            {
                case VerticalDistanceType.Metres:
                    return "m";
                default:
                    return "ft";
            }
        }

        /// <summary>
        /// Converts a vertical distance value from an assumed value in feet to the current vertical distance type.
        /// </summary>
        public double ConvertVerticalDistance(double distanceInFeet)
        {
            switch (this.VerticalDistanceType)
            {
                case VerticalDistanceType.Metres:
                    // Feet to metres: 1000 ft is 304.8 m.
                    distanceInFeet *= 0.3048;
                    break;
            }
            return distanceInFeet;
        }

        /// <summary>
        /// Converts a vertical distance value from the current vertical distance type back to an assumed value in feet.
        /// </summary>
        public double ConvertVerticalDistanceBack(double distanceInConvertedUnits)
        {
            switch (this.VerticalDistanceType)
            {
                case VerticalDistanceType.Metres:
                    distanceInConvertedUnits = distanceInConvertedUnits / 0.3048;
                    break;
            }
            return distanceInConvertedUnits;
        }

        /// <summary>
        /// Formats a vertical distance value with specified units for display.
        /// </summary>
        /// <param name="distanceFeet">The distance to format, in feet.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatVerticalDistance(double distanceFeet)
        {
            return FormatVerticalDistance(distanceFeet, true);
        }

        /// <summary>
        /// Formats a vertical distance value with specified units for display.
        /// </summary>
        /// <param name="distanceFeet">The distance to format, in feet.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatVerticalDistance(double distanceFeet, bool units)
        {
            distanceFeet = ConvertVerticalDistance(distanceFeet);
            string unitString = units ? " " + GetVerticalDistanceUnits() : string.Empty;
            // The "n0" format rounds to whole units and inserts group separators, so 3500 ft shows
            // as "3,500 ft" under an English culture.
            return distanceFeet.ToString("n0") + unitString;
        }

        /// <summary>
        /// Converts a vertical distance input from the current vertical distance type back to an assumed value in feet.
        /// </summary>
        public double ConvertVerticalDistanceBack(string input)
        {
            string displayUnits = GetVerticalDistanceUnits();
            // Only the current vertical unit is stripped. Formatted values such as "3,500 ft"
            // parse back because group separators are accepted.
            if (input.EndsWith(displayUnits))
            {
                input = input.Substring(0, input.Length - displayUnits.Length);
            }

            double result;
            if (this.TryParseDouble(input, out result))
            {
                return this.ConvertVerticalDistanceBack(result);
            }
            else
                return double.NaN;
        }

        /// <summary>
        /// Attempts the parse double.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        private bool TryParseDouble(string input, out double result)
        {
            try
            {
                // Uses the current culture and its default number styles. Surrounding whitespace
                // and group separators are therefore accepted, so "1013 " left after stripping "
                // hPa" still parses. Any exception, such as on null, bad format or overflow,
                // becomes false with NaN.
                result = double.Parse(input);
                return true;
            }
            catch
            {
                result = double.NaN;
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the type of the distance.
        /// </summary>
        /// <value>The type of the distance.</value>
        public DistanceType DistanceType
        {
            get { return distanceType; }
            set 
            {
                if (value != distanceType)
                {
                    distanceType = value;
                    OnOptionsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Formats an angle for display.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatAngle(double angle)
        {
            return FormatAngle(angle, true);
        }

        /// <summary>
        /// Formats an angle for display.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="units"><b>True</b> if the units should be included; otherwise <b>false</b>.</param>
        /// <returns>A <see cref="string"/> containing the formatted value.</returns>
        public string FormatAngle(double angle, bool units)
        {
            // Adds 360 until the angle is non-negative, and the modulo then folds values of 360 or
            // more. For example, -725 becomes -365, then -5, then 355, and 725 becomes 5. The loop
            // never runs for a non-negative angle.
            for (; angle < 0.0; angle += 360.0)
                ;

            angle %= 360.0;

            string unitsString = units ? "°" : string.Empty;
            // The "000" format pads to three digits and rounds, so 5 prints as "005". A value of
            // 359.6 rounds up and prints as "360", not "000".
            return angle.ToString("000") + unitsString;
        }
    }
}
