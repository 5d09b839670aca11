/*
 * Decodes a visibility token into a value in metres and an optional compass direction. Tokens
 * ending in KM are kilometres times 1000. Tokens ending in SM are statute miles at 1609.344 m
 * each, and any token with a P prefix is set to 9999. Any other token must start with four digits
 * of metres, optionally followed by a direction or NDV.
 */
using System;
using System.Resources;
using System.Globalization;

namespace Garvelix.Aviation.Weather {
	public class VisibilityInformation {
		
		private CompassPoint direction;
		private bool directionSpecified;
		private float value;

		private VisibilityInformation() {
		}
	
		public float Value {
			get { return value; }	
		}

		public CompassPoint Direction {
			get { return direction; }
		}
		public bool DirectionSpecified {
			get { return directionSpecified; }
		}

		public static VisibilityInformation Parse(string visibilityData) {

			if (visibilityData == null) throw new ArgumentNullException("visibilityData");

			if (visibilityData.EndsWith("KM", StringComparison.InvariantCultureIgnoreCase)) {
				//km
				visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
				int kiloMetres = Int32.Parse(visibilityData, CultureInfo.InvariantCulture);
				return new VisibilityInformation() {value = kiloMetres * 1000};

			} else if (visibilityData.EndsWith("SM")) {
				//statute miles
				VisibilityInformation info = new VisibilityInformation();
				if (visibilityData.StartsWith("P")) {
					info.value = 9999;
				} else if (visibilityData.IndexOf('/') != -1) {
					// SM is removed before splitting, so "3/4SM" gives 3 divided by 4 miles, about
					// 1207 m.
					visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);
					int dividend = Int32.Parse(visibilityData.Substring(0, visibilityData.IndexOf('/')), CultureInfo.InvariantCulture);
					int divisor = Int32.Parse(visibilityData.Substring(visibilityData.IndexOf('/') + 1), CultureInfo.InvariantCulture);
					info.value = ((float)dividend / divisor) * 1609.344f;
				} else {
					// Whole miles: "3SM" gives about 4828 m.
					info.value = Single.Parse(visibilityData.Substring(0, visibilityData.Length - 2), CultureInfo.InvariantCulture) * 1609.344f;
				}
				return info;
			} else {
				//m + optional direction
				if (visibilityData.EndsWith("NDV")) visibilityData = visibilityData.Substring(0, visibilityData.Length - 3);
				// A token shorter than four characters after NDV is removed throws here rather
				// than in the number parse below.
				if (visibilityData.Length < 4) throw new ArgumentException("visibilityData");
				
				float visibilityInMetres = Single.Parse(visibilityData.Substring(0, 4), CultureInfo.InvariantCulture);
				visibilityData = visibilityData.Substring(4);

				VisibilityInformation info = new VisibilityInformation();
				info.value = visibilityInMetres;
				// Example: "4000NE" gives 4000 m with direction NorthEast; an unrecognised suffix
				// leaves DirectionSpecified false.
				if (visibilityData.Length != 0) {
					info.directionSpecified = true;
					switch (visibilityData) {
						case "N": info.direction = CompassPoint.North; break;
						case "E": info.direction = CompassPoint.East; break;
						case "S": info.direction = CompassPoint.South; break;
						case "W": info.direction = CompassPoint.West; break;
						case "NE": info.direction = CompassPoint.NorthEast; break;
						case "SE": info.direction = CompassPoint.SouthEast; break;
						case "NW": info.direction = CompassPoint.NorthWest; break;
						case "SW": info.direction = CompassPoint.SouthWest; break;
						default: info.directionSpecified = false; break;
					}
				}
				return info;
			}
		}

	}



}
