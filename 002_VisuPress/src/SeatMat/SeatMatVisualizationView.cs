/*
 * Supplies one shared seat-mat visualization view, created lazily on first request under
 * double-checked locking. Its constructors only pass the visualization count, and optionally a
 * color gradient, on to the base view.
 */
using Helpers;
using MeasuringComponents.Pressure.MatrixSensor;

namespace VisuPress.SeatMat
{
    public class SeatMatVisualizationView : MatrixVisualizationViewSingleton
    {
        public static volatile SeatMatVisualizationView m_instance;
        private static object syncRoot = new object();

        #region construction

        public SeatMatVisualizationView(uint visualizationCount)
            : base(visualizationCount)
        {
        }

        public SeatMatVisualizationView(uint visualizationCount, ColorGradient colorGradient)
            : base(visualizationCount, colorGradient)
        {
        }

        #endregion construction

        #region Singleton

        /// <summary>
        /// Only the first call's visualizationCount takes effect, and that instance is always built
        /// through the one-argument constructor, without a gradient. Later calls return the stored
        /// instance. The unlocked null check relies on the volatile field so it never sees a
        /// half-built object.
        /// </summary>
        public static MatrixVisualizationViewSingleton GetInstance(uint visualizationCount)
        {
            if (m_instance == null)
            {
                lock (syncRoot)
                {
                    if (m_instance == null)
                    {
                        m_instance = new SeatMatVisualizationView(visualizationCount);
                    }
                }
            }

            return m_instance;
        }

        #endregion Singleton
    }
}
