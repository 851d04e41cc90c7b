// Plain stand-in for the Direct2D renderer's chart controls: they keep the colours and pointer state the
// pages give them, take data series and markers and draw nothing into their host element.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Direct2D.Controls.Charts;

namespace Direct2D
{
    /// <summary>
    /// What the gait profile chart and the preview chart share: the host element, the data series,
    /// the markers, the colours and the pointer state.
    /// </summary>
    public abstract class MatrixSensorChartControlBase : IDisposable
    {
        #region Fields

        private readonly Direct2DControl m_hostControl;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a chart on the given host element for the given number of data series.
        /// </summary>
        protected MatrixSensorChartControlBase(Direct2DControl hostControl, int dataSourceCount)
        {
            m_hostControl = hostControl;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Space between the host element's edge and the chart.
        /// </summary>
        public float Margin { get; set; }

        /// <summary>
        /// Width of the border around the chart; no border is drawn.
        /// </summary>
        public float BorderWith { get { return 0f; } }

        /// <summary>
        /// Width of the Y legend; no legend is drawn.
        /// </summary>
        public float YLegendWidth { get { return 0f; } }

        /// <summary>
        /// Width of the chart area inside the host element.
        /// </summary>
        public double RenderAreaWidth { get { return Math.Max(0d, m_hostControl.ActualWidth - 2d * (Margin + YLegendWidth + BorderWith)); } }

        /// <summary>
        /// Height of the chart area inside the host element.
        /// </summary>
        public double RenderAreaHeight { get { return Math.Max(0d, m_hostControl.ActualHeight - 2d * (Margin + BorderWith)); } }

        /// <summary>
        /// Colour of each data series.
        /// </summary>
        public List<Color> DataColors { get; } = new List<Color>();

        /// <summary>
        /// Background colour of the chart.
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Colour shown while the pointer can start a drag.
        /// </summary>
        public Color DragPossibleColor { get; set; }

        /// <summary>
        /// Colour shown while dragging.
        /// </summary>
        public Color DraggingColor { get; set; }

        /// <summary>
        /// Colour shown where no drag is possible.
        /// </summary>
        public Color DragNotPossibleColor { get; set; }

        /// <summary>
        /// Whether the left pointer button was pressed on the chart and not yet released.
        /// </summary>
        public bool IsDragging { get; private set; }

        /// <summary>
        /// Whether rendering was started and the chart is not disposed.
        /// </summary>
        public bool IsRendering { get; private set; }

        /// <summary>
        /// Whether the chart can take data and render (it is not disposed).
        /// </summary>
        public bool IsReadyToRender { get { return !IsDisposed; } }

        /// <summary>
        /// Whether the chart was disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Shows a data series; nothing is drawn.
        /// </summary>
        public void ShowDataSource(int dataSourceIndex)
        {
        }

        /// <summary>
        /// Hides a data series; nothing is drawn.
        /// </summary>
        public void HideDataSource(int dataSourceIndex)
        {
        }

        /// <summary>
        /// Takes the markers of the chart; none are drawn.
        /// </summary>
        public void SetMarkerPoints(List<MarkerPoint> markerPoints)
        {
        }

        /// <summary>
        /// Takes the marked areas of the chart; none are drawn.
        /// </summary>
        public void SetMarkerAreas(List<MarkerArea> markerAreas)
        {
        }

        /// <summary>
        /// Starts rendering into the host element.
        /// </summary>
        public void StartRender()
        {
            IsRendering = !IsDisposed;
        }

        /// <summary>
        /// Asks for the chart to be drawn again with its current content.
        /// </summary>
        public void UpdateContent()
        {
            if (IsRendering)
            {
                m_hostControl.InvalidateVisual();
            }
        }

        /// <summary>
        /// The pointer entered the chart.
        /// </summary>
        public void OnPointerEntered(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The pointer left the chart; a drag ends.
        /// </summary>
        public void OnPointerExited(object sender, MouseEventArgs e)
        {
            IsDragging = false;
        }

        /// <summary>
        /// A pointer button was pressed on the chart; the left button starts a drag.
        /// </summary>
        public void OnPointerPressed(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                IsDragging = true;
            }
        }

        /// <summary>
        /// The pointer moved over the chart.
        /// </summary>
        public void OnPointerMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A pointer button was released; the left button ends a drag.
        /// </summary>
        public void OnPointerReleased(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                IsDragging = false;
            }
        }

        /// <summary>
        /// Stops rendering and releases the chart.
        /// </summary>
        public void Dispose()
        {
            IsRendering = false;
            IsDragging = false;
            IsDisposed = true;
        }

        #endregion
    }
}
