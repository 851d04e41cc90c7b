/*
 * Builds the parameter set for a right NormalShapeV30 pressure sensor, attaching right V30 render
 * parameters and the right-hand icons at construction. Clone returns a copy made by the copy
 * constructor.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using System.Windows;

namespace VisuPress
{
    public class DeviceParameter_PlantaPress_NormalShapeV30_Right : MatrixSensorDeviceParametersBase
    {
        private string AssemblyName = "";
        public DeviceParameter_PlantaPress_NormalShapeV30_Right() : base()
        {
            // Application.Current must be a VisuPressApp; the cast yields null for any other
            // application object, and the read then throws.
            AssemblyName = (Application.Current as VisuPressApp).VisuPressAssemblyName;
            Sensor.RenderParameter = new RenderParameter_PlantaPress_NormalShapeV30_Right();

            Sensor.Icon = ImageUtil.GetImageSourceFromResource("sensor_right.png", AssemblyName);
            Sensor.IconUnknown = ImageUtil.GetImageSourceFromResource("sensor_right_unknown.png", AssemblyName);
            Sensor.IconCompatible = ImageUtil.GetImageSourceFromResource("sensor_right_found.png", AssemblyName);
        }
        public DeviceParameter_PlantaPress_NormalShapeV30_Right(DeviceParameter_PlantaPress_NormalShapeV30_Right other):this()
        {
            // Chains to the default constructor, so a copy first gets its own icons and render
            // parameter; then Master, Client and Sensor are rebuilt from the source.
            Master = new MasterParameterBase(other.Master); 
            Client = new ClientParameterBase(other.Client); 
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor) { RenderParameter = new RenderParameter_PlantaPress_NormalShapeV30_Right(other.Sensor.RenderParameter as RenderParameter_PlantaPress_NormalShapeV30_Right) };
        }
        public override object Clone()
        {
            return new DeviceParameter_PlantaPress_NormalShapeV30_Right(this);
        }
    }
}
