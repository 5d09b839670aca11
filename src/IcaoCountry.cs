/*
 * Lists the European countries whose two-letter ICAO prefixes are known here, and picks out the
 * ones that appear among a set of aerodromes. GetUsedIcaoCountries walks the aerodrome manager
 * once and collects the first two characters of each aerodrome's identifier. It then filters the
 * shared Countries table by those prefixes. The table is built on first access, and the same array
 * is returned from then on.
 */
using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    public class IcaoCountry
    {
        /// <summary>
        /// Filled by the Countries getter on its first read; null until then.
        /// </summary>
        private static IcaoCountry[] countries;

        public string Name;
        public string Code;

        public IcaoCountry(string name, string code)
        {
            this.Name = name;
            this.Code = code;
        }

        /// <summary>
        /// Returns the countries in the order of the Countries table, not in aerodrome order. A
        /// country appears once however many aerodromes share its prefix, and prefixes that are not
        /// in the table are dropped.
        /// </summary>
        public static IEnumerable<IcaoCountry> GetUsedIcaoCountries(AerodromeManager airfieldManager)
        {
            // flags enable us to quickly see whether a country is used.
            Dictionary<string, bool> flags = new Dictionary<string, bool>();
             
            foreach(Aerodrome airfield in airfieldManager)
            {
                // Aerodromes without an ICAO entity contribute no prefix.
                if(airfield.IcaoEntity != null)
                {
                    // IcaoEntity only builds identifiers of exactly four characters, so this
                    // two-character substring stays in range; an identifier such as "EDDF" yields
                    // "ED", which matches Germany.
                    string prefix = airfield.IcaoEntity.Identifier.Substring(0,2);
                    // Only the key matters: a repeated prefix overwrites the same entry, so the
                    // dictionary acts as a set.
                    flags[prefix] = true;
                }
            }

            List<IcaoCountry> list = new List<IcaoCountry>();
            foreach(IcaoCountry country in Countries)
            {
                // The lookup is case-sensitive, and it matches because the identifiers are stored
                // upper-case and the table codes are written upper-case.
                if(flags.ContainsKey(country.Code))
                {
                    list.Add(country);
                }
            }

            return list;
        }

        /// <summary>
        /// Callers receive the shared array itself, so any element changed through it is seen by
        /// every later caller.
        /// </summary>
        public static IcaoCountry[] Countries
        {
            get
            {
                // http://en.wikipedia.org/wiki/ICAO_prefix
                if (countries == null)
                {
                    countries = new IcaoCountry[] {
                        new IcaoCountry("Albania", "LA"),
                        new IcaoCountry("Austria", "LO"),
                        new IcaoCountry("Belarus", "UM"),
                        new IcaoCountry("Belgium", "EB"),
                        new IcaoCountry("Bosnia and Herzegovina", "LQ"),
                        new IcaoCountry("Bulgaria", "LB"),
                        new IcaoCountry("Croatia", "LD"),
                        new IcaoCountry("Cyprus", "LC"),
                        new IcaoCountry("Czech Republic", "LK"),
                        new IcaoCountry("Denmark", "EK"),
                        new IcaoCountry("Estonia", "EE"),
                        new IcaoCountry("Finland", "EF"),
                        new IcaoCountry("France", "LF"),
                        new IcaoCountry("Germany", "ED"),
                        new IcaoCountry("Greece", "LG"),
                        new IcaoCountry("Greenland", "BG"),
                        new IcaoCountry("Hungary", "LH"),
                        new IcaoCountry("Iceland", "BI"),
                        new IcaoCountry("Ireland", "EI"),
                        new IcaoCountry("Italy", "LI"),
                        new IcaoCountry("Latvia", "EV"),
                        new IcaoCountry("Lithuania", "EY"),
                        new IcaoCountry("Macedonia", "LW"),
                        new IcaoCountry("Malta", "LM"),
                        new IcaoCountry("Moldova", "LU"),
                        new IcaoCountry("Netherlands", "EH"),
                        new IcaoCountry("Norway", "EN"),
                        new IcaoCountry("Poland", "EP"),
                        new IcaoCountry("Portugal", "LP"),
                        new IcaoCountry("Romania", "LR"),
                        new IcaoCountry("Serbia and Montenegro", "LY"),
                        new IcaoCountry("Slovakia", "LZ"),
                        new IcaoCountry("Slovenia", "LJ"),
                        new IcaoCountry("Spain", "LE"),
                        new IcaoCountry("Sweden", "ES"),
                        new IcaoCountry("Switzerland", "LS"),
                        new IcaoCountry("Turkey", "LT"),
                        new IcaoCountry("Ukraine", "UK"),
                        new IcaoCountry("United Kingdom", "EG") };
                }
                return countries;
            }
        }
    }
}
