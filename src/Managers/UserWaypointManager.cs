using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class UserWaypointManager : PositionEntityManager<UserWaypoint>
    {
        private bool successfullyLoaded;

        public UserWaypointManager(MapDataManager entityLoader)
            : base(entityLoader) { }

        /// <summary>
        /// Returns whether the user waypoints were loaded successfully
        /// at the last atempt to load them.
        /// The reason why they may fail to load is if the file is locked because
        /// it's stored in some location automatically synced to a web location.
        /// </summary>
        public bool SuccessfullyLoaded
        {
            get { return successfullyLoaded; }
        }

        public void NotifySuccessfullyLoaded()
        {
            successfullyLoaded = true;
        }

        /// <summary>
        /// Writes a GPX 1.1 document; identifier and category go under each wpt's extensions, where
        /// ImportFromGpx looks for them.
        /// </summary>
        public static void ExportToGpx(IEnumerable<UserWaypoint> waypoints, Stream stream, string creator)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // The UTF-8 encoding set here includes the byte order mark.
            settings.Encoding = Encoding.UTF8;

            // Always save in UTF-8 with BOM
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");

                writer.WriteAttributeString("version", "1.1");
                writer.WriteAttributeString("creator", creator);

                foreach (UserWaypoint waypoint in waypoints)
                {
                    writer.WriteStartElement("wpt");

                    // Save everything with . as decimal point
                    writer.WriteAttributeString("lat", waypoint.Position.LatitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));
                    // Invariant culture and "f8" keep the decimal point and eight decimals, e.g.
                    // 47.5 becomes "47.50000000", whatever the user's locale.
                    writer.WriteAttributeString("lon", waypoint.Position.LongitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));

                    writer.WriteElementString("name", waypoint.Name);
                    writer.WriteElementString("sym", waypoint.Symbol.ToString());

                    writer.WriteStartElement("extensions");
                    writer.WriteElementString("identifier", waypoint.Identifier);
                    writer.WriteElementString("category", waypoint.Category);
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Writes a single element whose attribute names must match those read by Import.
        /// </summary>
        public static void Export(UserWaypoint waypoint, XmlTextWriter writer, string nodeName)
        {
            writer.WriteStartElement(nodeName);
            writer.WriteAttributeString("Name", waypoint.Name);
            writer.WriteAttributeString("Position", waypoint.Position.ToPlainString());
            writer.WriteAttributeString("Identifier", waypoint.Identifier);
            writer.WriteAttributeString("Category", waypoint.Category);
            writer.WriteAttributeString("Symbol", waypoint.Symbol.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Name and Position are required; reading a node without them throws. Identifier and
        /// category default to empty and the symbol to Circle.
        /// </summary>
        public static UserWaypoint Import(XmlNode waypointNode)
        {
            string name = waypointNode.Attributes["Name"].Value;
            EarthPosition position = EarthPosition.Parse(waypointNode.Attributes["Position"].Value);
            string identifier = string.Empty;
            if (waypointNode.Attributes["Identifier"] != null)
            {
                identifier = waypointNode.Attributes["Identifier"].Value;
            }

            string category = string.Empty;
            if (waypointNode.Attributes["Category"] != null)
            {
                category = waypointNode.Attributes["Category"].Value;
            }

            UserWaypointSymbol symbol = UserWaypointSymbol.Circle;
            if (waypointNode.Attributes["Symbol"] != null)
            {
                try
                {
                    // Parsing ignores case; any unrecognised or failing symbol value falls back to
                    // Circle.
                    symbol = (UserWaypointSymbol)System.Enum.Parse(typeof(UserWaypointSymbol), waypointNode.Attributes["Symbol"].Value, true);
                }
                catch
                {
                    symbol = UserWaypointSymbol.Circle;
                }
            }
            return new UserWaypoint(name, identifier, position, category, symbol);
        }

        /// <summary>
        /// Imports a list of waypoints from a Stream which is formatted according to the GPX standard.
        /// If the GPX document does not follow the standard, most of the waypoints can still be fetched,
        /// but the result is not guaranteed to be complete.
        /// </summary>
        /// <param name="stream">The stream to import from.</param>
        /// <returns>A list of imported waypoints.</returns>
        public static IEnumerable<UserWaypoint> ImportFromGpx(Stream stream)
        {
            List<UserWaypoint> importedWaypoints = new List<UserWaypoint>();
            // IgnoreWhitespace keeps whitespace nodes out of the way, so the Read after a start
            // element lands on its text.
            XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });

            // Advance to gpx node first to make sure we have the right file.
            // This way, no error is thrown if we were given the wrong file.
            if (!reader.ReadToFollowing("gpx"))
            {
                // Returns null, not an empty list, when no gpx element is found; callers must
                // check for that.
                return null;
            }

            // Loop through the document and retrieve all wpt nodes.
            while (reader.Read())
            {
                // Elements after the closing gpx tag are ignored.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "gpx")
                {
                    break;
                }
                // The location and the index are always given as attributes in a wpt node.
                // "name" and "sym" are usually present as child nodes, "extensions" may be omitted.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "wpt")
                {
                    // A wpt lacking lat or lon makes double.Parse throw and aborts the whole
                    // import.
                    double lat = double.Parse(reader.GetAttribute("lat"), CultureInfo.InvariantCulture);
                    double lon = double.Parse(reader.GetAttribute("lon"), CultureInfo.InvariantCulture);
                    string name = string.Empty;
                    string identifier = string.Empty;
                    string category = string.Empty;
                    UserWaypointSymbol symbol = UserWaypointSymbol.Circle;

                    // Process waypoint node's child nodes.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "wpt")
                        {
                            break;
                        }
                        // Empty elements are skipped because reading past them would consume the
                        // next node as their value.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "name" && !reader.IsEmptyElement)
                        {
                            // Only the first text node is taken; if the element holds other
                            // content first, Value may be empty.
                            reader.Read();
                            name = reader.Value;
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "sym" && !reader.IsEmptyElement)
                        {
                            reader.Read();
                            try
                            {
                                // Only ArgumentException is caught here, so an unknown symbol name
                                // keeps Circle.
                                symbol = (UserWaypointSymbol)System.Enum.Parse(typeof(UserWaypointSymbol), reader.Value, true);
                            }
                            catch (System.ArgumentException)
                            {
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "extensions" && !reader.IsEmptyElement)
                        {
                            // Process the waypoint node's "extensions" node.
                            while (reader.Read())
                            {
                                // Unrecognised elements inside extensions are read past and
                                // ignored.
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "extensions")
                                {
                                    break;
                                }
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "identifier" && !reader.IsEmptyElement)
                                {
                                    reader.Read();
                                    identifier = reader.Value;
                                }
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "category" && !reader.IsEmptyElement)
                                {
                                    reader.Read();
                                    category = reader.Value;
                                }
                            }
                        }
                    }

                    // All relevant information retrieved for the point, create user waypoint now.
                    UserWaypoint result = new UserWaypoint(name, identifier, new EarthPosition(lon, lat), category, symbol);
                    // Matching is by local tag name only, so wpt elements from any namespace are
                    // accepted.
                    importedWaypoints.Add(result);
                }
            }

            return importedWaypoints;
        }
    }
}
