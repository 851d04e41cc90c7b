// Plain stand-in for the Direct2D renderer's preview chart: it takes the preview data, window and
// current index the pages give it and draws nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Direct2D.Controls.Charts;

namespace Direct2D
{
    /// <summary>
    /// Overview chart of a whole record with the window shown in the gait profile chart.
    /// </summary>
    public class MatrixSensorPreviewChartControl : MatrixSensorChartControlBase
    {
        #region Constructor

        /// <summary>
        /// Creates the chart on the given host element for the given number of data series.
        /// </summary>
        public MatrixSensorPreviewChartControl(Direct2DControl hostControl, int dataSourceCount)
            : base(hostControl, dataSourceCount)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Whether the window of the gait profile chart is shown: it is, until a page hides it (the
        /// pages hide it for their analysis views and show it again for the normal view).
        /// </summary>
        public bool ShowPreviewWindow { get; set; } = true;

        /// <summary>
        /// Whether the markers are shown.
        /// </summary>
        public bool ShowMarker { get; set; }

        /// <summary>
        /// Colour of each data series inside the window.
        /// </summary>
        public List<Color> WindowDataColors { get; } = new List<Color>();

        /// <summary>
        /// Colour of the line at the current frame.
        /// </summary>
        public Color CurrentDataLineColor { get; set; }

        /// <summary>
        /// Whether preview values are set.
        /// </summary>
        public bool IsCompleteDataPreviewCalculated { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the preview values of the whole record and the size of the window.
        /// </summary>
        public void CalculatePreview(float[][] values, int previewWindowItemSize)
        {
            IsCompleteDataPreviewCalculated = true;
        }

        /// <summary>
        /// Removes the preview values.
        /// </summary>
        public void ClearPreview()
        {
            IsCompleteDataPreviewCalculated = false;
        }

        /// <summary>
        /// Takes the current frame and the window around it; nothing is drawn.
        /// </summary>
        public void SetCurrentDataIndex(int currentIndex, int windowStartIndex, int windowEndIndex)
        {
        }

        /// <summary>
        /// Removes all markers; none are drawn.
        /// </summary>
        public void ClearMarker()
        {
        }

        /// <summary>
        /// Returns the marker drawn at the given position; as nothing is drawn, there is none (null).
        /// </summary>
        public MarkerPoint TryGetMarkerPoint(Point position)
        {
            return null;
        }

        #endregion
    }
}
