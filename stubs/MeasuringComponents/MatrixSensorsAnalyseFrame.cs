// Stand-in for the maker's measurement library MeasuringComponents: one analysed frame (current,
// maximum, average or difference frame) of all sensor positions, with its statistics. The sensor
// images are the renderer's work; the renderer is a stand-in and they are not drawn.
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
        /// Statistics of the values of sensor position <paramref name="bufferIndex"/> (shown by the
        /// visualization <paramref name="visIndex"/>).
        /// </summary>
        public FrameStatistic GetSensorFrameStatistic(int visIndex, int bufferIndex, SensorThresholdParameters thresholdParameters, bool calculateWithThresholds = false,
                                                      uint sensorSurfaceAreaInMM2 = 0, float[] cellMultiplierMask = null)
        {
            float[] values = (bufferIndex >= 0 && bufferIndex < SensorValues.Length) ? SensorValues[bufferIndex] : null;
            return new FrameStatistic(values, thresholdParameters, sensorSurfaceAreaInMM2, cellMultiplierMask) { CalculateWithThresholds = calculateWithThresholds };
        }

        #endregion Statistics

        #region Images (renderer stand-in: no image is drawn)

        /// <summary>Heat map of a sensor position; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetSensorBitmapImage(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, float minScale, float maxScale, ZoneDraw zoneDraw = ZoneDraw.NormalViz)
        {
            return null;
        }

        /// <summary>Heat map with a marker at the maximum; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetSensorBitmapImageWithMaxPressureMarkerPoint(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, int markerSize, int markerThickness,
                                                                           Color markerColor, float minScale, float maxScale, ZoneDraw zoneDraw = ZoneDraw.NormalViz)
        {
            return null;
        }

        /// <summary>Heat map with a reference marker flag; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetSensorBitmapImageWithReferenceMarkerFlag(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, BitmapSource backgroundImage,
                                                                        BitmapSource flagImage, Point flagPosition, float minScale, float maxScale)
        {
            return null;
        }

        /// <summary>Heat map with the centre of pressure history; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetSensorBitmapImageWithMasspointHistory(int visIndex, int bufferIndex, ref MatrixVisualizationViewSingleton visualization, List<Point2F> masspoints, Color lineColor,
                                                                     float lineThickness, float pointSize, Color pointColor, float minScale, float maxScale, bool bAddRGBFilter = true)
        {
            return null;
        }

        /// <summary>Heat maps of two sensor positions with the centre of pressure diagram; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetBitmapImageWithCopDiagram(int visIndexFirst, int bufferIndexFirst, int visIndexSecond, int bufferIndexSecond, ref MatrixVisualizationViewSingleton visualization,
                                                         List<Point2F> masspoints, Color lineColor, float lineThickness, float pointSize, Color pointColor, float minScale, float maxScale, bool mirrorSecond)
        {
            return null;
        }

        /// <summary>Image of a flag marker; none, as the renderer is a stand-in.</summary>
        public BitmapSource GetFlagMarkerImage(FlagMarker flagMarker, int width, int height)
        {
            return null;
        }

        #endregion Images (renderer stand-in: no image is drawn)
    }
}
