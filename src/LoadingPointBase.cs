namespace Garvelix.Aviation
{
	/// <summary>
	/// A place in an aircraft where weight is loaded, with its lever arms (longitudinal and
	/// lateral) and the value it holds unless a journey says otherwise.
	/// </summary>
	public abstract class LoadingPointBase
	{
		private string name;
		private double leverArmLon;
		private double leverArmLat;
		private double defaultValue;
		private Aircraft aircraft;

		protected LoadingPointBase(string name, double leverArmLon, double leverArmLat, double defaultValue)
		{
			this.name = name;
			this.leverArmLon = leverArmLon;
			this.leverArmLat = leverArmLat;
			this.defaultValue = defaultValue;
		}

		public string Name
		{
			get { return this.name; }
		}

		public double LeverArmLon
		{
			get { return this.leverArmLon; }
		}

		public double LeverArmLat
		{
			get { return this.leverArmLat; }
		}

		public double DefaultValue
		{
			get { return this.defaultValue; }
		}

		/// <summary>
		/// The aircraft whose loading points hold this one; set by the aircraft's collection.
		/// </summary>
		public Aircraft Aircraft
		{
			get { return this.aircraft; }
			internal set { this.aircraft = value; }
		}
	}
}
