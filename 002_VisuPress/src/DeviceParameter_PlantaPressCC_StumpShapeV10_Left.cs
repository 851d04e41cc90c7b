/*
 * Sets up the device parameters for the PlantaPressCC stump-shape left sensor on top of the
 * StumpShapeV30_Left parameters, and supports deep copies. The parameterless constructor reads the
 * assembly name from the running VisuPressApp. It then installs the stump-shape render parameter
 * on Sensor and loads the three left sensor icons from that assembly. The copy constructor
 * rebuilds Master, Client and Sensor from another instance, and Clone returns such a copy.
 */
using Helpers;
using System.Windows;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    /// <summary>
    /// Basis-Parameter, mit der die Anwendung geladen wird.
    /// FUNKTIONIERT ZUSAMMEN MIT ENTSPR. EINTRAG in App.config!
    /// </summary>
    public class DeviceParameter_PlantaPressCC_StumpShapeV10_Left : DeviceParameter_PlantaPress_StumpShapeV30_Left
    {
        string AssemblyName = "";

        public DeviceParameter_PlantaPressCC_StumpShapeV10_Left()
        {
            // Initialwerte setzen:
            AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;

            Sensor.RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Left();
            Sensor.Icon = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left.png", AssemblyName);
            Sensor.IconUnknown = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left_unknown.png", AssemblyName);
            Sensor.IconCompatible = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left_found.png", AssemblyName);
        }

        public DeviceParameter_PlantaPressCC_StumpShapeV10_Left(DeviceParameter_PlantaPressCC_StumpShapeV10_Left other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // Sensor is rebuilt from other.Sensor and then gets a new render parameter copied from
            // other's, so the clone holds its own render parameter object; the cast throws if
            // other's render parameter is of a different type.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor)
            {
                RenderParameter = new RenderParameter_PlantaPressCC_StumpShapeV10_Left((RenderParameter_PlantaPressCC_StumpShapeV10_Left)other.Sensor.RenderParameter)
            };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressCC_StumpShapeV10_Left(this);
        }
    }
}
