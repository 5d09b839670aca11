namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a fuel type.
	/// </summary>
	public enum FuelType : byte
	{
		/// <summary>
		/// Av Gas 100LL.
		/// </summary>
		AvGas100LL = 0x00,

		/// <summary>
		/// Jet A.
		/// </summary>
		JetA = 0x01,

		/// <summary>
		/// Mogas.
		/// </summary>
		Mogas = 0x02,

		/// <summary>
		/// Av Gas 91UL.
		/// </summary>
		AvGasUL91 = 0x03,

		/// <summary>
		/// No fuel.
		/// </summary>
		None = 0xFF
	}
}
