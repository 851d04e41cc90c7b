/*
 * Right variant of the normal-shape BT render parameter. Both mirror flags are fixed to true, and
 * the copy constructor and Clone keep the right type.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPressBT_NormalShape_Right : RenderParameter_PlantaPressBT_NormalShape
    {
        public RenderParameter_PlantaPressBT_NormalShape_Right() : base()
        {
        }

        /// <summary>
        /// Copies the same eight values as the base copy constructor. The mirror flags are
        /// constants here, so a copy mirrors the same way.
        /// </summary>
        public RenderParameter_PlantaPressBT_NormalShape_Right(RenderParameter_PlantaPressBT_NormalShape_Right other)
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
            return new RenderParameter_PlantaPressBT_NormalShape_Right(this);
        }

        /// <summary>
        /// Only the getter is overridden. A value written through the inherited setter is stored
        /// but never returned, and reads always give true.
        /// </summary>
        public override bool MirrorHorizontal {
            get { return true; }
        }

        public override bool MirrorVertical {
            get { return true; }
        }
    }
}
