/*
 * Holds the render settings for the V3.0 stump shape. It has a fixed file prefix, suffix and
 * extension, settable mirror flags and sensor strings, and contour and taxel file names built from
 * those strings. Both name builders start from defaults and replace each part whose sensor string
 * is not null. The copy constructor and Clone carry over x, y, n, m, q and the three strings.
 */
namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;
    using System;

    public class RenderParameter_PlantaPress_StumpShapeV30 : MatrixSensorRenderParametersBase, IGenericContourAndTaxelFile
    {
        /// <summary>
        /// Set to true by the initializer, which also runs for copies, so its value is never taken
        /// from the source.
        /// </summary>
        public bool GenericContourAndTaxelFileSupported = true;

        public RenderParameter_PlantaPress_StumpShapeV30() : base()
        {
        }

        /// <summary>
        /// The copy constructor does not copy the mirror flags, so a copy starts with its mirror
        /// flags at their defaults.
        /// </summary>
        public RenderParameter_PlantaPress_StumpShapeV30(RenderParameter_PlantaPress_StumpShapeV30 other)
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
            return new RenderParameter_PlantaPress_StumpShapeV30(this);
        }

        public override string FilePrefix {
            get { return "Insole3v0_VisShape_"; }
        }

        public override string FileSuffix {
            get { return "_x192_y600_n215_m257_q297"; }
        }

        public override string FileExtension {
            get { return ".txt"; }
        }

        public override bool MirrorHorizontal { get; set; }

        public override bool MirrorVertical { get; set; }

        public override string SensorTypeString { get; set; }

        public override string SensorSubTypeString { get; set; }

        public override string SensorVariantString { get; set; }

        /// <summary>
        /// Both file names are rebuilt from the current sensor strings on every read.
        /// </summary>
        public override string ContourFile { get => GetContourFileFile(); }

        public override string TaxelPositionsFile { get => GetTaxelPositionFile(); }

        public string GetContourFileFile()
        {
            // These defaults apply only when a string is null. An empty string is not null, so it
            // replaces the default and leaves an empty part between underscores.
            string header = "INSOLE_HV3v0";
            string subtype = "L";
            string variant = "41-42";

            if (SensorTypeString != null) {
                header = SensorTypeString;
            }

            if (SensorSubTypeString != null) {
                subtype = SensorSubTypeString;
            }

            if (SensorVariantString != null) {
                variant = SensorVariantString;
            }

            // The variant comes before the subtype. With all strings null, the name is
            // INSOLE_HV3v0_41-42_Stumpf_L_Kontur.json. With variant "43-44" and subtype "R", it is
            // INSOLE_HV3v0_43-44_Stumpf_R_Kontur.json.
            return String.Format("{0}_{1}_Stumpf_{2}_Kontur.json", header, variant, subtype);
        }

        /// <summary>
        /// Uses the same defaults and null rule as GetContourFileFile, so for the same strings the
        /// two names differ only in their ending.
        /// </summary>
        public string GetTaxelPositionFile()
        {
            string header = "INSOLE_HV3v0";
            string subtype = "L";
            string variant = "41-42";

            if (SensorTypeString != null) {
                header = SensorTypeString;
            }

            if (SensorSubTypeString != null) {
                subtype = SensorSubTypeString;
            }

            if (SensorVariantString != null) {
                variant = SensorVariantString;
            }

            // With all strings null, this gives INSOLE_HV3v0_41-42_Stumpf_L_Taxel.json.
            return String.Format("{0}_{1}_Stumpf_{2}_Taxel.json", header, variant, subtype);
        }
    }
}
