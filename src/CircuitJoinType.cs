namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a circuit join type.
	/// </summary>
	public enum CircuitJoinType : byte
	{
		/// <summary>
		/// Downwind.
		/// </summary>
		Downwind = 0x00,
		
		/// <summary>
		/// Base.
		/// </summary>
		Base = 0x01,
		
		/// <summary>
		/// Long finals.
		/// </summary>
		LongFinals = 0x02,
		
		/// <summary>
		/// Standard overhead.
		/// </summary>
		StandardOverhead = 0x03,
		
		/// <summary>
		/// Standard entry 45 degrees to downwind
		/// </summary>
		StandardDownwind45 = 0x04,
		
		/// <summary>
		/// Standard entry 90 degrees to downwind
		/// </summary>
		StandardDownwind90 = 0x05
	}
}
