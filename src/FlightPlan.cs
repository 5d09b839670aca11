/*
 * Holds one flight plan whose property setters check and uppercase each field, and turns it into
 * ATS message text and back. Serialize and Deserialize store every field as an attribute of one
 * XML element. A private flag lets Deserialize load a draft with empty fields through the same
 * setters. Parse reads FPL text back into a partly filled plan and returns the item 18 text
 * separately. ToString and ToSplString build their text only when IsComplete passes;
 * IsCompleteAndReady adds cross-field checks. Each enum is written as one letter by a Format
 * helper and read back by the matching Parse helper, so each pair must change together.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A new instance starts with an empty identification, type and aerodromes, zero speed, level,
	/// EET and endurance. IsComplete rejects all of these, so the instance must be filled in before
	/// ToString or ToSplString produce anything other than "Invalid Flightplan".
	/// </summary>
	public class FlightPlan
	{
		public FlightPlan()
		{
		}
		
		/// <summary>
		/// Set only inside Deserialize so that the Other and AircraftColourAndMarkings setters skip
		/// their AFTN character checks for stored data, and a draft's empty identifiers, type and
		/// zero EET load back.
		/// </summary>
		private bool deserializing = false;
		
		private WakeTurbulenceCategory wakeTurbulenceCategory;
		private CruisingSpeedType cruisingSpeedType;
		/// <summary>
		/// Zero until set. IsComplete needs a positive speed, and a positive level unless the level
		/// type is Vfr.
		/// </summary>
		private int cruisingSpeedValue= 0;
		private int cruisingLevelValue = 0;
		private FlightRules flightRules = FlightRules.Vfr;
		/// <summary>
		/// Enum.IsDefined makes an integer cast to FlightRules that names no member throw here, so
		/// a bad value is caught at assignment rather than later in FormatFlightRules. The other
		/// enum-typed properties follow the same pattern.
		/// </summary>
		public FlightRules FlightRules
		{
			get { return flightRules; }
			set
			{
				if (!Enum.IsDefined(typeof(FlightRules), value))
					throw new ArgumentException("value");
				flightRules = value;
			}
		}
		private FlightType flightType = FlightType.General;
		public FlightType FlightType
		{
			get { return flightType; }
			set
			{
				if (!Enum.IsDefined(typeof(FlightType), value))
					throw new ArgumentException("value");
				flightType = value;
			}
		}
		private string aircraftIdentification = string.Empty;
		/// <summary>
		/// Accepts one to seven letters or digits, stored uppercase, so "gabcd" is kept as "GABCD".
		/// Null, spaces and punctuation throw. An empty value passes only during Deserialize.
		/// </summary>
		public string AircraftIdentification
		{
			get { return aircraftIdentification; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Length > 7)
					throw new ArgumentException("Aircraft identification must be seven characters or fewer.");
				if (value.Length == 0 && !deserializing)
					throw new ArgumentException("Aircraft identification must be specified.");
				if (ValueContainsNonLetterOrDigits(value))
					throw new ArgumentException("Aircraft identification must contain only letters and digits.");
				aircraftIdentification = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private int numberOfAircraft = 1;
		public int NumberOfAircraft
		{
			get { return numberOfAircraft; }
			set
			{
				// Clamps to the range 1 to 99 instead of throwing: 0 becomes 1 and 150 becomes 99.
				value = Math.Max(value, 1);
				value = Math.Min(value, 99);
				numberOfAircraft = value;
			}
		}
		private string aircraftType = string.Empty;
		public string AircraftType
		{
			get { return aircraftType; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Two to four characters are required, so a one-character type always throws. An
				// empty type is let through only while deserializing. For example, "c172" is
				// stored as "C172".
				if (value.Length > 4 || (value.Length < 2 && !(deserializing && value.Length == 0)))
 					throw new ArgumentException("Aircraft type must be between two and four characters.");
				if (ValueContainsNonLetterOrDigits(value))
 					throw new ArgumentException("Aircraft type must contain only letters and digits.");
 				aircraftType = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		public WakeTurbulenceCategory WakeTurbulenceCategory
		{
			get { return wakeTurbulenceCategory; }
			set
			{
				if (!Enum.IsDefined(typeof(WakeTurbulenceCategory), value))
					throw new ArgumentException("value");
				wakeTurbulenceCategory = value;
			}
		}
		private string equipment1 = "S";
		/// <summary>
		/// Only letters and digits are checked, with no length limit. An empty string passes this
		/// setter, but IsComplete then fails.
		/// </summary>
		public string Equipment1
		{
			get { return equipment1; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (ValueContainsNonLetterOrDigits(value))
					throw new ArgumentException("Equipment must contain only letters and digits.");
				equipment1 = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string equipment2 = "S";
		public string Equipment2
		{
			get { return equipment2; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (ValueContainsNonLetterOrDigits(value))
					throw new ArgumentException("Equipment must contain only letters and digits.");
				equipment2 = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string departureAerodromeIdentifier = string.Empty;
		public string DepartureAerodromeIdentifier
		{
			get { return departureAerodromeIdentifier; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Only the length is checked here, not the characters. A value of exactly four
				// characters is uppercased, and an empty one passes only during Deserialize.
				if (value.Length != 4 && !(deserializing && value.Length == 0))
					throw new ArgumentException("Departure aerodrome identifier must be four characters.");
 				departureAerodromeIdentifier = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string destinationAerodromeIdentifier = string.Empty;
		public string DestinationAerodromeIdentifier
		{
			get { return destinationAerodromeIdentifier; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Length != 4 && !(deserializing && value.Length == 0))
					throw new ArgumentException("Destination aerodrome identifier must be four characters.");
 				destinationAerodromeIdentifier = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string alternateAerodrome1Identifier = string.Empty;
		public string AlternateAerodrome1Identifier
		{
			get { return alternateAerodrome1Identifier; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Unlike departure and destination, an alternate may be empty at any time.
				// IsCompleteAndReady and the message builders treat an empty alternate as absent.
				if (value.Length != 4 && value.Length != 0)
					throw new ArgumentException("Alternate aerodrome identifier must be four characters if specified.");
 				alternateAerodrome1Identifier = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string alternateAerodrome2Identifier = string.Empty;
		public string AlternateAerodrome2Identifier
		{
			get { return alternateAerodrome2Identifier; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Length != 4 && value.Length != 0)
					throw new ArgumentException("Alternate aerodrome identifier must be four characters if specified.");
 				alternateAerodrome2Identifier = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		
		
		/// <summary>
		/// Captured when the instance is built: the current UTC time plus one hour, marked with
		/// Kind Utc so that the DepartureTime setter's rule holds from the start.
		/// </summary>
		private DateTime departureTime = DateTime.SpecifyKind(DateTime.UtcNow.AddHours(1), DateTimeKind.Utc);
		public DateTime DepartureTime
		{
			get
			{
				return departureTime;
			}
			set
			{
				// Local and Unspecified kinds both throw. Deserialize passes the setter because
				// DateTime.FromFileTimeUtc returns a value of kind Utc.
				if (value.Kind != DateTimeKind.Utc)
					throw new ArgumentException("Departure time must be specified in UTC.");
				departureTime = value;
			}
		}
		
		private CruisingLevelType cruisingLevelType = CruisingLevelType.Altitude;
		public CruisingLevelType CruisingLevelType
		{
			get { return cruisingLevelType; }
			set
			{
				if (!Enum.IsDefined(typeof(CruisingLevelType), value))
					throw new ArgumentException("value");
				cruisingLevelType = value;
			}
		}
		public int CruisingSpeedValue
		{
			get { return cruisingSpeedValue; }
			set
			{
				// This throws IndexOutOfRangeException rather than ArgumentException, so a caller
				// that catches ArgumentException alone will not catch an out-of-range speed.
				// CruisingLevelValue behaves the same way.
				if (value < 0 || value > 9999)
					throw new IndexOutOfRangeException("Cruising speed is invalid.");
				cruisingSpeedValue = value;
			}
		}
		public CruisingSpeedType CruisingSpeedType
		{
			get { return cruisingSpeedType; }
			set
			{
				if (!Enum.IsDefined(typeof(CruisingSpeedType), value))
					throw new ArgumentException("value");
				cruisingSpeedType = value;
			}
		}
		public int CruisingLevelValue
		{
			get { return cruisingLevelValue; }
			set
			{
				if (value < 0 || value > 9999)
					throw new IndexOutOfRangeException("Cruising level is invalid.");
				cruisingLevelValue = value;
			}
		}
		private string route = string.Empty;
		public string Route
		{
			get { return route; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Only the two-character sequence "\r\n" is looked for. The route is then
				// uppercased and stored.
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Route cannot contain newlines.");
				route = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private TimeSpan estimatedEnrouteTime = TimeSpan.Zero;
		public TimeSpan EstimatedEnrouteTime
		{
			get { return estimatedEnrouteTime; }
			set
			{
				// Valid range is one minute to 99 hours. TimeSpan.Zero is the field default and
				// is assigned back only while deserializing a draft.
				if ((value.TotalMinutes < 1 && !(deserializing && value == TimeSpan.Zero)) || value.TotalHours > 99)
					throw new ArgumentException("Estimated enroute time is invalid.");
				estimatedEnrouteTime = value;
			}
		}
		private string other = string.Empty;
 		/// <summary>
 		/// Adds a "KEY/VALUE" pair, separated from any existing text by one space. For example,
 		/// with empty Other, AppendOther("DEP", "ROLAT") and then AppendOther("RMK", "X") give
 		/// "DEP/ROLAT RMK/X". This writes the field directly, so the setter's uppercasing and AFTN
 		/// check are not applied.
 		/// </summary>
 		public void AppendOther(string key, string value)
		{
			if (other.Length != 0)
				other += " ";
			other += key + "/" + value;
		}
		public string Other
		{
			get { return other; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Other information cannot contain newlines.");
				// MakeAftnFriendly drops disallowed characters and also uppercases the rest. Any
				// difference from the input therefore throws, and that includes lowercase letters:
				// "dep/egcc" is rejected, while "DEP/EGCC" is accepted.
				if (!deserializing && MakeAftnFriendly(value) != value)
					throw new ArgumentException("Other information cannot contain characters incompatible with the AFTN.");
				other = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		
		public string PilotInCommand
		{
			get { return pilotInCommand; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// The limit is 45 characters and "\r\n" is rejected, but no character check is
				// made here. IsCompleteAndReady later rejects characters above '~'.
				if (value.Length > 45)
					throw new ArgumentException("Pilot in command must be forty-five characters or fewer.");
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Pilot in command cannot contain newlines.");
				pilotInCommand = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		
		

		private TimeSpan endurance = TimeSpan.Zero;
		public TimeSpan Endurance
		{
			get { return endurance; }
			set
			{
				// Zero is allowed here, but IsComplete requires at least one minute.
				// FormatTimeSpan writes the value as HHMM, so a value up to 99 hours fits in four
				// digits.
				if (value.TotalMinutes < 0)
					throw new ArgumentException("Endurance must be at least zero.");
				if (value.TotalHours > 99)
					throw new ArgumentException("Endurance must be at most 99 hours.");
				endurance = value;
			}
		}
		private int personsOnBoard = 1;
		public int PersonsOnBoard
		{
			get { return personsOnBoard; }
			set
			{
				// Written without padding in item 19, so 2 becomes "P/2".
				if (value < 1 || value > 999)
					throw new ArgumentException("Persons on board is invalid.");
				personsOnBoard = value;
			}
		}
		private EmergencyRadio emergencyRadio = new EmergencyRadio();
		/// <summary>
		/// Only Deserialize replaces this object. Other callers change its flags through the
		/// returned instance, and the next Serialize or ToString reflects the change.
		/// SurvivalEquipment, LifeJackets and Dinghies work the same way.
		/// </summary>
		public EmergencyRadio EmergencyRadio
		{
			get { return emergencyRadio; }
			private set { emergencyRadio = value; }
		}
		private SurvivalEquipment survivalEquipment = new SurvivalEquipment();
		public SurvivalEquipment SurvivalEquipment
		{
			get { return survivalEquipment; }
			private set { survivalEquipment = value; }
		}
		private LifeJackets lifeJackets = new LifeJackets();
		public LifeJackets LifeJackets
		{
			get { return lifeJackets; }
			private set { lifeJackets = value; }
		}
		private Dinghies dinghies = new Dinghies();
		public Dinghies Dinghies
		{
			get { return dinghies; }
			private set { dinghies = value; }
		}
		private string aircraftColourAndMarkings = string.Empty;
		public string AircraftColourAndMarkings
		{
			get { return aircraftColourAndMarkings; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				if (value.Length > 60)
					throw new ArgumentException("Aircraft colour and markings must be sixty characters or fewer.");
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Aircraft colour and markings cannot contain newlines.");
				// During deserialization both character checks are skipped. Otherwise only
				// letters, digits, space, '+', '.' and ',' pass, because the check below also
				// rejects '/'.
				if (!deserializing && ContainsInvalidAftnCharacters(value))
					throw new ArgumentException("Invalid characters encountered.");
				if (!deserializing && value.IndexOf('/') != -1)
					throw new ArgumentException("Invalid characters encountered.");
				aircraftColourAndMarkings = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string remarks = string.Empty;
		public string Remarks
		{
			get { return remarks; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				// Limited to 55 characters. Unlike Other, no AFTN character check is made.
				if (value.Length > 55)
					throw new ArgumentException("Remarks must be fifty-five characters or fewer.");
				if (value.IndexOf("\r\n") != -1)
					throw new ArgumentException("Remarks cannot contain newlines.");
 				remarks = value.ToUpper(CultureInfo.InvariantCulture);
			}
		}
		private string pilotInCommand = string.Empty;
		public static FlightPlan Deserialize(string xml)
		{
			// IgnoreWhitespace is set, and ReadToFollowing stops on the first element named
			// exactly "Flightplan" at any depth. Its attributes are then read in any order by
			// name.
			XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings() { IgnoreWhitespace = true });
			if (!reader.ReadToFollowing("Flightplan"))
				throw new ArgumentException("xml");
			FlightPlan fp = new FlightPlan();
			// Attributes are assigned through the public setters, so a missing attribute gives
			// null and throws, as do out-of-range values. Only the AFTN character checks and the
			// checks on a draft's empty fields and zero EET are skipped.
			fp.deserializing = true;
			
			fp.FlightRules = ParseFlightRules(reader.GetAttribute("FlightRules"));
			fp.FlightType = ParseFlightType(reader.GetAttribute("FlightType"));
			fp.AircraftIdentification = reader.GetAttribute("AircraftIdentification");
			fp.NumberOfAircraft = int.Parse(reader.GetAttribute("NumberOfAircraft"), CultureInfo.InvariantCulture);
			fp.AircraftType = reader.GetAttribute("AircraftType");
			fp.WakeTurbulenceCategory = ParseWakeTurbulenceCategory(reader.GetAttribute("WakeTurbulenceCategory"));
			fp.Equipment1 = reader.GetAttribute("Equipment1");
			fp.Equipment2 = reader.GetAttribute("Equipment2");
			fp.DepartureAerodromeIdentifier = reader.GetAttribute("DepartureAerodromeIdentifier");
			fp.DestinationAerodromeIdentifier = reader.GetAttribute("DestinationAerodromeIdentifier");
			fp.AlternateAerodrome1Identifier = reader.GetAttribute("AlternateAerodrome1Identifier");
			fp.AlternateAerodrome2Identifier = reader.GetAttribute("AlternateAerodrome2Identifier");
			// The stored value is a Windows file time, which is the form Serialize writes.
			// DateTime.FromFileTimeUtc turns it back into a UTC DateTime, so it passes the
			// setter's Kind check.
			fp.DepartureTime = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("DepartureTime"), NumberStyles.Integer, CultureInfo.InvariantCulture));
			fp.CruisingSpeedType = ParseCruisingSpeedType(reader.GetAttribute("CruisingSpeedType"));
			fp.CruisingSpeedValue = int.Parse(reader.GetAttribute("CruisingSpeedValue"), CultureInfo.InvariantCulture);
			fp.CruisingLevelType = ParseCruisingLevelType(reader.GetAttribute("CruisingLevelType"));
			fp.CruisingLevelValue = int.Parse(reader.GetAttribute("CruisingLevelValue"), CultureInfo.InvariantCulture);
			fp.Route = reader.GetAttribute("Route");
			fp.EstimatedEnrouteTime = ParseTimeSpan(reader.GetAttribute("EstimatedEnrouteTime"));
			fp.Other = reader.GetAttribute("Other");
			fp.Endurance = ParseTimeSpan(reader.GetAttribute("Endurance"));
			fp.PersonsOnBoard = int.Parse(reader.GetAttribute("PersonsOnBoard"));
			fp.EmergencyRadio = ParseEmergencyRadio(reader.GetAttribute("EmergencyRadio"));
			fp.SurvivalEquipment = ParseSurvivalEquipment(reader.GetAttribute("SurvivalEquipment"));
			fp.LifeJackets = ParseLifeJackets(reader.GetAttribute("LifeJackets"));
			fp.Dinghies = ParseDinghies(reader.GetAttribute("Dinghies"));
			fp.AircraftColourAndMarkings = reader.GetAttribute("AircraftColourAndMarkings");
			fp.Remarks = reader.GetAttribute("Remarks");
			fp.PilotInCommand = reader.GetAttribute("PilotInCommand");
			
			// The flag is cleared only when every attribute has loaded. If any setter or parse
			// throws, the exception leaves this method and the half-built plan is never returned.
			fp.deserializing = false;
			
			return fp;
		}
		
		public string Serialize()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Indentation is on, so the result is a formatted XML declaration followed by one
				// Flightplan element that carries every field as an attribute.
				XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 };
				using (XmlWriter xmlw = XmlWriter.Create(stream, settings))
				{
					xmlw.WriteStartDocument();
					xmlw.WriteStartElement("Flightplan");
					
					xmlw.WriteAttributeString("FlightRules", FormatFlightRules(FlightRules));
					xmlw.WriteAttributeString("FlightType", FormatFlightType(FlightType));
					xmlw.WriteAttributeString("AircraftIdentification", AircraftIdentification);
					xmlw.WriteAttributeString("NumberOfAircraft", NumberOfAircraft.ToString(CultureInfo.InvariantCulture));
					xmlw.WriteAttributeString("AircraftType", AircraftType);
					xmlw.WriteAttributeString("WakeTurbulenceCategory", FormatWakeTurbulenceCategory(WakeTurbulenceCategory));
					xmlw.WriteAttributeString("Equipment1", Equipment1);
					xmlw.WriteAttributeString("Equipment2", Equipment2);
					xmlw.WriteAttributeString("DepartureAerodromeIdentifier", DepartureAerodromeIdentifier);
					xmlw.WriteAttributeString("DestinationAerodromeIdentifier", DestinationAerodromeIdentifier);
					xmlw.WriteAttributeString("AlternateAerodrome1Identifier", AlternateAerodrome1Identifier);
					xmlw.WriteAttributeString("AlternateAerodrome2Identifier", AlternateAerodrome2Identifier);
					// Written as a 64-bit file-time count rather than a formatted date, so
					// Deserialize can restore the exact instant without culture-dependent parsing.
					xmlw.WriteAttributeString("DepartureTime", DepartureTime.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
					xmlw.WriteAttributeString("CruisingSpeedType", FormatCruisingSpeedType(CruisingSpeedType));
					xmlw.WriteAttributeString("CruisingSpeedValue", CruisingSpeedValue.ToString(CultureInfo.InvariantCulture));
					xmlw.WriteAttributeString("CruisingLevelType", FormatCruisingLevelType(CruisingLevelType));
					xmlw.WriteAttributeString("CruisingLevelValue", CruisingLevelValue.ToString(CultureInfo.InvariantCulture));
					xmlw.WriteAttributeString("Route", Route);
					xmlw.WriteAttributeString("EstimatedEnrouteTime", FormatTimeSpan(EstimatedEnrouteTime));
					xmlw.WriteAttributeString("Other", Other);
					xmlw.WriteAttributeString("Endurance", FormatTimeSpan(Endurance));
					xmlw.WriteAttributeString("PersonsOnBoard", PersonsOnBoard.ToString(CultureInfo.InvariantCulture));
					xmlw.WriteAttributeString("EmergencyRadio", FormatEmergencyRadio(EmergencyRadio));
					xmlw.WriteAttributeString("SurvivalEquipment", FormatSurvivalEquipment(SurvivalEquipment));
					xmlw.WriteAttributeString("LifeJackets", FormatLifeJackets(LifeJackets));
					xmlw.WriteAttributeString("Dinghies", FormatDinghies(Dinghies));
					xmlw.WriteAttributeString("AircraftColourAndMarkings", AircraftColourAndMarkings);
					xmlw.WriteAttributeString("Remarks", Remarks);
					xmlw.WriteAttributeString("PilotInCommand", PilotInCommand);
					
					xmlw.WriteEndElement();
					xmlw.WriteEndDocument();
					// The writer must be flushed before the stream is rewound. Otherwise buffered
					// output could be missing from the text read back.
					xmlw.Flush();
				}
				
				// The writer leaves the stream position at the end, so it is rewound to the start
				// before StreamReader reads the whole document as a string.
				stream.Seek(0, SeekOrigin.Begin);
				using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
					return sr.ReadToEnd();
			}
		}
		
		public string CreateDelayMessage(DateTime newDepartureTime)
		{
			// The new time must be UTC and on the same calendar day as the stored departure. The
			// DOF field is always taken from the stored DepartureTime, so a new time on another
			// day throws.
			if (newDepartureTime.Kind != DateTimeKind.Utc)
				throw new ArgumentException("newDepartureTime");
			if (newDepartureTime.Date != this.DepartureTime.Date)
				throw new ArgumentException("newDepartureTime");

			StringBuilder dla = new StringBuilder();
			// For example, identification ABCD from EGCC with a new time of 14:30 to EGJJ gives
			// "(DLA-ABCD-EGCC1430-EGJJ-DOF/" followed by the stored date as yyMMdd and ")".
			dla.Append("(DLA-" + AircraftIdentification + "-" + this.DepartureAerodromeIdentifier + newDepartureTime.ToString("HHmm") + "-" + DestinationAerodromeIdentifier + "-");
			dla.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
			dla.Append(")");
			return dla.ToString();
		}
		
		public string CreateCancelMessage()
		{
			// Uses the stored departure time for both the time group and the DOF.
			return CreateCancelMessage(DepartureTime);
		}
		
		public string CreateCancelMessage(DateTime departureTime)
		{
			StringBuilder cnl = new StringBuilder();
			// The time group comes from the argument, but DOF still comes from the stored
			// DepartureTime. Unlike CreateDelayMessage, this overload does not check the
			// argument's Kind.
			cnl.Append("(CNL-" + AircraftIdentification + "-" + this.DepartureAerodromeIdentifier + departureTime.ToString("HHmm") + "-" + DestinationAerodromeIdentifier + "-");
			cnl.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
			cnl.Append(")");
			return cnl.ToString();
		}
		
		public string CreateArrivalMessage(DateTime arrivalTime)
		{
			if (arrivalTime.Kind != DateTimeKind.Utc)
				throw new ArgumentException("arrivalTime");

			StringBuilder arr = new StringBuilder();
			arr.Append("(ARR-" + AircraftIdentification + "-" + this.DepartureAerodromeIdentifier + "-");
			// In ARR the time is attached to the destination rather than to the departure
			// aerodrome: for example "-EGJJ1545-" for an arrival at 15:45 UTC.
			arr.Append(DestinationAerodromeIdentifier + arrivalTime.ToString("HHmm") + "-");
			arr.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
			arr.Append(")");
			return arr.ToString();
		}

		public override string ToString()
		{
			// Produces the FPL text without the item 19 supplementary fields.
			return ToString(false);
		}
		
		public string ToSplString()
		{
			// An incomplete plan gives the fixed text "Invalid Flightplan" instead of a partial
			// message. ToString(bool) and ToSupplementaryInformationString do the same.
			if (!IsComplete())
				return "Invalid Flightplan";
			StringBuilder fp = new StringBuilder();
			// SPL uses the identification line, the destination and EET line, item 18 and item 19.
			// It leaves out the flight rules, aircraft type, equipment, speed, level and route
			// that ToString writes.
			fp.Append("(SPL-" + AircraftIdentification + "-" + this.DepartureAerodromeIdentifier + DepartureTime.ToString("HHmm") + "\r\n");
			fp.Append("-" + DestinationAerodromeIdentifier + FormatTimeSpan(EstimatedEnrouteTime));
			if (AlternateAerodrome1Identifier.Length != 0)
				fp.Append(" " + AlternateAerodrome1Identifier);
			if (AlternateAerodrome2Identifier.Length != 0)
				fp.Append(" " + AlternateAerodrome2Identifier);
			fp.Append("\r\n");
			fp.Append("-" + Other);
			// DOF is added only when Other does not already contain "DOF/" in any letter case, so
			// a DOF given by the user is never written twice.
			if (Other.IndexOf("DOF/", StringComparison.InvariantCultureIgnoreCase) == -1)
				fp.Append(" DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
			fp.Append("\r\n");
			fp.Append(ToSupplementaryInformationString() + ")");
			return EnsureLineLength(fp.ToString());
		}
		
		public string ToString(bool includeSupplementary)
		{
			if (!IsComplete())
				return "Invalid Flightplan";
			StringBuilder fp = new StringBuilder();
			fp.Append("(FPL-" + AircraftIdentification + "-" + FormatFlightRules(FlightRules) + FormatFlightType(FlightType) + "\r\n");
			fp.Append("-");
			// The count of aircraft prefixes the type only for formations: 2 Cessnas give
			// "-2C172/L-…", while a single aircraft gives "-C172/L-…".
			if (NumberOfAircraft > 1)
				fp.Append(NumberOfAircraft.ToString(CultureInfo.InvariantCulture));
			fp.Append(AircraftType + "/" + FormatWakeTurbulenceCategory(WakeTurbulenceCategory) + "-" + Equipment1 + "/" + Equipment2 + "\r\n");
			fp.Append("-" + this.DepartureAerodromeIdentifier + DepartureTime.ToString("HHmm") + "\r\n");
			// Speed is zero-padded to four digits (three for Mach) and level to three (four for
			// metric levels), e.g. Knots 100 at Altitude 20 gives "N0100A020". VFR replaces the
			// level group entirely.
			fp.Append("-" + FormatCruisingSpeedType(CruisingSpeedType) + CruisingSpeedValue.ToString(CruisingSpeedType == CruisingSpeedType.Mach ? "000" : "0000", CultureInfo.InvariantCulture));
			if (CruisingLevelType == CruisingLevelType.Vfr)
				fp.Append("VFR");
			else
				fp.Append(FormatCruisingLevelType(CruisingLevelType) + CruisingLevelValue.ToString(CruisingLevelType == CruisingLevelType.StandardLevel || CruisingLevelType == CruisingLevelType.Metric ? "0000" : "000", CultureInfo.InvariantCulture));
			// The route follows the speed and level after one space, which is why Parse splits
			// them at the first space.
			fp.Append(" " + Route + "\r\n");
			fp.Append("-" + DestinationAerodromeIdentifier + FormatTimeSpan(EstimatedEnrouteTime));
			if (AlternateAerodrome1Identifier.Length != 0)
				fp.Append(" " + AlternateAerodrome1Identifier);
			if (AlternateAerodrome2Identifier.Length != 0)
				fp.Append(" " + AlternateAerodrome2Identifier);
			fp.Append("\r\n");
			fp.Append("-" + Other);
			if (Other.IndexOf("DOF/", StringComparison.InvariantCultureIgnoreCase) == -1)
				fp.Append(" DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
			// Item 19 goes on its own line before the closing bracket, and only when
			// includeSupplementary is true.
			if (includeSupplementary)
			{
				fp.Append("\r\n");
				fp.Append(ToSupplementaryInformationString());
			}
			fp.Append(")");
			return EnsureLineLength(fp.ToString());
		}
		
		private string ToSupplementaryInformationString()
		{
			if (!IsComplete())
				return "Invalid Flightplan";
			StringBuilder fp = new StringBuilder();
			// A typical result is "-E/0430 P/2 R/VE S/M J/LF D/02 010 C ORANGE A/WHITE". Groups
			// whose flags are all false, or whose text is empty, are left out. Endurance and
			// persons on board are always written.
			fp.Append("-E/" + FormatTimeSpan(Endurance));
			fp.Append(" P/" + PersonsOnBoard.ToString(CultureInfo.InvariantCulture));
			if (EmergencyRadio.Vhf || EmergencyRadio.Uhf || EmergencyRadio.Elba)
				fp.Append(" R/" + FormatEmergencyRadio(EmergencyRadio));
			if (SurvivalEquipment.Polar || SurvivalEquipment.Desert || SurvivalEquipment.Maritime || SurvivalEquipment.Jungle)
				fp.Append(" S/" + FormatSurvivalEquipment(SurvivalEquipment));
			// FormatLifeJackets supplies its own "J/" prefix, which is why only a space is added
			// here.
			if (LifeJackets.AreSpecified())
				fp.Append(" " + FormatLifeJackets(LifeJackets));
			// Dinghies are written only when Number is positive. The count is padded to two digits
			// and the capacity to three, so 2 dinghies for 10 people give "D/02 010". Zero
			// capacity, no cover and an empty colour are each skipped.
			if (Dinghies.Number > 0)
			{
				fp.Append(" D/" + Dinghies.Number.ToString("00", CultureInfo.InvariantCulture));
				if (Dinghies.Capacity != 0)
					fp.Append(" " + Dinghies.Capacity.ToString("000", CultureInfo.InvariantCulture));
				if (Dinghies.Cover)
					fp.Append(" C");
				if (Dinghies.Colour.Length != 0)
					fp.Append(" " + Dinghies.Colour);
			}
			if (AircraftColourAndMarkings.Length != 0)
				fp.Append(" A/" + AircraftColourAndMarkings);
			if (Remarks.Length != 0)
				fp.Append(" N/" + Remarks);
			if (PilotInCommand.Length != 0)
				fp.Append(" C/" + PilotInCommand);
			return fp.ToString();
		}
		
		/// <summary>
		/// An ATS message's lines are no longer than 69 characters: a longer line is broken with
		/// "\r\n" at the last space before the limit, and the count starts again after the break.
		/// A line with no such space is left as it is.
		/// </summary>
		private string EnsureLineLength(string s)
		{
			StringBuilder result = new StringBuilder(s);
			int lineStart = 0;
			int lastSpace = -1;

			// A '\r' or '\n' starts a new count, so each line of the message is measured
			// separately. The counter i advances through the builder while it grows.
			for (int i = 0; i < result.Length; i++)
			{
				if (result[i] == '\r' || result[i] == '\n')
				{
					lineStart = i + 1;
					lastSpace = -1;
					continue;
				}
				if (result[i] == ' ')
					lastSpace = i;

				// The check fires when the current character is the 70th on the line. If a space
				// was seen, that space becomes "\r\n". For example, an 80-character line with its
				// last earlier space at offset 60 is split at offset 60, and scanning resumes from
				// the text after it.
				if (i - lineStart >= 69 && lastSpace != -1)
				{
					result[lastSpace] = '\r';
					result.Insert(lastSpace + 1, "\n");
					// i moves to the inserted '\n'. The loop's increment then continues with the
					// first character of the new line, which is where lineStart now points.
					i = lastSpace + 1;
					lineStart = i + 1;
					lastSpace = -1;
				}
			}
			return result.ToString();
		}
		private static Dinghies ParseDinghies(string value)
		{
			// Expects exactly the four '/'-separated parts written by FormatDinghies, such as
			// "2/10/C/ORANGE" or "2/10//ORANGE" with no cover. Fewer parts throw
			// IndexOutOfRangeException, and a part that is not a number throws FormatException.
			string[] parts = value.Split(new char[] { '/' });
			return new Dinghies()
			{
				Number = int.Parse(parts[0], CultureInfo.InvariantCulture),
				Capacity = int.Parse(parts[1], CultureInfo.InvariantCulture),
				Cover = (parts[2] == "C"),
				Colour = parts[3],
			};
		}
		private static string FormatDinghies(Dinghies d)
		{
			// Writes all four parts even when they are zero or empty, so ParseDinghies always
			// finds four parts. The cover part is empty when there is no cover.
			return d.Number.ToString(CultureInfo.InvariantCulture) + "/" + d.Capacity.ToString(CultureInfo.InvariantCulture) + "/" + (d.Cover ? "C" : "") + "/" + d.Colour;
		}
		
		private static LifeJackets ParseLifeJackets(string value)
		{
			// Each flag is set when its letter appears anywhere in the value. The "J/" that
			// FormatLifeJackets writes therefore sets General when the value is read back.
			LifeJackets j = new LifeJackets();
			if (value.IndexOf('J')!= -1)
				j.General = true;
			if (value.IndexOf('L')!= -1)
				j.Light = true;
			if (value.IndexOf('F')!= -1)
				j.Fluorescent = true;
			if (value.IndexOf('U')!= -1)
				j.Uhf = true;
			if (value.IndexOf('V')!= -1)
				j.Vhf = true;
			return j;
		}
		private static string FormatLifeJackets(LifeJackets j)
		{
			// Returns an empty string when AreSpecified is false, and otherwise "J/" followed by
			// the L, F, U and V letters in that fixed order. General has no letter of its own
			// apart from the J prefix.
			string s = string.Empty;
			if (j.AreSpecified())
			{
				s += "J/";
				s += (j.Light ? "L" : string.Empty) + (j.Fluorescent ? "F" : string.Empty) + (j.Uhf ? "U" : string.Empty) + (j.Vhf ? "V" : string.Empty);
			}
			return s;
		}
		private static SurvivalEquipment ParseSurvivalEquipment(string value)
		{
			// Letters are found anywhere in the value, in any order. An empty value gives an
			// object with every flag false.
			SurvivalEquipment s = new SurvivalEquipment();
			if (value.IndexOf('P')!= -1)
				s.Polar = true;
			if (value.IndexOf('D')!= -1)
				s.Desert = true;
			if (value.IndexOf('M')!= -1)
				s.Maritime = true;
			if (value.IndexOf('J')!= -1)
				s.Jungle = true;
			return s;
		}
		private static string FormatSurvivalEquipment(SurvivalEquipment e)
		{
			// Letters are written in the fixed order P, D, M, J, so the stored and printed forms
			// stay stable whatever order the flags were set in.
			return (e.Polar ? "P" : string.Empty) + (e.Desert ? "D" : string.Empty) + (e.Maritime ? "M" : string.Empty) + (e.Jungle ? "J" : string.Empty);
		}
		private static EmergencyRadio ParseEmergencyRadio(string value)
		{
			// U, V and E are looked for anywhere in the value, matching FormatEmergencyRadio,
			// which writes them in that order.
			EmergencyRadio e = new EmergencyRadio();
			if (value.IndexOf('U')!= -1)
				e.Uhf = true;
			if (value.IndexOf('V')!= -1)
				e.Vhf = true;
			if (value.IndexOf('E')!= -1)
				e.Elba = true;
			return e;
		}
		private static string FormatEmergencyRadio(EmergencyRadio e)
		{
			return (e.Uhf ? "U" : string.Empty) + (e.Vhf ? "V" : string.Empty) + (e.Elba ? "E" : string.Empty);
		}
		public static TimeSpan ParseTimeSpan(string value)
		{
			// Reads a fixed HHMM form: the first two characters are hours and the next two are
			// minutes, so "0130" gives one hour thirty. A value shorter than four characters
			// throws ArgumentOutOfRangeException.
			int hours = int.Parse(value.Substring(0, 2), CultureInfo.InvariantCulture);
			int minutes = int.Parse(value.Substring(2, 2), CultureInfo.InvariantCulture);
			return new TimeSpan(hours, minutes, 0);
		}

		public static string FormatTimeSpan(TimeSpan time)
		{
			// Whole minutes only; seconds are dropped by the cast. For example, 90 minutes gives
			// hours 1 and minutes 30, written as "0130". 99 hours gives "9900".
			int minutes = (int)time.TotalMinutes;
			int hours = minutes / 60;
			int minutesLeft = minutes % 60;
			return hours.ToString("00", CultureInfo.InvariantCulture) + minutesLeft.ToString("00", CultureInfo.InvariantCulture);
		}
		private static CruisingLevelType ParseCruisingLevelType(string value)
		{
			// The letters are the item 15 level prefixes. 'M' here means a metric level, while in
			// ParseCruisingSpeedType the same letter means Mach. A null or unknown letter throws
			// NotSupportedException.
			switch (value)
			{
				case("F"):
 					return CruisingLevelType.FlightLevel;
				case("A"):
					return CruisingLevelType.Altitude;
				case("S"):
					return CruisingLevelType.StandardLevel;
				case("M"):
					return CruisingLevelType.Metric;
				case("V"):
					return CruisingLevelType.Vfr;
 				default:
 					throw new NotSupportedException();
 			}
		}
		private static string FormatCruisingLevelType(CruisingLevelType cruisingLevelType)
		{
			switch (cruisingLevelType)
			{
				case(CruisingLevelType.FlightLevel):
 					return "F";
				case(CruisingLevelType.Altitude):
					return "A";
				case(CruisingLevelType.StandardLevel):
					return "S";
 				case(CruisingLevelType.Metric):
					return "M";
				case(CruisingLevelType.Vfr):
					return "V";
 				default:
					throw new NotSupportedException();
			}
		}
		private static CruisingSpeedType ParseCruisingSpeedType(string value)
		{
			// Only N, M and K are accepted. Any other value, including null from a missing
			// attribute, throws NotSupportedException.
			switch (value)
			{
				case("N"):
					return CruisingSpeedType.Knots;
				case("M"):
					return CruisingSpeedType.Mach;
				case("K"):
 					return CruisingSpeedType.Kmph;
 				default:
 					throw new NotSupportedException();
			}
		}
		private static string FormatCruisingSpeedType(CruisingSpeedType cruisingSpeedType)
		{
			switch (cruisingSpeedType)
			{
				case(CruisingSpeedType.Knots):
					return "N";
				case(CruisingSpeedType.Mach):
					return "M";
 				case(CruisingSpeedType.Kmph):
					return "K";
				default:
					throw new NotSupportedException();
			}
		}
		private static WakeTurbulenceCategory ParseWakeTurbulenceCategory(string value)
		{
			// A missing attribute gives null, which falls through to the default case and throws
			// NotSupportedException, as in the other Parse helpers.
			switch (value)
			{
				case("L"):
					return WakeTurbulenceCategory.Light;
				case("M"):
					return WakeTurbulenceCategory.Medium;
 				case("H"):
					return WakeTurbulenceCategory.Heavy;
				case("J"):
					return WakeTurbulenceCategory.Jumbo;
				default:
 					throw new NotSupportedException();
 			}
		}
		private static string FormatWakeTurbulenceCategory(WakeTurbulenceCategory wakeTurbulenceCategory)
		{
			switch (wakeTurbulenceCategory)
			{
 				case(WakeTurbulenceCategory.Light):
 					return "L";
				case(WakeTurbulenceCategory.Medium):
					return "M";
				case(WakeTurbulenceCategory.Heavy):
					return "H";
 				case(WakeTurbulenceCategory.Jumbo):
 					return "J";
 				default:
 					throw new NotSupportedException();
 			}
 		}
		private static FlightType ParseFlightType(string value)
		{
			// 'X' stands for Training and 'G' for General. These letters are also written into the
			// FPL first line by FormatFlightType.
			switch (value)
			{
				case("S"):
 					return FlightType.Scheduled;
				case("N"):
					return FlightType.NonScheduled;
				case("G"):
					return FlightType.General;
				case("M"):
					return FlightType.Military;
				case("X"):
					return FlightType.Training;
 				default:
 					throw new NotSupportedException();
 			}
		}
		private static string FormatFlightType(FlightType flightType)
		{
			switch (flightType)
			{
				case(FlightType.Scheduled):
 					return "S";
				case(FlightType.NonScheduled):
					return "N";
				case(FlightType.General):
					return "G";
				case(FlightType.Military):
					return "M";
				case(FlightType.Training):
				return "X";
 				default:
 					throw new NotSupportedException();
 			}
 		}
 		private static FlightRules ParseFlightRules(string value)
 		{
			// Y and Z are the mixed-rules letters, matched to IfrToVfr and VfrToIfr.
			// FormatFlightRules must stay in step with this mapping.
			switch (value)
			{
				case("V"):
 					return FlightRules.Vfr;
				case("I"):
					return FlightRules.Ifr;
				case("Y"):
					return FlightRules.IfrToVfr;
				case("Z"):
					return FlightRules.VfrToIfr;
 				default:
 					throw new NotSupportedException();
 			}
		}
		private static string FormatFlightRules(FlightRules flightRules)
		{
			switch (flightRules)
			{
				case(FlightRules.Vfr):
 					return "V";
				case(FlightRules.Ifr):
					return "I";
				case(FlightRules.IfrToVfr):
					return "Y";
				case(FlightRules.VfrToIfr):
					return "Z";
 				default:
 					throw new NotSupportedException();
 			}
		}
		public bool IsComplete()
		{
			// Checks only that fields are filled in, with no cross-field rules. Both aerodromes
			// must be exactly four characters, and EET and endurance must each be at least one
			// minute. The level value may be zero only when the level type is Vfr. The alternates
			// are not checked.
			return AircraftIdentification.Length != 0 &&
				AircraftType.Length != 0 &&
				Equipment1.Length != 0 &&
				Equipment2.Length != 0 &&
				DepartureAerodromeIdentifier.Length == 4 &&
				DepartureTime != DateTime.MinValue &&
				CruisingSpeedValue > 0 &&
				(CruisingLevelValue > 0 || CruisingLevelType == CruisingLevelType.Vfr) &&
				Route.Length != 0 &&
				DestinationAerodromeIdentifier.Length == 4 &&
				EstimatedEnrouteTime.TotalMinutes >= 1 &&
				Endurance.TotalMinutes >= 1;
		}
		/// <summary>
		/// Checks run in a fixed order and the first failure returns its message. On success
		/// message is null and the result is true. Completeness is checked first, so the checks
		/// after it can rely on filled-in fields.
		/// </summary>
		public bool IsCompleteAndReady(out string message)
		{
			if (!IsComplete())
			{
				message = "The flightplan is not complete.";
				return false;
			}
			
			// Every free-text and identifier field is joined into one string, so a single scan can
			// check their characters.
			string content = AircraftIdentification + AircraftType + Equipment1 + Equipment2 + DepartureAerodromeIdentifier + Route + DestinationAerodromeIdentifier + AlternateAerodrome1Identifier + AlternateAerodrome2Identifier + Remarks + Other + AircraftColourAndMarkings + PilotInCommand;
			for (int i = 0; i < content.Length; i++)
			{
				// Anything above '~' (0x7E) fails, which covers every non-ASCII character, such as
				// an accented letter.
				if (content[i] > '~')
				{
					message = "The flightplan contains invalid characters. Check there are no accented or extended characters and try again.";
					return false;
				}
			}

			// The placeholder "ZZZZ" in an aerodrome or the aircraft type needs its keyword in
			// Other: DEP/, DEST/, ALTN/, RALT/ or TYP/. The match is case-sensitive, and the
			// keyword may appear anywhere in Other.
			if (DepartureAerodromeIdentifier == "ZZZZ" && Other.IndexOf("DEP/") == -1)
			{
				message = "Your departure aerodrome must be specified in the Extra Information box with the DEP/ keyword.";
				return false;
			}

			if (DestinationAerodromeIdentifier == "ZZZZ" && Other.IndexOf("DEST/") == -1)
			{
				message = "Your destination aerodrome must be specified in the Extra Information box with the DEST/ keyword.";
				return false;
			}
			
			if (AlternateAerodrome1Identifier == "ZZZZ" && Other.IndexOf("ALTN/") == -1)
			{
				message = "Your alternate aerodrome must be specified in the Extra Information box with the ALTN/ keyword.";
				return false;
			}

			if (AlternateAerodrome2Identifier == "ZZZZ" && Other.IndexOf("RALT/") == -1)
			{
				message = "Your alternate aerodrome must be specified in the Extra Information box with the RALT/ keyword.";
				return false;
			}

			if (AircraftType == "ZZZZ" && Other.IndexOf("TYP/") == -1)
			{
				message = "Your aircraft type must be specified in the Extra Information box with the TYP/ keyword.";
				return false;
			}
			
			// Equipment code Z needs at least one of COM/, NAV/ or DAT/ in Other. The checks after
			// this one work the other way round: COM/ needs Z or U in Equipment1, NAV/ needs Z,
			// and R needs PBN/.
			if (Equipment1.IndexOf('Z') != -1 && Other.IndexOf("COM/") == -1 && Other.IndexOf("NAV/") == -1 && Other.IndexOf("DAT/") == -1)
			{
				message = "The additional equipment you have selected for your aircraft must be detailed in the Extra Information box with one of the COM/, NAV/ or DAT/ keywords. For example, \"NAV/IPAD WITH PELROZO\".";
				return false;
			}
			
			if (Other.IndexOf("COM/") != -1 && Equipment1.IndexOf('Z') == -1 && Equipment1.IndexOf('U') == -1)
			{
				message = "The additional communications equipment you have included in the Extra Information box must be mentioned in the aircraft equipment editor by selecting Additional Equipment.";
				return false;
			}

			if (Other.IndexOf("NAV/") != -1 && Equipment1.IndexOf('Z') == -1)
			{
				message = "The additional navigation equipment you have included in the Extra Information box must be mentioned in the aircraft equipment editor by selecting Additional Equipment.";
				return false;
			}

			if (Equipment1.IndexOf('R') != -1 && Other.IndexOf("PBN/") == -1)
			{
				message = "The performance-based navigation equipment you have selected for your aircraft must be detailed in the Extra Information box with the PBN keyword.";
				return false;
			}
			
			// The window is measured from the moment of the call: the departure must be at least 5
			// minutes and at most 5 days later. A plan that passes now can therefore fail later
			// without any change.
			if (DepartureTime < DateTime.UtcNow.AddMinutes(5)
				|| DepartureTime > DateTime.UtcNow.AddDays(5))
			{
				message = "The departure time must be more than 5 minutes ahead but less than 5 days ahead.";
				return false;
			}
			
			// Altitude is kept in hundreds of feet. A value of 1000 or more, such as 2000 typed
			// for 2000 ft instead of 20, is taken as the wrong unit.
			if (CruisingLevelType == CruisingLevelType.Altitude
			    && CruisingLevelValue >= 1000)
			{
				message = "You have selected a cruising altitude that appears not to be in the required units (hundreds of feet).";
				return false;
			}
			
			// An alternate equal to the destination fails, except when both are "ZZZZ". Empty
			// alternates are skipped.
			if (AlternateAerodrome1Identifier.Length != 0
			    && AlternateAerodrome1Identifier != "ZZZZ"
				&& AlternateAerodrome1Identifier == DestinationAerodromeIdentifier)
			{
				message = "You cannot specify the same aerodrome as your alternate and your destination.";
				return false;
			}

			if (AlternateAerodrome2Identifier.Length != 0
			    && AlternateAerodrome2Identifier != "ZZZZ"
			    && AlternateAerodrome2Identifier == DestinationAerodromeIdentifier)
			{
				message = "You cannot specify the same aerodrome as your alternate and your destination.";
				return false;
			}

			message = null;
			return true;
		}


		/// <summary>
		/// Keeps letters and digits (as char.IsLetterOrDigit defines them), spaces and '/', '+',
		/// '.', ','. Each kept character is uppercased and every other character is dropped. For
		/// example, "dep: egcc!" becomes "DEP EGCC".
		/// </summary>
		public static string MakeAftnFriendly(string value)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				if (char.IsLetterOrDigit(value, i) || value[i] == ' ' || value[i] == '/' || value[i] == '+' || value[i] == '.' || value[i] == ',')
					sb.Append(char.ToUpper(value[i]));
			}
			return sb.ToString();
		}
		/// <summary>
		/// Returns false for an empty string, so an empty value passes the letter-and-digit check
		/// in the setters that use it.
		/// </summary>
		private bool ValueContainsNonLetterOrDigits(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				if (!char.IsLetterOrDigit(value, i))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Allows the same characters as MakeAftnFriendly but does not change case, so lowercase
		/// letters pass here.
		/// </summary>
		private bool ContainsInvalidAftnCharacters(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				if (!char.IsLetterOrDigit(value, i) && value[i] != ' ' && value[i] != '/' && value[i] != '+' && value[i] != '.' && value[i] != ',')
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the text after "SECTION/" up to the space or newline before the next '/'. If no
		/// later '/' exists, the rest of the string is returned. For "DOF/091229 DEP/ROLAT
		/// RMK/HELLO", "DEP" gives "ROLAT" and "RMK" gives "HELLO". A section that is not present
		/// gives null.
		/// </summary>
		public static string GetItem18Section(string item18, string section)
		{
			int start = item18.IndexOf(section + "/");
			if (start == -1)
				return null;
			
			int end = item18.IndexOf("/", start + section.Length + 1);
			if (end == -1)
				return item18.Substring(start + section.Length + 1);
			else
				end = item18.LastIndexOfAny(new char[] { ' ', '\n' }, end);
			// A result of null here means no space or newline separates this section's value from
			// the next '/'.
			if (end == -1 || end <= start)
				return null;
			
			return item18.Substring(start + section.Length + 1, end - start - section.Length - 1);
		}
		
		/// <summary>
		/// Convenience overload that throws away the item 18 text.
		/// </summary>
		public static FlightPlan Parse(string flightplan)
		{
			string item18;
			return Parse(flightplan, out item18);
 		}
		/// <summary>
		/// Fills in only the identification, departure and destination aerodromes, level, route and
		/// EET. Flight rules, type, equipment, speed and times keep their defaults. Text that does
		/// not match the layout gives null, but a field that fails its setter's rule throws
		/// instead.
		/// </summary>
		public static FlightPlan Parse(string flightplan, out string item18)
		{
			item18 = null;
			flightplan = flightplan.Trim();
			if (flightplan.Length < 10)
				return null;
			
			// The trickiest part is the route. It's not delimited, but it contains
			// delimiters of its own (spaces). So we must parse the parts *after* the
			// route string first, and then find the route string by position.

			// The format is:
			// (FPL-ABCD-VG
			// -C172/L-SDFGY/S
			// -EGCC1200
			// -N0100A020 ROUTE
			// -EGJJ0130 EGHH
			// -DOF/091229 DEP/ROLAT)

 			if (flightplan[0] == '(' && flightplan[flightplan.Length - 1] == ')')
 				flightplan = flightplan.Substring(1, flightplan.Length - 2).Trim();

 			// Lines are searched for '\n' alone after this, so text with "\r\n" endings and text
 			// with "\n" endings parse the same.
 			flightplan = flightplan.Replace("\r\n", "\n");

			if (!flightplan.StartsWith("FPL-", StringComparison.InvariantCultureIgnoreCase))
				return null;

			// Find the index of the first dash, our aircraft identification and so on
			char endChar = '-';
			
			// The identification lies between the dash after "FPL" and the next dash. In the
			// example, "FPL-ABCD-VG" gives "ABCD". The second search starts one character later,
			// so the identification is at least one character long.
			int pos = flightplan.IndexOf('-');
			if (pos == -1)
				return null;
			pos = pos + 1;
			int pos2 = flightplan.IndexOf('-', pos + 1);
			if (pos2 == -1)
				return null;
			String aircraftIdentification = flightplan.Substring(pos, pos2 - pos);
			
			// The rest of the first line, such as the rules and type "VG", is skipped. The next
			// line must begin with a dash.
			pos2 = flightplan.IndexOf('\n', pos2);
			if (pos2 == -1)
				return null;
			pos2 = pos2 + 1;
			if (flightplan[pos2] != endChar)
				return null;
			pos2 = pos2 + 1;
			
			// Skip the aircraft type and equipment line
			pos = flightplan.IndexOf('/', pos2);
			// The two slashes of "C172/L-SDFGY/S" are passed first. The dash found after the
			// second slash is the one that begins the departure line.
			if (pos == -1)
				return null;
			
			pos = flightplan.IndexOf('/', pos + 1);
			if (pos == -1)
				return null;
			pos = flightplan.IndexOf(endChar, pos);
			if (pos == -1)
				return null;
			pos2 = pos;
			if (flightplan[pos2] != endChar)
				return null;
			pos2 = pos2 + 1;
			pos = flightplan.IndexOf('\n', pos2);
			// The departure line must hold exactly eight characters, such as "EGCC1200". Only the
			// four-letter aerodrome is kept; the time digits are not read.
			if (pos - pos2 != 8)
				return null;
			String departureAerodromeIdentifier = flightplan.Substring(pos2, 4);
			
			pos2 = pos + 1;
			if (flightplan[pos2] != endChar)
				return null;
			pos2 = pos2 + 1;
			
			// Now we come to the route handling, DOF handling etc
			pos = flightplan.IndexOf(' ', pos2);
			if (pos == -1)
				return null;
			// The speed and level group runs up to the first space, such as "N0100A020". The speed
			// part is not stored.
			string speedAndLevel = flightplan.Substring(pos2, pos - pos2);
			
			// The level starts at the first F, A, S, M or V after the speed prefix N, M or K, so a
			// Mach speed such as "M082F350" gives the level F350.
			int speedLevelPos = speedAndLevel.IndexOfAny(new char[] { 'F', 'A', 'S', 'M', 'V' }, 1);
			if (speedLevelPos == -1)
				return null;
			CruisingLevelType cruisingLevelType = ParseCruisingLevelType(speedAndLevel.Substring(speedLevelPos, 1));
			int cruisingLevelValue = 0;
			if (cruisingLevelType != CruisingLevelType.Vfr)
			{
				// The digits after the level letter become the level value, so "A020" gives 20. A
				// Vfr level has no digits and stays zero.
				if (!TryParseInt(speedAndLevel.Substring(speedLevelPos + 1), out cruisingLevelValue))
					return null;
			}
			
			// The route ends at the dash before the destination and EET.
			Match m = Regex.Match(flightplan.Substring(pos), @"(-)([A-Z]{4})([0-9]{3,4})\b");
			// The regular expression looks for a dash, four uppercase letters and three or four
			// digits, such as "-EGJJ0130". Lowercase aerodrome letters do not match, and the
			// method then returns null.
			if (m == null || !m.Success)
				return null;
			// The route is everything between the speed and level group and that match, trimmed,
			// so spaces and line breaks inside the route are kept.
			String route = flightplan.Substring(pos, m.Index).Trim();
			pos2 = m.Index + pos;

			if (flightplan[pos2] != endChar)
				return null;
			pos2 = pos2 + 1;
			
			pos = flightplan.IndexOfAny(new char[] { ' ', '\n' }, pos2);
			if (pos == -1)
				return null;
				
			// The destination group must be exactly eight characters long, which requires four
			// letters and a four-digit HHMM EET.
			if (pos - pos2 != 8)
				return null;
			String destinationAerodromeIdentifier = flightplan.Substring(pos2, 4);
			String estimatedEnrouteTimeString = flightplan.Substring(pos2 + 4, 4);
			int hours;
			int minutes;
			if (!TryParseInt(estimatedEnrouteTimeString.Substring(0, 2), out hours)
				|| !TryParseInt(estimatedEnrouteTimeString.Substring(2, 2), out minutes))
				return null;
			// "0130" gives 1 hour and 30 minutes, which is 90 minutes. A value of "0000" makes the
			// EstimatedEnrouteTime setter throw, because Parse does not set the deserializing
			// flag.
			TimeSpan estimatedEnrouteTime = TimeSpan.FromMinutes(hours * 60 + minutes);
			pos2 = flightplan.IndexOf('\n', pos);
			if (pos2 == -1)
				return null;
			pos2 = pos2 + 1;
			if (flightplan[pos2] != endChar)
				return null;
			pos2 = pos2 + 1;
			// A newline and a dash must follow the destination line. Without an item 18 line the
			// method returns null. The remaining text, such as "DOF/091229 DEP/ROLAT", is returned
			// through item18 and not parsed further.
			item18 = flightplan.Substring(pos2).Trim();
			
			// Assigned through the public setters, so an identification longer than seven
			// characters or an aerodrome of the wrong length throws ArgumentException here.
			return new FlightPlan() {
				AircraftIdentification = aircraftIdentification,
				DepartureAerodromeIdentifier = departureAerodromeIdentifier,
				CruisingLevelType = cruisingLevelType,
				CruisingLevelValue = cruisingLevelValue,
				Route = route,
				DestinationAerodromeIdentifier = destinationAerodromeIdentifier,
				EstimatedEnrouteTime = estimatedEnrouteTime,
			};
		}
		/// <summary>
		/// Any exception from int.Parse, such as one for null, non-numeric text or overflow, is
		/// turned into false with a result of 0. Leading and trailing whitespace and a sign are
		/// accepted, so "020" gives 20.
		/// </summary>
		public static bool TryParseInt(string text, out int result)
		{
			try
			{
				result = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
				return true;
			} catch
 			{
 				result = 0;
				return false;
			}
 		}
	}
}
