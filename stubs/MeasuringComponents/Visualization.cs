// Stand-in for the maker's measurement library MeasuringComponents: the visualization data holders
// (the view singleton with one visualizer per sensor position). The heat-map renderer itself is not
// rebuilt: image members keep what they are given, draw nothing and return blank images. The
// statistics a visualizer reports and the centre of pressure of known cell positions are
// calculated for real.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace MeasuringComponents
{
    #region Enums and small types

    /// <summary>How sensor cell values are turned into pixels.</summary>
    public enum SensorInterpolationVariant
    {
        Unknown = 0,
        NearestNeighbour = 1,
        Interpolated = 2,
        BestPressureHigh = 3
    }

    /// <summary>An image source that tells bindings when it changes.</summary>
    public class ObservableBitmapSource : System.ComponentModel.INotifyPropertyChanged
    {
        private ImageSource m_Value;

        /// <summary>Raised when Value changed.</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>The image.</summary>
        public ImageSource Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }

    /// <summary>Receives the image buffer a visualizer rendered.</summary>
    public delegate void NewVizDataReceivedEventHandler(int sensorPositionId, byte[] imageDataArray, int imageArrayWidth, int imageArrayHeight);

    /// <summary>Receives the statistics a visualizer calculated for a frame.</summary>
    public delegate void NewStatisticDataReceivedEventHandler2(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure,
                                                               double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter);

    #endregion Enums and small types

    /// <summary>
    /// Visualization of one sensor position: its sensor, geometry and statistics. Holds the images it
    /// is given; the renderer is a stand-in and draws nothing.
    /// </summary>
    public class SensorVisualizationBase
    {
        #region Members

        private ulong m_nFrameCounter;

        #endregion Members

        #region c'tors

        /// <summary>
        /// Visualization of the sensor position <paramref name="sensorPositionId"/> with its border
        /// color and the support value of the interpolation.
        /// </summary>
        public SensorVisualizationBase(int sensorPositionId, Color borderColor, int support = 0)
        {
            SensorPositionId = sensorPositionId;
            BorderColor = borderColor;
        }

        #endregion c'tors

        #region Events

        /// <summary>Raised with each rendered image buffer.</summary>
        public event NewVizDataReceivedEventHandler OnNewVizDataReceivedEvent;

        /// <summary>Raised with the statistics of each frame CalculateStatisticData gets.</summary>
        public event NewStatisticDataReceivedEventHandler2 OnNewStatisticDataReceivedEvent2;

        /// <summary>Removes all handlers of OnNewVizDataReceivedEvent.</summary>
        public void RemoveNewVizDataEvents()
        {
            OnNewVizDataReceivedEvent = null;
        }

        /// <summary>Removes all handlers of OnNewStatisticDataReceivedEvent2.</summary>
        public void RemoveNewStatisticDataEvents()
        {
            OnNewStatisticDataReceivedEvent2 = null;
        }

        #endregion Events

        #region Properties

        /// <summary>Sensor position of the visualization.</summary>
        public int SensorPositionId { get; private set; }

        /// <summary>Color of the sensor border.</summary>
        public Color BorderColor { get; set; }

        /// <summary>Effect of the border image.</summary>
        public Effect BorderImageEffect { get; set; }

        /// <summary>Border image of the sensor.</summary>
        public ObservableBitmapSource BorderImage { get; } = new ObservableBitmapSource();

        /// <summary>The sensor shown.</summary>
        public MatrixDeviceSetInfo.MatrixSensorData SensorDataInfos { get; private set; }

        /// <summary>Render parameters of the sensor shown.</summary>
        public MatrixSensorRenderParametersBase RenderParameter
        {
            get { return SensorDataInfos?.DeviceParameters?.Sensor?.RenderParameter; }
        }

        /// <summary>True after Initalize.</summary>
        public bool IsInitialized { get; private set; }

        /// <summary>Number of sensor cells.</summary>
        public uint VisualizationCellCount { get; private set; }

        /// <summary>Size of the visualization image.</summary>
        public Size VisualizationImageSize { get; private set; }

        /// <summary>Width of the visualization image in pixels.</summary>
        public int VisualizationWidthInPixel
        {
            get { return (int)VisualizationImageSize.Width; }
        }

        /// <summary>Height of the visualization image in pixels.</summary>
        public int VisualizationHeightInPixel
        {
            get { return (int)VisualizationImageSize.Height; }
        }

        /// <summary>Surface area of the sensor in mm².</summary>
        public uint VisualizationSurfaceAreaInMM2 { get; set; }

        /// <summary>Rotation of the visualization in degrees.</summary>
        public double RotationAngle { get; set; }

        /// <summary>First cell of the front part of the sensor (-1: no split).</summary>
        public int FrontCellsStartIndex { get; set; } = -1;

        /// <summary>Number of centre of pressure points shown at most.</summary>
        public int MaxMasspointsRealizedOnVisualization { get; set; }

        /// <summary>Show the positions of the cells.</summary>
        public bool ShowCellPositions { get; set; }

        /// <summary>Weight of each cell in the pressure sums (null: all cells weigh 1).</summary>
        public float[] SensorCellMultiplierMask { get; set; }

        /// <summary>Cell positions in visualization pixels.</summary>
        public List<Point2F> SensorCoordinatesList { get; } = new List<Point2F>();

        /// <summary>Cell positions in mm.</summary>
        public List<Point2F> RealSensorCoordinatesList { get; } = new List<Point2F>();

        /// <summary>Sensor contour in visualization pixels.</summary>
        public List<Point2F> SensorContourPointList { get; } = new List<Point2F>();

        /// <summary>Sensor contour in mm.</summary>
        public List<Point2F> RealSensorContourPointList { get; } = new List<Point2F>();

        /// <summary>The last image buffer (BGRA, VisualizationWidthInPixel x VisualizationHeightInPixel).</summary>
        public byte[] VisualizationBytes { get; private set; } = new byte[0];

        #endregion Properties

        #region Methods

        /// <summary>
        /// Takes the sensor shown: cell count, image size, surface area and front split come from
        /// its render parameters; the cell positions lie on the grid FrameStatistic.GetCellPositions
        /// gives over the image and, when the sensor tells its size, over its area in mm.
        /// </summary>
        public Task Initalize(MatrixDeviceSetInfo.MatrixSensorData sensorData)
        {
            SensorDataInfos = sensorData;
            MatrixSensorRenderParametersBase renderParameter = RenderParameter;
            VisualizationCellCount = (renderParameter != null) ? (uint)renderParameter.SensorCellCount : (sensorData != null ? sensorData.MatrixSize : 0);
            VisualizationImageSize = (renderParameter != null) ? renderParameter.VisualizationRenderSize : Size.Empty;
            if (VisualizationImageSize.IsEmpty)
                VisualizationImageSize = new Size(0, 0);
            VisualizationSurfaceAreaInMM2 = (sensorData != null) ? sensorData.SensorSurfaceAreaInMM2 : 0;
            GenericMatrixSensorRenderParametersBase genericParameter = sensorData?.DeviceParameters?.Sensor?.GenericRenderParameter;
            if (genericParameter != null)
            {
                FrontCellsStartIndex = genericParameter.FrontCellsStartIndex;
                RotationAngle = genericParameter.RotationAngle;
            }
            VisualizationBytes = new byte[VisualizationWidthInPixel * VisualizationHeightInPixel * 4];
            SensorCoordinatesList.Clear();
            SensorCoordinatesList.AddRange(FrameStatistic.GetCellPositions((int)VisualizationCellCount, VisualizationImageSize.Width, VisualizationImageSize.Height));
            RealSensorCoordinatesList.Clear();
            float widthInMM, heightInMM;
            if (sensorData != null && sensorData.TryGetSizeInMM(out widthInMM, out heightInMM))
                RealSensorCoordinatesList.AddRange(FrameStatistic.GetCellPositions((int)VisualizationCellCount, widthInMM, heightInMM));
            m_nFrameCounter = 0;
            IsInitialized = true;
            return Task.CompletedTask;
        }

        /// <summary>True when the other sensor has the type, sub type and variant of the shown one.</summary>
        public bool UseSameInterpolationParameters(MatrixDeviceSetInfo.MatrixSensorData sensorData)
        {
            if (SensorDataInfos == null || sensorData == null)
                return false;
            return SensorDataInfos.SensorTypeId == sensorData.SensorTypeId &&
                   SensorDataInfos.SensorSubTypeId == sensorData.SensorSubTypeId &&
                   SensorDataInfos.SensorVariantId == sensorData.SensorVariantId;
        }

        /// <summary>
        /// Calculates the statistics of a frame (cells compared with the tara thresholds when
        /// <paramref name="onlyBody"/> is set) and raises OnNewStatisticDataReceivedEvent2.
        /// </summary>
        public void CalculateStatisticData(int visIndex, float[] sensorValues, SensorThresholdParameters thresholdParameters, bool onlyBody, int frontCellsStartIndex)
        {
            FrameStatistic statistic = new FrameStatistic(sensorValues, thresholdParameters, VisualizationSurfaceAreaInMM2, SensorCellMultiplierMask, frontCellsStartIndex) { CalculateWithThresholds = onlyBody };
            m_nFrameCounter++;
            OnNewStatisticDataReceivedEvent2?.Invoke(visIndex, statistic.MaxPressure, statistic.MinPressure, statistic.AvgPressure, statistic.TtlFrontPressure,
                                                     statistic.TtlBackPressure, statistic.PercPressureArea, statistic.PressureAreaMM2, m_nFrameCounter);
        }

        /// <summary>
        /// Image buffer of a frame. The renderer is a stand-in: the buffer stays empty (transparent).
        /// </summary>
        public byte[] ComputeVizualizationDirect(float[] sensorValues, float minScale, float maxScale)
        {
            return VisualizationBytes;
        }

        /// <summary>Image buffer of a frame; empty (transparent), as the renderer is a stand-in.</summary>
        public byte[] ReturnImageArrayFromSensorValues(float[] sensorValues, float minScale, float maxScale, MeasuringComponents.Pressure.MatrixSensor.ZoneDraw zoneDraw)
        {
            return new byte[VisualizationBytes.Length];
        }

        /// <summary>Image buffer after a change of the color scale; empty, as the renderer is a stand-in.</summary>
        public byte[] RefreshCompletePixelSensorValueMatrixForColorScaleChanged(float minScale, float maxScale)
        {
            return new byte[VisualizationBytes.Length];
        }

        /// <summary>Border image: blank, of the visualization's size, as the renderer is a stand-in.</summary>
        public BitmapSource ReturnBorderBitmapSource(Color borderColor, Effect borderEffect, MeasuringComponents.Pressure.MatrixSensor.ZoneDraw zoneDraw)
        {
            return MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame.BlankImage(VisualizationImageSize);
        }

        /// <summary>Border image for the CSV export: blank, of the visualization's size, as the renderer is a stand-in.</summary>
        public BitmapSource ReturnBorderBitmapSourceForCsvExport(bool withCellPositions)
        {
            return MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame.BlankImage(VisualizationImageSize);
        }

        /// <summary>Color of the pixel (x, y) of a BGRA image buffer of this visualization; transparent outside.</summary>
        public Color GetPixelColorWithRotation(byte[] imageBuffer, int x, int y)
        {
            int idx = (y * VisualizationWidthInPixel + x) * 4;
            if (imageBuffer == null || x < 0 || y < 0 || x >= VisualizationWidthInPixel || idx + 3 >= imageBuffer.Length)
                return Color.FromArgb(0, 0, 0, 0);
            return Color.FromArgb(imageBuffer[idx + 3], imageBuffer[idx + 2], imageBuffer[idx + 1], imageBuffer[idx]);
        }

        /// <summary>
        /// Value of the cell nearest to a pixel (by the known cell positions); 0 without them.
        /// </summary>
        public double ReturnSensorValueFromPixel(Point2U pixel, float[] sensorValues, float minScale, float maxScale)
        {
            if (sensorValues == null || SensorCoordinatesList.Count == 0)
                return 0;
            int nearest = 0;
            double minDistance = double.MaxValue;
            for (int i = 0; i < SensorCoordinatesList.Count && i < sensorValues.Length; i++)
            {
                double dx = SensorCoordinatesList[i].X - (double)pixel.X;
                double dy = SensorCoordinatesList[i].Y - (double)pixel.Y;
                double distance = dx * dx + dy * dy;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearest = i;
                }
            }
            return (nearest < sensorValues.Length) ? sensorValues[nearest] : 0;
        }

        /// <summary>Value shown on a pixel; 0, as the renderer keeps no pixel values.</summary>
        public double SensorValueOnPixel(Point2U pixel, float minScale, float maxScale)
        {
            return 0;
        }

        /// <summary>
        /// Centre of pressure of a frame over the cell positions (tared values when
        /// <paramref name="useThresholds"/> is set); null without load or cell positions.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(float[] sensorValues, SensorThresholdParameters thresholdParameters, bool useThresholds)
        {
            if (sensorValues == null)
                return null;
            return new FrameStatistic(sensorValues, thresholdParameters, 0) { CalculateWithThresholds = useThresholds }.CalculateMasspoint(SensorCoordinatesList);
        }

        /// <summary>Waits for a running rendering; there is none, as the renderer is a stand-in.</summary>
        public Task WaitForCompleteRenderingAsync(int timeoutInMs)
        {
            return Task.CompletedTask;
        }

        /// <summary>A pixel position mirrored horizontally and/or vertically within an image of the size.</summary>
        public static Point2F CorrectPixelOrientation(bool mirrorHorizontal, bool mirrorVertical, Point2F pixel, SizeF imageSize)
        {
            float x = mirrorHorizontal ? imageSize.Width - pixel.X : pixel.X;
            float y = mirrorVertical ? imageSize.Height - pixel.Y : pixel.Y;
            return new Point2F(x, y);
        }

        #endregion Methods
    }
}

namespace MeasuringComponents.Pressure.MatrixSensor
{
    /// <summary>Which zones are drawn on a sensor image.</summary>
    public enum ZoneDraw
    {
        None = 0,
        UseNone = 1,
        Off = 2,
        On = 3,
        NormalViz = 4,
        OnlyBorders = 5
    }

    /// <summary>
    /// The visualizations of all sensor positions of a page (base of the PlantaPress and SeatMat
    /// view singletons) and the color scale they share.
    /// </summary>
    public class MatrixVisualizationViewSingleton
    {
        #region Members

        private readonly SensorVisualizationBase[] m_arrVisualizers;
        private List<Point2F> m_lstCommonSensorCoordinates = new List<Point2F>();
        private Size m_CommonCoordinatesSize;
        private double m_dblSecondPositionOffsetX;

        #endregion Members

        #region c'tors

        /// <summary>View with <paramref name="visualizationCount"/> sensor positions.</summary>
        public MatrixVisualizationViewSingleton(uint visualizationCount)
            : this(visualizationCount, null)
        {
        }

        /// <summary>View with <paramref name="visualizationCount"/> sensor positions and a color scale (not drawn).</summary>
        public MatrixVisualizationViewSingleton(uint visualizationCount, ColorGradient colorGradient)
        {
            m_arrVisualizers = new SensorVisualizationBase[visualizationCount];
        }

        #endregion c'tors

        #region Properties

        /// <summary>Number of sensor positions.</summary>
        public int VisualizationCount
        {
            get { return m_arrVisualizers.Length; }
        }

        #endregion Properties

        #region Visualizers

        /// <summary>Visualization of a sensor position (null when none is set).</summary>
        public SensorVisualizationBase GetVisualizer(int visIndex)
        {
            return (visIndex >= 0 && visIndex < m_arrVisualizers.Length) ? m_arrVisualizers[visIndex] : null;
        }

        /// <summary>Sets the visualization of a sensor position.</summary>
        public void SetVisualizer(int visIndex, SensorVisualizationBase visualizer)
        {
            if (visIndex >= 0 && visIndex < m_arrVisualizers.Length)
                m_arrVisualizers[visIndex] = visualizer;
        }

        /// <summary>True when the sensor position has an initialized visualization.</summary>
        public bool IsVisualizerInitialized(int visIndex)
        {
            SensorVisualizationBase visualizer = GetVisualizer(visIndex);
            return visualizer != null && visualizer.IsInitialized;
        }

        /// <summary>True when the sensor position's visualization is set up (and could render).</summary>
        public bool IsVisualizationRunning(int visIndex)
        {
            return IsVisualizerInitialized(visIndex);
        }

        /// <summary>
        /// An array with one item per sensor position, each set to <paramref name="initValue"/>
        /// (arrays are copied per item).
        /// </summary>
        public T[] ResetArrayForAllVisualizations<T>(T initValue)
        {
            T[] arrResult = new T[m_arrVisualizers.Length];
            for (int i = 0; i < arrResult.Length; i++)
                arrResult[i] = (initValue is Array arrInit) ? (T)arrInit.Clone() : initValue;
            return arrResult;
        }

        #endregion Visualizers

        #region Color scale

        /// <summary>Takes the color scale setting (its name in the settings) of the heat maps; nothing is drawn.</summary>
        public void SetNewColorScaleSetting(string strColorScaleSetting)
        {
        }

        /// <summary>Takes the share of red in the color scale; nothing is drawn.</summary>
        public void SetNewRedGradientShare(double redGradientShare)
        {
        }

        /// <summary>Image buffer (BGRA) of the color scale; empty (transparent), as the renderer is a stand-in.</summary>
        public byte[] GenerateHeatMapImageBuffer(uint width, uint height)
        {
            return new byte[width * height * 4];
        }

        #endregion Color scale

        #region Centre of pressure

        /// <summary>
        /// Common centre of pressure of the sensor positions (each position's centre weighted by its
        /// total pressure), the second position lying beside the first as
        /// GenerateLeftRightSensorCoordinateMapping placed it; with switched sides the first values
        /// are those of the second position. Null without load.
        /// </summary>
        public Point? FastCalculateCurrentMasspoint(int visIndexFirst, float[][] sensorValues, SensorThresholdParameters[] thresholdParameters, bool switchedSides, bool useThresholds)
        {
            double sum = 0, sumX = 0, sumY = 0;
            for (int i = 0; sensorValues != null && i < sensorValues.Length; i++)
            {
                int position = switchedSides ? sensorValues.Length - 1 - i : i;
                SensorVisualizationBase visualizer = GetVisualizer(visIndexFirst + position);
                SensorThresholdParameters thresholds = (thresholdParameters != null && i < thresholdParameters.Length) ? thresholdParameters[i] : null;
                Point? masspoint = visualizer?.FastCalculateCurrentMasspoint(sensorValues[i], thresholds, useThresholds);
                if (!masspoint.HasValue)
                    continue;
                double weight = new FrameStatistic(sensorValues[i], thresholds, 0) { CalculateWithThresholds = useThresholds }.TtlPressure;
                sum += weight;
                sumX += weight * (masspoint.Value.X + (position > 0 ? m_dblSecondPositionOffsetX : 0));
                sumY += weight * masspoint.Value.Y;
            }
            if (sum <= 0)
                return null;
            return new Point(sumX / sum, sumY / sum);
        }

        /// <summary>Common centre of pressure of two sensor positions.</summary>
        public Point? FastCalculateCurrentMasspoint(int visIndexFirst, float[] sensorValuesFirst, float[] sensorValuesSecond, SensorThresholdParameters thresholdsFirst,
                                                   SensorThresholdParameters thresholdsSecond, bool switchedSides, bool useThresholds)
        {
            return FastCalculateCurrentMasspoint(visIndexFirst, new float[][] { sensorValuesFirst, sensorValuesSecond },
                                                 new SensorThresholdParameters[] { thresholdsFirst, thresholdsSecond }, switchedSides, useThresholds);
        }

        /// <summary>
        /// Places the cell positions of two sensor positions side by side (the second to the right
        /// of the first with the spacer between them) in a common area of the given size.
        /// </summary>
        public void GenerateLeftRightSensorCoordinateMapping(int streamIndex, int visIndexFirst, int visIndexSecond, double spacerWidth, Size maxSize, bool switchedHorizontalPosition)
        {
            SensorVisualizationBase first = GetVisualizer(switchedHorizontalPosition ? visIndexSecond : visIndexFirst);
            SensorVisualizationBase second = GetVisualizer(switchedHorizontalPosition ? visIndexFirst : visIndexSecond);
            if (first == null || second == null)
                return;
            m_dblSecondPositionOffsetX = first.VisualizationImageSize.Width + spacerWidth;
            m_lstCommonSensorCoordinates = first.SensorCoordinatesList.Concat(second.SensorCoordinatesList.Select(p => new Point2F((float)(p.X + m_dblSecondPositionOffsetX), p.Y))).ToList();
            m_CommonCoordinatesSize = maxSize;
        }

        #endregion Centre of pressure
    }
}

namespace MeasuringComponents.Extensions
{
    /// <summary>Horizontal place of a view.</summary>
    public enum ViewLocation
    {
        Left = 0,
        Right = 1
    }
}
