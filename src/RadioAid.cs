using System;
using System.Collections.Generic;
using System.Globalization;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A radio navigation aid, such as a VOR or an NDB, with its frequency (MHz for VORs, DMEs and
    /// ILSs, kHz for NDBs and locators) and the magnetic variation at its position.
    /// </summary>
    public class RadioAid : Waypoint
    {
        private static MagneticDeclination magneticDeclination;

        private RadioAidType type;
        private double frequency;
        private float magneticVariation;

        /// <summary>
        /// Creates a radio aid; a magnetic variation of NaN is worked out from the calculator set
        /// with SetMagneticDeclinationCalculator.
        /// </summary>
        public RadioAid(string name, string identifier, EarthPosition position, RadioAidType type, double frequency, float magneticVariation)
            : base(name, identifier, position)
        {
            this.type = type;
            this.frequency = frequency;
            this.magneticVariation = magneticVariation;
        }

        /// <summary>
        /// Sets the calculator that gives every radio aid its magnetic variation.
        /// </summary>
        public static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclination)
        {
            RadioAid.magneticDeclination = magneticDeclination;
        }

        public RadioAidType Type
        {
            get { return this.type; }
        }

        public double Frequency
        {
            get { return this.frequency; }
        }

        /// <summary>
        /// The magnetic variation in degrees east at the radio aid: the one it was given, else
        /// today's from the calculator, or NaN when there is neither.
        /// </summary>
        public float MagneticVariation
        {
            get
            {
                if (!float.IsNaN(this.magneticVariation) || magneticDeclination == null)
                    return this.magneticVariation;
                MagneticDeclinationWarning warning;
                return magneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)this.Position.LatitudeInDegrees, (float)this.Position.LongitudeInDegrees, 0, out warning);
            }
        }

        public string FriendlyType
        {
            get
            {
                switch (this.type)
                {
                    case RadioAidType.Vor: return "VOR";
                    case RadioAidType.Ndb: return "NDB";
                    case RadioAidType.Dme: return "DME";
                    case RadioAidType.VorDme: return "VOR/DME";
                    case RadioAidType.Locator: return "Locator";
                    case RadioAidType.Tacan: return "TACAN";
                    case RadioAidType.VorTac: return "VORTAC";
                    case RadioAidType.InstrumentApproachFan: return "Instrument Approach";
                    default: return "ILS";
                }
            }
        }

        public override int MapLayer
        {
            get { return 40; }
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);
            information.Add(new KeyValuePair<string, string>("Type", this.FriendlyType));
            information.Add(new KeyValuePair<string, string>("Frequency", this.frequency.ToString("0.0##", CultureInfo.CurrentCulture)));
            if (!float.IsNaN(this.MagneticVariation))
                information.Add(new KeyValuePair<string, string>("Variation", FormattingOptions.Default.FormatAngle(this.MagneticVariation)));
        }
    }
}
