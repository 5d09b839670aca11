using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// The float-precision form of SkgLoader's geometry: the same layout, with the coordinates
	/// stored as floats (see SkgLoader).
	/// </summary>
	public static class FloatGeometryLoader
	{
		/// <summary>
		/// Reads a geometry whose coordinates are floats in the data block, from the cursor on.
		/// </summary>
		public static Geometry ReadGeometry7(BinaryReader reader, EarthClippingRegion region, float[] data, ref int pointer, float enforceLineComplexity)
		{
			int cursor = pointer;
			Geometry geometry = SkgLoader.ReadGeometryCore(reader, delegate { return data[cursor++]; }, enforceLineComplexity);
			pointer = cursor;
			return geometry;
		}

		/// <summary>
		/// Writes the vertical limits and the geometry's layout to the connected writer, and its
		/// coordinates as floats to the disconnected one.
		/// </summary>
		public static void WriteGeometryFloats(BinaryWriter connectedWriter, BinaryWriter disconnectedWriter, Geometry geometry, VerticalGeometry verticalGeometry)
		{
			SkgLoader.WriteVerticalGeometry(connectedWriter, verticalGeometry);
			SkgLoader.WriteGeometryCore(connectedWriter, geometry, delegate(double value) { disconnectedWriter.Write((float)value); });
		}
	}
}
