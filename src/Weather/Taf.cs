/*
 * Decodes a TAF text into a main part and a list of change parts, and answers which part applies
 * at a given time. Parse splits the text into tokens and feeds each one to the part held in
 * current. That part starts as the main forecast and moves to a new part at each TEMPO, BECMG or
 * FM, and at each DDHH/DDHH period read once the main wind is known. PROBnn sets a probability
 * that later TEMPO and period parts copy. The nextTime flag makes the token after TEMPO or BECMG
 * be read as that part's time range. Unknown tokens and bad times are collected as text instead of
 * stopping the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather {
	/// <summary>
	/// The forecast object is itself the main part, so its own wind, clouds and times belong to the
	/// base forecast.
	/// </summary>
	public class Taf : TafPart {
		
		private Taf() : base(TafPartType.Main) {
			parts = new List<TafPart>();
		}

		private IcaoEntity entity;
		private string text = string.Empty;
		/// <summary>
		/// DateTime.MinValue means no issue time has been read yet, and Parse tests for it before
		/// relying on the field.
		/// </summary>
		private DateTime forecastDate = DateTime.MinValue;
		private DateTime serverDate = DateTime.MinValue;
		private string undecodedTokens;
		private string parsingErrors;
		private bool cancelled;
		/// <summary>
		/// Change parts are kept in the order they appear in the text; GetPart sorts a copy, not
		/// this list.
		/// </summary>
		List<TafPart> parts;

		/// <summary>
		/// Walks a copy of the parts sorted by start time. Each Becoming part with probability 100
		/// that has already started replaces the current part, so the latest start wins. Each
		/// Temporary part whose range covers the time is added to temporaryConditions. Example:
		/// with a main forecast from the 10th 12:00, a BECMG at 15:00 and an FM at 18:00, the time
		/// 20:00 returns the FM part.
		/// </summary>
		public TafPart GetPart(DateTime time, out List<TafPart> temporaryConditions) {

			temporaryConditions = new List<TafPart>();

			// Up to an hour before the forecast starts, the main part is returned with no
			// temporary parts. Earlier than that, or after ToDate, the result is null.
			if (time < FromDate && time > FromDate.AddHours(-1)) {
				return this;
			}

			if (time < FromDate || time > ToDate) {
				return null;
			}

			TafPart current = this;
			var theList = new List<TafPart>(Parts);

			theList.Sort((s1, s2) => s1.FromDate.CompareTo(s2.FromDate));
			foreach (TafPart taf in theList) {
				if (taf.Probability == 100 && taf.Type == TafPartType.Becoming && time >= taf.FromDate) {
					current = taf;
				}
				if (taf.Type == TafPartType.Temporary && time >= taf.FromDate && time <= taf.ToDate) {
					temporaryConditions.Add(taf);
				}
			}

			return current;

		}

		/// <summary>
		/// True once an hour or more has passed since ToDate in UTC, or as soon as a cancel group
		/// has been read.
		/// </summary>
		public bool ShouldDiscard() {
			return ((DateTime.UtcNow - ToDate).TotalHours >= 1 || cancelled);
		}

		public bool Cancelled {
			get { return cancelled; }
		}

		public ICollection<TafPart> Parts {
			get { return parts; }
		}

		public IcaoEntity Entity {
			get { return entity; }
		}

		public DateTime ForecastDate {
			get { return forecastDate; }
		}

		public DateTime ServerDate {
			get { return serverDate; }
		}

		public override string ToString() {
			return text;
		}

		public string UndecodedTokens {
			get { return undecodedTokens; }
			private set { undecodedTokens = value; }
		}
		
		public string ParsingErrors {
			get { return parsingErrors; }
			private set { parsingErrors = value; }
		}

		/// <summary>
		/// Joins tokens into one space-separated string that stays null until the first token
		/// arrives; AddParsingError works the same way.
		/// </summary>
		private void AddUndecodedToken(string part) {
			if (UndecodedTokens == null) {
				UndecodedTokens = part;
				return;
			}
			UndecodedTokens += " " + part;
		}
		private void AddParsingError(string part) {
			if (ParsingErrors == null) {
				ParsingErrors = part;
				return;
			}
			ParsingErrors += " " + part;
		}
		
		/// <summary>
		/// Steps forward one hour at a time until the hour matches, then drops the minutes; a start
		/// already at that hour stays on it. Example: a start of 22:30 with newHour 3 gives 03:00
		/// the next day.
		/// </summary>
		public static DateTime GetForwardDateTime(DateTime start, int newHour) {
			while (start.Hour != newHour) {
				start = start.AddHours(1);
			}
			return start.AddMinutes(-start.Minute);
		}
		/// <summary>
		/// An hour of 24 never matches, so on reaching 00 the loop stops if the previous hour was
		/// on newDay. Day 15 with hour 24 therefore gives the 16th at 00:00.
		/// </summary>
		public static DateTime GetForwardDateTime(DateTime start, int newDay, int newHour) {
			while (start.Hour != newHour || start.Day != newDay) {

				if (newHour == 24 && start.Hour == 0) {
					if (start.AddHours(-1).Day == newDay) {
						break;
					}
				}

				start = start.AddHours(1);
			}
			return start.AddMinutes(-start.Minute);
		}
		
		public static Taf Parse(string tafData) {
			
			Taf taf = new Taf();
			TafPart current = taf;
			// This probability is copied by later TEMPO and DDHH/DDHH parts; BECMG and FM reset it
			// to 100 and PROBnn replaces it.
			int probability = 100;
			bool nextTime = false;

			tafData = tafData.Trim();

			// Everything from the first '=' onward is dropped.
			if (tafData.IndexOf('=') != -1) {
				tafData = tafData.Substring(0, tafData.IndexOf('='));
			}
			 
			// is this an NCEP TAF (serverdatetime is first + newline)
			if (tafData.Length > 17 && ((tafData[16] == '\r' && tafData[17] == '\n') || (tafData[16] == '\n'))) {
	
				// An NCEP header is 16 characters in the form "yyyy/MM/dd HH:mm" followed by a
				// newline. When it matches, it sets both the server date and the forecast date,
				// read as UTC.
				string ncepInfo = tafData.Substring(0, 16);
				if (Regex.IsMatch(ncepInfo, @"^([0-9]{4})/([0-9]{2})/([0-9]{2}) ([0-9]{2}):([0-9]{2})$")) {
					DateTime serverDate = DateTime.ParseExact(ncepInfo, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
					serverDate = DateTime.SpecifyKind(serverDate, DateTimeKind.Utc);
					taf.serverDate = serverDate;
					taf.forecastDate = serverDate;
					// Index 17 holds '\n' only when the line break is CRLF, so 18 characters are
					// removed; a bare LF at index 16 means 17 are removed.
					if (tafData[17] == '\n') {
						tafData = tafData.Substring(18);
					} else {
						tafData = tafData.Substring(17);
					}
				}

			}
			
			// ToString returns this stored text, which keeps the original line endings and
			// fractions because the replacements below come after it.
			taf.text = tafData;
			
			tafData = tafData.Replace("\r\n", "\n");
			tafData = Metar.ReplaceAmericanFractionalVisibilityGroup(tafData); //NCEP uses this
			
			string[] parts = tafData.Split(new char[] { ' ', '\n', '\r' });
			
			foreach (string part in parts) {
				
				if (part.Length == 0) continue;
				
				if (nextTime) { //from or temporary times
					if (Regex.IsMatch(part, @"^([0-9]{4})$")) {
						nextTime = false;
						// Example: "2202" with the main forecast starting at 12:00 gives 22:00
						// that day to 02:00 the next day; an hour of 24 is treated as 00.
						int fromHour = Int32.Parse(part.Substring(0, 2));
						int toHour = Int32.Parse(part.Substring(2, 2));
						//make 24 => 00
						if (fromHour == 24) fromHour = 0;
						if (toHour == 24) toHour = 0;
						//check
						if (fromHour < 0 || fromHour > 24 || toHour < 0 || toHour > 24) {
							taf.AddParsingError(part);
						} else {
							// In the HHHH form the part starts at the first such hour from the main
							// forecast's start, on the next day when the period crosses midnight.
							current.FromDate = GetForwardDateTime(taf.FromDate, fromHour);
							current.ToDate = GetForwardDateTime(current.FromDate, toHour);
						}
					} else if (Regex.IsMatch(part, @"^([0-9]{4})/([0-9]{4})$")) { //new NCEP notation (times must be valid!)
						nextTime = false;
						int fromDay = Int32.Parse(part.Substring(0, 2));
						int fromHour = Int32.Parse(part.Substring(2, 2));
						int toDay = Int32.Parse(part.Substring(5, 2));
						int toHour = Int32.Parse(part.Substring(7, 2));
						//make 24 => 00
						if (fromHour == 24) {
							fromDay++;
							if (fromDay > DateTime.DaysInMonth(taf.FromDate.Year, taf.FromDate.Month)) fromDay = 1;
							fromHour = 0;
						} 
						if (toHour == 24) {
							toDay++;
							if (toDay> DateTime.DaysInMonth(taf.FromDate.Year, taf.FromDate.Month)) toDay = 1;
							toHour = 0;
						}
						//check
						if (fromHour < 0 || fromHour > 24 || toHour < 0 || toHour > 24 || fromDay < 1 || fromDay > 31 || toDay < 1 || toDay > 31) {
							// An invalid range is recorded as an error and makes the part cover
							// the whole main forecast period.
							taf.AddParsingError(part);
							current.FromDate = taf.FromDate;
							current.ToDate = taf.ToDate;
						} else {
							// Both ends are counted forward from the main forecast's start, not
							// from each other.
							current.FromDate = GetForwardDateTime(taf.FromDate, fromDay, fromHour);
							current.ToDate = GetForwardDateTime(taf.FromDate, toDay, toHour);
						}
					} else {
						// The token is logged as an error and nextTime stays set, so the following
						// token is still tried as the time range.
						taf.AddParsingError(part);
					}
				} else {

					// A DDHH/DDHH period that does not follow TEMPO or BECMG sets the main
					// validity period until the main wind has been read. After that it opens a new
					// Temporary part with the current probability, as in "PROB40 1902/1905".
					if (Regex.IsMatch(part, @"^([0-9]{4})/([0-9]{4})$")) {
						
						// new NCEP visibility line with wind surounded by spaces (must be for fromTime first)
						if (taf.Wind != null) {
							current = new TafPart(TafPartType.Temporary);
							current.Probability = probability;
							taf.parts.Add(current);
						}

						nextTime = false;
						int fromDay = Int32.Parse(part.Substring(0, 2));
						int fromHour = Int32.Parse(part.Substring(2, 2));
						int toDay = Int32.Parse(part.Substring(5, 2));
						int toHour = Int32.Parse(part.Substring(7, 2));
						//check
						if (fromHour < 0 || fromHour > 24 || toHour < 0 || toHour > 24 || fromDay < 1 || fromDay > 31 || toDay < 1 || toDay > 31) {
							taf.AddParsingError(part);
						} else {
							// The start is counted from midnight of the issue day and the end from
							// the main start. For example, an issue time of the 18th 22:59 with
							// "1902/2106" gives the 19th 02:00 to the 21st 06:00.
							current.FromDate = GetForwardDateTime(taf.ForecastDate.Date, fromDay, fromHour);
							current.ToDate = GetForwardDateTime(taf.FromDate, toDay, toHour);
						}

					} else if (part == "TEMPO") {
						// TEMPO keeps the current probability, so a PROBnn just before it applies
						// to this part.
						current = new TafPart(TafPartType.Temporary);
						current.Probability = probability;
						taf.parts.Add(current);
						nextTime = true; //get times
					} else if (part == "BECMG") {
						//from NCEP: "TEMPO standing for temporarily... BECMG standing for becoming."
						probability = 100;
						current = new TafPart(TafPartType.Becoming);
						current.Probability = probability;
						taf.parts.Add(current);
						nextTime = true;
					//from/to is partly handled by the becmg/temp
					//The change indicator FM (= 4 part) is different from the others since it is used without beginning (FMDDHHmm) change group for every change, and it both ends the previous and begins the new forecast.					
					} else if (Regex.IsMatch(part, @"^FM([0-9]{4})([0-9]{2})?$")) {
						// FMDDHH or FMDDHHmm starts a Becoming part with probability 100 at that
						// time, counted from the issue time, and the part has no end. For example,
						// an issue time of the 14th 20:00 with "FM151830" gives the 15th 18:30.
						DateTime newDate;
						if (part.Length == 6) {
							//DDHH
							int newDay = Int32.Parse(part.Substring(2, 2));
							int newHour = Int32.Parse(part.Substring(4, 2));
							newDate = GetForwardDateTime(taf.ForecastDate, newDay, newHour);
						} else {
							//DDHHmm
							int newDay = Int32.Parse(part.Substring(2, 2));
							int newHour = Int32.Parse(part.Substring(4, 2));
							int newMinute = Int32.Parse(part.Substring(6, 2));
							newDate = GetForwardDateTime(taf.ForecastDate, newDay, newHour).AddMinutes(newMinute);
						}

						// FM is never probable, so it sets the probability back to 100 as BECMG does.
						probability = 100;
						current = new TafPart(TafPartType.Becoming);
						current.Probability = probability;
						taf.parts.Add(current);
						current.FromDate = newDate;
						current.ToDate = DateTime.MaxValue;
					} else if (Regex.IsMatch(part, @"^(PROB[0-9]{2})$")) {
						// The probability stays in force for the TEMPO and DDHH/DDHH parts that
						// follow, until BECMG or FM sets it back to 100.
						probability = Int32.Parse(part.Substring(4, 2));
					} else {
						
						//TAF ends with RMK or INTER.
						if (Regex.IsMatch(part, "RMK|INTER|NOSIG")) {
							break;
						}
						
						// Only the first four-letter token is taken as the station; later ones
						// such as TSRA go on to the weather checks below.
						if (Regex.IsMatch(part, "^[A-Z]{4}$", RegexOptions.IgnoreCase) && taf.Entity == null) {

							// CCCC (SKTJ 182259Z 1902/2106 12005KT 8000 SCT025 PROB40 1902/1905 TSRA BKN020CB TEMPO 1902/1906 4000 TSRA BKN020CB
							taf.entity = IcaoEntity.GetIcaoEntity(part);

						} else if (Regex.IsMatch(part, "^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase)) {

							// YYGGggZ
							
							try {
								DateTime tempForecastDate = Metar.ParseWeatherReportMonthHourMinute(part.Substring(0, part.Length - 1));

								// A new issue time is kept only when none is known yet or when it
								// lies within 3 hours of the one already read, such as the NCEP
								// header date.
								if (taf.forecastDate == DateTime.MinValue || Math.Abs((tempForecastDate - taf.forecastDate).TotalHours) < 3) {
									taf.forecastDate = Metar.ParseWeatherReportMonthHourMinute(part.Substring(0, part.Length - 1));
								}
							} catch (ArgumentOutOfRangeException) {
								taf.AddParsingError(part);
							}

						} else if (Regex.IsMatch(part, "^6([0-9]{5})$", RegexOptions.IgnoreCase)) {

							IcingLayer icing = IcingLayer.Parse(part);
							current.IcingLayers.Add(icing);

						} else if (Regex.IsMatch(part, "^5([0-9]{5})$", RegexOptions.IgnoreCase)) {

							// Groups made of 5 followed by five digits are kept only as undecoded
							// text.
							taf.AddUndecodedToken(part);
						
						} else if (Regex.IsMatch(part, "^([0-9]{2})([0-9]{2})([0-9]{2})$", RegexOptions.IgnoreCase) && (current == taf || nextTime)) {

							// Example: "101824" gives the 10th 18:00 to the 11th 00:00, since an
							// end hour of 24 becomes 00 and is moved forward from the start.
							try {
								
								//NCEP has invalid DDHHmm at some forecast's beginning, will correct this with the forecast time and selecting nearest possible fromTime
								DateTime tempDate = Metar.ParseWeatherReportMonth(part.Substring(0, 2));
								if (taf.forecastDate != DateTime.MinValue) {
									// The day comes from the group and is the first such day from the
									// day before the issue time, when one is known, so day 1 after an
									// issue on the 31st falls in the next month.
									tempDate = GetForwardDateTime(taf.forecastDate.Date.AddDays(-1), tempDate.Day, 0);
								}

								// curent.FromDate = day + hour
								taf.FromDate = new DateTime(tempDate.Year, tempDate.Month, tempDate.Day, Int32.Parse(part.Substring(2, 2)), 0, 0);

								int toTime = Int32.Parse(part.Substring(4));
								if (toTime == 24) toTime = 0;
								if (toTime > 24) {
									taf.AddParsingError(part);
								} else {
									taf.ToDate = GetForwardDateTime(taf.FromDate, toTime);
								}
							} catch {
								taf.AddParsingError(part);
							}
						} else if (Regex.IsMatch(part, "^([0-9]{4})/([0-9]{4})$") && (current == taf || nextTime)) {
						
							if (taf.ForecastDate == DateTime.MinValue) {
								throw new Exception();
							}

							// NCEP's TAFs, applied only to legal taf times

							int fromDay = Int32.Parse(part.Substring(0, 2));
							int fromHour = Int32.Parse(part.Substring(2, 2));
							int toDay = Int32.Parse(part.Substring(5, 2));
							int toHour = Int32.Parse(part.Substring(7, 2));
							if (fromHour == 24) fromHour = 0;
							if (toHour == 24) toHour = 0;

							taf.FromDate = GetForwardDateTime(taf.ForecastDate, fromDay, fromHour);
							taf.ToDate = GetForwardDateTime(taf.ForecastDate, toDay, toHour);

						} else if (Regex.IsMatch(part, @"^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase)) {

							// VVDDDh(h) or VV///
							current.VerticalVisibility = VerticalVisibility.Parse(part);

						} else if (Regex.IsMatch(part, "^T(X|N)([0-9]{2})/([0-9]{2})([0-9]{2})?Z$", RegexOptions.IgnoreCase)) { // TX/TN temperature groups

							taf.AddUndecodedToken(part);
							
						} else if (Regex.IsMatch(part, "^([0-9]{3}|VRB)([0-9]{2,3})G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase)) {

							// DDDffGfmfmKT
							current.Wind = WindInformation.Parse(part);

						} else if (Regex.IsMatch(part, "^([0-9]{4})(N|E|W|S|NE|NW|SE|SW|NDV)?$") ||
								   Regex.IsMatch(part, "^([0-9]{1,2})(/[0-9]{1,2})?SM$") || // RMK SM8/8
								   Regex.IsMatch(part, "^P([0-9]{1})SM$")) { // RMK //P6SM

							// After CAVOK in the same part, visibility groups are kept as
							// undecoded text.
							if (current.CloudCoverage == CloudCoverageDescription.Cavok) {
								taf.AddUndecodedToken(part);
							} else {

								// WWWW or WWWWDir
								VisibilityInformation visibility = VisibilityInformation.Parse(part);
								// The first visibility without a direction becomes the prevailing
								// one, and every visibility group is still added to the list.
								if (!visibility.DirectionSpecified && current.PrevailingVisibility == null) {
									current.PrevailingVisibility = visibility;
								}
								current.Visibility.Add(visibility);

							}

						} else if (Regex.IsMatch(part, "^" + CloudInformation.Regex + "$", RegexOptions.IgnoreCase)) {
							CloudInformation cloud = CloudInformation.Parse(part);
							if (cloud != null) current.CloudLayers.Add(CloudInformation.Parse(part));
	
						} else if (Regex.IsMatch(part, @"^(VC|RE)?(-|\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$")) {
							//VC-RETSRAGRGS 

							// phenomenas
							foreach (WeatherInformation phenomena in WeatherInformation.Parse(part)) {
								current.Weather.Add(phenomena);
							}

						} else if (part == "CNL" || part == "CANCEL") {
							taf.cancelled = true;
						} else if (Regex.IsMatch(part, "(AMD|COR)")) {
						
							//Intentionally left ignored

						} else if (Regex.IsMatch(part, "NSC")) {

							// Coverage flags are combined with OR, so one part can carry several
							// of them.
							current.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;

						} else if (Regex.IsMatch(part, "^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase)) {
							
							current.CloudCoverage |= CloudCoverageDescription.SkyClear;
						
						} else if (Regex.IsMatch(part, @"CAVOK")) {

							current.CloudCoverage |= CloudCoverageDescription.Cavok;

						} else if (part == "NSW") {

							current.NoSignificantWeather = true;
						
						} else if (part == "TAF") {
						
							//starter, no action necessary

						} else if (Regex.IsMatch(part, @"^(QNH)([0-9]{3,4})(INS)$")) { 

							// QNH2997INS --> hPa
							string qnh = part.Substring(3);
							// Example: "QNH2997INS" gives 2997 × 0.338637 ≈ 1014.9 hPa.
							qnh = qnh.Substring(0, qnh.Length-3);
							current.Pressure = float.Parse(qnh, CultureInfo.InvariantCulture) * 0.338637f;

						} else { 
							taf.AddUndecodedToken(part);
						}

					}
				}
			}

			// Without a station group the result is null, whatever else was decoded.
			if (taf.Entity == null) {
				taf = null;
			}
			return taf;
		} 

	} 
	
	

}
