using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Internal.
	/// </summary>
	internal struct MagneticDeclinationModelData
	{
		/// <summary>
		/// Fields are named by position only; LineNumber holds the input line the record came from.
		/// </summary>
		public int Field1;
		public int Field2;
		public float Field3;
		public float Field4;
		public float Field5;
		public float Field6;
		public String Irat;
		public int LineNumber;
	}

	/// <summary>
	/// Specifies the magnetic declination warning level.
	/// </summary>
	public enum MagneticDeclinationWarning
	{
		/// <summary>
		/// No warning.
		/// </summary>
		None,

		/// <summary>
		/// Weak force warning.
		/// </summary>
		WeakForce,

		/// <summary>
		/// Very weak force warning.
		/// </summary>
		VeryWeakForce,

		/// <summary>
		/// Pole warning.
		/// </summary>
		Pole
	}
}
