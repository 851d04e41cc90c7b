// Stand-in for the maker's measurement library MeasuringComponents: the image constants of the
// heat-map visualization (resolution, pixel format, border width, color presets).
using System.Windows;
using System.Windows.Media;

namespace MeasuringComponents.Pressure.Visualization
{
    /// <summary>Format of the visualization images.</summary>
    public static class ImageUtil
    {
        /// <summary>Resolution of the images (dots per inch).</summary>
        public static double DefaultDPI
        {
            get { return 96.0; }
        }

        /// <summary>Pixel format of the image buffers (32-bit BGRA).</summary>
        public static PixelFormat DefaultPixelformat
        {
            get { return PixelFormats.Bgra32; }
        }

        /// <summary>Bytes per pixel of the image buffers.</summary>
        public static int BytePerPixel
        {
            get { return 4; }
        }

        /// <summary>Size of one inch in pixels at DefaultDPI.</summary>
        public static Size DefaultPixelSizePerInch
        {
            get { return new Size(DefaultDPI, DefaultDPI); }
        }
    }

    /// <summary>Sizes of the visualization drawing.</summary>
    public static class Constants
    {
        /// <summary>Width of the sensor border in pixels.</summary>
        public const int BORDER_WITH_PX = 2;
    }

    /// <summary>Color presets of pressure representations (gradient stops, low to high).</summary>
    public static class ColorPresets
    {
        /// <summary>From cold (blue) to bright (white).</summary>
        public static Color[] ColorPresetColdBright
        {
            get { return new Color[] { Colors.DarkBlue, Colors.DeepSkyBlue, Colors.White }; }
        }
    }
}
