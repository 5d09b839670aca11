/*
 * Reads and writes airway collections in one text format and two binary formats; the loaders
 * return the airways wrapped in ExtraDataPackage<Airway>. In the text form each airway is a
 * bracketed header, then one comma-separated line per segment start, then one closing line for the
 * final finish point, and Airway.FromRawSegments assembles the collected raw segments. Both binary
 * forms store each segment group's start point followed by each segment's finish point, so a group
 * of n segments carries n + 1 coordinate pairs. The older binary form also stores widths, type, an
 * embedded flag and the group's airspace polygon at double precision, while the newer one stores
 * single-precision coordinates and recomputes junction points on load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders {
	public static class AirwayLoader {
		/// <summary>
		/// Disposing the StreamReader also closes the caller's stream. Data lines that come before
		/// any header are gathered under an empty identifier and note.
		/// </summary>
		public static ExtraDataPackage<Airway> LoadAirways(Stream stream) {
			List<Airway> airways = new List<Airway>();
			string currentAirwayIdentifier = string.Empty;
			string currentAirwayCreatorNote = string.Empty;
			List<AirwayRawSegment> currentAirwayRawSegments = new List<AirwayRawSegment>();

			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) {
				// These flags allow a one-field closing line only after at least one full segment
				// line, and only once per airway; both reset at each header.
				bool atLeastOneSegmentInCurrentAirway = false;
				bool atLastSegmentOfCurrentAirway = false;

				while (reader.Peek() != -1) {
					string line = reader.ReadLine();

					// A header ends the previous airway: its segments go to
					// Airway.FromRawSegments, and a null result drops that airway without error.
					if (line.StartsWith("[")) {
						if (currentAirwayRawSegments.Count != 0) {
							Airway airway = Airway.FromRawSegments(currentAirwayIdentifier, currentAirwayCreatorNote, currentAirwayRawSegments);

							if (airway != null) {
								airways.Add(airway);
							}

							currentAirwayRawSegments.Clear();
						}

						// The first and last characters are stripped, so the header is taken to be
						// wrapped in brackets. The first '|' splits identifier from note, so
						// '[A1|x|y]' gives identifier 'A1' and note 'x|y'; without '|' the note is
						// empty.
						line = line.Substring(1, line.Length - 2);

						if (line.IndexOf('|') != -1) {
							currentAirwayIdentifier = line.Substring(0, line.IndexOf('|'));
							currentAirwayCreatorNote = line.Substring(line.IndexOf('|') + 1);
						} else {
							currentAirwayIdentifier = line;
							currentAirwayCreatorNote = string.Empty;
						}

						atLeastOneSegmentInCurrentAirway = false;
						atLastSegmentOfCurrentAirway = false;
					} else {
						// Fields are start position, minimum altitude, maximum altitude, width,
						// type code and an optional direction that defaults to unidirectional; a
						// line with 2 to 4 or 7 or more fields throws NotSupportedException.
						string[] parts = line.Split(new char[] { ',' });

						if (parts.Length == 5 || parts.Length == 6) {
							EarthPosition startPosition = EarthPosition.ParseForgiving(parts[0]);
							VerticalPosition minimumAltitude = VerticalPosition.Parse(parts[1]);
							VerticalPosition maximumAltitude = VerticalPosition.Parse(parts[2]);
							string widths = parts[3];
							float leftWidth, rightWidth;

							// A single width is the whole corridor split evenly, so '10' gives 5
							// on each side; 'L/R' gives each side directly, so '3/7' gives left 3
							// and right 7. Invariant culture means the decimal separator is always
							// '.'.
							if (widths.IndexOf('/') == -1) {
								leftWidth = float.Parse(widths, CultureInfo.InvariantCulture) / 2f;
								rightWidth = float.Parse(widths, CultureInfo.InvariantCulture) / 2f;
							} else {
								leftWidth = float.Parse(widths.Substring(0, widths.IndexOf('/')), CultureInfo.InvariantCulture);
								rightWidth = float.Parse(widths.Substring(widths.IndexOf('/') + 1), CultureInfo.InvariantCulture);
							}

							string type = parts[4];
							AirwayDirection direction = AirwayDirection.Unidirectional;

							// A trailing comma produces a sixth, empty field, which ParseDirection
							// rejects.
							if (parts.Length >= 6) {
								direction = ParseDirection(parts[5]);
							}

							currentAirwayRawSegments.Add(new AirwayRawSegment(startPosition, minimumAltitude, maximumAltitude, leftWidth, rightWidth, ParseType(type), direction));
							atLeastOneSegmentInCurrentAirway = true;
						} else if (parts.Length == 1) {
							if (!atLeastOneSegmentInCurrentAirway) {
								throw new InvalidOperationException();
							}

							if (atLastSegmentOfCurrentAirway) {
								throw new InvalidOperationException();
							}

							currentAirwayRawSegments.Add(new AirwayRawSegment(EarthPosition.ParseForgiving(parts[0])));
							atLastSegmentOfCurrentAirway = true;
						} else {
							throw new NotSupportedException();
						}
					}
				}
			}

			// The last airway has no following header to flush it, so it is assembled here after
			// the read loop.
			if (currentAirwayRawSegments.Count != 0) {
				Airway airway = Airway.FromRawSegments(currentAirwayIdentifier, currentAirwayCreatorNote, currentAirwayRawSegments);

				if (airway != null) {
					airways.Add(airway);
				}
			}

			return new ExtraDataPackage<Airway>(airways);
		}

		/// <summary>
		/// Writes the text form that LoadAirways reads, always with all six fields per segment
		/// line; disposing the writer closes the stream.
		/// </summary>
		public static void SaveAirways(Stream stream, IEnumerable<Airway> airways) {
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8)) {
				foreach (Airway airway in airways) {
					if (airway.CreatorNote.Length != 0) {
						writer.WriteLine("[" + airway.Identifier + "|" + airway.CreatorNote + "]");
					} else {
						writer.WriteLine("[" + airway.Identifier + "]");
					}

					for (int groupIndex = 0; groupIndex < airway.SegmentGroups.Length; groupIndex++) {
						AirwaySegmentGroup segmentGroup = airway.SegmentGroups[groupIndex];

						for (int segmentIndex = 0; segmentIndex < segmentGroup.Segments.Length; segmentIndex++) {
							AirwayRawSegment segment = segmentGroup.Segments[segmentIndex];

							writer.Write(segment.StartPosition.ToPlainString() + ",");
							writer.Write(segment.MinimumAltitude.ToPlainString() + ",");
							writer.Write(segment.MaximumAltitude.ToPlainString() + ",");

							// Equal sides are written as one total width, the inverse of the
							// loader's split: left 5 and right 5 become '10'. Unequal sides use
							// the 'left/right' form.
							if (segment.LeftWidth == segment.RightWidth) {
								writer.Write((segment.LeftWidth * 2.0f).ToString(CultureInfo.InvariantCulture) + ",");
							}  else {
								writer.Write(segment.LeftWidth.ToString(CultureInfo.InvariantCulture) + "/" + segment.RightWidth.ToString(CultureInfo.InvariantCulture) + ",");
							}

							writer.Write(FormatType(segment.Type) + ",");
							writer.WriteLine(FormatDirection(segment.Direction));

							// Only the very last segment of the last group gets its finish
							// written, as the one-field closing line; every earlier finish is
							// implied by the next segment's start.
							if (groupIndex == airway.SegmentGroups.Length - 1 && segmentIndex == segmentGroup.Segments.Length - 1) {
								writer.WriteLine(segment.FinishPosition.ToPlainString());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive; anything but U, F or B throws
		/// NotSupportedException.
		/// </summary>
		private static AirwayDirection ParseDirection(string p) {
			switch (p) {
				case "U":
					return AirwayDirection.Unidirectional;
				case "F":
					return AirwayDirection.Forwards;
				case "B":
					return AirwayDirection.Backwards;
				default:
					throw new NotSupportedException();
			}
		}

		private static string FormatDirection(AirwayDirection direction) {
			switch (direction) {
				case AirwayDirection.Unidirectional:
					return "U";
				case AirwayDirection.Forwards:
					return "F";
				case AirwayDirection.Backwards:
					return "B";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Inverse of ParseType, except that helicopter routes are always written as 'HEL', so a
		/// type read from 'F' is saved back as 'HEL'.
		/// </summary>
		private static string FormatType(AirwayType type) {
			switch (type) {
				case AirwayType.ClassA:
					return "A";
				case AirwayType.ClassB:
					return "B";
				case AirwayType.ClassC:
					return "C";
				case AirwayType.ClassD:
					return "D";
				case AirwayType.ClassE:
					return "E";
				case AirwayType.HeliRoute:
					return "HEL";
				case AirwayType.VfrRoute:
					return "VFR";
				case AirwayType.AtsRoute:
					return "ATS";
				case AirwayType.MilitaryRoute:
					return "MIL";
				case AirwayType.GaforRoute:
					return "GAFOR";
				case AirwayType.ClassETmz:
					return "ETMZ";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so 'a' throws NotSupportedException like any
		/// unknown code.
		/// </summary>
		public static AirwayType ParseType(string typeString) {
			switch (typeString) {
				case "A":
					return AirwayType.ClassA;
				case "B":
					return AirwayType.ClassB;
				case "C":
					return AirwayType.ClassC;
				case "D":
					return AirwayType.ClassD;
				case "E":
					return AirwayType.ClassE;
				case "F":
				case "HEL":
					return AirwayType.HeliRoute;
				case "VFR":
					return AirwayType.VfrRoute;
				case "ATS":
					return AirwayType.AtsRoute;
				case "MIL":
					return AirwayType.MilitaryRoute;
				case "GAFOR":
					return AirwayType.GaforRoute;
				case "ETMZ":
					return AirwayType.ClassETmz;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The layout follows the extension, compared case-insensitively: '.binaryairways' selects
		/// the older one, '.binaryroutes' the newer. FileMode.Create has already created or emptied
		/// the file, so any other extension leaves it empty.
		/// </summary>
		public static void SaveBinaryAirways(string filename, List<Airway> airways) {
			using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
				if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), ".binaryairways") == 0) {
					SaveBinaryAirwaysOld(stream, airways);
				} else if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), ".binaryroutes") == 0) {
					SaveBinaryAirwaysNew(stream, airways);
				}
			}
		}

		/// <summary>
		/// Per group this writes the first segment's PackedData, both altitudes as a type byte plus
		/// value, a zero placeholder, a segment count and float coordinates; no widths, type,
		/// direction or creator note are written separately.
		/// </summary>
		private static void SaveBinaryAirwaysNew(Stream stream, List<Airway> airways) {
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8)) {
				writer.Write(airways.Count);

				foreach (Airway airway in airways) {
					writer.Write(airway.Identifier);

					if (airway.SegmentGroups.Length == 0) {
						throw new InvalidOperationException();
					}

					// Group and segment counts are stored as 16-bit values, so up to 32767 of each
					// fit.
					writer.Write((short) airway.SegmentGroups.Length);

					foreach (AirwaySegmentGroup segmentGroup in airway.SegmentGroups) {
						if (segmentGroup.Type == AirwayType.ClassETmz) {
							throw new NotSupportedException(); // ETMZs are not allowed in the binary format
						}

						writer.Write(segmentGroup.Segments[0].PackedData);
						writer.Write((byte) segmentGroup.MinimumAltitude.Type);
						writer.Write(segmentGroup.MinimumAltitude.Value);
						writer.Write((byte) segmentGroup.MaximumAltitude.Type);
						writer.Write(segmentGroup.MaximumAltitude.Value);
						// A 32-bit zero that LoadBinaryAirwaysNew reads and discards; if only one
						// side changes, every later field shifts.
						writer.Write(0);

						if (segmentGroup.Segments.Length == 0) {
							throw new InvalidOperationException();
						}

						writer.Write((short) segmentGroup.Segments.Length);
						// Latitude is written before longitude, the order LoadBinaryAirwaysNew reads.
						writer.Write((float) segmentGroup.Segments[0].StartPosition.LatitudeInDegrees);
						writer.Write((float) segmentGroup.Segments[0].StartPosition.LongitudeInDegrees);

						// Each segment adds only its finish point after the shared start: 3
						// segments write 4 pairs, 8 floats or 32 bytes. Single precision keeps
						// about seven significant digits.
						foreach (AirwayRawSegment segment in segmentGroup.Segments) {
							writer.Write((float) segment.FinishPosition.LatitudeInDegrees);
							writer.Write((float) segment.FinishPosition.LongitudeInDegrees);
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts here are 32-bit, and each group also carries its type, both widths, the embedded
		/// flag and its airspace polygon, which LoadBinaryAirwaysOld restores rather than
		/// rebuilding.
		/// </summary>
		private static void SaveBinaryAirwaysOld(Stream stream, List<Airway> airways) {
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8)) {
				writer.Write(airways.Count);

				foreach (Airway airway in airways) {
					writer.Write(airway.Identifier);
					writer.Write(airway.SegmentGroups.Length);

					foreach (AirwaySegmentGroup segmentGroup in airway.SegmentGroups) {
						if (segmentGroup.Type == AirwayType.ClassETmz) {
							throw new NotSupportedException(); // ETMZs are not allowed in the binary format
						}

						// The type is narrowed to a byte and stored as a 32-bit integer; the
						// loader keeps only the low byte again.
						writer.Write((int) (byte) segmentGroup.Type);
						writer.Write(segmentGroup.LeftWidth);
						writer.Write(segmentGroup.RightWidth);
						writer.Write((byte) segmentGroup.MinimumAltitude.Type);
						writer.Write(segmentGroup.MinimumAltitude.Value);
						writer.Write((byte) segmentGroup.MaximumAltitude.Type);
						writer.Write(segmentGroup.MaximumAltitude.Value);
						writer.Write(segmentGroup.IsEmbedded);
						writer.Write(segmentGroup.Segments.Length);
						// Coordinates are written latitude first, the order LoadBinaryAirwaysOld reads.
						writer.Write(segmentGroup.Segments[0].StartPosition.LatitudeInDegrees);
						writer.Write(segmentGroup.Segments[0].StartPosition.LongitudeInDegrees);

						foreach (AirwayRawSegment segment in segmentGroup.Segments) {
							writer.Write(segment.FinishPosition.LatitudeInDegrees);
							writer.Write(segment.FinishPosition.LongitudeInDegrees);
						}

						// The airspace geometry must be a PolygonGeometry; any other kind makes
						// the cast throw InvalidCastException, leaving the file partly written.
						AirspaceEntity airspace = segmentGroup.GetAirspace();
						PolygonGeometry geometry = (PolygonGeometry) airspace.Geometry;

						writer.Write(geometry.Points.Length);

						foreach (EarthPosition point in geometry.Points) {
							writer.Write(point.LatitudeInDegrees);
							writer.Write(point.LongitudeInDegrees);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the SaveBinaryAirwaysNew layout field for field; no note is stored, so each airway
		/// gets an empty one.
		/// </summary>
		public static ExtraDataPackage<Airway> LoadBinaryAirwaysNew(Stream stream) {
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
				Airway[] airways = new Airway[reader.ReadInt32()];

				for (int x = 0; x < airways.Length; x++) {
					string identifier = reader.ReadString();
					int numberOfGroups = reader.ReadInt16();
					AirwaySegmentGroup[] segmentGroups = new AirwaySegmentGroup[numberOfGroups];
					AirwaySegmentGroup lastGroup = null;
					List<AirwayRawSegment> airwaySegments = new List<AirwayRawSegment>();

					for (int groupX = 0; groupX < segmentGroups.Length; groupX++) {
						// This is the value written from the first segment's PackedData, and every
						// segment of the group receives it through the four-argument constructor.
						int relativeAerialPartsAbove = reader.ReadInt32();
						VerticalPosition minimumAltitude = new VerticalPosition((VerticalPositionType) reader.ReadByte(), reader.ReadInt32());
						VerticalPosition maximumAltitude = new VerticalPosition((VerticalPositionType) reader.ReadByte(), reader.ReadInt32());

						reader.ReadInt32();

						int numberOfSegments = reader.ReadInt16();
						AirwayRawSegment[] segments = new AirwayRawSegment[numberOfSegments];
						double latitude = reader.ReadSingle();
						double longitude = reader.ReadSingle();
						// EarthPosition takes longitude first, the reverse of the file order; the
						// floats are widened to double.
						EarthPosition position = new EarthPosition(longitude, latitude);

						// Segment k runs from point k to point k + 1, so n segments consume n + 1
						// points.
						for (int segmentX = 0; segmentX < numberOfSegments; segmentX++) {
							segments[segmentX] = new AirwayRawSegment(position, minimumAltitude, maximumAltitude, relativeAerialPartsAbove);
							latitude = reader.ReadSingle();
							longitude = reader.ReadSingle();
							position = new EarthPosition(longitude, latitude);
							segments[segmentX].FinishPosition = position;
						}

						airwaySegments.AddRange(segments);
						segmentGroups[groupX] = new AirwaySegmentGroup(segments);
						// Groups are linked both ways in file order; LoadBinaryAirwaysOld does no
						// such linking.
						segmentGroups[groupX].PreviousSegmentGroup = lastGroup;

						if (lastGroup != null) {
							lastGroup.NextSegmentGroup = segmentGroups[groupX];
						}

						lastGroup = segmentGroups[groupX];
					}

					// A class A to E airway's corridor is built from its junction points, worked
					// out over the whole airway as the text form does; one whose junctions fail
					// is refused there, so none is written.
					if (airwaySegments.Count != 0 && airwaySegments[0].Type >= AirwayType.ClassA && airwaySegments[0].Type <= AirwayType.ClassE) {
						// Only the first segment's type decides, and the range test relies on
						// ClassA to ClassE being consecutive AirwayType values.
						AirwayUtilities.CalculateSegmentJunctionPoints(airwaySegments);
					}

					airways[x] = new Airway(identifier, string.Empty, segmentGroups);
				}

				return new ExtraDataPackage<Airway>(airways);
			}
		}

		/// <summary>
		/// Each group gets its stored polygon as an airspace and its embedded flag, and every
		/// segment is unidirectional because this layout stores no direction.
		/// </summary>
		public static ExtraDataPackage<Airway> LoadBinaryAirwaysOld(Stream stream) {
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
				Airway[] airways = new Airway[reader.ReadInt32()];

				for (int airwayX = 0; airwayX < airways.Length; airwayX++) {
					string identifier = reader.ReadString();
					int numberOfGroups = reader.ReadInt32();
					AirwaySegmentGroup[] segmentGroups = new AirwaySegmentGroup[numberOfGroups];

					for (int groupX = 0; groupX < segmentGroups.Length; groupX++) {
						// Only the low byte becomes the type, and the same number is later cast to
						// AirspaceClassification.
						AirwayType type = (AirwayType) (byte) reader.ReadInt32();
						// Widths and coordinates are stored as doubles; the widths are narrowed to
						// float for the segments.
						float leftWidth = (float) reader.ReadDouble();
						float rightWidth = (float) reader.ReadDouble();
						VerticalPosition minimumAltitude = new VerticalPosition((VerticalPositionType) reader.ReadByte(), reader.ReadInt32());
						VerticalPosition maximumAltitude = new VerticalPosition((VerticalPositionType) reader.ReadByte(), reader.ReadInt32());
						bool isEmbedded = reader.ReadBoolean();
						int numberOfSegments = reader.ReadInt32();
						AirwayRawSegment[] segments = new AirwayRawSegment[numberOfSegments];
						double latitude = reader.ReadDouble();
						double longitude = reader.ReadDouble();
						EarthPosition position = new EarthPosition(longitude, latitude);

						for (int segmentX = 0; segmentX < numberOfSegments; segmentX++) {
							segments[segmentX] = new AirwayRawSegment(position, minimumAltitude, maximumAltitude, leftWidth, rightWidth, type, AirwayDirection.Unidirectional);
							latitude = reader.ReadDouble();
							longitude = reader.ReadDouble();
							position = new EarthPosition(longitude, latitude);
							segments[segmentX].FinishPosition = position;
						}

						EarthPosition[] points = new EarthPosition[reader.ReadInt32()];

						for (int pointX = 0; pointX < points.Length; pointX++) {
							latitude = reader.ReadDouble();
							longitude = reader.ReadDouble();
							points[pointX] = new EarthPosition(longitude, latitude);
						}

						VerticalGeometry verticalGeometry = new VerticalGeometry(minimumAltitude, maximumAltitude);
						PolygonGeometry polygonGeometry = new PolygonGeometry(points, GeometryLabelHint.None);
						// The identifier is passed twice, the remaining text fields are empty and
						// the activity is unknown.
						AirspaceEntity airspace = new AirspaceEntity(AirspaceType.Airway, (AirspaceClassification) type, AirspaceActive.Unknown, identifier, identifier, string.Empty, string.Empty, string.Empty, string.Empty, polygonGeometry, verticalGeometry);

						segmentGroups[groupX] = new AirwaySegmentGroup(segments);
						segmentGroups[groupX].IsEmbedded = isEmbedded;
						segmentGroups[groupX].SetAirspace(airspace);
					}

					airways[airwayX] = new Airway(identifier, string.Empty, segmentGroups);
				}

				return new ExtraDataPackage<Airway>(airways);
			}
		}
	}
}
