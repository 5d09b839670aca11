/*
 * Builds a data manager on the shared resources folder with new chart and custom folders. It
 * checks that the magnetic declination and the country name labels come from those resources
 * alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class DataManagerTests
	{
		[Fact]
		public void ADataManagerGivesTheDeclinationAndFindsCountryLabels()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			DataManager dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, Path.Combine(folder, "charts"), Path.Combine(folder, "custom"));

			MagneticDeclinationWarning warning;
			Assert.Equal(-3.85, dataManager.MagneticDeclination.CalculateDeclination(new DateTime(2015, 1, 1), 80, 0, 0, out warning), 2);
			Entity found = Assert.Single(dataManager.SearchEntities("France"));
			Assert.IsType<NameLine>(found);
			Assert.Equal("France", found.Name);
			((IDisposable)dataManager).Dispose();
		}
	}
}
