using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The plates found for one key (an ICAO code, a position, a product or a country; the others
    /// are null, long.MinValue or Guid.Empty) and when they were looked up.
    /// </summary>
    public class AirfieldPlateResults
    {
        private IcaoEntity icao;
        private long position;
        private Guid productCode;
        private string countryCode;
        private DateTime validityTime;
        private List<AirfieldPlate> results;

        public AirfieldPlateResults(IcaoEntity icao, long position, Guid productCode, string countryCode, DateTime validityTime)
        {
            this.icao = icao;
            this.position = position;
            this.productCode = productCode;
            this.countryCode = countryCode;
            this.validityTime = validityTime;
            this.results = new List<AirfieldPlate>();
        }

        public IcaoEntity Icao
        {
            get { return this.icao; }
        }

        public long Position
        {
            get { return this.position; }
        }

        public Guid ProductCode
        {
            get { return this.productCode; }
        }

        public string CountryCode
        {
            get { return this.countryCode; }
        }

        public DateTime ValidityTime
        {
            get { return this.validityTime; }
        }

        public List<AirfieldPlate> Results
        {
            get { return this.results; }
        }
    }
}
