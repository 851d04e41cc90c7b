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
        /// Called with the sensor values of a visualization right before they are rendered; null
        /// when no hook is set.
        /// </summary>
        public Action<float[]> RawPreRenderingHook { get; set; }

        #endregion Rendering
    }
}
