/*
 * Implements the plugin-facing side of the measurement page: statistics, reference markers,
 * visualization images, scale images, sensor descriptions and menu panels, all taken from the
 * currently loaded data record. Requests arrive with the calling plugin as sender and are answered
 * from page state: CurrentDataRecord, CurrentDeviceSetInfo, the analysis frame arrays and the
 * shared VizViewSingleton visualizers. Sensor streams are addressed by connection index, while
 * results are placed by visualization index, which is the numeric value of the stream's
 * HorizontalPosition. Most methods log exceptions and return null instead of throwing, so callers
 * must treat null as "no data". A short helper block at the end resets the cutting markers on the
 * analysis charts.
 */
namespace VisuPress.PlantaPress
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using Direct2D.Controls.Charts;
    using Helpers;
    using Helpers.Extensions;
    using Microsoft.Win32;
    using MeasuringComponents;
    using MeasuringComponents.Pressure.MatrixSensor;
    using Newtonsoft.Json;
    using Talmevio.AppConstructionKit;
    using Talmevio.AppConstructionKit.AppControls;
    using Talmevio.AppConstructionKit.AppPage;
    using VisuPress.Logging;
    using VisuPress.Extensions;
    using VisuPressPlugins;
    using FtdiCommunication.MatrixSensor.Pressure;
    using VisuPress.CoreTypes;

    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region ISupportGeneralStatisticData2Plugin

        /// <summary>
        /// Returns the statistic frames related to the given range (should be given from caller)
        /// </summary>
        /// <param name="sender">The caller reference for async callback</param>
        /// <returns>The taskresult asynchron</returns>
        public async Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues)
        {
            // The stream count comes from the record's device set, while the result arrays below
            // are sized by the visualizer count, so the two sizes are independent.
            int deviceMaxStreamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            int deviceMaxMaxTrackIndex = VizViewSingleton.VisualizationCount / deviceMaxStreamCount;

            // Each slot of the result belongs to one visualization position; a slot stays null
            // when its sensor is undefined or has no analysis frame for the requested type.
            FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, (FrameStatistic)null);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
            int streamVisIndex = 0;

            switch (statisticFrameType)
            {
                case StatisticFrameType.CURRENT:
                    // Only the CURRENT type is recomputed here, so the current-selection frame
                    // arrays are refreshed before they are read below; the maximum and average
                    // frames are read as already stored.
                    await CalculateCurrentSelectionStatistic();
                    break;
                default:
                    break;
            }

            try
            {
                for (int i = 0; i < deviceMaxStreamCount; i++)
                {
                    // Streams without sensor data are skipped entirely, which leaves their
                    // visualization slot null.
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        // posVis is indexed by stream while the visualizer and result slot are
                        // chosen by the position value, e.g. stream 0 mapped to position 1 fills
                        // sensorStatistic[1].
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);

                        uint sensorVisualizationAreaInMM2 = VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationSurfaceAreaInMM2;
                        float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)posVis[i]).SensorCellMultiplierMask;
                        int visIndex = (int)posVis[i];

                        MatrixSensorsAnalyseFrame[] analyseFrames;
                        switch (statisticFrameType)
                        {
                            case StatisticFrameType.CURRENT:
                                // The tared flag selects between the tared and raw variant of the
                                // same frame type; both arrays are indexed by stream, not by
                                // visualization position.
                                analyseFrames = useTaredValues ? m_Analyse_CurrentlySelectedFrameTared : m_Analyse_CurrentlySelectedFrameRaw;
                                break;

                            case StatisticFrameType.MAX_PRESSURE:
                                analyseFrames = useTaredValues ? m_Analyse_MaxPressureFrameTared : m_Analyse_MaxPressureFrameRaw;
                                break;

                            case StatisticFrameType.AVERAGE_PRESSURE:
                                analyseFrames = useTaredValues ? m_Analyse_AvgPressureFrameTared : m_Analyse_AvgPressureFrameRaw;
                                break;

                            default:
                                analyseFrames = null;
                                break;
                        }

                        // A missing array, a shorter array than the stream count or a null entry
                        // all mean "no frame for this stream", so the loop moves on rather than
                        // failing.
                        if (analyseFrames == null
                            || analyseFrames.Length == 0
                            || i >= analyseFrames.Length
                            || analyseFrames[i] == null)
                        {
                            continue;
                        }

                        // The statistic uses this stream's threshold parameters plus the
                        // visualizer's surface area and cell multiplier mask; streamVisIndex is 0
                        // on every call.
                        sensorStatistic[visIndex] = analyseFrames[i].GetSensorFrameStatistic(
                            streamVisIndex,
                            visIndex,
                            CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters,
                            false,
                            sensorVisualizationAreaInMM2,
                            cellMultiplierMask);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception discards the partly filled array, so callers get null rather than
                // an incomplete result.
                await Logger.LogExceptionAsync("GetStatisticFrames() failed!", ex);
                return null;
            }

            return sensorStatistic;
        }

        #endregion

        #region ISupportDataVisualization2Plugin

        /// <summary>
        /// Returns the number of connected sensors
        /// </summary>
        public int SensorCount
        {
            get
            {
                // Without a record or device set the plugin sees zero sensors instead of an
                // exception.
                if(CurrentDataRecord == null)
                {
                    return 0;
                }
                else if(CurrentDataRecord.DeviceSetInfo == null)
                {
                    return 0;
                }
                else
                {
                    return (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                }
            }
        }

        public async Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender)
        {
            try
            {
                // No record or no remark list both yield null, whereas a record with no reference
                // markers yields an empty array.
                if (CurrentDataRecord == null)
                {
                    return null;
                }
                else if (CurrentDataRecord.RemarkList == null)
                {
                    return null;
                }

                // Only remarks flagged as markers whose type is REFERENCE_MARKER are kept; other
                // remarks are ignored.
                var markerList = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.REFERENCE_MARKER);
                if (markerList != null)
                {
                    ReferenceMarkerItem[] resultList = new ReferenceMarkerItem[markerList.Count];

                    for (int i = 0; i < markerList.Count; i++)
                    {
                        // Each marker is converted to a frame index here, so the plugin receives
                        // ready frame positions it can pass back to
                        // GetStatisticFramesForReferenceMarker.
                        int frameIndex = GetFrameIndexFromMarker(markerList[i]);
                        resultList[i] = new ReferenceMarkerItem(markerList[i])
                        {
                            FrameIndex = frameIndex
                        };
                    }

                    return resultList;
                }
            }
            catch(Exception ex)
            {
                await Logger.LogExceptionAsync("GetReferenceMarker(): failed unexpected!", ex);
            }

            return null;
        }

        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            FrameStatistic resFrameStatistic = null;

            try
            {
                // A null record, a null marker or a negative frame index (a marker not resolved to
                // a frame) all return null before any sensor data is touched.
                if (CurrentDataRecord == null)
                {
                    return null;
                }
                else if (referenceMarker == null)
                {
                    return null;
                }
                else if (referenceMarker.FrameIndex < 0)
                {
                    return null;
                }
                int deviceMaxStreamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

                HorizontalPosition visPos = HorizontalPosition.Undefined;
                // LEFT and RIGHT marker types map to the matching horizontal position; any other
                // type leaves Undefined, which normally matches no stream and so yields null.
                if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.LEFT)
                {
                    visPos = HorizontalPosition.Left;
                }
                else if (referenceMarker.ReferenceMarkerType == ReferenceMarkerType.RIGHT)
                {
                    visPos = HorizontalPosition.Right;
                }

                var frameIdx = referenceMarker.FrameIndex;
                int streamIndex = -1;
                // The first stream whose horizontal position equals the marker's side is used;
                // later streams on the same side are not considered.
                for (int i = 0; i < deviceMaxStreamCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetHorizontalPosition(i) == visPos)
                    {
                        streamIndex = i;
                        break;
                    }
                }

                // When no stream matched, streamIndex stays -1 and the method returns null without
                // computing anything.
                if (streamIndex >= 0 && streamIndex < deviceMaxStreamCount && CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                {
                    uint sensorVisualizationAreaInMM2 = VizViewSingleton.GetVisualizer((int)visPos).VisualizationSurfaceAreaInMM2;
                    float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)visPos).SensorCellMultiplierMask;
                    int rearStartIndexOffset = VizViewSingleton.GetVisualizer((int)visPos).FrontCellsStartIndex;

                    // The frame index is used without a range check; an index past the recorded
                    // frames throws, is logged below and gives a null result.
                    var deviceFrame = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIndex][frameIdx]);
                    // Negative values are filtered from both the frame and the stored tara
                    // thresholds, and a fresh SensorThresholdParameters of matching length is
                    // built from them, so the stored record thresholds are not passed in directly.
                    var sensorThreshold = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIndex].TaraThresholds);
                    SensorThresholdParameters thresholdParams = new SensorThresholdParameters((uint)sensorThreshold.Length);
                    thresholdParams.SetTaraThresholds(sensorThreshold, false);

                    if (useTaredValues == true)
                    {
                        // In the tared case the frame values are reduced by the thresholds first;
                        // the statistic constructor call itself is the same in both branches, so
                        // only the input values differ.
                        deviceFrame = thresholdParams.TaraSensorValues(deviceFrame);
                        resFrameStatistic = new FrameStatistic(
                            deviceFrame,
                            thresholdParams,
                            sensorVisualizationAreaInMM2,
                            cellMultiplierMask,
                            rearStartIndexOffset);
                    }
                    else
                    {
                        resFrameStatistic = new FrameStatistic(
                            deviceFrame,
                            thresholdParams,
                            sensorVisualizationAreaInMM2,
                            cellMultiplierMask,
                            rearStartIndexOffset);
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetStatisticFramesForReferenceMarker(): failed unexpected!", ex);
            }

            return resFrameStatistic;
        }

        /// <summary>
        /// Returns all Sensorframes as pressure row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sensorValues"></param>
        /// <returns></returns>
        public async Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues,
            bool bWithMaxMarker = false)
        {
            // Forwards to the page's own image generator; the sender is not used.
            return await VisuPressApp_GetVisualizationImages(sensorValues, bWithMaxMarker);
        }

        /// <summary>
        /// Rotates a point about the centre of a width by height area using the standard rotation
        /// matrix. Example: width 100, height 100, point (100, 50), 90 degrees gives dx 50, dy 0,
        /// then xRot 0, yRot 50, so the result is (50, 100); with the screen's downward y axis this
        /// appears as a clockwise turn.
        /// </summary>
        Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            double angleRad = angleDegrees * Math.PI / 180.0;
            double centerX = width / 2.0;
            double centerY = height / 2.0;

            // Translate point to origin
            double dx = pt.X - centerX;
            double dy = pt.Y - centerY;

            // Rotate
            double cos = Math.Cos(angleRad);
            double sin = Math.Sin(angleRad);

            double xRot = dx * cos - dy * sin;
            double yRot = dx * sin + dy * cos;

            // Translate back
            return new Point(centerX + xRot, centerY + yRot);
        }

        /// <summary>
        /// Maps a fixed set of angles by exact comparison: -90 and 270 become 0, 0 and 360 become
        /// -90, 90 becomes 180, 180 becomes -270. Any other value, including near misses such as
        /// 89.9, is returned unchanged.
        /// </summary>
        double MapRotationAngle(double rotationAngle)
        {
            if(rotationAngle == -90.0)
            {
                return 0;
            }
            else if(rotationAngle == 0.0 || rotationAngle == 360.0)
            {
                return -90.0;
            }
            else if(rotationAngle == 90.0)
            {
                return 180.0;
            }
            else if (rotationAngle == 180.0)
            {
                return -270.0;
            }
            else if (rotationAngle == 270.0)
            {
                return 0.0;
            }

            return rotationAngle;
        }

        /// <summary>
        /// Returns all Sensorframes as pressure row with a marker on each visualization instance
        /// where the marker should be shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sensorValues"></param>
        /// <returns></returns>
        public async Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, 
            float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers)
        {
            // Delegates to the overload without sender, which draws the reference markers onto the
            // sensor images.
            return await GetVisualizationImagesWithReferenceMarker(sensorValues, referenceMarkers);
        }

        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            // Delegates to the overload without sender; the tared flag is passed through
            // unchanged.
            return await GetVisualizationImagesWithMasspointHistory(sensorValues, useTaredValues);
        }

        /// <summary>
        /// Returns the center of pressure image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sensorValues"></param>
        /// <returns></returns>
        public async Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            // Delegates to the overload without sender, producing a single centre-of-pressure
            // image rather than one per visualization.
            return await GetVisualizationCopImage(sensorValues, useTaredValues);
        }

        /// <summary>
        /// Returns the scale image
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public async Task<BitmapSource> GetVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height,
            uint labelCount = 4)
        {
            BitmapSource retScaleImage = null;
            try
            {
                // The scale image is built from the page's current minimum and maximum scale
                // fields, so it reflects whatever scale the page shows at call time.
                retScaleImage = GenerateHeatmapScaleImage(width, height, m_MinNmScale, m_MaxNmScale, labelCount);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationScaleImage() failed!", ex);
                return null;
            }

            return retScaleImage;
        }

        #endregion

        #region Image Generation For Scale Images

        /// <summary>
        /// Generates a heatmap scale image 
        /// </summary>
        /// <param name="width">Desired image width in pixel</param>
        /// <param name="height">Desired image height in pixel</param>
        /// <param name="minScaleValue">Minimal scale value in N</param>
        /// <param name="maxScalevalue">Maximum scale value in N</param>
        /// <param name="labelCount">Number of labels defining the label steps between min and max scale value</param>
        public BitmapSource GenerateHeatmapScaleImage(uint width, uint height, 
            double minScaleValue, double maxScalevalue, uint labelCount = 4)
        {
            // The gradient comes from the shared visualizer, so without it no image can be built.
            if (VizViewSingleton == null)
            {
                return null;
            }

            // Width and height are unsigned, so these checks only reject zero.
            if (width <= 0)
            {
                return null;
            }
            if (height <= 0)
            {
                return null;
            }

            // The image is split into thirds: labels in the top third, the gradient bar in the
            // middle third, and the bottom third left blank. The bar is inset by 50 pixels on each
            // side; e.g. width 500 gives a 400 pixel bar.
            double leftMargin = 50;
            // height / 3 is unsigned integer division, e.g. height 100 gives 33, so the thirds may
            // not sum exactly to the height.
            double gradientHeight = height / 3;
            double gradientWidth = width - 2 * leftMargin;
            double scaleLabelHeight = height / 3;

            // The ratio is the passed maximum as a percentage of MAXSCALE, e.g. a maximum at half
            // of MAXSCALE gives 50; the visualizer uses it as the red share of the gradient before
            // the buffer is generated.
            double ratio = maxScalevalue * 100 / MAXSCALE;
            VizViewSingleton.SetNewRedGradientShare(ratio);

            // The gradient buffer must be generated after SetNewRedGradientShare, otherwise it
            // would use the previous red share.
            byte[] heatmapImageBuffer = VizViewSingleton.GenerateHeatMapImageBuffer((uint)gradientWidth, (uint)gradientHeight);

            // Used as the font size of every label: 40 percent of the label band is taken off,
            // e.g. a 33 pixel band gives 33 - 13 = 20.
            double textPosY = scaleLabelHeight - (int)(0.4 * scaleLabelHeight);

            Typeface fontFamily = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

            BitmapSource headmapImage = Helpers.ImageUtil.BytesToImage(heatmapImageBuffer, (int)gradientWidth, (int)gradientHeight,
                Helpers.ImageUtil.DefaultPixelformat, Helpers.ImageUtil.DefaultDPI,
                Helpers.ImageUtil.DefaultDPI, 0, null);

            // If the raw buffer cannot be turned into an image, no scale is drawn and null is
            // returned.
            if (headmapImage != null)
            {
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    // A white background fills the whole target first so the transparent margins
                    // around the bar do not show through.
                    drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(0, 0, width, height));

                    double radius = gradientHeight / 2;
                    // The corner radius is half the bar height, so the short ends of the bar are
                    // fully rounded.
                    drawingContext.DrawRoundedRectangle(new ImageBrush(headmapImage), new Pen(new SolidColorBrush(Colors.Gray), 2), new Rect(leftMargin, gradientHeight, gradientWidth, gradientHeight), radius, radius);

                    // Labels are spaced evenly across the bar with labelCount + 1 gaps; e.g. a 400
                    // pixel bar and four labels give an 80 pixel step.
                    double labelDistance = gradientWidth / (labelCount + 1);

                    double labelPosY = 0.15 * scaleLabelHeight;

                    // The label step is the MINSCALE to MAXSCALE range split into labelCount + 1
                    // parts; e.g. a range of 100 with four labels gives steps of 20, so the inner
                    // labels read 20, 40, 60, 80.
                    double scaleOffset = (MAXSCALE - MINSCALE) / (labelCount + 1);

                    var brush = new SolidColorBrush(Colors.Gray);

                    // Labels are drawn from the MINSCALE and MAXSCALE constants, not from the
                    // minScaleValue and maxScalevalue arguments, which only influence the gradient
                    // through the ratio above.
                    FormattedText formattedText = new FormattedText(
                        String.Format("{0:0.0}", MINSCALE),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        fontFamily,
                        textPosY,
                        brush,
                        VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                    drawingContext.DrawText(formattedText, new Point(leftMargin, labelPosY));

                    // Draws the labelCount inner labels; the end labels are drawn separately
                    // before and after the loop.
                    for (int i = 1; i < labelCount + 1; i++)
                    {
                        double posX = leftMargin + i * labelDistance;

                        formattedText = new FormattedText(
                            String.Format("{0:0.0}", i * scaleOffset),
                            CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            fontFamily,
                            textPosY,
                            brush,
                            VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                        drawingContext.DrawText(formattedText, new Point(posX, labelPosY));
                    }

                    formattedText = new FormattedText(
                        String.Format("{0:0.0}", MAXSCALE),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        fontFamily,
                        textPosY,
                        brush,
                        VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);
                    // The last label is right-aligned to the bar's end by subtracting its measured
                    // width, so it does not run past the right margin.
                    drawingContext.DrawText(formattedText, new Point(width - leftMargin - formattedText.Width, labelPosY));
                }

                // Renders the visual into a bitmap of the full requested size with the shared DPI
                // and pixel format used for the gradient.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)width, (int)height, Helpers.ImageUtil.DefaultDPI, Helpers.ImageUtil.DefaultDPI, Helpers.ImageUtil.DefaultPixelformat);

                rtb.Render(drawingVisual);
                return rtb;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Returns all Sensorborders of visualization
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public async Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender)
        {
            if (CurrentDataRecord == null)
            {
                return null;
            }

            if (VizViewSingleton == null)
            {
                return null;
            }

            // One slot per visualization position; positions without a defined sensor stay null.
            BitmapSource[] resultImg = ArrayHelper.CreateAndInitArray(
                VizViewSingleton.VisualizationCount, (BitmapSource)null);

            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        // Each visualizer draws its own border using its configured color and
                        // effect, without zone drawing.
                        resultImg[(int)posVis[i]] = VizViewSingleton.GetVisualizer((int)posVis[i])
                            .ReturnBorderBitmapSource(
                                VizViewSingleton.GetVisualizer((int)posVis[i]).BorderColor,
                                VizViewSingleton.GetVisualizer((int)posVis[i]).BorderImageEffect,
                                ZoneDraw.None);

                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            // The border is rotated by the visualizer's own rotation angle so it
                            // lines up with the rotated pressure images; TransformedBitmap only
                            // accepts right-angle rotations, and any other angle throws into the
                            // catch below and yields null.
                            RotateTransform rt = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle);
                            resultImg[(int)posVis[i]] = new TransformedBitmap(resultImg[(int)posVis[i]], rt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure for any sensor discards all border images, returning null rather than
                // a partial array.
                await Logger.LogExceptionAsync("GetVisualizationBorderImage() failed!", ex);

                return null;
            }

            return resultImg;
        }

        public int VisualizationCount
        {
            get
            {
                // Returns zero when the shared visualizer is missing, so plugins can size their
                // arrays safely.
                if (VizViewSingleton == null)
                {
                    return 0;
                }
                else
                {
                    return VizViewSingleton.VisualizationCount;
                }
            }
        }

        public string[] PressureUnitsText
        {
            get
            {
                return PressureUnitTextDevice;
            }
        }

        public string[] SerialNumberText
        {
            get
            {
                // Entries are placed by visualization position and default to "unknown" for
                // positions without a defined sensor.
                string[] arrSerialNumber = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, "unknown");

                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
                for (int i = 0; i < streamCount; i++)
                {
                    if(CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null)
                    {
                        if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            posVis[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                            arrSerialNumber[(int)posVis[i]] = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorSerialNumber;
                        }
                    }
                }

                return arrSerialNumber;
            }
        }

        public string[] SensorTypeText
        {
            get
            {
                string[] arrSensorType = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, "unknown");

                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null)
                    {
                        if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            posVis[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                            try
                            {
                                // The stored type id is cast to the sensor type enum and turned
                                // into text; if that fails the entry keeps "unknown".
                                arrSensorType[(int)posVis[i]] = EnumExt.Stringified((VisuPressSensorType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorTypeId);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                return arrSensorType;
            }
        }

        public string[] SensorSizeText
        {
            get
            {
                string[] arrSensorSize = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, "unknown");

                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDataRecord != null && CurrentDataRecord.DeviceSetInfo != null)
                    {
                        if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
                        {
                            posVis[i] = CurrentDataRecord.DeviceSetInfo.GetHorizontalPosition(i);
                            try
                            {
                                // Same pattern as the sensor type, but reading the variant id as
                                // the sensor size; failures are swallowed and leave "unknown".
                                arrSensorSize[(int)posVis[i]] = EnumExt.Stringified((PlantaPressVariants)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorVariantId);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                return arrSensorSize;
            }
        }

        public Color[] DataVisualizationColor
        {
            get
            {
                // Index 0 is the left data color and index 1 the right; FindResource throws if
                // either brush key is missing from the resources.
                return new[] { 
                    ((SolidColorBrush)FindResource("GaitProfileChart.LeftDataColor")).Color,
                    ((SolidColorBrush)FindResource("GaitProfileChart.RightDataColor")).Color
                };
            }
        }

        public float ScaleMinimum
        {
            get
            {
                return m_MinNmScale;
            }
        }

        public float ScaleMaximum
        {
            get
            {
                return m_MaxNmScale;
            }
        }

        public bool IsTaraSelected
        {
            get
            {
                return ShowTara;
            }
        }

        public bool IsScpSelected
        {
            get
            {
                return ShowMasspointsOnVisualizer;
            }
        }

        public bool IsCopSelected
        {
            get
            {
                return ShowLiveCop;
            }
        }


        /// <summary>
        /// Explicit interface implementation, so the current frame index is visible to plugins only
        /// through the interface.
        /// </summary>
        int ISupportDataVisualization2Plugin.CurrentFrameIndex => CurrentFrame;

        public StatisticFrameType CurrentShownVisualization
        {
            set
            {
                // The change notification lets bound UI and listeners react when a plugin switches
                // the shown statistic type.
                this.m_CurrentShownVisualization = value;
                NotifyPropertyChanged("CurrentShownVisualization");
            }
            get
            {
                return this.m_CurrentShownVisualization;
            }
        }

        public StackPanel PageCommandMenuElement
        {
            get
            {
                // Exposes the page's own menu panels so plugins can insert their commands into
                // them.
                return this.PageCommandMenuPanel;
            }
        }

        public StackPanel VisualisationCommandMenuElement
        {
            get
            {
                return this.VisualizationCommandMenuPanel;
            }
        }

        public StackPanel LiveMarkerCommandMenuElement
        {
            get
            {
                return this.LiveMarkerCommandMenuPanel;
            }
        }

        public StackPanel RemarkCommandMenuElement
        {
            get
            {
                return this.RemarkCommandMenuPanel;
            }
        }

        public StackPanel AnalyseCommandMenuElement
        {
            get
            {
                return this.AnalyseCommandMenuPanel;
            }
        }

        #region Helper Functions(General Marker and Marker Areas)

        /// <summary>
        /// Clears marker dictionaries within the chart columns
        /// </summary>
        private void ClearCuttingMarkerDictionary()
        {
            // Both the main chart and the preview chart keep their own marker dictionary, so both
            // must be cleared to keep them consistent.
            m_dictCuttingChartMarkers.Clear();
            m_dictCuttingPreviewChartMarkers.Clear();
        }

        /// <summary>
        /// Clears marker area dictionaries within the chart columns
        /// </summary>
        private void ClearCuttingMarkerAreasDictionary()
        {
            m_dictCuttingChartMarkerAreas.Clear();
            m_dictCuttingPreviewChartMarkerAreas.Clear();
        }

        /// <summary>
        /// Resets the cutting marker and areas on the charts within analysis tab
        /// </summary>
        private void ResetCutting()
        {
            // Order matters: the dictionaries are emptied and the frames reset before the charts
            // are redrawn, so the redraw shows no cutting markers.
            ClearCuttingMarkerDictionary();
            ClearCuttingMarkerAreasDictionary();

            // -1 marks both ends of the cutting range as unset.
            CuttingStartFrame = -1;
            CuttingEndFrame = -1;

            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();

            // Notified last so the cutting panel's visibility is evaluated against the cleared
            // range.
            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
        }

        #endregion
    }
}
