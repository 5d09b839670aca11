using System;

namespace Garvelix.Mapping
{
	/// <summary>
	/// The vertical limits of an entity: its bottom and top, each with an optional highest value
	/// (BottomMax, TopMax; Invalid when not given).
	/// </summary>
	public class VerticalGeometry
	{
		private VerticalPosition bottom;
		private VerticalPosition bottomMax;
		private VerticalPosition top;
		private VerticalPosition topMax;

		public VerticalGeometry(VerticalPosition bottom, VerticalPosition top)
			: this(bottom, VerticalPosition.Invalid, top, VerticalPosition.Invalid)
		{
		}

		/// <summary>
		/// Throws an ArgumentException when the bottom is above the top.
		/// </summary>
		public VerticalGeometry(VerticalPosition bottom, VerticalPosition bottomMax, VerticalPosition top, VerticalPosition topMax)
		{
			if (bottom.GetAltitude(0) > top.GetAltitude(0))
				throw new ArgumentException("The bottom " + bottom + " is above the top " + top + ".");
			this.bottom = bottom;
			this.bottomMax = bottomMax;
			this.top = top;
			this.topMax = topMax;
		}

		public VerticalPosition Bottom
		{
			get { return this.bottom; }
		}

		public VerticalPosition BottomMax
		{
			get { return this.bottomMax; }
		}

		public VerticalPosition Top
		{
			get { return this.top; }
		}

		public VerticalPosition TopMax
		{
			get { return this.topMax; }
		}

		/// <summary>
		/// The limits as a VFR chart writes them, e.g. "SFC-FL065".
		/// </summary>
		public string ToFriendlyVfrString()
		{
			return this.bottom.ToString() + "-" + this.top.ToString();
		}
	}
}
