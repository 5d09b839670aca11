/*
 * Decodes a runway visual range group into a runway identifier, one or two distances in metres
 * with more-than or less-than qualifiers, and a tendency. Parse works from the outside in: the
 * leading R, the runway up to '/', a trailing FT unit, a trailing tendency letter, an optional V
 * upper value and finally the lower value. Each step sees only what the earlier steps left.
 */
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather {

	public class RunwayVisualRange {

		private string runwayIdentifier;
		private double valueInMetres, upperValueInMetres;
		private RunwayVisualRangeValueQuantifier upperValueQuantifier;
		private RunwayVisualRangeValueQuantifier valueQuantifier;
		private RunwayVisualRangeTendency tendency;

		private RunwayVisualRange() {
		}

		/// <summary>
		/// Reads a runway visual range group of the form
		/// R&lt;runway&gt;/[P|M]value[V[P|M]value][U|D|N][FT]. It returns null when a number can't
		/// be read.
		/// </summary>
		internal static RunwayVisualRange Parse(string data) {

			data = data.Substring(1);
			
			// Example: "R24L/M0600V1000U" gives runway "24L", tendency Up, an upper value of
			// exactly 1000 and a lower value of less than 600.
			string runwayIdentifier = data.Substring(0, data.IndexOf('/'));
			
			string visibilityData = data.Substring(data.IndexOf('/') + 1);

			// The unit is stripped first, so a tendency letter is found only when it comes before
			// FT.
			bool feet = visibilityData.EndsWith("FT");
			if (feet) visibilityData = visibilityData.Substring(0, visibilityData.Length - 2);

			RunwayVisualRangeTendency tendency = RunwayVisualRangeTendency.NoChange;
			if (visibilityData.EndsWith("N")) {
				visibilityData = visibilityData.Substring(0, visibilityData.Length - 1);
			} else if (visibilityData.EndsWith("U")) {
				tendency = RunwayVisualRangeTendency.Up;
				visibilityData = visibilityData.Substring(0, visibilityData.Length - 1);
			} else if (visibilityData.EndsWith("D")) {
				tendency = RunwayVisualRangeTendency.Down;
				visibilityData = visibilityData.Substring(0, visibilityData.Length - 1);
			}
			
			// NaN marks that no upper value was given, and its qualifier then stays Exactly.
			double upperVisibilityInMetres = Double.NaN;
			RunwayVisualRangeValueQuantifier upperQuantifier = RunwayVisualRangeValueQuantifier.Exactly;
			if (visibilityData.IndexOf('V') != -1) {
				string visibilityString = visibilityData.Substring(visibilityData.IndexOf('V') + 1);
				if (visibilityString.StartsWith("P") || visibilityString.StartsWith("M")) {
					upperQuantifier = visibilityString.StartsWith("P") ? RunwayVisualRangeValueQuantifier.MoreThan : RunwayVisualRangeValueQuantifier.LessThan;
					visibilityString = visibilityString.Substring(1);
				}
				// Any unreadable number makes the whole group null rather than a partial result.
				if (!TryParseDouble(visibilityString, out upperVisibilityInMetres)) return null;
				// Feet become metres at 0.3048 each, so 2000FT gives 609.6 m.
				if (feet) upperVisibilityInMetres *= 0.3048;
				// The lower value is whatever remains before the V.
				visibilityData = visibilityData.Substring(0, visibilityData.IndexOf('V'));
			}

			RunwayVisualRangeValueQuantifier quantifier = RunwayVisualRangeValueQuantifier.Exactly;
			if (visibilityData.StartsWith("P") || visibilityData.StartsWith("M")) {
				quantifier = visibilityData.StartsWith("P") ? RunwayVisualRangeValueQuantifier.MoreThan : RunwayVisualRangeValueQuantifier.LessThan;
				visibilityData = visibilityData.Substring(1);
			}

			double visibilityInMetres;
			if (!TryParseDouble(visibilityData, out visibilityInMetres)) return null;
			if (feet) visibilityInMetres *= 0.3048;

			return new RunwayVisualRange() {
				RunwayIdentifier = runwayIdentifier,
				UpperValueQuantifier = upperQuantifier,
				UpperValueInMetres = upperVisibilityInMetres,
				ValueQuantifier = quantifier,
				ValueInMetres = visibilityInMetres,
				Tendency = tendency
			};

		}
	
		/// <summary>
		/// Catches any parse failure, sets result to NaN and returns false instead of throwing.
		/// </summary>
		private static bool TryParseDouble(string input, out double result) {
			try {
				result = Double.Parse(input, CultureInfo.InvariantCulture);
				return true;	
			} catch {
				result = Double.NaN;
				return false;
			}
		}

		public string RunwayIdentifier {
			get { return runwayIdentifier; }
			private set { runwayIdentifier = value; }
		}

		public double ValueInMetres {
			get { return valueInMetres; }
			private set { valueInMetres = value; }
		}

		public double UpperValueInMetres {
			get { return upperValueInMetres; }
			private set { upperValueInMetres = value; }
		}

		public RunwayVisualRangeValueQuantifier UpperValueQuantifier {
			get { return upperValueQuantifier; }
			private set { upperValueQuantifier = value; }
		}

		public RunwayVisualRangeValueQuantifier ValueQuantifier {
			get { return valueQuantifier; }
			private set { valueQuantifier = value; }
		}

		public RunwayVisualRangeTendency Tendency {
			get { return tendency; }
			private set { tendency = value; }
		}

	}

}
