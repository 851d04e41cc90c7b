/*
 * Right variant of the wide-shape BT render parameter. Mirroring is fixed to vertical only, the
 * reverse of the normal-shape right, which mirrors both ways.
 */
namespace VisuPress
{
    public class RenderParameter_PlantaPressBT_WideShape_Right : RenderParameter_PlantaPressBT_WideShape
    {
        public RenderParameter_PlantaPressBT_WideShape_Right() : base()
        {
        }

        /// <summary>
        /// Copies the same eight values as the base copy constructor; the mirroring comes from the
        /// constant getters.
        /// </summary>
        public RenderParameter_PlantaPressBT_WideShape_Right(RenderParameter_PlantaPressBT_WideShape_Right other)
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
            return new RenderParameter_PlantaPressBT_WideShape_Right(this);
        }

        /// <summary>
        /// A value written through the inherited setter is stored but never returned, and reads
        /// always give false.
        /// </summary>
        public override bool MirrorHorizontal {
            get { return false; }
        }

        public override bool MirrorVertical {
            get { return true; }
        }
    }
}
