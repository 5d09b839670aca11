/*
 * Reads and writes collections of Aerodrome objects in two formats, a compact binary layout and an
 * XML document, each with its own save and load path. On the binary side, SaveAirfieldsToBinary
 * writes each airfield's fields, runways, frequencies and fuel into a header stream. It writes
 * each airfield's map detail into a separate length-prefixed block in a second stream and records
 * that block's offset in the header. LoadAirfieldsFromBinary reads the header eagerly but only
 * remembers where each detail block lies; DelayLoadMappedEntities later reopens the file and
 * decodes one block on demand. The XML side writes and parses the same data as elements and
 * attributes, with small Format/Parse helpers mapping enums to short codes, while
 * SetMagneticDeclinationCalculator sets shared static state used by every later
 * ConvertRunwayIdentifierToAlignment call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Provides facilities to save and load Airfield information from a number of different file formats. 
	/// </summary>
	public static partial class AerodromeLoader
	{
		/// <summary>
		/// Marks the start of a binary airfield stream: the saver writes it as the first Int32, and
		/// the loader rejects any stream whose first Int32 differs from it.
		/// </summary>
		private const int BINARYKEY = 655848236;

		// To convert between magnetic and true bearings.
		private static MagneticDeclination magneticDeclination; 

		#region Binary.

		/// <summary>
		/// Loads the airfield information from a binary file.
		/// </summary>		
		public static EntityPackage<Aerodrome> LoadAirfieldsFromBinary(SkyDataPackedFile file, Stream stream)
		{
			// The reader is never disposed, so the caller's stream stays open after loading;
			// ReadString expects the length-prefixed UTF-8 strings that BinaryWriter produces in
			// SaveAirfieldsToBinary.
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadInt32() != BINARYKEY)
			{
				// A wrong leading key means the data is not in this layout, so nothing more is
				// read and no partial package is returned.
				throw new NotSupportedException();
			}

			// The saver writes this count from the airfield sequence before writing the records,
			// so the array can be sized up front and filled strictly in order, one record per loop
			// pass.
			int airfieldCount = reader.ReadInt32();
			Aerodrome[] airfields = new Aerodrome[airfieldCount];

			for (int airfieldIndex = 0; airfieldIndex < airfields.Length; airfieldIndex++)
			{
				// Unused.
				reader.ReadString();
				
				// This is not the primary name of the airfield.
				string uniqueIdentifier = reader.ReadString(); 
				
				// The two doubles arrive in the order the saver wrote them, longitude then
				// latitude, and are passed to EarthPosition in that same order.
				EarthPosition position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
				string icaoIdentifier = reader.ReadString();
				// The saver writes an empty string for an airfield without an IcaoEntity, so an
				// empty identifier maps back to null instead of being looked up.
				IcaoEntity icaoEntity = icaoIdentifier.Length > 0 ? IcaoEntity.GetIcaoEntity(icaoIdentifier) : null;
				string localIdentifier = reader.ReadString();
				float elevation = reader.ReadSingle(); 
				
				// Object initializer assignments run top to bottom, and this order matches the
				// saver's field order exactly: traffic and usage types as Int32, availability as a
				// single byte, then the text fields. Moving any of these lines would misalign
				// every later read in the stream.
				Aerodrome airfield = new Aerodrome(uniqueIdentifier, position, icaoEntity, localIdentifier)
				{
					Elevation = elevation,
					TrafficType = (AirfieldPrimaryTrafficType)reader.ReadInt32(),
					UsageType = (AirfieldOwnership)reader.ReadInt32(),
					Circuits = reader.ReadString(), 
					Operator = reader.ReadString(), 
					Telephone = reader.ReadString(),
					Availability = (AirfieldAvailability)reader.ReadByte(),
					Url = reader.ReadString(), 
					Email = reader.ReadString(), 
					OpeningHours = reader.ReadString(),
					LandingFee = reader.ReadString(),
					Remarks = reader.ReadString(),
					Caution = reader.ReadString(),
				};

				int runwayCount;
				// Each collection is preceded by an Int32 count; a count of zero (or a negative
				// value) reads no items and leaves the collection empty.
				for (runwayCount = reader.ReadInt32(); runwayCount > 0; runwayCount--)
				{
					Runway runway = DeserializeRunwayFromBinary(reader);
					// Only runways get a back-reference to their airfield here; frequencies and
					// fuel are added without one.
					runway.Airfield = airfield;
					airfield.Runways.Add(runway);
				}

				int frequencyCount;
				for (frequencyCount = reader.ReadInt32(); frequencyCount > 0; frequencyCount--)
				{
					airfield.Frequencies.Add(DeserializeFrequencyFromBinary(reader));
				}

				int fuelCount;
				for (fuelCount = reader.ReadInt32(); fuelCount > 0; fuelCount--)
				{
					airfield.Fuel.Add(DeserializeFuelFromBinary(reader));
				}

				// The saver writes 1 when the airfield has mapped entities and 0 when it has none.
				// A value of 1 selects the offset record below; anything else, including that 0,
				// goes to the else branch, which skips that many legacy records.
				int mappedEntityCount = reader.ReadInt32();
				if (mappedEntityCount == 1)
				{
					// New unified format.				
					reader.ReadInt32(); // Unused.
					// The saver writes the marker string "X" here. Only text starting with 'X' is
					// read as a clipping region followed by an entity block offset.
					string text = reader.ReadString();
					if (text.Length > 0 && text[0] == 'X')
					{
						// The four floats are passed in the order they were written: furthest
						// west, north, east, then south.
						airfield.AreaClippingRegion = new EarthClippingRegion(
							reader.ReadSingle(), reader.ReadSingle(),
							reader.ReadSingle(), reader.ReadSingle());
						
						// Store this information for later - do not read now in order to save memory.
						airfield.mappedEntityDelayLoader = new AirfieldMappedEntityDelayLoader()
						{
							PackedFile = file,
							FileOffset = reader.ReadInt32(),
						};
					} 
					else
					{
						// Without the marker, the same 20 bytes are still present (four 4-byte
						// floats plus a 4-byte offset), so they are skipped to keep the next
						// airfield's record aligned.
						reader.ReadBytes(20);
					}
				}
				else
				{
					// Read all the geometry.
					for (int index = 0; index < mappedEntityCount; index++)
					{
						// Legacy geometry records are read only to advance the stream; airfields
						// loaded this way get no delay loader and therefore no mapped entities.
						SkipLegacyMappedEntity(reader);
					}
					// No region was stored for this airfield, so it is recomputed from the
					// airfield's own data.
					airfield.UpdateClippingRegion();
				}

				airfields[airfieldIndex] = airfield;
			}

			// Update position of positioned map info.
			int entitiesOffset = (int)stream.Position;
			// Stored offsets are relative to the start of the entity section, which the saver
			// appends straight after the last header record. Adding the current stream position
			// makes them relative to the stream's start: a block at 300 within the entity section
			// behind a 1,200-byte header becomes 1,500.
			foreach (Aerodrome airfield in airfields)
			{
				if (airfield.mappedEntityDelayLoader != null)
				{
					airfield.mappedEntityDelayLoader.FileOffset += entitiesOffset;
				}
			}

			return new EntityPackage<Aerodrome>(airfields);
		}

		/// <summary>
		/// Consumes one legacy record (Int32, string, two doubles, Int32) purely to keep the reader
		/// aligned; every value is discarded.
		/// </summary>
		private static void SkipLegacyMappedEntity(BinaryReader reader)
		{
			reader.ReadInt32();
			reader.ReadString();
			reader.ReadDouble();
			reader.ReadDouble();
			reader.ReadInt32();
		}

		/// <summary>
		/// The fuel type is stored as an Int32 holding a byte value, the same widening
		/// SerializeFuelToBinary performs; it is narrowed back to byte before the enum cast.
		/// </summary>
		private static AirfieldFuel DeserializeFuelFromBinary(BinaryReader reader)
		{
			return new AirfieldFuel((FuelType)(byte)reader.ReadInt32(),
				reader.ReadString()); // Comments.
		}

		private static RadioStation DeserializeFrequencyFromBinary(BinaryReader reader)
		{
			// The frequency is stored as an integer count of thousandths, and dividing by the
			// decimal 1000m restores it exactly: 118525 becomes 118.525.
			RadioStation frequency = new RadioStation(
				reader.ReadString(), // Designation.
				reader.ReadString(), // Callsign.
				reader.ReadInt32() / 1000m, // Frequency.
				reader.ReadDouble(), // Radius.
				reader.ReadString()); // Qualifier.

			return frequency;
		}

		/// <summary>
		/// Reads a runway in the order SerializeRunwayToBinary writes it: length, width, active
		/// flag, notes, surface as Int32, base end, a far-end flag and, when that flag is set, the
		/// far end.
		/// </summary>
		private static Runway DeserializeRunwayFromBinary(BinaryReader reader)
		{
			float length = reader.ReadSingle();
			float width = reader.ReadSingle();
			bool active = reader.ReadBoolean();
			string notes = reader.ReadString();
			RunwaySurfaceType surfaceType = (RunwaySurfaceType)reader.ReadInt32();

			Runway runway = new Runway(length, width, surfaceType)
			{
				Active = active,
				Notes = notes,
			};

			runway.BaseEnd = DeserializeRunwayEndFromBinary(reader, runway);
			// The saver always writes true here; when the flag is false, the far end becomes an
			// empty-identifier placeholder so FarEnd is never left null.
			bool hasFarEnd = reader.ReadBoolean();
			if (hasFarEnd)
			{
				runway.FarEnd = DeserializeRunwayEndFromBinary(reader, runway);
			} 
			else
			{
				runway.FarEnd = new RunwayEnd(runway, String.Empty);
			}
			return runway;
		}

		/// <summary>
		/// An end record is laid out as identifier, longitude and latitude as doubles, elevation
		/// and a bearing as floats, an accuracy byte, displacement as UInt16, then 13 padding
		/// bytes; this order must match SerializeRunwayEndToBinary.
		/// </summary>
		private static RunwayEnd DeserializeRunwayEndFromBinary(BinaryReader reader, Runway runway)
		{
			string identifier = reader.ReadString();
			EarthPosition position = new EarthPosition(reader.ReadDouble(), reader.ReadDouble());
			float elevation = reader.ReadSingle();
			// The bearing float is read only to advance the stream; the RunwayEnd is built without
			// it.
			reader.ReadSingle(); // Magnetic bearing.
			// Accuracy is stored on each end but belongs to the runway, so reading the far end
			// overwrites whatever the base end set.
			RunwayAccuracy accuracy = (RunwayAccuracy)reader.ReadByte();
			ushort displacement = reader.ReadUInt16();

			RunwayEnd runwayEnd = new RunwayEnd(runway, identifier)
			{
				ThresholdPosition = position,
				ThresholdElevation = elevation,
				ThresholdDisplacement = displacement,
			};

			// Displacements above 5000 are treated as bad data and zeroed: a stored 65000 becomes
			// 0, while 4800 is kept as it is.
			if (runwayEnd.ThresholdDisplacement > 5000)
			{
				// Occasionally we get unexpected values here.
				runwayEnd.ThresholdDisplacement = 0;
			}

			runway.Accuracy = accuracy;
			// Skips the 13 zero bytes the saver pads every end record with.
			reader.ReadBytes(13); // Unused.
			
			return runwayEnd;
		}

		/// <summary>
		/// Saves the airfield information to a custom binary file.
		/// </summary>		
		public static void SaveAirfieldsToBinary(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			// Header and entity data are built in two separate memory streams so each block's
			// offset within the entity section is known while the header is written. The two are
			// then copied out, header first.
			using (MemoryStream headerStream = new MemoryStream())
			using (MemoryStream entitiesStream = new MemoryStream())
			{

				BinaryWriter headerWriter = new BinaryWriter(headerStream, Encoding.UTF8);
				BinaryWriter entitiesWriter = new BinaryWriter(entitiesStream, Encoding.UTF8);

				headerWriter.Write(BINARYKEY);
				// The sequence is enumerated again by the loop below, so it must yield the same
				// items both times; the loader sizes its array from this count.
				headerWriter.Write(airfields.GetEnumCount());

				foreach (Aerodrome airfield in airfields)
				{
					headerWriter.Write(String.Empty); // Unused.
					// The loader reads this second string back as the airfield's unique
					// identifier.
					headerWriter.Write(airfield.Name);
					headerWriter.Write((double)airfield.Position.LongitudeInDegrees);
					headerWriter.Write((double)airfield.Position.LatitudeInDegrees);
					headerWriter.Write(airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : String.Empty);
					headerWriter.Write(airfield.LocalIdentifier);
					headerWriter.Write(airfield.Elevation);
					headerWriter.Write((int)airfield.TrafficType);
					headerWriter.Write((int)airfield.UsageType);
					headerWriter.Write(airfield.Circuits);
					headerWriter.Write(airfield.Operator);
					headerWriter.Write(airfield.Telephone);
					// Availability takes one byte, while traffic and usage types take four bytes
					// each; the loader reads exactly these widths.
					headerWriter.Write((byte)airfield.Availability);
					headerWriter.Write(airfield.Url);
					headerWriter.Write(airfield.Email);
					headerWriter.Write(airfield.OpeningHours);
					headerWriter.Write(airfield.LandingFee);
					headerWriter.Write(airfield.Remarks);
					headerWriter.Write(airfield.Caution);					
					// Each collection is written as a count followed by its items, the shape the
					// loader's countdown loops expect.
					headerWriter.Write(airfield.Runways.Count);
					foreach (Runway runway in airfield.Runways)
					{
						SerializeRunwayToBinary(headerWriter, runway);
					}

					headerWriter.Write(airfield.Frequencies.Count);
					foreach (RadioStation frequency in airfield.Frequencies)
					{
						SerializeFrequencyToBinary(headerWriter, frequency);
					}

					headerWriter.Write(airfield.Fuel.Count);
					foreach (AirfieldFuel fuel in airfield.Fuel)
					{
						SerializeFuelToBinary(headerWriter, fuel);
					}

					// Write position of mapped entities.
					if (airfield.MappedEntities.Count != 0)
					{
						// Currently only 1 entity needs to be packed. This is so the reader knows to expect something.
						headerWriter.Write(1); 

						// A placeholder Int32 is kept so the loader's single ReadInt32 skip still
						// lines up with the record.
						headerWriter.Write(0); // Used to be Name.

						// Used to be PointCount and Rect.
						headerWriter.Write("X"); // Spare text.
						// The clipping region is narrowed to floats, so the loader restores it at
						// single precision only.
						headerWriter.Write((float)airfield.AreaClippingRegion.FurthestWest);
						headerWriter.Write((float)airfield.AreaClippingRegion.FurthestNorth);
						headerWriter.Write((float)airfield.AreaClippingRegion.FurthestEast);
						headerWriter.Write((float)airfield.AreaClippingRegion.FurthestSouth);

						// The entity stream's current position is the block's offset within the
						// entity section, so the first airfield with detail records 0. The loader
						// later adds the header's size to this offset.
						headerWriter.Write((int)entitiesWriter.BaseStream.Position);
						SerializeMappedEntitiesToBinary(entitiesWriter, airfield.MappedEntities);
					}
					else 
					{
						// A zero count sends the loader down its legacy branch, which reads no
						// records and recomputes the clipping region.
						headerWriter.Write(0);
					}
				}

				// Copy to real stream afterwards in order to align entity positions correctly.
				byte[] data = headerStream.ToArray();
				// The header must come first: the entity offsets recorded in it assume the entity
				// section begins right where the header ends.
				stream.Write(data, 0, data.Length);
				data = entitiesStream.ToArray();
				stream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Decodes one entity record from a delay-loaded block. Returns null for records that are
		/// read but not kept. Sets cancelLoading for unknown types, because the reader cannot tell
		/// how many bytes to skip and every later record would be misread.
		/// </summary>
		private static Entity DeserializeMappedEntityFromBinary(BinaryReader reader, out bool cancelLoading)
		{
			cancelLoading = false;
			// The leading byte selects the geometry: 0 is a spot entity, 1 a polygon, 2 a
			// polyline, 3 a polygon with start indices, 4 a circle; any other value cancels
			// loading.
			byte geometryType = reader.ReadByte();

			if (geometryType == 0)
			{
				// Spot entity.
				AirfieldSpotEntityType entityType = (AirfieldSpotEntityType) reader.ReadByte();
				// Spot positions are floats, longitude then latitude, written by
				// SerializeMappedEntitiesToBinary.
				EarthPosition entityPosition = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());

				switch (entityType)
				{
					case AirfieldSpotEntityType.HelicopterLandingArea:
						return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(entityPosition, reader.ReadString());

					case AirfieldSpotEntityType.Business:
						// A business type byte, then its text string, in the order the saver
						// writes them.
						return new AirfieldBusiness(entityPosition, (AirfieldBusinessType) reader.ReadByte(), reader.ReadString());

					case AirfieldSpotEntityType.Windsock:
						return new AirfieldWindsock(entityPosition);

					case AirfieldSpotEntityType.YellowC:
					case AirfieldSpotEntityType.Beacon:
					case AirfieldSpotEntityType.FuelPump:
						return new AirfieldSpotEntity(entityPosition, entityType);

					// Reserved spot types carry either no payload or the fields read in their own
					// case. Those fields are consumed and the record is dropped, so the next
					// record starts at the right byte.
					case AirfieldSpotEntityType.Reserved1:
					case AirfieldSpotEntityType.Reserved2:
					case AirfieldSpotEntityType.Reserved3:
					case AirfieldSpotEntityType.Reserved4:
					case AirfieldSpotEntityType.Reserved5:
						return null;

					case AirfieldSpotEntityType.ReservedByte1:
					case AirfieldSpotEntityType.ReservedByte2:
					case AirfieldSpotEntityType.ReservedByte3:
						reader.ReadByte();
						return null;

					case AirfieldSpotEntityType.ReservedString1:
					case AirfieldSpotEntityType.ReservedString2:
					case AirfieldSpotEntityType.ReservedString3:
						reader.ReadString();
						return null;

					case AirfieldSpotEntityType.ReservedByteString1:
					case AirfieldSpotEntityType.ReservedByteString2:
					case AirfieldSpotEntityType.ReservedByteString3:
						reader.ReadByte();
						reader.ReadString();
						return null;

					// The reserved obstacle record carries one byte and one float, both consumed
					// and dropped.
					case AirfieldSpotEntityType.ReservedObstacle:
						reader.ReadByte();
						reader.ReadSingle();
						return null;

					case AirfieldSpotEntityType.ReservedEmpty1:
					case AirfieldSpotEntityType.ReservedEmpty2:
					case AirfieldSpotEntityType.ReservedEmpty3:
						return null;

					default:
						// An unknown spot type leaves the payload size unknown, so the rest of the
						// block is abandoned.
						cancelLoading = true;
						return null;
				}
			} 

			if (geometryType >= 1 && geometryType <= 4)
			{

				// Area.
				TwoDimensionalGeometry geometry = null;
				
				switch (geometryType)
				{
					case 1:
					case 2:
						// The point count is an Int16, so a shape holds at most 32767 points; each
						// point is two floats, longitude then latitude.
						EarthPosition[] points = new EarthPosition[reader.ReadInt16()];
						for (int pointIndex = 0; pointIndex < points.Length; pointIndex++)
						{
							points[pointIndex] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						}

						// Types 1 and 2 share the same point layout and differ only in the
						// geometry class built from it.
						if (geometryType == 1)
						{
							geometry = new PolygonGeometry(points, GeometryLabelHint.None);
						}
						else
						{
							geometry = new PolylineGeometry(points);
						}
						break;

					case 3:
						// Layout: point count as Int16, start-index count as one byte (at most
						// 255), all points, then each start index as Int16, matching the saver's
						// write order.
						EarthPosition[] points2 = new EarthPosition[reader.ReadInt16()];
						int[] startIndices = new int[reader.ReadByte()];

						for (int pointIndex = 0; pointIndex < points2.Length; pointIndex++)
						{
							points2[pointIndex] = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						}

						for (int indexIndex = 0; indexIndex < startIndices.Length; indexIndex++)
						{
							startIndices[indexIndex] = reader.ReadInt16();
						}

						// The first point is also passed as a separate argument, so an empty point
						// list throws here; DelayLoadMappedEntities catches that exception and
						// keeps the entities already read.
						geometry = new  HolyPolygonGeometry(points2, points2[0], startIndices);
						break;
					case 4:
						// A circle is stored as a centre (longitude, latitude) followed by a
						// radius, all three as floats.
						EarthPosition centre = new EarthPosition(reader.ReadSingle(), reader.ReadSingle());
						float radius = reader.ReadSingle();
						geometry = new CircleGeometry(centre, radius);
						break;
				}

				// After the geometry comes a detail type byte and then that type's own fields, in
				// the order the saver writes them.
				switch ((AirfieldDetail2DType)reader.ReadByte())
				{
					case AirfieldDetail2DType.Surface:
						return new AirfieldSurfaceDetail(geometry, (AirfieldSurfaceType)reader.ReadByte());
					case AirfieldDetail2DType.MainPerimeter:
						return AirfieldDetail2D.CreateMainPerimeter(geometry);
					case AirfieldDetail2DType.Building:
						return new AirfieldBuilding(geometry);
					case AirfieldDetail2DType.SignalSquare:
						return AirfieldDetail2D.CreateSignalSquare(geometry);
					case AirfieldDetail2DType.BorderedSurface:
						return new AirfieldBorderedSurface(geometry, (AirfieldSurfaceType)reader.ReadByte(), (AirfieldSurfaceBorderType)reader.ReadByte());
					case AirfieldDetail2DType.BorderLine:
						return new AirfieldBorderLine((PolylineGeometry)geometry, (AirfieldSurfaceBorderType)reader.ReadByte());
					case AirfieldDetail2DType.LineLabel:
						// A label type byte, then the label text.
						return new AirfieldLineLabel((PolylineGeometry)geometry, (LineLabelType)reader.ReadByte(), reader.ReadString());
					case AirfieldDetail2DType.Hold:
						// This byte is the hold type packed together with the label flip by
						// AirfieldHold.FormatTypeFlip on save.
						return new AirfieldHold((PolylineGeometry)geometry, reader.ReadByte(), reader.ReadString());
					case AirfieldDetail2DType.TaxiwayCentreline:
						return new AirfieldTaxiwayCentreline((PolylineGeometry)geometry, reader.ReadString());
					case AirfieldDetail2DType.NoiseSensitiveArea:
						return new AirfieldNoiseSensitiveArea(geometry);
					// Reserved detail types have their payload consumed and are dropped without
					// cancelling the rest of the block.
					case AirfieldDetail2DType.ReservedString1:
					case AirfieldDetail2DType.ReservedString2:
					case AirfieldDetail2DType.ReservedString3: 
						reader.ReadString();
						return null;
					case AirfieldDetail2DType.ReservedByte1:
					case AirfieldDetail2DType.ReservedByte2:
					case AirfieldDetail2DType.ReservedByte3:
						reader.ReadByte();
						return null;
					case AirfieldDetail2DType.ReservedByteString1:
					case AirfieldDetail2DType.ReservedByteString2:
					case AirfieldDetail2DType.ReservedByteString3:
						reader.ReadByte();
						reader.ReadString();
						return null;
					case AirfieldDetail2DType.ReservedEmpty1:
					case AirfieldDetail2DType.ReservedEmpty2:
					case AirfieldDetail2DType.ReservedEmpty3:
						return null;
					case AirfieldDetail2DType.TrafficGuidance:
						// A traffic guidance record holds a runway names string, a guidance type
						// byte, a level count byte, the levels, and finally a reserved Int32.
						string runways = reader.ReadString();
						AirfieldTrafficGuidanceType guidanceType = (AirfieldTrafficGuidanceType) reader.ReadByte();
						AirfieldTrafficGuidanceLevel[] guidanceLevels = new AirfieldTrafficGuidanceLevel[reader.ReadByte()];
						for (int index = 0; index < guidanceLevels.Length; index++)
						{
							AirfieldTrafficGuidanceTrafficType traffic = (AirfieldTrafficGuidanceTrafficType)reader.ReadByte();
							VerticalPosition level = VerticalPosition.FromShort(reader.ReadUInt16());

							// This code is transitional.
							string qualifier = null;
							// A traffic byte of 128 or more signals that a qualifier string
							// follows. Subtracting 128 gives the real type, so 131 means type 3
							// with a qualifier.
							if ((byte)traffic >= 128)
							{
								traffic = (AirfieldTrafficGuidanceTrafficType)(byte)((byte)traffic - 128);
								qualifier = reader.ReadString();
							}

							guidanceLevels[index] = new AirfieldTrafficGuidanceLevel(traffic, level, qualifier);
						}

						// Reserved:
						reader.ReadInt32();
						
						return new AirfieldTrafficGuidance((PolylineGeometry)geometry, runways, guidanceType, guidanceLevels, false);
					default:
						// An unknown detail type leaves the payload size unknown, so loading stops
						// at this record.
						cancelLoading = true;
						return null;
				}
			}

			// Geometry types above 4 cannot be sized, so the rest of the block is abandoned.
			cancelLoading = true;
			return null;

		}

		/// <summary>
		/// Writes all of one airfield's entities as a single block into entitiesWriter: an Int32
		/// byte length followed by the records that DelayLoadMappedEntities reads back.
		/// </summary>
		private static void SerializeMappedEntitiesToBinary(BinaryWriter entitiesWriter, IList<Entity> originalEntities)
		{
			// Sorting a copy orders the records by map layer without reordering the airfield's own
			// list; the delay loader returns entities in this sorted order.
			List<Entity> entities = new List<Entity>(originalEntities);
			entities.Sort(delegate(Entity s1, Entity s2) { return s1.MapLayer.CompareTo(s2.MapLayer); });

			// Records go to a scratch stream first so the block's length is known before the block
			// itself is written.
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				foreach (Entity mappedEntity in entities)
				{
					// An entity that is neither a spot entity nor a 2D detail writes no bytes at
					// all.
					AirfieldSpotEntity spotEntity = mappedEntity as AirfieldSpotEntity;
					if (spotEntity != null)
					{
						writer.Write((byte)0);
						writer.Write((byte)spotEntity.Type);
						writer.Write((float)spotEntity.Position.LongitudeInDegrees);
						writer.Write((float)spotEntity.Position.LatitudeInDegrees);

						// Optional fields follow the position in the order the loader reads them:
						// the business type byte first, then the text.
						AirfieldBusiness businessEntity = spotEntity as AirfieldBusiness;
						if (businessEntity != null)
						{
							writer.Write((byte)businessEntity.BusinessType);
						}

						IAirfieldDetailText textEntity = spotEntity as IAirfieldDetailText;
						if (textEntity != null)
						{
							writer.Write(textEntity.Text);
						}
					}

					AirfieldDetail2D detailEntity = mappedEntity as AirfieldDetail2D;
					if (detailEntity != null)
					{
						PolygonGeometry polygon = detailEntity.Geometry as PolygonGeometry;
						PolylineGeometry polyline = detailEntity.Geometry as PolylineGeometry;
						HolyPolygonGeometry holyPolygon = detailEntity.Geometry as HolyPolygonGeometry;
						CircleGeometry circle = detailEntity.Geometry as CircleGeometry;
						
						if (polygon != null)
						{
							writer.Write((byte)1);
							// Point counts are written as Int16 and coordinates as floats, the
							// widths the loader reads back.
							writer.Write((short)polygon.Points.Length);
							for (int index = 0; index < polygon.Points.Length; index++)
							{
								writer.Write((float)polygon.Points[index].LongitudeInDegrees);
								writer.Write((float)polygon.Points[index].LatitudeInDegrees);
							}
						}
						else if (polyline != null)
						{
							writer.Write((byte)2);
							writer.Write((short)polyline.Points.Length);
							for (int index = 0; index < polyline.Points.Length; index++)
							{
								writer.Write((float)polyline.Points[index].LongitudeInDegrees);
								writer.Write((float)polyline.Points[index].LatitudeInDegrees);
							}
						}
						else if (holyPolygon != null)
						{
							writer.Write((byte)3);
							writer.Write((short)holyPolygon.Points.Length);
							// The start-index count is a byte, and all points are written before
							// the indices, matching the loader's read order.
							writer.Write((byte)holyPolygon.StartIndices.Length);
							for (int index = 0; index < holyPolygon.Points.Length; index++)
							{
								writer.Write((float)holyPolygon.Points[index].LongitudeInDegrees);
								writer.Write((float)holyPolygon.Points[index].LatitudeInDegrees);
							}
							for (int index = 0; index < holyPolygon.StartIndices.Length; index++)
							{
								writer.Write((short)holyPolygon.StartIndices[index]);
							}
						}
						else if (circle != null)
						{
							writer.Write((byte)4);
							writer.Write((float)circle.Centre.LongitudeInDegrees);
							writer.Write((float)circle.Centre.LatitudeInDegrees);
							writer.Write((float)circle.Radius);
						}

						// The detail type byte follows the geometry, and the loader uses it to
						// decide which extra fields to read next.
						writer.Write((byte)detailEntity.Type);
						
						// Extra fields are written in a fixed order: hold byte, label type,
						// guidance data, surface, border, then text. The loader reads each type's
						// fields in this order, so this sequence must not change.
						AirfieldHold hold = detailEntity as AirfieldHold;
						if (hold != null)
						{
							// We pack the hold type together with the label flip.
							writer.Write(AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel));
						}

						AirfieldLineLabel lineLabel = detailEntity as AirfieldLineLabel;
						if (lineLabel != null)
						{
							writer.Write((byte)lineLabel.LabelType);
						}

						AirfieldTrafficGuidance guidance = detailEntity as AirfieldTrafficGuidance;
						if (guidance != null)
						{
							// Runway names.
							writer.Write(guidance.GetStringsForSerialization());

							// Traffic guidance type.
							writer.Write((byte)guidance.GuidanceType);

							// Number of traffic levels.
							writer.Write((byte)guidance.TrafficLevels.Length);

							// Each level is a traffic byte, plus 128 when a qualifier follows,
							// then the level as a 16-bit value from ToShort, then the qualifier
							// string if there is one. Type 3 with a qualifier is written as 131.
							foreach (AirfieldTrafficGuidanceLevel guidanceLevel in guidance.TrafficLevels)
							{
								// Transitional qualifer indicator.
								writer.Write((byte)(guidanceLevel.Qualifier != null 
									? (AirfieldTrafficGuidanceTrafficType)(byte)((byte)guidanceLevel.Traffic + 128)
									: guidanceLevel.Traffic));

								// Level.
								writer.Write(guidanceLevel.Level.ToShort());

								// Transitional qualifier.
								if (guidanceLevel.Qualifier != null)
								{
									writer.Write(guidanceLevel.Qualifier);
								}
							}

							// Spare.
							writer.Write(0);
						}

						IAirfieldDetailSurface surface = detailEntity as IAirfieldDetailSurface;
						if (surface != null)
						{
							writer.Write((byte)surface.Surface);
						}

						IAirfieldDetailBorder border = detailEntity as IAirfieldDetailBorder;
						if (border != null)
						{
							writer.Write((byte)border.Border);
						}

						IAirfieldDetailText text = detailEntity as IAirfieldDetailText;
						if (text != null)
						{
							writer.Write(text.Text);
						}
					}
				}

				// Add block to main file.
				byte[] data = stream.ToArray();
				// Writes the Int32 length prefix before the data so the reader knows where this
				// airfield's block ends.
				entitiesWriter.Write(data.Length);
				entitiesWriter.Write(data);
			}
		}
		
		/// <summary>
		/// The fuel type is narrowed to byte and then widened to Int32, the width the loader reads
		/// back.
		/// </summary>
		private static void SerializeFuelToBinary(BinaryWriter writer, AirfieldFuel fuel)
		{
			writer.Write((int)(byte)fuel.Type);
			writer.Write(fuel.Comments);
		}

		private static void SerializeFrequencyToBinary(BinaryWriter writer, RadioStation frequency)
		{
			writer.Write(frequency.Designation);
			writer.Write(frequency.Callsign);
			// The frequency is stored in thousandths, rounded to a whole number, so 118.525
			// becomes 118525; any digits past the third decimal are lost.
			writer.Write((int)Math.Round(frequency.Frequency * 1000)); 
			writer.Write(frequency.Radius);
			writer.Write(frequency.Qualifier);
		}

		private static void SerializeRunwayToBinary(BinaryWriter writer, Runway runway)
		{
			writer.Write(runway.Length);
			writer.Write(runway.Width);
			writer.Write(runway.Active);
			writer.Write(runway.Notes);
			writer.Write((int)runway.SurfaceType);

			SerializeRunwayEndToBinary(writer, runway.BaseEnd);
			// The far end is always marked present, so files written here never reach the loader's
			// placeholder branch.
			writer.Write(true);
			SerializeRunwayEndToBinary(writer, runway.FarEnd);
		}

		private static void SerializeRunwayEndToBinary(BinaryWriter writer, RunwayEnd re)
		{
			writer.Write(re.Identifier);
			writer.Write((double)re.ThresholdPosition.LongitudeInDegrees);
			writer.Write((double)re.ThresholdPosition.LatitudeInDegrees);
			writer.Write(re.ThresholdElevation);
			// The true bearing fills the float slot that the binary loader reads and discards.
			writer.Write(re.TrueBearing);
			// The runway's accuracy is repeated on every end record, and the loader keeps the
			// value from the last end it reads.
			writer.Write((byte)re.Runway.Accuracy);
			writer.Write(re.ThresholdDisplacement);
			// Thirteen zero bytes complete the end record; the loader skips them.
			writer.Write(new byte[13]); // Unused.
		}
		#endregion

		#region XML.

		/// <summary>
		/// Saves the airfield information to an XML file.
		/// </summary>		
		public static void SaveAirfieldsToXml(Stream stream, IEnumerable<Aerodrome> airfields)
		{
			// Disposing the XmlTextWriter closes it, and closing an XmlTextWriter also closes the
			// underlying stream passed in here.
			using (XmlTextWriter writer = new XmlTextWriter(stream, UTF8Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				// LoadAirfieldsFromXml only reads documents whose root element has this name.
				writer.WriteStartElement("AirfieldsList");

				foreach (Aerodrome airfield in airfields)
				{
					SerializeAirfield(writer, airfield);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		/// <summary>
		/// Writes one Airfield element: scalar fields as attributes, then Runways, Frequencies,
		/// Fuel and MappedEntities child elements. The loader treats each of those child elements
		/// as optional.
		/// </summary>
		private static void SerializeAirfield(XmlWriter writer, Aerodrome airfield)
		{
			writer.WriteStartElement("Airfield");

			// DeserializeAirfield never reads this attribute; it takes the identifier from Name.
			writer.WriteAttributeString("UniqueIdentifier", String.Empty); // Unused.
			writer.WriteAttributeString("Name", airfield.Name);
			writer.WriteAttributeString("Position", airfield.Position.ToPlainString());
			writer.WriteAttributeString("IcaoIdentifier", airfield.IcaoEntity != null ? airfield.IcaoEntity.Identifier : String.Empty);
			writer.WriteAttributeString("LocalIdentifier", airfield.LocalIdentifier);
			writer.WriteAttributeString("Elevation", airfield.Elevation.ConvertToString());
			writer.WriteAttributeString("TrafficType", FormatTrafficType(airfield.TrafficType));			
			writer.WriteAttributeString("UsageType", FormatUsageType(airfield.UsageType));
			writer.WriteAttributeString("Circuits", airfield.Circuits);
			writer.WriteAttributeString("Operator", airfield.Operator);
			writer.WriteAttributeString("PPRContact", airfield.Telephone);
			// Availability is written as its integer value; the loader parses it back with
			// Int32.Parse.
			writer.WriteAttributeString("Availability", ((int)airfield.Availability).ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("URL", airfield.Url);
			writer.WriteAttributeString("Email", airfield.Email);
			writer.WriteAttributeString("OpeningHours", airfield.OpeningHours);
			writer.WriteAttributeString("LandingFee", airfield.LandingFee);
			writer.WriteAttributeString("Remarks", airfield.Remarks);
			writer.WriteAttributeString("Caution", airfield.Caution);
			// Fourteen digits in invariant culture; DeserializeAirfield parses the same pattern
			// and marks the result as UTC.
			writer.WriteAttributeString("LastUpdated", airfield.LastUpdated.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
			
			writer.WriteStartElement("Runways");
			foreach (Runway runway in airfield.Runways)
			{
				SerializeRunway(writer, airfield, runway);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("Frequencies");
			foreach (RadioStation frequency in airfield.Frequencies)
			{
				SerializeFrequency(writer, airfield, frequency);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("Fuel");
			foreach (AirfieldFuel fuel in airfield.Fuel)
			{
				SerializeAirfieldFuel(writer, airfield, fuel);
			}
			writer.WriteEndElement();

			writer.WriteStartElement("MappedEntities");
			foreach (Entity entity in airfield.MappedEntities)
			{
				SerializeMappedEntity(writer, airfield, entity);
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes a spot entity as an AirfieldSpotEntity element and a 2D detail as an
		/// AirfieldDetail2D element with a geometry child; any other entity writes nothing.
		/// Geometry text is a space-separated list of "latitude,longitude" pairs.
		/// </summary>
		private static void SerializeMappedEntity(XmlWriter writer, Aerodrome airfield, Entity entity)
		{
			// Eight decimal places, written with the invariant culture, so the output does not
			// depend on the machine's number format.
			const string coordinateFormat = "f8";

			AirfieldSpotEntity spotEntity = entity as AirfieldSpotEntity;
			if (spotEntity != null)
			{
				writer.WriteStartElement("AirfieldSpotEntity");

				writer.WriteAttributeString("Type", ((int)spotEntity.Type).ToString(CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Position", spotEntity.Position.ToPlainString());

				AirfieldBusiness businessEntity = spotEntity as AirfieldBusiness;
				if (businessEntity != null)
				{
					writer.WriteAttributeString("BusinessType", ((byte)businessEntity.BusinessType).ToString(CultureInfo.InvariantCulture));
				}

				IAirfieldDetailText textEntity = spotEntity as IAirfieldDetailText;
				if (textEntity != null)
				{
					writer.WriteAttributeString("Text", textEntity.Text);
				}

				writer.WriteEndElement();
			}

			AirfieldDetail2D detailEntity = entity as AirfieldDetail2D;
			if (detailEntity != null)
			{
				writer.WriteStartElement("AirfieldDetail2D");

				AirfieldTrafficGuidance guidance = detailEntity as AirfieldTrafficGuidance;
				if (guidance != null)
				{
					writer.WriteAttributeString("Runways", guidance.GetStringsForSerialization());
					writer.WriteAttributeString("GuidanceType", ((byte)guidance.GuidanceType).ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("TrafficLevels", FormatTrafficLevels(guidance.TrafficLevels));
				}

				AirfieldHold hold = detailEntity as AirfieldHold;
				if (hold != null)
				{
					writer.WriteAttributeString("HoldType", AirfieldHold.FormatTypeFlip(hold.HoldType, hold.FlipLabel).ToString(CultureInfo.InvariantCulture));
				}

				AirfieldLineLabel lineLabel = detailEntity as AirfieldLineLabel;
				if (lineLabel != null)
				{
					writer.WriteAttributeString("LabelType", ((byte)lineLabel.LabelType).ToString(CultureInfo.InvariantCulture));
				}

				IAirfieldDetailSurface surface = detailEntity as IAirfieldDetailSurface;
				IAirfieldDetailBorder border = detailEntity as IAirfieldDetailBorder;
				IAirfieldDetailText text = detailEntity as IAirfieldDetailText;

				// The detail type is written for every detail; the loader uses it to pick the
				// entity class and decide which attributes to read.
				writer.WriteAttributeString("Type", ((byte)detailEntity.Type).ToString(CultureInfo.InvariantCulture));
				
				if (surface != null)
				{
					writer.WriteAttributeString("Surface", ((byte)surface.Surface).ToString(CultureInfo.InvariantCulture));
				}
				if (border != null)
				{
					writer.WriteAttributeString("Border", ((byte)border.Border).ToString(CultureInfo.InvariantCulture));
				}
				if (text != null)
				{
					writer.WriteAttributeString("Text", text.Text);
				}

				PolygonGeometry polygon = detailEntity.Geometry as PolygonGeometry;
				PolylineGeometry polyline = detailEntity.Geometry as PolylineGeometry;
				HolyPolygonGeometry holyPolygon = detailEntity.Geometry as HolyPolygonGeometry;
				CircleGeometry circle = detailEntity.Geometry as CircleGeometry;

				if (polygon != null)
				{
					writer.WriteStartElement("Polygon");
					string[] points = new string[polygon.Points.Length];
					for (int index = 0; index < points.Length; index++)
					{
						points[index] = polygon.Points[index].LatitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture)
							+ "," + polygon.Points[index].LongitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture);
					}
					// Pairs are joined with spaces, so two points give "51.00000000,-1.00000000
					// 51.10000000,-1.10000000".
					writer.WriteValue(String.Join(" ", points));
					writer.WriteEndElement();
				}
				else if (polyline != null)
				{
					writer.WriteStartElement("Polyline");
					string[] points = new string[polyline.Points.Length];
					for (int index = 0; index < points.Length; index++)
					{
						points[index] = polyline.Points[index].LatitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture)
							+ "," + polyline.Points[index].LongitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture);
					}
					writer.WriteValue(String.Join(" ", points));
					writer.WriteEndElement();
				}
				else if (holyPolygon != null)
				{
					writer.WriteStartElement("HolyPolygon");
					string[] startIndices = new string[holyPolygon.StartIndices.Length];
					for (int index = 0; index < startIndices.Length; index++)
					{
						startIndices[index] = holyPolygon.StartIndices[index].ToString(CultureInfo.InvariantCulture);
					}
					// The StartIndices attribute is written before WriteValue, since an XmlWriter
					// cannot add attributes once element content has begun.
					writer.WriteAttributeString("StartIndices", String.Join(",", startIndices));
					string[] points = new string[holyPolygon.Points.Length];
					for (int index = 0; index < points.Length; index++)
					{
						points[index] = holyPolygon.Points[index].LatitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture)
							+ "," + holyPolygon.Points[index].LongitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture);
					}
					writer.WriteValue(String.Join(" ", points));
					writer.WriteEndElement();
				}
				else if (circle != null)
				{
					writer.WriteStartElement("Circle");
					// The centre is written as latitude then longitude, comma-separated; the
					// loader splits it at the first comma.
					writer.WriteAttributeString("Centre", circle.Centre.LatitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture)
						+ "," + circle.Centre.LongitudeInDegrees.ToString(coordinateFormat, CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Radius", circle.Radius.ToString(coordinateFormat, CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				else
				{
					// Any other geometry type throws after the AirfieldDetail2D element has been
					// opened, leaving the document unfinished.
					throw new NotSupportedException();
				}

				writer.WriteEndElement();
			}
		}
						
		private static void SerializeAirfieldFuel(XmlWriter writer, Aerodrome airfield, AirfieldFuel fuel)
		{
			writer.WriteStartElement("Fuel");

			writer.WriteAttributeString("Type", FormatFuelType(fuel.Type));
			writer.WriteAttributeString("Comments", fuel.Comments);

			writer.WriteEndElement();
		}

		private static void SerializeFrequency(XmlWriter writer, Aerodrome airfield, RadioStation frequency)
		{
			writer.WriteStartElement("Frequency");

			writer.WriteAttributeString("Designation", frequency.Designation);
			writer.WriteAttributeString("Callsign", frequency.Callsign);
			// Invariant culture keeps the decimal separator a dot, matching what the loader
			// parses.
			writer.WriteAttributeString("Frequency", frequency.Frequency.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Radius", frequency.Radius.ConvertToString());
			writer.WriteAttributeString("Qualifier", frequency.Qualifier);
			
			writer.WriteEndElement();
		}

		private static void SerializeRunway(XmlWriter writer, Aerodrome airfield, Runway runway)
		{
			writer.WriteStartElement("Runway");

			writer.WriteAttributeString("Length", runway.Length.ConvertToString());
			writer.WriteAttributeString("Width", runway.Width.ConvertToString());
			// The loader treats only the exact string "1" as true.
			writer.WriteAttributeString("Active", runway.Active ? "1" : "0");
			writer.WriteAttributeString("Notes", runway.Notes);
			writer.WriteAttributeString("Surface", FormatSurfaceType(runway.SurfaceType));
			// Accuracy is written on the Runway element, which is where DeserializeRunway reads
			// it.
			writer.WriteAttributeString("Accuracy", ((byte)runway.Accuracy).ToString(CultureInfo.InvariantCulture));
		
			SerializeRunwayEnd(writer, airfield, runway, runway.BaseEnd, "BaseEnd");
			SerializeRunwayEnd(writer, airfield, runway, runway.FarEnd, "FarEnd");

			writer.WriteEndElement();
		}

		private static void SerializeRunwayEnd(XmlWriter writer, Aerodrome airfield, Runway runway, RunwayEnd runwayEnd, string elementName)
		{
			writer.WriteStartElement(elementName);

			writer.WriteAttributeString("Identifier", runwayEnd.Identifier);
			writer.WriteAttributeString("ThresholdPosition", runwayEnd.ThresholdPosition.ToPlainString());
			writer.WriteAttributeString("ThresholdElevation", runwayEnd.ThresholdElevation.ConvertToString());
			writer.WriteAttributeString("TrueBearing", runwayEnd.TrueBearing.ConvertToString());
			// Threshold displacement is written in metres with one decimal place.
			writer.WriteAttributeString("ThresholdDisplacement", runwayEnd.ThresholdDisplacementMetres.ToString("f1", CultureInfo.InvariantCulture));

			writer.WriteEndElement();
		}


		/// <summary>
		/// Loads the airfield information from an XML file.
		/// </summary>
		public static EntityPackage<Aerodrome> LoadAirfieldsFromXml(Stream stream)
		{
			List<Aerodrome> airfields = new List<Aerodrome>();

			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the document are not
			// fetched.
			document.XmlResolver = null;
			document.Load(stream);

			// Any other root element yields an empty package rather than an error.
			if (document.DocumentElement.Name == "AirfieldsList")
			{
				foreach (XmlNode node in document.DocumentElement)
				{
					// Children other than Airfield elements, such as comments or whitespace nodes,
					// are skipped.
					if (node.Name == "Airfield")
					{
						Aerodrome airfield = DeserializeAirfield(node);
						airfields.Add(airfield);
					}
				}
			}
			return new EntityPackage<Aerodrome>(airfields.ToArray());
		}

		/// <summary>
		/// Every scalar attribute read here is required: a missing one makes the Attributes indexer
		/// return null, and the following .Value throws NullReferenceException. The child
		/// collections are optional.
		/// </summary>
		private static Aerodrome DeserializeAirfield(XmlNode node)
		{
			// The Name attribute becomes the Aerodrome's first constructor argument.
			string uniqueIdentifier = node.Attributes["Name"].Value;
			EarthPosition position = EarthPosition.Parse(node.Attributes["Position"].Value);
			IcaoEntity icaoEntity = node.Attributes["IcaoIdentifier"].Value.Length == 0 ? null : IcaoEntity.GetIcaoEntity(node.Attributes["IcaoIdentifier"].Value);
			string localIdentifier = node.Attributes["LocalIdentifier"].Value;
			float elevation = SerializationUtilities.ParseFloat(node.Attributes["Elevation"].Value);
			AirfieldPrimaryTrafficType trafficType = ParseTrafficType(node.Attributes["TrafficType"].Value);
			AirfieldOwnership usageType = ParseUsageType(node.Attributes["UsageType"].Value);
			string circuits = node.Attributes["Circuits"].Value;
			string airfieldOperator = node.Attributes["Operator"].Value;
			string telephone = node.Attributes["PPRContact"].Value;
			AirfieldAvailability availability = (AirfieldAvailability)Int32.Parse(node.Attributes["Availability"].Value, CultureInfo.InvariantCulture);
			string url = node.Attributes["URL"].Value;
			string email = node.Attributes["Email"].Value;
			string hoursOfOperation = node.Attributes["OpeningHours"].Value;
			string landingFee = node.Attributes["LandingFee"].Value;
			string remarks = node.Attributes["Remarks"].Value;
			string caution = node.Attributes["Caution"].Value;
			DateTime lastUpdated = DateTime.ParseExact(node.Attributes["LastUpdated"].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			// The parsed time has no kind of its own, so it is stamped as UTC.
			lastUpdated = DateTime.SpecifyKind(lastUpdated, DateTimeKind.Utc);

			Aerodrome airfield = new Aerodrome(uniqueIdentifier, position, icaoEntity, localIdentifier)
			{
				Availability = availability,
				Caution = caution,
				Circuits = circuits,
				Elevation = elevation,
				Email = email,
				LandingFee = landingFee,
				Operator = airfieldOperator,
				OpeningHours = hoursOfOperation,
				Telephone = telephone,
				Remarks = remarks,
				TrafficType = trafficType,
				Url = url,
				UsageType = usageType,
				LastUpdated = lastUpdated,
			};

			// The element indexer returns the first child element with that name, or null when
			// there is none.
			XmlNode runwaysNode = node["Runways"];
			if (runwaysNode != null)
			{
				foreach (XmlNode runwayNode in runwaysNode)
				{
					if (runwayNode.Name == "Runway")
					{
						Runway runway = DeserializeRunway(runwayNode, airfield);
						runway.Airfield = airfield;
						airfield.Runways.Add(runway);
					}
				}
			}

			XmlNode frequenciesNode = node["Frequencies"];
			if (frequenciesNode != null)
			{
				foreach (XmlNode frequencyNode in frequenciesNode)
				{
					if (frequencyNode.Name == "Frequency")
					{
						RadioStation frequency = DeserializeFrequency(frequencyNode, airfield);
						airfield.Frequencies.Add(frequency);
					}
				}
			}

			XmlNode fuelNode = node["Fuel"];
			if (fuelNode != null)
			{
				foreach (XmlNode fuelsNode in fuelNode)
				{
					if (fuelsNode.Name == "Fuel")
					{
						AirfieldFuel fuel = DeserializeAirfieldFuel(fuelsNode, airfield);
						airfield.Fuel.Add(fuel);
					}
				}
			}

			XmlNode mappedEntitiesNode = node["MappedEntities"];
			if (mappedEntitiesNode != null)
			{
				foreach (XmlNode mappedEntityNode in mappedEntitiesNode)
				{
					// Elements that are not recognised entity types come back as null and are left
					// out.
					Entity mappedEntity = DeserializeMappedEntity(mappedEntityNode, airfield);
					if (mappedEntity != null)
					{
						airfield.MappedEntities.Add(mappedEntity);
					}
				}
			}

			// XML stores no clipping region, so it is recomputed once all content has been loaded.
			airfield.UpdateClippingRegion();
			return airfield;
		}

		private static Entity DeserializeMappedEntity(XmlNode node, Aerodrome airfield)
		{
			AirfieldSpotEntityType entityType;
			EarthPosition entityPosition;

			switch (node.Name)
			{
				case "AirfieldSpotEntity":
					
					// A Type2 attribute takes precedence over Type when both are present.
					entityType = node.Attributes["Type2"] != null 
						? (AirfieldSpotEntityType)Int32.Parse(node.Attributes["Type2"].Value, CultureInfo.InvariantCulture) 
						: (AirfieldSpotEntityType)Int32.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);

					// Values outside the enum throw instead of producing an entity, so the whole
					// load fails.
					if (!Enum.IsDefined(typeof(AirfieldSpotEntityType), entityType))
					{
						throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
					}

					entityPosition = EarthPosition.Parse(node.Attributes["Position"].Value);
					switch (entityType)
					{
						case AirfieldSpotEntityType.HelicopterLandingArea:
							return AirfieldNamedSpotEntity.CreateHelicopterLandingArea(entityPosition, node.Attributes["Text"].Value);
						case AirfieldSpotEntityType.Business:
							// The business type is parsed without a culture argument, unlike the
							// other integer attributes here.
							return new AirfieldBusiness(entityPosition,
								(AirfieldBusinessType)(byte)Int32.Parse(node.Attributes["BusinessType"].Value),
								node.Attributes["Text"].Value);
						case AirfieldSpotEntityType.Windsock:
							return new AirfieldWindsock(entityPosition);
						// Every other defined type becomes a plain spot entity, including reserved
						// values that the binary loader drops.
						default:								
							return new AirfieldSpotEntity(entityPosition, entityType);
					}
				
				case "AirfieldDetail2D":
					return DeserializeAirfieldDetail2D(node);
			}

			return null;
		}

		/// <summary>
		/// Builds a 2D detail in two steps: geometry from whichever geometry child element exists,
		/// then the Type attribute picks the entity class and the extra attributes to read.
		/// </summary>
		private static Entity DeserializeAirfieldDetail2D(XmlNode node)
		{
			AirfieldDetail2DType detailType = (AirfieldDetail2DType)(byte)Int32.Parse(node.Attributes["Type"].Value, CultureInfo.InvariantCulture);
			TwoDimensionalGeometry geometry = null;

			XmlNode polygon = node["Polygon"];
			XmlNode polyline = node["Polyline"];
			XmlNode holyPolygon = node["HolyPolygon"];
			XmlNode circle = node["Circle"];

			if (polygon != null || polyline != null || holyPolygon != null)
			{
				// When several geometry elements are present, HolyPolygon wins, then Polygon, then
				// Polyline. FirstChild is the text node holding the coordinate list.
				string points = holyPolygon != null ? holyPolygon.FirstChild.Value : (polygon != null ? polygon.FirstChild.Value : polyline.FirstChild.Value);
				// Splitting on both separators yields a flat token list: "51.5,-1.0 51.6,-1.1"
				// gives four tokens, which make two points.
				string[] latitudeLongitudePoints = points.Split(new char[] { ' ', ',' });

				// Integer division drops a trailing odd token, so a stray extra number is ignored.
				EarthPosition[] earthPoints = new EarthPosition[latitudeLongitudePoints.Length / 2];
				for (int index = 0; index < earthPoints.Length; index++)
				{        
					// Earth positions are encoded in the opposite order.
					earthPoints[index] = new EarthPosition(
						Double.Parse(latitudeLongitudePoints[index * 2 + 1], CultureInfo.InvariantCulture),
						Double.Parse(latitudeLongitudePoints[index * 2], CultureInfo.InvariantCulture));
				}

				if (polygon != null)
				{
					geometry = new PolygonGeometry(earthPoints, GeometryLabelHint.None);
				}
				else if (polyline != null)
				{
					geometry = new PolylineGeometry(earthPoints);
				}
				else if (holyPolygon != null)
				{
					// Start indices are a comma-separated list of integers, written by
					// SerializeMappedEntity.
					string[] stringIndices = holyPolygon.Attributes["StartIndices"].Value.Split(new char[] { ',' });
					int[] holyGeometryStartPoints = new int[stringIndices.Length];
					for (int indexIndex  = 0; indexIndex  < holyGeometryStartPoints .Length; indexIndex ++)
					{
						holyGeometryStartPoints[indexIndex] = Int32.Parse(stringIndices[indexIndex], CultureInfo.InvariantCulture);
					}
					geometry = new HolyPolygonGeometry(earthPoints, earthPoints[0], holyGeometryStartPoints);
				}
			}
			else if (circle != null)
			{
				string centre = circle.Attributes["Centre"].Value;
				// The centre text is "latitude,longitude": the part after the first comma is
				// passed first and the part before it second.
				EarthPosition centreLocation = new EarthPosition(
					Single.Parse(centre.Substring(centre.IndexOf(',') + 1), CultureInfo.InvariantCulture),
					Single.Parse(centre.Substring(0, centre.IndexOf(',')), CultureInfo.InvariantCulture));
				float radius = Single.Parse(circle.Attributes["Radius"].Value, CultureInfo.InvariantCulture);
				geometry = new CircleGeometry(centreLocation, radius);
			}

			// With no geometry child, geometry is still null here and is passed to the constructor
			// unchanged.
			switch (detailType)
			{
				case AirfieldDetail2DType.Surface:
					AirfieldSurfaceType surface = (AirfieldSurfaceType)(byte)Int32.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					return new AirfieldSurfaceDetail(geometry, surface);

				case AirfieldDetail2DType.MainPerimeter:
					return AirfieldDetail2D.CreateMainPerimeter(geometry);

				case AirfieldDetail2DType.Building:
					return new AirfieldBuilding(geometry);

				case AirfieldDetail2DType.SignalSquare:
					return AirfieldDetail2D.CreateSignalSquare(geometry);

				case AirfieldDetail2DType.BorderedSurface:
					surface = (AirfieldSurfaceType)(byte)Int32.Parse(node.Attributes["Surface"].Value, CultureInfo.InvariantCulture);
					AirfieldSurfaceBorderType border = (AirfieldSurfaceBorderType)(byte)Int32.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderedSurface(geometry, surface, border);

				case AirfieldDetail2DType.BorderLine:
					border = (AirfieldSurfaceBorderType)(byte)Int32.Parse(node.Attributes["Border"].Value, CultureInfo.InvariantCulture);
					return new AirfieldBorderLine((PolylineGeometry)geometry, border);

				case AirfieldDetail2DType.LineLabel:
					string text = node.Attributes["Text"].Value;
					// Files without a LabelType attribute default to Flow.
					LineLabelType labelType =  LineLabelType.Flow;
					if (node.Attributes["LabelType"] != null)
					{
						labelType = (LineLabelType)(byte)Int32.Parse(node.Attributes["LabelType"].Value, CultureInfo.InvariantCulture);
					}
					return new AirfieldLineLabel((PolylineGeometry)geometry, labelType, text);

				case AirfieldDetail2DType.Hold:
					text = node.Attributes["Text"].Value;
					return new AirfieldHold((PolylineGeometry)geometry, (byte)Int32.Parse(node.Attributes["HoldType"].Value, CultureInfo.InvariantCulture), text );

				case AirfieldDetail2DType.TaxiwayCentreline:
					text = node.Attributes["Text"].Value;
					return new AirfieldTaxiwayCentreline((PolylineGeometry)geometry, text);

				case AirfieldDetail2DType.NoiseSensitiveArea:
					return new AirfieldNoiseSensitiveArea(geometry);

				case AirfieldDetail2DType.TrafficGuidance:
					string runways = node.Attributes["Runways"].Value;
					AirfieldTrafficGuidanceType guidanceType = (AirfieldTrafficGuidanceType)(byte)Int32.Parse(node.Attributes["GuidanceType"].Value, CultureInfo.InvariantCulture);
					AirfieldTrafficGuidanceLevel[] levels = ParseTrafficLevels(node.Attributes["TrafficLevels"].Value);

					return new AirfieldTrafficGuidance((PolylineGeometry)geometry, runways, guidanceType, levels, true);

				default:
					// Any type not listed here, including the reserved ones, fails the whole load
					// instead of being skipped as in the binary path.
					throw new NotSupportedException("This file contains data from a newer version of PelroZo so it cannot be loaded.");
			}
		}

		/// <summary>
		/// Parses comma-separated entries of the form traffic/level or traffic/level/qualifier;
		/// traffic is an integer, and the level text is handed to VerticalPosition.Parse.
		/// </summary>
		private static AirfieldTrafficGuidanceLevel[] ParseTrafficLevels(string s)
		{
			string[] stringLevels = s.Split(new char[] { ',' });
			// Splitting an empty string yields a single empty entry, which means the guidance has
			// no levels.
			if (stringLevels.Length == 1 && stringLevels[0].Length == 0)
			{
				return new AirfieldTrafficGuidanceLevel[0];
			}

			AirfieldTrafficGuidanceLevel[] levels = new AirfieldTrafficGuidanceLevel[stringLevels.Length];
			for (int index = 0; index < levels.Length; index++)
			{
				// Each entry must contain a slash; otherwise IndexOf returns -1 and Substring
				// throws ArgumentOutOfRangeException.
				string indexString = stringLevels[index].Substring(0, stringLevels[index].IndexOf('/'));
				string levelString = stringLevels[index].Substring(stringLevels[index].IndexOf('/') + 1);
				string qualifier = null;
				// Only the slash after the level separates the qualifier, so a qualifier may
				// itself contain slashes: "2/L/a/b" gives traffic 2, level "L" and qualifier
				// "a/b".
				if (levelString.IndexOf('/') != -1)
				{
					qualifier = levelString.Substring(levelString.IndexOf('/') + 1);
					levelString = levelString.Substring(0, levelString.IndexOf('/'));
				}

				levels[index] = new AirfieldTrafficGuidanceLevel((AirfieldTrafficGuidanceTrafficType)(byte)Int32.Parse(indexString, CultureInfo.InvariantCulture), VerticalPosition.Parse(levelString), qualifier);
			}
			return levels;
		}

		private static AirfieldFuel DeserializeAirfieldFuel(XmlNode node, Aerodrome airfield)
		{
			// Unrecognised fuel codes fall back to AvGas100LL instead of failing.
			FuelType type = ParseFuelType(node.Attributes["Type"].Value);
			string comments = node.Attributes["Comments"].Value;
			return new AirfieldFuel(type, comments);
		}

		private static RadioStation DeserializeFrequency(XmlNode node, Aerodrome airfield)
		{
			string designation = node.Attributes["Designation"].Value;
			string callsign = node.Attributes["Callsign"].Value;
			decimal frequency = SerializationUtilities.ParseDecimal(node.Attributes["Frequency"].Value);
			float radius = SerializationUtilities.ParseFloat(node.Attributes["Radius"].Value);
			string qualifier = node.Attributes["Qualifier"].Value;
			return new RadioStation(designation, callsign, frequency, radius, qualifier);
		}

		private static Runway DeserializeRunway(XmlNode node, Aerodrome airfield)
		{
			float length = SerializationUtilities.ParseFloat(node.Attributes["Length"].Value);
			float width = SerializationUtilities.ParseFloat(node.Attributes["Width"].Value);
			// Only the exact string "1" counts as active.
			bool active = node.Attributes["Active"].Value == "1" ? true : false;
			string notes = node.Attributes["Notes"].Value;
			RunwaySurfaceType surfaceType = ParseSurfaceType(node.Attributes["Surface"].Value);
			// Accuracy is optional on the Runway element; without it, the runway stays Unknown.
			RunwayAccuracy accuracy = RunwayAccuracy.Unknown;
			if (node.Attributes["Accuracy"] != null)
			{
				accuracy = (RunwayAccuracy)(byte)Int32.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);
			}

			Runway runway = new Runway(length, width, surfaceType)
			{
				Active = active,
				Notes = notes,
				Accuracy = accuracy,
			};
			// BaseEnd is required: if it is missing, the null node makes DeserializeRunwayEnd
			// throw.
			runway.BaseEnd = DeserializeRunwayEnd(node["BaseEnd"], airfield, runway);
			XmlNode farEndNode = node["FarEnd"];
			// A missing FarEnd gets an empty-identifier placeholder, as in the binary loader.
			if (farEndNode != null)
			{
				runway.FarEnd = DeserializeRunwayEnd(farEndNode, airfield, runway);
			} 
			else
			{
				runway.FarEnd = new RunwayEnd(runway, String.Empty);
			}
			return runway;
		}

		private static RunwayEnd DeserializeRunwayEnd(XmlNode node, Aerodrome airfield, Runway runway)
		{
			string identifier = node.Attributes["Identifier"].Value;
			EarthPosition thresholdPosition = EarthPosition.Parse(node.Attributes["ThresholdPosition"].Value);
			float thresholdElevation = SerializationUtilities.ParseFloat(node.Attributes["ThresholdElevation"].Value);
			// An Accuracy attribute on the end element is optional and only overrides the runway's
			// value when it is known.
			RunwayAccuracy runwayAccuracy = RunwayAccuracy.Unknown;
			if (node.Attributes["Accuracy"] != null)
			{
				runwayAccuracy = (RunwayAccuracy)(byte)Int32.Parse(node.Attributes["Accuracy"].Value, CultureInfo.InvariantCulture);
			}

			float thresholdDisplacement = 0;
			if (node.Attributes["ThresholdDisplacement"] != null)
			{
				thresholdDisplacement = float.Parse(node.Attributes["ThresholdDisplacement"].Value, CultureInfo.InvariantCulture);
			}

			// Declared-distance attributes are not supported, and any one of them being present
			// aborts the load with NotSupportedException.
			float TORA = node.Attributes["TORA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["TORA"].Value) : Single.NaN;
			float TODA = node.Attributes["TODA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["TODA"].Value) : Single.NaN;
			float LDA = node.Attributes["LDA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["LDA"].Value) : Single.NaN;
			float ASDA = node.Attributes["ASDA"] != null ? SerializationUtilities.ParseFloat(node.Attributes["ASDA"].Value) : Single.NaN;

			if (!Single.IsNaN(TORA) || !Single.IsNaN(TODA) || !Single.IsNaN(LDA) || !Single.IsNaN(ASDA))
			{
				throw new NotSupportedException("Unexpected TORA/TODA/LDA/ASDA value for " + airfield.Name);
			}

			// Do not overwrite the value if already set by the file by some other route - 
			// e.g. too many runways specified.
			if (runwayAccuracy != RunwayAccuracy.Unknown)
			{
				runway.Accuracy = runwayAccuracy;
			}

			return new RunwayEnd(runway, identifier)
			{
				Identifier = identifier,
				ThresholdPosition = thresholdPosition,
				ThresholdElevation = thresholdElevation,
				ThresholdDisplacementMetres = thresholdDisplacement,
			};
		}
		#endregion

		/// <summary>
		/// Replaces the shared calculator used by every later ConvertRunwayIdentifierToAlignment
		/// call; passing null turns off declination correction.
		/// </summary>
		internal static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclination)
		{
			AerodromeLoader.magneticDeclination = magneticDeclination;
		}

		/// <summary>
		/// Produces the surface codes written to XML; ParseSurfaceType maps the same strings back.
		/// </summary>
		private static string FormatSurfaceType(RunwaySurfaceType surface)
		{
			switch (surface)
			{
				case RunwaySurfaceType.Water: return "WATER";
				case RunwaySurfaceType.Asphalt: return "ASPHALT";
				case RunwaySurfaceType.Concrete: return "CONCRETE";
				case RunwaySurfaceType.Grass: return "GRASS";
				case RunwaySurfaceType.Ice: return "ICE";
				case RunwaySurfaceType.Gravel: return "GRAVEL";
				case RunwaySurfaceType.Metal: return "METAL";
				case RunwaySurfaceType.Unknown: return "UNKNOWN";
				case RunwaySurfaceType.Sand: return "SAND";
				case RunwaySurfaceType.Snow: return "SNOW";
				case RunwaySurfaceType.Earth: return "EARTH";
				case RunwaySurfaceType.Mixed: return "MIXED";
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Turns a runway designator of two digits, optionally followed by one letter, into a
		/// bearing in degrees, corrected by the local declination when one is available. "27L"
		/// gives 270, or 267 with a declination of -3; any other form returns NaN.
		/// </summary>
		public static double ConvertRunwayIdentifierToAlignment(string baseEndIdentifier, EarthPosition nearbyPosition)
		{
			int directionInMagnetic;
			// "09" and "27" qualify here, while "9", "27LL" or "L27" fall through to NaN.
			if (baseEndIdentifier.Length == 2 && Char.IsNumber(baseEndIdentifier, 0) && Char.IsNumber(baseEndIdentifier, 1))
			{
				directionInMagnetic = Int32.Parse(baseEndIdentifier, CultureInfo.InvariantCulture) * 10;
			}
			else if (baseEndIdentifier.Length == 3 && Char.IsNumber(baseEndIdentifier, 0) && Char.IsNumber(baseEndIdentifier, 1) && Char.IsLetter(baseEndIdentifier, 2))
			{
				directionInMagnetic = Int32.Parse(baseEndIdentifier.Substring(0, 2), CultureInfo.InvariantCulture) * 10;
			}
			else 
			{
				return Double.NaN;
			}

			// Look up the actual magnetic declination.
			if (magneticDeclination != null && nearbyPosition != EarthPosition.Unknown)
			{
				MagneticDeclinationWarning warnings;
				// Uses the current UTC time and zero altitude; the warnings are ignored.
				float declinationInDegrees = magneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)nearbyPosition.LatitudeInDegrees, (float)nearbyPosition.LongitudeInDegrees, 0, out warnings);
				// A NaN declination falls through to the uncorrected bearing below.
				if (!Single.IsNaN(declinationInDegrees))
				{
					return directionInMagnetic + declinationInDegrees;
				}
			}

			// Without a calculator, a known position or a usable declination, the plain magnetic
			// bearing from the designator is returned.
			return directionInMagnetic;
		}

		/// <summary>
		/// Maps the XML surface codes back to enum values; an unknown code fails the load.
		/// </summary>
		private static RunwaySurfaceType ParseSurfaceType(string surface)
		{
			switch (surface)
			{
				case "WATER": return RunwaySurfaceType.Water;
				case "ASPHALT": return RunwaySurfaceType.Asphalt;
				case "CONCRETE": return RunwaySurfaceType.Concrete;
				case "GRASS": return RunwaySurfaceType.Grass;
				case "ICE": return RunwaySurfaceType.Ice;
				case "GRAVEL": return RunwaySurfaceType.Gravel;
				case "METAL": return RunwaySurfaceType.Metal;
				case "UNKNOWN": return RunwaySurfaceType.Unknown;
				case "SAND": return RunwaySurfaceType.Sand;
				case "SNOW": return RunwaySurfaceType.Snow;
				case "EARTH": return RunwaySurfaceType.Earth;
				case "MIXED": return RunwaySurfaceType.Mixed;
				default:
					throw new NotSupportedException(String.Format("The value {0} is not a supported runway surface type.", surface));
			}
		}

		private static FuelType ParseFuelType(string fuelType)
		{
			switch (fuelType)
			{
				case "AVGAS": return FuelType.AvGas100LL;
				case "JETA": return FuelType.JetA;
				case "MOGAS": return FuelType.Mogas;
				case "UL91": return FuelType.AvGasUL91;
				default: return FuelType.AvGas100LL; // To be safe.
			}
		}

		/// <summary>
		/// Only the four fuel codes that ParseFuelType recognises can be written; any other type
		/// throws.
		/// </summary>
		private static string FormatFuelType(FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.AvGas100LL: return "AVGAS";
				case FuelType.JetA: return "JETA";
				case FuelType.Mogas: return "MOGAS";
				case FuelType.AvGasUL91: return "UL91";
				default: throw new NotSupportedException();
			}
		}

		private static string FormatAvailability(AirfieldAvailability availability)
		{
			switch (availability)
			{
				case AirfieldAvailability.Private: return "PR";
				case AirfieldAvailability.Public: return "PU";
				case AirfieldAvailability.Unknown: return String.Empty;
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Produces the single-letter usage codes that ParseUsageType reads back.
		/// </summary>
		private static string FormatUsageType(AirfieldOwnership usageType)
		{
			switch (usageType)
			{
				case AirfieldOwnership.Civilian: return "C";
				case AirfieldOwnership.Military: return "M";
				case AirfieldOwnership.Farm: return "F";
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Produces the single-letter traffic codes that ParseTrafficType reads back.
		/// </summary>
		private static string FormatTrafficType(AirfieldPrimaryTrafficType trafficType)
		{
			switch (trafficType)
			{
				case AirfieldPrimaryTrafficType.Airfield: return "A";
				case AirfieldPrimaryTrafficType.Heliport: return "H";
				case AirfieldPrimaryTrafficType.SeaplaneBase: return "S";
				case AirfieldPrimaryTrafficType.MicrolightSite: return "M";
				case AirfieldPrimaryTrafficType.Disused: return "D";
				case AirfieldPrimaryTrafficType.GlidingSite: return "G";
				case AirfieldPrimaryTrafficType.BallooningSite: return "B";
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// An unknown code throws InvalidOperationException, unlike fuel codes, which fall back to
		/// a default.
		/// </summary>
		private static AirfieldOwnership ParseUsageType(string usageType)
		{
			switch (usageType)
			{
				case "C": return AirfieldOwnership.Civilian;
				case "M": return AirfieldOwnership.Military;
				case "F": return AirfieldOwnership.Farm;
			}
			throw new InvalidOperationException("Unexpected airfield usage type encountered.");
		}

		private static AirfieldPrimaryTrafficType ParseTrafficType(string trafficType)
		{
			switch (trafficType)
			{
				case "A": return AirfieldPrimaryTrafficType.Airfield;
				case "H": return AirfieldPrimaryTrafficType.Heliport;
				case "S": return AirfieldPrimaryTrafficType.SeaplaneBase;
				case "M": return AirfieldPrimaryTrafficType.MicrolightSite;
				case "D": return AirfieldPrimaryTrafficType.Disused;
				case "G": return AirfieldPrimaryTrafficType.GlidingSite;
				case "B": return AirfieldPrimaryTrafficType.BallooningSite;
			}
			throw new InvalidOperationException("Unexpected airfield traffic type encountered.");
		}

		static Comparison<Entity> compareByMapLayer = delegate(Entity x, Entity y) { return x.MapLayer.CompareTo(y.MapLayer); };
		/// <summary>
		/// Reads one airfield's entity block back from its file on demand. Returns an empty list
		/// when the packed file has no string path, and otherwise whatever was decoded before any
		/// exception, since all exceptions are caught here.
		/// </summary>
		internal static List<Entity> DelayLoadMappedEntities(AirfieldMappedEntityDelayLoader information)
		{
			List<Entity> entities = new List<Entity>();
			try
			{
				// Open stream.
				string filePath = information.PackedFile.Parent as string;
				if (filePath == null)
				{
					return entities;
				}

				// A fresh stream is opened on every call and closed when the block has been read.
				using (Stream stream = FileSystem.OpenReadStream(filePath))
				{
					// Two seeks: first to the packed file's start within its container, then
					// forward by the block offset that LoadAirfieldsFromBinary adjusted.
					stream.Seek(information.PackedFile.Offset, SeekOrigin.Begin);
					stream.Seek(information.FileOffset, SeekOrigin.Current);

					// Load it.
					using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
					{
						// The Int32 length prefix written by SerializeMappedEntitiesToBinary marks
						// where this airfield's block ends.
						int length = reader.ReadInt32();
						int endsAt = (int)stream.Position + length;

						// Records are read until the block ends; dropped records return null and
						// are skipped, and a cancel stops reading early while keeping the entities
						// already collected.
						while (stream.Position < endsAt)
						{
							bool cancelLoading;
							Entity entity = DeserializeMappedEntityFromBinary(reader, out cancelLoading);
							if (cancelLoading)
							{
								break;
							}
							if (entity != null)
							{
								entities.Add(entity);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// An exception can occur if the file cannot be accessed for some reason or
				// if the data is in a format not understood by this version of PelroZo.
				// However we don't care if we can't load the detail because the airfield should
				// still work well enough without it.
			}
			return entities;
		}
	}
}
