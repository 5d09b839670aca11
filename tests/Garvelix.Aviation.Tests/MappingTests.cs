/*
 * Tests how FormattingOptions formats positions, heights, winds, distances and speeds, and how
 * coordinates, frequencies and levels are scraped from NOTAM-style text. The constructor fixes the
 * culture, so thousands separators and decimal points are the same on every machine. The last test
 * covers text with no valid position.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Garvelix.Aviation;
using Garvelix.Aviation.Data.Scraping;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class MappingTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this runs before every one. The "3,500
		/// ft" result and the decimal points below depend on the invariant culture.
		/// </summary>
		public MappingTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}

		[Fact]
		public void FormatsPositionsHeightsWindsDistancesAndSpeedsInTheChosenUnits()
		{
			EarthPosition position = EarthPosition.Parse("N572931.40 W0050222.90");
			FormattingOptions options = new FormattingOptions();

			// Seconds are rounded: 31.40 gives 31 and 22.90 gives 23. In degrees and minutes, 29 +
			// 31.40/60 = 29.523 and 2 + 22.90/60 = 2.382, which round to 29.52 and 02.38.
			Assert.Equal("N57°29'31\" W005°02'23\"", FormattingOptions.Default.FormatPosition(position));
			options.PositionType = PositionType.Dm;
			Assert.Equal("N57°29.52' W005°02.38'", options.FormatPosition(position));
			Assert.Equal("N572931.40 W0050222.90", position.ToPlainString());
			Assert.Equal("3,500 ft", FormattingOptions.Default.FormatVerticalDistance(3500));
			// A direction of -90 comes out as 270, and the speed is padded to two digits.
			Assert.Equal("270/05", FormattingOptions.Default.FormatWindVector(new Velocity(-90, 5)));
			options.VerticalDistanceType = VerticalDistanceType.Metres;
			options.DistanceType = DistanceType.Kilometres;
			// The inputs are in feet, nautical miles and knots: 1000 ft is 304.8 m, 10 NM is 18.52
			// km and 100 kt is 185.2 kph, each rounded to a whole unit.
			Assert.Equal("305 m", options.FormatVerticalDistance(1000));
			Assert.Equal("19 km", options.FormatDistance(10));
			Assert.Equal("185 kph", options.FormatSpeed(100));
			Assert.Equal(100, options.ConvertSpeedBack(options.ConvertSpeed(100)), 9);
		}

		[Fact]
		public void ScrapesCoordinatesFrequenciesAndLevelsFromNotamText()
		{
			string text = "PJE WI 5R NM OF 5130N 00030W BTN SFC AND FL95 OR 2500FT AMSL, CTC 118.705 OR 3000 M";

			EarthPosition[] positions = ScrapingUtilities.FindCleanCoordinateMatches(text);

			Assert.Single(positions);
			Assert.Equal(51.5, positions[0].LatitudeInDegrees, 9);
			Assert.Equal(-0.5, positions[0].LongitudeInDegrees, 9);
			Assert.Equal(new decimal[] { 118.705m }, ScrapingUtilities.FindFrequencyMatches(text));
			// The metric height is returned in feet, as 3000 / 0.3048. FL95 is a level rather than
			// an altitude, so it is not among these matches.
			Assert.Equal(new float[] { 2500, 3000 / 0.3048f }, ScrapingUtilities.FindAltitudeMatches(text));
			MatchCollection matches = ScrapingUtilities.FindVerticalPositionMatches(text);
			string[] levels = new string[matches.Count];
			for (int i = 0; i < matches.Count; i++)
				levels[i] = ScrapingUtilities.CleanVerticalPosition(matches[i].Value);
			// Only SFC, FL95 and 2500FT match as vertical positions; "3000 M" does not.
			Assert.Equal(new string[] { "SFC", "FL95", "2500FT" }, levels);
			Assert.Equal(new VerticalPosition(VerticalPositionType.FlightLevel, 95), VerticalPosition.Parse(levels[1]));
			Assert.Equal(2500, VerticalPosition.Parse(levels[2]).GetAltitude(0));
			// The first coordinate is in degrees and decimal minutes, the second in degrees,
			// minutes and seconds, so the second's latitude is 45 + 30/60 + 12/3600.
			EarthPosition second = ScrapingUtilities.FindCleanCoordinateMatches("FROM N4530.5 E01230.25 TO N453012 E0123045")[1];
			Assert.Equal(45 + 30 / 60.0 + 12 / 3600.0, second.LatitudeInDegrees, 9);
			// A southern latitude is negative: 3330S is -33.5, and the longitude is 151.5. The
			// comma between the two parts is accepted.
			EarthPosition south = Assert.Single(ScrapingUtilities.FindCleanCoordinateMatches("ARP 3330S,15130E"));
			Assert.Equal(new EarthPosition(151.5, -33.5), south);
		}

		[Fact]
		public void TextWithoutACoordinateGivesNone()
		{
			Assert.Empty(ScrapingUtilities.FindCleanCoordinateMatches("RWY 09/27 CLSD DUE WIP"));
			// A latitude of 99 degrees is out of range, so the forgiving parse gives Unknown.
			// Parse, by contrast, throws on text that is not a position.
			Assert.Equal(EarthPosition.Unknown, EarthPosition.ParseForgiving("N9930 E00030"));
			Assert.Throws<FormatException>(delegate { EarthPosition.Parse("NOWHERE"); });
		}
	}
}
