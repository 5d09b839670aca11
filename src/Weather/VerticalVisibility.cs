/*
 * Reads a VV group as hundreds of feet after removing VV and any trailing CB or TCU; "VV003" gives
 * 3, while "VV///" keeps the field at -1.
 */
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather {
	public class VerticalVisibility {

		public int VisibilityHundredsOfFeet = -1;

		internal static VerticalVisibility Parse(string part) {

			part = part.Substring(2);
			if (part.EndsWith("CB")) part = part.Substring(0, part.Length - 2);
			if (part.EndsWith("TCU")) part = part.Substring(0, part.Length - 3);
			if (part == "///") {
				return new VerticalVisibility();
			} else {
				return new VerticalVisibility() { VisibilityHundredsOfFeet = Int32.Parse(part, CultureInfo.InvariantCulture) };
			}
		}

	}
	
}
