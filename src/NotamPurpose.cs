namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the purpose of a NOTAM.
	/// </summary>
	public enum NotamPurpose
	{
		/// <summary>
		/// Unknown purpose.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Purpose N.
		/// </summary>
		N = 1,
		
		/// <summary>
		/// Purpose B.
		/// </summary>
		B = 2,
		
		/// <summary>
		/// Purpose O.
		/// </summary>
		O,
		
		/// <summary>
		/// Purpose M.
		/// </summary>
		M,
		
		/// <summary>
		/// Checklist.
		/// </summary>
		Checklist,
		
		/// <summary>
		/// Combination of NOTAM purposes.
		/// </summary>
		BO,
		/// <summary>
		/// Combined purposes follow BO, one enum value per combination rather than flags, so they
		/// cannot be mixed with a bitwise OR.
		/// </summary>
		NB,
		NBO
	}
}
