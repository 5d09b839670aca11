/*
 * Models an airspace volume: the constructor stores its type, classification, activity times,
 * texts, and lateral and vertical geometry, and the other members derive display and drawing
 * values from them. MapLayer and ShouldCull use Type and Classification to decide how the airspace
 * is drawn. FriendlyType, FriendlyName and GetChartNameLabel build labels in layers, and the chart
 * label falls back to the display name, which is FriendlyName. PopulateDefaultRadioStation parses
 * RadioContact into a RadioStations entry, and GetInformation then lists those stations, or the
 * raw contact text when there are none. Several static predicates classify airspace by Type plus
 * SubType text.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using System.Globalization;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a chunk of airspace.
    /// </summary>
    public class AirspaceEntity : GeometryEntity, IPositionedEntity
    {
        /// <summary>
        /// Type, Classification, Active, SubType and Notes have no public setter, so values derived
        /// from them, such as the cached MapLayer, stay valid for the life of the object.
        /// CreatorNote is not a parameter and starts empty; callers set it afterwards.
        /// </summary>
        public AirspaceEntity(
            AirspaceType type,
            AirspaceClassification classification,
            AirspaceActive active,
            string name,
            string identifier,
            string subtype,
            string radioContact,
            string phoneContact,
            string notes,
            TwoDimensionalGeometry geometry,
            VerticalGeometry verticalGeometry )
            : base( geometry )
        {
            this.name = name;
            this.verticalGeometry = verticalGeometry;

            this.type = type;
            this.classification = classification;
            this.active = active;
            this.Identifier = identifier;
            this.SubType = subtype;
            this.RadioContact = radioContact;
            this.PhoneContact = phoneContact;
            this.Notes = notes;
            this.CreatorNote = string.Empty;
        }

        public const int LABELTHRESHOLD = 750000;

        #region Properties

        public override string Name
        {
            get { return name; }
        }
        private string name;

        public override VerticalGeometry VerticalGeometry
        {
            get { return verticalGeometry; }
            set { verticalGeometry = value; }
        }
        private VerticalGeometry verticalGeometry;

        /// <summary>
        /// Chooses a symbol only for circular airspace; any other geometry, or a SubType not in the
        /// list, gives None. Matching is exact and case-sensitive, and both winch and ordinary
        /// launching map to GliderLaunching.
        /// </summary>
        public static KnownSportingAreaType GetSportingAreaSymbol( AirspaceEntity airspace )
        {
            if ( airspace.Geometry is CircleGeometry )
            {
                if ( airspace.SubType == "Parachute Dropzone" ) return KnownSportingAreaType.Parachuting;
                else if ( airspace.SubType == "Glider Launching" ) return KnownSportingAreaType.GliderLaunching;
                else if ( airspace.SubType == "Glider Winch Launching" ) return KnownSportingAreaType.GliderLaunching;
                else if ( airspace.SubType == "Hang-Gliding" ) return KnownSportingAreaType.HangGliding;
                else if ( airspace.SubType == "Paragliding" ) return KnownSportingAreaType.Paragliding;
            }
            return KnownSportingAreaType.None;
        }

        /// <summary>
        /// Turns free-text RadioContact into a RadioStation when it ends in a frequency of the form
        /// ddd.ddd. For example "Info: Alpha 123.450": the text after the colon is "Alpha 123.450",
        /// its last seven characters "123.450" parse to 123.450, and the trimmed rest "Alpha"
        /// becomes the callsign, with the other station fields empty strings or NaN. Text that
        /// fails the pattern adds nothing. Each call adds to RadioStations, creating that list if
        /// needed.
        /// </summary>
        public void PopulateDefaultRadioStation()
        {
            if ( this.RadioContact != null && this.RadioContact.Length >= 7 )
            {
                string radioContactString = this.RadioContact;

                int colonPos = radioContactString.IndexOf( ':' );
                if ( colonPos != -1 )
                {
                    // String before the colon is the service name, not callsign
                    radioContactString = radioContactString.Substring( colonPos + 1 ).Trim();
                }

                // The length is checked again because dropping the service name can shorten the
                // text below seven characters. The test fixes positions from the end: a dot fourth
                // from last with three digits on each side, so "123.45" and "12.3456" are both
                // rejected.
                if ( radioContactString.Length >= 7 &&
                    radioContactString[ radioContactString.Length - 4 ] == '.' &&
                    char.IsDigit( radioContactString, radioContactString.Length - 1 ) &&
                    char.IsDigit( radioContactString, radioContactString.Length - 2 ) &&
                    char.IsDigit( radioContactString, radioContactString.Length - 3 ) &&
                    char.IsDigit( radioContactString, radioContactString.Length - 5 ) &&
                    char.IsDigit( radioContactString, radioContactString.Length - 6 ) &&
                    char.IsDigit( radioContactString, radioContactString.Length - 7 ) )
                {
                    // The callsign may be empty when the text is only the frequency, such as
                    // "123.450".
                    string callsign = radioContactString.Substring( 0, radioContactString.Length - 7 ).Trim();
                    // InvariantCulture keeps the dot as the decimal separator whatever the
                    // machine's locale, and the pattern check above means the parse sees only
                    // digits and one dot.
                    decimal frequency = decimal.Parse( radioContactString.Substring( radioContactString.Length - 7 ), CultureInfo.InvariantCulture );

                    this.RadioStations.Add( new RadioStation( string.Empty, callsign, frequency, double.NaN, string.Empty ) );
                }
            }
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }
        private string identifier;

        public string SubType
        {
            get { return subtype; }
            private set { subtype = value; }
        }
        private string subtype;

        public string RadioContact
        {
            get { return radioContact; }
            set { radioContact = value; }
        }
        private string radioContact;

        public string PhoneContact
        {
            get { return phoneContact; }
            set { phoneContact = value; }
        }
        private string phoneContact;

        public string Notes
        {
            get { return notes; }
            private set { notes = value; }
        }
        private string notes;

        public string CreatorNote
        {
            get { return creatorNote; }
            set { creatorNote = value; }
        }
        private string creatorNote;

        /// <summary>
        /// Created on first read with room for one entry, so reading this property always yields a
        /// list; HasRadioStations reads the field instead, so checking does not allocate.
        /// </summary>
        public List<RadioStation> RadioStations
        {
            get
            {
                if ( radioStations == null ) radioStations = new List<RadioStation>( 1 );
                return radioStations;
            }
        }
        private List<RadioStation> radioStations;

        public bool HasRadioStations
        {
            get
            {
                return this.radioStations != null && this.radioStations.Count != 0;
            }
        }

        /// <summary>
        /// -1 marks "not yet computed"; the getter below fills it once and reuses it.
        /// </summary>
        private int mapLayer = -1;
        public override int MapLayer
        {
            get
            {
                // The computed layer is cached on first read, which holds because Type,
                // Classification and SubType cannot change after construction. For example a
                // CtrCta of class C gets 15, class A gets 17, and an Other airspace whose SubType
                // is "RMZ" gets 18 through the default branch.
                if (mapLayer == -1)
                {
                    switch (this.Type)
                    {
                        case AirspaceType.Radio:
                            mapLayer = 20;
                            break;
                        case AirspaceType.Fir:
                            mapLayer = 19;
                            break;
                        case AirspaceType.Notam:
                            mapLayer = 16;
                            break;
                        case AirspaceType.DangerArea:
                        case AirspaceType.ProhibitedArea:
                        case AirspaceType.RestrictedArea:
                            mapLayer = 18;
                            break;
                        case AirspaceType.Airway:
                        case AirspaceType.CtrCta:
                            if (this.Classification == AirspaceClassification.A)
                            {
                                mapLayer = 17;
                            }
                            else if (this.Classification == AirspaceClassification.B
                                || this.Classification == AirspaceClassification.C
                                || this.Classification == AirspaceClassification.D)
                            {
                                mapLayer = 15;
                            }
                            else
                            {
                                mapLayer = 14;
                            }
                            break;
                        case AirspaceType.Sporting:
                        case AirspaceType.Parachuting:
                            mapLayer = 13;
                            break;
                        case AirspaceType.Matz:
                        case AirspaceType.Atz:
                            mapLayer = 12;
                            break;
                        case AirspaceType.TransponderMandatoryZone:
                        case AirspaceType.RadioMandatoryZone:
                            mapLayer = 18;
                            break;
                        default:
                            if (IsRadioMandatoryZone(this) || IsTransponderMandatoryZone(this))
                            {
                                mapLayer = 18;
                            }
                            else
                            {
                                mapLayer = 11;
                            }
                            break;
                    }
                }

                return mapLayer;
            }
        }

        /// <summary>
        /// Other counts only with one of the two exact SubType texts; NatureZone always counts
        /// regardless of SubType.
        /// </summary>
        public static bool IsBirdZone(AirspaceEntity airspace)
        {
            if (airspace.type == AirspaceType.Other)
            {
                return airspace.SubType == "Bird Sanctuary" || airspace.SubType == "Protected Area";
            }
            else if (airspace.type == AirspaceType.NatureZone)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recognises a TMZ either by its own Type or by an Other airspace whose SubType is "TMZ"
        /// or the spelled-out name; any other Type gives false even with a matching SubType.
        /// IsRadioMandatoryZone below follows the same rule for RMZ.
        /// </summary>
        public static bool IsTransponderMandatoryZone( AirspaceEntity airspace )
        {
            if( airspace.Type == AirspaceType.Other )
            {
                return airspace.SubType == "TMZ" || airspace.SubType == "Transponder Mandatory Zone";
            }
            else if( airspace.Type == AirspaceType.TransponderMandatoryZone )
            {
                return true;
            }
            return false;
        }

        public static bool IsRadioMandatoryZone( AirspaceEntity airspace )
        {
            if( airspace.Type == AirspaceType.Other )
            {
                return airspace.SubType == "RMZ" || airspace.SubType == "Radio Mandatory Zone";
            }
            else if( airspace.Type == AirspaceType.RadioMandatoryZone )
            {
                return true;
            }
            return false;
        }

        #endregion
        #region Culling

        /// <summary>
        /// Hides the airspace beyond a per-type scale limit before the base test runs: FIR above
        /// 1E+7, the listed area, airway, CTR/CTA and radio types above 3E+6, and all others above
        /// 2E+6. For example a danger area at scale 5E+6 is culled here, while an FIR at the same
        /// scale goes on to the base check.
        /// </summary>
        public override bool ShouldCull( EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize )
        {
            switch( Type )
            {
                case AirspaceType.Fir:
                    if( scale > 1E+7 ) return true;
                    break;
                case AirspaceType.DangerArea:
                case AirspaceType.ProhibitedArea:
                case AirspaceType.RestrictedArea:
                case AirspaceType.Airway:
                case AirspaceType.CtrCta:
                case AirspaceType.Radio:
                    if( scale > 3E+6 ) return true;
                    break;
                default:
                    if ( scale > 2E+6 ) return true;
                    break;
            }
            return base.ShouldCull( clippingRegion, pixelsPerMile, scale, smallestDetailSize );
        }

		#endregion
        #region Airspace Specific

        public AirspaceActive Active
        {
            get { return active; }
        }
        private AirspaceActive active;

        public AirspaceType Type
        {
            get { return type; }
        }
        private AirspaceType type;

        public AirspaceClassification Classification
        {
            get { return classification; }
        }
        private AirspaceClassification classification;

        protected override string GetNameForDisplay()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Returns the short chart label. Danger, prohibited and restricted areas and airways use
        /// Identifier when it is non-empty, and a Notam instance uses its NOTAM subject. The zone
        /// types and Other TMZ/RMZ use FriendlyType, and radio airspace uses SubType even when it
        /// is empty. Every case that breaks out of the switch falls back to GetNameForDisplay,
        /// which is FriendlyName.
        /// </summary>
        public string GetChartNameLabel()
        {
            switch (Type)
            {
                case AirspaceType.DangerArea:
                case AirspaceType.ProhibitedArea:
                case AirspaceType.RestrictedArea:
                    if (Identifier.Length != 0) return Identifier;
                    break;
                case AirspaceType.Airway:
                    if (Identifier.Length != 0) return Identifier;
                    break;
                case AirspaceType.Notam:
                    Notam notam = this as Notam;
                    if (notam != null) return NotamInterpretation.GetNotamSubject(notam);
                    break;
                case AirspaceType.Sporting:
                case AirspaceType.CtrCta:
                case AirspaceType.Matz:
                case AirspaceType.Atz:
                    return FriendlyType;
                case AirspaceType.TransponderMandatoryZone:
                case AirspaceType.RadioMandatoryZone:
                    return FriendlyType;
                case AirspaceType.Radio:
                    return SubType;
                case AirspaceType.Other:
                    if (IsTransponderMandatoryZone(this) || IsRadioMandatoryZone(this))
                    {
                        return FriendlyType;
                    }
                    break;
            }

            return GetNameForDisplay();
        }

        /// <summary>
        /// Appends entries after the base class ones in a fixed order: Location, Ident, Class,
        /// Active, Radio, Phone, Notes, each only when it has a value. Ident is left out for radio
        /// airspace, and a phone value that IsPhoneNumberWebsite accepts as a web address is not
        /// listed under Phone.
        /// </summary>
        protected override void GetInformation( List<KeyValuePair<string, string>> information, 
            object serviceProvider )
        {
            base.GetInformation (information, serviceProvider);

            if (Type == AirspaceType.DangerArea || Type == AirspaceType.RestrictedArea || Type == AirspaceType.ProhibitedArea)
            {
                information.Add(new KeyValuePair<string, string>("Location", Name));
            }
            if (Identifier.Length != 0 && Type != AirspaceType.Radio)
            {
                information.Add(new KeyValuePair<string, string>("Ident", Identifier));
            }
            if( Classification != AirspaceClassification.Unknown ) information.Add(
                new KeyValuePair<string, string>("Class", Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification)));
            if (Active != AirspaceActive.Unknown) information.Add(
                new KeyValuePair<string, string>("Active", GetFriendlyActive()));
            // Several stations each get their own Radio entry with the frequency formatted as
            // 000.000, so 118.5 shows as "118.500". A single station uses GetFriendlyRadio, and
            // with none the unparsed RadioContact text is shown as it is.
            if (HasRadioStations)
            {
                if (RadioStations.Count > 1)
                {
                    foreach (RadioStation station in RadioStations)
                    {
                        string extended = station.Callsign + " on " + station.Frequency.ToString("000.000");
                        if (station.Qualifier.Length != 0) extended += " (" + station.Qualifier + ")";
                        information.Add(new KeyValuePair<string, string>("Radio", extended));
                    }
                }
                else
                {
                    information.Add(new KeyValuePair<string, string>("Radio", GetFriendlyRadio()));
                }
            }
            else
            {
                if (RadioContact.Length != 0) information.Add(
                    new KeyValuePair<string, string>("Radio", RadioContact));
            }
            if (PhoneContact.Length != 0)
            {
                string header, website;
                if (!IsPhoneNumberWebsite(PhoneContact, out header, out website))
                {
                    information.Add(new KeyValuePair<string, string>("Phone", PhoneContact));
                }
            }
            if (Notes.Length != 0) information.Add(
                new KeyValuePair<string, string>("Notes", Notes));
        }

        public static bool IsPhoneNumberWebsite(string phoneNumber, out string header, out string website)
        {
            header = null;
            website = null;
            if (phoneNumber.StartsWith("http://"))
            {
                website = phoneNumber;
                int pos = website.IndexOf(" (");
                if (pos != -1 && website[website.Length - 1] == ')')
                {
                    header = website.Substring(pos + 2, website.Length - pos - 3);
                    website = website.Substring(0, pos);
                }
                else
                {
                    header = "Website";
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins each station's friendly text with " or ", in list order; with no stations the
        /// result is empty. Reading RadioStations here creates the list if it does not exist yet.
        /// </summary>
        public string GetFriendlyRadio()
        {
            string categoryString = string.Empty;
            foreach (RadioStation station in this.RadioStations)
            {
                if (categoryString.Length != 0) categoryString += " or ";
                categoryString += station.ToFriendlyString();
            }
            return categoryString;
        }
        private string GetFriendlyActive()
        {
            switch (Active)
            {
                case AirspaceActive.EveryDay: return "Every day";
                case AirspaceActive.WeekDay: return "Weekdays";
                case AirspaceActive.ByNotam: return "By NOTAM";
                default: return "Unknown";
            }
        }
        /// <summary>
        /// A non-empty SubType wins over the Type-based name, except that radio airspace with
        /// SubType "FIS" is spelled out. Without a SubType, CtrCta shows its class, or a generic
        /// name when the class is Unknown, and unlisted types fall back to the enum member name.
        /// </summary>
        public string FriendlyType
        {
            get
            {
                if (SubType.Length != 0)
                {
                    if (Type == AirspaceType.Radio && SubType == "FIS")
                    {
                        return "Flight Information Service";
                    }
                    return SubType;
                }
                switch (Type)
                {
                    case AirspaceType.CtrCta:
                        if (Classification == AirspaceClassification.Unknown) return "Controlled Airspace";
                        return "Class " + Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification);
                    case AirspaceType.Airway: return "Airway";
                    case AirspaceType.DangerArea: return "Danger Area";
                    case AirspaceType.ProhibitedArea: return "Prohibited Area";
                    case AirspaceType.RestrictedArea: return "Restricted Area";
                    case AirspaceType.Matz: return "MATZ";
                    case AirspaceType.Atz: return "ATZ";
                    case AirspaceType.Sporting: return "Aerial Sports";
                    case AirspaceType.Parachuting: return "Dropzone";
                    case AirspaceType.Notam: return "NOTAM";
                    case AirspaceType.Fir: return "FIR";
                    case AirspaceType.Radio: return "Radio Service";
                    default:
                        return Type.ToString();
                }
            }
        }
        /// <summary>
        /// Combines Name, Identifier and FriendlyType by type. For example a restricted area with
        /// Identifier "R1" and no SubType gives "Restricted Area R1"; without an Identifier it
        /// gives Name followed by "Restricted Area". Types not listed return Name alone.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                switch (Type)
                {
                    case AirspaceType.Airway:
                        return FriendlyType + " " + this.Name;
                    case AirspaceType.DangerArea:
                    case AirspaceType.ProhibitedArea:
                    case AirspaceType.RestrictedArea:
                        if (Identifier.Length != 0) return FriendlyType + " " + Identifier;
                        return this.Name + " " + FriendlyType;
                    case AirspaceType.Sporting:
                    case AirspaceType.Parachuting:
                    case AirspaceType.CtrCta:
                    case AirspaceType.Matz:
                    case AirspaceType.Atz:
                    case AirspaceType.Other:
                    case AirspaceType.Fir:
                        return this.Name + " " + FriendlyType;
                    case AirspaceType.Radio:
                        if (Identifier.Length != 0) return Identifier + " " + FriendlyType;
                        return this.Name + " " + FriendlyType;
                    default:
                        return this.Name;
                }
            }
        }

        public EarthPosition Position
        {
            get
            {
                return Geometry.GetPosition();
            }
        }

        /// <summary>
        /// Only RestrictedArea airspace qualifies, and only with one of four exact SubType texts.
        /// </summary>
        public static bool IsTraOrTsa(AirspaceEntity airspace)
		{
		    return airspace.Type == AirspaceType.RestrictedArea &&
		        (
		            airspace.SubType == "TRA" ||
		            airspace.SubType == "TSA" ||
		            airspace.SubType == "TRA/TSA" ||
		            airspace.SubType == "CBA"
		        );
		}

        /// <summary>
        /// True for radio airspace whose Identifier is exactly four digits, such as "1234"; "123"
        /// or "12A4" fail.
        /// </summary>
        public bool IsSquawk()
        {
            return Type == AirspaceType.Radio && Identifier.Length == 4 &&
                char.IsDigit(Identifier, 0) &&
                char.IsDigit(Identifier, 1) &&
                char.IsDigit(Identifier, 2) &&
                char.IsDigit(Identifier, 3);
        }

        #endregion

	}
}
