/*
 * Turns the two-letter parts of a NOTAM's Q code into English words. A static constructor fills
 * two lookup tables once, before either method is first used. GetNotamSubject looks up Code1 in
 * the subject table, and GetNotamDescription puts the Code2 condition after that subject with one
 * space between them. Neither method throws on a null or unknown code: the raw code text is used
 * in place of the words, so QMRXX reads "Runway XX". The tables are only written in the
 * constructor and only read after that.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Describes a NOTAM in plain words from its Q code: the second and third letters name the
	/// subject, the fourth and fifth its condition (ICAO NOTAM codes). A code that is not known is
	/// shown as it is.
	/// </summary>
	public static class NotamInterpretation
	{
		/// <summary>
		/// Subject words keyed by the two-letter subject code. The dictionary uses the default
		/// string comparer, so keys are case-sensitive: "MR" finds "Runway" but "mr" falls back to
		/// the raw code.
		/// </summary>
		static Dictionary<string, string> subjects;
		/// <summary>
		/// Condition words keyed by the two-letter condition code. This is a separate table because
		/// the same pair can mean different things in each position: "AC" is "Control zone" as a
		/// subject but "withdrawn for maintenance" as a condition.
		/// </summary>
		static Dictionary<string, string> conditions;

		/// <summary>
		/// The runtime runs a static constructor once, before the first access to either method, so
		/// callers never see half-filled tables.
		/// </summary>
		static NotamInterpretation()
		{
			// Both tables exist before any entry is added. Entries use the indexer rather than
			// Add, so a repeated key would replace the earlier text instead of throwing.
			subjects = new Dictionary<string, string>();
			conditions = new Dictionary<string, string>();
			subjects["AA"] = "Minimum altitude";
			subjects["AC"] = "Control zone";
			subjects["AD"] = "Air defence identification zone";
			subjects["AE"] = "Control area";
			subjects["AF"] = "Flight information region";
			subjects["AH"] = "Upper control area";
			subjects["AL"] = "Minimum usable flight level";
			subjects["AN"] = "Area navigation route";
			subjects["AO"] = "Oceanic control area";
			subjects["AP"] = "Reporting point";
			subjects["AR"] = "ATS route";
			subjects["AT"] = "Terminal control area";
			subjects["AU"] = "Upper flight information region";
			subjects["AV"] = "Upper advisory area";
			subjects["AX"] = "Significant point";
			subjects["AZ"] = "Aerodrome traffic zone";
			subjects["CA"] = "Air/ground facility";
			subjects["CB"] = "ADS-B";
			subjects["CC"] = "ADS-C";
			subjects["CD"] = "Controller-pilot data link";
			subjects["CE"] = "En-route surveillance radar";
			subjects["CG"] = "Ground controlled approach system";
			subjects["CL"] = "Selective calling system";
			subjects["CM"] = "Surface movement radar";
			subjects["CP"] = "Precision approach radar";
			subjects["CR"] = "Surveillance radar element of PAR";
			subjects["CS"] = "Secondary surveillance radar";
			subjects["CT"] = "Terminal area surveillance radar";
			subjects["FA"] = "Aerodrome";
			subjects["FB"] = "Friction measuring device";
			subjects["FC"] = "Ceiling measurement equipment";
			subjects["FD"] = "Docking system";
			subjects["FF"] = "Fire fighting and rescue";
			subjects["FG"] = "Ground movement control";
			subjects["FH"] = "Helicopter alighting area";
			subjects["FI"] = "Aircraft de-icing";
			subjects["FJ"] = "Oils";
			subjects["FL"] = "Landing direction indicator";
			subjects["FM"] = "Meteorological service";
			subjects["FO"] = "Fog dispersal system";
			subjects["FP"] = "Heliport";
			subjects["FS"] = "Snow removal equipment";
			subjects["FT"] = "Transmissometer";
			subjects["FU"] = "Fuel availability";
			subjects["FW"] = "Wind direction indicator";
			subjects["FZ"] = "Customs";
			subjects["GA"] = "GNSS airfield-specific operations";
			subjects["GW"] = "GNSS area-wide operations";
			subjects["IC"] = "Instrument landing system";
			subjects["ID"] = "DME associated with ILS";
			subjects["IG"] = "Glide path (ILS)";
			subjects["II"] = "Inner marker (ILS)";
			subjects["IL"] = "Localizer (ILS)";
			subjects["IM"] = "Middle marker (ILS)";
			// "IN" and "IL" are separate keys with nearly the same text; only "IL" carries the ILS
			// suffix.
			subjects["IN"] = "Localizer";
			subjects["IO"] = "Outer marker (ILS)";
			subjects["IS"] = "ILS category I";
			subjects["IT"] = "ILS category II";
			subjects["IU"] = "ILS category III";
			subjects["IW"] = "Microwave landing system";
			subjects["IX"] = "Locator outer (ILS)";
			subjects["IY"] = "Locator middle (ILS)";
			subjects["LA"] = "Approach lighting system";
			subjects["LB"] = "Aerodrome beacon";
			subjects["LC"] = "Runway centre line lights";
			subjects["LD"] = "Landing direction indicator lights";
			subjects["LE"] = "Runway edge lights";
			subjects["LF"] = "Sequenced flashing lights";
			subjects["LG"] = "Pilot-controlled lighting";
			subjects["LH"] = "High intensity runway lights";
			subjects["LI"] = "Runway end identifier lights";
			subjects["LJ"] = "Runway alignment indicator lights";
			subjects["LK"] = "Category II approach lighting";
			subjects["LL"] = "Low intensity runway lights";
			subjects["LM"] = "Medium intensity runway lights";
			subjects["LP"] = "Precision approach path indicator";
			subjects["LR"] = "All landing area lighting facilities";
			subjects["LS"] = "Stopway lights";
			subjects["LT"] = "Threshold lights";
			subjects["LU"] = "Helicopter approach path indicator";
			subjects["LV"] = "Visual approach slope indicator system";
			subjects["LW"] = "Heliport lighting";
			subjects["LX"] = "Taxiway centre line lights";
			subjects["LY"] = "Taxiway edge lights";
			subjects["LZ"] = "Runway touchdown zone lights";
			subjects["MA"] = "Movement area";
			subjects["MB"] = "Bearing strength";
			subjects["MC"] = "Clearway";
			subjects["MD"] = "Declared distances";
			subjects["MG"] = "Taxiing guidance system";
			subjects["MH"] = "Runway arresting gear";
			subjects["MK"] = "Parking area";
			subjects["MM"] = "Daylight markings";
			subjects["MN"] = "Apron";
			subjects["MO"] = "Stopbar";
			subjects["MP"] = "Aircraft stands";
			subjects["MR"] = "Runway";
			subjects["MS"] = "Stopway";
			subjects["MT"] = "Threshold";
			subjects["MU"] = "Runway turning bay";
			subjects["MW"] = "Strip/shoulder";
			subjects["MX"] = "Taxiway";
			subjects["MY"] = "Rapid exit taxiway";
			subjects["NA"] = "All radio navigation facilities";
			subjects["NB"] = "Non-directional radio beacon";
			subjects["ND"] = "Distance measuring equipment";
			subjects["NF"] = "Fan marker";
			subjects["NL"] = "Locator";
			subjects["NM"] = "VOR/DME";
			subjects["NN"] = "TACAN";
			subjects["NT"] = "VORTAC";
			subjects["NV"] = "VOR";
			subjects["NX"] = "Direction finding station";
			subjects["OA"] = "Aeronautical information service";
			subjects["OB"] = "Obstacle";
			subjects["OE"] = "Aircraft entry requirements";
			subjects["OL"] = "Obstacle lights";
			subjects["OR"] = "Rescue coordination centre";
			subjects["PA"] = "Standard instrument arrival";
			subjects["PB"] = "Standard VFR arrival";
			subjects["PC"] = "Contingency procedures";
			subjects["PD"] = "Standard instrument departure";
			subjects["PE"] = "Standard VFR departure";
			subjects["PF"] = "Flow control procedure";
			subjects["PH"] = "Holding procedure";
			subjects["PI"] = "Instrument approach procedure";
			subjects["PK"] = "VFR approach procedure";
			subjects["PL"] = "Flight plan processing";
			subjects["PM"] = "Aerodrome operating minima";
			subjects["PN"] = "Noise operating restriction";
			subjects["PO"] = "Obstacle clearance altitude and height";
			subjects["PR"] = "Radio failure procedures";
			subjects["PT"] = "Transition altitude or level";
			subjects["PU"] = "Missed approach procedure";
			subjects["PX"] = "Minimum holding altitude";
			subjects["PZ"] = "ADIZ procedure";
			subjects["RA"] = "Airspace reservation";
			subjects["RD"] = "Danger area";
			subjects["RM"] = "Military operating area";
			subjects["RO"] = "Overflying";
			subjects["RP"] = "Prohibited area";
			subjects["RR"] = "Restricted area";
			subjects["RT"] = "Temporary restricted area";
			subjects["SA"] = "Automatic terminal information service";
			subjects["SB"] = "ATS reporting office";
			subjects["SC"] = "Area control centre";
			subjects["SE"] = "Flight information service";
			subjects["SF"] = "Aerodrome flight information service";
			subjects["SL"] = "Flow control centre";
			subjects["SO"] = "Oceanic area control centre";
			subjects["SP"] = "Approach control service";
			subjects["SS"] = "Flight service station";
			subjects["ST"] = "Aerodrome control tower";
			subjects["SU"] = "Upper area control centre";
			subjects["SV"] = "VOLMET broadcast";
			subjects["SY"] = "Upper advisory service";
			subjects["WA"] = "Air display";
			subjects["WB"] = "Aerobatics";
			subjects["WC"] = "Captive balloon or kite";
			subjects["WD"] = "Demolition of explosives";
			subjects["WE"] = "Exercises";
			subjects["WF"] = "Air refuelling";
			subjects["WG"] = "Glider flying";
			subjects["WH"] = "Blasting";
			subjects["WJ"] = "Banner/target towing";
			subjects["WL"] = "Ascent of free balloon";
			subjects["WM"] = "Missile, gun or rocket firing";
			subjects["WP"] = "Parachute jumping exercise";
			subjects["WR"] = "Radioactive materials or toxic chemicals";
			subjects["WS"] = "Burning or blowing gas";
			subjects["WT"] = "Mass movement of aircraft";
			subjects["WU"] = "Unmanned aircraft";
			subjects["WV"] = "Formation flight";
			subjects["WW"] = "Significant volcanic activity";
			subjects["WY"] = "Aerial survey";
			subjects["WZ"] = "Model flying";
			// Conditions are kept in lower case so they read on naturally after a capitalised
			// subject, as in "Runway" + " " + "closed". They are grouped loosely by first letter:
			// A for availability, C for changes, H for hazards and surface state, and L for limits
			// and closures.
			conditions["AC"] = "withdrawn for maintenance";
			conditions["AD"] = "available for daylight operation";
			conditions["AF"] = "flight checked and found reliable";
			conditions["AG"] = "operating but ground checked only";
			conditions["AH"] = "hours of service changed";
			conditions["AK"] = "resumed normal operation";
			conditions["AL"] = "operative subject to published limitations";
			conditions["AM"] = "military operations only";
			conditions["AN"] = "available for night operation";
			conditions["AO"] = "operational";
			conditions["AP"] = "available, prior permission required";
			conditions["AR"] = "available on request";
			conditions["AS"] = "unserviceable";
			conditions["AU"] = "not available";
			conditions["AW"] = "completely withdrawn";
			conditions["AX"] = "shutdown cancelled";
			conditions["CA"] = "activated";
			conditions["CC"] = "completed";
			conditions["CD"] = "deactivated";
			conditions["CE"] = "erected";
			conditions["CF"] = "frequency changed";
			conditions["CG"] = "downgraded";
			conditions["CH"] = "changed";
			conditions["CI"] = "identification or call sign changed";
			conditions["CL"] = "realigned";
			conditions["CM"] = "displaced";
			conditions["CN"] = "cancelled";
			conditions["CO"] = "operating";
			conditions["CP"] = "operating on reduced power";
			conditions["CR"] = "temporarily replaced";
			conditions["CS"] = "installed";
			conditions["CT"] = "on test, do not use";
			conditions["HA"] = "traffic services available";
			conditions["HB"] = "braking action reported";
			conditions["HC"] = "covered by compacted snow";
			conditions["HD"] = "covered by dry snow";
			conditions["HE"] = "covered by water";
			conditions["HF"] = "free of snow and ice";
			conditions["HG"] = "grass cutting in progress";
			conditions["HH"] = "hazard";
			conditions["HI"] = "covered by ice";
			conditions["HJ"] = "launch planned";
			conditions["HK"] = "bird migration in progress";
			conditions["HL"] = "snow clearance completed";
			conditions["HM"] = "marked";
			conditions["HN"] = "covered by wet snow or slush";
			conditions["HO"] = "obscured by snow";
			conditions["HP"] = "snow clearance in progress";
			conditions["HQ"] = "operation cancelled";
			conditions["HR"] = "standing water";
			conditions["HS"] = "sanding in progress";
			conditions["HT"] = "approach by signal area only";
			conditions["HU"] = "launch in progress";
			conditions["HV"] = "work completed";
			conditions["HW"] = "work in progress";
			conditions["HX"] = "concentration of birds";
			conditions["HY"] = "snow banks";
			conditions["HZ"] = "covered by frozen ruts and ridges";
			conditions["LA"] = "operating on auxiliary power supply";
			conditions["LB"] = "reserved for aircraft based therein";
			conditions["LC"] = "closed";
			conditions["LD"] = "unsafe";
			conditions["LE"] = "operating without auxiliary power supply";
			conditions["LF"] = "interference";
			conditions["LG"] = "operating without identification";
			conditions["LH"] = "unserviceable for heavier aircraft";
			conditions["LI"] = "closed to IFR operations";
			conditions["LK"] = "operating as a fixed light";
			conditions["LL"] = "usable for limited length and width";
			conditions["LN"] = "closed to all night operations";
			conditions["LP"] = "prohibited";
			conditions["LR"] = "restricted to runways and taxiways";
			conditions["LS"] = "subject to interruption";
			conditions["LT"] = "limited";
			conditions["LV"] = "closed to VFR operations";
			conditions["LW"] = "will take place";
			conditions["LX"] = "operating but caution advised";
		}

		/// <summary>
		/// What the NOTAM is about, e.g. "Runway" for QMRLC.
		/// </summary>
		public static string GetNotamSubject(Notam notam)
		{
			// Receives the subject text only when the lookup succeeds.
			string subject;
			// The null check comes first because Dictionary.TryGetValue throws
			// ArgumentNullException for a null key. With the check, a NOTAM without a Code1 drops
			// through to the fallback.
			if (notam.Code1 != null && subjects.TryGetValue(notam.Code1, out subject))
				return subject;
			// An unknown code such as "ZZ" is returned as "ZZ", and a null Code1 is returned as
			// null.
			return notam.Code1;
		}

		/// <summary>
		/// The subject and its condition, e.g. "Runway closed" for QMRLC.
		/// </summary>
		public static string GetNotamDescription(Notam notam)
		{
			// Receives the condition text only when the lookup succeeds.
			string condition;
			// The null guard is needed for the same reason as in GetNotamSubject. The subject
			// comes from GetNotamSubject, so an unknown subject code appears raw here too, e.g.
			// "ZZ closed".
			if (notam.Code2 != null && conditions.TryGetValue(notam.Code2, out condition))
				return GetNotamSubject(notam) + " " + condition;
			// An unknown condition is appended as its raw code, e.g. "Runway XX". C# concatenation
			// treats null as empty, so a null Code2 gives "Runway " with a trailing space, a null
			// Code1 gives a leading space, and both null give a single space.
			return GetNotamSubject(notam) + " " + notam.Code2;
		}
	}
}
