/*
 * Builds SRTM30 and SRTM3 elevation tiles sample by sample in temporary folders, then checks what
 * TerrainElevationProvider, its Srtm30 and Srtm3 readers and the MEF service read back. WriteTile
 * lays out sparse big-endian 16-bit samples in an otherwise zero file. Srtm30Offset turns a
 * position into a byte offset in the W020N90 tile. With these, each test places known heights at
 * known points, then compares exact and interpolated values, maxima over regions, cached rows and
 * the handling of void and sea samples. A last theory checks MagneticDeclination against expected
 * values.
 */
using System;
using System.IO;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class TerrainTests
	{
		/// <summary>
		/// Writes a tile of the given size, all zero but for big-endian samples at the given byte
		/// offsets.
		/// </summary>
		internal static void WriteTile(string path, long size, long[] offsets, short[] metres)
		{
			// SetLength makes a full-size file of zeros; only the listed samples are overwritten,
			// high byte first.
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				stream.SetLength(size);
				for (int i = 0; i < offsets.Length; i++)
				{
					stream.Seek(offsets[i], SeekOrigin.Begin);
					stream.WriteByte((byte)(metres[i] >> 8));
					stream.WriteByte((byte)metres[i]);
				}
			}
		}

		/// <summary>
		/// The byte offset of a sample in the SRTM30 tile W020N90 (4800 columns a row from 20W,
		/// rows from 90N southward).
		/// </summary>
		internal static long Srtm30Offset(double longitude, double latitude)
		{
			// There are 120 samples a degree. For 1E 51N: row round(39 × 120) = 4680, column
			// round(21 × 120) = 2520, offset (4680 × 4800 + 2520) × 2 = 44933040.
			return ((long)Math.Round((90 - latitude) * 120) * 4800 + (long)Math.Round((longitude + 20) * 120)) * 2;
		}

		[Fact]
		public void ReadsElevationsFromSrtm30AndPrefersAnInstalledSrtm3Tile()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			// 57600000 bytes is the full tile, 4800 columns × 6000 rows × 2 bytes. The samples
			// 100, 200, 300 and 400 surround one grid cell at 1E 51N; 500 lies at 1.5E, outside
			// the first region read below.
			WriteTile(Path.Combine(folder, "W020N90.DEM"), 57600000,
				new long[] { Srtm30Offset(1, 51), Srtm30Offset(1 + 1 / 120.0, 51), Srtm30Offset(1, 51 - 1 / 120.0), Srtm30Offset(1 + 1 / 120.0, 51 - 1 / 120.0), Srtm30Offset(1.5, 51) },
				new short[] { 100, 200, 300, 400, 500 });
			// SRTM3 rows run from the north edge; 51.5N 1.5E is row 600, column 600. Column 602
			// of both rows is void (-9999), read as sea level.
			long srtm3Offset = (600 * 1201 + 600) * 2;
			// The SRTM3 tile is 1201 × 1201 samples, and 2402 bytes is one row. So the offsets
			// cover rows 600 and 599 at columns 600, 601 and 602.
			WriteTile(Path.Combine(folder, "N51E001.hgt"), 1201 * 1201 * 2,
				new long[] { srtm3Offset, srtm3Offset + 2, srtm3Offset - 2402, srtm3Offset - 2400, srtm3Offset + 4, srtm3Offset - 2398 }, new short[] { 50, 50, 50, 50, -9999, -9999 });

			using (TerrainElevationProvider terrain = new TerrainElevationProvider(new MessageLog(), folder))
			{
				// The exact sample at 1E 51N is 100 m. The centre of the four-sample cell
				// interpolates to their mean, (100 + 200 + 300 + 400) / 4 = 250.
				Assert.Equal(100, terrain.Srtm30.GetElevationMetres(new EarthPosition(1, 51)));
				Assert.Equal(250, terrain.Srtm30.GetInterpolatedElevationMetres(new EarthPosition(1 + 0.5 / 120, 51 - 0.5 / 120)), 6);
				// The region holds the four samples but not 1.5E, so the maximum is 400 m
				// converted to feet.
				Assert.Equal(400 * 3.28084, terrain.Srtm30.GetMaximumElevation(new EarthClippingRegion(0.9, 51.1, 1.1, 50.9)), 1);
				Assert.True(terrain.Srtm3.IsTileInstalled(new EarthPosition(1.5, 51.5)));
				// Where an SRTM3 tile is installed, its 50 m is used, although the SRTM30 tile
				// holds 0 there.
				Assert.Equal(50 * 3.2808399, terrain.GetPreciseElevationFeet(new EarthPosition(1.5, 51.5)), 6);
				// 100 m is 328.08 ft, which SimplifyElevation gives as 330.
				Assert.Equal(330, TerrainElevationProvider.SimplifyElevation(terrain.Srtm30.GetElevationFeet(new EarthPosition(1, 51))));

				// A row cached for a narrower span is not taken for a wider one.
				terrain.Srtm30.OptimizeForInterpolationAlongLatitude(51 + 0.5f / 120, 0.9f, 1.1f);
				Assert.Equal(500 * 3.28084, terrain.Srtm30.GetMaximumElevation(new EarthClippingRegion(0.9, 51, 1.6, 51)), 1);
				EarthPosition besideVoid = new EarthPosition(1.5 + 1.5 / 1200, 51.5 + 0.5 / 1200);
				// Halfway between column 601 (50 m) and the void column 602 (read as 0), on both
				// rows, interpolation gives 25. The result is the same after the row is cached.
				Assert.Equal(25, terrain.Srtm3.GetInterpolatedElevationMetres(besideVoid), 6);
				terrain.Srtm3.OptimizeForInterpolationAlongLatitude((float)besideVoid.LatitudeInDegrees, 1.49f, 1.51f);
				Assert.Equal(25, terrain.Srtm3.GetInterpolatedElevationMetres(besideVoid), 6);
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ATileOfTheWrongSizeIsNotInstalledAndNoTileGivesNoElevation()
		{
			string folder = Directory.CreateTempSubdirectory().FullName;
			// The SRTM3 file is 1000 bytes instead of 1201 × 1201 × 2, so it is not treated as
			// installed.
			WriteTile(Path.Combine(folder, "N52E001.hgt"), 1000, new long[] { 0 }, new short[] { 500 });
			WriteTile(Path.Combine(folder, "W020N90.DEM"), 1000, new long[] { 0 }, new short[] { 500 });

			using (TerrainElevationProvider terrain = new TerrainElevationProvider(new MessageLog(), folder))
			{
				Assert.False(terrain.Srtm3.IsTileInstalled(new EarthPosition(1.5, 52.5)));
				Assert.True(double.IsNaN(terrain.GetPreciseElevationFeet(new EarthPosition(1.5, 52.5))));
				// 100E lies outside the W020N90 tile, so there is no elevation there.
				Assert.True(double.IsNaN(terrain.Srtm30.GetElevationMetres(new EarthPosition(100, 10))));
				bool told = false;
				terrain.TerrainDataAvailabilityChanged += delegate { told = true; };
				// Rewriting the tile at its full size and calling
				// NotifyTerrainDataAvailabilityChanged raises the event, and the tile then counts
				// as installed.
				WriteTile(Path.Combine(folder, "N52E001.hgt"), 1201 * 1201 * 2, new long[] { 0 }, new short[] { 500 });
				terrain.NotifyTerrainDataAvailabilityChanged();
				Assert.True(told && terrain.Srtm3.IsTileInstalled(new EarthPosition(1.5, 52.5)));
			}
			Directory.Delete(folder, true);
		}

		[Fact]
		public void TheOceanHasNoHeightReadFreshOrFromARowInTheCache()
		{
			string charts = Directory.CreateTempSubdirectory().FullName;
			// Sea (-9999) over the grid cell 1E-2E, 50.5N-51N and two samples round it; land at 0 m
			// beyond.
			long[] offsets = new long[65 * 125];
			short[] metres = new short[offsets.Length];
			for (int i = 0; i < offsets.Length; i++)
			{
				// i % 125 gives the column, from two samples west of 1E to two past 2E. i / 125
				// gives the row, from two samples north of 51N to two south of 50.5N.
				offsets[i] = Srtm30Offset(1 + (i % 125 - 2) / 120.0, 51 + (2 - i / 125) / 120.0);
				metres[i] = -9999;
			}
			WriteTile(Path.Combine(charts, "W020N90.DEM"), 57600000, offsets, metres);
			DataManager dataManager = new DataManager(new TestHost(), new MessageLog(), TestData.ResourcesFolder, charts, "");
			Srtm30Dem srtm30 = dataManager.TerrainElevation.Srtm30;
			// The coast point lies halfway between the last land column and the first sea column,
			// so a sea sample enters the interpolation and the result is NaN, whether read fresh
			// or from the cached row.
			EarthPosition coast = new EarthPosition(1 - 2.5 / 120, 50.75 + 0.5 / 120);

			Assert.True(double.IsNaN(srtm30.GetInterpolatedElevationMetres(coast)));
			// A region wholly over sea has no maximum, and the MEF service gives NaN for the 1E
			// 50.5N cell.
			Assert.True(float.IsNaN(srtm30.GetMaximumElevation(new EarthClippingRegion(1.2, 50.9, 1.8, 50.6))));
			Assert.True(float.IsNaN(dataManager.MefService.GetMaximumObstruction(1, 50.5f)));
			srtm30.OptimizeForInterpolationAlongLatitude((float)coast.LatitudeInDegrees, 0.9f, 1.1f);
			Assert.True(double.IsNaN(srtm30.GetInterpolatedElevationMetres(coast)));
		}

		[Theory]
		[InlineData(2015, 1, 1, 80, 0, -3.85)]
		[InlineData(2017, 7, 2, 0, 120, 0.32)]
		[InlineData(2015, 1, 1, -80, -120, 69.81)]
		public void DeclinationMatchesTheWorldMagneticModelTestValues(int year, int month, int day, float latitude, float longitude, double expected)
		{
			MagneticDeclination declination;
			using (Stream stream = File.OpenRead(Path.Combine(TestData.ResourcesFolder, "WMM2015.COF")))
				declination = new MagneticDeclination(stream);

			MagneticDeclinationWarning warning;
			// The declination must match to two decimals with no warning. A model built from a
			// null stream gives 0.
			Assert.Equal(expected, declination.CalculateDeclination(new DateTime(year, month, day), latitude, longitude, 0, out warning), 2);
			Assert.Equal(MagneticDeclinationWarning.None, warning);
			Assert.Equal(0, new MagneticDeclination(null).CalculateDeclination(new DateTime(year, month, day), latitude, longitude, 0, out warning));
		}
	}
}
