/*
 * Describes how the normal-shape BT sensor is rendered. The file prefix, suffix and extension are
 * constant, the mirror flags and the three sensor strings can be set, and there is no contour file
 * or taxel-position file. The copy constructor and Clone carry over x, y, n, m, q and the sensor
 * strings.
 */
namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;

    public class RenderParameter_PlantaPressBT_NormalShape : MatrixSensorRenderParametersBase
    {
        public RenderParameter_PlantaPressBT_NormalShape() : base()
        {
        }

        /// <summary>
        /// The copy constructor does not copy the mirror flags, so a copy starts with its mirror
        /// flags at their defaults. A null source throws at the first field read.
        /// </summary>
        public RenderParameter_PlantaPressBT_NormalShape(RenderParameter_PlantaPressBT_NormalShape other)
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
            return new RenderParameter_PlantaPressBT_NormalShape(this);
        }

        /// <summary>
        /// Prefix, suffix and extension are the same for every instance, whatever x, y, n, m and q
        /// hold.
        /// </summary>
        public override string FilePrefix {
            get { return "45_5Kontur_"; }
        }

        public override string FileSuffix {
            get { return "_x208_y600_n50_m51_q66"; }
        }

        public override string FileExtension {
            get { return ".txt"; }
        }

        /// <summary>
        /// These are plain settable flags here; the left and right subclasses replace them with
        /// fixed getters.
        /// </summary>
        public override bool MirrorHorizontal { get; set; }

        public override bool MirrorVertical { get; set; }

        public override string SensorTypeString { get; set; }

        public override string SensorSubTypeString { get; set; }

        public override string SensorVariantString { get; set; }

        /// <summary>
        /// Returns null for both file names, so a caller gets no contour file or taxel file for
        /// this shape.
        /// </summary>
        public override string ContourFile {
            get => null;
        }

        public override string TaxelPositionsFile {
            get => null;
        }
    }
}
