/*
 * Converts an Aircraft to and from a single XML element and back. SerializeAircraft writes scalar
 * settings as attributes of the root element, then writes ClimbProfile, DescentProfile,
 * CruiseProfiles and LoadingPoints child elements. DeserializeAircraft reads the same layout into
 * an existing Aircraft, and also accepts the alternate attributes marked as old format. Numbers
 * are written and parsed with the invariant culture, so the decimal separator is always a point
 * whatever the machine's locale. All property changes made while reading fall between
 * BeginBulkChanges and EndBulkChanges on the aircraft.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Garvelix.Aviation
{
	public static class AircraftSerializationServices
	{
		/// <summary>
		/// Returns the capacity of the first FuelLoadingPoint in collection order, or 1 when the
		/// aircraft has none. When reading, the MaxFuel value is only used for a plain LoadingPoint
		/// named Fuel.
		/// </summary>
		private static double GetLegacyMaxFuel(Aircraft aircraft)
		{
			foreach (LoadingPointBase point in aircraft.LoadingPoints)
			{
				if (point is FuelLoadingPoint)
					return ((FuelLoadingPoint)point).Capacity;
			}
			return 1;
		}

		public static void SerializeAircraft(Aircraft aircraft, XmlWriter writer, string nodeName)
		{
			writer.WriteStartElement(nodeName);
			writer.WriteAttributeString("Name", aircraft.Name);
			writer.WriteAttributeString("Registration", aircraft.Registration);
			writer.WriteAttributeString("FuelType", aircraft.FuelType.ToString());
			writer.WriteAttributeString("AlternateFuelType", aircraft.AlternateFuelType.ToString());
			writer.WriteAttributeString("FuelMeasurementType", aircraft.FuelMeasurementType.ToString());
			writer.WriteAttributeString("FuelMeasurementVolumeType", aircraft.FuelMeasurementVolumeType.ToString());
			writer.WriteAttributeString("FuelMeasurementMassType", aircraft.FuelMeasurementMassType.ToString());
			writer.WriteAttributeString("TaxiFuel", aircraft.TaxiFuel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("LandingFuel", aircraft.LandingFuel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MaxFuel", GetLegacyMaxFuel(aircraft).ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("WeightBalanceType", aircraft.WeightBalanceType.ToString());
			writer.WriteAttributeString("EmptyWeight", aircraft.EmptyWeight.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MaximumWeight", aircraft.MaximumWeight.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("EmptyArmLon", aircraft.EmptyArmLon.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("EmptyArmLat", aircraft.EmptyArmLat.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Type", aircraft.Type);
			writer.WriteAttributeString("ColourMarkings", aircraft.ColourMarkings);
			writer.WriteAttributeString("ServiceCeiling", aircraft.ServiceCeiling.ToString(CultureInfo.InvariantCulture));
			// The equipment lists are written with ToString and read back with
			// AircraftEquipmentList.Parse, which fills the aircraft's existing list objects.
			writer.WriteAttributeString("Equipment1", aircraft.EquipmentListCna.ToString());
			writer.WriteAttributeString("Equipment2", aircraft.EquipmentListSurv.ToString());
			writer.WriteAttributeString("OtherCommsEquipment", aircraft.OtherCommsEquipment);
			writer.WriteAttributeString("OtherNavEquipment", aircraft.OtherNavEquipment);
			writer.WriteAttributeString("PbnEquipment", aircraft.PbnEquipment);
			writer.WriteAttributeString("FuelContingency", aircraft.FuelContingencyMultiplier.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HoldingMinutes", aircraft.HoldingMinutes.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HourlyCost", aircraft.HourlyCost.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HourlyCostIncludesFuel", aircraft.HourlyCostIncludesFuel.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("GlideAirspeed", aircraft.GlideAirspeed.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("GlideRatio", aircraft.GlideRatio.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("DefaultLevel", aircraft.DefaultLevel.ToPlainString());

			// Flattens the envelope into one comma-separated list of alternating arm and weight
			// values, with the arm to two decimals and the weight to six. For example, points
			// (10.5, 900) and (12, 1100) become "10.50,900.000000,12.00,1100.000000", which the
			// reader splits back into pairs.
			string envelope = string.Empty;
			foreach (var pair in aircraft.WeightCogEnvelope)
			{
				if (envelope.Length > 0) envelope += ",";
				envelope += pair.Key.ToString("f2", CultureInfo.InvariantCulture) + "," + pair.Value.ToString("f6", CultureInfo.InvariantCulture);
			}
			writer.WriteAttributeString("Envelope", envelope);

			writer.WriteStartElement("ClimbProfile");
			writer.WriteAttributeString("FpmSL", aircraft.ClimbProfile.FpmSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FpmSC", aircraft.ClimbProfile.FpmServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.ClimbProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSL", aircraft.ClimbProfile.FuelBurnSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSC", aircraft.ClimbProfile.FuelBurnServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("DescentProfile");
			writer.WriteAttributeString("Fpm", aircraft.DescentProfile.Fpm.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.DescentProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurn", aircraft.DescentProfile.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("CruiseProfiles");
			foreach (FlightPerformanceCruiseProfile profile in aircraft.GetCruiseProfiles())
			{
				writer.WriteStartElement("CruiseProfile");
				writer.WriteAttributeString("Name", profile.Text);
				writer.WriteAttributeString("FuelBurn", profile.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("IndicatedAirspeed", profile.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Airspeed", profile.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("AirspeedType", profile.AirspeedType.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("LoadingPoints");
			foreach (LoadingPointBase lp in aircraft.LoadingPoints)
			{
				FuelLoadingPoint fuelLp = lp as FuelLoadingPoint;
				// The element name records the subtype. The reader checks it to decide between
				// FuelLoadingPoint and WeightLoadingPoint, and only the fuel variant carries
				// Capacity.
				writer.WriteStartElement(fuelLp != null ? "FuelLoadingPoint" : "LoadingPoint");
				writer.WriteAttributeString("Name", lp.Name);
				writer.WriteAttributeString("LeverArm", lp.LeverArmLon.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("LeverArmLat", lp.LeverArmLat.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("DefaultValue", lp.DefaultValue.ToString("f2", CultureInfo.InvariantCulture));
				if (fuelLp != null)
					writer.WriteAttributeString("Capacity", fuelLp.Capacity.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader to be positioned on the root element. It reads the root's attributes
		/// first, then reads child nodes until it reaches that element's end tag, so afterwards the
		/// reader sits on that end tag, or at the end of the input if none is found. Child elements
		/// with other names are skipped.
		/// </summary>
		public static void DeserializeAircraft(Aircraft aircraft, XmlReader reader)
		{
			// The root name is kept so the child loop below can recognise the matching end tag.
			if (reader.NodeType != XmlNodeType.Element) throw new ArgumentException("reader");
			string rootElementName = reader.Name;
			// Warning: The flag must be ended somewhere in this function!
			aircraft.BeginBulkChanges();
			aircraft.Name = reader.GetAttribute("Name");
			aircraft.Registration = reader.GetAttribute("Registration");
			// Enum values are parsed case-insensitively. FuelType, TaxiFuel and EmptyWeight are
			// read without a presence check, so a missing attribute makes the parse throw.
			aircraft.FuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("FuelType"), true);
			if (reader.GetAttribute("AlternateFuelType") != null)
				aircraft.AlternateFuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("AlternateFuelType"), true);
			if (reader.GetAttribute("FuelMeasurementType") != null)
				aircraft.FuelMeasurementType = (FuelMeasurementType)Enum.Parse(typeof(FuelMeasurementType), reader.GetAttribute("FuelMeasurementType"), true);
			if (reader.GetAttribute("FuelMeasurementVolumeType") != null)
				aircraft.FuelMeasurementVolumeType = (LiquidVolumeType)Enum.Parse(typeof(LiquidVolumeType), reader.GetAttribute("FuelMeasurementVolumeType"), true);
			if (reader.GetAttribute("FuelMeasurementMassType") != null)
				aircraft.FuelMeasurementMassType = (MassType)Enum.Parse(typeof(MassType), reader.GetAttribute("FuelMeasurementMassType"), true);
			// If WeightBalanceType is absent, the value is explicitly reset to Standard rather
			// than left as it was on the aircraft.
			if (reader.GetAttribute("WeightBalanceType") != null)
				aircraft.WeightBalanceType = (WeightBalanceType)Enum.Parse(typeof(WeightBalanceType), reader.GetAttribute("WeightBalanceType"), true);
			else aircraft.WeightBalanceType = WeightBalanceType.Standard;
			aircraft.TaxiFuel = double.Parse(reader.GetAttribute("TaxiFuel"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("LandingFuel") != null)
				aircraft.LandingFuel = double.Parse(reader.GetAttribute("LandingFuel"), CultureInfo.InvariantCulture);
			// NaN marks that MaxFuel was absent. It is consulted only when a plain loading point
			// named Fuel is converted further down.
			double legacyMaxFuel = double.NaN;
			if (reader.GetAttribute("MaxFuel") != null) //Old format
				legacyMaxFuel = double.Parse(reader.GetAttribute("MaxFuel"), CultureInfo.InvariantCulture);
			aircraft.EmptyWeight = double.Parse(reader.GetAttribute("EmptyWeight"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("MaximumWeight") != null)
				aircraft.MaximumWeight = double.Parse(reader.GetAttribute("MaximumWeight"), CultureInfo.InvariantCulture);
			// If EmptyArmLon is absent, the CoG attribute is used instead, so one of the two must
			// be present or the parse throws.
			if (reader.GetAttribute("EmptyArmLon") != null)
				aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("EmptyArmLon"), CultureInfo.InvariantCulture);
			else aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("CoG"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("EmptyArmLat") != null)
				aircraft.EmptyArmLat = double.Parse(reader.GetAttribute("EmptyArmLat"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("Type") != null)
				aircraft.Type = reader.GetAttribute("Type");
			if (reader.GetAttribute("ColourMarkings") != null)
				aircraft.ColourMarkings = reader.GetAttribute("ColourMarkings");
			if (reader.GetAttribute("ServiceCeiling") != null)
				aircraft.ServiceCeiling = int.Parse(reader.GetAttribute("ServiceCeiling"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("Equipment1") != null)
				AircraftEquipmentList.Parse(aircraft.EquipmentListCna, reader.GetAttribute("Equipment1"), AircraftEquipmentList.CommunicationNavigationApproach);
			if (reader.GetAttribute("Equipment2") != null)
				AircraftEquipmentList.Parse(aircraft.EquipmentListSurv, reader.GetAttribute("Equipment2"), AircraftEquipmentList.Surveillance);
			// OtherEquipment is applied first, so an OtherCommsEquipment attribute, when present,
			// overwrites it.
			if (reader.GetAttribute("OtherEquipment") != null) // Old format
				aircraft.OtherCommsEquipment = reader.GetAttribute("OtherEquipment");
			if (reader.GetAttribute("OtherCommsEquipment") != null)
				aircraft.OtherCommsEquipment = reader.GetAttribute("OtherCommsEquipment");
			if (reader.GetAttribute("OtherNavEquipment") != null)
				aircraft.OtherNavEquipment = reader.GetAttribute("OtherNavEquipment");
			if (reader.GetAttribute("PbnEquipment") != null)
				aircraft.PbnEquipment = reader.GetAttribute("PbnEquipment");
			if (reader.GetAttribute("FuelContingency") != null)
				aircraft.FuelContingencyMultiplier = double.Parse(reader.GetAttribute("FuelContingency"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HoldingMinutes") != null)
				aircraft.HoldingMinutes = int.Parse(reader.GetAttribute("HoldingMinutes"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HourlyCost") != null)
				aircraft.HourlyCost = double.Parse(reader.GetAttribute("HourlyCost"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HourlyCostIncludesFuel") != null)
				aircraft.HourlyCostIncludesFuel = bool.Parse(reader.GetAttribute("HourlyCostIncludesFuel"));
			// GlideRatio is read only together with GlideAirspeed, and must exist whenever
			// GlideAirspeed does.
			if (reader.GetAttribute("GlideAirspeed") != null)
			{
				aircraft.GlideAirspeed = double.Parse(reader.GetAttribute("GlideAirspeed"), CultureInfo.InvariantCulture);
				aircraft.GlideRatio = double.Parse(reader.GetAttribute("GlideRatio"), CultureInfo.InvariantCulture);
			}
			if (reader.GetAttribute("DefaultLevel") != null)
				aircraft.DefaultLevel = Mapping.VerticalPosition.Parse(reader.GetAttribute("DefaultLevel"));
			// A CruiseFuel attribute yields a single cruise profile named Default Power at
			// indicated airspeed. The speed comes from DefaultSpeed, or 100 when DefaultSpeed is
			// absent.
			if (reader.GetAttribute("CruiseFuel") != null)
			{ // Old format profile
				double fuelBurn = double.Parse(reader.GetAttribute("CruiseFuel"), CultureInfo.InvariantCulture);
				double defaultSpeed = reader.GetAttribute("DefaultSpeed") != null ? double.Parse(reader.GetAttribute("DefaultSpeed"), CultureInfo.InvariantCulture) : double.NaN;
				if (double.IsNaN(defaultSpeed)) defaultSpeed = 100;
				aircraft.AddPerformanceProfile(new FlightPerformanceCruiseProfile("Default Power", defaultSpeed, AirspeedType.Indicated, fuelBurn));
				// After adding, removes whichever profile is at index 0 of the aircraft's current
				// cruise profile list.
				aircraft.RemovePerformanceProfile(new System.Collections.Generic.List<FlightPerformanceCruiseProfile>(aircraft.GetCruiseProfiles())[0]);
			}
			if (reader.GetAttribute("Envelope") != null)
			{
				try
				{
				// "arm coma weight coma arm coma weight...
					string[] envelope = reader.GetAttribute("Envelope").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					List<KeyValuePair<double, double>> loadEnvelope = new List<KeyValuePair<double, double>>();
					// Values are consumed two at a time as (arm, weight) pairs. An odd count makes
					// envelope[i + 1] go out of range, and like a bad number this is caught and
					// rethrown below.
					for (int i = 0; i < envelope.Length; i += 2)
					{
						double weight = double.Parse(envelope[i + 1], CultureInfo.InvariantCulture);
						double arm = double.Parse(envelope[i], CultureInfo.InvariantCulture);
						loadEnvelope.Add(new KeyValuePair<double, double>(arm, weight));
					}
					aircraft.WeightCogEnvelope = loadEnvelope;
				}
				catch (Exception ex)
				{
					// The rethrown exception carries the raw Envelope text as its message, with
					// the parse failure as the inner exception.
					throw new Exception(reader.GetAttribute("Envelope"), ex);
				}
			}
			// Each branch below either reads one element's attributes in place or runs its own
			// inner loop up to that element's end tag. The outer loop therefore resumes after the
			// element.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == rootElementName) break;
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ClimbProfile")
				{
					double fpmSL = double.Parse(reader.GetAttribute("FpmSL"), CultureInfo.InvariantCulture);
					double fpmSC = double.Parse(reader.GetAttribute("FpmSC"), CultureInfo.InvariantCulture);
					double ias = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
					double fuelBurnSL = double.Parse(reader.GetAttribute("FuelBurnSL"), CultureInfo.InvariantCulture);
					// Parsed climb fuel burns are raised to at least 0.1, and the descent fuel
					// burn below is treated the same way.
					fuelBurnSL = Math.Max(fuelBurnSL, 0.1);
					double fuelBurnSC = double.Parse(reader.GetAttribute("FuelBurnSC"), CultureInfo.InvariantCulture);
					fuelBurnSC = Math.Max(fuelBurnSC, 0.1);
					aircraft.ClimbProfile = new FlightPerformanceClimbProfile(string.Empty, ias, fpmSL, fpmSC, fuelBurnSL, fuelBurnSC);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "DescentProfile")
				{
					double fpm = double.Parse(reader.GetAttribute("Fpm"), CultureInfo.InvariantCulture);
					double ias = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
					double fuelBurn = double.Parse(reader.GetAttribute("FuelBurn"), CultureInfo.InvariantCulture);
					fuelBurn = Math.Max(fuelBurn, 0.1);
					aircraft.DescentProfile = new FlightPerformanceDescentProfile(string.Empty, ias, fuelBurn, fpm);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfiles" && !reader.IsEmptyElement)
				{
					// Snapshots the current profiles before adding any. The new profiles are added
					// first, and only then are the snapshotted ones removed.
					List<FlightPerformanceCruiseProfile> previous = new List<FlightPerformanceCruiseProfile>(aircraft.GetCruiseProfiles());
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CruiseProfiles") break;
						if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfile")
						{
							string name = reader.GetAttribute("Name");
							double fuelBurn = double.Parse(reader.GetAttribute("FuelBurn"), CultureInfo.InvariantCulture);
							// A CruiseProfile without AirspeedType is read as indicated airspeed
							// from the IndicatedAirspeed attribute. Otherwise Airspeed and
							// AirspeedType are used.
							if (reader.GetAttribute("AirspeedType") == null)
							{
								double ias = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
								aircraft.AddPerformanceProfile(new FlightPerformanceCruiseProfile(name, ias, AirspeedType.Indicated, fuelBurn));
							}
							else
							{
								double airspeed = double.Parse(reader.GetAttribute("Airspeed"), CultureInfo.InvariantCulture);
								AirspeedType airspeedType = (AirspeedType)Enum.Parse(typeof(AirspeedType), reader.GetAttribute("AirspeedType"), true);
								aircraft.AddPerformanceProfile(new FlightPerformanceCruiseProfile(name, airspeed, airspeedType, fuelBurn));
							}
						}
					}
					foreach (FlightPerformanceCruiseProfile profile in previous) aircraft.RemovePerformanceProfile(profile);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "LoadingPoints" && !reader.IsEmptyElement)
				{
					// Clear goes through AircraftLoadingPointCollection.ClearItems, which sets
					// each old point's Aircraft to null before the file's points are added.
					aircraft.LoadingPoints.Clear();
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LoadingPoints") break;
						if (reader.NodeType == XmlNodeType.Element && (reader.Name == "LoadingPoint" || reader.Name == "FuelLoadingPoint"))
						{
							string name = reader.GetAttribute("Name");
							double leverArm = double.Parse(reader.GetAttribute("LeverArm"), CultureInfo.InvariantCulture);
							double leverArmLat = reader.GetAttribute("LeverArmLat") != null ? double.Parse(reader.GetAttribute("LeverArmLat"), CultureInfo.InvariantCulture) : 0;
							// A missing LeverArmLat or DefaultValue becomes 0. LeverArm is always
							// required.
							double defaultValue = reader.GetAttribute("DefaultValue") != null ? double.Parse(reader.GetAttribute("DefaultValue"), CultureInfo.InvariantCulture) : 0;
							if (reader.Name == "FuelLoadingPoint")
							{
								double capacity = double.Parse(reader.GetAttribute("Capacity"), CultureInfo.InvariantCulture);
								aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, leverArm, leverArmLat, defaultValue, capacity));
							}
							else
							{
								// The name comparison is ordinal and case-sensitive, so only a
								// plain LoadingPoint named exactly Fuel becomes a
								// FuelLoadingPoint. It gets a default value of 100 and the MaxFuel
								// capacity, or 200 when MaxFuel was absent; its DefaultValue
								// attribute is ignored.
								if (name == "Fuel")
								{ // Fallback for old format
									aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, leverArm, leverArmLat, 100, double.IsNaN(legacyMaxFuel) ? 200 : legacyMaxFuel));
								}
								else aircraft.LoadingPoints.Add(new WeightLoadingPoint(name, leverArm, leverArmLat, defaultValue));
							}
						}
					}
				}
			}
			// This matches the BeginBulkChanges call at the start, and is reached only when every
			// parse before it has succeeded.
			aircraft.EndBulkChanges();
		}
	}
}
