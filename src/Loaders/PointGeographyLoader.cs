using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Provides methods for loading <see cref="PointGeography"/> (.points.skg).
    /// </summary>
    /// <remarks>
    /// .points.skg: int key, int count, then each point: byte PointGeographyType, float longitude,
    /// float latitude, and by type: tunnel entrances: byte angle in half degrees; SceneryLabel:
    /// byte SceneryLabelType, string name; InstrumentFan: string ICAO code, byte angle in half
    /// degrees; MountainPass: string name, int16 elevation and int16 recommended altitude in
    /// feet, byte angle in half degrees (255 for none); RoadLabel2: byte RoadType, string label,
    /// byte angle in half degrees; PointOfInterest: byte PoiType, string name.
    /// </remarks>
    public static class PointGeographyLoader
    {
        private const int BINARYKEY = 0x534B4702;

        /// <summary>
        /// Reads the points that lie in the region (all when it is null).
        /// </summary>
        public static EntityPackage<PointGeography> ReadBinaryGeography(string filename, Stream stream, EarthClippingRegion clippingRegion)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            if (reader.ReadInt32() != BINARYKEY)
            {
                throw new InvalidDataException("\"" + filename + "\" is not a point geography file.");
            }

            int count = reader.ReadInt32();
            List<PointGeography> points = new List<PointGeography>(count);
            for (int i = 0; i < count; i++)
            {
                PointGeographyType type = (PointGeographyType)reader.ReadByte();
                float longitude = reader.ReadSingle();
                PositionGeometry position = new PositionGeometry(new EarthPosition(longitude, reader.ReadSingle()));
                PointGeography point;
                switch (type)
                {
                    case PointGeographyType.RailwayTunnelEntrance:
                        point = new TunnelEntrance(position, TunnelEntranceType.Railway, reader.ReadByte());
                        break;
                    case PointGeographyType.RoadTunnelEntrance:
                        point = new TunnelEntrance(position, TunnelEntranceType.Road, reader.ReadByte());
                        break;
                    case PointGeographyType.SceneryLabel:
                        SceneryLabelType labelType = (SceneryLabelType)reader.ReadByte();
                        point = new NamePoint(position, labelType, reader.ReadString());
                        break;
                    case PointGeographyType.InstrumentFan:
                        IcaoEntity icao = IcaoEntity.GetIcaoEntity(reader.ReadString());
                        point = new InstrumentApproachFan(position, icao, reader.ReadByte());
                        break;
                    case PointGeographyType.MountainPass:
                        string name = reader.ReadString();
                        short elevation = reader.ReadInt16();
                        short recommendedAltitude = reader.ReadInt16();
                        point = new MountainPass(position, name, elevation, recommendedAltitude, reader.ReadByte());
                        break;
                    case PointGeographyType.RoadLabel2:
                        RoadType roadType = (RoadType)reader.ReadByte();
                        string label = reader.ReadString();
                        point = new RoadLabel(position, roadType, label, reader.ReadByte());
                        break;
                    case PointGeographyType.PointOfInterest:
                        PoiType poiType = (PoiType)reader.ReadByte();
                        point = new PointOfInterest(position, poiType, reader.ReadString());
                        break;
                    default:
                        throw new InvalidDataException("Unknown point geography type " + type + " in \"" + filename + "\".");
                }
                if (clippingRegion == null || clippingRegion.Contains(position.Position))
                {
                    points.Add(point);
                }
            }
            return new EntityPackage<PointGeography>(points.ToArray());
        }
    }
}
