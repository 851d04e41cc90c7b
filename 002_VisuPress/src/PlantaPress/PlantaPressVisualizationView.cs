/*
 * Provides one shared PlantaPress matrix visualization view through GetInstance, which builds it
 * lazily under a lock with a second null check so that concurrent first calls create a single
 * instance. Only the first call's visualizationCount is used, and the constructor taking a
 * ColorGradient is not reached through GetInstance.
 */
using MeasuringComponents.Pressure.MatrixSensor;
using System.Windows.Controls;

using Helpers;

namespace VisuPress.PlantaPress
{
    public class PlantaPressVisualizationView : MatrixVisualizationViewSingleton
    {
        public static PlantaPressVisualizationView m_instance;
        private static object syncRoot = new object();

        public PlantaPressVisualizationView(uint visualizationCount) : base(visualizationCount)
        {
        }

        public PlantaPressVisualizationView(uint visualizationCount, ColorGradient colorGradient) : base(visualizationCount, colorGradient)
        {
        }


        public static MatrixVisualizationViewSingleton GetInstance(uint visualizationCount)
        {
            if (m_instance is null)
            {
                lock (syncRoot)
                {
                    if (m_instance is null)
                    {
                        m_instance = new PlantaPressVisualizationView(visualizationCount);
                    }
                }
            }
            return m_instance;
        }
    }
}
