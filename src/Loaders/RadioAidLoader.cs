using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="RadioAid"/>s.
    /// </summary>
    /// <remarks>
    /// .radioaids.csv: one row a radio aid: position (as EarthPosition.ToPlainString writes it),
    /// name, identifier, RadioAidType as a number, frequency (MHz, or kHz for NDBs and locators),
    /// and optionally the station's published magnetic variation in degrees east. Without it the
    /// variation is worked out with the magnetic declination model at loading. Rows with another
    /// number of fields are skipped.
    /// </remarks>
    public static class RadioAidLoader
    {
        public static EntityPackage<RadioAid> LoadRadioAids(Stream stream, MagneticDeclination magneticDeclination)
        {
            List<RadioAid> radioAids = new List<RadioAid>();
            string csv;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                csv = reader.ReadToEnd();
            }

            foreach (string[] fields in Csv.ParseCsv(csv))
            {
                if (fields.Length != 5 && fields.Length != 6)
                    continue;
                try
                {
                    EarthPosition position = EarthPosition.Parse(fields[0]);
                    float variation = float.NaN;
                    if (fields.Length == 6)
                    {
                        variation = float.Parse(fields[5], CultureInfo.InvariantCulture);
                    }
                    else if (magneticDeclination != null)
                    {
                        MagneticDeclinationWarning warning;
                        variation = magneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)position.LatitudeInDegrees, (float)position.LongitudeInDegrees, 0, out warning);
                    }
                    radioAids.Add(new RadioAid(fields[1], fields[2], position,
                        (RadioAidType)int.Parse(fields[3], CultureInfo.InvariantCulture),
                        double.Parse(fields[4], CultureInfo.InvariantCulture), variation));
                }
                catch (Exception ex)
                {
                    throw new Exception("Error reading radio aid \"" + fields[0] + "\": " + ex.Message, ex);
                }
            }
            return new EntityPackage<RadioAid>(radioAids.ToArray());
        }
    }
}
