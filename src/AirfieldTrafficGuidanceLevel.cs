/*
 * One level entry of a traffic guidance: the traffic kinds it applies to, as flags, the level
 * itself and a qualifier text. FormatCircuitLevel renders a level as a whole number with an MSL or
 * AAL suffix. GetFriendlyApplicableTraffic turns the flags into readable names joined by a
 * caller-chosen separator.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using System.Globalization;

namespace Garvelix.Aviation
{
    public class AirfieldTrafficGuidanceLevel
    {
        private AirfieldTrafficGuidanceTrafficType traffic;
        private VerticalPosition level;
        private string qualifier;

        public AirfieldTrafficGuidanceLevel(AirfieldTrafficGuidanceTrafficType traffic, VerticalPosition level, string qualifier)
        {
            this.traffic = traffic;
            this.level = level;
            this.qualifier = qualifier;
        }

        /// <summary>
        /// Mean sea level and above aerodrome level values are rounded to whole numbers with the
        /// invariant culture, so 1500.6 above aerodrome level gives '1501 AAL' in any locale; other
        /// level types use the level's own plain text.
        /// </summary>
        public static string FormatCircuitLevel(VerticalPosition level)
        {
            if (level.Type == VerticalPositionType.MeanSeaLevel)
            {
                return level.Value.ToString("f0", CultureInfo.InvariantCulture) + " MSL";
            }
            else if (level.Type == VerticalPositionType.AboveAerodromeLevel)
            {
                return level.Value.ToString("f0", CultureInfo.InvariantCulture) + " AAL";
            }
            else
            {
                return level.ToPlainString();
            }
        }

        public string GetFriendlyApplicableTraffic(string separator)
        {
            // Unspecified is matched only by exact equality, so it applies only when Traffic holds
            // that value alone; every other value goes to the flag tests below.
            if (this.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
            {
                return "Unspecified";
            }
            else
            {
                List<string> traffics = new List<string>();

                // Each test needs every bit of its flag to be set, and the tests are independent,
                // so one value can produce several names.
                if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.AutoGyros) == AirfieldTrafficGuidanceTrafficType.AutoGyros)
                {
                    traffics.Add("Auto Gyros");
                }

                if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Helicopters) == AirfieldTrafficGuidanceTrafficType.Helicopters)
                {
                    traffics.Add("Helicopters");
                }

                if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Gliders) == AirfieldTrafficGuidanceTrafficType.Gliders)
                {
                    traffics.Add("Gliders");
                }

                if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.Microlights) == AirfieldTrafficGuidanceTrafficType.Microlights)
                {
                    traffics.Add("Microlights");
                }

                if ((this.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft)
                {
                    traffics.Add("Fixed-Wing");
                }

                // Names follow a fixed order, e.g. Gliders|NormalPoweredAircraft with ", " gives "Gliders,
                // Fixed-Wing"; unknown flags alone give an empty string.
                return String.Join(separator, traffics.ToArray());
            }
        }

        public AirfieldTrafficGuidanceTrafficType Traffic
        {
            get { return this.traffic; }
        }

        public VerticalPosition Level
        {
            get { return this.level; }
        }

        public string Qualifier
        {
            get { return this.qualifier; }
        }
    }
}
