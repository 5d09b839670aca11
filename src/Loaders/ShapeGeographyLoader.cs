using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Mapping;
using System.IO;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// This class provides support for serializing multiple geography features to
	/// a binary container of SKG sections, as supported by Aviation.
	/// </summary>
	public static class ShapeGeographyLoader
	{
		// Useful constants
		const int BINARYKEY = 486739201;

		#region Public methods
		/// <summary>
		/// This method serializes the specified geography entities to the specified stream.
		/// </summary>
		/// <param name="stream">The target stream.</param>
		/// <param name="geography">The source geography.</param>
		public static void WriteBinaryGeography(Stream stream, IEnumerable<GeographyEntity> geography)
		{
			BinaryWriter bw = new BinaryWriter(stream, UTF8Encoding.UTF8);
			bw.Write(BINARYKEY);

			// Compute total clipping region.
			EarthClippingRegion ecrTotal = null;
			// The first region is copied, not kept, so that Union does not change an entity's own
			// clipping region.
			foreach (GeographyEntity entity in geography)
				if (ecrTotal == null)
					ecrTotal = new EarthClippingRegion(entity.Geometry.ClippingRegion.FurthestWest,
                        entity.Geometry.ClippingRegion.FurthestNorth,
                        entity.Geometry.ClippingRegion.FurthestEast,
                        entity.Geometry.ClippingRegion.FurthestSouth);
				else
					ecrTotal.Union(entity.Geometry.ClippingRegion);
			// With no entities the header still carries a zero-sized region, which keeps the
			// layout fixed for the reader.
			if (ecrTotal == null)
				ecrTotal = new EarthClippingRegion(0,0,0,0);

			// Write total clipping region
			bw.Write(ecrTotal.FurthestWest);
			bw.Write(ecrTotal.FurthestNorth);
			bw.Write(ecrTotal.FurthestEast);
			bw.Write(ecrTotal.FurthestSouth);

			// Each call writes one section and skips types with no entities; the reader handles
			// sections in any order.
			WriteGeographyCore(bw, geography, ShapeGeographyType.SceneryLabel);
			WriteGeographyCore(bw, geography, ShapeGeographyType.GroundCover);
			WriteGeographyCore(bw, geography, ShapeGeographyType.River);
			WriteGeographyCore(bw, geography, ShapeGeographyType.Road);
			WriteGeographyCore(bw, geography, ShapeGeographyType.Railway);
			WriteGeographyCore(bw, geography, ShapeGeographyType.BuiltUp);
			WriteGeographyCore(bw, geography, ShapeGeographyType.Sand);
			WriteGeographyCore(bw, geography, ShapeGeographyType.Land);
		}

		/// <summary>
		/// This method deserializes geography entities from the specified stream.
		/// </summary>
		/// <param name="filename">The name of the file that this stream came from.</param>
		/// <param name="stream">The source stream.</param>
		/// <param name="clippingRegion">The clipping region to provide with each entity, to allow
		/// it to be clipped or spatially indexed; may be <c>null</c>.</param>
		/// <param name="enforceLineComplexity">The minimum on-screen complexity reduction to apply
		/// to forced lines (like coastlines) in the file.</param>
		/// <returns>A package of the entities read, or <c>null</c> if the stream is not in this format.</returns>
		public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, EarthClippingRegion clippingRegion, float enforceLineComplexity)
		{
			return ReadBinaryGeography(filename, stream, clippingRegion, enforceLineComplexity, false);
		}

		/// <summary>
		/// This method deserializes geography entities from the specified stream.
		/// </summary>
		/// <param name="filename">The name of the file that this stream came from.</param>
		/// <param name="stream">The source stream.</param>
		/// <param name="clippingRegion">The clipping region to provide with each entity, to allow
		/// it to be clipped or spatially indexed; may be <c>null</c>.</param>
		/// <param name="enforceLineComplexity">The minimum on-screen complexity reduction to apply
		/// to forced lines (like coastlines) in the file.</param>
		/// <param name="tileOptimized">Indicates whether a tile optimization is being performed.</param>
		/// <returns>A package of the entities read, or <c>null</c> if the stream is not in this format.</returns>
		public static EntityPackage<GeographyEntity> ReadBinaryGeography(string filename, Stream stream, EarthClippingRegion clippingRegion, float enforceLineComplexity, bool tileOptimized)
		{
			// Fewer than four bytes cannot hold the key, so such a stream is reported as not in
			// this format.
			if (stream.Length < 4)
				return null;

			BinaryReader br = new BinaryReader(stream, UTF8Encoding.UTF8);

			int key = br.ReadInt32();
			// A key mismatch returns null so the caller can try other formats on the same stream.
			if (key != BINARYKEY)
				return null;

			List<GeographyEntity> result = new List<GeographyEntity>();

			EarthClippingRegion ecrTotal = new EarthClippingRegion(
				br.ReadDouble(),
				br.ReadDouble(),
				br.ReadDouble(),
				br.ReadDouble());

			// If the whole file lies outside the requested region, no section is read and an empty
			// package is returned, not null; null is kept for streams that are not in this format.
			if (clippingRegion != null && !clippingRegion.IntersectsWith(ecrTotal))
				return new EntityPackage<GeographyEntity>(result.ToArray());

			// The body is a series of sections, each holding an int type, an int byte count, and
			// that many bytes of SKG data, read until the end of the stream.
			while (stream.Position < stream.Length)
			{
				ShapeGeographyType type = (ShapeGeographyType)br.ReadInt32();
				int byteCount = br.ReadInt32();
				// The position is taken as an int, so offsets beyond int.MaxValue would not fit.
				int start = (int)stream.Position;
				EntityPackage<GeographyEntity> ep;
				switch (type)
				{
					case ShapeGeographyType.SceneryLabel:
						ep = SkgLoader.LoadGeography(SkgEntityType.SceneryLabel, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.GroundCover:
						ep = SkgLoader.LoadGeography(SkgEntityType.GroundCover, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.River:
						ep = SkgLoader.LoadGeography(SkgEntityType.River2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.Road:
						ep = SkgLoader.LoadGeography(SkgEntityType.Road2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.Railway:
						ep = SkgLoader.LoadGeography(SkgEntityType.Railway2, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.BuiltUp:
						ep = SkgLoader.LoadGeography(SkgEntityType.BuiltUp, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.Sand:
						ep = SkgLoader.LoadGeography(SkgEntityType.Sand, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
							result.AddRange(ep.Entities);
						break;
					case ShapeGeographyType.Land:
						ep = SkgLoader.LoadGeography(SkgEntityType.Land, stream, clippingRegion, enforceLineComplexity, tileOptimized);
						if (ep != null)
						{
							foreach (GeographyEntity entity in ep.Entities)
							{
								TerrainGeography land = (TerrainGeography)entity;
								// Land entities from this container are marked for the local view
								// only.
								land.Clipping = TerrainClipping.LocalViewOnly;
							}
							result.AddRange(ep.Entities);
						}
						break;
				}
				// Seeking past the declared byte count keeps the reader in step with the next
				// section even when the type is unknown and skipped, or when the SKG loader reads
				// less than the whole section.
				stream.Seek(start+byteCount, SeekOrigin.Begin);
			}
			return new EntityPackage<GeographyEntity>(result.ToArray());
		}
		#endregion

		#region Private methods
		static List<GeographyEntity> GetGeographyOfType(IEnumerable<GeographyEntity> geography, ShapeGeographyType type)
		{
			Type target;
			switch (type)
			{
				case ShapeGeographyType.SceneryLabel:
					target = typeof(NameLine);
					break;
				case ShapeGeographyType.GroundCover:
					target = typeof(GroundCover);
					break;
				case ShapeGeographyType.River:
					target = typeof(River);
					break;
				case ShapeGeographyType.Road:
					target = typeof(Road);
					break;
				case ShapeGeographyType.Railway:
					target = typeof(Railway);
					break;
				case ShapeGeographyType.BuiltUp:
					target = typeof(BuiltUpGeography);
					break;
				case ShapeGeographyType.Sand:
					target = typeof(Sand);
					break;
				case ShapeGeographyType.Land:
					target = typeof(TerrainGeography);
					break;
				default:
					throw new NotSupportedException();
			}

			List<GeographyEntity> result = new List<GeographyEntity>();
			foreach (GeographyEntity entity in geography)
				if (entity.GetType() == target) // Exactly this type of entity
					result.Add(entity);
			return result;
		}

		static void WriteGeographyCore(BinaryWriter coreWriter, IEnumerable<GeographyEntity> input, ShapeGeographyType type)
		{
			// Filter for target type
			List<GeographyEntity> geographyOfType = GetGeographyOfType(input, type);
			// Empty types write nothing at all, not even a zero-length section.
			if (geographyOfType.Count == 0)
				return;

			// Write type
			coreWriter.Write((int)type);

			// Write all to temporary stream
			byte[] bytes;
			// The section is buffered in memory first because its byte count has to come before
			// its data.
			using (MemoryStream core = new MemoryStream())
			{
				SkgLoader.WriteGeography(core, geographyOfType);
				bytes = core.ToArray();
			}
			// Write byte count
			coreWriter.Write(bytes.Length);
			coreWriter.Write(bytes);
		}
		#endregion
	}
}
