namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines what special labels have to be drawn on a navigation segment.
	/// </summary>
	public enum VerticalNavigationLabel
	{
		/// <summary>
		/// No label.
		/// </summary>
		None,

		/// <summary>
		/// Top of climb.
		/// </summary>
		TopOfClimb,

		/// <summary>
		/// Top of descent.
		/// </summary>
		TopOfDescent,

		/// <summary>
		/// Bottom of climb.
		/// </summary>
		BottomOfClimb,

		/// <summary>
		/// Bottom of descent.
		/// </summary>
		BottomOfDescent
	}
}
