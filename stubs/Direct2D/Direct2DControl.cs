// Plain stand-in for the Direct2D renderer's host controls: WPF elements that take the place of the
// rendering surfaces on the pages. They draw nothing.
using System.Windows;

namespace Direct2D
{
    /// <summary>
    /// Host element of a renderer: the page places it in its layout and hands it to a renderer object.
    /// </summary>
    public class Direct2DControl : FrameworkElement
    {
    }

    /// <summary>
    /// Host element of the gait profile chart.
    /// </summary>
    public class SensorChartD2DCtrl : Direct2DControl
    {
    }

    /// <summary>
    /// Host element of the preview chart.
    /// </summary>
    public class PreviewChartD2DCtrl : Direct2DControl
    {
    }
}
