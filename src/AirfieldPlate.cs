/*
 * Holds one airfield plate as values set once by the constructor, plus a list of geo-referenced
 * pages that starts empty. Callers fill that list through GeoReferencedPages, which hands out the
 * list itself rather than a copy. HasGeoReferencedPages reads that list's count, so it turns true
 * as soon as a caller adds a page.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// One airfield plate (an approach or aerodrome chart document) of a publisher, for an ICAO
    /// code or a position (packed as EarthPosition.ConvertToLong, long.MinValue for none).
    /// </summary>
    public class AirfieldPlate
    {
        private int id;
        private AirfieldPlatePublisher publisher;
        /// <summary>
        /// May be set together with position; the constructor does not check that only one of them
        /// is given.
        /// </summary>
        private IcaoEntity icao;
        private long position;
        private string name;
        private string originalFilename;
        private string category;
        /// <summary>
        /// Being an int, the byte size can go no higher than int.MaxValue.
        /// </summary>
        private int size;
        private Guid productCode;
        private DateTime effectiveDate;
        private DateTime expiresDate;
        private AirfieldDocumentType type;
        /// <summary>
        /// Kept as given; nothing in this class hides or filters out a withdrawn plate.
        /// </summary>
        private bool withdrawn;
        private List<GeoReferencingInformation> geoReferencedPages;

        /// <summary>
        /// Stores each argument as given, with no checks for null, a negative size or an expiry
        /// before the effective date.
        /// </summary>
        public AirfieldPlate(int id, AirfieldPlatePublisher publisher, IcaoEntity icao, long position, string name, string originalFilename, string category, int size, Guid productCode, DateTime effectiveDate, DateTime expiresDate, AirfieldDocumentType type, bool withdrawn)
        {
            this.id = id;
            this.publisher = publisher;
            this.icao = icao;
            this.position = position;
            this.name = name;
            this.originalFilename = originalFilename;
            this.category = category;
            this.size = size;
            this.productCode = productCode;
            this.effectiveDate = effectiveDate;
            this.expiresDate = expiresDate;
            this.type = type;
            this.withdrawn = withdrawn;
            // Each plate gets its own list, so pages added to one plate never show on another, and
            // the list is never null.
            this.geoReferencedPages = new List<GeoReferencingInformation>();
        }

        public int ID
        {
            get { return this.id; }
        }

        public AirfieldPlatePublisher Publisher
        {
            get { return this.publisher; }
        }

        public IcaoEntity Icao
        {
            get { return this.icao; }
        }

        public long Position
        {
            get { return this.position; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public string OriginalFilename
        {
            get { return this.originalFilename; }
        }

        public string Category
        {
            get { return this.category; }
        }

        /// <summary>
        /// The size of the document in bytes.
        /// </summary>
        public int Size
        {
            get { return this.size; }
        }

        public Guid ProductCode
        {
            get { return this.productCode; }
        }

        public DateTime EffectiveDate
        {
            get { return this.effectiveDate; }
        }

        /// <summary>
        /// When the plate expires; DateTime.MaxValue when it does not.
        /// </summary>
        public DateTime ExpiresDate
        {
            get { return this.expiresDate; }
        }

        public AirfieldDocumentType Type
        {
            get { return this.type; }
        }

        public bool Withdrawn
        {
            get { return this.withdrawn; }
        }

        /// <summary>
        /// The pages of the plate that are tied to positions on the earth.
        /// </summary>
        public List<GeoReferencingInformation> GeoReferencedPages
        {
            // Returns the live list: adding or removing here changes the plate itself, and
            // HasGeoReferencedPages with it.
            get { return this.geoReferencedPages; }
        }

        public bool HasGeoReferencedPages
        {
            get { return this.geoReferencedPages.Count != 0; }
        }
    }
}
