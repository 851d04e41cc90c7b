/*
 * Render parameters for a NormalShapeV30 insole. Besides fixed file-name pieces and fixed default
 * JSON names, it can build contour and taxel file names from three optional sensor strings.
 * GetContourFileFile and GetTaxelPositionFile each start from built-in defaults, replace any part
 * whose string is non-null, and join the parts as name_variant_subtype. Subclasses such as the
 * Left one route ContourFile and TaxelPositionsFile to these builders.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using System;

namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV30 : MatrixSensorRenderParametersBase, IGenericContourAndTaxelFile
    {
        public RenderParameter_PlantaPress_NormalShapeV30() { }
        /// <summary>
        /// Copies the values one by one; the three strings go through their virtual properties, so
        /// a subclass override receives them.
        /// </summary>
        public RenderParameter_PlantaPress_NormalShapeV30(RenderParameter_PlantaPress_NormalShapeV30 other) : this()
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
            return new RenderParameter_PlantaPress_NormalShapeV30(this);
        }

        #region FileNames

        #region +/- - FilePrefix (Normal to Wide shard) (read access)
        public override string FilePrefix
        {
            get
            {
                return "Insole3v0_VisShape_";
            }
        }
        #endregion

        #region +/- - FileSuffix (Normal to Wide shard) (read access)
        public override string FileSuffix
        {
            get
            {
                return "_x192_y600_n215_m257_q297";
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

        public override bool MirrorHorizontal { get; set; } = false;
        public override bool MirrorVertical { get; set; } = false;
        #endregion
        #region Unterscheidung Left / Right und abhängige Zeichenroutinen

        public override string SensorTypeString { get; set; } = null;
        public override string SensorSubTypeString { get; set; } = null;
        public override string SensorVariantString { get; set; } = null;
        #endregion

        /// <summary>
        /// These fixed names equal what the builders produce when all three strings are null.
        /// </summary>
        public override string ContourFile { get => "INSOLE_HV3v0_45-46_L_Kontur.json"; }
        public override string TaxelPositionsFile { get => "INSOLE_HV3v0_45-46_L_Taxel.json"; }
        /// <summary>
        /// Example: with SensorSubTypeString set to "R" and the others null, the result is
        /// INSOLE_HV3v0_45-46_R_Kontur.json. The variant comes before the subtype in the name,
        /// although the locals are set in the other order.
        /// </summary>
        public string GetContourFileFile()
        {
            string SensorName = "INSOLE_HV3v0";
            string SensorSubType = "L";
            string SensorVariant = "45-46";

            // Each part is checked separately, so any mix of set and unset strings still yields a
            // full name.
            if (SensorTypeString != null)
            {
                SensorName = SensorTypeString;
            }

            if (SensorSubTypeString != null)
            {
                SensorSubType = SensorSubTypeString;
            }

            if (SensorVariantString != null)
            {
                SensorVariant = SensorVariantString;
            }

            return String.Format("{0}_{1}_{2}_Kontur.json", SensorName, SensorVariant, SensorSubType);
        }

        /// <summary>
        /// Uses the same defaults and order as GetContourFileFile but ends in _Taxel.json; the two
        /// must change together to keep contour and taxel files paired.
        /// </summary>
        public string GetTaxelPositionFile()
        {
            string SensorName = "INSOLE_HV3v0";
            string SensorSubType = "L";
            string SensorVariant = "45-46";

            if (SensorTypeString != null)
            {
                SensorName = SensorTypeString;
            }

            if (SensorSubTypeString != null)
            {
                SensorSubType = SensorSubTypeString;
            }

            if (SensorVariantString != null)
            {
                SensorVariant = SensorVariantString;
            }

            return String.Format("{0}_{1}_{2}_Taxel.json", SensorName,SensorVariant, SensorSubType);
        }
    }
}
