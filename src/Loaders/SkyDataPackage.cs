using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A loaded chart: its headers (null for the user's custom data) and the data packages loaded
    /// from its files.
    /// </summary>
    public class SkyDataPackage
    {
        private SkyDataHeaders headers;
        private List<EntityPackageBase> entityPackages;

        public SkyDataPackage(SkyDataHeaders headers)
        {
            this.headers = headers;
            this.entityPackages = new List<EntityPackageBase>();
        }

        public SkyDataHeaders Headers
        {
            get { return this.headers; }
        }

        public List<EntityPackageBase> EntityPackages
        {
            get { return this.entityPackages; }
        }
    }
}
