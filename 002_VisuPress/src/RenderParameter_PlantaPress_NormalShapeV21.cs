/*
 * Describes how a NormalShapeV21 insole sensor is drawn: fixed file-name pieces, no mirroring by
 * default, and fixed contour and taxel JSON file names. Left and Right subclasses override the
 * mirror flags and file names. Clone copies through a constructor that duplicates every value this
 * class sets.
 */
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV21 : MatrixSensorRenderParametersBase
    {
        public RenderParameter_PlantaPress_NormalShapeV21() { ; }
        /// <summary>
        /// Copies x, y, n, m, q and the three sensor strings one by one; any value added to this
        /// class must also be added here, or Clone will drop it.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV21(RenderParameter_PlantaPress_NormalShapeV21 other) : this()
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
            return new RenderParameter_PlantaPress_NormalShapeV21(this);
        }

        #region FileNames

        #region +/- - FilePrefix (Normal to Wide shard) (read access)
        public override string FilePrefix
        {
            get
            {
                return "Insole2v1_4546_VisShape_";
            }
        }
        #endregion

        #region +/- - FileSuffix (Normal to Wide shard) (read access)
        public override string FileSuffix
        {
            get
            {
                return "_x201_y600_n81_m97_q119";
            }
        }
        #endregion

        #region +/- - FileExtension (Normal to Wide shard) (read access)
        public override string FileExtension
        {
            get
            {
                return ".txt";
            }
        }
        #endregion

        #endregion

        #region Mirror Rendering (Left/Right)

        /// <summary>
        /// Settable here and off by default; the Left and Right subclasses override the getters
        /// with constants.
        /// </summary>
        public override bool MirrorHorizontal { get; set; } = false;
        public override bool MirrorVertical { get; set; } = false;

        #endregion
        #region Unterscheidung Left / Right und abhängige Zeichenroutinen

        /// <summary>
        /// The copy constructor assigns these through the virtual properties, so a subclass that
        /// redeclares them receives the copied values.
        /// </summary>
        public override string SensorTypeString { get; set; } = null;
        public override string SensorSubTypeString { get; set; } = null;
        public override string SensorVariantString { get; set; } = null;
        #endregion

        /// <summary>
        /// Identical to the names the Left subclass returns; the Right subclass swaps in the R
        /// files.
        /// </summary>
        public override string ContourFile { get => "InSoleHV2v1_3738L_Kontur.json"; }
        public override string TaxelPositionsFile { get => "InSoleHV2v1_3738L_Taxel.json"; }
    }
}
