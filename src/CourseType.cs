namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies the type of a course.
	/// </summary>
	public enum CourseType
	{
		/// <summary>
		/// Rhumb line.
		/// </summary>
		RhumbLine = 0,

		/// <summary>
		/// Great circle.
		/// </summary>
		GreatCircle = 1
	}
}
