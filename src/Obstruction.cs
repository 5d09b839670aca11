using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A man-made obstruction to flight, such as a mast, with the altitude of its top.
	/// </summary>
	public class Obstruction : Entity
	{
		private int altitude;
		private ObstructionType type;
		private ObstructionLit lit;

		/// <summary>
		/// Creates an obstruction whose top is at the given altitude in feet above mean sea level.
		/// </summary>
		public Obstruction(EarthPosition position, int altitude, ObstructionType type, ObstructionLit lit)
			: base(new PositionGeometry(position))
		{
			this.altitude = altitude;
			this.type = type;
			this.lit = lit;
		}

		/// <summary>
		/// The altitude of the top in feet above mean sea level.
		/// </summary>
		public int Altitude
		{
			get { return this.altitude; }
		}

		public ObstructionType Type
		{
			get { return this.type; }
		}

		public ObstructionLit Lit
		{
			get { return this.lit; }
		}

		public override string Name
		{
			get { return GetFriendlyEnum(typeof(ObstructionType), this.type); }
		}

		public override int MapLayer
		{
			get { return 30; }
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);
			information.Add(new KeyValuePair<string, string>("Altitude", FormattingOptions.Default.FormatVerticalDistance(this.altitude)));
			information.Add(new KeyValuePair<string, string>("Lit", GetFriendlyEnum(typeof(ObstructionLit), this.lit)));
		}

		/// <summary>
		/// The text of an enum value's [Description] attribute, or else the value's name.
		/// </summary>
		public static string GetFriendlyEnum(Type enumType, object value)
		{
			string name = Enum.GetName(enumType, value);
			if (name == null)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			FieldInfo field = enumType.GetField(name);
			DescriptionAttribute description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
			return description != null ? description.Description : name;
		}
	}
}
