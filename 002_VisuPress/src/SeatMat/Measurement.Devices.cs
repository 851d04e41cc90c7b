using System;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Device count at start and the rendering hook of the seat mat page.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region Devices

        /// <summary>
        /// Number of seat mats the page is set up for before a device set is connected; the per-device
        /// arrays start with this size and are resized to the connection count later.
        /// </summary>
        private const int NumberOfInitiallyLoadedDevices = 1;

        #endregion Devices

        #region Rendering

        /// <summary>
        /// Called with the sensor values of a visualization right before they are rendered: the
        /// frame's visualization (the one CheckMustRender has just kept this very array for)
        /// calculates their statistics, which its OnNewStatisticDataReceivedEvent2 hands to the
        /// statistics panel.
        /// </summary>
        public Action<float[]> RawPreRenderingHook => arrSensorValues =>
        {
            int visIdx = Array.IndexOf(CachedLastSensorValues, arrSensorValues);
            var visualizer = VizViewSingleton.GetVisualizer(visIdx);
            visualizer?.CalculateStatisticData(visIdx, arrSensorValues, CurrentDeviceSetInfo.GetSensorDataByIndex(visIdx / (VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount)).SensorThresholdParameters, false, visualizer.FrontCellsStartIndex);
        };

        #endregion Rendering
    }
}
