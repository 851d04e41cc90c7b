/*
 * Right-side WideShapeV21 render parameters: horizontal mirroring is off, vertical is on, and the
 * R contour and taxel files replace the parent's L ones.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_WideShapeV21_Right : RenderParameter_PlantaPress_WideShapeV21
    {
        public RenderParameter_PlantaPress_WideShapeV21_Right() : base() { }
        /// <summary>
        /// Chains to the parameterless constructor, so every value is copied here; a value left out
        /// would be lost on Clone.
        /// </summary>
        public RenderParameter_PlantaPress_WideShapeV21_Right(RenderParameter_PlantaPress_WideShapeV21_Right other) : this()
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
            return new RenderParameter_PlantaPress_WideShapeV21_Right(this);
        }

        #region Mirror Rendering (Left/Right)
        /// <summary>
        /// The Left subclass returns true here; this false is the only mirror flag that differs
        /// between the two sides.
        /// </summary>
        public override bool MirrorHorizontal { get { return false; } }
        public override bool MirrorVertical { get { return true; } }
        #endregion

        public override string ContourFile { get => "InSoleHV2v1_3738R_Kontur.json"; }
        public override string TaxelPositionsFile { get => "InSoleHV2v1_3738R_Taxel.json"; }
    }
}
