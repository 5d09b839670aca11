using System.Globalization;
using System.Text;

namespace Garvelix.Aviation.Loaders
{
	public static partial class AerodromeLoader
	{
		/// <summary>
		/// Writes traffic levels in the form ParseTrafficLevels reads: comma-separated
		/// "type/level" entries with "/qualifier" where there is one; no levels give "".
		/// </summary>
		private static string FormatTrafficLevels(AirfieldTrafficGuidanceLevel[] levels)
		{
			StringBuilder builder = new StringBuilder();
			foreach (AirfieldTrafficGuidanceLevel level in levels)
			{
				if (builder.Length != 0)
					builder.Append(',');
				builder.Append(((byte)level.Traffic).ToString(CultureInfo.InvariantCulture) + "/" + level.Level.ToPlainString());
				if (level.Qualifier != null)
					builder.Append("/" + level.Qualifier);
			}
			return builder.ToString();
		}
	}
}
