/*
 * Handlers and interface members of the seat-mat measurement page that serve plugins and the
 * hardware test menu. The statistic methods read per-sensor frame values from
 * m_arrClientsFrameSensorValueLine and lazily fill cached raw and tared analysis frames. They
 * return the results in arrays indexed by visualizer position rather than by sensor stream, so a
 * plugin can address left and right directly. The image methods draw a colour-scale legend and
 * rotated sensor border bitmaps through the shared VizViewSingleton. Nearly every method catches
 * its own exceptions, logs them through Logger and returns null or false. Callers must handle
 * those empty results.
 */
#nullable disable
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress;
using VisuPressPlugins;
using Path = System.IO.Path;
using Helpers;
using WebAPIClientCommunication;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;
using VisuPress.Logging;
using VisuPress.CoreTypes;

namespace VisuPress.SeatMat
{
    public partial class Measurement
    {   
        #region HardwareTestMenu

        /// <summary>
        /// Being async void, this handler must catch everything itself. An escaping exception would
        /// reach the dispatcher rather than a caller.
        /// </summary>
        private async void HardwareLoggingConsoleButton_Click(object sender, RoutedEventArgs e)
        {
            // For the master and for client indices 1 and 2, the handler first queries every event
            // the device reports and then subscribes to exactly that set. If any query or
            // subscription throws, the remaining subscriptions are skipped and no logger window is
            // opened.
            try
            {
                var masterEvents = await CurrentConnectionManager.Connection.Master.GetEvents(EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Master.SubscribeEvents(masterEvents);

                var clientsBootloaderEvents = await CurrentConnectionManager.Connection.Clients.GetEvents(1, EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(1, clientsBootloaderEvents);

                var clientFirmwareEvents = await CurrentConnectionManager.Connection.Clients.GetEvents(2, EGetEventsFilter.All);
                await CurrentConnectionManager.Connection.Clients.SubscribeEvents(2, clientFirmwareEvents);

                // IsActive is false whenever the existing window is not the foreground window.
                // Clicking while the console sits in the background therefore creates a new
                // DebuggerWindow and replaces the stored reference.
                if (m_loggerWindow == null || m_loggerWindow.IsActive == false)
                    m_loggerWindow = new DebuggerWindow(this);
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("HardwareLoggingConsoleButton_Click() failed!", fault);
            }
        }

        #endregion

        /// <summary>
        /// Explicit interface implementations expose the page's current record and patient data to
        /// plugins under the interface names only.
        /// </summary>
        MatrixSensorDataRecordBase ISupportRecordDataOperationPlugin.CurrentRecordData { get => CurrentDataRecord; }

        MasterDataComponents.HumanPatientData ISupportMasterDataOperationPlugin.CurrentMasterData => CurrentMasterData;




        #region IVisuPressPageConnection
        /// <summary>
        /// Without a loaded record or device set info the count is 0 instead of throwing. Plugins
        /// can read it before any record is opened.
        /// </summary>
        public int SensorCount
        {
            get
            {
                if (CurrentDataRecord == null) return 0;
                if (CurrentDataRecord.DeviceSetInfo == null) return 0;
                return (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            }
        }

        #region IVisuPressRecordDisplay

        /// <summary>
        /// Calculate FrameStatistic values for current selected data record frame.
        /// Current DataRecord and CurrentFrame must be selected correct!
        /// </summary>
        private async Task<bool> CalculateCurrentSelectionStatistic()
        {
            // When no record is loaded, the method returns false without building a cache, and
            // callers then find no current-frame entries.
            if (CurrentDataRecord == null) return false;

            try
            {
                // The cache holds a single measurement per sensor, so the frame always goes into
                // slot 0. GetStatisticFrames passes the same 0 back as its measurement index.
                int measurementIndex = 0;
                // Gives the number of visualizations per sensor stream; for example, 2
                // visualizations and 2 sensors give 1. A sensor count of 0 makes this integer
                // division throw, and the method then logs and returns false. If there are fewer
                // visualizations than sensors the result is 0, the slot-0 assignment below throws,
                // and the method again lands in the catch.
                int measurementCount = (int)(VizViewSingleton.VisualizationCount / CurrentDataRecord.DeviceSetInfo.SensorConnectionCount);

                // The cache is built once and kept across calls. An entry is only filled while it
                // is still null; SetPlayerToFrame clears it for every frame it is given, as
                // loading and closing a record do.
                if (m_Analyse_CurrentlySelectedFrameRaw == null)
                {
                    m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }

                if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0)
                {
                    for (int streamIndex = 0; streamIndex < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; streamIndex++)
                    {
                        // Streams without sensor data, and streams whose value lines are not
                        // loaded, keep a null cache entry. Readers of the cache must therefore
                        // test each element.
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                        {
                            if (m_Analyse_CurrentlySelectedFrameRaw[streamIndex] == null && m_arrClientsFrameSensorValueLine[streamIndex] != null)
                            {
                                // Takes one row of cell values for the currently selected frame.
                                // CurrentFrame must be a valid index into this stream's frame list
                                // or the lookup throws.
                                var frameValues = m_arrClientsFrameSensorValueLine[streamIndex][CurrentFrame];

                                // The remaining slots stay empty arrays rather than null, so the
                                // analysis frame always receives a fully populated array.
                                var newFrames = ArrayHelper.CreateAndInitArray<float[]>(measurementCount, new float[0]);
                                newFrames[measurementIndex] = frameValues;
                                m_Analyse_CurrentlySelectedFrameRaw[streamIndex] = new MatrixSensorsAnalyseFrame(newFrames, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                            }
                        }
                    }
                }

                if (m_Analyse_CurrentlySelectedFrameTared == null)
                {
                    m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }

                if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0)
                {
                    for (int streamIndex = 0; streamIndex < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; streamIndex++)
                    {
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                        {
                            if (m_Analyse_CurrentlySelectedFrameTared[streamIndex] == null && m_arrClientsFrameSensorValueLine[streamIndex] != null)
                            {
                                // The tared copy works on the same frame as the raw copy. Negative
                                // cell values are filtered from both the frame and the record's
                                // stored tare thresholds before the tare is applied.
                                var frameValues = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIndex][CurrentFrame]);

                                var thresholds = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIndex].TaraThresholds);
                                // A fresh threshold object is sized to the filtered threshold
                                // count and takes only the tare thresholds. The record's own
                                // SensorThresholdParameters instance is not changed.
                                var sensorParams = new SensorThresholdParameters((uint)thresholds.Length);
                                sensorParams.SetTaraThresholds(thresholds, false);

                                // The tared values replace the raw frame values in slot 0 of this
                                // stream's tared analysis frame.
                                var taredValues = sensorParams.TaraSensorValues(frameValues);

                                var newFrames = ArrayHelper.CreateAndInitArray<float[]>(measurementCount, new float[0]);
                                newFrames[measurementIndex] = taredValues;
                                m_Analyse_CurrentlySelectedFrameTared[streamIndex] = new MatrixSensorsAnalyseFrame(newFrames, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
                            }
                        }
                    }
                }
                // True means both caches were walked. Individual entries may still be null for
                // undefined or unloaded streams.
                return true;
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("Error: CalculateCurrentSelectionStatistic() failed!", fault);
            }

            return false;
        }

        /// <summary>
        /// CurrentDataRecord is dereferenced before the try block. Without a loaded record, or with
        /// a sensor count of 0, the exception reaches the awaiting caller instead of being logged.
        /// </summary>
        public async Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            int measureCount = VizViewSingleton.VisualizationCount / streamCount;

            // The result is sized by visualization count and indexed by visualizer position.
            // Positions without a defined sensor, or without a cached frame for the requested
            // kind, stay null.
            FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray<FrameStatistic>(VizViewSingleton.VisualizationCount, null);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);

            // Always 0, matching the single measurement slot that
            // CalculateCurrentSelectionStatistic fills.
            int streamVisIndex = 0;

            // Only the current-frame caches are refreshed here; its boolean result is ignored, so
            // a failure simply leaves null entries. The average and maximum caches are read as
            // they already are.
            if (statisticFrameType == StatisticFrameType.CurrentFrame)
            {
                await CalculateCurrentSelectionStatistic();
            }

            try
            {
                for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                    {
                        // posVis is indexed by stream, but the position read here selects the
                        // visualizer, the surface area, the cell multiplier mask and the result
                        // slot.
                        posVis[streamIndex] = CurrentDeviceSetInfo.GetHorizontalPosition(streamIndex);

                        uint surfaceArea = VizViewSingleton.GetVisualizer((int)posVis[streamIndex]).VisualizationSurfaceAreaInMM2;
                        float[] multiplierArray = VizViewSingleton.GetVisualizer((int)posVis[streamIndex]).SensorCellMultiplierMask;

                        int visIndex = (int)posVis[streamIndex];

                        switch (statisticFrameType)
                        {
                            case StatisticFrameType.CurrentFrame:

                                if (useTaredValues)
                                {
                                    // Each case checks that its cache exists, is long enough for
                                    // this stream and holds a non-null entry. A missing entry
                                    // leaves the result slot null instead of throwing.
                                    if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0 && streamIndex < m_Analyse_CurrentlySelectedFrameTared.Length && m_Analyse_CurrentlySelectedFrameTared[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_CurrentlySelectedFrameTared[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                else
                                {
                                    if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0 && streamIndex < m_Analyse_CurrentlySelectedFrameRaw.Length && m_Analyse_CurrentlySelectedFrameRaw[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_CurrentlySelectedFrameRaw[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                break;

                            case StatisticFrameType.AverageFrame:

                                if (useTaredValues)
                                {
                                    if (m_Analyse_AvgPressureFrameTared != null && m_Analyse_AvgPressureFrameTared.Length > 0 && streamIndex < m_Analyse_AvgPressureFrameTared.Length && m_Analyse_AvgPressureFrameTared[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_AvgPressureFrameTared[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                else
                                {
                                    if (m_Analyse_AvgPressureFrameRaw != null && m_Analyse_AvgPressureFrameRaw.Length > 0 && streamIndex < m_Analyse_AvgPressureFrameRaw.Length && m_Analyse_AvgPressureFrameRaw[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_AvgPressureFrameRaw[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                break;

                            case StatisticFrameType.MaximumFrame:
                                if (useTaredValues)
                                {
                                    if (m_Analyse_MaxPressureFrameTared != null && m_Analyse_MaxPressureFrameTared.Length > 0 && streamIndex < m_Analyse_MaxPressureFrameTared.Length && m_Analyse_MaxPressureFrameTared[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_MaxPressureFrameTared[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                else
                                {
                                    if (m_Analyse_MaxPressureFrameRaw != null && m_Analyse_MaxPressureFrameRaw.Length > 0 && streamIndex < m_Analyse_MaxPressureFrameRaw.Length && m_Analyse_MaxPressureFrameRaw[streamIndex] != null)
                                        sensorStatistic[visIndex] = m_Analyse_MaxPressureFrameRaw[streamIndex].GetSensorFrameStatistic(streamVisIndex, visIndex, CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(streamIndex).SensorThresholdParameters, false, surfaceArea, multiplierArray);
                                }
                                break;

                            // Any other frame type computes nothing, and an array of nulls is
                            // returned.
                            default:
                                break;
                        }

                      }
                  }
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("GetStatisticFrames() failed!", fault);
                // After a failure inside the loop the caller receives null rather than a partly
                // filled array.
                return null;
            }

            return sensorStatistic;
        }

        /// <summary>
        /// Builds plugin marker items from the record's remarks that are markers of the
        /// maximum-pressure type. Each item carries the frame index that GetFrameIndexFromMarker
        /// derives for its remark.
        /// </summary>
        public async Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender)
        {
            try
            {
                if (CurrentDataRecord == null) return null;

                if (CurrentDataRecord.RemarkList == null) return null;

                // FindAll returns a new list, so when no remark matches, the caller gets an array
                // of length zero rather than null.
                var markerNotes = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == VisuPress.CoreTypes.MarkerType.MaxPressure);
                if (markerNotes != null)
                {
                    var markers = new ReferenceMarkerItem[markerNotes.Count];

                    for (int i = 0; i < markerNotes.Count; i++)
                    {
                        var frameIndex = GetFrameIndexFromMarker(markerNotes[i]);
                        markers[i] = new ReferenceMarkerItem(markerNotes[i]) { FrameIndex = frameIndex };
                    }

                    return markers;
                }
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("GetReferenceMarker(): failed unexpected!", fault);
            }
            return null;
        }

        /// <summary>
        /// Computes a statistic for the single frame a reference marker points to, on the sensor
        /// stream whose horizontal position matches the marker's side. A missing record or marker,
        /// a negative frame index or an exception all yield null.
        /// </summary>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            FrameStatistic resFrameStatistic = null;

            try
            {
                if (CurrentDataRecord == null) return null;
                if (referenceMarker == null) return null;
                if (referenceMarker.FrameIndex < 0) return null;

                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

                HorizontalPosition pos = HorizontalPosition.None;
                // Left and Right markers select the matching side. Any other marker type leaves
                // pos at None, and the search below then looks for a stream whose position is
                // None.
                if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Left)
                {
                    pos = HorizontalPosition.Left;
                }
                else if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.Right)
                {
                    pos = HorizontalPosition.Right;
                }

                var frameIndex = referenceMarker.FrameIndex;

                int streamIndex = -1;
                // The first stream with the matching position wins. If none matches, streamIndex
                // stays -1, the range check fails and null is returned.
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetHorizontalPosition(i) == pos)
                    {
                        streamIndex = i;
                        break;
                    }
                }

                if (streamIndex >= 0 && streamIndex < streamCount)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                    {
                        uint surfaceArea = VizViewSingleton.GetVisualizer((int)pos).VisualizationSurfaceAreaInMM2;
                        float[] multiplierArray = VizViewSingleton.GetVisualizer((int)pos).SensorCellMultiplierMask;
                        int frontCellsStartIndex = VizViewSingleton.GetVisualizer((int)pos).FrontCellsStartIndex;


                        // Unlike the cached path, this reads the marker's frame directly from the
                        // value lines. A frame index beyond the stream's frame count throws and is
                        // logged.
                        var frameValues = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIndex][frameIndex]);
                        var thresholds = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIndex].TaraThresholds);
                        // Built from the stored tare thresholds with negative entries removed.
                        // Both branches pass this object to FrameStatistic, so the thresholds
                        // travel with the statistic whether or not the values are tared.
                        var sensorThresholdParmaeters = new SensorThresholdParameters((uint)thresholds.Length);
                        sensorThresholdParmaeters.SetTaraThresholds(thresholds, false);



                        // The two branches differ only in whether frameValues has been tared
                        // first. The untared branch uses the filtered raw values.
                        if (useTaredValues)
                        {
                            frameValues = sensorThresholdParmaeters.TaraSensorValues(frameValues);

                            resFrameStatistic = new FrameStatistic(frameValues, sensorThresholdParmaeters, surfaceArea, multiplierArray, frontCellsStartIndex);
                        }
                        else
                        {
                            resFrameStatistic = new FrameStatistic(frameValues, sensorThresholdParmaeters, surfaceArea, multiplierArray, frontCellsStartIndex);
                        }
                    }
                }

            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("GetStatisticFramesForReferenceMarker(): failed unexpected!", fault);
            }

            return resFrameStatistic;
        }

        /// <summary>
        /// Rotates a point about the centre of a width by height area by the given angle in
        /// degrees. For example, point (100, 50) in a 100 by 100 area rotated by 90 gives roughly
        /// (50, 100), because the offset (50, 0) becomes (0, 50). In WPF's downward y-axis,
        /// positive angles turn clockwise on screen.
        /// </summary>
        private Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            var angle = angleDegrees * Math.PI / 180.0;

            double centerX = width / 2;
            double centerY = height / 2;

            double cosTheta = Math.Cos(angle);
            double sinTheta = Math.Sin(angle);

            // Translate point to origin (center of the circle)
            double x = pt.X - centerX;
            double y = pt.Y - centerY;

            // Rotate point
            double xNew = x * cosTheta - y * sinTheta;
            double yNew = x * sinTheta + y * cosTheta;

            // Translate point back
            return new Point(centerX + xNew, centerY + yNew);
        }

        /// <summary>
        /// Maps exact angles by equality, so only the listed values change: -90 → 0, 0 or 360 →
        /// -90, 90 → 180, 180 → -270, 270 → 0. Any other value, such as 45, is returned unchanged,
        /// and values that differ only by floating-point error are not mapped.
        /// </summary>
        private double MapRotationAngle(double rotationAngle)
        {
            if (rotationAngle == -90)
            {
                return 0;
            }
            else if (rotationAngle == 0 || rotationAngle == 360)
            {
                return -90;
            }
            else if (rotationAngle == 90)
            {
                return 180;
            }
            else if (rotationAngle == 180)
            {
                return -270;
            }
            else if (rotationAngle == 270)
            {
                return 0;
            }

            return rotationAngle;
        }

       
        #region Image generation interfaces for IVisuPressRecordDisplay

        public async Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            return null;
        }

        /// <summary>
        /// Draws the legend with the page's current m_MinNmScale and m_MaxNmScale. Any exception is
        /// logged and turned into null.
        /// </summary>
        public async Task<BitmapSource> GetVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4)
        {
            BitmapSource scaleImage = null;

            try
            {
                scaleImage = GenerateHeatmapScaleImage(width, height, m_MinNmScale, m_MaxNmScale, labelCount);
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("GetVisualizationScaleImage() failed!", fault);
                return null;
            }

            return scaleImage;
        }

        /// <summary>
        /// Draws a legend image of width by height pixels. A white background fills the whole
        /// image, and the middle third holds a rounded heat-map bar with 50-pixel side borders. The
        /// top third carries numeric labels. The result is null when there is no visualizer
        /// singleton, when either size is 0, or when the heat-map buffer cannot be turned into an
        /// image.
        /// </summary>
        public BitmapSource GenerateHeatmapScaleImage(uint width, uint height, double minScaleValue, double maxScalevalue, uint labelCount = 4)
        {
            if (VizViewSingleton == null)
                return null;

            if (width <= 0)
                return null;

            if (height <= 0)
                return null;

            double borderX = 50;

            // height is an unsigned integer, so the division truncates before conversion; a height
            // of 100 gives 33 for both the bar height and the text band.
            double bitmapHeight = height / 3;
            double bitmapWidth = width - (2 * borderX);

            double textY = height / 3;

            // Expresses the maximum as a percentage of MAXSCALE. For example, a maximum equal to
            // half of MAXSCALE gives 50. The value is set on the shared visualizer before the
            // heat-map buffer is generated from it.
            double gradientShare = (maxScalevalue * 100) / MAXSCALE;

            VizViewSingleton.SetNewRedGradientShare(gradientShare);

            byte[] heatmapBuffer = VizViewSingleton.GenerateHeatMapImageBuffer((uint)bitmapWidth, (uint)bitmapHeight);

            // The font takes 60 percent of the text band, with the 0.4 part truncated to an
            // integer. A band of 33 gives 33 - 13 = 20.
            double fontHeight = textY - (int)(0.4 * textY);

            var typeface = new Typeface(
                 new FontFamily("Arial"),
                 FontStyles.Normal,
                 FontWeights.Regular,
                 FontStretches.Normal);

            var heatmapBitmap = ImageUtil.BytesToImage(heatmapBuffer, (int)bitmapWidth, (int)bitmapHeight);
            if (heatmapBitmap != null)
            {
                var drawingVisual = new DrawingVisual();
                using (var drawingContext2 = drawingVisual.RenderOpen())
                {
                    drawingContext2.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(0, 0, width, height));
                    // The bar is drawn at y = bitmapHeight with corner radii of half its height,
                    // so its ends are fully rounded.
                    drawingContext2.DrawRoundedRectangle(new ImageBrush(heatmapBitmap), new Pen(new SolidColorBrush(Colors.Gray), 2), new Rect(borderX, bitmapHeight, bitmapWidth, bitmapHeight), bitmapHeight / 2, bitmapHeight / 2);


                    // The labels split the bar into labelCount + 1 equal steps. With a 400-pixel
                    // width the bar is 300 wide, and 4 labels space the text 60 pixels apart.
                    double labelWidth = bitmapWidth / (labelCount + 1);
                    double labelHeight = 0.15 * textY; // Space between the bottom and the text

                    // The inner labels show i * range over the MINSCALE to MAXSCALE span. They do
                    // not depend on the minScaleValue and maxScalevalue arguments, which only
                    // affect the gradient share above.
                    float range = (MAXSCALE - MINSCALE) / (labelCount + 1);

                    var brush = new SolidColorBrush(Colors.Gray);
                    var format = new FormattedText(
                           string.Format("{0:0.0}", MINSCALE),
                           System.Globalization.CultureInfo.InvariantCulture,
                           FlowDirection.LeftToRight,
                           typeface,
                           fontHeight,
                           brush,
                           VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                    // The first label is left-aligned at the bar's left edge. The inner labels
                    // start at their step positions, and the last label is right-aligned by
                    // subtracting its measured width.
                    drawingContext2.DrawText(format, new Point(borderX, labelHeight));

                    for (int i = 1; i < labelCount + 1; i++)
                    {
                        double labelX = borderX + (i * labelWidth);

                        format = new FormattedText(
                                string.Format("{0:0.0}", i * range),
                                System.Globalization.CultureInfo.InvariantCulture,
                                FlowDirection.LeftToRight,
                                typeface,
                                fontHeight,
                                brush,
                                VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                        drawingContext2.DrawText(format, new Point(labelX, labelHeight));
                    }

                    format = new FormattedText(
                           string.Format("{0:0.0}", MAXSCALE),
                           System.Globalization.CultureInfo.InvariantCulture,
                           FlowDirection.LeftToRight,
                           typeface,
                           fontHeight,
                           brush,
                           VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                    drawingContext2.DrawText(format, new Point(width - borderX - format.Width, labelHeight));
                }

                // The visual is rasterised at the full requested size with ImageUtil's default DPI
                // and pixel format.
                RenderTargetBitmap nextSeriesBitmap = new RenderTargetBitmap((int)width, (int)height, ImageUtil.DefaultDPI, ImageUtil.DefaultDPI, ImageUtil.DefaultPixelformat);
                nextSeriesBitmap.Render(drawingVisual);
                return nextSeriesBitmap;
            }

            return null;
        }

        /// <summary>
        /// Returns one border bitmap per visualizer position, each rotated by that visualizer's
        /// RotationAngle. Positions without a defined sensor stay null, and any exception is logged
        /// and makes the whole result null.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender)
        {
            if (CurrentDataRecord == null) return null;
            if (VizViewSingleton == null) return null;

            BitmapSource[] imageAssembly = ArrayHelper.CreateAndInitArray<BitmapSource>(VizViewSingleton.VisualizationCount, null);
            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray<HorizontalPosition>(VizViewSingleton.VisualizationCount, HorizontalPosition.None);

                for (int s = 0; s < streamCount; s++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(s))
                    {
                        posVis[s] = CurrentDeviceSetInfo.GetHorizontalPosition(s);

                        // The border is rendered in the visualizer's own colour and effect with no
                        // zones drawn. It is stored in the slot of the stream's horizontal
                        // position, not of the stream index.
                        imageAssembly[(int)posVis[s]] = VizViewSingleton.GetVisualizer((int)posVis[s]).ReturnBorderBitmapSource(VizViewSingleton.GetVisualizer((int)posVis[s]).BorderColor, VizViewSingleton.GetVisualizer((int)posVis[s]).BorderImageEffect, ZoneDraw.UseNone);

                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            // The rotation wraps the bitmap just produced, so the stored image is
                            // the rotated version.
                            RotateTransform rotation = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[s]).RotationAngle);
                            imageAssembly[(int)posVis[s]] = new TransformedBitmap(imageAssembly[(int)posVis[s]], rotation);
                        }

                    }
                }
            }
            catch (Exception fault)
            {
                await Logger.LogExceptionAsync("GetVisualizationBorderImage() failed!", fault);
                return null;
            }

            return imageAssembly;
        }

        #endregion

        #region IVisuPressRecordDisplay - Properties

        /// <summary>
        /// Reports 0 when the visualizer singleton is missing, so plugins can size arrays before it
        /// exists.
        /// </summary>
        public int VisualizationCount
        {
            get
            {
                if (VizViewSingleton == null) return 0;
                return VizViewSingleton.VisualizationCount;
            }
        }

        public string[] PressureUnitsText
        {
            get { return PressureUnitTextDevice; }
        }

       

        #region IVisuPressRecordDisplay2

        /// <summary>
        /// Builds a new two-element array on each read, with the left colour at index 0 and the
        /// right at index 1. FindResource throws if either resource key cannot be resolved.
        /// </summary>
        public Color[] DataVisualizationColor
        {
            get { return new Color[] { ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color, ((SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color }; }
        }

        #endregion

        public float ScaleMinimum =>  m_MinNmScale;

        public float ScaleMaximum => m_MaxNmScale;


        #endregion
        #endregion
        #endregion

        #region IVisuPressCurrentDataDisplay
        public bool IsTaraSelected =>  ShowTara;

        public bool IsScpSelected =>  ShowMasspointsOnVisualizer;

        public bool IsCopSelected => ShowLiveCop;
        int ISupportDataVisualization2Plugin.CurrentFrameIndex => CurrentFrame;
        #endregion

        #region ISupportPageMenuIntegrationPlugin // MenuSpecific implementation of Dataset Opperations

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public StatisticFrameType CurrentShownVisualization
        {
            get
            {
                return m_CurrentShownVisualization;
            }

            set
            {
                m_CurrentShownVisualization = value;

                NotifyPropertyChanged("CurrentShownVisualization");
            }
        }

        public StackPanel PageCommandMenuElement { get { return PageCommandMenuPanel; } }
        public StackPanel VisualisationCommandMenuElement { get { return VisualizationCommandMenuPanel; } }
        public StackPanel LiveMarkerCommandMenuElement { get { return LiveMarkerCommandMenuPanel; } }
        public StackPanel RemarkCommandMenuElement { get { return RemarkCommandMenuPanel; } }
        public StackPanel AnalyseCommandMenuElement { get { return AnalyseCommandMenuPanel; } }
        #endregion

        /// <summary>
        /// Controls the wait event that gates the end of the wait screen. With a duration of 0 or
        /// less, the event is signalled at once. Otherwise it is reset and a thread-pool task
        /// signals it after the given milliseconds, and the method returns immediately without
        /// waiting.
        /// </summary>
        private void WaitUntilElementWaitScreenIsShownLongEnough(int minimumDisplayTimeInMS = 0)
        {
            if (minimumDisplayTimeInMS <= 0)
            {
                WaitforFinishShowingElementWaitScreen.Set();
            }
            else
            {
                // Resetting before the task starts makes anyone waiting on the event block until
                // the delay has elapsed, even if an earlier call had left it signalled.
                WaitforFinishShowingElementWaitScreen.Reset();

                WaitBeforeSignalEvent waitBeforeSignalTask = new WaitBeforeSignalEvent(WaitforFinishShowingElementWaitScreen, minimumDisplayTimeInMS);

                Task.Run(() =>
                {
                    waitBeforeSignalTask.StartWaiting();
                });
            }
        }
    }
}
