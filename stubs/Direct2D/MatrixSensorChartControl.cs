// Plain stand-in for the Direct2D renderer's gait profile chart: it takes the data series and axis
// labels the pages give it and draws nothing.
namespace Direct2D
{
    /// <summary>
    /// Line chart of the sensor values over a range of frames.
    /// </summary>
    public class MatrixSensorChartControl : MatrixSensorChartControlBase
    {
        #region Constructor

        /// <summary>
        /// Creates the chart on the given host element for the given number of data series.
        /// </summary>
        public MatrixSensorChartControl(Direct2DControl hostControl, int dataSourceCount)
            : base(hostControl, dataSourceCount)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Height of the X legend; no legend is drawn.
        /// </summary>
        public double XLegendHeight { get { return 0d; } }

        /// <summary>
        /// Width of the X legend; no legend is drawn.
        /// </summary>
        public double XLegendWidth { get { return 0d; } }

        #endregion

        #region Methods

        /// <summary>
        /// Takes the values of one data series for the frames from <paramref name="startIndex"/> to
        /// <paramref name="endIndex"/>; <paramref name="validValues"/> flags the values to show.
        /// </summary>
        public void SetChartDataValues(int dataSourceIndex, float[] values, int startIndex, int endIndex, bool[] validValues = null)
        {
        }

        /// <summary>
        /// Takes the labels of the X axis; no legend is drawn.
        /// </summary>
        public void SetXAxisLabels(string minLabel, string midLabel, string maxLabel)
        {
        }

        /// <summary>
        /// Takes the labels of the Y axis; no legend is drawn.
        /// </summary>
        public void SetYAxisLabels(string minLabel, string midLabel, string maxLabel)
        {
        }

        #endregion
    }
}
