namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the type of traffic that the NOTAM should be visible to.
	/// </summary>
	public enum NotamTraffic2
	{
		/// <summary>
		/// Unknown traffic.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Select if the NOTAM is only applicable to IFR traffic.
		/// </summary>
		Ifr = 1,

		/// <summary>
		/// Select if the NOTAM is only applicable to VFR traffic.
		/// </summary>
		Vfr,

		/// <summary>
		/// Select if the NOTAM is applicable to both IFR and VFR traffic.
		/// </summary>
		IfrVfr,

		/// <summary>
		/// Checklist.
		/// </summary>
		Checklist
	}
}
