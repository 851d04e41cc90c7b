/*
 * PlantaPress-specific sensor settings. The parameterless constructor reads the assembly name from
 * the running VisuPressApp and loads the three left sensor icons from it. The copy constructor
 * leaves copying entirely to the base class.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VisuPress
{
    /// <summary>
    /// PlantaPress-spezifische Einstellungen für Sensoren
    /// </summary>
    public class SensorParameterBase_PlantaPress : SensorParameterBase
    {
        string AssemblyName = "";

        public SensorParameterBase_PlantaPress() : base()
        {
            // Initialwerte setzen:
            AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;

            Icon = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left.png", AssemblyName);
            IconUnknown = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left_unknown.png", AssemblyName);
            IconCompatible = (BitmapSource)ImageUtil.GetImageSourceFromResource("sensor_left_found.png", AssemblyName);
        }

        /// <summary>
        /// Nothing is reloaded here; whatever the base copy constructor takes from other is kept.
        /// </summary>
        public SensorParameterBase_PlantaPress(SensorParameterBase other) : base(other)
        {
        }
    }
}
