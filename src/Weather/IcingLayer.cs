/*
 * Decodes a six-character icing group that starts with '6' into an intensity code, a base height
 * and a layer thickness, and renders them as text. The private constructor leaves Parse as the
 * only way to build an instance.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Garvelix.Aviation.Weather {
	public class IcingLayer {
		
		private IcingIntensity intensity;
		private int baseInFeet;
		private int thicknessInFeet;

		private IcingLayer() {
		}
	
		public IcingIntensity Intensity {
			get { return intensity; }	
		}

		public int BaseInFeet {
			get { return baseInFeet; }	
		}

		public int ThicknessInFeet {
			get { return thicknessInFeet; }	
		}

		public static IcingLayer Parse(string icing) {

			if (icing.Length != 6 || icing[0] != '6') throw new ArgumentException("icing");

			// Digit 1 is the intensity, digits 2-4 are the base in hundreds of feet and digit 5 is
			// the thickness in thousands. For example, "621505" gives intensity 2, a base of 15000
			// ft and a thickness of 5000 ft.
			return new IcingLayer() {
				intensity = (IcingIntensity)Int32.Parse(icing.Substring(1, 1), CultureInfo.InvariantCulture),
				baseInFeet = Int32.Parse(icing.Substring(2, 3), CultureInfo.InvariantCulture) * 100,
				thicknessInFeet = Int32.Parse(icing.Substring(5, 1), CultureInfo.InvariantCulture) * 1000
			};
		}

		public override string ToString() {
			string friendlyText = Obstruction.GetFriendlyEnum(typeof(IcingIntensity), Intensity) +
					" from " + FormattingOptions.Default.FormatVerticalDistance(BaseInFeet);
			// A thickness digit of 0 is shown as a layer that reaches the cloud top.
			if (ThicknessInFeet == 0) {
				friendlyText += " to top of cloud";
			} else {
				friendlyText += ", thickness " + FormattingOptions.Default.FormatVerticalDistance(ThicknessInFeet);
			}
			return friendlyText;
		}

	}

	

}
