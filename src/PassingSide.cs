namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies passing side.
	/// </summary>
	public enum PassingSide
	{
		/// <summary>
		/// Passing maintains left.
		/// </summary>
		Left = 0,

		/// <summary>
		/// Passing maintains right.
		/// </summary>
		Right = 1
	}
}
