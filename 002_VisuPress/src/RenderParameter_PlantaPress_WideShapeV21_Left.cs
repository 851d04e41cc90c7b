/*
 * Left-side WideShapeV21 render parameters: both mirror flags are fixed to true and the L contour
 * and taxel files are used, the same names the parent already returns.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_WideShapeV21_Left : RenderParameter_PlantaPress_WideShapeV21
    {
        public RenderParameter_PlantaPress_WideShapeV21_Left() : base() { }
        /// <summary>
        /// Copies each value by hand because it chains to the parameterless constructor rather than
        /// the parent's copy constructor.
        /// </summary>
        public RenderParameter_PlantaPress_WideShapeV21_Left(RenderParameter_PlantaPress_WideShapeV21_Left other) : this()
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
            return new RenderParameter_PlantaPress_WideShapeV21_Left(this);
        }

        #region Mirror Rendering (Left/Right)
        /// <summary>
        /// Fixed regardless of anything assigned through the inherited setter.
        /// </summary>
        public override bool MirrorHorizontal { get { return true; } }
        public override bool MirrorVertical { get { return true; } }
        #endregion

        public override string ContourFile { get => "InSoleHV2v1_3738L_Kontur.json"; }
        public override string TaxelPositionsFile { get => "InSoleHV2v1_3738L_Taxel.json"; }
    }
}
