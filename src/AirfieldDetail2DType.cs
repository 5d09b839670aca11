/*
 * Names the kinds of two-dimensional airfield detail as byte values, with numbered reserved
 * members and 255 kept for an unknown kind.
 */
namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of an airfield detail 2D.
	/// </summary>
	public enum AirfieldDetail2DType : byte
	{
		Surface = 0,
		Building = 1,
		YellowMarking = 2,
		MainPerimeter = 3,
		SignalSquare = 4,
		BorderedSurface = 5,
		BorderLine = 6,
		LineLabel = 7,
		Hold = 8,
		TaxiwayCentreline = 9,
		NoiseSensitiveArea = 10,
		ReservedString1 = 11,
		ReservedString2 = 12,
		ReservedString3 = 13,
		ReservedByte1 = 14,
		ReservedByte2 = 15,
		ReservedByte3 = 16,
		ReservedByteString1 = 17,
		ReservedByteString2 = 18,
		ReservedByteString3 = 19,
		ReservedEmpty1 = 20,
		ReservedEmpty2 = 21,
		ReservedEmpty3 = 22,
		/// <summary>
		/// The values go from 22 to 24 here, so no member has 23.
		/// </summary>
		TrafficGuidance = 24,

		/// <summary>
		/// 255 is the largest value the byte type can hold.
		/// </summary>
		Unknown = 255
	}
}
