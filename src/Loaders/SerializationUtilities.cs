using System.Collections;
using System.Collections.Generic;
using System.Globalization;
namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// This class provides utility methods for serializing Aviation format values to 
	/// a more decomposed form.
	/// </summary>
	public static class SerializationUtilities
	{
		/// <summary>
		/// Determines the number of elements of the specified enumerable.
		/// </summary>
		/// <param name="ie">The target enumerable.</param>
		/// <returns>The number of elements in the target enumerable.</returns>
		public static int GetEnumCount(this IEnumerable ie)
		{
			int count = 0;
			// The enumerator is not disposed, and a sequence that never ends will keep this loop
			// running forever.
			IEnumerator enumer = ie.GetEnumerator();
			while (enumer.MoveNext())
				count++;
			return count;
		}

		/// <summary>
		/// Determines the number of elements of the specified generic enumerable.
		/// </summary>
		/// <typeparam name="T">The element type.</typeparam>
		/// <param name="ie">The target enumerable.</param>
		/// <returns>The number of elements in the target enumerable.</returns>
		public static int GetEnumCount<T>(this IEnumerable<T> ie)
		{
			// Arrays and lists report their count directly, which avoids a full enumeration; any
			// other sequence is walked once from start to end.
			T[] iearray = ie as T[];
			if (iearray != null)
				return iearray.Length;
			List<T> ielist = ie as List<T>;
			if (ielist != null)
				return ielist.Count;
			int count = 0;
			IEnumerator enumer = ie.GetEnumerator();
			while (enumer.MoveNext())
				count++;
			return count;
		}

		/// <summary>
		/// This method converts a specified value to a string with two decimal places
		/// according to the rules used for serializing to the Aviation formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <returns>A <see langword="string"/> representation of <paramref name="value"/>.</returns>
		
		public static string ConvertToString(this float value)
		{
			return ConvertToString(value, 2);
		}

		/// <summary>
		/// This method converts a specified value and number of decimal places to a string
		/// according to the rules used for serializing to the Aviation formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <param name="decimalPlaces">The number of decimal places to use.</param>
		/// <returns>A <see langword="string"/> representation of <paramref name="value"/>.</returns>

		public static string ConvertToString(float value, int decimalPlaces)
		{
			if(float.IsNaN(value))
				return string.Empty;
			// NaN is written as an empty string so that ParseFloat can read it back as NaN;
			// infinities are not caught here and are formatted by the runtime as usual.
			return value.ToString("f"+decimalPlaces.ToString(CultureInfo.InvariantCulture),CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This method converts a specified string to a floating point value
		/// according to the rules of the Aviation serialization formats.
		/// </summary>
		/// <param name="value">The target string.</param>
		/// <returns>A <see cref="float"/> representation of <paramref name="value"/>.</returns>

		public static float ParseFloat(string value)
		{
			// An empty string is the serialized form of NaN, which keeps the round trip with
			// ConvertToString intact; a null string throws here instead of returning NaN.
			if(value.Length==0)
				return float.NaN;
			// The invariant culture keeps "." as the decimal separator, so a file written on one
			// machine reads the same on a machine with a comma-decimal culture.
			return float.Parse(value,CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This method converts a specified value to a string with two decimal places
		/// according to the rules used for serializing to the Aviation formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <returns>A <see langword="string"/> representation of <paramref name="value"/>.</returns>

		public static string ConvertToString(this double value)
		{
			// NaN is caught before delegating because the two-argument overload has no NaN check
			// of its own.
			if(double.IsNaN(value))
				return string.Empty;
			return ConvertToString(value,2);
		}

		/// <summary>
		/// This method converts a specified value and number of decimal places to a string
		/// according to the rules used for serializing to the Aviation formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <param name="decimalPlaces">The number of decimal places to use.</param>
		/// <returns>A <see langword="string"/> representation of <paramref name="value"/>.</returns>

		public static string ConvertToString(double value, int decimalPlaces)
		{
			// Fixed-point format rounds to the given places, so 3.14159 with 2 places is written
			// as "3.14" and the lost digits do not come back on parsing; NaN reaches this overload
			// only through direct calls.
			return value.ToString("f"+decimalPlaces.ToString(CultureInfo.InvariantCulture),CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This method converts a specified string to a floating point value
		/// according to the rules of the Aviation serialization formats.
		/// </summary>
		/// <param name="value">The target string.</param>
		/// <returns>A <see cref="double"/> representation of <paramref name="value"/>.</returns>

		public static double ParseDouble(string value)
		{
			if(value.Length==0)
				return double.NaN;
			return double.Parse(value,CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This method converts a specified decimal value to a string
		/// according to the rules of the Aviation serialization formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <returns>A <see cref="string"/> representation of <paramref name="value"/>.</returns>

		public static string ConvertToString(decimal value)
		{
			return ConvertToString(value,2);
		}

		/// <summary>
		/// This method converts a specified decimal value to a string
		/// according to the rules of the Aviation serialization formats.
		/// </summary>
		/// <param name="value">The target value.</param>
		/// <param name="decimalPlaces">The number of decimal places to use in the resulting string.</param>
		/// <returns>A <see cref="string"/> representation of <paramref name="value"/>.</returns>

		public static string ConvertToString(decimal value, int decimalPlaces)
		{
			return value.ToString("f"+decimalPlaces.ToString(CultureInfo.InvariantCulture),CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// This method converts a specified string to a decimal value
		/// according to the rules of the Aviation serialization formats.
		/// </summary>
		/// <param name="value">The target string.</param>
		/// <returns>A <see cref="decimal"/> representation of <paramref name="value"/>.</returns>

		public static decimal ParseDecimal(string value)
		{
			// Unlike ParseFloat and ParseDouble, an empty string has no special meaning here, and
			// decimal.Parse throws on it.
			return decimal.Parse(value,CultureInfo.InvariantCulture);
		}
	}
}
