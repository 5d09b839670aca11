/*
 * Reads and writes airspace collections in two forms: a binary layout and a line-based text format
 * of KEY=VALUE directives. The binary reader checks a leading key, takes an optional negative
 * version marker and an entity count, reads a block of per-entity bounding boxes (floats for
 * version 2, doubles otherwise), then a length-prefixed geometry data block that every record
 * draws from through one shared pointer. The binary writer fixes the version at 1, so it writes
 * the double layout with no marker. The text loader keeps pending airspace fields in locals and
 * hands them to CommitPendingAirspace whenever a directive starts a new airspace or section, and
 * once more at end of stream. SaveAirspace writes section headers only when they change, which
 * matches the loader carrying type, subtype, classification and active state forward.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Loads airspace data from a stream.
    /// </summary>
    public static class AirspaceLoader
    {
        /// <summary>
        /// Magic integer that WriteBinaryAirspace7 writes first and LoadBinaryData7 requires first;
        /// any other leading value makes loading throw NotSupportedException.
        /// </summary>
        private const int BINARYKEY = -1564911227;

        /// <summary>
        /// Loads a binary SKG from a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>A collection of airspace entities contained in the SKG file.</returns>
        public static EntityPackage<AirspaceEntity> LoadBinaryData(Stream stream)
        {
            // The reader is not disposed here, so the caller's stream is not closed by this
            // method. Strings inside the format are read as length-prefixed UTF-8 through
            // ReadString.
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);

            return LoadBinaryData7(reader);
        }

        /// <summary>
        /// Parses the whole binary layout in one pass. Example header: key, then -2, then 40 gives
        /// version 2 with 40 entities; key, then 40 gives version 1 with 40 entities.
        /// </summary>
        private static EntityPackage<AirspaceEntity> LoadBinaryData7(BinaryReader reader)
        {
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new NotSupportedException();
            }

            // File format version
            int version = 1;
            int count = reader.ReadInt32();
            if (count < 0)
            {
                // A negative second integer is a version marker, not a count, so the real count
                // follows it; e.g. -2 gives version 2 and the next int is the count.
                version = -count;
                count = reader.ReadInt32();
            }

            AirspaceEntity[] entities;

            // Only version 2 takes the float path; version 1 and any other marker value take the
            // double path below.
            if (version == 2)
            {
                // Each entity has four floats, or 16 bytes; the multiplication is done in long so
                // a large count cannot wrap before ReadBlock checks the range. Example: 1000
                // entities need 16000 bytes.
                byte[] cBytes = ReadBlock(reader, (long)count * 16);
                float[] coords = new float[count * 4];
                // ReadBlock either returns exactly the requested bytes or throws, so the copy
                // always fills the whole coords array.
                System.Buffer.BlockCopy(cBytes, 0, coords, 0, cBytes.Length);

                entities = new AirspaceEntity[count];

                // Byte length of the shared geometry data block that follows the bounding boxes; a
                // negative length is rejected as InvalidDataException.
                int dataLength = reader.ReadInt32();
                if (dataLength < 0)
                {
                    throw new InvalidDataException();
                }

                // The length is in bytes, so it is divided by the float size; e.g. 400 bytes gives
                // 100 floats.
                float[] dataArray = new float[dataLength / 4];
                cBytes = ReadBlock(reader, (long)dataArray.Length * 4);
                System.Buffer.BlockCopy(cBytes, 0, dataArray, 0, cBytes.Length);
                // Index into dataArray that each ReadGeometry7 call advances through ref, so
                // entity i starts where entity i-1 ended; the records must be read in order.
                int pointer = 0;

                for (int i = 0; i < count; i++)
                {
                    int offset = i * 4;
                    // Four values per entity in the order west, north, east, south, the same order
                    // WriteBinaryAirspace7 stores them.
                    EarthClippingRegion region = new EarthClippingRegion(coords[offset],
                                                                         coords[offset + 1],
                                                                         coords[offset + 2],
                                                                         coords[offset + 3]);

                    // The record fields are read sequentially from the reader, so their order here
                    // must match the order the writer emits them: name, three enum integers, five
                    // strings, vertical geometry, then the border geometry.
                    string name = reader.ReadString();

                    // Enum casts are unchecked, so an integer with no matching enum member is kept
                    // as is rather than rejected.
                    AirspaceType type = (AirspaceType)reader.ReadInt32();
                    AirspaceClassification classification = (AirspaceClassification)reader.ReadInt32();
                    AirspaceActive active = (AirspaceActive)reader.ReadInt32();

                    string identifier = reader.ReadString();
                    string subtype = reader.ReadString();
                    string radioContact = reader.ReadString();
                    string phoneContact = reader.ReadString();
                    string notes = reader.ReadString();

                    VerticalGeometry vert = SkgLoader.ReadVerticalGeometry(reader);

                    // The float path uses FloatGeometryLoader with the float data block; the cast
                    // throws InvalidCastException if the geometry read is not two-dimensional.
                    TwoDimensionalGeometry borderGeometry =
                        (TwoDimensionalGeometry)FloatGeometryLoader.ReadGeometry7(reader, region,
                                                                                  dataArray, ref pointer,
                                                                                  float.NaN);

                    entities[i] = new AirspaceEntity(type, classification, active,
                                                                         name, identifier, subtype,
                                                                         radioContact,
                                                                         phoneContact,
                                                                         notes,
                                                                         borderGeometry,
                                                                         vert);
                }
            }
            else
            {
                // Version 1 stores four doubles per entity, 32 bytes each; e.g. 1000 entities need
                // 32000 bytes.
                byte[] cBytes = ReadBlock(reader, (long)count * 32);
                double[] coords = new double[count * 4];
                System.Buffer.BlockCopy(cBytes, 0, coords, 0, cBytes.Length);

                entities = new AirspaceEntity[count];

                int dataLength = reader.ReadInt32();
                if (dataLength < 0)
                {
                    throw new InvalidDataException();
                }

                // Byte length divided by the double size; e.g. 800 bytes gives 100 doubles.
                double[] dataArray = new double[dataLength / 8];
                cBytes = ReadBlock(reader, (long)dataArray.Length * 8);
                System.Buffer.BlockCopy(cBytes, 0, dataArray, 0, cBytes.Length);
                int pointer = 0;

                for (int i = 0; i < count; i++)
                {
                    int offset = i * 4;
                    EarthClippingRegion region = new EarthClippingRegion(coords[offset],
                                                                         coords[offset + 1],
                                                                         coords[offset + 2],
                                                                         coords[offset + 3]);

                    string name = reader.ReadString();

                    AirspaceType type = (AirspaceType)reader.ReadInt32();
                    AirspaceClassification classification = (AirspaceClassification)reader.ReadInt32();
                    AirspaceActive active = (AirspaceActive)reader.ReadInt32();

                    string identifier = reader.ReadString();
                    string subtype = reader.ReadString();
                    string radioContact = reader.ReadString();
                    string phoneContact = reader.ReadString();
                    string notes = reader.ReadString();

                    VerticalGeometry vert = SkgLoader.ReadVerticalGeometry(reader);

                    // The double path reads geometry through SkgLoader using the double data block
                    // and the same shared pointer.
                    TwoDimensionalGeometry borderGeometry =
                        (TwoDimensionalGeometry)SkgLoader.ReadGeometry7(reader, region, dataArray, ref pointer, float.NaN);

                    entities[i] = new AirspaceEntity(type, classification, active,
                                                                         name, identifier, subtype,
                                                                         radioContact, phoneContact,
                                                                         notes,
                                                                         borderGeometry,
                                                                         vert);
                }
            }

            return new EntityPackage<AirspaceEntity>(entities);
        }

        /// <summary>
        /// Reads exactly length bytes or throws. Lengths below zero or above int.MaxValue raise
        /// InvalidDataException, and a stream that ends early raises EndOfStreamException. Reading
        /// in chunks of at most 81920 bytes means memory grows with the bytes actually present
        /// rather than with a declared length taken from the file.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader reader, long length)
        {
            if (length < 0 || length > int.MaxValue)
            {
                throw new InvalidDataException();
            }

            using (MemoryStream buffer = new MemoryStream())
            {
                long remaining = length;
                while (remaining > 0)
                {
                    // ReadBytes may return fewer bytes than asked for, so the loop continues until
                    // remaining reaches zero; an empty chunk means the stream has ended.
                    byte[] chunk = reader.ReadBytes((int)Math.Min(remaining, 81920));
                    if (chunk.Length == 0)
                    {
                        throw new EndOfStreamException();
                    }

                    buffer.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }

                // The returned array is exactly length bytes long, which the callers rely on when
                // they copy it into typed arrays.
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Writes airspaces to a file.
        /// </summary>
        /// <param name="airspaceEntities"></param>
        /// <param name="stream"></param>
        public static void WriteBinaryAirspace(IList<AirspaceEntity> airspaceEntities, Stream stream)
        {
            // The writer is not disposed, so the caller's stream stays open after writing.
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

            WriteBinaryAirspace7(writer, airspaceEntities);
        }

        /// <summary>
        /// Enumerates airspaces three times: once to count them, once for bounding boxes, once for
        /// records. The sequence must yield the same items in the same order each time, since the
        /// count sizes the coordinate array and the loader pairs box i with record i.
        /// </summary>
        private static void WriteBinaryAirspace7(BinaryWriter writer, IEnumerable<AirspaceEntity> airspaces)
        {
            writer.Write(BINARYKEY);

            // Fixed at 1, so the negative version marker and the float branches are not taken
            // here; the loader reads a missing marker as version 1.
            int version = 1;

            int count = SerializationUtilities.GetEnumCount(airspaces);
            // For a version of 2 or more, -version goes before the count; e.g. version 2 writes -2
            // then the count, which the loader spots by its sign.
            if (version >= 2)
            {
                writer.Write(-version);
                writer.Write(count);
            }
            else
            {
                writer.Write(count);
            }

            if (version == 2)
            {
                float[] coords = new float[count * 4];
                int index = 0;
                foreach (AirspaceEntity airspace in airspaces)
                {
                    // Casting to float drops precision from the double bounds in the version 2
                    // layout.
                    coords[index * 4] = (float)airspace.Geometry.ClippingRegion.FurthestWest;
                    coords[index * 4 + 1] = (float)airspace.Geometry.ClippingRegion.FurthestNorth;
                    coords[index * 4 + 2] = (float)airspace.Geometry.ClippingRegion.FurthestEast;
                    // The index advances only on the fourth value, so each entity fills four
                    // consecutive slots.
                    coords[index++ * 4 + 3] = (float)airspace.Geometry.ClippingRegion.FurthestSouth;
                }

                byte[] cBytes = new byte[coords.Length * 4];

                System.Buffer.BlockCopy(coords, 0, cBytes, 0, cBytes.Length);

                // The bytes go out with no length prefix; the loader derives the size from the
                // count it has already read.
                writer.Write(cBytes);
            }
            else
            {
                double[] coords = new double[count * 4];
                int index = 0;
                foreach (AirspaceEntity airspace in airspaces)
                {
                    coords[index * 4] = airspace.Geometry.ClippingRegion.FurthestWest;
                    coords[index * 4 + 1] = airspace.Geometry.ClippingRegion.FurthestNorth;
                    coords[index * 4 + 2] = airspace.Geometry.ClippingRegion.FurthestEast;
                    coords[index++ * 4 + 3] = airspace.Geometry.ClippingRegion.FurthestSouth;
                }

                byte[] cBytes = new byte[coords.Length * 8];

                System.Buffer.BlockCopy(coords, 0, cBytes, 0, cBytes.Length);

                writer.Write(cBytes);
            }

            // Records and geometry data are built in two separate memory streams because the
            // layout places the length-prefixed geometry data block before all records, and both
            // are produced while walking the airspaces.
            byte[] connectedData, disconnectedData;
            using (MemoryStream stream = new MemoryStream())
            {
                using (MemoryStream disStream = new MemoryStream())
                {
                    // BinaryWriter defaults to UTF-8, which matches the UTF-8 reader used when
                    // loading.
                    BinaryWriter sWriter = new BinaryWriter(stream);
                    BinaryWriter disWriter = new BinaryWriter(disStream);

                    foreach (AirspaceEntity airspace in airspaces)
                    {
                        // BinaryWriter.Write(string) throws ArgumentNullException for null, so
                        // every string property written here must be non-null.
                        sWriter.Write(airspace.Name);
                        sWriter.Write((int)airspace.Type);
                        sWriter.Write((int)airspace.Classification);
                        sWriter.Write((int)airspace.Active);
                        // Spaces are removed from the identifier in the binary form; e.g. "AB 12"
                        // is stored as "AB12".
                        sWriter.Write(airspace.Identifier.Replace(" ", String.Empty));
                        sWriter.Write(airspace.SubType);
                        sWriter.Write(airspace.RadioContact);
                        sWriter.Write(airspace.PhoneContact);
                        sWriter.Write(airspace.Notes);
                        // Called on the entity's own geometry object with no result used, so it
                        // acts on that object before the geometry is picked up for writing below.
                        airspace.Geometry.EnsureClockwise();

                        Geometry geometry = airspace.Geometry;
                        // HolyPolygonGeometry is written as is; other geometries go through
                        // EliminateLargeLineSegments, which only alters PolygonGeometry.
                        if (!(geometry is HolyPolygonGeometry))
                        {
                            geometry = EliminateLargeLineSegments(airspace, airspace.Geometry);
                        }

                        if (version == 2)
                        {
                            FloatGeometryLoader.WriteGeometryFloats(sWriter, disWriter, geometry, airspace.VerticalGeometry);
                        }
                        else
                        {
                            // Writes the record part to sWriter and the coordinate data to
                            // disWriter, so the two streams grow together for each airspace.
                            SkgLoader.WriteGeometryDoubles(sWriter, disWriter, geometry, airspace.VerticalGeometry);
                        }
                    }

                    connectedData = stream.ToArray();
                    disconnectedData = disStream.ToArray();
                }
            }

            // Final layout after the bounding boxes: data block length, data block, then all
            // records, the order LoadBinaryData7 reads them.
            writer.Write(disconnectedData.Length);
            writer.Write(disconnectedData);
            writer.Write(connectedData);
        }

        /// <summary>
        /// Splits each polygon edge longer than 25 (in the units GreatCircle.CalculateDistance
        /// returns) by inserting a point 25 along it from the first end. The loop then visits the
        /// new, shorter edge, so a long edge is cut repeatedly; e.g. an edge of 60 gains points at
        /// about 25 and 50, leaving a last piece near 10. Non-polygon geometry and polygons with no
        /// long edges are returned unchanged.
        /// </summary>
        private static Geometry EliminateLargeLineSegments(AirspaceEntity airspace, TwoDimensionalGeometry twoDimensionalGeometry)
        {
            PolygonGeometry pol = twoDimensionalGeometry as PolygonGeometry;

            if (pol != null)
            {
                List<EarthPosition> points = new List<EarthPosition>(pol.Points);
                bool changed = false;
                for (int index = 0; index < points.Count; index++)
                {
                    EarthPosition p1 = points[index];
                    // The last point pairs with the first, so the closing edge is checked too;
                    // because inserts grow the list, the last edge is whatever ends the list at
                    // that moment.
                    EarthPosition p2 = points[index == points.Count - 1 ? 0 : index + 1];

                    if (GreatCircle.CalculateDistance(p1, p2) > 25.0)
                    {
                        // For FIR airspaces an edge lying exactly along a parallel or meridian is
                        // split along a rhumb line, which keeps a constant heading, so points
                        // inserted on a parallel keep its latitude. The continue skips the
                        // great-circle insert below.
                        if (airspace.Type == AirspaceType.Fir)
                        {
                            if (p1.LatitudeInDegrees == p2.LatitudeInDegrees || p1.LongitudeInDegrees == p2.LongitudeInDegrees)
                            {
                                EarthPosition extraPoint = RhumbLine.CalculatePosition(p1, RhumbLine.CalculateHeading(p1, p2), 25.0);
                                points.Insert(index + 1, extraPoint);
                                changed = true;
                                continue;
                            }
                        }

                        EarthPosition eP = GreatCircle.CalculatePosition(p1, GreatCircle.CalculateHeading(p1, p2), 25.0);
                        points.Insert(index + 1, eP);
                        changed = true;
                    }
                }

                if (changed)
                {
                    // A new polygon is built only when a point was inserted, so an unchanged
                    // polygon keeps its original object.
                    return new PolygonGeometry(points.ToArray(), GeometryLabelHint.None);
                }
            }

            return twoDimensionalGeometry;
        }

        /// <summary>
        /// Saves the airspace list to a stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <param name="airspaces">Airspaces being saved.</param>
        public static void SaveAirspace(Stream stream, IEnumerable<AirspaceEntity> airspaces)
        {
            // Disposing the StreamWriter also closes the caller's stream once saving ends.
            using(StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                SaveAirspace(writer, airspaces);
            }
        }

        /// <summary>
        /// Saves the airspace list to a writer.
        /// </summary>
        /// <param name="writer">Writer.</param>
        /// <param name="airspaces">Airspaces being saved.</param>
        public static void SaveAirspace(TextWriter writer, IEnumerable<AirspaceEntity> airspaces)
        {
            // Trackers start at -1 so the first entity, whose values normally differ, writes its
            // TYPE, CLASS and ACTIVE headers.
            AirspaceType currentType = (AirspaceType)(-1);
            string currentSubtype = String.Empty;
            AirspaceClassification currentClassification = (AirspaceClassification)(-1);
            AirspaceActive currentActive = (AirspaceActive)(-1);

            foreach (AirspaceEntity entity in airspaces)
            {
                // A change of type or subtype writes a full section header; SUBTYPE is always
                // written, even empty, because the loader's TYPE line resets subtype to empty.
                if (entity.Type != currentType || entity.SubType != currentSubtype)
                {
                    writer.WriteLine("#");
                    // FormatType throws NotSupportedException for an Unknown or unlisted type, so
                    // such an entity stops the save.
                    writer.WriteLine("TYPE=" + FormatType(entity.Type));
                    writer.WriteLine("SUBTYPE=" + entity.SubType);
                    writer.WriteLine("#");

                    currentType = entity.Type;
                    currentSubtype = entity.SubType;
                }

                // CLASS and ACTIVE are written only on change, because the loader carries both
                // forward across airspaces until a new line sets them.
                if (entity.Classification != currentClassification)
                {
                    writer.WriteLine("CLASS=" + FormatClassification(entity.Classification));
                    currentClassification = entity.Classification;
                }

                if (entity.Active != currentActive)
                {
                    writer.WriteLine("ACTIVE=" + FormatActive(entity.Active));
                    currentActive = entity.Active;
                }

                // For this particular airspace.
                writer.WriteLine("#");
                // In the loader a TITLE line commits the previous airspace, so it is what
                // separates one airspace from the next.
                writer.WriteLine("TITLE=" + entity.Name);

                // Optional fields are omitted when empty; the loader resets them to empty after
                // each committed airspace, so a missing line reads back as empty.
                if (entity.Identifier.Length > 0)
                {
                    writer.WriteLine("REF=" + entity.Identifier);
                }

                if (entity.Notes.Length > 0)
                {
                    writer.WriteLine("NOTES=" + entity.Notes);
                }

                if (entity.CreatorNote.Length > 0)
                {
                    writer.WriteLine("CREATORNOTE=" + entity.CreatorNote);
                }

                if (entity.RadioContact.Length > 0)
                {
                    writer.WriteLine("RADIO=" + entity.RadioContact);
                }

                if (entity.PhoneContact.Length > 0)
                {
                    writer.WriteLine("PHONE=" + entity.PhoneContact);
                }
				
                // BASE and TOPS are always written, while BASEMAX and TOPSMAX appear only when
                // valid, matching the loader's default of VerticalPosition.Invalid for both.
                writer.WriteLine("BASE=" + entity.VerticalGeometry.Bottom.ToPlainString());
                writer.WriteLine("TOPS=" + entity.VerticalGeometry.Top.ToPlainString());

                if (entity.VerticalGeometry.BottomMax != VerticalPosition.Invalid)
                {
                    writer.WriteLine("BASEMAX=" + entity.VerticalGeometry.BottomMax.ToPlainString());
                }

                if (entity.VerticalGeometry.TopMax != VerticalPosition.Invalid)
                {
                    writer.WriteLine("TOPSMAX=" + entity.VerticalGeometry.TopMax.ToPlainString());
                }

                // Geometry lines come last because the loader gathers POINT and arc lines until
                // the next committing directive.
                WriteGeometry(writer, entity.Geometry);
            }
        }

        /// <summary>
        /// Writes one geometry as text lines the loader can parse. A circle becomes "CIRCLE
        /// RADIUS=r CENTRE=pos", which the loader splits at the first '=' into the key "CIRCLE
        /// RADIUS" and the value "r CENTRE=pos". Numbers use the invariant culture so a radius
        /// prints as "12.5", never "12,5".
        /// </summary>
        public static void WriteGeometry(TextWriter writer, Geometry geometry)
        {
            CircleGeometry circleGeom = geometry as CircleGeometry;
            if (circleGeom != null)
            {
                writer.WriteLine("CIRCLE RADIUS=" + circleGeom.Radius.ToString(CultureInfo.InvariantCulture) + " CENTRE=" + circleGeom.Centre.ToPlainString());
            }

            // HolyPolygonGeometry has no text form here and throws before the polygon branch runs.
            if (geometry is HolyPolygonGeometry)
            {
                throw new NotSupportedException();
            }

            PolygonGeometry polGeom = geometry as PolygonGeometry;
            if (polGeom != null)
            {
                foreach (EarthPosition pos in polGeom.Points)
                {
                    writer.WriteLine("POINT=" + pos.ToPlainString());
                }
            }

            ComplexGeometry complGeom = geometry as ComplexGeometry;
            if (complGeom != null)
            {
                foreach (ComplexGeometryStep step in complGeom.Steps)
                {
                    ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
                    if (arc != null)
                    {
                        // An arc becomes one line such as "CLOCKWISE RADIUS=r CENTRE=c TO=p"; the
                        // loader's key is the text before the first '=', so the direction word is
                        // part of the key.
                        writer.Write((arc.Clockwise ? "CLOCKWISE " : "ANTI-CLOCKWISE "));
                        writer.Write("RADIUS=" + arc.Radius.ToString(CultureInfo.InvariantCulture) + " ");
                        writer.Write("CENTRE=" + arc.Point.ToPlainString() + " ");
                        writer.WriteLine("TO=" + arc.ToPoint.ToPlainString());
                    }
                    else
                    {
                        // Non-arc steps of a complex geometry are written as plain POINT lines,
                        // which the loader adds back as straight steps.
                        writer.WriteLine("POINT=" + step.Point.ToPlainString());
                    }
                }
            }
        }

        /// <summary>
        /// Loads an stream containing airspaces.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <returns>List of airspaces.</returns>
        public static EntityPackage<AirspaceEntity> LoadData(Stream stream)
        {
            // Parses directive lines into airspaces. Type, classification, active state and
            // subtype persist across airspaces until a directive changes them; title, contacts,
            // notes, vertical limits and geometry steps belong to one pending airspace and are
            // cleared when it is committed. Only steps decide whether an airspace exists: with no
            // POINT, CIRCLE or arc lines, nothing is added.
            List<AirspaceEntity> airspaces = new List<AirspaceEntity>();
            
            string name = String.Empty;
            string identifier = String.Empty;
            string subtype = String.Empty;
            string radioContact = String.Empty;
            string phoneContact = String.Empty;
            string notes = String.Empty;
            string creatorNote = String.Empty;
            // The capacity is only a starting size; the list grows as needed and is cleared after
            // each commit.
            List<ComplexGeometryStep> allSteps = new List<ComplexGeometryStep>(500);
            VerticalPosition bottom = VerticalPosition.Invalid;
            VerticalPosition bottomMax = VerticalPosition.Invalid;
            VerticalPosition top = VerticalPosition.Invalid;
            VerticalPosition topMax = VerticalPosition.Invalid;
            GeometryType geometryType = GeometryType.Polygon;
            AirspaceType entityType = AirspaceType.Unknown;
            AirspaceActive active = AirspaceActive.Unknown;
            EarthPosition centre = default(EarthPosition);
            double radius = 0.0;
            AirspaceClassification classification = AirspaceClassification.Unknown;
            bool ignore = false;

            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();

                    // Blank lines and whole-line comments starting with '#' are skipped; a line of
                    // spaces falls through and is skipped later for having no '='.
                    if (line.Length == 0 || line[0] == '#')
                    {
                        continue;
                    }

                    // A trailing comment is cut off; e.g. "TITLE=Foo # note" becomes "TITLE=Foo".
                    int hatch = line.IndexOf('#');
                    if (hatch != -1)
                    {
                        line = line.Substring(0, hatch).Trim();
                    }

                    int equals = line.IndexOf('=');
                    if (equals == -1)
                    {
                        continue;
                    }

                    // The key is the text before the first '=' and the value everything after it;
                    // e.g. "CIRCLE RADIUS=5 CENTRE=pos" gives key "CIRCLE RADIUS" and value "5
                    // CENTRE=pos". Keys are matched case-sensitively.
                    string lineCategory = line.Substring(0, equals).Trim();
                    string lineValue = line.Substring(equals + 1).Trim();

                    switch (lineCategory)
                    {
                        case "TYPE":
                            // The pending airspace is committed with the old type and
                            // classification before this line changes them.
                            CommitPendingAirspace(airspaces, entityType, classification, active,
                                                  ref name, ref identifier, ref subtype,
                                                  ref radioContact, ref phoneContact,
                                                  ref notes, ref creatorNote,
                                                  ref bottom, ref bottomMax, ref top, ref topMax,
                                                  allSteps, ref geometryType, centre, radius, ref ignore);

                            AirspaceClassification possOverride;
                            AirspaceType parsedType = ParseType(lineValue, out possOverride);
                            // An unrecognised type marks the airspaces of its section to be dropped
                            // rather than failing the load. The flag holds until the next TYPE line.
                            ignore = (parsedType == AirspaceType.Unknown);
                            // While ignore is set, entityType and classification keep their
                            // previous values, but CommitPendingAirspace drops every airspace of
                            // the section.
                            if (!ignore)
                            {
                                entityType = parsedType;
                                // A type such as "CLASS A" also sets the classification; a later
                                // CLASS line can still change it.
                                if (possOverride != AirspaceClassification.Unknown)
                                {
                                    classification = possOverride;
                                }
                            }

                            // Every TYPE line clears the subtype, so a SUBTYPE line must follow
                            // the TYPE it belongs to.
                            subtype = String.Empty;
                            break;

                        case "CLASS":
                            // Committing first makes the new classification apply only to
                            // airspaces that follow this line.
                            CommitPendingAirspace(airspaces, entityType, classification, active,
                                                  ref name, ref identifier, ref subtype,
                                                  ref radioContact, ref phoneContact,
                                                  ref notes, ref creatorNote,
                                                  ref bottom, ref bottomMax, ref top, ref topMax,
                                                  allSteps, ref geometryType, centre, radius, ref ignore);

                            classification = ParseClassification(lineValue);
                            break;

                        case "TITLE":
                            CommitPendingAirspace(airspaces, entityType, classification, active,
                                                  ref name, ref identifier, ref subtype,
                                                  ref radioContact, ref phoneContact,
                                                  ref notes, ref creatorNote,
                                                  ref bottom, ref bottomMax, ref top, ref topMax,
                                                  allSteps, ref geometryType, centre, radius, ref ignore);

                            name = lineValue;
                            break;
                            
                        case "ACTIVE":
                            CommitPendingAirspace(airspaces, entityType, classification, active,
                                                  ref name, ref identifier, ref subtype,
                                                  ref radioContact, ref phoneContact,
                                                  ref notes, ref creatorNote,
                                                  ref bottom, ref bottomMax, ref top, ref topMax,
                                                  allSteps, ref geometryType, centre, radius, ref ignore);

                            active = ParseActive(lineValue);
                            break;

                        // Vertical limits do not commit; they attach to the airspace whose TITLE
                        // came before. Any parse failure becomes an ArgumentNullException naming
                        // the current title.
                        case "BASE":
                            try
                            {
                                bottom = VerticalPosition.Parse(lineValue);
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid BASE.");
                            }
                            break;

                        case "BASEMAX":
                            try
                            {
                                bottomMax = VerticalPosition.Parse(lineValue);
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid BASEMAX.");
                            }
                            break;

                        case "TOPS":
                            try
                            {
                                top = VerticalPosition.Parse(lineValue);
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid TOPS.");
                            }
                            break;

                        case "TOPSMAX":
                            try
                            {
                                topMax = VerticalPosition.Parse(lineValue);
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid TOPSMAX.");
                            }
                            break;

                        case "POINT":
                            try
                            {
                                // Each point is one straight step; these steps become the polygon
                                // vertices unless an arc or circle changes the geometry type.
                                EarthPosition point = EarthPosition.Parse(lineValue);
                                allSteps.Add(new ComplexGeometryStep(point));
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid POINT.");
                            }
                            break;

                        case "CIRCLE RADIUS":
                            // Example value "12.5 CENTRE=pos": the radius is the text before the
                            // first space, "12.5", and the centre is the text after '='. This case
                            // has no try block, so a malformed line throws the underlying
                            // Substring or Parse exception.
                            radius = double.Parse(lineValue.Substring(0, lineValue.IndexOf(' ')), CultureInfo.InvariantCulture);
                            centre = EarthPosition.Parse(lineValue.Substring(lineValue.IndexOf('=') + 1));
                            // The centre is also added as a step only so the step count is
                            // non-zero and the circle gets committed; CreateEntity builds circles
                            // from centre and radius, not from the steps.
                            allSteps.Add(new ComplexGeometryStep(centre));
                            geometryType = GeometryType.Circle;
                            break;

                        case "CLOCKWISE RADIUS":
                        case "ANTI-CLOCKWISE RADIUS":
                            try
                            {
                                // Example value "10 CENTRE=c TO=p": the radius is "10"; after the
                                // first '=' the text is "c TO=p", the centre is taken up to the
                                // space before "TO", and after the next '=' the remainder "p" is
                                // the end point.
                                double lineRadius = double.Parse(lineValue.Substring(0, lineValue.IndexOf(' ')),
                                                              CultureInfo.InvariantCulture);
                                lineValue = lineValue.Substring(lineValue.IndexOf('=') + 1);
                                EarthPosition lineCentre = EarthPosition.Parse(lineValue.Substring(0, (lineValue.IndexOf("TO") - 1)));
                                lineValue = lineValue.Substring(lineValue.IndexOf('=') + 1);
                                EarthPosition toPoint = EarthPosition.Parse(lineValue);
                                allSteps.Add(new ComplexGeometryArcStep(lineCentre, lineRadius, toPoint, (lineCategory == "CLOCKWISE RADIUS")));
                                // Any arc turns the whole pending airspace into a region, so its
                                // POINT steps become straight steps of a ComplexGeometry.
                                geometryType = GeometryType.Region;
                            }
                            catch
                            {
                                throw new ArgumentNullException("Airspace \"" + name + "\" contains invalid ARC.");
                            }
                            break;

                        // REF, NOTES, RADIO, PHONE and CREATORNOTE only set fields of the pending
                        // airspace and do not commit it.
                        case "REF":
                            identifier = lineValue;
                            break;

                        case "SUBTYPE":
                            // SUBTYPE commits first, so the new subtype applies only to airspaces
                            // that follow.
                            CommitPendingAirspace(airspaces, entityType, classification, active,
                                                  ref name, ref identifier, ref subtype,
                                                  ref radioContact, ref phoneContact,
                                                  ref notes, ref creatorNote,
                                                  ref bottom, ref bottomMax, ref top, ref topMax,
                                                  allSteps, ref geometryType, centre, radius, ref ignore);

                            subtype = lineValue;
                            break;

                        case "NOTES":
                            notes = lineValue;
                            break;

                        case "RADIO":
                            radioContact = lineValue;
                            break;

                        case "PHONE":
                            phoneContact = lineValue;
                            break;

                        case "CREATORNOTE":
                            creatorNote = lineValue;
                            break;

                        case "INCLUDE":
                            // Ignore as yet.
                            break;

                        default:
                            // Any unrecognised key fails the whole load with an
                            // ArgumentNullException carrying the key.
                            throw new ArgumentNullException("Unexpected airspace directive encountered: " + lineCategory);
                    }
                }

                // The last airspace has no following directive to commit it, so it is committed
                // here at end of stream.
                CommitPendingAirspace(airspaces, entityType, classification, active,
                                      ref name, ref identifier, ref subtype,
                                      ref radioContact, ref phoneContact,
                                      ref notes, ref creatorNote,
                                      ref bottom, ref bottomMax, ref top, ref topMax,
                                      allSteps, ref geometryType, centre, radius, ref ignore);
            }

            return new EntityPackage<AirspaceEntity>(airspaces.ToArray());
        }

        /// <summary>
        /// Produces the text ParseActive reads back; values outside the four listed throw
        /// NotSupportedException.
        /// </summary>
        private static string FormatActive(AirspaceActive active)
        {
            switch (active)
            {
                case AirspaceActive.EveryDay:
                    return "EVERYDAY";
                case AirspaceActive.WeekDay:
                    return "WEEKDAY";
                case AirspaceActive.ByNotam:
                    return "NOTAM";
                case AirspaceActive.Unknown:
                    return "UNKNOWN";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Matches without regard to case, so "notam" and "NOTAM" both give ByNotam; anything else,
        /// including "UNKNOWN", gives Unknown.
        /// </summary>
        private static AirspaceActive ParseActive(string value)
        {
            if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "EVERYDAY") == 0)
            {
                return AirspaceActive.EveryDay;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "WEEKDAY") == 0)
            {
                return AirspaceActive.WeekDay;
            }
            if (StringComparer.InvariantCultureIgnoreCase.Compare(value, "NOTAM") == 0)
            {
                return AirspaceActive.ByNotam;
            }

            return AirspaceActive.Unknown;
        }

        /// <summary>
        /// Produces the text ParseClassification reads back; "UNKNOWN" round-trips through that
        /// method's default case.
        /// </summary>
        private static string FormatClassification(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                    return "A";
                case AirspaceClassification.B:
                    return "B";
                case AirspaceClassification.C:
                    return "C";
                case AirspaceClassification.D:
                    return "D";
                case AirspaceClassification.E:
                    return "E";
                case AirspaceClassification.F:
                    return "F";
                case AirspaceClassification.G:
                    return "G";
                case AirspaceClassification.Unknown:
                    return "UNKNOWN";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only exact upper-case letters A to G match; other text, such as "a" or "UNKNOWN", gives
        /// Unknown.
        /// </summary>
        private static AirspaceClassification ParseClassification(string value)
        {
            switch (value)
            {
                case "A":
                    return AirspaceClassification.A;
                case "B":
                    return AirspaceClassification.B;
                case "C":
                    return AirspaceClassification.C;
                case "D":
                    return AirspaceClassification.D;
                case "E":
                    return AirspaceClassification.E;
                case "F":
                    return AirspaceClassification.F;
                case "G":
                    return AirspaceClassification.G;
                default:
                    return AirspaceClassification.Unknown;
            }
        }

        /// <summary>
        /// Each name written here is one of the names ParseType accepts, so a saved type reads back
        /// as the same type; Unknown cannot be saved.
        /// </summary>
        private static string FormatType(AirspaceType type)
        {
            switch (type)
            {
                case AirspaceType.Fir:
                    return "FIR";
                case AirspaceType.DangerArea:
                    return "DANGER";
                case AirspaceType.ProhibitedArea:
                    return "PROHIBITED";
                case AirspaceType.RestrictedArea:
                    return "RESTRICTED";
                case AirspaceType.Sporting:
                    return "SPORTING";
                case AirspaceType.Airway:
                    return "AIRWAY";
                case AirspaceType.CtrCta:
                    return "CONTROLLED";
                case AirspaceType.Atz:
                    return "ATZ";
                case AirspaceType.Matz:
                    return "MATZ";
                case AirspaceType.Parachuting:
                    return "PARACHUTE";
                case AirspaceType.Other:
                    return "OTHER";
                case AirspaceType.Radio:
                    return "RADIO";
                case AirspaceType.Notam:
                    return "NOTAM";
                case AirspaceType.TransponderMandatoryZone:
                    return "TMZ";
                case AirspaceType.RadioMandatoryZone:
                    return "RMZ";
                case AirspaceType.NatureZone:
                    return "NATURE";

                case AirspaceType.Unknown:
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Several aliases map to one type, e.g. "D" and "DANGER" both give DangerArea. The "CLASS
        /// x" forms give CtrCta and report the class through overrideClassification, which is
        /// Unknown for every other value; unmatched text gives Unknown, which LoadData treats as a
        /// section to skip.
        /// </summary>
        private static AirspaceType ParseType(string value, out AirspaceClassification overrideClassification)
        {
            overrideClassification = AirspaceClassification.Unknown;

            switch (value)
            {
                case "FIR":
                    return AirspaceType.Fir;
                case "D":
                case "DANGER":
                    return AirspaceType.DangerArea;
                case "P":
                case "PROHIBITED":
                    return AirspaceType.ProhibitedArea;
                case "R":
                case "RESTRICTED":
                    return AirspaceType.RestrictedArea;
                case "GSEC":
                case "SPORTING":
                case "GLIDING":
                    return AirspaceType.Sporting;
                case "AIRWAY":
                case "AIRWAYS":
                    return AirspaceType.Airway;
                case "TMA":
                case "CTA":
                case "CTR":
                case "CTA/CTR":
                    return AirspaceType.CtrCta;
                case "CONTROLLED":
                    return AirspaceType.CtrCta;
                case "ATZ":
                    return AirspaceType.Atz;
                case "MATZ":
                    return AirspaceType.Matz;
                case "PARACHUTE":
                    return AirspaceType.Parachuting;
                case "CLASS A":
                    overrideClassification = AirspaceClassification.A; return AirspaceType.CtrCta;
                case "CLASS B":
                    overrideClassification = AirspaceClassification.B; return AirspaceType.CtrCta;
                case "CLASS C":
                    overrideClassification = AirspaceClassification.C; return AirspaceType.CtrCta;
                case "CLASS D":
                    overrideClassification = AirspaceClassification.D; return AirspaceType.CtrCta;
                case "CLASS E":
                    overrideClassification = AirspaceClassification.E; return AirspaceType.CtrCta;
                case "CLASS F":
                    overrideClassification = AirspaceClassification.F; return AirspaceType.CtrCta;
                case "OTHER":
                    return AirspaceType.Other;
                case "RADIO":
                    return AirspaceType.Radio;
                case "NOTAM":
                    return AirspaceType.Notam;
                case "TMZ":
                    return AirspaceType.TransponderMandatoryZone;
                case "RMZ":
                    return AirspaceType.RadioMandatoryZone;
                case "NATURE":
                    return AirspaceType.NatureZone;
                default:
                    return AirspaceType.Unknown;
            }
        }

        /// <summary>
        /// Does nothing until at least one geometry step is pending, so fields set before any
        /// geometry simply stay pending. Otherwise it adds an entity unless ignore is set, then
        /// clears the steps and per-airspace fields. Type, classification and active state are
        /// passed by value and subtype is left unchanged, so these carry on to the next airspace;
        /// centre and radius are not reset because a CIRCLE line sets them together with the Circle
        /// type.
        /// </summary>
        private static void CommitPendingAirspace(List<AirspaceEntity> entities, AirspaceType entityType, 
                                                  AirspaceClassification classification, AirspaceActive active,
                                                  ref string title, ref string identifier, ref string subtype,
                                                  ref string radioContact, ref string phoneContact,
                                                  ref string notes, ref string creatorNote,
                                                  ref VerticalPosition bottom, ref VerticalPosition bottomMax,
                                                  ref VerticalPosition top, ref VerticalPosition topMax,
                                                  List<ComplexGeometryStep> steps, ref GeometryType geometryType,
                                                  EarthPosition centre, double radius, ref bool ignore)
        {
            if (steps.Count > 0)
            {
                if (!ignore)
                {
                    AirspaceEntity entity = CreateEntity(entityType, classification, active, title, identifier, subtype, radioContact, phoneContact, notes, bottom, bottomMax, top, topMax, steps, geometryType, centre, radius);
                    // CreatorNote is set after construction because the AirspaceEntity constructor
                    // used by CreateEntity takes no creator note.
                    entity.CreatorNote = creatorNote;
                    entities.Add(entity);
                }

                steps.Clear();

				// Resetting to Polygon means the next airspace is a polygon unless a CIRCLE or arc
				// line appears.
				geometryType = GeometryType.Polygon;
                title = String.Empty;
                identifier = String.Empty;
                radioContact = String.Empty;
                phoneContact = String.Empty;
                notes = String.Empty;
                creatorNote = String.Empty;
                bottom = VerticalPosition.Invalid;
                bottomMax = VerticalPosition.Invalid;
                top = VerticalPosition.Invalid;
                topMax = VerticalPosition.Invalid;
            }
        }

        /// <summary>
        /// Builds the entity's geometry from the collected steps according to geometryType: a
        /// circle from centre and radius alone, a polygon from each step's point, or a
        /// ComplexGeometry from all steps including arcs.
        /// </summary>
        private static AirspaceEntity CreateEntity(AirspaceType type, AirspaceClassification classification, AirspaceActive active,
                                                   string title, string identifier, string subtype,
                                                   string radioContact, string phoneContact, string notes, 
                                                   VerticalPosition bottom, VerticalPosition bottomMax, VerticalPosition top,
                                                   VerticalPosition topMax, List<ComplexGeometryStep> allSteps, GeometryType geometryType,
                                                   EarthPosition centre, double radius)
        {
            VerticalGeometry vertical = new VerticalGeometry(bottom, bottomMax, top, topMax);
            TwoDimensionalGeometry geometry;

            if (geometryType == GeometryType.Circle)
            {
                geometry = new CircleGeometry(centre, radius);
            }
            else if (geometryType == GeometryType.Polygon)
            {
                EarthPosition[] array = new EarthPosition[allSteps.Count];
                for (int index = 0; index < array.Length; index++)
                {
                    array[index] = allSteps[index].Point;
                }
                geometry = new PolygonGeometry(array, GeometryLabelHint.None);
            }
            else if (geometryType == GeometryType.Region)
            {
                ComplexGeometryStep[] stepArray = allSteps.ToArray();
                geometry = new ComplexGeometry(stepArray);
            }
            else
            {
                throw new NotSupportedException();
            }

            AirspaceEntity entity = new AirspaceEntity(type, classification, active, title, identifier, subtype, radioContact, phoneContact, notes, geometry, vertical);

            return entity;
        }

        /// <summary>
        /// How CommitPendingAirspace and CreateEntity build the pending geometry: Polygon from
        /// POINT steps, Circle from a CIRCLE line, Region once any arc line appears.
        /// </summary>
        private enum GeometryType
        {
            Polygon, Circle, Region
        }
    }
}
