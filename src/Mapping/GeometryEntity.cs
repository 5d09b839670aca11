namespace Garvelix.Mapping
{
	/// <summary>
	/// An entity with a line or outline, and vertical limits where it has them.
	/// </summary>
	public abstract class GeometryEntity : Entity
	{
		private VerticalGeometry verticalGeometry;

		protected GeometryEntity(TwoDimensionalGeometry geometry)
			: base(geometry)
		{
		}

		public new TwoDimensionalGeometry Geometry
		{
			get { return (TwoDimensionalGeometry)base.Geometry; }
		}

		public virtual VerticalGeometry VerticalGeometry
		{
			get { return this.verticalGeometry; }
			set { this.verticalGeometry = value; }
		}
	}
}
