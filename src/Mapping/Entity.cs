using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Garvelix.Mapping
{
	/// <summary>
	/// Something drawn on the map: a named geometry on a map layer.
	/// </summary>
	public abstract class Entity
	{
		private Geometry geometry;

		protected Entity(Geometry geometry)
		{
			this.geometry = geometry;
		}

		public Geometry Geometry
		{
			get { return this.geometry; }
		}

		public virtual string Name
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// The layer index to render this entity on.
		/// </summary>
		public abstract int MapLayer { get; }

		/// <summary>
		/// The entity's position: the position of a point entity, or the position that stands for
		/// a line or outline.
		/// </summary>
		public EarthPosition Position
		{
			get
			{
				PositionGeometry point = this.geometry as PositionGeometry;
				if (point != null)
					return point.Position;
				TwoDimensionalGeometry shape = this.geometry as TwoDimensionalGeometry;
				return shape != null ? shape.GetPosition() : EarthPosition.Unknown;
			}
		}

		/// <summary>
		/// Whether any of the entity lies in the region.
		/// </summary>
		public virtual bool IsInside(EarthClippingRegion clippingRegion)
		{
			TwoDimensionalGeometry shape = this.geometry as TwoDimensionalGeometry;
			if (shape != null)
				return clippingRegion.IntersectsWith(shape.ClippingRegion);
			return clippingRegion.Contains(this.Position);
		}

		/// <summary>
		/// Whether the map should leave the entity out: when it lies outside the region, or when
		/// a line or outline would be drawn smaller than the smallest detail size in pixels.
		/// </summary>
		public virtual bool ShouldCull(EarthClippingRegion clippingRegion, double pixelsPerMile, double scale, float smallestDetailSize)
		{
			if (!this.IsInside(clippingRegion))
				return true;
			TwoDimensionalGeometry shape = this.geometry as TwoDimensionalGeometry;
			return shape != null && shape.LargestDimension * pixelsPerMile < smallestDetailSize;
		}

		protected virtual string GetNameForDisplay()
		{
			return this.Name;
		}

		/// <summary>
		/// Adds what there is to tell about the entity (for the interactivity UI): here its
		/// position; derived entities add their own.
		/// </summary>
		protected virtual void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			if (EarthPosition.IsValid(this.Position))
				information.Add(new KeyValuePair<string, string>("Position", this.Position.ToStringDm(CultureInfo.CurrentCulture, 2)));
		}

		public string ToString(EntityInformationFormattingType formatting)
		{
			List<KeyValuePair<string, string>> information = new List<KeyValuePair<string, string>>();
			this.GetInformation(information, null);
			return GetDescription(this.GetNameForDisplay(), information, formatting);
		}

		public override string ToString()
		{
			return this.GetNameForDisplay();
		}

		/// <summary>
		/// Lays out a description and its lines of information.
		/// </summary>
		public static string GetDescription(string description, List<KeyValuePair<string, string>> lines, EntityInformationFormattingType formatting)
		{
			StringBuilder builder = new StringBuilder(description);
			foreach (KeyValuePair<string, string> line in lines)
				builder.Append("\n" + line.Key + ": " + line.Value);
			return builder.ToString();
		}
	}
}
