/*
 * Left variant of the wide-shape BT render parameter. Both mirror flags are fixed to true, the
 * reverse of the normal-shape left, which mirrors only vertically.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPressBT_WideShape_Left : RenderParameter_PlantaPressBT_WideShape
    {
        public RenderParameter_PlantaPressBT_WideShape_Left() : base()
        {
        }

        /// <summary>
        /// Copies the same eight values as the base copy constructor; the mirroring comes from the
        /// constant getters.
        /// </summary>
        public RenderParameter_PlantaPressBT_WideShape_Left(RenderParameter_PlantaPressBT_WideShape_Left other)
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
            return new RenderParameter_PlantaPressBT_WideShape_Left(this);
        }

        /// <summary>
        /// A value written through the inherited setter is stored but never returned, and reads
        /// always give true.
        /// </summary>
        public override bool MirrorHorizontal {
            get { return true; }
        }

        public override bool MirrorVertical {
            get { return true; }
        }
    }
}
