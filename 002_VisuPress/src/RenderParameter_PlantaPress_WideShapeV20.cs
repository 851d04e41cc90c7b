/*
 * Render parameters for the wide-shape sensor, built like the normal-shape type with the same
 * fixed file name parts. Both mirror flags start false, the three sensor strings are settable, and
 * no contour or taxel position file is given. The copy constructor, which Clone uses, copies x, y,
 * n, m, q and the sensor strings from the source.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;

namespace VisuPress
{
    public class RenderParameter_PlantaPress_WideShapeV20 : MatrixSensorRenderParametersBase
    {
        public RenderParameter_PlantaPress_WideShapeV20() : base()
        {
        }

        public RenderParameter_PlantaPress_WideShapeV20(RenderParameter_PlantaPress_WideShapeV20 other) : base()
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
            return new RenderParameter_PlantaPress_WideShapeV20(this);
        }


        /** Basisklassen overrides **/
        public override string FilePrefix => "circular_sensors_";
        /// <summary>
        /// Prefix, suffix and extension are constants, the same for every instance, and are neither
        /// settable nor copied.
        /// </summary>
        public override string FileSuffix => "_x192_y600_n75_m81_q102";

        public override string FileExtension => ".txt";

        /// <summary>
        /// These are auto-properties with initializers, and the copy constructor does not copy
        /// them. A clone therefore starts with false again even if the source's flags were changed.
        /// </summary>
        public override bool MirrorHorizontal { get; set; } = false;
        public override bool MirrorVertical { get; set; } = false;

        /// <summary>
        /// These are plain auto-properties; they start null and are set only by callers or by the
        /// copy constructor.
        /// </summary>
        public override string SensorTypeString { get; set; }
        public override string SensorSubTypeString { get; set; }
        public override string SensorVariantString { get; set; }

        public override string ContourFile => null;
        public override string TaxelPositionsFile => null;
    }
}
