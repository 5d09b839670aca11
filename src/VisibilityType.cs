namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a unit of measurement for visibility.
	/// </summary>
	public enum VisibilityType
	{
		/// <summary>
		/// Metres.
		/// </summary>
		Metres = 0,

		/// <summary>
		/// Statute miles.
		/// </summary>
		StatuteMiles = 1
	}
}
