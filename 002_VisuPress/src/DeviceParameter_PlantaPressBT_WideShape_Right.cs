/*
 * Builds the parameter set for the right wide-shape BT sensor. The default constructor attaches a
 * new sensor parameter that holds the right wide render parameter. The copy constructor and Clone
 * give the copy its own master, client and sensor objects, each built from the source's.
 */
namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;

    public class DeviceParameter_PlantaPressBT_WideShape_Right : MatrixSensorDeviceParametersBase
    {
        public DeviceParameter_PlantaPressBT_WideShape_Right() : base()
        {
            Sensor = new SensorParameterBase_PlantaPress() { RenderParameter = new RenderParameter_PlantaPressBT_WideShape_Right() };
        }

        public DeviceParameter_PlantaPressBT_WideShape_Right(DeviceParameter_PlantaPressBT_WideShape_Right other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // The cast throws InvalidCastException if the source's render parameter is of another
            // type; a null one fails once its fields are read.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { RenderParameter = new RenderParameter_PlantaPressBT_WideShape_Right((RenderParameter_PlantaPressBT_WideShape_Right)other.Sensor.RenderParameter) };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressBT_WideShape_Right(this);
        }
    }
}
