using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation.Loaders;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class GeographyTests
	{
		static EarthPosition[] Square(double west, double south)
		{
			return new EarthPosition[] { new EarthPosition(west, south), new EarthPosition(west, south + 0.1), new EarthPosition(west + 0.1, south + 0.1), new EarthPosition(west + 0.1, south) };
		}

		static EarthPosition[] Line(double west, double south)
		{
			return new EarthPosition[] { new EarthPosition(west, south), new EarthPosition(west + 0.1, south + 0.05), new EarthPosition(west + 0.2, south) };
		}

		[Fact]
		public void ShapesOfEveryKindReadBackWholeAndClipped()
		{
			List<GeographyEntity> shapes = new List<GeographyEntity> {
				new NameLine(new PolylineGeometry(Line(1, 50)), SceneryLabelType.Country, "France"),
				new GroundCover(new PolygonGeometry(Square(2, 50), GeometryLabelHint.None), GroundCoverType.InlandWaterBody),
				new River(RiverType.Canal, new PolylineGeometry(Line(3, 50))),
				new Road(RoadType.Motorway, true, new PolylineGeometry(Line(4, 50))),
				new Railway(RailwayFlags.Double, new PolylineGeometry(Line(5, 50))),
				new BuiltUpGeography(new PolygonGeometry(Square(6, 50), GeometryLabelHint.None)),
				new Sand(new PolygonGeometry(Square(7, 50), GeometryLabelHint.None)),
				new TerrainGeography("Isle", "GB", new HolyPolygonGeometry(Square(8, 50), new EarthPosition(8, 50), new int[] { 0 })),
			};
			MemoryStream stream = new MemoryStream();
			ShapeGeographyLoader.WriteBinaryGeography(stream, shapes);

			stream.Position = 0;
			GeographyEntity[] all = ShapeGeographyLoader.ReadBinaryGeography("test.shapes.skg", stream, null, float.NaN).Entities;
			Assert.Equal(shapes.ConvertAll(s => s.GetType()), Array.ConvertAll(all, s => s.GetType()));
			NameLine label = (NameLine)all[0];
			Assert.Equal("France", label.Name);
			Assert.Equal(SceneryLabelType.Country, label.Type);
			Assert.Equal(Line(1, 50), label.Geometry.GetPoints());
			Assert.Equal(RiverType.Canal, ((River)all[2]).Type);
			Assert.True(((Road)all[3]).Median);
			Assert.Equal(RailwayFlags.Double, ((Railway)all[4]).Flags);
			TerrainGeography land = (TerrainGeography)all[7];
			Assert.Equal("GB", land.CountryCode);
			Assert.Equal(TerrainClipping.LocalViewOnly, land.Clipping);

			stream.Position = 0;
			GeographyEntity[] clipped = ShapeGeographyLoader.ReadBinaryGeography("test.shapes.skg", stream, new EarthClippingRegion(2.9, 51, 4.5, 49), float.NaN).Entities;
			Assert.Equal(new Type[] { typeof(River), typeof(Road) }, Array.ConvertAll(clipped, s => s.GetType()));
		}
	}
}
