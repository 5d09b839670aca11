using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// Single part of a TAF
    /// </summary>
    public class TafPart
    {
        /// <summary>
        /// Construct a new TafPart
        /// </summary>
        /// <param name="type">The type of forecast</param>
        internal TafPart(TafPartType type)
        {
            // The lists are created here so the collection properties never return null.
            this.type = type;
            this.cloudLayers = new List<CloudInformation>();
            this.icingLayers = new List<IcingLayer>();
            this.weatherInformation = new List<WeatherInformation>();
            this.visibilityInformation = new List<VisibilityInformation>();
        }

        /// <summary>
        /// MinValue means the part has no validity start or end set.
        /// </summary>
        private DateTime fromDate = DateTime.MinValue;
        private DateTime toDate = DateTime.MinValue;

        private TafPartType type;

        /// <summary>
        /// A part without a PROB group defaults to 100 percent.
        /// </summary>
        private int probability = 100;

        /// <summary>
        /// Gets whether no significant weather is forecast
        /// </summary>
        public bool NoSignificantWeather
        {
            get { return this.noSignificantWeather; }
            internal set { this.noSignificantWeather = value; }
        }

        /// <summary>
        /// Gets the vertical visibility.
        /// </summary>
        public VerticalVisibility VerticalVisibility
        {
            get { return this.verticalVisibility; }
            internal set { this.verticalVisibility = value; }
        }

        private WindInformation wind;
        private TemperatureInformation temperatureInformation;

        /// <summary>
        /// Gets the temperature information
        /// </summary>
        public TemperatureInformation TemperatureInformation
        {
            get { return this.temperatureInformation; }
        }

        /// <summary>
        /// Gets a combination in CloudCoverageDescription of the level of sky cover
        /// with various alert conditions.
        /// 
        /// These conditions include "No significant cloud cover" (NSC), "Sky clear" (SKC/CLR/NCD)
        /// and "CAVOK" which means, effectively, good visibility and blue skies.
        /// </summary>
        public CloudCoverageDescription CloudCoverage
        {
            get { return this.cloudCoverage; }
            internal set { this.cloudCoverage = value; }
        }

        private CloudCoverageDescription cloudCoverage;

        /// <summary>
        /// Air pressure in Hectopascal
        /// </summary>
        public float Pressure
        {
            get { return this.pressure; }
            internal set { this.pressure = value; }
        }

        /// <summary>
        /// NaN means no pressure was given. Check it with float.IsNaN, because NaN never compares
        /// equal to itself.
        /// </summary>
        private float pressure = float.NaN;

        /// <summary>
        /// Gets the predominant wind conditions
        /// </summary>
        public WindInformation Wind
        {
            get { return this.wind; }
            internal set { this.wind = value; }
        }

        /// <summary>
        /// Gets the icing layers
        /// </summary>
        public System.Collections.Generic.ICollection<IcingLayer> IcingLayers
        {
            get { return this.icingLayers; }
        }

        /// <summary>
        /// Gets a collection of cloud layers
        /// </summary>
        public System.Collections.Generic.ICollection<CloudInformation> CloudLayers
        {
            get { return this.cloudLayers; }
        }

        /// <summary>
        /// Gets a collection of weather details
        /// </summary>
        public System.Collections.Generic.ICollection<WeatherInformation> Weather
        {
            get { return this.weatherInformation; }
        }

        /// <summary>
        /// Gets the prevailing visibility
        /// </summary>
        public VisibilityInformation PrevailingVisibility
        {
            get { return this.prevailingVisibility; }
            internal set { this.prevailingVisibility = value; }
        }

        /// <summary>
        /// Gets a list of visibility information
        /// </summary>
        public List<VisibilityInformation> Visibility
        {
            get { return this.visibilityInformation; }
        }

        /// <summary>
        /// Gets the from date and time
        /// </summary>
        public DateTime FromDate
        {
            get { return this.fromDate; }
            internal set { this.fromDate = value; }
        }

        /// <summary>
        /// Gets the to date and time
        /// </summary>
        public DateTime ToDate
        {
            get { return this.toDate; }
            internal set { this.toDate = value; }
        }

        /// <summary>
        /// Gets the probability in percent
        /// </summary>
        public int Probability
        {
            get { return this.probability; }
            internal set { this.probability = value; }
        }

        /// <summary>
        /// Type of forecast
        /// </summary>
        public TafPartType Type { get { return this.type; } }

        private bool noSignificantWeather;

        // layers of cloud in the atmosphere
        private List<CloudInformation> cloudLayers;

        // layers of icing in the atmosphere
        private List<IcingLayer> icingLayers;

        // layers of weather in the atmosphere
        private List<WeatherInformation> weatherInformation;

        /// <summary>
        /// The prevailing visibility
        /// </summary>
        private VisibilityInformation prevailingVisibility;

        // List of visibility information
        private List<VisibilityInformation> visibilityInformation;
        private VerticalVisibility verticalVisibility;
    }
}
