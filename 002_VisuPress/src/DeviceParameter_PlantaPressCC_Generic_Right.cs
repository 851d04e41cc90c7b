namespace VisuPress
{
    using FtdiCommunication.MatrixSensor.Pressure;

    /// <summary>
    /// Wired generic right insole. It starts from the V10 normal right render type and the
    /// right-side icons.
    /// </summary>
    public class DeviceParameter_PlantaPressCC_Generic_Right : MatrixSensorDeviceParametersBase
    {
        string AssemblyName = "";

        public DeviceParameter_PlantaPressCC_Generic_Right() : base()
        {
            // Requires Application.Current to be a VisuPressApp, or the cast throws. Its assembly
            // name is where the icon resources are looked up.
            AssemblyName = ((VisuPressApp)System.Windows.Application.Current).VisuPressAssemblyName;

            // This assumes the base constructor has already created Sensor.
            Sensor.RenderParameter = new RenderParameter_PlantaPressCC_NormalShapeV10_Right();
            Sensor.Icon = Helpers.ImageUtil.GetImageSourceFromResource("sensor_right.png", AssemblyName);
            Sensor.IconUnknown = Helpers.ImageUtil.GetImageSourceFromResource("sensor_right_unknown.png", AssemblyName);
            Sensor.IconCompatible = Helpers.ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
        }

        public DeviceParameter_PlantaPressCC_Generic_Right(DeviceParameter_PlantaPressCC_Generic_Right other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // Only GenericRenderParameter is copied explicitly. Icons and RenderParameter depend
            // on what the sensor copy constructor carries over.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(other.Sensor.GenericRenderParameter) };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressCC_Generic_Right(this);
        }
    }
}
