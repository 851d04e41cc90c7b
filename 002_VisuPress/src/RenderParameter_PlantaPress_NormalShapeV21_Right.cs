/*
 * Right-side NormalShapeV21 render parameters: horizontal mirroring is off, vertical mirroring is
 * on, and the contour and taxel files are the R variants; everything else comes from the parent.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV21_Right : RenderParameter_PlantaPress_NormalShapeV21
    {
        public RenderParameter_PlantaPress_NormalShapeV21_Right() : base(){}
        /// <summary>
        /// Copies every value by hand because it chains to the parameterless constructor; a new
        /// field must be added here too for Clone to keep it.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV21_Right(RenderParameter_PlantaPress_NormalShapeV21_Right other) : this()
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
            return new RenderParameter_PlantaPress_NormalShapeV21_Right(this);
        }

        #region Mirror Rendering (Left/Right)
        public override bool MirrorHorizontal { get { return false; } }
        public override bool MirrorVertical { get { return true; } }
        #endregion

        public override string ContourFile { get => "InSoleHV2v1_3738R_Kontur.json"; }
        public override string TaxelPositionsFile { get => "InSoleHV2v1_3738R_Taxel.json"; }
    }
}
