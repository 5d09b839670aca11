namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides access to a detail entity with a geographic border.
	/// </summary>
	public interface IAirfieldDetailBorder
	{
		/// <summary>
		/// Gets the type of the border of this detail.
		/// </summary>
		/// <value>The type of a border.</value>
		AirfieldSurfaceBorderType Border { get; }
	}
}
