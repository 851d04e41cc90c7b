// Stand-in for the maker's measurement library MeasuringComponents: one analysed frame (current,
// maximum, average or difference frame) of all sensor positions, with its statistics. The sensor
// images are the renderer's work; the renderer is a stand-in and they are blank images of the
// visualizations' sizes.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Talmevio.AppConstructionKit.AppControls;

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>
    /// The values of one analysed frame per sensor position and the color scale range they are
    /// shown with.
    /// </summary>
    public class MatrixSensorsAnalyseFrame
    {
        #region c'tors

        /// <summary>Frame with the cell values of each sensor position.</summary>
        public MatrixSensorsAnalyseFrame(float[][] sensorValues, float minScale, float maxScale)
        {
            SensorValues = sensorValues ?? new float[0][];
        }

        #endregion c'tors

        #region Properties

        /// <summary>Cell values per sensor position.</summary>
        public float[][] SensorValues { get; private set; }

        #endregion Properties

        #region Statistics

        /// <summary>
        /// Statistics of the values <paramref name="bufferIndex"/> (the pages keep a stream's frame
        /// at 0), shown by the visualization <paramref name="visIndex"/>.
        /// </summary>
        public FrameStatistic GetSensorFrameStatistic(int bufferIndex, int visIndex, SensorThresholdParameters thresholdParameters, bool calculateWithThresholds = false,
                                                      uint sensorSurfaceAreaInMM2 = 0, float[] cellMultiplierMask = null)
        {
            float[] values = (bufferIndex >= 0 && bufferIndex < SensorValues.Length) ? SensorValues[bufferIndex] : null;
            return new FrameStatistic(values, thresholdParameters, sensorSurfaceAreaInMM2, cellMultiplierMask) { CalculateWithThresholds = calculateWithThresholds };
        }

        #endregion Statistics

        #region Images (renderer stand-in: blank images)

        /// <summary>
        /// Heat map of a sensor position: a blank image of the size of the visualization
        /// <paramref name="bufferIndex"/> (the slot the pages rotate it with), as the renderer is a stand-in.
        /// </summary>
        public BitmapSource GetSensorBitmapImage(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, float minScale, float maxScale, ZoneDraw zoneDraw = ZoneDraw.NormalViz)
        {
            return BlankImage(VisualizationImageSize(visualization, bufferIndex));
        }

        /// <summary>Heat map with a marker at the maximum: blank, of the size of the visualization <paramref name="bufferIndex"/>.</summary>
        public BitmapSource GetSensorBitmapImageWithMaxPressureMarkerPoint(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, int markerSize, int markerThickness,
                                                                           Color markerColor, float minScale, float maxScale, ZoneDraw zoneDraw = ZoneDraw.NormalViz)
        {
            return BlankImage(VisualizationImageSize(visualization, bufferIndex));
        }

        /// <summary>
        /// Heat map with a reference marker flag over the background image: blank, of the size of
        /// the background image (of the visualization <paramref name="bufferIndex"/> without one).
        /// </summary>
        public BitmapSource GetSensorBitmapImageWithReferenceMarkerFlag(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, BitmapSource backgroundImage,
                                                                        BitmapSource flagImage, Point flagPosition, float minScale, float maxScale)
        {
            if (backgroundImage != null)
            {
                return BlankImage(new Size(backgroundImage.PixelWidth, backgroundImage.PixelHeight));
            }
            return BlankImage(VisualizationImageSize(visualization, bufferIndex));
        }

        /// <summary>Heat map with the centre of pressure history: blank, of the size of the visualization <paramref name="bufferIndex"/>.</summary>
        public BitmapSource GetSensorBitmapImageWithMasspointHistory(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, List<Point2F> masspoints, Color lineColor,
                                                                     float lineThickness, float pointSize, Color pointColor, float minScale, float maxScale, bool bAddRGBFilter = true)
        {
            return BlankImage(VisualizationImageSize(visualization, bufferIndex));
        }

        /// <summary>
        /// Heat maps of two sensor positions side by side with the centre of pressure diagram:
        /// blank, as wide as the visualizations <paramref name="bufferIndexFirst"/> and
        /// <paramref name="bufferIndexSecond"/> together and as high as the higher one.
        /// </summary>
        public BitmapSource GetBitmapImageWithCopDiagram(int visIndexFirst, int bufferIndexFirst, int visIndexSecond, int bufferIndexSecond, ref MatrixVisualizationViewSingleton visualization,
                                                         List<Point2F> masspoints, Color lineColor, float lineThickness, float pointSize, Color pointColor, float minScale, float maxScale, bool mirrorSecond)
        {
            Size first = VisualizationImageSize(visualization, bufferIndexFirst);
            Size second = VisualizationImageSize(visualization, bufferIndexSecond);
            return BlankImage(new Size(first.Width + second.Width, System.Math.Max(first.Height, second.Height)));
        }

        /// <summary>Image of a flag marker: blank, of the size asked for.</summary>
        public BitmapSource GetFlagMarkerImage(FlagMarker flagMarker, int width, int height)
        {
            return BlankImage(new Size(width, height));
        }

        /// <summary>Image size of the visualization at <paramref name="visIndex"/> (empty without one).</summary>
        private static Size VisualizationImageSize(MatrixVisualizationViewSingleton visualization, int visIndex)
        {
            SensorVisualizationBase visualizer = visualization?.GetVisualizer(visIndex);
            return (visualizer != null) ? visualizer.VisualizationImageSize : new Size(0, 0);
        }

        /// <summary>A transparent image of the size (at least one pixel each way).</summary>
        internal static BitmapSource BlankImage(Size size)
        {
            int width = System.Math.Max(1, (int)size.Width);
            int height = System.Math.Max(1, (int)size.Height);
            return Helpers.ImageUtil.BytesToImage(new byte[width * height * 4], width, height);
        }

        #endregion Images (renderer stand-in: blank images)
    }
}
