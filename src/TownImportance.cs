namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the scales below which a town is shown.
	/// </summary>
	public enum TownImportance : byte
	{
		/// <summary>
		/// Values start at 1, so a default of zero matches no member.
		/// </summary>
		ShowBelow2Mil = 1,

		ShowBelow1Mil = 2,

		ShowBelow750k = 3,

		ShowBelow500k = 4,

		ShowBelow350k = 5,

		ShowBelow250k = 6,

		ShowBelow100k = 7
	}
}
