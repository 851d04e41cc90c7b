/*
 * Left variant of the wide-shape V3.0 render parameter. The subtype string defaults to "L" and
 * both mirror flags are fixed to true. Both file names come from the base name builders.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_WideShapeV30_Left : RenderParameter_PlantaPress_WideShapeV30
    {
        /// <summary>
        /// On a new instance with the other strings null, ContourFile gives
        /// INSOLE_HV3v0_45-46_L_Kontur.json.
        /// </summary>
        public override string SensorSubTypeString { get; set; } = "L";
        public RenderParameter_PlantaPress_WideShapeV30_Left() : base()
        {
        }

        /// <summary>
        /// The copy constructor overwrites the "L" default with the source's subtype, even when
        /// that subtype is null.
        /// </summary>
        public RenderParameter_PlantaPress_WideShapeV30_Left(RenderParameter_PlantaPress_WideShapeV30_Left other)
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
            return new RenderParameter_PlantaPress_WideShapeV30_Left(this);
        }

        public override bool MirrorHorizontal {
            get { return true; }
        }

        public override bool MirrorVertical {
            get { return true; }
        }

        /// <summary>
        /// These redeclared auto-properties have their own backing fields. The base builders read
        /// them through virtual dispatch, so the values set here are the ones used in the names.
        /// </summary>
        public override string SensorTypeString { get; set; }

        public override string SensorVariantString { get; set; }

        /// <summary>
        /// Calls the same builder as the base, so the result is the same.
        /// </summary>
        public override string ContourFile {
            get { return GetContourFileFile(); }
        }

        public override string TaxelPositionsFile {
            get { return GetTaxelPositionFile(); }
        }
    }
}
