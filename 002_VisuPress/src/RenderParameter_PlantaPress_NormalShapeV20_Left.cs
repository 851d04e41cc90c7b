/*
 * Left-side variant of the normal-shape render parameters, with the same file name parts as its
 * base. Its own settable auto-property overrides start both mirror flags as true. The copy
 * constructor copies x, y, n, m, q and the sensor strings but not the mirror flags, so a clone
 * starts with true again.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_NormalShapeV20_Left : RenderParameter_PlantaPress_NormalShapeV20
    {
        /** Basisklassen overrides **/
        public override bool MirrorHorizontal { get; set; } = true;
        public override bool MirrorVertical { get; set; } = true;

        public RenderParameter_PlantaPress_NormalShapeV20_Left() : base()
        {
        }

        public RenderParameter_PlantaPress_NormalShapeV20_Left(RenderParameter_PlantaPress_NormalShapeV20_Left other) : base()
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
            return new RenderParameter_PlantaPress_NormalShapeV20_Left(this);
        }
    }
}
