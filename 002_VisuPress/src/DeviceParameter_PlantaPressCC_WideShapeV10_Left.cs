/*
 * Device parameters for the PlantaPressCC wide-shape left sensor, built on the WideShapeV30_Left
 * parameters. The parameterless constructor only reads the assembly name and leaves render
 * parameter and icons as the base sets them. The copy constructor chains to base(other) and then
 * rebuilds Master, Client and Sensor. Clone returns such a copy.
 */
using Helpers;
using System.Windows;
using FtdiCommunication.MatrixSensor.Pressure;

namespace VisuPress
{
    /// <summary>
    /// Basis-Parameter, mit der die Anwendung geladen wird.
    /// FUNKTIONIERT ZUSAMMEN MIT ENTSPR. EINTRAG in App.config!
    /// </summary>
    public class DeviceParameter_PlantaPressCC_WideShapeV10_Left : DeviceParameter_PlantaPress_WideShapeV30_Left
    {
        string AssemblyName = "";

        public DeviceParameter_PlantaPressCC_WideShapeV10_Left()
        {
            // Initialwerte setzen:
            AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;
        }

        public DeviceParameter_PlantaPressCC_WideShapeV10_Left(DeviceParameter_PlantaPressCC_WideShapeV10_Left other) : base(other)
        {
            Master = new MasterParameterBase(other.Master);
            Client = new ClientParameterBase(other.Client);
            // The initializer runs before Sensor is reassigned. A render parameter of the
            // wide-shape V10 left type is therefore copied, and any other type keeps the render
            // parameter of the Sensor this instance held before the assignment.
            Sensor = new SensorParameterBase_PlantaPress(other.Sensor)
            {
                RenderParameter = other.Sensor.RenderParameter is RenderParameter_PlantaPressCC_WideShapeV10_Left
                    ? new RenderParameter_PlantaPressCC_WideShapeV10_Left((RenderParameter_PlantaPressCC_WideShapeV10_Left)other.Sensor.RenderParameter)
                    : Sensor.RenderParameter
            };
        }

        public override object Clone()
        {
            return new DeviceParameter_PlantaPressCC_WideShapeV10_Left(this);
        }
    }
}
