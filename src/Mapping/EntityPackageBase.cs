namespace Garvelix.Mapping
{
	/// <summary>
	/// The data loaded from one file, with the name of that file and whether it is the user's own.
	/// </summary>
	public abstract class EntityPackageBase
	{
		private string filename;
		private bool user;

		public string Filename
		{
			get { return this.filename; }
			set { this.filename = value; }
		}

		public bool User
		{
			get { return this.user; }
			set { this.user = value; }
		}
	}
}
