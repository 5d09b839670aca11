/*
 * xUnit tests for decoding METAR and TAF report text, for interpolating winds on a packed wind
 * grid, and for looking up files in forecast model epochs. Each test builds its input inline and
 * checks the resulting objects through their public properties. The METAR and TAF inputs start
 * with a timestamp line before the report itself. The wind test goes from a raw byte buffer to a
 * grid and back to bytes, then registers an epoch file with a model and finds it by time.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class WeatherTests
	{
		[Fact]
		public void DecodesAMetar()
		{
			// The timestamp line comes before the report, and the expected observed time is marked
			// as UTC.
			Metar metar = Metar.Parse("2026/03/10 09:20\r\nMETAR EGLL 100920Z 24015G27KT 210V270 6000 R27L/P1500 -RADZ BR FEW008 SCT015 BKN040 12/10 Q1009");

			Assert.Equal("EGLL", metar.Entity.Identifier);
			Assert.Equal(new DateTime(2026, 3, 10, 9, 20, 0, DateTimeKind.Utc), metar.Observed);
			Assert.Equal(240, metar.Wind.Direction);
			Assert.Equal(15, metar.Wind.Speed);
			Assert.Equal(27, metar.Wind.GustSpeed);
			Assert.Equal(210, metar.Wind.VariableStart);
			Assert.Equal(270, metar.Wind.VariableEnd);
			Assert.Equal(6000, metar.PrevailingVisibility.Value);
			RunwayVisualRange rvr = new List<RunwayVisualRange>(metar.RunwayVisualRanges)[0];
			Assert.Equal("27L", rvr.RunwayIdentifier);
			Assert.Equal(1500, rvr.ValueInMetres);
			List<WeatherInformation> weather = new List<WeatherInformation>(metar.Weather);
			// The single group -RADZ is expected to give separate Rain and Drizzle entries, and BR
			// a third entry for Mist. The light intensity shows in the first entry's text.
			Assert.Equal(new WeatherType[] { WeatherType.Rain, WeatherType.Drizzle, WeatherType.Mist }, weather.ConvertAll(w => w.Type).ToArray());
			Assert.Equal("Light Rain", weather[0].ToString());
			List<CloudInformation> clouds = new List<CloudInformation>(metar.CloudLayers);
			Assert.Equal(new CloudCoverage[] { CloudCoverage.Few, CloudCoverage.Scattered, CloudCoverage.Broken }, clouds.ConvertAll(c => c.Coverage).ToArray());
			// Cloud heights in the groups are in hundreds of feet, so FEW008 is expected to give a
			// bottom of 800.
			Assert.Equal(new int[] { 800, 1500, 4000 }, clouds.ConvertAll(c => c.Bottom).ToArray());
			Assert.Equal(12, metar.TemperatureInformation.Temperature);
			Assert.Equal(10, metar.TemperatureInformation.Dewpoint);
			Assert.Equal(1009f, metar.Qnh);

			Metar cavok = Metar.Parse("2026/03/10 09:50\r\nLFPG 100950Z 05008KT CAVOK M02/M05 Q1031");
			// CloudCoverage is a flags value, so masking it with Cavok tests just that bit. This
			// report has no METAR prefix, yet it still parses.
			Assert.Equal(CloudCoverageDescription.Cavok, cavok.CloudCoverage & CloudCoverageDescription.Cavok);
			Assert.Equal(-2, cavok.TemperatureInformation.Temperature);
			Assert.Empty(cavok.CloudLayers);
			Metar clear = Metar.Parse("2026/03/10 09:50\r\nEGPF 100950Z 05008KT 9999 SKC 05/01 Q1020");
			// SKC is expected to set neither the Cavok bit nor the NoSignificantCloud bit.
			Assert.Equal(CloudCoverageDescription.None, clear.CloudCoverage & (CloudCoverageDescription.Cavok | CloudCoverageDescription.NoSignificantCloud));
		}

		[Fact]
		public void DecodesATafAndFindsThePartInForce()
		{
			Taf taf = Taf.Parse("2026/03/10 05:00\nTAF EGLL 100500Z 1006/1112 24010KT 9999 SCT030 TEMPO 1008/1012 4000 -SHRA BECMG 1012/1014 30015KT FM101830 32020G30KT 8000 BKN020 PROB30 1102/1106 0800 FG=");

			Assert.Equal("EGLL", taf.Entity.Identifier);
			Assert.Equal(new DateTime(2026, 3, 10, 6, 0, 0), taf.FromDate);
			Assert.Equal(new DateTime(2026, 3, 11, 12, 0, 0), taf.ToDate);
			List<TafPart> parts = new List<TafPart>(taf.Parts);
			// FM groups are expected to come out as Becoming parts. PROB30 with a time range is
			// expected as Temporary, with Probability 30.
			Assert.Equal(new TafPartType[] { TafPartType.Temporary, TafPartType.Becoming, TafPartType.Becoming, TafPartType.Temporary }, parts.ConvertAll(p => p.Type).ToArray());
			Assert.Equal(30, parts[3].Probability);
			Assert.Equal(new DateTime(2026, 3, 11, 2, 0, 0), parts[3].FromDate);

			List<TafPart> temporary;
			// When no change group governs the time, GetPart returns the TAF itself. The TEMPO
			// groups active at that time are returned through the out list.
			Assert.Same(taf, taf.GetPart(new DateTime(2026, 3, 10, 9, 0, 0), out temporary));
			Assert.Same(parts[0], Assert.Single(temporary));
			Assert.Equal(WeatherType.Showers, new List<WeatherInformation>(parts[0].Weather)[0].Type);
			Assert.Same(parts[1], taf.GetPart(new DateTime(2026, 3, 10, 15, 0, 0), out temporary));
			// The BECMG part stays in force after its window ends, up to the FM group at 18:30, so
			// 18:15 still returns it.
			Assert.Same(parts[1], taf.GetPart(new DateTime(2026, 3, 10, 18, 15, 0), out temporary));
			Assert.Empty(temporary);
			TafPart evening = taf.GetPart(new DateTime(2026, 3, 10, 19, 0, 0), out temporary);
			Assert.Equal(320, evening.Wind.Direction);
			// A time after the validity end gives null.
			Assert.Null(taf.GetPart(new DateTime(2026, 3, 12, 0, 0, 0), out temporary));

			// This report uses the older forms: the validity is six digits, and TEMPO ranges give
			// hours only. The test expects hours earlier than the start hour to land on the
			// following day.
			Taf overnight = Taf.Parse("2026/03/10 17:00\nTAF EGLL 101700Z 101806 24010KT 9999 SCT030 TEMPO 0204 4000 -SHRA PROB30 TEMPO 0405 0800 FG FM110500 30015KT 9999 BKN020=");
			Assert.Equal(new DateTime(2026, 3, 11, 2, 0, 0), new List<TafPart>(overnight.Parts)[0].FromDate);
			Assert.Equal(300, overnight.GetPart(new DateTime(2026, 3, 11, 5, 30, 0), out temporary).Wind.Direction);
			// Day 01 in a report issued on the last day of a month is expected to resolve to the
			// next month.
			Assert.Equal(new DateTime(2026, 5, 1, 1, 0, 0), Taf.Parse("2026/04/30 23:00\nTAF EGLL 302300Z 010110 24010KT 9999 SCT030=").FromDate);
		}

		[Fact]
		public void WindGridGivesWindsAtAndBetweenGridPointsAndWritesItsBytes()
		{
			// Two by two points from 0E 50N, one degree apart: directions then speeds, in tenths.
			short[] values = new short[] { 2700, 2900, 2700, 2900, 100, 200, 100, 200 };
			// BlockCopy copies the shorts in the machine's byte order.
			byte[] data = new byte[values.Length * 2];
			Buffer.BlockCopy(values, 0, data, 0, data.Length);
			WindGrid grid = new WindGrid(0, 50, 2, 2, 1, 1, data);

			Assert.Equal(new Velocity(270, 10), grid.GetWind(new EarthPosition(0, 50)));
			Velocity between = grid.GetWind(new EarthPosition(0.5, 50.5));
			// Midway between the four points, the direction averages 270 and 290 to 280, and the
			// speed averages 10 and 20 to 15. Both are checked to 6 decimal places.
			Assert.Equal(280, between.Direction, 6);
			Assert.Equal(15, between.Speed, 6);
			// A position outside the grid returns Velocity.Invalid rather than throwing.
			Assert.Equal(Velocity.Invalid, grid.GetWind(new EarthPosition(-3, 50)));
			Assert.Equal(data, grid.Serialize());
			// A clipping region that covers the whole grid is expected to give back identical
			// bytes.
			Assert.Equal(data, grid.CreateSubGrid(new EarthClippingRegion(0, 51, 1, 50)).Serialize());

			string layerType, layerValue;
			WindGrid.GetLayerDetails(new VerticalPosition(3000), out layerType, out layerValue);
			Assert.Equal("A3000", layerType + layerValue);
			WindGrid.GetLayerDetails(new VerticalPosition(VerticalPositionType.FlightLevel, 140), out layerType, out layerValue);
			// An altitude maps to type A and a flight level maps to type F, with the number as the
			// value.
			Assert.Equal("F140", layerType + layerValue);

			ModelEpoch epoch = new ModelEpoch(new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc), TimeSpan.FromHours(3));
			ModelEpochFile file = new ModelEpochFile(ModelEpochFileType.Wind, "F140", "wind_f140.bin");
			epoch.Files.Add(file);
			WeatherForecastModel model = new WeatherForecastModel(new DateTime(2026, 3, 10, 6, 0, 0, DateTimeKind.Utc), "gfs", new List<ModelEpoch> { epoch });
			Assert.Same(file, model.GetEpoch(new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc)).GetFile("wind_f140.bin"));
			// One hour past the epoch time, still inside its three-hour span, GetEpoch is expected
			// to return null.
			Assert.Null(model.GetEpoch(new DateTime(2026, 3, 10, 13, 0, 0, DateTimeKind.Utc)));
		}

		[Fact]
		public void TextWithoutStationOrTimeIsNotAMetar()
		{
			// Text with no station and no time group is rejected with null. So is text that has a
			// station but no time group.
			Assert.Null(Metar.Parse("24015KT 9999 FEW030 12/08 Q1012"));
			Assert.Null(Metar.Parse("EGLL 24015KT 9999"));
		}
	}
}
