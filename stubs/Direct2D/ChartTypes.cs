// Plain stand-in for the Direct2D renderer's chart data types: they keep the values the pages set;
// nothing is drawn from them.
using System;
using System.Windows.Media;

namespace Direct2D.Controls.Charts
{
    /// <summary>
    /// How a chart follows new data.
    /// </summary>
    public enum ChartUpdateMode
    {
        /// <summary>
        /// The whole data range is shown.
        /// </summary>
        CompleteMode,

        /// <summary>
        /// New data scroll in as on a strip chart.
        /// </summary>
        StripMode,

        /// <summary>
        /// New data overwrite old data as on a scope.
        /// </summary>
        ScopeMode,

        /// <summary>
        /// Short name the program also uses for the whole data range.
        /// </summary>
        Complete,

        /// <summary>
        /// Short name the program also uses for the strip chart.
        /// </summary>
        Strip,

        /// <summary>
        /// Short name the program also uses for the scope.
        /// </summary>
        Scope,

        /// <summary>
        /// The chart is drawn again with its current data.
        /// </summary>
        DoRender,

        /// <summary>
        /// The chart follows size changes smoothly.
        /// </summary>
        SmoothResize,

        /// <summary>
        /// The chart is fitted to the data extent.
        /// </summary>
        ExtentMode,

        /// <summary>
        /// The chart is drawn continuously.
        /// </summary>
        Continuous,

        /// <summary>
        /// The chart shows every data point.
        /// </summary>
        Detailled
    }

    /// <summary>
    /// Kind of measure a chart shows. The program names it in an alias only and uses none of its
    /// values.
    /// </summary>
    public enum ChartMetricType
    {
    }

    /// <summary>
    /// Unit of the values a chart shows. The program names it in an alias only and uses none of its
    /// values.
    /// </summary>
    public enum ChartValueUnit
    {
    }

    /// <summary>
    /// A marker at one data index of a chart.
    /// </summary>
    public class MarkerPoint
    {
        #region Properties

        /// <summary>
        /// Identifies the marker.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Data index the marker stands at.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Whether the marker is shown.
        /// </summary>
        public bool DoRender { get; set; }

        /// <summary>
        /// Text at the marker.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Tool tip of the marker.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Colour of the marker.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Line thickness of the marker.
        /// </summary>
        public float Thickness { get; set; }

        /// <summary>
        /// Font family of the label.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Font size of the label.
        /// </summary>
        public float FontSize { get; set; }

        #endregion
    }

    /// <summary>
    /// A marked range of data indices of a chart.
    /// </summary>
    public class MarkerArea
    {
        #region Properties

        /// <summary>
        /// First data index of the area.
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Last data index of the area.
        /// </summary>
        public int EndIndex { get; set; }

        /// <summary>
        /// Whether the area is shown.
        /// </summary>
        public bool DoRender { get; set; }

        /// <summary>
        /// Text of the area.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Tool tip of the area.
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Colour of the area.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Font family of the label.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// Font size of the label.
        /// </summary>
        public float FontSize { get; set; }

        #endregion
    }
}
