/*
 * Holds aircraft equipment designator codes. Two fixed catalogues of designator and name pairs are
 * built once in the static constructor: one for communication, navigation and approach equipment,
 * and one for surveillance. Each list instance records which catalogue entries are present. Parse
 * reads a designator string against one catalogue and ToString writes the present designators
 * back. GetCnaText and GetSurvText turn that output into field text, with S standing for L, O and
 * V together and N for no surveillance. Entries are matched by reference, so callers must take
 * them from the catalogues, for example through FindEquipment.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Garvelix.Aviation
{
    public class AircraftEquipmentList
    {
        /// <summary>
        /// Shared catalogues filled once by the static constructor; every list entry and every
        /// FindEquipment result points into these same objects.
        /// </summary>
        private static List<AircraftEquipment> communicationNavigationApproach;
        private static List<AircraftEquipment> surveillance;
        /// <summary>
        /// Keys are catalogue entries; a false value marks equipment explicitly set absent, which
        /// ToString skips just like a missing key.
        /// </summary>
        private Dictionary<AircraftEquipment, bool> equipmentDictionary;

        /// <summary>
        /// The order within each catalogue is the order in which Parse and FindEquipment test
        /// designators.
        /// </summary>
        static AircraftEquipmentList()
        {
            communicationNavigationApproach = new List<AircraftEquipment>();
            communicationNavigationApproach.Add(new AircraftEquipment("A", "GBAS Ldg System"));
            communicationNavigationApproach.Add(new AircraftEquipment("B", "LPV (APV with SBAS)"));
            communicationNavigationApproach.Add(new AircraftEquipment("C", "LORAN C"));
            communicationNavigationApproach.Add(new AircraftEquipment("D", "DME"));
            communicationNavigationApproach.Add(new AircraftEquipment("E1", "FMC WPR ACARS"));
            communicationNavigationApproach.Add(new AircraftEquipment("E2", "D-FIS ACARS"));
            communicationNavigationApproach.Add(new AircraftEquipment("E3", "PDC ACARS"));
            communicationNavigationApproach.Add(new AircraftEquipment("F", "ADF"));
            communicationNavigationApproach.Add(new AircraftEquipment("G", "GNSS"));
			communicationNavigationApproach.Add(new AircraftEquipment("H", "HF RTF"));
			communicationNavigationApproach.Add(new AircraftEquipment("I", "Inertial Navigation"));
			communicationNavigationApproach.Add(new AircraftEquipment("J1", "CPDLC ATN VDL Mode 2"));
			communicationNavigationApproach.Add(new AircraftEquipment("J2", "CPDLC FANS 1/A HFDL"));
			communicationNavigationApproach.Add(new AircraftEquipment("J3", "CPDLC FANS 1/A VDL Mode A"));
			communicationNavigationApproach.Add(new AircraftEquipment("J4", "CPDLC FANS 1/A VDL Mode 2"));
			communicationNavigationApproach.Add(new AircraftEquipment("J5", "CPDLC FANS 1/A SATCOM (INMARSAT)"));
			communicationNavigationApproach.Add(new AircraftEquipment("J6", "CPDLC FANS 1/A SATCOM (MTRSAT)"));
			communicationNavigationApproach.Add(new AircraftEquipment("J7", "CPDLC FANS 1/A SATCOM (Iridium)"));
			communicationNavigationApproach.Add(new AircraftEquipment("K", "MLS"));
            communicationNavigationApproach.Add(new AircraftEquipment("L", "ILS"));
			communicationNavigationApproach.Add(new AircraftEquipment("M1", "ATC RTF SATCOM (INMARSAT)"));
			communicationNavigationApproach.Add(new AircraftEquipment("M2", "ATC RTF (MTSAT)"));
			communicationNavigationApproach.Add(new AircraftEquipment("M3", "ATC RTF (Iridium)"));
            communicationNavigationApproach.Add(new AircraftEquipment("O", "VOR"));
            communicationNavigationApproach.Add(new AircraftEquipment("R", "PBN Approved"));
            communicationNavigationApproach.Add(new AircraftEquipment("T", "TACAN"));
            communicationNavigationApproach.Add(new AircraftEquipment("U", "UHF RTF"));
            communicationNavigationApproach.Add(new AircraftEquipment("V", "VHF RTF"));
            communicationNavigationApproach.Add(new AircraftEquipment("W", "RVSM Approved"));
            communicationNavigationApproach.Add(new AircraftEquipment("X", "MNPS Approved"));
            communicationNavigationApproach.Add(new AircraftEquipment("Y", "VHF with with 8.33 kHz Spacing"));
            communicationNavigationApproach.Add(new AircraftEquipment("Z", "Additional Equipment (not in this list)"));

            surveillance = new List<AircraftEquipment>();
            surveillance.Add(new AircraftEquipment("A", "Mode A"));
            surveillance.Add(new AircraftEquipment("C", "Mode A/C"));
            surveillance.Add(new AircraftEquipment("E", "Mode S (ident, alt, ADS-B)"));
            surveillance.Add(new AircraftEquipment("H", "Mode S (ident, alt, enhanced surveillance capability)"));
            surveillance.Add(new AircraftEquipment("I", "Mode S (ident)"));
            surveillance.Add(new AircraftEquipment("L", "Mode S (ident, alt, ADS-B, enhanced surveillance capability)"));
            surveillance.Add(new AircraftEquipment("P", "Mode S (alt)"));
            surveillance.Add(new AircraftEquipment("S", "Mode S (ident, alt)"));
            surveillance.Add(new AircraftEquipment("X", "Mode S"));
            surveillance.Add(new AircraftEquipment("B1", "ADS-B with dedicated 1090 MHz ADS-B \"out\" capability"));
            surveillance.Add(new AircraftEquipment("B2", "ADS-B with dedicated 1090 MHz ADS-B \"out\" and \"in\" capability"));
            surveillance.Add(new AircraftEquipment("U1", "ADS-B \"out\" capability using UAT"));
            surveillance.Add(new AircraftEquipment("U2", "ADS-B \"out\" and \"in\" capability using UAT"));
            surveillance.Add(new AircraftEquipment("V1", "ADS-B \"out\" capability using VDL Mode 4"));
            surveillance.Add(new AircraftEquipment("V2", "ADS-B \"out\" and \"in\" capability using VDL Mode 4"));
            surveillance.Add(new AircraftEquipment("D1", "ADS-C with FANS 1/A capabilities"));
            surveillance.Add(new AircraftEquipment("G1", "ADS-C with ATN capabilities"));            
        }

        public AircraftEquipmentList()
        {
            this.equipmentDictionary = new Dictionary<AircraftEquipment,bool>();
        }

        /// <summary>
        /// Clears the list first, so the result reflects only this string. An entry is present when
        /// its designator occurs anywhere in the string, as a plain substring test: 'SDFG' becomes
        /// 'SDFGLOV' and marks D, F, G, L, O and V, while the S itself, which has no catalogue
        /// entry, adds nothing. The S expansion applies only when potentialEquipment is the shared
        /// catalogue object itself, since == compares references here.
        /// </summary>
        public static void Parse(AircraftEquipmentList list, string equipmentString, IList<AircraftEquipment> potentialEquipment)
        {
            list.equipmentDictionary.Clear();
            // "S" in the communication and navigation codes stands for L, O and V, the form that
            // GetCnaText writes.
            if (potentialEquipment == CommunicationNavigationApproach && equipmentString.IndexOf('S') != -1)
                equipmentString += "LOV";
            foreach (AircraftEquipment element in potentialEquipment)
            {
                if (equipmentString.IndexOf(element.Designator) != -1)
                {
                    list.equipmentDictionary[element] = true;
                }
            }
        }

        public override string ToString()
        {
            return ConcatenateEquipment(this.equipmentDictionary);
        }

        /// <summary>
        /// Appends the designator of each entry set to true, with no separator; entries marked
        /// false are left out.
        /// </summary>
        private string ConcatenateEquipment(Dictionary<AircraftEquipment, bool> ed)
        {
            StringBuilder es = new StringBuilder();
            foreach (KeyValuePair<AircraftEquipment, bool> item in ed)
            {
                if (item.Value)
                {
                    es.Append(item.Key.Designator);
                }
            }
            return es.ToString();
        }

        /// <summary>
        /// An empty list gives N, so the surveillance text is never empty.
        /// </summary>
        public static string GetSurvText(AircraftEquipmentList list)
        {
            string txt = list.ToString();
            if (txt.Length == 0)
            {
                txt = "N";
            }
            return txt;
        }

        /// <summary>
        /// When L, O and V are all present they are dropped and replaced by a leading S, so
        /// 'DFGLOV' becomes 'SDFG'; with any one of them missing the text is returned unchanged. No
        /// other designator in the communication catalogue contains these letters, so the Replace
        /// calls strip only those three codes.
        /// </summary>
        public static string GetCnaText(AircraftEquipmentList list)
        {
            string txt = list.ToString();

            if(txt.IndexOf('L')!=-1&& txt.IndexOf('O')!=-1&& txt.IndexOf('V')!=-1)
            {
                txt="S"+txt.Replace("L",string.Empty).Replace("O",string.Empty).Replace("V",string.Empty);
            }
            return txt;
        }

        /// <summary>
        /// Marks L, O and V, so GetCnaText on the result gives 'S'.
        /// </summary>
        public static AircraftEquipmentList CreateStandardCna()
        {
            AircraftEquipmentList l = new AircraftEquipmentList();
            l.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "L"), true);
            l.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "O"), true);
            l.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "V"), true);
            return l;
        }

        /// <summary>
        /// Marks surveillance S, so GetSurvText on the result gives 'S'.
        /// </summary>
        public static AircraftEquipmentList CreateStandardSurv()
        {
            AircraftEquipmentList l = new AircraftEquipmentList();
            l.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.Surveillance, "S"), true);
            return l;
        }

        /// <summary>
        /// Setting false keeps the entry as a key but leaves it out of ToString.
        /// </summary>
        public void SetEquipment(AircraftEquipment equipment, bool present)
        {
            equipmentDictionary[equipment] = present;
        }

        /// <summary>
        /// Entries never set read as absent.
        /// </summary>
        public bool GetEquipment(AircraftEquipment equipment)
        {
            bool present;
            if (this.equipmentDictionary.TryGetValue(equipment, out present))
            {
                return present;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Linear search by exact designator; returns null when nothing matches.
        /// </summary>
        public static AircraftEquipment FindEquipment(IList<AircraftEquipment> potentialEquipment, string designator)
        {
            foreach (AircraftEquipment element in potentialEquipment)
            {
                if (element.Designator == designator)
                {
                    return element;
                }
            }

            return null;
        }

        public static IList<AircraftEquipment> CommunicationNavigationApproach
        {
            get { return AircraftEquipmentList.communicationNavigationApproach; }
        }

        public static IList<AircraftEquipment> Surveillance
        {
            get { return AircraftEquipmentList.surveillance; }
        }
    }

    /// <summary>
    /// Catalogue entry; the constructor is internal and Equals is not overridden, so two entries
    /// are equal only when they are the same object.
    /// </summary>
    public class AircraftEquipment
    {
        private string designator;
        private string name;
        internal AircraftEquipment(string designator, string name)
        {
            this.designator = designator;
            this.name = name;
        }

        public string Designator
        {
            get { return this.designator; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Returns the descriptive name, not the designator.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
