using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Holds the map geography: the packages of the charts, the local terrain (.land.skg, shown in
    /// the local view), the world terrain (world.skg, shown in the world view) and loose items
    /// such as the country labels.
    /// </summary>
    public class GeographyManager : EntityManager<GeographyEntity>
    {
        public GeographyManager(MapDataManager mapData)
            : base(mapData)
        {
        }

        public void AddLocalTerrain(EntityPackage<GeographyEntity> package)
        {
            SetTerrainView(package, TerrainClipping.LocalViewOnly, false);
            this.AddPackage(package);
        }

        public void RemoveLocalTerrain(EntityPackage<GeographyEntity> package)
        {
            this.RemovePackage(package);
        }

        public void AddWorldTerrain(EntityPackage<GeographyEntity> package)
        {
            SetTerrainView(package, TerrainClipping.WorldViewOnly, true);
            this.AddPackage(package);
        }

        /// <summary>
        /// Adds entities that belong to no file, as a package of their own.
        /// </summary>
        public void AddLooseItems(GeographyEntity[] items)
        {
            this.AddPackage(new EntityPackage<GeographyEntity>(items));
        }

        static void SetTerrainView(EntityPackage<GeographyEntity> package, TerrainClipping clipping, bool worldView)
        {
            foreach (GeographyEntity entity in package.Entities)
            {
                TerrainGeography terrain = entity as TerrainGeography;
                if (terrain != null)
                {
                    terrain.Clipping = clipping;
                    terrain.IsWorldView = worldView;
                }
            }
        }
    }
}
