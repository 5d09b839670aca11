/*
 * Tests AirfieldPlateContainer: finding plates by ICAO entity, position, product code and country;
 * saving and loading its index; replacing plates on a merge; and trimming by product or country.
 * CreateContainer builds four result sets, each keyed one of these ways and holding one plate
 * whose ID shows which key it belongs to. The later tests compare IDs to check which entries a
 * lookup, load or trim reaches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;
using Xunit;

namespace Garvelix.Aviation.Tests
{
	public class PlateTests
	{
		static readonly AirfieldPlatePublisher Publisher = new AirfieldPlatePublisher(7, "Test AIS");
		static readonly Guid Product = new Guid("5b0c5e1e-6a5d-4c8e-9f43-2f1f1b6c0a11");
		static readonly EarthPosition Strip = new EarthPosition(-1.25, 51.125);
		static readonly DateTime Validity = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Makes a result set holding one plate of size 1000 + id that never expires. A Guid.Empty
		/// product gives the plate the shared Product code, while the result set itself keeps the
		/// empty value as its key.
		/// </summary>
		static AirfieldPlateResults Results(IcaoEntity icao, long position, Guid product, string country, int id, string file)
		{
			AirfieldPlateResults results = new AirfieldPlateResults(icao, position, product, country, Validity);
			results.Results.Add(new AirfieldPlate(id, Publisher, icao, position, "Chart " + id, file, "Approach", 1000 + id, product == Guid.Empty ? Product : product,
				new DateTime(2026, 11, 26), DateTime.MaxValue, AirfieldDocumentType.InstrumentApproachChart, false));
			return results;
		}

		static AirfieldPlateContainer CreateContainer()
		{
			// Heathrow is keyed by ICAO, with position long.MinValue. Its plate gets one
			// georeferenced page with two points 0.1 degrees apart in longitude.
			AirfieldPlateResults heathrow = Results(IcaoEntity.GetIcaoEntity("EGLL"), long.MinValue, Guid.Empty, null, 1, "egll-ils27l.pdf");
			GeoReferencingInformation page = new GeoReferencingInformation(0, "Plan view", 0.1f, 0.2f, 0.8f, 0.6f, GeoReferencePlateOrientation.WestUp, 1.5f, 12.5f);
			page.Points.Add(new GeoReferencePoint(0.25f, 0.5f, new EarthPosition(-0.5, 51.5)));
			page.Points.Add(new GeoReferencePoint(0.75f, 0.5f, new EarthPosition(-0.4, 51.5)));
			heathrow.Results[0].GeoReferencedPages.Add(page);
			AirfieldPlateContainer container = new AirfieldPlateContainer();
			// The other three sets are keyed by the strip's position, by Product and by the
			// country code EG, one key each.
			container.MergeResults(new AirfieldPlateResults[] {
				heathrow,
				Results(null, EarthPosition.ConvertToLong(Strip), Guid.Empty, null, 2, "strip.pdf"),
				Results(null, long.MinValue, Product, null, 3, "guide.pdf"),
				Results(null, long.MinValue, Guid.Empty, "EG", 4, "aip.pdf") });
			return container;
		}

		[Fact]
		public void PlatesAreFoundByIcaoPositionProductAndCountry()
		{
			AirfieldPlateContainer container = CreateContainer();

			Assert.Equal(1, container.FindPlates(IcaoEntity.GetIcaoEntity("EGLL")).Results[0].ID);
			Assert.Equal(2, container.FindPlates(Strip).Results[0].ID);
			Assert.Equal(3, container.FindPlates(Product).Results[0].ID);
			Assert.Equal(4, container.FindPlates("EG").Results[0].ID);
			Assert.Null(container.FindPlates("LF"));
			// An aerodrome carrying EGLL finds plate 1. A strip aerodrome 0.001 degrees of
			// longitude away from the stored position still finds plate 2.
			Assert.Equal(1, container.FindPlates(AerodromeTests.CreateAerodrome("Heathrow", "EGLL", -0.46, 51.47)).Results[0].ID);
			Assert.Equal(2, container.FindPlates(new Aerodrome("Strip", new EarthPosition(-1.251, 51.125), null, "XS")).Results[0].ID);
			Assert.Equal(new int[] { 1, 2, 3, 4 }, new List<AirfieldPlate>(container.AllPlates).ConvertAll(p => p.ID).ToArray());
			// Plate 4, from the country entry, is not listed, although its own product code is
			// also Product.
			Assert.Equal(new int[] { 1, 2, 3 }, new List<AirfieldPlate>(container.GetPlatesWithProductCode(Product)).ConvertAll(p => p.ID).ToArray());
		}

		[Fact]
		public void TheIndexIsSavedAndLoadedBackEqual()
		{
			MemoryStream stream = new MemoryStream();
			CreateContainer().Serialize(stream);

			// Each reader gets its own copy of the bytes, so neither depends on where the other
			// left a stream. One reads the index into a container, the other into the list of four
			// result sets.
			AirfieldPlateContainer loaded = AirfieldPlateContainer.DeserializeContainer(new MemoryStream(stream.ToArray()));
			List<AirfieldPlateResults> results = AirfieldPlateContainer.Deserialize(new MemoryStream(stream.ToArray()));

			Assert.Equal(4, results.Count);
			AirfieldPlate plate = loaded.FindPlates(IcaoEntity.GetIcaoEntity("EGLL")).Results[0];
			Assert.Equal("Test AIS", plate.Publisher.Name);
			Assert.Equal("egll-ils27l.pdf", plate.OriginalFilename);
			// A size of 1001 is 1000 plus ID 1, as set in Results.
			Assert.Equal(1001, plate.Size);
			Assert.Equal(Product, plate.ProductCode);
			Assert.Equal(AirfieldDocumentType.InstrumentApproachChart, plate.Type);
			Assert.Equal(DateTime.MaxValue, plate.ExpiresDate);
			GeoReferencingInformation page = Assert.Single(plate.GeoReferencedPages);
			Assert.Equal(GeoReferencePlateOrientation.WestUp, page.Orientation);
			Assert.Equal(12.5f, page.FineRotation);
			Assert.Equal("Plan view", page.Description);
			Assert.Equal(new EarthPosition(-0.4, 51.5), page.Points[1].Position);
			Assert.Equal(0.75f, page.Points[1].PlateX);
			Assert.Equal(2, loaded.FindPlates(Strip).Results[0].ID);
			Assert.Equal(Validity, loaded.FindPlates("EG").ValidityTime);
		}

		[Fact]
		public void ANewerPlateReplacesTheOldAndTrimmingTakesPlatesAway()
		{
			AirfieldPlateContainer container = CreateContainer();
			List<AirfieldPlateReplacementEventArgs> replacements = new List<AirfieldPlateReplacementEventArgs>();
			int changes = 0;
			container.PlateReplaced += delegate(object sender, AirfieldPlateReplacementEventArgs e) { replacements.Add(e); };
			container.PlateAvailabilityChanged += delegate { changes++; };

			List<AirfieldPlate> replaced = new List<AirfieldPlate>();
			// Plate 11 has the same ICAO and file name as plate 1 and replaces it, raising one
			// PlateReplaced and one availability change.
			container.MergeResults(replaced, new AirfieldPlateResults[] { Results(IcaoEntity.GetIcaoEntity("EGLL"), long.MinValue, Guid.Empty, null, 11, "egll-ils27l.pdf") });

			Assert.Equal(1, changes);
			AirfieldPlateReplacementEventArgs replacement = Assert.Single(replacements);
			Assert.Equal(1, replacement.ReplacedPlate.ID);
			Assert.Equal(11, replacement.NewPlate.ID);
			Assert.Equal(11, container.FindPlates(IcaoEntity.GetIcaoEntity("EGLL")).Results[0].ID);

			// Trimming by Product returns plates 3, 11 and 2 in that order and empties the product
			// and position lookups. Country plate 4 stays until it is trimmed by country.
			Assert.Equal(new int[] { 3, 11, 2 }, container.TrimProductResults(Product).ConvertAll(p => p.ID).ToArray());
			Assert.Null(container.FindPlates(Product));
			Assert.Null(container.FindPlates(Strip));
			Assert.Equal(new int[] { 4 }, container.TrimProductResults(new IcaoCountry("United Kingdom", "EG")).ConvertAll(p => p.ID).ToArray());
			Assert.Empty(container.AllPlates);
		}

		[Fact]
		public void AStreamWithoutAnIndexIsRefused()
		{
			// XML text that does not hold an index makes Deserialize throw ArgumentException.
			Assert.Throws<ArgumentException>(delegate { AirfieldPlateContainer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes("<Plates/>"))); });
		}
	}
}
