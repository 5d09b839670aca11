/*
 * Keeps airfield plate result sets in four dictionaries, keyed by ICAO entity, packed position,
 * product code and country code, and reads and writes them as an XML index. MergeResults files
 * each parsed or fetched result under every key it carries, drops stored positions near a new one,
 * and raises events when an old plate matches a new plate by publisher and filename but has a
 * different ID. The Find and Trim methods look up or remove entries. Serialize and Deserialize
 * round-trip the maps through AirfieldPlateIndex, Publishers, Airfield, Plate and GeoReferencing
 * elements. One result object can sit in several maps at once, so walking all maps may meet its
 * plates more than once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldPlateContainer
	{
		/// <summary>
		/// MergeResults files a result here when its Icao is set. FindPlates(Aerodrome) uses only
		/// this map when the aerodrome has an ICAO entity.
		/// </summary>
		Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao = 
			new Dictionary<IcaoEntity, AirfieldPlateResults>();
		/// <summary>
		/// Keys are positions packed by EarthPosition.ConvertToLong. long.MinValue marks a result
		/// with no position, and MergeResults never stores it as a key.
		/// </summary>
		Dictionary<long, AirfieldPlateResults> resultsByPosition = 
			new Dictionary<long, AirfieldPlateResults>();
		/// <summary>
		/// Guid.Empty marks a result with no product code, and MergeResults does not store it as a
		/// key.
		/// </summary>
		Dictionary<Guid, AirfieldPlateResults> resultsByProduct = 
			new Dictionary<Guid, AirfieldPlateResults>();
		/// <summary>
		/// Keyed by country code string. A null CountryCode keeps a result out of this map.
		/// </summary>
		Dictionary<string, AirfieldPlateResults> resultsByCountry = 
			new Dictionary<string, AirfieldPlateResults>();

		public AirfieldPlateContainer()
		{
		}

		/// <summary>
		/// The four dictionaries are kept by reference, not copied. Later changes made through this
		/// container show in the caller's dictionaries, and the other way round.
		/// </summary>
		public AirfieldPlateContainer(Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao,
			Dictionary<long, AirfieldPlateResults> resultsByPosition,
			Dictionary<Guid, AirfieldPlateResults> resultsByProduct,
			Dictionary<string, AirfieldPlateResults> resultsByCountry)
		{
			this.resultsByIcao = resultsByIcao;
			this.resultsByPosition = resultsByPosition;
			this.resultsByProduct = resultsByProduct;
			this.resultsByCountry = resultsByCountry;
		}

		/// <summary>
		/// Raised once at the end of each MergeResults call, even when the input is empty. The Trim
		/// methods and direct edits through the dictionary properties raise nothing.
		/// </summary>
		public event EventHandler PlateAvailabilityChanged;
		public event EventHandler<AirfieldPlateReplacementEventArgs> PlateReplaced;

		protected virtual void OnPlateReplaced(AirfieldPlateReplacementEventArgs e)
		{
			// Copies the delegate into a local so that a handler removed between the null check
			// and the call cannot cause a null reference.
			EventHandler<AirfieldPlateReplacementEventArgs> handler = PlateReplaced;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Lazy iterator. The ICAO and position maps are filtered plate by plate. The product map
		/// is read by key, and every plate of that entry is yielded without checking its code. The
		/// country map is not searched. A plate held under several keys is yielded once per key,
		/// and changing the maps during enumeration throws InvalidOperationException.
		/// </summary>
		public IEnumerable<AirfieldPlate> GetPlatesWithProductCode(Guid productCode)
		{
			foreach (AirfieldPlateResults plates in resultsByIcao.Values)
			{
				foreach (AirfieldPlate plate in plates.Results)
				{
					if (plate.ProductCode == productCode)
						yield return plate;
				}
			}
			foreach (AirfieldPlateResults plates in resultsByPosition.Values)
			{
				foreach (AirfieldPlate plate in plates.Results)
				{
					if (plate.ProductCode == productCode)
						yield return plate;
				}
			}
			AirfieldPlateResults productResults;
			if (resultsByProduct.TryGetValue(productCode, out productResults))
			{
				foreach (AirfieldPlate plate in productResults.Results)
				{
					yield return plate;
				}
			}
		}

		/// <summary>
		/// Returns the live internal dictionary, so edits through it bypass MergeResults, its
		/// proximity purge and both events; the same holds for the three properties below.
		/// </summary>
		public IDictionary<long, AirfieldPlateResults> PlatesByPosition
		{
			get
			{
				return resultsByPosition;
			}
		}

		public IDictionary<IcaoEntity, AirfieldPlateResults> PlatesByIcao
		{
			get
			{
				return resultsByIcao;
			}
		}

		public IDictionary<Guid, AirfieldPlateResults> PlatesByProduct
		{
			get
			{
				return resultsByProduct;
			}
		}

		public IDictionary<string, AirfieldPlateResults> PlatesByCountry
		{
			get
			{
				return resultsByCountry;
			}
		}

		/// <summary>
		/// Lazily yields the plates of every entry in the order ICAO, position, product, country. A
		/// result filed under two keys contributes its plates twice.
		/// </summary>
		public IEnumerable<AirfieldPlate> AllPlates
		{
			get
			{
				foreach (AirfieldPlateResults plates in resultsByIcao.Values)
				{
					foreach (AirfieldPlate plate in plates.Results)
					{
						yield return plate;
					}
				}
				foreach (AirfieldPlateResults plates in resultsByPosition.Values)
				{
					foreach (AirfieldPlate plate in plates.Results)
					{
						yield return plate;
					}
				}
				foreach (AirfieldPlateResults plates in resultsByProduct.Values)
				{
					foreach (AirfieldPlate plate in plates.Results)
					{
						yield return plate;
					}
				}
				foreach (AirfieldPlateResults plates in resultsByCountry.Values)
				{
					foreach (AirfieldPlate plate in plates.Results)
					{
						yield return plate;
					}
				}
			}
		}

		protected virtual void OnPlateAvailabilityChanged(EventArgs e)
		{
			if (PlateAvailabilityChanged != null)
				PlateAvailabilityChanged(this, e);
		}

		/// <summary>
		/// Removes the country's own entry and every ICAO entry whose identifier starts with the
		/// country code; for example, code "AB" removes identifier "ABCD". Position and product
		/// entries stay. The removed plates are returned so the caller can act on them.
		/// </summary>
		public List<AirfieldPlate> TrimProductResults(IcaoCountry country)
		{
			List<AirfieldPlate> removedPlates = new List<AirfieldPlate>();

			if (resultsByCountry.ContainsKey(country.Code))
			{
				removedPlates.AddRange(resultsByCountry[country.Code].Results);
				resultsByCountry.Remove(country.Code);
			}

			// Keys are collected first and removed afterwards, because removing from a Dictionary
			// while enumerating its Keys throws InvalidOperationException.
			List<IcaoEntity> emptyKeys = new List<IcaoEntity>();
			foreach (IcaoEntity icao in resultsByIcao.Keys)
			{
				if (icao.Identifier.StartsWith(country.Code))
				{
					removedPlates.AddRange(resultsByIcao[icao].Results);
					emptyKeys.Add(icao);
				}
			}
			foreach (IcaoEntity icao in emptyKeys)
			{
				resultsByIcao.Remove(icao);
			}

			return removedPlates;
		}

		/// <summary>
		/// Drops the product's own entry, then strips plates with this product code out of the ICAO
		/// and position entries in place, and removes any entry left with no plates. The returned
		/// list holds every plate taken out, in the order found.
		/// </summary>
		public List<AirfieldPlate> TrimProductResults(Guid productGuid)
		{
			List<AirfieldPlate> removedPlates = new List<AirfieldPlate>();

			if (resultsByProduct.ContainsKey(productGuid))
			{
				removedPlates.AddRange(resultsByProduct[productGuid].Results);
                resultsByProduct.Remove(productGuid);
			}

			List<IcaoEntity> emptyKeys = new List<IcaoEntity>();
			foreach (KeyValuePair<IcaoEntity, AirfieldPlateResults> kvp in resultsByIcao)
			{
				// Walks backwards so that RemoveAt only shifts plates already checked. For a list
				// of three where indexes 2 and 0 match, index 2 goes first and index 0 is still at
				// 0.
				for (int j = kvp.Value.Results.Count-1; j >= 0; j--)
				{
					if (kvp.Value.Results[j].ProductCode == productGuid)
					{
						removedPlates.Add(kvp.Value.Results[j]);
						kvp.Value.Results.RemoveAt(j);
					}
				}
				// An entry that was already empty before this call is removed here too.
				if (kvp.Value.Results.Count == 0)
				{
					emptyKeys.Add(kvp.Key);
				}
			}
			// Removal waits until after the loop because the dictionary itself may not change
			// while it is enumerated; changing the plate list inside a value is allowed.
			foreach (IcaoEntity icao in emptyKeys)
			{
				resultsByIcao.Remove(icao);
			}

			List<long> emptyPositions = new List<long>();
			foreach (KeyValuePair<long, AirfieldPlateResults> kvp in resultsByPosition)
			{
				for (int j = kvp.Value.Results.Count - 1; j >= 0; j--)
				{
					if (kvp.Value.Results[j].ProductCode == productGuid)
					{
						removedPlates.Add(kvp.Value.Results[j]);
						kvp.Value.Results.RemoveAt(j);
					}
				}
				if (kvp.Value.Results.Count == 0)
				{
					emptyPositions.Add(kvp.Key);
				}
			}
			foreach (long pos in emptyPositions)
			{
				resultsByPosition.Remove(pos);
			}
			return removedPlates;
		}

		/// <summary>
		/// Merges without collecting replaced plates, so this overload never raises PlateReplaced.
		/// </summary>
		public void MergeResults(IEnumerable<AirfieldPlateResults> results)
		{
			MergeResults(null, results);
		}

		/// <summary>
		/// Each result is filed under every key it carries and replaces any earlier entry for that
		/// key. When replacedPlates is given, the plates of every replaced entry are added to it
		/// and then matched against the new plates to raise PlateReplaced. The list can hold the
		/// same old plate more than once if its entry sat under several keys.
		/// </summary>
		public void MergeResults(List<AirfieldPlate> replacedPlates, IEnumerable<AirfieldPlateResults> results)
		{
			// With replacedPlates given, results is enumerated twice, so it must yield the same
			// items both times.
			foreach (AirfieldPlateResults result in results)
			{
				if (result.Icao != null)
				{
					if (replacedPlates != null && resultsByIcao.ContainsKey(result.Icao))
						replacedPlates.AddRange(resultsByIcao[result.Icao].Results);
					resultsByIcao[result.Icao] = result;
				}

				if (result.Position != long.MinValue)
				{
					if (replacedPlates != null && resultsByPosition.ContainsKey(result.Position))
						replacedPlates.AddRange(resultsByPosition[result.Position].Results);
					resultsByPosition[result.Position] = result;
					// Runs after storing, and removes other position keys close to this one. Their
					// plates are not added to replacedPlates.
					PurgePositionResultsNearPosition(result.Position);
				}

				if (result.ProductCode != Guid.Empty)
				{
					if (replacedPlates != null && resultsByProduct.ContainsKey(result.ProductCode))
						replacedPlates.AddRange(resultsByProduct[result.ProductCode].Results);
					resultsByProduct[result.ProductCode] = result;
				}

				if (result.CountryCode != null)
				{
					if (replacedPlates != null && resultsByCountry.ContainsKey(result.CountryCode))
						replacedPlates.AddRange(resultsByCountry[result.CountryCode].Results);
					resultsByCountry[result.CountryCode] = result;
				}
			}
			// This second pass runs after all results are filed, so an old plate from any entry
			// replaced in this batch can match a new plate from any result.
			if (replacedPlates != null)
			{
				foreach (AirfieldPlateResults result in results)
				{
					foreach (AirfieldPlate plate in result.Results)
					{
						// An old plate matches when its publisher ID and original filename equal
						// the new plate's but its ID differs. A plate whose ID is unchanged raises
						// no event.
						AirfieldPlate replacedPlate = FindOldPlate(replacedPlates, plate.Publisher.ID, plate.OriginalFilename, plate.ID);
						if (replacedPlate != null)
							OnPlateReplaced(new AirfieldPlateReplacementEventArgs(replacedPlate, plate));
					}
				}
			}
			OnPlateAvailabilityChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Linear scan that returns the first match in list order, or null when there is none.
		/// </summary>
		AirfieldPlate FindOldPlate(List<AirfieldPlate> plates, int publisherId, string originalFilename, int newPlateId)
		{
			foreach (AirfieldPlate plate in plates)
			{
				if (plate.Publisher.ID == publisherId && plate.OriginalFilename == originalFilename && plate.ID != newPlateId)
					return plate;
			}
			return null;
		}

		/// <summary>
		/// Removes every other position key within 0.1 degrees of the given one in both latitude
		/// and longitude and within 0.5 by GreatCircle.CalculateDistance. The degree box is checked
		/// first and &amp;&amp; short-circuits, so the distance is computed only for keys already
		/// near. A key 0.05 degrees north passes the box and is removed if its distance is 0.5 or
		/// less; a key 0.2 degrees east is skipped before any distance is computed.
		/// </summary>
		private void PurgePositionResultsNearPosition(long positionLong)
		{
			EarthPosition thePosition = EarthPosition.ConvertFromLong(positionLong);
			List<long> emptyPositions = new List<long>();
			foreach (long pos in resultsByPosition.Keys)
			{
				EarthPosition otherPosition = EarthPosition.ConvertFromLong(pos);
				// pos != positionLong excludes the key just stored, so the new entry survives.
				if (pos != positionLong &&
					Math.Abs(otherPosition.LatitudeInDegrees - thePosition.LatitudeInDegrees) < 0.1 &&
					Math.Abs(otherPosition.LongitudeInDegrees - thePosition.LongitudeInDegrees) < 0.1	&&
					GreatCircle.CalculateDistance(otherPosition, thePosition) <= 0.5)
				{
					emptyPositions.Add(pos);
				}
			}
			foreach (long pos in emptyPositions)
			{
				resultsByPosition.Remove(pos);
			}
		}

		/// <summary>
		/// The FindPlates overloads return null, not an empty result, when nothing is stored under
		/// the key.
		/// </summary>
		public AirfieldPlateResults FindPlates(Guid productCode)
		{
			AirfieldPlateResults plates;
			if (resultsByProduct.TryGetValue(productCode, out plates))
				return plates;
			return null;
		}

		public AirfieldPlateResults FindPlates(string countryCode)
		{
			AirfieldPlateResults plates;
			if (resultsByCountry.TryGetValue(countryCode, out plates))
				return plates;
			return null;
		}

		public AirfieldPlateResults FindPlates(IcaoEntity icao)
		{
			AirfieldPlateResults plates;
			if (resultsByIcao.TryGetValue(icao, out plates))
				return plates;
			return null;
		}

		/// <summary>
		/// Matches the packed position exactly. Unlike the Aerodrome overload, this one does not
		/// search for a nearby entry.
		/// </summary>
		public AirfieldPlateResults FindPlates(EarthPosition position)
		{
			AirfieldPlateResults plates;
			if (resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(position), out plates))
				return plates;
			return null;
		}

		/// <summary>
		/// An aerodrome with an ICAO entity is looked up by that alone, with no position fallback.
		/// Otherwise the exact position key is tried first, then the first stored position inside
		/// the same near zone that PurgePositionResultsNearPosition uses. If several positions
		/// qualify, dictionary order decides which is returned.
		/// </summary>
		public AirfieldPlateResults FindPlates(Aerodrome airfield)
		{
			AirfieldPlateResults plates;
			if (airfield.IcaoEntity != null)
			{
				if (resultsByIcao.TryGetValue(airfield.IcaoEntity, out plates))
					return plates;
				else
					return null;
			}
			if (resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(airfield.Position), out plates))
				return plates;
			foreach (KeyValuePair<long, AirfieldPlateResults> kvp in resultsByPosition)
			{
				EarthPosition position = EarthPosition.ConvertFromLong(kvp.Key);
				if (Math.Abs(airfield.Position.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(airfield.Position.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
					GreatCircle.CalculateDistance(airfield.Position, position) <= 0.5)
				{
					return kvp.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads forward to the first AirfieldPlateIndex element and throws ArgumentException if
		/// there is none. It then collects one result per Airfield child until the index's end tag.
		/// The Produced attribute is not read.
		/// </summary>
		public static List<AirfieldPlateResults> Deserialize(Stream stream)
		{
			XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
			if (!reader.ReadToFollowing("AirfieldPlateIndex"))
				throw new ArgumentException("stream");

			List<AirfieldPlateResults> results = new List<AirfieldPlateResults>();
			// Stays null until a Publishers element is read. Publishers must therefore come before
			// any Airfield that contains plates, because each plate's publisher is looked up in
			// this map.
			Dictionary<int, AirfieldPlatePublisher> publishers = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlateIndex")
					break;
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publishers")
					publishers = DeserializePublishers(reader);
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Airfield")
				{
					AirfieldPlateResults result = DeserializePlateResults(reader, publishers);
					results.Add(result);
				}
			}
			return results;
		}

		/// <summary>
		/// Builds the new container through MergeResults, so the proximity purge applies and
		/// PlateAvailabilityChanged fires, though no handler can be attached yet.
		/// </summary>
		public static AirfieldPlateContainer DeserializeContainer(Stream stream)
		{
			AirfieldPlateContainer container = new AirfieldPlateContainer();
			container.MergeResults(AirfieldPlateContainer.Deserialize(stream));
			return container;
		}

		/// <summary>
		/// Called with the reader on an Airfield start tag. A missing key attribute leaves its
		/// "none" value: null, long.MinValue or Guid.Empty. Plate children are then read until the
		/// Airfield end tag. ValidityTime is required and is parsed as fourteen digits in the form
		/// yyyyMMddHHmmss.
		/// </summary>
		private static AirfieldPlateResults DeserializePlateResults(XmlReader reader, Dictionary<int,AirfieldPlatePublisher> publishers)
		{
			IcaoEntity icao = null;
			if (reader.GetAttribute("ICAO") != null)
				icao = IcaoEntity.GetIcaoEntity(reader.GetAttribute("ICAO"));
			long position = long.MinValue;
			if (reader.GetAttribute("Position") != null)
				position = long.Parse(reader.GetAttribute("Position"), NumberStyles.Integer, CultureInfo.InvariantCulture);
			Guid productCode = Guid.Empty;
			if (reader.GetAttribute("ProductCode") != null)
				productCode = new Guid(reader.GetAttribute("ProductCode"));
			string countryCode = null;
			if (reader.GetAttribute("CountryCode") != null)
				countryCode = reader.GetAttribute("CountryCode");
			DateTime validityTime = DateTime.ParseExact(reader.GetAttribute("ValidityTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			// Only the validity time is marked UTC. Plate effective and expiry dates keep an
			// unspecified kind.
			validityTime = DateTime.SpecifyKind(validityTime, DateTimeKind.Utc);
			AirfieldPlateResults results = new AirfieldPlateResults(icao, position, productCode, countryCode, validityTime);

			// An empty Airfield element has no end tag, so reading on would consume the elements
			// that follow it.
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Airfield")
						break;
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Plate")
					{
						int id = int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture);
						AirfieldPlatePublisher publisher = publishers[int.Parse(reader.GetAttribute("Publisher"), CultureInfo.InvariantCulture)];
						string name = reader.GetAttribute("Name");
						string originalFilename = reader.GetAttribute("OriginalFilename");
						int size = int.Parse(reader.GetAttribute("Size"), CultureInfo.InvariantCulture);
						// Reuses the local; the results object is already built, so this sets only
						// the plate's code. Each plate takes the Airfield's ICAO and position
						// rather than attributes of its own.
						productCode = new Guid(reader.GetAttribute("ProductCode"));
						DateTime effectiveDate = DateTime.ParseExact(reader.GetAttribute("EffectiveDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
						// A plate with no ExpiresDate gets DateTime.MaxValue, which Serialize
						// treats as no expiry and omits.
						DateTime expiresDate = DateTime.MaxValue;
						if (reader.GetAttribute("ExpiresDate") != null)
							expiresDate = DateTime.ParseExact(reader.GetAttribute("ExpiresDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
						AirfieldDocumentType type;
						// A numeric type that is not a defined member maps to
						// AirfieldDocumentType.Unknown rather than failing.
						byte typeByte = (byte)int.Parse(reader.GetAttribute("Type"), CultureInfo.InvariantCulture);
						if (Enum.IsDefined(typeof(AirfieldDocumentType), typeByte))
							type = (AirfieldDocumentType)typeByte;
						else
							type = AirfieldDocumentType.Unknown;
						bool withdrawn = false;
						if (reader.GetAttribute("Withdrawn") != null)
							withdrawn = bool.Parse(reader.GetAttribute("Withdrawn"));
						string category = string.Empty;
						if (reader.GetAttribute("Category") != null)
							category = reader.GetAttribute("Category");
						AirfieldPlate plate = new AirfieldPlate(
							id,
							publisher,
							icao,
							position,
							name,
							originalFilename,
							category,
							size,
							productCode,
							effectiveDate,
							expiresDate,
							type,
							withdrawn);
                        // The Plate's children are read here so that GeoReferencing is handled and
                        // the outer loop resumes after the Plate end tag.
                        if (!reader.IsEmptyElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Plate")
                                    break;
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "GeoReferencing")
                                {
                                    ReadGeoReferencedPages(reader, plate.GeoReferencedPages);
                                }
                            }
                        }
						results.Results.Add(plate);
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Reads Publisher children into a map keyed by ID. If an ID repeats, the last one read is
		/// kept.
		/// </summary>
		private static Dictionary<int, AirfieldPlatePublisher> DeserializePublishers(XmlReader reader)
		{
			Dictionary<int,AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();
			if (!reader.IsEmptyElement)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Publishers")
						break;
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publisher")
					{
						AirfieldPlatePublisher publisher = new AirfieldPlatePublisher(
							int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture),
							reader.GetAttribute("Name"));
						publishers[publisher.ID] = publisher;
					}
				}
			}
			return publishers;
		}

		/// <summary>
		/// Writes one Publishers block holding each distinct publisher by ID, then every entry of
		/// the four maps in the order ICAO, position, product, country. The XmlWriter is disposed
		/// at the end of the using block; with default settings the stream itself stays open.
		/// </summary>
		public void Serialize(Stream stream)
		{
			// An entry filed under two keys is listed once per map, so it is written twice.
			List<AirfieldPlateResults> allResults = new List<AirfieldPlateResults>(resultsByIcao.Count + resultsByPosition.Count + resultsByProduct.Count + resultsByCountry.Count);
			allResults.AddRange(resultsByIcao.Values);
			allResults.AddRange(resultsByPosition.Values);
			allResults.AddRange(resultsByProduct.Values);
			allResults.AddRange(resultsByCountry.Values);

			Dictionary<int, AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();
			foreach (AirfieldPlateResults results in allResults)
			{
				foreach (AirfieldPlate plate in results.Results)
				{
					// The first publisher object seen for an ID is kept.
					if (!publishers.ContainsKey(plate.Publisher.ID))
						publishers[plate.Publisher.ID] = plate.Publisher;
				}
			}

			using (XmlWriter writer = 
				XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("AirfieldPlateIndex");
				// Records the write time in UTC. Deserialize does not read it back.
				writer.WriteAttributeString("Produced", DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

				writer.WriteStartElement("Publishers");
				foreach (AirfieldPlatePublisher publisher in publishers.Values)
				{
					writer.WriteStartElement("Publisher");
					writer.WriteAttributeString("ID", publisher.ID.ToString(CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Name", publisher.Name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				foreach (AirfieldPlateResults results in allResults)
				{
					writer.WriteStartElement("Airfield");
					// Writes only the first key present, in the priority ICAO, position, product,
					// country, so on reading back a result is filed under that key alone. A result
					// with none of the four throws NotSupportedException after its start tag has
					// been written.
					if (results.Icao != null)
					{
						writer.WriteAttributeString("ICAO", results.Icao.Identifier);
					}
					else if (results.Position != long.MinValue)
					{
						writer.WriteAttributeString("Position", results.Position.ToString(CultureInfo.InvariantCulture));
					}
					else if (results.ProductCode != Guid.Empty)
					{
						writer.WriteAttributeString("ProductCode", results.ProductCode.ToString());
					}
					else if (results.CountryCode != null)
					{
						writer.WriteAttributeString("CountryCode", results.CountryCode);
					}
					else
					{
						throw new NotSupportedException();
					}
					// Written without conversion, and Deserialize marks it UTC when reading.
					writer.WriteAttributeString("ValidityTime", results.ValidityTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
					foreach (AirfieldPlate plate in results.Results)
					{
						writer.WriteStartElement("Plate");
						writer.WriteAttributeString("ID", plate.ID.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Publisher", plate.Publisher.ID.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Name", plate.Name);
						writer.WriteAttributeString("OriginalFilename", plate.OriginalFilename);
						writer.WriteAttributeString("Category", plate.Category);
						writer.WriteAttributeString("Size", plate.Size.ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("ProductCode", plate.ProductCode.ToString());
						writer.WriteAttributeString("EffectiveDate", plate.EffectiveDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
						if (plate.ExpiresDate != DateTime.MaxValue)
							writer.WriteAttributeString("ExpiresDate", plate.ExpiresDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
						// Written as a number through a byte cast, matching the byte parse in
						// DeserializePlateResults.
						writer.WriteAttributeString("Type", ((int)(byte)plate.Type).ToString(CultureInfo.InvariantCulture));
						writer.WriteAttributeString("Withdrawn", plate.Withdrawn.ToString(CultureInfo.InvariantCulture));
						// The GeoReferencing element is written only when pages exist.
						// ReadGeoReferencedPages later fills plate.GeoReferencedPages from it.
						if (plate.HasGeoReferencedPages)
						{
							writer.WriteStartElement("GeoReferencing");
							WriteGeoReferencedPages(writer, plate.GeoReferencedPages);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
			}
		}

        /// <summary>
        /// Called with the reader on the container element. Its name is kept so the loop stops at
        /// the matching end tag. Each GeoReferencedPage becomes one GeoReferencingInformation
        /// holding its ReferencePoint children. When absent, Orientation defaults to NorthUp,
        /// FineRotation to 0 and AspectRatio to 1.
        /// </summary>
        public static void ReadGeoReferencedPages(XmlReader reader, List<GeoReferencingInformation> list)
        {
            string element = reader.Name;

            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == element)
                        return;
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "GeoReferencedPage")
                    {
                        int pageIndex = int.Parse(reader.GetAttribute("Index"), CultureInfo.InvariantCulture);
                        string description = null;
                        if (reader.GetAttribute("Description") != null)
                            description = reader.GetAttribute("Description");
                        float plateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                        float plateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                        float plateWidth = float.Parse(reader.GetAttribute("PlateWidth"), CultureInfo.InvariantCulture);
                        float plateHeight = float.Parse(reader.GetAttribute("PlateHeight"), CultureInfo.InvariantCulture);
                        GeoReferencePlateOrientation orientation = GeoReferencePlateOrientation.NorthUp;
                        if (reader.GetAttribute("Orientation") != null)
                            orientation = (GeoReferencePlateOrientation)(byte)int.Parse(reader.GetAttribute("Orientation"), CultureInfo.InvariantCulture);
                        float fineRotation = 0.0f;
                        float mapAspectRatio = 1.0f;
                        if (reader.GetAttribute("FineRotation") != null)
                            fineRotation = float.Parse(reader.GetAttribute("FineRotation"), CultureInfo.InvariantCulture);
                        if (reader.GetAttribute("AspectRatio") != null)
                            mapAspectRatio = float.Parse(reader.GetAttribute("AspectRatio"), CultureInfo.InvariantCulture);

                        // The check uses the stored value before any offset is removed. A page
                        // that fails it is not added, and the outer loop passes over its
                        // ReferencePoint children.
                        if (Enum.IsDefined(typeof(GeoReferencePlateOrientation), orientation))
                        {
                            // Removes the +3 offset that WriteGeoReferencedPages adds for pages
                            // with a fine rotation. A stored value of 4 with FineRotation 2.5
                            // becomes 1.
                            if (fineRotation != 0.0f && (byte)orientation >= 3)
                            {
                                orientation = (GeoReferencePlateOrientation)((byte)orientation - 3);
                            }
                            GeoReferencingInformation geo = new GeoReferencingInformation(
                                pageIndex,
                                description,
                                plateX,
                                plateY,
                                plateWidth,
                                plateHeight,
                                orientation,
                                mapAspectRatio,
                                fineRotation);


                            if (!reader.IsEmptyElement)
                            {
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "GeoReferencedPage")
                                        break;
                                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "ReferencePoint")
                                    {
                                        // Reuses the plateX and plateY locals; the page's own
                                        // values were already passed to the constructor.
                                        plateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                                        plateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                                        double longitude = double.Parse(reader.GetAttribute("Longitude"), CultureInfo.InvariantCulture);
                                        double latitude = double.Parse(reader.GetAttribute("Latitude"), CultureInfo.InvariantCulture);
                                        // EarthPosition is built with longitude first, then
                                        // latitude.
                                        geo.Points.Add(new GeoReferencePoint(plateX, plateY, new EarthPosition(longitude, latitude)));
                                    }
                                }
                            }
                            list.Add(geo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one GeoReferencedPage per entry, with coordinates at six decimals in invariant
        /// culture so they read back the same under any locale. Pages with a non-zero FineRotation
        /// get Orientation plus 3 and also AspectRatio and FineRotation attributes. Other pages
        /// omit those two, and the reader then uses 0 and 1.
        /// </summary>
        public static void WriteGeoReferencedPages(XmlWriter writer, List<GeoReferencingInformation> list)
		{
			foreach (GeoReferencingInformation geo in list)
			{
				writer.WriteStartElement("GeoReferencedPage");
				writer.WriteAttributeString("Index", geo.PageIndex.ToString(CultureInfo.InvariantCulture));
				if (geo.Description != null)
					writer.WriteAttributeString("Description", geo.Description);
				writer.WriteAttributeString("PlateX", geo.PlateX.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("PlateY", geo.PlateY.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("PlateWidth", geo.PlateWidth.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("PlateHeight", geo.PlateHeight.ToString("f6", CultureInfo.InvariantCulture));
				if (geo.FineRotation != 0.0f)
				{
					writer.WriteAttributeString("Orientation", ((byte)geo.Orientation + 3).ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					writer.WriteAttributeString("Orientation", ((byte)geo.Orientation).ToString(CultureInfo.InvariantCulture));
				}
				if (geo.FineRotation != 0.0f)
				{
					writer.WriteAttributeString("AspectRatio", geo.MapAspectRatio.ToString("f6", CultureInfo.InvariantCulture));
					// Six decimals, so a small rotation such as 0.04 reads back non-zero and the
					// orientation is shifted back.
					writer.WriteAttributeString("FineRotation", geo.FineRotation.ToString("f6", CultureInfo.InvariantCulture));
				}
				// Longitude and latitude come from each point's EarthPosition, in degrees.
				foreach (GeoReferencePoint referencePoint in geo.Points)
				{
					writer.WriteStartElement("ReferencePoint");
					writer.WriteAttributeString("PlateX", referencePoint.PlateX.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("PlateY", referencePoint.PlateY.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Longitude", referencePoint.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("Latitude", referencePoint.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}
	}
}
