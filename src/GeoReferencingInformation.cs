/*
 * Describes how one page of a plate maps to the earth. The map area and orientation values are
 * fixed by the constructor. The list of reference points starts empty and is filled by callers
 * through Points, which returns the list itself.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// How one page of a plate lies on the earth: the part of the page that is a map (PlateX,
    /// PlateY, PlateWidth, PlateHeight), its orientation, aspect ratio and fine rotation, and the
    /// reference points that tie it to positions.
    /// </summary>
    public class GeoReferencingInformation
    {
        /// <summary>
        /// Which page of the plate document this describes; a plate keeps one such entry for each
        /// page in its GeoReferencedPages list.
        /// </summary>
        private int pageIndex;
        private string description;
        private float plateX;
        private float plateY;
        private float plateWidth;
        private float plateHeight;
        private GeoReferencePlateOrientation orientation;
        private float mapAspectRatio;
        private float fineRotation;
        /// <summary>
        /// Each point pairs a place on the page, in fractions of its width and height, with the
        /// earth position shown there.
        /// </summary>
        private List<GeoReferencePoint> points;

        /// <summary>
        /// Stores every value unchanged; none of the floats is checked for range or sign here.
        /// </summary>
        public GeoReferencingInformation(int pageIndex, string description, float plateX, float plateY, float plateWidth, float plateHeight, GeoReferencePlateOrientation orientation, float mapAspectRatio, float fineRotation)
        {
            this.pageIndex = pageIndex;
            this.description = description;
            this.plateX = plateX;
            this.plateY = plateY;
            this.plateWidth = plateWidth;
            this.plateHeight = plateHeight;
            this.orientation = orientation;
            this.mapAspectRatio = mapAspectRatio;
            this.fineRotation = fineRotation;
            this.points = new List<GeoReferencePoint>();
        }

        public int PageIndex
        {
            get { return this.pageIndex; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public float PlateX
        {
            get { return this.plateX; }
        }

        public float PlateY
        {
            get { return this.plateY; }
        }

        public float PlateWidth
        {
            get { return this.plateWidth; }
        }

        public float PlateHeight
        {
            get { return this.plateHeight; }
        }

        public GeoReferencePlateOrientation Orientation
        {
            get { return this.orientation; }
        }

        public float MapAspectRatio
        {
            get { return this.mapAspectRatio; }
        }

        public float FineRotation
        {
            get { return this.fineRotation; }
        }

        /// <summary>
        /// Live list: points added here become part of this page's referencing at once.
        /// </summary>
        public List<GeoReferencePoint> Points
        {
            get { return this.points; }
        }
    }
}
