using System;
using System.IO;

namespace Garvelix.Aviation.Tests
{
	/// <summary>
	/// Where the tests find the repository's resources folder.
	/// </summary>
	internal static class TestData
	{
		public static string ResourcesFolder
		{
			get
			{
				DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
				while (!Directory.Exists(Path.Combine(folder.FullName, "resources")))
					folder = folder.Parent;
				return Path.Combine(folder.FullName, "resources");
			}
		}
	}
}
