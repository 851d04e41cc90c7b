/*
 * Builds the parameter set for a left normal-shape device. The default constructor pairs a
 * PlantaPress sensor parameter with the left render parameter. The copy constructor, which Clone
 * uses, builds new Master, Client and Sensor objects from the source's ones.
 */
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    public class DeviceParameter_PlantaPress_NormalShapeV20_Left : MatrixSensorDeviceParametersBase
    {
        public DeviceParameter_PlantaPress_NormalShapeV20_Left() : base()
        {
            Sensor = new SensorParameterBase_PlantaPress()
            {
                RenderParameter = new RenderParameter_PlantaPress_NormalShapeV20_Left(),
            };
        }

        public DeviceParameter_PlantaPress_NormalShapeV20_Left(DeviceParameter_PlantaPress_NormalShapeV20_Left other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);

            // The render parameter goes through its own copy constructor. The cast throws
            // InvalidCastException if the source holds any other render parameter type.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor)
            {
                RenderParameter = new RenderParameter_PlantaPress_NormalShapeV20_Left((RenderParameter_PlantaPress_NormalShapeV20_Left)(other.Sensor.RenderParameter)),
            };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPress_NormalShapeV20_Left(this);
        }
    }
}
