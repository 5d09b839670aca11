namespace Garvelix.Mapping
{
	/// <summary>
	/// Where a map places the label of a polygon.
	/// </summary>
	public enum GeometryLabelHint
	{
		/// <summary>
		/// No preference.
		/// </summary>
		None
	}
}
