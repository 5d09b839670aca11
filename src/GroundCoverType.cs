namespace Garvelix.Aviation
{
	/// <summary>
	/// Defines the type of ground cover in a LocalGroundCover object.
	/// </summary>
	public enum GroundCoverType : byte
	{
		/// <summary>
		/// Lava Flow.
		/// </summary>
		LavaFlow,

		/// <summary>
		/// Desert.
		/// </summary>
		Desert,

		/// <summary>
		/// Glacier.
		/// </summary>
		Glacier,

		/// <summary>
		/// Ice Cap.
		/// </summary>
		IceCap,

		/// <summary>
		/// Inland Water Body.
		/// </summary>
		InlandWaterBody,

		/// <summary>
		/// Sand.
		/// </summary>
		Sand,

		/// <summary>
		/// Trees.
		/// </summary>
		Trees,

		/// <summary>
		/// Sea.
		/// </summary>
		Sea,

		/// <summary>
		/// Urban.
		/// </summary>
		Urban,

		/// <summary>
		/// Inland Water River.
		/// </summary>
		InlandWaterRiver
	}
}
