/*
 * Sets up the left generic CC sensor. The default constructor reads the application's assembly
 * name, assigns a left normal-shape V1.0 render parameter and loads three left icons from that
 * assembly's resources. The copy constructor and Clone rebuild master, client and sensor, and they
 * copy the generic render parameter rather than a typed one.
 */
namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;

    public class DeviceParameter_PlantaPressCC_Generic_Left : MatrixSensorDeviceParametersBase
    {
        /// <summary>
        /// Names the assembly that holds the icon resources. Only the default constructor fills it
        /// in; a copy keeps the empty initial value.
        /// </summary>
        string AssemblyName = "";

        public DeviceParameter_PlantaPressCC_Generic_Left() : base()
        {
            // The cast throws if the current application is not a VisuPressApp. With no current
            // application, reading the property throws NullReferenceException.
            AssemblyName = ((VisuPressApp)System.Windows.Application.Current).VisuPressAssemblyName;

            Sensor.RenderParameter = new RenderParameter_PlantaPressCC_NormalShapeV10_Left();
            Sensor.Icon = Helpers.ImageUtil.GetImageSourceFromResource("sensor_left.png", AssemblyName);
            Sensor.IconUnknown = Helpers.ImageUtil.GetImageSourceFromResource("sensor_left_unknown.png", AssemblyName);
            Sensor.IconCompatible = Helpers.ImageUtil.GetImageSourceFromResource("sensor_left_found.png", AssemblyName);
        }

        public DeviceParameter_PlantaPressCC_Generic_Left(DeviceParameter_PlantaPressCC_Generic_Left other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // Unlike the BT variants, the copy rebuilds GenericRenderParameter from the source's
            // generic render parameter instead of casting a typed RenderParameter.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(other.Sensor.GenericRenderParameter) };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressCC_Generic_Left(this);
        }
    }
}
