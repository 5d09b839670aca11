using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies a scenery label.
	/// </summary>
	public enum SceneryLabelType : byte
	{
		/// <summary>
		/// Landscape size 1.
		/// </summary>
		Landscape1,

		/// <summary>
		/// Landscape size 2.
		/// </summary>
		Landscape2,

		/// <summary>
		/// Landscape size 3.
		/// </summary>
		Landscape3,

		/// <summary>
		/// Landscape size 4.
		/// </summary>
		Landscape4,

		/// <summary>
		/// Landscape size 5.
		/// </summary>
		Landscape5,

		/// <summary>
		/// Landscape size 6.
		/// </summary>
		Landscape6,

		/// <summary>
		/// Waterscape size 1.
		/// </summary>
		Waterscape1,

		/// <summary>
		/// Waterscape size 2.
		/// </summary>
		Waterscape2,

		/// <summary>
		/// Waterscape size 3.
		/// </summary>
		Waterscape3,

		/// <summary>
		/// Waterscape size 4.
		/// </summary>
		Waterscape4,

		/// <summary>
		/// Waterscape size 5.
		/// </summary>
		Waterscape5,

		/// <summary>
		/// Waterscape size 6.
		/// </summary>
		Waterscape6,

		/// <summary>
		/// River size 1.
		/// </summary>
		River1,

		/// <summary>
		/// River size 2.
		/// </summary>
		River2,

		/// <summary>
		/// River size 3.
		/// </summary>
		River3,

		/// <summary>
		/// Mountain summit.
		/// </summary>
		MountainSummit,

		/// <summary>
		/// Country.
		/// </summary>
		Country
	}
}
