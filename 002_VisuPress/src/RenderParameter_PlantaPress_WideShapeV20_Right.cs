/*
 * Right-side variant of the wide-shape render parameters. Its mirror flags are get-only expression
 * overrides, so every instance reports no horizontal and a vertical mirror. The copy constructor
 * copies x, y, n, m, q and the sensor strings.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPress_WideShapeV20_Right : RenderParameter_PlantaPress_WideShapeV20
    {
        public RenderParameter_PlantaPress_WideShapeV20_Right() : base()
        {
        }

        public RenderParameter_PlantaPress_WideShapeV20_Right(RenderParameter_PlantaPress_WideShapeV20_Right other) : base()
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
            return new RenderParameter_PlantaPress_WideShapeV20_Right(this);
        }

        /** Basisklassen overrides **/
        public override bool MirrorHorizontal => false;
        /// <summary>
        /// A set through the inherited setter still stores into the base auto-property's field.
        /// These getters ignore that field and always return their constants.
        /// </summary>
        public override bool MirrorVertical => true;
    }
}
