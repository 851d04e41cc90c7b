/*
 * Right variant of the normal-shape V3.0 render parameter. The sensor subtype string defaults to
 * "R" and mirroring is fixed to vertical only. The contour and taxel file names are obtained on
 * each read from the GetContourFileFile and GetTaxelPositionFile methods inherited from the base.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV30_Right : RenderParameter_PlantaPress_NormalShapeV30
    {
        /// <summary>
        /// The initializer runs before the base constructor, so a new instance reads "R". The copy
        /// constructor then overwrites it with the source's value, even when that value is null.
        /// </summary>
        public override string SensorSubTypeString { get; set; } = "R";
        public RenderParameter_PlantaPress_NormalShapeV30_Right() : base()
        {
        }

        /// <summary>
        /// The base default constructor runs implicitly first, and then the eight values are
        /// overwritten from the source.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV30_Right(RenderParameter_PlantaPress_NormalShapeV30_Right other)
        {
            this.x = other.x;
            this.y = other.y;
            this.n = other.n;
            this.m = other.m;
            this.q = other.q;
            this.SensorTypeString = other.SensorTypeString;
            this.SensorSubTypeString = other.SensorSubTypeString;
            this.SensorVariantString = other.SensorVariantString;
        }

        public override object Clone()
        {
            return new RenderParameter_PlantaPress_NormalShapeV30_Right(this);
        }

        /// <summary>
        /// A value written through the inherited setter is stored but never returned, and reads
        /// always give false.
        /// </summary>
        public override bool MirrorHorizontal {
            get { return false; }
        }

        public override bool MirrorVertical {
            get { return true; }
        }

        /// <summary>
        /// These are redeclared auto-properties, so their values live in this class's own backing
        /// fields rather than in the base's.
        /// </summary>
        public override string SensorTypeString { get; set; }

        public override string SensorVariantString { get; set; }

        /// <summary>
        /// The name is not stored; each read calls the builder again.
        /// </summary>
        public override string ContourFile {
            get { return GetContourFileFile(); }
        }

        public override string TaxelPositionsFile {
            get { return GetTaxelPositionFile(); }
        }
    }
}
