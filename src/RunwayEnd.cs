/*
 * Represents one end of a runway: its identifier, surveyed threshold position and elevation, and
 * threshold displacement. Bearings come from the two thresholds when both are known; otherwise
 * GetTrueBearing falls back to an alignment derived from the identifier and the airfield position
 * and reports it as imprecise. EndPosition uses that bearing to step back from a displaced
 * threshold, and Aerodrome uses end positions to outline the airfield.
 */
using System;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class RunwayEnd
    {
        private Runway runway;

        private string identifier;
        private ushort thresholdDisplacement;
        private EarthPosition thresholdPosition = EarthPosition.Unknown;
        private float thresholdElevation = float.NaN;

        public RunwayEnd (Runway runway, string identifier)
        {
            this.runway = runway;
            this.identifier = identifier;
        }

        public static int ParseRunwayIdentifierToMagneticDirection (string identifier)
        {
            // Two digits give tens of degrees, so "09" is 90; three characters ending in a letter
            // use the first two, so "27L" is 270. Anything else returns -1.
            if (identifier.Length == 2
                && char.IsNumber (identifier, 0)
                && char.IsNumber (identifier, 1))
            {
                return int.Parse (identifier, CultureInfo.InvariantCulture) * 10;
            }

            if (identifier.Length == 3
                && char.IsNumber (identifier, 0)
                && char.IsNumber (identifier, 1)
                && char.IsLetter (identifier, 2))
            {
                return int.Parse (identifier.Substring (0, 2), CultureInfo.InvariantCulture) * 10;
            }

            return -1;
        }

        /// <summary>
        /// True only when the bearing comes from both surveyed thresholds and this end's threshold
        /// is known.
        /// </summary>
        public bool IsPrecise ()
        {
            bool bearingIsPrecise;
            GetTrueBearing (out bearingIsPrecise);
            if (!bearingIsPrecise)
            {
                return false;
            }

            if (ThresholdPosition != EarthPosition.Unknown)
            {
                return true;
            }

            return false;
        }

        public double GetTrueBearing ()
        {
            bool precise;
            return GetTrueBearing (out precise);
        }

        public double GetTrueBearing (out bool precise)
        {
            precise = true;

            // As base end the heading runs from this threshold to the far one, and as far end
            // toward the base one, so the two ends give reciprocal directions.
            if (ThresholdPosition != EarthPosition.Unknown && runway != null && this == runway.BaseEnd
                && runway.FarEnd != null && runway.FarEnd.ThresholdPosition != EarthPosition.Unknown)
            {
                return GreatCircle.CalculateHeading (ThresholdPosition, runway.FarEnd.ThresholdPosition);
            }
            else if (ThresholdPosition != EarthPosition.Unknown && runway != null && this == runway.FarEnd
                     && runway.BaseEnd.ThresholdPosition != EarthPosition.Unknown)
            {
                return GreatCircle.CalculateHeading (ThresholdPosition, runway.BaseEnd.ThresholdPosition);
            }

            precise = false;

            // An end not linked to an airfield passes Unknown as the position to the
            // identifier-based fallback.
            EarthPosition airfieldPosition = (runway != null && runway.Airfield != null)
                ? runway.Airfield.Position : EarthPosition.Unknown;
                return Loaders.AerodromeLoader.ConvertRunwayIdentifierToAlignment(Identifier, airfieldPosition);
        }

        public RunwayEnd OppositeEnd
        {
            get
            {
                // An end created without a runway has no opposite.
                if (runway == null)
                {
                    throw new InvalidOperationException ();
                }

                // Any end that is not the base end is treated as the far end and gets BaseEnd
                // back.
                if (this == runway.BaseEnd)
                {
                    return runway.FarEnd;
                }
                else
                {
                    return runway.BaseEnd;
                }
            }
        }

        public ushort ThresholdDisplacement
        {
            get { return thresholdDisplacement; }
            set { thresholdDisplacement = value; }
        }

        /// <summary>
        /// Displacement is stored in tenths of a metre in a ushort, so 12.34 m is stored as 123 and
        /// read back as 12.3; the range is 0 to 6553.5 m.
        /// </summary>
        public float ThresholdDisplacementMetres
        {
            get { return ThresholdDisplacement / 10f; }
            set { ThresholdDisplacement = (ushort) Math.Round (value * 10f); }
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public EarthPosition EndPosition
        {
            get
            {
                EarthPosition position = ThresholdPosition;
                // With no known threshold or zero displacement, the threshold itself is returned.
                if (position != EarthPosition.Unknown && ThresholdDisplacementMetres != 0f)
                {
                    bool precise;
                    double bearing = GetTrueBearing (out precise);
                    if (precise)
                    {
                        // Steps back along the reciprocal bearing by the displacement in nautical
                        // miles, so 300 m moves the position about 0.16 nm; an imprecise bearing
                        // leaves the threshold unchanged.
                        position = GreatCircle.CalculatePosition (position, bearing - 180d, ThresholdDisplacementMetres / 1852d);
                    }
                }

                return position;
            }
        }

        public EarthPosition ThresholdPosition
        {
            get { return thresholdPosition; }
            set { thresholdPosition = value; }
        }

        public float ThresholdElevation
        {
            get { return thresholdElevation; }
            set { thresholdElevation = value; }
        }

        public float TrueBearing
        {
            get
            {
                // Unlike GetTrueBearing there is no identifier fallback: without both thresholds
                // the result is NaN.
                if (ThresholdPosition != EarthPosition.Unknown && runway != null && this == runway.BaseEnd
                    && runway.FarEnd != null && runway.FarEnd.ThresholdPosition != EarthPosition.Unknown)
                {
                    return (float) GreatCircle.CalculateHeading (ThresholdPosition, runway.FarEnd.ThresholdPosition);
                }
                else if (ThresholdPosition != EarthPosition.Unknown && runway != null && this == runway.FarEnd
                         && runway.BaseEnd.ThresholdPosition != EarthPosition.Unknown)
                {
                    return (float) GreatCircle.CalculateHeading (ThresholdPosition, runway.BaseEnd.ThresholdPosition);
                }

                return float.NaN;
            }
        }

        public Runway Runway
        {
            get { return runway; }
        }

        public override string ToString ()
        {
            return Identifier;
        }
    }
}
