/*
 * Builds the parameter set for the right normal-shape BT sensor. The default constructor attaches
 * a new sensor parameter that holds the right render parameter. The copy constructor and Clone
 * give the copy its own master, client and sensor objects, each built from the source's.
 */
namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;

    public class DeviceParameter_PlantaPressBT_NormalShape_Right : MatrixSensorDeviceParametersBase
    {
        public DeviceParameter_PlantaPressBT_NormalShape_Right() : base()
        {
            Sensor = new SensorParameterBase_PlantaPress() { RenderParameter = new RenderParameter_PlantaPressBT_NormalShape_Right() };
        }

        public DeviceParameter_PlantaPressBT_NormalShape_Right(DeviceParameter_PlantaPressBT_NormalShape_Right other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // The cast throws InvalidCastException if the source's render parameter is of another
            // type; a null one fails once its fields are read.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { RenderParameter = new RenderParameter_PlantaPressBT_NormalShape_Right((RenderParameter_PlantaPressBT_NormalShape_Right)other.Sensor.RenderParameter) };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressBT_NormalShape_Right(this);
        }
    }
}
