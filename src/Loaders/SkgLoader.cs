using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Reads and writes geography (.skg, .skg2 and the sections of .shapes.skg), the points of
	/// .towns files and the geometry and vertical limits of .binaryairspace files.
	/// </summary>
	/// <remarks>
	/// Layouts (BinaryWriter encoding, little-endian):
	/// - .skg / .skg2 file: int key 0x534B4701, then sections until the end of the file.
	/// - Section: int SkgEntityType, int byte count, then the section body. A body (what
	///   WriteGeography writes) is an int entity count, then for each entity its fields and its
	///   geometry. Fields by type: Land: string name, string country code; SceneryLabel: byte
	///   SceneryLabelType, string name; GroundCover: byte GroundCoverType; River2: byte RiverType;
	///   Road2: byte RoadType, bool median; Railway2: byte RailwayFlags; the other types none.
	/// - Geometry: byte kind, then by kind: 1 polygon and 2 polyline: int point count; 3 circle:
	///   nothing; 4 outline of steps: int step count and a byte a step (0 point, 1 clockwise arc,
	///   2 anticlockwise arc); 5 polygon with holes: int point count, byte outline count and an int
	///   start index an outline. The coordinates follow in order (longitude, latitude for each
	///   point; a circle's centre and radius; an arc's centre, radius and end point), in the
	///   section itself for geography, or in the separate coordinate block of a binary airspace
	///   file, whose reader hands them in with a cursor.
	/// - Vertical limits: byte 0 for none, or 1 followed by bottom, bottom max, top and top max,
	///   each a byte VerticalPositionType and an int value.
	/// - Points: latitude then longitude for each point, as doubles (ReadPoints) or floats
	///   (ReadFloatPoints).
	/// </remarks>
	internal static class SkgLoader
	{
		const int BINARYKEY = 0x534B4701;

		const byte PolygonKind = 1;
		const byte PolylineKind = 2;
		const byte CircleKind = 3;
		const byte StepsKind = 4;
		const byte HolyPolygonKind = 5;

		/// <summary>
		/// Reads a whole .skg or .skg2 file.
		/// </summary>
		public static EntityPackage<GeographyEntity> LoadGeography(string filename, Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			if (reader.ReadInt32() != BINARYKEY)
				throw new InvalidDataException("\"" + filename + "\" is not a geography file.");
			List<GeographyEntity> result = new List<GeographyEntity>();
			while (stream.Position < stream.Length)
			{
				SkgEntityType type = (SkgEntityType)reader.ReadInt32();
				int byteCount = reader.ReadInt32();
				long start = stream.Position;
				result.AddRange(LoadGeography(type, stream, null, float.NaN, false).Entities);
				stream.Seek(start + byteCount, SeekOrigin.Begin);
			}
			return new EntityPackage<GeographyEntity>(result.ToArray());
		}

		/// <summary>
		/// Reads one section body of the given type, keeping the entities that lie in the region
		/// (all when it is null). Lines and outlines lose points closer than enforceLineComplexity
		/// nautical miles to the point before (none when NaN); tile-optimized reads keep every
		/// point, since a tile is drawn again at each scale.
		/// </summary>
		public static EntityPackage<GeographyEntity> LoadGeography(SkgEntityType type, Stream stream, EarthClippingRegion clippingRegion, float enforceLineComplexity, bool tileOptimized)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			float complexity = tileOptimized ? float.NaN : enforceLineComplexity;
			int count = reader.ReadInt32();
			List<GeographyEntity> result = new List<GeographyEntity>(count);
			for (int i = 0; i < count; i++)
			{
				GeographyEntity entity = ReadEntity(type, reader, complexity);
				if (clippingRegion == null || clippingRegion.IntersectsWith(entity.Geometry.ClippingRegion))
					result.Add(entity);
			}
			return new EntityPackage<GeographyEntity>(result.ToArray());
		}

		static GeographyEntity ReadEntity(SkgEntityType type, BinaryReader reader, float complexity)
		{
			switch (type)
			{
				case SkgEntityType.Land:
					string name = reader.ReadString();
					string countryCode = reader.ReadString();
					return new TerrainGeography(name, countryCode, ReadGeometry(reader, complexity));
				case SkgEntityType.SceneryLabel:
					SceneryLabelType labelType = (SceneryLabelType)reader.ReadByte();
					string label = reader.ReadString();
					return new NameLine((PolylineGeometry)ReadGeometry(reader, complexity), labelType, label);
				case SkgEntityType.GroundCover:
					GroundCoverType coverType = (GroundCoverType)reader.ReadByte();
					return new GroundCover(ReadGeometry(reader, complexity), coverType);
				case SkgEntityType.Lake:
					return new GroundCover(ReadGeometry(reader, complexity), GroundCoverType.InlandWaterBody);
				case SkgEntityType.River2:
					RiverType riverType = (RiverType)reader.ReadByte();
					return new River(riverType, (PolylineGeometry)ReadGeometry(reader, complexity));
				case SkgEntityType.River:
					return new River(default(RiverType), (PolylineGeometry)ReadGeometry(reader, complexity));
				case SkgEntityType.Road2:
					RoadType roadType = (RoadType)reader.ReadByte();
					bool median = reader.ReadBoolean();
					return new Road(roadType, median, (PolylineGeometry)ReadGeometry(reader, complexity));
				case SkgEntityType.Road:
					return new Road(RoadType.Local, false, (PolylineGeometry)ReadGeometry(reader, complexity));
				case SkgEntityType.Railway2:
					RailwayFlags flags = (RailwayFlags)reader.ReadByte();
					return new Railway(flags, ReadGeometry(reader, complexity));
				case SkgEntityType.Railway:
					return new Railway(RailwayFlags.Default, ReadGeometry(reader, complexity));
				case SkgEntityType.BuiltUp:
					return new BuiltUpGeography(ReadGeometry(reader, complexity));
				case SkgEntityType.Trees:
					return new TreesGeography(ReadGeometry(reader, complexity));
				case SkgEntityType.Sand:
					return new Sand(ReadGeometry(reader, complexity));
				default:
					throw new NotSupportedException("Unknown geography type " + type + ".");
			}
		}

		static TwoDimensionalGeometry ReadGeometry(BinaryReader reader, float complexity)
		{
			return (TwoDimensionalGeometry)ReadGeometryCore(reader, delegate { return reader.ReadDouble(); }, complexity);
		}

		/// <summary>
		/// Writes a section body: entities of one kind, as ShapeGeographyLoader groups them.
		/// </summary>
		public static void WriteGeography(Stream stream, List<GeographyEntity> geography)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			writer.Write(geography.Count);
			foreach (GeographyEntity entity in geography)
			{
				if (entity is TerrainGeography)
				{
					TerrainGeography land = (TerrainGeography)entity;
					writer.Write(land.Name ?? string.Empty);
					writer.Write(land.CountryCode ?? string.Empty);
				}
				else if (entity is NameLine)
				{
					writer.Write((byte)((NameLine)entity).Type);
					writer.Write(entity.Name ?? string.Empty);
				}
				else if (entity is GroundCover)
				{
					writer.Write((byte)((GroundCover)entity).Type);
				}
				else if (entity is River)
				{
					writer.Write((byte)((River)entity).Type);
				}
				else if (entity is Road)
				{
					writer.Write((byte)((Road)entity).Type);
					writer.Write(((Road)entity).Median);
				}
				else if (entity is Railway)
				{
					writer.Write((byte)((Railway)entity).Flags);
				}
				WriteGeometryCore(writer, entity.Geometry, delegate(double value) { writer.Write(value); });
			}
			writer.Flush();
		}

		/// <summary>
		/// Reads points stored as double latitude and longitude.
		/// </summary>
		public static EarthPosition[] ReadPoints(Stream stream, int count)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			EarthPosition[] points = new EarthPosition[count];
			for (int i = 0; i < count; i++)
			{
				double latitude = reader.ReadDouble();
				points[i] = new EarthPosition(reader.ReadDouble(), latitude);
			}
			return points;
		}

		/// <summary>
		/// Reads points stored as float latitude and longitude.
		/// </summary>
		public static EarthPosition[] ReadFloatPoints(Stream stream, int count)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			EarthPosition[] points = new EarthPosition[count];
			for (int i = 0; i < count; i++)
			{
				float latitude = reader.ReadSingle();
				points[i] = new EarthPosition(reader.ReadSingle(), latitude);
			}
			return points;
		}

		public static VerticalGeometry ReadVerticalGeometry(BinaryReader reader)
		{
			if (reader.ReadByte() == 0)
				return null;
			VerticalPosition bottom = ReadVerticalPosition(reader);
			VerticalPosition bottomMax = ReadVerticalPosition(reader);
			VerticalPosition top = ReadVerticalPosition(reader);
			VerticalPosition topMax = ReadVerticalPosition(reader);
			return new VerticalGeometry(bottom, bottomMax, top, topMax);
		}

		static VerticalPosition ReadVerticalPosition(BinaryReader reader)
		{
			VerticalPositionType type = (VerticalPositionType)reader.ReadByte();
			return new VerticalPosition(type, reader.ReadInt32());
		}

		internal static void WriteVerticalGeometry(BinaryWriter writer, VerticalGeometry verticalGeometry)
		{
			if (verticalGeometry == null)
			{
				writer.Write((byte)0);
				return;
			}
			writer.Write((byte)1);
			foreach (VerticalPosition level in new VerticalPosition[] { verticalGeometry.Bottom, verticalGeometry.BottomMax, verticalGeometry.Top, verticalGeometry.TopMax })
			{
				writer.Write((byte)level.Type);
				writer.Write(level.Value);
			}
		}

		/// <summary>
		/// Reads a geometry whose coordinates are doubles in the data block, from the cursor on.
		/// </summary>
		public static Geometry ReadGeometry7(BinaryReader reader, EarthClippingRegion region, double[] data, ref int pointer, float enforceLineComplexity)
		{
			int cursor = pointer;
			Geometry geometry = ReadGeometryCore(reader, delegate { return data[cursor++]; }, enforceLineComplexity);
			pointer = cursor;
			return geometry;
		}

		/// <summary>
		/// Writes the vertical limits and the geometry's layout to the connected writer, and its
		/// coordinates as doubles to the disconnected one.
		/// </summary>
		public static void WriteGeometryDoubles(BinaryWriter connectedWriter, BinaryWriter disconnectedWriter, Geometry geometry, VerticalGeometry verticalGeometry)
		{
			WriteVerticalGeometry(connectedWriter, verticalGeometry);
			WriteGeometryCore(connectedWriter, geometry, delegate(double value) { disconnectedWriter.Write(value); });
		}

		internal delegate double ReadValue();

		internal delegate void WriteValue(double value);

		static EarthPosition ReadPoint(ReadValue next)
		{
			double longitude = next();
			return new EarthPosition(longitude, next());
		}

		static EarthPosition[] ReadPoints(ReadValue next, int count)
		{
			EarthPosition[] points = new EarthPosition[count];
			for (int i = 0; i < count; i++)
				points[i] = ReadPoint(next);
			return points;
		}

		/// <summary>
		/// Drops the points closer than the distance to the last point kept; the first and last
		/// points always stay.
		/// </summary>
		static EarthPosition[] ReduceComplexity(EarthPosition[] points, float complexity)
		{
			if (float.IsNaN(complexity) || complexity <= 0 || points.Length < 3)
				return points;
			List<EarthPosition> kept = new List<EarthPosition>(points.Length);
			kept.Add(points[0]);
			for (int i = 1; i < points.Length - 1; i++)
				if (GreatCircle.CalculateDistance(kept[kept.Count - 1], points[i]) >= complexity)
					kept.Add(points[i]);
			kept.Add(points[points.Length - 1]);
			return kept.ToArray();
		}

		internal static Geometry ReadGeometryCore(BinaryReader reader, ReadValue next, float complexity)
		{
			byte kind = reader.ReadByte();
			switch (kind)
			{
				case PolygonKind:
					return new PolygonGeometry(ReduceComplexity(ReadPoints(next, reader.ReadInt32()), complexity), GeometryLabelHint.None);
				case PolylineKind:
					return new PolylineGeometry(ReduceComplexity(ReadPoints(next, reader.ReadInt32()), complexity));
				case CircleKind:
					EarthPosition centre = ReadPoint(next);
					return new CircleGeometry(centre, next());
				case StepsKind:
					ComplexGeometryStep[] steps = new ComplexGeometryStep[reader.ReadInt32()];
					byte[] stepKinds = reader.ReadBytes(steps.Length);
					for (int i = 0; i < steps.Length; i++)
					{
						EarthPosition point = ReadPoint(next);
						if (stepKinds[i] == 0)
						{
							steps[i] = new ComplexGeometryStep(point);
						}
						else
						{
							double radius = next();
							steps[i] = new ComplexGeometryArcStep(point, radius, ReadPoint(next), stepKinds[i] == 1);
						}
					}
					return new ComplexGeometry(steps);
				case HolyPolygonKind:
					int count = reader.ReadInt32();
					int[] startIndices = new int[reader.ReadByte()];
					for (int i = 0; i < startIndices.Length; i++)
						startIndices[i] = reader.ReadInt32();
					EarthPosition[] points = ReadPoints(next, count);
					return new HolyPolygonGeometry(points, points[0], startIndices);
				default:
					throw new InvalidDataException("Unknown geometry kind " + kind + ".");
			}
		}

		internal static void WriteGeometryCore(BinaryWriter connectedWriter, Geometry geometry, WriteValue write)
		{
			if (geometry is PolygonGeometry || geometry is PolylineGeometry)
			{
				EarthPosition[] points = ((TwoDimensionalGeometry)geometry).GetPoints();
				connectedWriter.Write(geometry is PolygonGeometry ? PolygonKind : PolylineKind);
				connectedWriter.Write(points.Length);
				WritePoints(write, points);
			}
			else if (geometry is CircleGeometry)
			{
				CircleGeometry circle = (CircleGeometry)geometry;
				connectedWriter.Write(CircleKind);
				WritePoints(write, new EarthPosition[] { circle.Centre });
				write(circle.Radius);
			}
			else if (geometry is ComplexGeometry)
			{
				ComplexGeometryStep[] steps = ((ComplexGeometry)geometry).Steps;
				connectedWriter.Write(StepsKind);
				connectedWriter.Write(steps.Length);
				foreach (ComplexGeometryStep step in steps)
				{
					ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
					connectedWriter.Write(arc == null ? (byte)0 : arc.Clockwise ? (byte)1 : (byte)2);
				}
				foreach (ComplexGeometryStep step in steps)
				{
					WritePoints(write, new EarthPosition[] { step.Point });
					ComplexGeometryArcStep arc = step as ComplexGeometryArcStep;
					if (arc != null)
					{
						write(arc.Radius);
						WritePoints(write, new EarthPosition[] { arc.ToPoint });
					}
				}
			}
			else if (geometry is HolyPolygonGeometry)
			{
				HolyPolygonGeometry holyPolygon = (HolyPolygonGeometry)geometry;
				connectedWriter.Write(HolyPolygonKind);
				connectedWriter.Write(holyPolygon.Points.Length);
				connectedWriter.Write((byte)holyPolygon.StartIndices.Length);
				foreach (int startIndex in holyPolygon.StartIndices)
					connectedWriter.Write(startIndex);
				WritePoints(write, holyPolygon.Points);
			}
			else
			{
				throw new NotSupportedException("Geometry " + geometry.GetType().Name + " cannot be written.");
			}
		}

		static void WritePoints(WriteValue write, EarthPosition[] points)
		{
			foreach (EarthPosition point in points)
			{
				write(point.LongitudeInDegrees);
				write(point.LatitudeInDegrees);
			}
		}
	}
}
