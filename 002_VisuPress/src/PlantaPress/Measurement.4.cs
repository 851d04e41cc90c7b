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
    using Microsoft.Win32;
    using MeasuringComponents;
    using MeasuringComponents.Pressure.MatrixSensor;
    using MeasuringComponents.Pressure.MatrixSensor.Visualization;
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
            // SensorConnectionCount is the number of data streams; the loop below walks streams,
            // but results are stored by visualization position.
            int deviceMaxStreamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
            int deviceMaxMaxTrackIndex = (int)(VizViewSingleton.VisualizationCount / deviceMaxStreamCount);

            // The result is indexed by HorizontalPosition cast to int, not by stream index. Slots
            // with no defined sensor, or with no analysis frame, stay null.
            FrameStatistic[] sensorStatistic = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, (FrameStatistic)null);
            HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);
            int streamVisIndex = 0;

            // Only the CURRENT frames depend on the selected frame, so they are recalculated
            // before being read. The max and average frames are read as they are.
            switch (statisticFrameType)
            {
                case StatisticFrameType.CURRENT:
                    await CalculateCurrentSelectionStatistic();
                    break;
                default:
                    break;
            }

            try
            {
                for (int i = 0; i < deviceMaxStreamCount; i++)
                {
                    // Streams without sensor data are skipped, so their visualization slot stays
                    // null.
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);

                        // Surface area and cell mask come from the visualizer at this stream's
                        // position. They must match the same position used for the result slot.
                        uint sensorVisualizationAreaInMM2 = VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationSurfaceAreaInMM2;
                        float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)posVis[i]).SensorCellMultiplierMask;
                        int visIndex = (int)posVis[i];

                        MatrixSensorsAnalyseFrame[] analyseFrames;
                        switch (statisticFrameType)
                        {
                            case StatisticFrameType.CURRENT:
                                // The tared and raw analysis arrays are indexed by stream index i,
                                // like the device set.
                                analyseFrames = useTaredValues ? m_Analyse_CurrentlySelectedFrameTared : m_Analyse_CurrentlySelectedFrameRaw;
                                break;

                            case StatisticFrameType.MAX_PRESSURE:
                                analyseFrames = useTaredValues ? m_Analyse_MaxPressureFrameTared : m_Analyse_MaxPressureFrameRaw;
                                break;

                            case StatisticFrameType.AVERAGE_PRESSURE:
                                analyseFrames = useTaredValues ? m_Analyse_AvgPressureFrameTared : m_Analyse_AvgPressureFrameRaw;
                                break;

                            // An unknown frame type gives null here, so the guard below skips
                            // every stream and the method returns an array of nulls.
                            default:
                                analyseFrames = null;
                                break;
                        }

                        // This guard covers analysis arrays that are missing, empty or shorter
                        // than the stream count. Such a stream is skipped and does not fail the
                        // whole call.
                        if (analyseFrames == null
                            || analyseFrames.Length == 0
                            || i >= analyseFrames.Length
                            || analyseFrames[i] == null)
                        {
                            continue;
                        }

                        // Thresholds are taken by stream index i, while visIndex only decides
                        // where the statistic lands.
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
                // Any failure returns null rather than a partly filled array, so callers must
                // handle null as well as null slots.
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
            // Returns 0 instead of throwing when no record or device set is loaded.
            get
            {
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

        /// <summary>
        /// Returns null when no record or remark list exists, or when resolving fails. Returns an
        /// empty array when the record has no reference markers.
        /// </summary>
        public async Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender)
        {
            try
            {
                if (CurrentDataRecord == null)
                {
                    return null;
                }
                else if (CurrentDataRecord.RemarkList == null)
                {
                    return null;
                }

                // Only remarks that are markers and of type REFERENCE_MARKER are kept; other
                // marker types are ignored.
                var markerList = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.REFERENCE_MARKER);
                if (markerList != null)
                {
                    ReferenceMarkerItem[] resultList = new ReferenceMarkerItem[markerList.Count];

                    for (int i = 0; i < markerList.Count; i++)
                    {
                        // The frame index is resolved per marker here, so
                        // ReferenceMarkerItem.FrameIndex reflects the current record.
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

        /// <summary>
        /// Returns null when there is no record or marker, when the frame index is negative, when
        /// no stream sits at the marker's side, or on failure.
        /// </summary>
        public async Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues)
        {
            FrameStatistic resFrameStatistic = null;

            try
            {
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

                // LEFT maps to Left and RIGHT maps to Right. Any other marker type stays Undefined
                // and only matches a stream reporting Undefined.
                HorizontalPosition visPos = HorizontalPosition.Undefined;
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
                // The first stream at the wanted position wins; later streams at the same position
                // are ignored.
                for (int i = 0; i < deviceMaxStreamCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetHorizontalPosition(i) == visPos)
                    {
                        streamIndex = i;
                        break;
                    }
                }

                if (streamIndex >= 0 && streamIndex < deviceMaxStreamCount && CurrentDeviceSetInfo.IsSensorDataDefined(streamIndex))
                {
                    uint sensorVisualizationAreaInMM2 = VizViewSingleton.GetVisualizer((int)visPos).VisualizationSurfaceAreaInMM2;
                    float[] cellMultiplierMask = VizViewSingleton.GetVisualizer((int)visPos).SensorCellMultiplierMask;
                    int rearStartIndexOffset = VizViewSingleton.GetVisualizer((int)visPos).FrontCellsStartIndex;

                    // Negative raw values are filtered out before any statistic is built. The
                    // thresholds are filtered the same way, so both arrays are treated alike.
                    var deviceFrame = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[streamIndex][frameIdx]);
                    var sensorThreshold = ArrayHelper.FilterNegativeValues(CurrentDataRecord.SensorThresholdParameters[streamIndex].TaraThresholds);
                    // A fresh parameter set is sized to the filtered thresholds. This keeps the
                    // record's own thresholds untouched.
                    SensorThresholdParameters thresholdParams = new SensorThresholdParameters((uint)sensorThreshold.Length);
                    thresholdParams.SetTaraThresholds(sensorThreshold, false);

                    if (useTaredValues == true)
                    {
                        // Taring is applied to the frame itself before the statistic is built.
                        // This is the only place where the two branches differ.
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
            // The result is indexed by visualization position. A position without a defined sensor
            // keeps a null image.
            BitmapSource[] resultImg = ArrayHelper.CreateAndInitArray(
                VizViewSingleton.VisualizationCount, (BitmapSource)null);

            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);

                uint[][] vizImages = new uint[streamCount][];
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        var sensorParms = CurrentDataRecord.SensorThresholdParameters;
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        // A stream whose position is Undefined gets no image, because casting
                        // Undefined to an index would not address a real visualizer slot.
                        if (posVis[i] == HorizontalPosition.Undefined)
                        {
                            continue;
                        }

                        // Only the current frame of each stream is rendered. sensorValues is read
                        // only for the max marker check below.
                        var snsVal = ConvertSensorValuesToVisualization(
                            m_arrClientsFrameSensorValueLine[i][CurrentFrame],
                            sensorParms[i].TaraThresholds,
                            sensorParms[i].WorkingThresholds,
                            sensorParms[i].TaraMultiplierThresholds,
                            sensorParms[i].WorkingMultiplierThresholds,
                            ShowTara);

                        vizImages[i] = VizViewSingleton.GetVisualizer((int)posVis[i]).GetImageBuffer(snsVal);

                        // The stride is one image row in bytes: VisualizationWidthInPixel times
                        // BytePerPixel.
                        resultImg[(int)posVis[i]] = BitmapSource.Create(
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel,
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelformat,
                        null,
                        vizImages[i],
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel *
                        MeasuringComponents.Pressure.Visualization.ImageUtil.BytePerPixel);

                        // Shared transform group to hold X and Y transformations along with CenterX/CenterY for rotation
                        var transformGroup = new TransformGroup();

                        // The scale is added before the rotation, so the bitmap is scaled in
                        // sensor orientation and then turned.
                        var scaleTransform = new ScaleTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.X, VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.Y);

                        var rotateTransform = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle);
                        transformGroup.Children.Add(scaleTransform);
                        transformGroup.Children.Add(rotateTransform);

                        // The returned image is the scaled and rotated bitmap. The marker drawing
                        // below does not replace this slot.
                        resultImg[(int)posVis[i]] = new TransformedBitmap(resultImg[(int)posVis[i]], transformGroup);


                        /**
                         * Draw here the marker
                         **/
                        if (bWithMaxMarker == true)
                        {
                            // Marker offsets and sizes here are in millionths of the sensor width.
                            // The divisions by 1000000 below rely on that unit.
                            var markerRelativeOffset = new System.Windows.Point(50000, 150);
                            var markerRelativeSize = 500;
                            var markerColor = Colors.Red;

                            var borderSize = MeasuringComponents.Pressure.Visualization.Constants.BORDER_WITH_PX;
                            
                            // When the stream's current value equals the maximum of the scale, the
                            // marker switches to yellow at a different offset.
                            if (sensorValues[i][CurrentFrame] == m_MaxNmScale)
                            {
                                markerRelativeOffset = new System.Windows.Point(20000, 20000);
                                markerRelativeSize = 500;
                                markerColor = Colors.Yellow;
                            }

                            var frontSensorWidthInPx = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.Width;

                            var frontSensorOffsetX = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.X;
                            var frontSensorOffsetY = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.Y;
                            var reardSensorWidthInPx = VizViewSingleton.GetVisualizer((int)posVis[i]).RearSurfaceArea_visualizationPosition.Width;

                            // For example, with front and rear widths of 100 px each, an X offset
                            // of 50000 and a border of 5 px: 5 + 200 * 50000 / 1000000 = 15 px.
                            var markerPosXInPx = borderSize + ((frontSensorWidthInPx + reardSensorWidthInPx) * markerRelativeOffset.X / 1000000);

                            // Y is measured from the front surface's top and scaled by the front
                            // width only. For example, a front width of 100 px and a Y of 150 give
                            // an offset of 0.015 px.
                            var markerPosYInPx = frontSensorOffsetY + (frontSensorWidthInPx * markerRelativeOffset.Y / 1000000);
                            var markerWidthInPx = frontSensorWidthInPx * markerRelativeSize / 1000000;

                            System.Windows.Point markerRotatedMidPos = new System.Windows.Point(
                                markerPosXInPx + (markerWidthInPx / 2),
                                markerPosYInPx + (markerWidthInPx / 2));

                            // The right sensor is shown turned 180 degrees, so its marker point is
                            // rotated about the image centre and an extra 180 degree turn is added
                            // to the shared group.
                            if(posVis[i] == HorizontalPosition.Right)
                            {
                                var newRotateTransform = new RotateTransform();
                                newRotateTransform.CenterX = VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel / 2;
                                newRotateTransform.CenterY = VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel / 2;
                                markerRotatedMidPos = RotateAroundCenter(markerRotatedMidPos, newRotateTransform.CenterX, newRotateTransform.CenterY, VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle);
                                newRotateTransform.Angle = 180;
                                transformGroup.Children.Add(newRotateTransform);
                            }


                            using (DrawingContext drawingContext = (new DrawingVisual()).RenderOpen())
                            {
                                drawingContext.DrawImage(resultImg[(int)posVis[i]],
                                    new Rect(
                                        0, 0,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Width,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Height));

                                // The drawing is rotated by the mapped angle about the centre of
                                // the default pixel area, not by the visualizer angle itself.
                                drawingContext.PushTransform(new RotateTransform(MapRotationAngle(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle), MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Width / 2, MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Height / 2));

                                var dropShadowEffect = new DropShadowEffect();
                                dropShadowEffect.Color = Colors.Black;
                                dropShadowEffect.Opacity = 1;

                                var newRect = new Rect(
                                        (int)markerRotatedMidPos.X,
                                        (int)markerRotatedMidPos.Y,
                                        markerWidthInPx,
                                        markerWidthInPx);

                                var markerBrush = new SolidColorBrush(markerColor);
                                markerBrush.Opacity = 0.7;
                                Pen markerPen = new Pen(markerBrush, 3);

                                // The ellipse is centred on the image, and both radii are half the
                                // summed front and rear widths.
                                drawingContext.DrawEllipse(markerBrush, null,
                                    new System.Windows.Point(
                                        resultImg[(int)posVis[i]].Width / 2,
                                        resultImg[(int)posVis[i]].Height / 2),
                                        frontSensorWidthInPx / 2 + (reardSensorWidthInPx / 2),
                                        frontSensorWidthInPx / 2 + (reardSensorWidthInPx / 2)
                                        );
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }

            return resultImg;
        }

        /// <summary>
        /// This rotates pt about the centre of a width by height area. Width and height are halved
        /// here, so callers pass full sizes. With screen coordinates (y down), a positive angle
        /// turns clockwise.
        /// </summary>
        Point RotateAroundCenter(Point pt, double width, double height, double angleDegrees)
        {
            // Example: in a 20 by 20 area the centre is (10,10). Rotating (10,0) by 90 degrees
            // gives dx 0, dy -10, then xRot 10, yRot 0, so the result is (20,10).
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
        /// This maps the visualizer angle to the angle used when drawing overlays. Only the exact
        /// values -90, 0, 90, 180, 270 and 360 are remapped; any other angle is returned unchanged.
        /// </summary>
        double MapRotationAngle(double rotationAngle)
        {
            // Both -90 and 270 map to 0, and both 0 and 360 map to -90.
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
            // Same layout as GetVisualizationImages, but the marker position comes from each
            // reference marker's projected centre of pressure.
            BitmapSource[] resultImg = ArrayHelper.CreateAndInitArray(
                VizViewSingleton.VisualizationCount, (BitmapSource)null);

            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);

                uint[][] vizImages = new uint[streamCount][];
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        var sensorParms = CurrentDataRecord.SensorThresholdParameters;
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        if (posVis[i] == HorizontalPosition.Undefined)
                        {
                            continue;
                        }

                        var snsVal = ConvertSensorValuesToVisualization(
                            m_arrClientsFrameSensorValueLine[i][CurrentFrame],
                            sensorParms[i].TaraThresholds,
                            sensorParms[i].WorkingThresholds,
                            sensorParms[i].TaraMultiplierThresholds,
                            sensorParms[i].WorkingMultiplierThresholds,
                            ShowTara);

                        vizImages[i] = VizViewSingleton.GetVisualizer((int)posVis[i]).GetImageBuffer(snsVal);

                        resultImg[(int)posVis[i]] = BitmapSource.Create(
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel,
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelformat,
                        null,
                        vizImages[i],
                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel *
                        MeasuringComponents.Pressure.Visualization.ImageUtil.BytePerPixel);

                        // A marker is matched by casting the position to ReferenceMarkerType,
                        // which relies on both enums sharing numeric values. A null marker array
                        // throws and is caught, so the method returns null.
                        var markerIdx = Array.FindIndex(referenceMarkers, item => item.ReferenceMarkerType == (ReferenceMarkerType)posVis[i]);

                        /**
                         * COP - Center of Pressure
                         * Map sensor input of 1000x1000 resolution to visualizer resolution
                         */
                        if (markerIdx >= 0)
                        {
                            // ProjectedCOP is in units of 1/1000 of the sensor, matching the 1000
                            // by 1000 input grid. Hence the divisions by 1000 below.
                            var markerRelativeOffset = referenceMarkers[markerIdx].ProjectedCOP;

                            var borderSize = MeasuringComponents.Pressure.Visualization.Constants.BORDER_WITH_PX;

                            var frontSensorWidthInPx = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.Width;

                            var frontSensorOffsetX = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.X;
                            var frontSensorOffsetY = VizViewSingleton.GetVisualizer((int)posVis[i]).FrontSurfaceArea_visualizationPosition.Y;
                            var reardSensorWidthInPx = VizViewSingleton.GetVisualizer((int)posVis[i]).RearSurfaceArea_visualizationPosition.Width;

                            // For example, with front width 120 px, rear width 80 px, COP X 500
                            // and a border of 5 px: 5 + 200 * 500 / 1000 = 105 px.
                            var markerPosXInPx = borderSize + ((frontSensorWidthInPx + reardSensorWidthInPx) * markerRelativeOffset.X / 1000);

                            var markerPosYInPx = frontSensorOffsetY + (frontSensorWidthInPx * markerRelativeOffset.Y / 1000);
                            // The marker diameter is 1 % of the front sensor width, for example
                            // 1.2 px for a 120 px front.
                            var markerWidthInPx = frontSensorWidthInPx * 0.01;

                            System.Windows.Point markerRotatedMidPos = new System.Windows.Point(
                                markerPosXInPx + (markerWidthInPx / 2),
                                markerPosYInPx + (markerWidthInPx / 2));

                            if (posVis[i] == HorizontalPosition.Right)
                            {
                                // Full visualization width and height are passed here because
                                // RotateAroundCenter halves them itself.
                                markerRotatedMidPos = RotateAroundCenter(markerRotatedMidPos, VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel, VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel, 180);
                            }

                            using (DrawingContext drawingContext = (new DrawingVisual()).RenderOpen())
                            {
                                drawingContext.DrawImage(resultImg[(int)posVis[i]],
                                    new Rect(
                                        0, 0,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Width,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Height));

                                drawingContext.PushTransform(new RotateTransform(MapRotationAngle(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle), MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Width / 2, MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelSizePerInch.Height / 2));

                                var dropShadowEffect = new DropShadowEffect();
                                dropShadowEffect.Color = Colors.Black;
                                dropShadowEffect.Opacity = 1;

                                var newRect = new Rect(
                                        (int)markerRotatedMidPos.X,
                                        (int)markerRotatedMidPos.Y,
                                        markerWidthInPx,
                                        markerWidthInPx);
                                var markerBrush = new SolidColorBrush(Colors.Yellow);
                                markerBrush.Opacity = 0.7;
                                Pen markerPen = new Pen(markerBrush, 3);

                                drawingContext.DrawEllipse(markerBrush, null,
                                    new System.Windows.Point(
                                        resultImg[(int)posVis[i]].Width / 2,
                                        resultImg[(int)posVis[i]].Height / 2),
                                        frontSensorWidthInPx / 2 + (reardSensorWidthInPx / 2),
                                        frontSensorWidthInPx / 2 + (reardSensorWidthInPx / 2)
                                        );
                            }
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }

            return resultImg;
        }

        /// <summary>
        /// This overlays the current frame and the historyCount frames before it, read directly
        /// from the record file, for each positioned stream.
        /// </summary>
        public async Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            BitmapSource[] resultImg = ArrayHelper.CreateAndInitArray(
                VizViewSingleton.VisualizationCount, (BitmapSource)null);

            // With historyCount 2, frames CurrentFrame-2, CurrentFrame-1 and CurrentFrame are
            // visited in that order.
            var historyCount = 2;

            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);

                uint[][] vizImages = new uint[streamCount][];
                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        
                        var sensorParms = CurrentDataRecord.SensorThresholdParameters;
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        if (posVis[i] == HorizontalPosition.Undefined)
                        {
                            continue;
                        }

                        // Each frame in the file takes VisualizationBytes bytes per stream, with
                        // one byte per sensor cell. The cell loop below depends on that layout.
                        var bytesPerFrame = VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationBytes;

                        byte[] buffer = new byte[bytesPerFrame];

                        // Disposing the BinaryReader also closes CurrentFileStream, because that
                        // is the default BinaryReader behaviour.
                        using (BinaryReader br = new BinaryReader(CurrentDataRecord.CurrentFileStream))
                        {
                            // The buffers are sized from the in-memory threshold arrays. The file
                            // must hold the same cell count for the casts below to line up.
                            var multiplierByteArr = new byte[sensorParms[i].TaraMultiplierThresholds.Length * sizeof(float)];
                            var threshholdByteArr = new byte[sensorParms[i].TaraThresholds.Length * sizeof(UInt16)];

                            MemoryStream ms;

                            float[] multiplierThresholds;
                            UInt16[] thresholds;

                            var deserTaraThresholds = sensorParms[i].TaraThresholds;
                            var deserTaraMultiplierThresholds = sensorParms[i].TaraMultiplierThresholds;

                            br.BaseStream.Seek(
                                CurrentDataRecord.GetDataStreamSensorTaraThresholdMultiplier(i),
                                SeekOrigin.Begin);

                            ms = new MemoryStream(multiplierByteArr);
                            ms.Write(br.ReadBytes(multiplierByteArr.Length), 0, multiplierByteArr.Length);
                            // The bytes are reinterpreted as floats in machine byte order, so the
                            // file is expected to store them in the same order.
                            multiplierThresholds = MemoryMarshal.Cast<byte, float>(ms.ToArray()).ToArray();
                            ms.Flush();

                            br.BaseStream.Seek(
                                CurrentDataRecord.GetDataStreamSensorTaraThreshhold(i),
                                SeekOrigin.Begin);

                            ms = new MemoryStream(threshholdByteArr);
                            ms.Write(br.ReadBytes(threshholdByteArr.Length), 0, threshholdByteArr.Length);
                            thresholds = MemoryMarshal.Cast<byte, UInt16>(ms.ToArray()).ToArray();
                            ms.Flush();

                            // The file offset of a frame is the stream's data start, plus
                            // ENTITLEMENT_SAMPLE_INDICATOR, plus frame index times bytesPerFrame.
                            var pos = (int)(CurrentFrame - historyCount) * bytesPerFrame;
                            br.BaseStream.Seek(
                                CurrentDataRecord.GetDataStreamInfo(i).Item1 + new FileStructureSizes().ENTITLEMENT_SAMPLE_INDICATOR + (pos),
                                SeekOrigin.Begin);

                            for (int j = 0; j < historyCount + 1; j++)
                            {
                                // When the loop index exceeds CurrentFrame, an empty, all-zero
                                // buffer is used instead of a read.
                                if (CurrentFrame >= j)
                                {
                                    // Example: with bytesPerFrame 1024 and CurrentFrame 5, j = 0
                                    // reads frame 3 at offset 3072 past the stream header.
                                    pos = (int)(CurrentFrame - historyCount + j) * bytesPerFrame;
                                    br.BaseStream.Seek(
                                        CurrentDataRecord.GetDataStreamInfo(i).Item1 + new FileStructureSizes().ENTITLEMENT_SAMPLE_INDICATOR + (pos),
                                        SeekOrigin.Begin);

                                    ms = new MemoryStream((int)bytesPerFrame);
                                    ms.Write(br.ReadBytes((int)bytesPerFrame), 0, (int)bytesPerFrame);
                                    buffer = MemoryMarshal.Cast<byte, byte>(ms.ToArray()).ToArray();
                                    ms.Flush();

                                    int frameIdx = 0;
                                    uint[] framePressure = new uint[sensorParms[i].WorkingThresholds.Length];
                                    for (int rows = 0; rows < sensorParms[i].WorkingThresholds.Length; rows++)
                                    {
                                        if(useTaredValues == true)
                                        {
                                            // A tared cell is the raw value minus its tara
                                            // threshold, clamped at 0, times the tara multiplier.
                                            // For example, raw 40, tara 10 and multiplier 1.5 give
                                            // 45.
                                            framePressure[rows] = (uint)Math.Round(
                                                Math.Max(buffer[frameIdx] - deserTaraThresholds[rows], 0) *
                                                deserTaraMultiplierThresholds[rows]);
                                        }
                                        else
                                        {
                                            // Untared cells use the raw byte times the working
                                            // multiplier; the clamp has no effect on a byte.
                                            framePressure[rows] = (uint)Math.Round(
                                                Math.Max((int)buffer[frameIdx], 0) *
                                                sensorParms[i].WorkingMultiplierThresholds[rows]);
                                        }

                                        frameIdx += 1;
                                    }

                                    var snsVal = ConvertSensorValuesToVisualization(
                                       framePressure,
                                       sensorParms[i].TaraThresholds,
                                       sensorParms[i].WorkingThresholds,
                                       sensorParms[i].TaraMultiplierThresholds,
                                       sensorParms[i].WorkingMultiplierThresholds,
                                       ShowTara);

                                    vizImages[i] = VizViewSingleton.GetVisualizer((int)posVis[i]).GetImageBuffer(snsVal);
                                }
                                else
                                {
                                    vizImages[i] = new uint[bytesPerFrame];
                                }

                                // The first frame visited becomes the base image, scaled and
                                // rotated like the single-frame images.
                                if (resultImg[(int)posVis[i]] == null)
                                {
                                    resultImg[(int)posVis[i]] = BitmapSource.Create(
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel,
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelformat,
                                        null,
                                        vizImages[i],
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel *
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.BytePerPixel);

                                    // Shared transform group to hold X and Y transformations along with CenterX/CenterY for rotation
                                    var transformGroup = new TransformGroup();

                                    var scaleTransform = new ScaleTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.X, VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.Y);

                                    var rotateTransform = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle);
                                    transformGroup.Children.Add(scaleTransform);
                                    transformGroup.Children.Add(rotateTransform);

                                    resultImg[(int)posVis[i]] = new TransformedBitmap(resultImg[(int)posVis[i]], transformGroup);
                                }
                                else
                                {
                                    // Later frames replace the slot with a faded drawing. Only the
                                    // opacity of brush_1 is used for that drawing.
                                    var brush_1 = new VisualBrush();
                                    brush_1.Transform =
                                        new ScaleTransform(
                                            VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.X,
                                            VizViewSingleton.GetVisualizer((int)posVis[i]).DisplayScalingTransform.Y,
                                            resultImg[(int)posVis[i]].Width / 2,
                                            resultImg[(int)posVis[i]].Height / 2);

                                    brush_1.Transform = new RotateTransform(
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle,
                                        resultImg[(int)posVis[i]].Width / 2,
                                        resultImg[(int)posVis[i]].Height / 2);

                                    brush_1.Opacity = 0.2;

                                    // Opacity grows toward the current frame: 0.2 for j = 1 and
                                    // 0.5 for j = 2.
                                    if (j == 1)
                                    {
                                        brush_1.Opacity = 0.2;
                                    }
                                    else if (j == 2)
                                    {
                                        brush_1.Opacity = 0.5;
                                    }
                                    else if (j == 3)
                                    {
                                        brush_1.Opacity = 1.0;
                                    }

                                    var newImage_1 = BitmapSource.Create(
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel,
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationHeightInPixel,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultDPI,
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.DefaultPixelformat,
                                        null,
                                        vizImages[i],
                                        VizViewSingleton.GetVisualizer((int)posVis[i]).VisualizationWidthInPixel *
                                        MeasuringComponents.Pressure.Visualization.ImageUtil.BytePerPixel);

                                    // The drawing is sized to the previous image's dimensions and
                                    // rasterised at 192 DPI.
                                    resultImg[(int)posVis[i]] = new DrawingImage(
                                            new DrawingGroup()
                                            {
                                                Opacity = brush_1.Opacity,
                                                Children =
                                                {
                                                    new ImageDrawing(
                                                        newImage_1,
                                                        new System.Windows.Rect(
                                                            0,
                                                            0,
                                                            resultImg[(int)posVis[i]].Width,
                                                            resultImg[(int)posVis[i]].Height))
                                                }
                                            }).WriteToImageSource(192, 192);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationImages() failed!", ex);
                return null;
            }

            return resultImg;
        }

        /// <summary>
        /// Returns the center of pressure image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sensorValues"></param>
        /// <returns></returns>
        public async Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues)
        {
            // The centre of pressure image is built from the left sensor only; streams at other
            // positions are skipped.
            if (VizViewSingleton == null)
            {
                return null;
            }

            BitmapSource retCopImage = null;
            try
            {
                int streamCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                HorizontalPosition[] posVis = ArrayHelper.CreateAndInitArray(
                    VizViewSingleton.VisualizationCount, HorizontalPosition.Undefined);

                for (int i = 0; i < streamCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        var sensorParms = CurrentDataRecord.SensorThresholdParameters;
                        posVis[i] = CurrentDeviceSetInfo.GetHorizontalPosition(i);
                        if (posVis[i] != HorizontalPosition.Left)
                        {
                            continue;
                        }

                        // Negative raw values are removed first. Working or tara conversion then
                        // follows, depending on useTaredValues.
                        var frmSum = ArrayHelper.FilterNegativeValues(m_arrClientsFrameSensorValueLine[i][CurrentFrame]);

                        if (useTaredValues == false)
                        {
                            frmSum = sensorParms[i].WorkingSensorValues(frmSum);
                        }
                        else
                        {
                            frmSum = sensorParms[i].TaraSensorValues(frmSum);
                        }

                        // Values are clamped at 0 both before and after the visualization
                        // conversion, so no negative value reaches the visualizer.
                        var snsVal = ConvertSensorValuesToVisualization(
                            frmSum.Select(it => it > 0 ? it : 0).ToArray(), 
                            sensorParms[i].TaraThresholds,
                            sensorParms[i].WorkingThresholds,
                            sensorParms[i].TaraMultiplierThresholds,
                            sensorParms[i].WorkingMultiplierThresholds,
                            ShowTara);

                        // If several streams report Left, the last one processed decides the
                        // image.
                        retCopImage = VizViewSingleton.GetVisualizer((int)posVis[i]).GetDecentralizedPressureRepresentation(
                            MeasuringComponents.Pressure.Visualization.ColorPresets.ColorPresetColdBright,
                            snsVal.Select(it => it > 0 ? it : 0).ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationCopImage() failed!", ex);
                return null;
            }

            return retCopImage;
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
                // The scale uses the page's current minimum and maximum values, so it follows
                // changes to them.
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
            // Returns null without a visualizer or with a zero size. Since the sizes are unsigned,
            // the check against 0 only catches 0.
            if (VizViewSingleton == null)
            {
                return null;
            }

            if (width <= 0)
            {
                return null;
            }
            if (height <= 0)
            {
                return null;
            }

            double leftMargin = 50;
            // The height is split into thirds: labels in the top third and the gradient bar in the
            // middle. Being unsigned, height/3 truncates, so height 100 gives 33.
            double gradientHeight = height / 3;
            double gradientWidth = width - 2 * leftMargin;
            double scaleLabelHeight = height / 3;

            // The red share is the maximum as a percentage of MAXSCALE. For example, a maximum of
            // 300 with MAXSCALE 600 gives 50.
            double ratio = maxScalevalue * 100 / MAXSCALE;
            // This changes the shared visualizer's gradient, so it affects every later heatmap
            // rendering, not just this image.
            VizViewSingleton.SetNewRedGradientShare(ratio);

            byte[] heatmapImageBuffer = VizViewSingleton.GenerateHeatMapImageBuffer((uint)gradientWidth, (uint)gradientHeight);

            // textPosY is used as the font size. For example, a label height of 33 gives 33 - 13 =
            // 20.
            double textPosY = scaleLabelHeight - (int)(0.4 * scaleLabelHeight);

            Typeface fontFamily = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

            BitmapSource headmapImage = Helpers.ImageUtil.BytesToImage(heatmapImageBuffer, (int)gradientWidth, (int)gradientHeight,
                Helpers.ImageUtil.DefaultPixelformat, Helpers.ImageUtil.DefaultDPI,
                Helpers.ImageUtil.DefaultDPI, 0, null);

            if (headmapImage != null)
            {
                DrawingVisual drawingVisual = new DrawingVisual();

                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, new Rect(0, 0, width, height));

                    double radius = gradientHeight / 2;
                    drawingContext.DrawRoundedRectangle(new ImageBrush(headmapImage), new Pen(new SolidColorBrush(Colors.Gray), 2), new Rect(leftMargin, gradientHeight, gradientWidth, gradientHeight), radius, radius);

                    // labelCount inner labels split the bar into labelCount + 1 steps. For
                    // example, width 600 gives a 500 px bar and labels every 100 px for four
                    // labels.
                    double labelDistance = gradientWidth / (labelCount + 1);

                    double labelPosY = 0.15 * scaleLabelHeight;

                    // Each inner label shows i times this step, counted from 0 rather than from
                    // MINSCALE.
                    double scaleOffset = (MAXSCALE - MINSCALE) / (labelCount + 1);

                    var brush = new SolidColorBrush(Colors.Gray);

                    FormattedText formattedText = new FormattedText(
                        String.Format("{0:0.0}", MINSCALE),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        fontFamily,
                        textPosY,
                        brush,
                        VisualTreeHelper.GetDpi(new TextBlock()).PixelsPerDip);

                    drawingContext.DrawText(formattedText, new Point(leftMargin, labelPosY));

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
                    // The last label is right-aligned to the bar end by subtracting its own
                    // measured width.
                    drawingContext.DrawText(formattedText, new Point(width - leftMargin - formattedText.Width, labelPosY));
                }

                // Without the rendering step the image would be blank. The result is a
                // RenderTargetBitmap of the full requested size.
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
                        // Border images are only rotated, not scaled, unlike the pressure images.
                        resultImg[(int)posVis[i]] = VizViewSingleton.GetVisualizer((int)posVis[i])
                            .ReturnBorderBitmapSource(
                                VizViewSingleton.GetVisualizer((int)posVis[i]).BorderColor,
                                VizViewSingleton.GetVisualizer((int)posVis[i]).BorderImageEffect,
                                ZoneDraw.None);

                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            RotateTransform rt = new RotateTransform(VizViewSingleton.GetVisualizer((int)posVis[i]).RotationAngle);
                            resultImg[(int)posVis[i]] = new TransformedBitmap(resultImg[(int)posVis[i]], rt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("GetVisualizationBorderImage() failed!", ex);

                return null;
            }

            return resultImg;
        }

        public int VisualizationCount
        {
            get
            {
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
                // Every position defaults to "unknown". Only positions with a defined sensor get a
                // serial number.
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
                            // A type id that cannot be stringified leaves the slot at "unknown"
                            // instead of failing the property.
                            try
                            {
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
                                // Same rule as the sensor type: a variant id that cannot be
                                // stringified stays "unknown".
                                arrSensorSize[(int)posVis[i]] = EnumExt.Stringified((VisuPressVariantsType)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).SensorVariantId);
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
                // Index 0 is the left colour and index 1 the right colour, matching
                // HorizontalPosition indexing. FindResource throws if a resource key is missing.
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


        int ISupportDataVisualization2Plugin.CurrentFrameIndex => CurrentFrame;

        public StatisticFrameType CurrentShownVisualization
        {
            set
            {
                // The change is always announced, even when the value is unchanged.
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
            ClearCuttingMarkerDictionary();
            ClearCuttingMarkerAreasDictionary();

            CuttingStartFrame = -1;
            CuttingEndFrame = -1;

            UpdateGeneralMarkerInCharts();
            UpdateGeneralMarkerAreasInCharts();

            // The cutting panel visibility depends on the cutting frames, so bindings are
            // refreshed after they are reset.
            NotifyPropertyChanged("CmdBarCuttingPanelVisibility");
        }

        #endregion
    }
}
