using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
    /// <summary>
    /// Contains information about cloud at a point in space.
    /// </summary>
    public class CloudInformation
    {
        private CloudCoverage coverage;
        private CloudType type;
        private int bottom;
        private int top;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="coverage">Cloud coverage.</param>
        /// <param name="bottom">Base of cloud.</param>
        /// <param name="top">Top of cloud.</param>
        public CloudInformation(CloudCoverage coverage, int bottom, int top)
        {
            this.coverage = coverage;
            this.bottom = bottom;
            this.top = top;
        }

        /// <summary>
        /// Returns the cloud base of a cloud layer stack, which is the lowest broken or overcast,
        /// or if not available the lowest cloud base.
        /// </summary>
        /// <param name="cloud"></param>
        /// <returns></returns>
        public static int GetCloudBase(IEnumerable<CloudInformation> cloud)
        {
            // Both minimums start at int.MaxValue as a "not seen" marker, so an empty sequence
            // returns int.MaxValue rather than throwing.
            int bestBroken = int.MaxValue;
            int bestNonbroken = int.MaxValue;

            foreach (CloudInformation ci in cloud)
            {
                // Only broken and overcast layers count towards the ceiling; few and scattered
                // layers are used only when there is no ceiling.
                if (ci.Coverage == CloudCoverage.Overcast || ci.Coverage == CloudCoverage.Broken)
                {
                    bestBroken = Math.Min(bestBroken, ci.Bottom);
                }

                // Every layer, ceiling or not, feeds the fallback minimum.
                bestNonbroken = Math.Min(bestNonbroken, ci.Bottom);
            }

            // Example: FEW at 1000 and BKN at 3000 gives 3000, while FEW at 1000 and SCT at 2000
            // gives 1000.
            if (bestBroken != int.MaxValue)
            {
                return bestBroken;
            }

            return bestNonbroken;
        }

        /// <summary>
        /// Returns a friendly representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string text = this.FriendlyCoverage;

            // The type is left out of the text when it is not known.
            if (this.Type != CloudType.Unknown)
            {
                text = text + " " + this.FriendlyType;
            }

            // Only the base is shown, because parsed layers always have a top of 0.
            text = text + " at " + FormattingOptions.Default.FormatVerticalDistance(this.bottom);

            return text;
        }

        /// <summary>
        /// Returns a friendly version of <see cref="Type"/>.
        /// </summary>
        private string FriendlyType
        {
            get
            {
                switch (this.Type)
                {
                    case CloudType.Altocumulus: return "Altocumulus";
                    case CloudType.Cirrus: return "Cirrus";
                    case CloudType.Cumulonimbus: return "Cumulonimbus";
                    case CloudType.Cumulus: return "Cumulus";
                    case CloudType.Stratocumulus: return "Stratocumulus";
                    case CloudType.ToweringCumulus: return "Towering Cumulus";
                    case CloudType.Unknown: return "Unknown";
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Returns a friendly version of <see cref="Coverage"/>.
        /// </summary>
        private string FriendlyCoverage
        {
            get
            {
                // A coverage with no case here throws, so ToString fails for it.
                switch (this.Coverage)
                {
                    case CloudCoverage.Scattered: return "Scattered";
                    case CloudCoverage.Broken: return "Broken";
                    case CloudCoverage.Few: return "Few";
                    case CloudCoverage.Overcast: return "Overcast";
                    default: throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Regular expression matching a cloud information group.
        /// </summary>
        public static readonly string Regex = "(FEW|SCT|BKN|OVC|///)([0-9]{3}|///)(CB|TCU|AC|CU|CI|SC|///)?";

        /// <summary>
        /// Parses a cloud information string.
        /// </summary>
        /// <param name="cloudData">String of cloud information.</param>
        /// <returns></returns>
        public static CloudInformation Parse(string cloudData)
        {
            if (cloudData == null)
            {
                throw new ArgumentNullException("cloudData");
            }

            CloudType type = CloudType.Unknown;

            // TCU is tested before CU because "TCU" also ends in "CU"; in the other order a
            // towering cumulus would parse as Cumulus and leave a stray "T". A group without a
            // known suffix, such as one ending in "///", keeps the type Unknown and is left
            // unchanged.
            if (cloudData.EndsWith("CB", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.Cumulonimbus;
                cloudData = cloudData.Substring(0, cloudData.Length - 2);
            }
            else if (cloudData.EndsWith("TCU", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.ToweringCumulus;
                cloudData = cloudData.Substring(0, cloudData.Length - 3);
            }
            else if (cloudData.EndsWith("AC", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.Altocumulus;
                cloudData = cloudData.Substring(0, cloudData.Length - 2);
            }
            else if (cloudData.EndsWith("CU", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.Cumulus;
                cloudData = cloudData.Substring(0, cloudData.Length - 2);
            }
            else if (cloudData.EndsWith("CI", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.Cirrus;
                cloudData = cloudData.Substring(0, cloudData.Length - 2);
            }
            else if (cloudData.EndsWith("SC", StringComparison.OrdinalIgnoreCase))
            {
                type = CloudType.Stratocumulus;
                cloudData = cloudData.Substring(0, cloudData.Length - 2);
            }

            CloudCoverage cc;
            // Coverage is matched without regard to case. Fewer than three remaining characters
            // throw ArgumentOutOfRangeException.
            switch (cloudData.Substring(0, 3).ToUpper(CultureInfo.InvariantCulture))
            {
                case "FEW": cc = CloudCoverage.Few; break;

                case "SCT": cc = CloudCoverage.Scattered; break;

                case "BKN": cc = CloudCoverage.Broken; break;

                case "OVC": cc = CloudCoverage.Overcast; break;

                // A missing coverage gives null instead of an exception, so callers must allow for
                // null results.
                case "///": return null;

                default: throw new ArgumentException("cloudData");
            }

            // The height must be exactly the three characters after the coverage. Anything after
            // them is ignored, and a shorter string throws.
            string sBottom = cloudData.Substring(3, 3);

            if (sBottom == "///")
            {
                return null;
            }

            // Heights are reported in hundreds of feet, so "025" becomes 2500 feet. Non-digit text
            // throws FormatException.
            int bottom = int.Parse(sBottom) * 100;

            // The group carries no cloud top, so the top is always 0 here.
            return new CloudInformation(cc, bottom, 0) { Type = type };
        }

        /// <summary>
        /// Returns the kind of cloud reported.
        /// </summary>
        public CloudType Type
        {
            get
            {
                return this.type;
            }

            private set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Returns the cloud coverage.
        /// </summary>
        public CloudCoverage Coverage
        {
            get
            {
                return this.coverage;
            }
        }

        /// <summary>
        /// Returns the bottom of the cloud layer, in feet.
        /// </summary>
        public int Bottom
        {
            get
            {
                return this.bottom;
            }
        }

        /// <summary>
        /// Returns the top of the cloud layer, in feet.
        /// </summary>
        public int Top
        {
            get
            {
                return this.top;
            }
        }
    }
}
