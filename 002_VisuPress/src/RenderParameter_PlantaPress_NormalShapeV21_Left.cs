/*
 * Left-side NormalShapeV21 render parameters: both mirror flags are fixed to true and the contour
 * and taxel file names are the L files, while the file-name pieces come from the parent.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV21_Left : RenderParameter_PlantaPress_NormalShapeV21
    { 
        public RenderParameter_PlantaPress_NormalShapeV21_Left():base(){}
        /// <summary>
        /// Chains to the parameterless constructor, not the parent's copy constructor, so it copies
        /// each value itself.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV21_Left(RenderParameter_PlantaPress_NormalShapeV21_Left other) : this()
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
            return new RenderParameter_PlantaPress_NormalShapeV21_Left(this);
        }

        #region Mirror Rendering (Left/Right)
        /// <summary>
        /// Getter-only overrides: assigning through the inherited setter does not change what these
        /// return.
        /// </summary>
        public override bool MirrorHorizontal { get { return true; } }
        public override bool MirrorVertical { get { return true; } }
        #endregion
        #region Unterscheidung Left / Right und abhängige Zeichenroutinen
        /// <summary>
        /// Redeclared with their own backing storage; the copy constructor and the parent's code
        /// reach them through the virtual properties.
        /// </summary>
        public override string SensorTypeString { get; set; } = null;
        public override string SensorSubTypeString { get; set; } = null;
        public override string SensorVariantString { get; set; } = null;
        #endregion

        public override string ContourFile { get => "InSoleHV2v1_3738L_Kontur.json"; }
        public override string TaxelPositionsFile { get => "InSoleHV2v1_3738L_Taxel.json"; }
    }
}
