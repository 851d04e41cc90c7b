/*
 * Left-side NormalShapeV30 render parameters: both mirror flags are true and, unlike the V21
 * classes, the contour and taxel file names are built by the parent's builders rather than fixed.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV30_Left : RenderParameter_PlantaPress_NormalShapeV30
    {
        /// <summary>
        /// Starts as L, so the builders yield the L files until another subtype is assigned. The
        /// copy constructor overwrites it with the source's value, and if that value is null, the
        /// builders still fall back to L.
        /// </summary>
        public override string SensorSubTypeString { get; set; } = "L";
        public RenderParameter_PlantaPress_NormalShapeV30_Left() : base() { }
        public RenderParameter_PlantaPress_NormalShapeV30_Left(RenderParameter_PlantaPress_NormalShapeV30_Left other) : this()
        {
            x = other.x;
            y = other.y;
            n = other.n;
            m = other.m;
            q = other.q;
            SensorTypeString = other.SensorTypeString;
            SensorSubTypeString = other.SensorSubTypeString;
            SensorVariantString = other.SensorVariantString;
        }

        public override object Clone()
        {
            return new RenderParameter_PlantaPress_NormalShapeV30_Left(this);
        }

        #region Mirror Rendering (Left/Right)
        public override bool MirrorHorizontal { get { return true; } }
        public override bool MirrorVertical { get { return true; } }
        #endregion
        #region Unterscheidung Left / Right und abhängige Zeichenroutinen
        public override string SensorTypeString { get; set; } = null;
        public override string SensorVariantString { get; set; } = null;
        #endregion

        public override string ContourFile  => GetContourFileFile();
        public override string TaxelPositionsFile => GetTaxelPositionFile();
    }
}
