/*
 * Routes live pressure frames from the sensor connections to the on-screen visualizations, and
 * keeps the layout, wait-screen texts and mode flags of the measurement page in step. A raw frame
 * enters ConnectionManager_OnNewRawDataFromSensor, where it is size-checked, stripped of negative
 * values, fed to calibration and recording, optionally tared and cut into the slice of one
 * visualization. ConnectionManager_OnNewDataFromSensor then passes that slice through
 * CheckRenderRate and CheckMustRender before the visualization control renders it. Both throttles
 * share one lock and per-visualization tick arrays, and m_VisDevVisibility decides whether a
 * visualization is drawn at all. Download progress and completion events build a per-connection
 * wait-screen text and hand finished downloads over like a finished record.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;   // usercontrol
using System.Windows.Data;   // binding
using System.Windows.Media;
using System.Windows.Media.Effects;   // blurEffect
using System.Collections.Generic;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Helpers;
using VisuPressPlugins;
using VisuPress;
using VisuPress.Logging;
using System.Runtime.InteropServices;  // [ComVisible(true)]
using System.IO.Compression;
using System.Collections.Concurrent;
using Microsoft.Win32;
using System.Threading.Tasks;
using Direct2D.Controls.PressureVisualization;
using FtdiCommunication.MatrixSensor.Pressure;
using FtdiCommunication;
using MeasuringComponents;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using Direct2D.Controls.Charts;


namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportPageMenuIntegrationPlugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
        /// <summary>
        /// Detaches the per-frame rendering callback and the handlers that feed pressure, IMU and
        /// connection-state data into this page, so no further frames reach the render path.
        /// Removing a C# event handler that is not attached does nothing, so calling this more than
        /// once is harmless.
        /// </summary>
        public void UnsubscribeAllDataProcessingEventHandler()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            // ConnectionManager can be null here; the visualizer loop below still runs in that
            // case.
            if (ConnectionManager != null)
            {
                ConnectionManager.Measure.OnNewPressureData -= ConnectionManager_OnNewRawDataFromSensor;
                ConnectionManager.Measure.OnNewIMUData -= ConnectionManager_OnNewIMUData;
                ConnectionManager.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
                ConnectionManager.Connection.Clients.OnNewConnectionStateInfo -= ConnectionManager_OnNewConnectionStateInfo;
            }

            // Only visualizers that report as initialized are asked to drop their data and
            // statistic events; uninitialized slots are skipped.
            for (int id = 0; id < VizViewSingleton.VisualizationCount; id++)
            {
                if (VizViewSingleton.IsVisualizerInitialized(id))
                {
                    VizViewSingleton.GetVisualizer(id).RemoveNewVizDataEvents();
                    VizViewSingleton.GetVisualizer(id).RemoveNewStatisticDataEvents();
                }
            }
        }

        #region visualisation and renderer
        #region visualisation and renderer - 2D Ctrl - Initialize
        /// <summary>
        /// Creates the idle refresh timer with the configured interval but does not start it, so
        /// the code that starts it decides when idle refreshes happen. As a DispatcherTimer its
        /// ticks run on the UI thread.
        /// </summary>
        private void Init_Direct2DCtrls_IdleRefreshTimer()
        {
            Direct2DCtrls_IdleRefreshTimer = new System.Windows.Threading.DispatcherTimer();
            Direct2DCtrls_IdleRefreshTimer.Interval = Direct2DCtrls_IdleRefreshTimerInterval;
            Direct2DCtrls_IdleRefreshTimer.Tick -= Direct2DCtrls_IdleRefreshTimerTick;
            Direct2DCtrls_IdleRefreshTimer.Tick += Direct2DCtrls_IdleRefreshTimerTick;
        }
        #endregion

        #region visualisation and renderer - 2D Renderer Call

        /// <summary>
        /// On each idle tick every visualization control and both chart controls redraw their
        /// current content, which refreshes the display without waiting for a new sensor frame.
        /// </summary>
        private void Direct2DCtrls_IdleRefreshTimerTick(object sender, EventArgs e)
        {
            // Visualization Render Ctrls
            for (int iCtrl = 0; iCtrl < m_arrVisCtrls.Length; iCtrl++)
            {
                m_arrVisCtrls[iCtrl].UpdateContent();
            }

            // Chart Controls
            // INFO: all ChartControlBases are in the Controls.Charts-Program by default and must be supported here
            //       - CtrlGaitProfileChart
            GaitProfileChartCtrl.UpdateContent();
            //       - CtrlChartPreview
            ChartPreviewCtrl.UpdateContent();
        }

        /// <summary>
        /// Only maximized and normal states trigger a resize; minimizing does nothing. The layout
        /// update is queued at Render priority instead of being run directly, so it runs after this
        /// handler returns.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (VisuPressApp.MainWindow.WindowState == System.Windows.WindowState.Maximized || VisuPressApp.MainWindow.WindowState == System.Windows.WindowState.Normal)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnUpdateContentSize();
                }
                ), System.Windows.Threading.DispatcherPriority.Render);
            }
        }
        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnUpdateContentSize();
        }

        /// <summary>
        /// Resizes the chart row and the three tool boxes from the current window and split-view
        /// sizes, then redraws the frame marker, the COP controls and the statistic labels. Any
        /// exception is logged and swallowed, so a failed resize never propagates back to the size
        /// or state event that called it.
        /// </summary>
        public void OnUpdateContentSize()
        {
            try
            {
                int MaxVisZoneHeight = 720;
                int chartHeight = 100;
                Size mainWindowActualSize = new Size(TackMainWindow.ActualWidth, TackMainWindow.ActualHeight + 30); // fix for update size correct

                // The chart row scales linearly with window height against a 720 px reference, and
                // the cast to int truncates: ActualHeight 690 becomes 720 and gives 100 px,
                // ActualHeight 1000 becomes 1030 and gives 143.05, stored as 143.
                int chartHeightChanged = (int)((chartHeight * mainWindowActualSize.Height) / MaxVisZoneHeight);
                ChartDisplayRow.Height = new GridLength(chartHeightChanged);

                // Before the split view has been measured its width is 0; the chart row is already
                // set, but the tool boxes stay untouched until a later call sees a real width.
                if (SplitViewContent.ActualWidth <= 0)
                {
                    return;
                }

                double Remaining = 0;
                double space = 20;
                // With Remaining at 0 each tool box gets half the split-view width: 1000 px gives
                // 500, minus 20 spacing gives a box width of 480.
                double ToolBoxWidth = (SplitViewContent.ActualWidth - Remaining) / 2;

                double ToolMinContentSize = 400;
                // For a half width of 20 or less the spacing is dropped so the width cannot go
                // negative: a split view of 30 px gives 15 and boxes of 15 instead of -5.
                if (ToolBoxWidth <= 20)
                {
                    space = 0;
                }

                OverallFrameStatisticBox.Width = ToolBoxWidth - space;
                CalibrationWizardBox.Width = ToolBoxWidth - space;
                RemarksBox.Width = ToolBoxWidth - space;

                // MinWidth 400 keeps every box at least 400 wide even when half of the split view
                // is smaller.
                OverallFrameStatisticBox.MinWidth = ToolMinContentSize;
                CalibrationWizardBox.MinWidth = ToolMinContentSize;
                RemarksBox.MinWidth = ToolMinContentSize;
                ScrollbarMargin.Width = new GridLength(Remaining);

                // The frame position marker and the COP controls are redrawn after the widths
                // change; the COP loop runs only when CopCtrls is non-null.
                SetFramePositionMarker(CurrentFrame);
                if (CopCtrls != null)
                {
                    for (int iCtrl = 0; iCtrl < m_arrCopCtrls.Length; iCtrl++)
                    {
                        m_arrCopCtrls[iCtrl].UpdateContent();
                    }
                }

                // Update statistics texts size
                if (ShowComparisionStatisticValues)
                {
                    // Raising change notifications for these eight label texts makes their
                    // bindings re-query the values after the layout changed; this happens only
                    // while comparison values are shown.
                    NotifyPropertyChanged(nameof(MaxPressureLabelText));
                    NotifyPropertyChanged(nameof(MinPressureLabelText));
                    NotifyPropertyChanged(nameof(AvgPressureLabelText));
                    NotifyPropertyChanged(nameof(AvgPressureAreaLabelText));
                    NotifyPropertyChanged(nameof(AvgPressureAreaCM2LabelText));
                    NotifyPropertyChanged(nameof(TtlPressurePercentLabelText));
                    NotifyPropertyChanged(nameof(TtlFrontPressurePercentLabelText));
                    NotifyPropertyChanged(nameof(TtlBackPressurePercentLabelText));
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("Error: OnUpdateContentSize() failed!", ex);
            }
        }

        private void CompareRMContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void VisualizationRemarks_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Chooses star or auto heights for the compare and remarks rows on the right from the
        /// sizing of their content rows; nothing happens while AnalyseTools has no height yet.
        /// bVisCompVisibleAndStar is true when the compare content row is not star-sized or the
        /// compare box is collapsed, and bVisRemarksisStar is true when the remarks content row is
        /// not star-sized.
        /// </summary>
        private void UpdateInfoBoxHeights()
        {
            if (AnalyseTools.ActualHeight > 0)
            {
                bool bVisCompVisibleAndStar = (!CompareRMBoxContentRow.Height.IsStar || CompareRMBoxVisibility == Visibility.Collapsed) ? true : false;
                bool bVisRemarksisStar = (!RemarksContentRow.Height.IsStar) ? true : false;

                double AnalyzeToolHeight = AnalyseTools.ActualHeight;
                double currentVisHeight = AnalyseTools.ActualHeight;
                double visCompActualHeight = CompareRMBox.ActualHeight;
                double visRemarksDesiredHeight = RemarksBox.ActualHeight;

                // Compare flag true and remarks flag false: compare goes auto and remarks takes
                // the rest (10*). Both false: the two rows share the space 5* to 5*. Compare false
                // with remarks true, or both true: both rows go auto.
                if (bVisCompVisibleAndStar && !bVisRemarksisStar)
                {
                    var newHeightRemarks = AnalyseTools.ActualHeight;
                    var newHeightComparisionVisibility = CompareRMBox.ActualHeight;

                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = new GridLength(10, GridUnitType.Star);
                }
                else if (!bVisCompVisibleAndStar && bVisRemarksisStar)
                {
                    var newHeightRemarks = AnalyseTools.ActualHeight;
                    var newHeightComparisionVisibility = RemarksBox.ActualHeight;

                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = GridLength.Auto;
                }
                else if (!bVisCompVisibleAndStar && !bVisRemarksisStar)
                {
                        CompareRowRight.Height = new GridLength(5, GridUnitType.Star);
                        RemarksRowRight.Height = new GridLength(5, GridUnitType.Star);
                }
                else if (bVisCompVisibleAndStar && bVisRemarksisStar)
                {
                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = GridLength.Auto;
                }
            }
        }

        #endregion

        #region visualisation and renderer - Provide core 2D rendering
        // Raw Data to Device Data logic

        private bool CheckInputSizeForSensor(int clientIdx, int inputSize)
        {
            // A frame is accepted only when its length equals the MatrixSize of the sensor at
            // clientIdx: with MatrixSize 1024, 1024 values pass and 1023 fail. In None mode every
            // frame is rejected, except while play mode is starting. Any exception is logged and
            // the result stays false.
            bool bIsValid = false;
            if (IsNoneModeRunning && !StartingPlayMode)    // no need checking in NoneMode
            {
                return false;
            }

            try
            {
                var sensorDeviceParams = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx);
                int maxDataSizeInByte = (int)sensorDeviceParams.MatrixSize;
                if (inputSize == maxDataSizeInByte)
                {
                    bIsValid = true;
                }
                else
                {
                    bIsValid = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CheckInputSizeForSensor() for sensor index: " + clientIdx +  " fails unexpected!", ex);
            }
            return bIsValid;
        }
        private bool CheckInputSizeForVisualization(int visIdx, int inputSize)
        {
            // Same rule as CheckInputSizeForSensor, but against the cell count of the visualizer
            // at visIdx, so a slice can be matched to the visualization it is meant for.
            bool bIsValid = false;
            if (IsNoneModeRunning && !StartingPlayMode)    // no need checking in NoneMode
            {
                return false;
            }

            try
            {
                int maxDataSizeInByte = (int)VizViewSingleton.GetVisualizer(visIdx).VisualizationCellCount;
                if (inputSize == maxDataSizeInByte)
                {
                    bIsValid = true;
                }
                else
                {
                    bIsValid = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CheckInputSizeForVisualization() for visualization index: " + visIdx + " fails unexpected!", ex);
            }
            return bIsValid;
        }

        /// <summary>
        /// Try-pattern lookup: it returns true and the control when the visualizer slot is
        /// initialized and VisCtrls holds a non-null entry there, otherwise false with visCtrl set
        /// to null.
        /// </summary>
        private bool GetPositionSpecific_VisCtrl(int visIdx, out D2DVisualizationCtrlSensor visCtrl)
        {
            visCtrl = null;

            if (VizViewSingleton.IsVisualizerInitialized(visIdx))
            {
                visCtrl = VisCtrls[visIdx];
            }

            if (visCtrl is null)
                return false;
            return true;
        }

        /// <summary>
        /// Stores a rendered image into VisImageBuffer under the same visualization index, but only
        /// for an initialized visualizer, so mouse-over handling can read the latest picture of
        /// each visualization.
        /// </summary>
        private bool SetPositionSpecific_MouseOverBuffer(int visIdx, byte[] rawVisualizationRenderImage)
        {
            // mouseover
            bool bRenderedMouseOver = false;
            if (VizViewSingleton.IsVisualizerInitialized(visIdx))
            {
                VisImageBuffer[visIdx] = rawVisualizationRenderImage;
            }
            return bRenderedMouseOver;
        }

        /// <summary>
        /// The render path calls this without awaiting it, so the write happens after a delay of at
        /// least 1 ms while the caller goes on; the bounds check keeps it from writing past a
        /// MaxMasspointsSensor array that has fewer slots than visIdx.
        /// </summary>
        private async Task SetPositionSpecific_VisFPSInfo(int visIdx)
        {
            int newMaxMasspointCount = 50;   // For internal testing

            await Task.Delay(1);

            if (this.MaxMasspointsSensor != null && visIdx >= 0 && visIdx < MaxMasspointsSensor.Length)
                this.MaxMasspointsSensor[visIdx] = newMaxMasspointCount;
        }
        private async Task SetPositionSpecific_DataFPSInfo(int visIdx)
        {
            await Task.Delay(1);
        }

        #region Limit renderer to max FPS rate

        /// <summary>
        /// Per-visualization frame-rate limiter. MaxRenderRateInMs 0 blocks every frame and a
        /// negative value lets every frame through; otherwise a frame passes only when at least
        /// MaxRenderRateInMs ms have elapsed since the last frame that passed for the same
        /// visualization. Out-of-range sensor or visualization indices return false.
        /// </summary>
        private bool CheckRenderRate(int sensorIdx, int visIdx)
        {
            if (sensorIdx < 0 || sensorIdx >= ConnectionManager.Connection.Clients.ConnectionCount)
                return false;
            if (visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount)
                return false;

            if (MaxRenderRateInMs == 0)
                {
                    return false;  // never render
                }

            if (MaxRenderRateInMs < 0)
            {
                return true;   // always render
            }

                // The lock is shared with CheckMustRender because frames can arrive on parallel
                // tasks and both methods create and update shared arrays lazily. The tick array is
                // created on first use from the current tick count.
                lock (AsyncLockCheckRenderRate)
                {
                    if (m_arrCheckRenderRateLastTicks == null)
                    {
                        m_arrCheckRenderRateLastTicks = VizViewSingleton.ResetArrayForAllVisualizations(Environment.TickCount);
                    }
                    // With a limit of 40 ms and a last pass at tick 1000, a frame at tick 1030 is
                    // counted in DroppedFrames, while a frame at 1045 passes, increments
                    // PlayedFrames and becomes the new reference tick.
                    if (Environment.TickCount - m_arrCheckRenderRateLastTicks[visIdx] >= MaxRenderRateInMs)
                    {
                        m_arrCheckRenderRateLastTicks[visIdx] = Environment.TickCount;
                        PlayedFrames[visIdx]++;
                        return true;   // render because end of render rate is reached
                    }
                    else
                    {
                        DroppedFrames[visIdx]++;
                    }
                    return false;   // skip render because render rate is not reached yet
                }
        }


        /// <returns>If true, the new sensor data must be redered</returns>
        private bool CheckMustRender(int streamIdx, int streamVisIndex, float[] arrNewSensorValues)
        {
            // Second gate after CheckRenderRate: a frame is drawn only when its visualization is
            // set to Visible in m_VisDevVisibility and either its values differ from the last
            // drawn frame or MinRenderRateInMs has elapsed since the last draw, so unchanged data
            // is still redrawn at a minimum pace. The visualization index is streamIdx ×
            // visPerStream + streamVisIndex. With 2 visualizations on 1 connection, visPerStream
            // is 2 and stream 0, slot 1 gives index 1. SensorConnectionCount must be non-zero for
            // the integer division.
            int visPerStream = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount; 
            int visIdx = streamIdx * visPerStream + streamVisIndex;
            if (streamIdx < 0 || streamIdx >= ConnectionManager.Connection.Clients.ConnectionCount)
                return false;
            if (visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount)
                return false;
            // m_VisDevVisibility is indexed by stream and then by slot within the stream;
            // VisDev0Visibility writes the entry for stream 0, slot 0.
            if (m_VisDevVisibility[streamIdx][streamVisIndex] != Visibility.Visible)
                return false;


            lock (AsyncLockCheckRenderRate)
            {
                if (m_arrCheckMustRenderRateLastTicks == null)
                {
                    m_arrCheckMustRenderRateLastTicks = VizViewSingleton.ResetArrayForAllVisualizations(Environment.TickCount);
                }
                // When the cache is missing or the new frame has a different length, the cache is
                // rebuilt for all visualizations from a zero-filled array of the new length. Any
                // frame that contains a non-zero value then counts as changed.
                if (CachedLastSensorValues == null || CachedLastSensorValues.Length < visIdx || CachedLastSensorValues[visIdx] == null || CachedLastSensorValues[visIdx].Length != arrNewSensorValues.Length)
                {
                    CachedLastSensorValues = VizViewSingleton.ResetArrayForAllVisualizations(new float[arrNewSensorValues.Length]);
                }

                if (CachedLastSensorValues[visIdx] != null)
                {
                    if (!CachedLastSensorValues[visIdx].SequenceEqual(arrNewSensorValues) ||  Environment.TickCount - m_arrCheckMustRenderRateLastTicks[visIdx] >= MinRenderRateInMs)
                    {
                        m_arrCheckMustRenderRateLastTicks[visIdx] = Environment.TickCount;
                        // The incoming array is kept by reference, not copied, so the comparison
                        // on the next frame only holds as long as the caller does not change this
                        // array afterwards.
                        CachedLastSensorValues[visIdx] = arrNewSensorValues;
                        return true;   // data has changed, so we must redraw the visualization
                    }
                }
            }
            
            return false;   // skip render because last render is not over min rate yet
        }
        #endregion
        /// <summary>
        /// Cuts out the part of one connection's frame that belongs to one visualization. When
        /// every connection feeds exactly one visualization, the frame is returned unchanged.
        /// Otherwise the sensor type selects the layout: for the page's own sensor type, slots are
        /// counted from the end of the array, and for other types they are counted from the start.
        /// Example with 2048 values and 1024 cells: the first layout gives offset 1024 for slot 0
        /// and 0 for slot 1, the second gives 0 and 1024.
        /// </summary>
        private float[] GetVisSpecificValuesFromSensorValues(int streamIdx, int streamVisIndex, float[] sensorValues)
        {
            if (CurrentDeviceSetInfo.SensorConnectionCount == VizViewSingleton.VisualizationCount)  // type 1 and 2
            {
                return sensorValues;
            }
            
            // Split sensor values into new vis specific array
            int visPerStream = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            int visIdx = streamIdx * visPerStream + streamVisIndex;

            var visConf = VizViewSingleton.GetVisualizer(visIdx);
            int visValueCount = (int)visConf.VisualizationCellCount;
            float[] visSpecificValues = new float[visValueCount];

            int offsetIdx = 0;
            if (visConf.SensorDataInfos.SensorTypeId == (int)ThisPage.VisuPressSensorType)  // scheme type 3
            {
                offsetIdx = sensorValues.Length - (streamVisIndex + 1) * visValueCount;  // last part of array is the left visualization, because python is sending always right sensor first
            }
            else  // scheme type 4
            {
                offsetIdx = streamVisIndex * visValueCount;     // first part of array is the left visualization and right visualization is next
            }
            // Buffer.BlockCopy counts bytes, hence the factor sizeof(float) = 4: an offset of 1024
            // values is byte 4096, and 1024 values are 4096 bytes. It throws ArgumentException
            // when the slice would run past the end of sensorValues.
            Buffer.BlockCopy(sensorValues, offsetIdx * sizeof(float), visSpecificValues, 0, visSpecificValues.Length * sizeof(float));
            return visSpecificValues;
        }


        public bool MaxMasspointsOnVisualizerDefinedByTime { get; protected set; }  // Only for internal testing 
        /// <summary>
        /// Entry point for each raw pressure frame of one connection. It returns true when the
        /// frame was processed or deliberately ignored during a mode change, and false for an
        /// unknown connection index or a frame whose length does not fit the sensor. Recording
        /// receives arrNewSensorValuesRaw, while calibration, tara and display go on with the array
        /// from which negative values were filtered.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewRawDataFromSensor(int nSensorConnectionIndex, float[] arrNewSensorValuesRaw, int sensorDataLength, DateTime timeStamp)
        {
            if (ChangingCurrentMode)
                return true;

            int visPerStream = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            

            if (nSensorConnectionIndex < 0 ||
                    nSensorConnectionIndex >= ConnectionManager.Connection.Clients.ConnectionCount
                )
            {
                return false;
            }

            
            // visLeftIdx is the first visualization of this connection: with 2 visualizations per
            // connection, connection 1 starts at index 2.
            int visLeftIdx = nSensorConnectionIndex * visPerStream;


            // Frames are only processed when device data for this connection is defined and the
            // frame length matches the sensor's MatrixSize; anything else falls through to the
            // false at the end.
            if (CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) && CheckInputSizeForSensor(nSensorConnectionIndex, arrNewSensorValuesRaw.Length))
            {
                // Set disturbed false (avoid laggy Visibility binding)
                if (ViewModeFlag_LiveDisturbed_Visibility == Visibility.Visible && !ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                {
                    // The flag is cleared only once no connection reports a disturbance any more;
                    // ConnectionManager_OnDisturbedCommunication sets it again. The change is made
                    // through the dispatcher because the property drives a UI binding.
                    await Dispatcher.InvokeAsync(() =>
                                {
                                    ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
                                });
                }

                var arrNewSensorValuesFilteredNegative = ArrayHelper.FilterNegativeValues(arrNewSensorValuesRaw);

                // Calibration System
                if ((int)m_eCalibrationState > -1 && (int)m_eCalibrationState < 6) // currently TL,TR,BL,BR + ALL +None
                {
                    SetupCalibration(m_eCalibrationState, arrNewSensorValuesFilteredNegative, nSensorConnectionIndex);
                }

                // Record
                if (CurrentFastDataRecord != null && IsRecordModeRunning && IsFastDataRecordInitialized && !IsRecordStopping && !StartingPlayMode)
                {
                    CurrentFastDataRecord.AddFrameValues(nSensorConnectionIndex, arrNewSensorValuesRaw, timeStamp);  // We must use the raw values because taring is possible without recording!
                    var thresholdParameters = CurrentFastDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters;
                    uint SensorSurfaceAreaInMM2 = CurrentFastDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorSurfaceAreaInMM2;
                    CurrentFastDataRecord.AddStatisticForFrame(nSensorConnectionIndex, new FrameStatistic(arrNewSensorValuesRaw, thresholdParameters, SensorSurfaceAreaInMM2, null, -1), timeStamp);
                }

                // View Processing
                if (IsLiveModeRunning || IsRecordModeRunning || IsPlayModeRunning)
                {
                    // Tara is applied to the display values only in live, record or play mode, and
                    // only while ShowTara is set.
                    if (ShowTara)
                    {
                        arrNewSensorValuesFilteredNegative = CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.TaraSensorValues(arrNewSensorValuesFilteredNegative);
                    }
                }

                // Stream Handling: vis 0 and 1 (python values can be the the left and the right part)
                bool bRenderedVisDev = false;
                // Only stream slot 0 is cut out and forwarded here. Its slice is also kept in
                // SensorValueRecordBuffer at the connection's first visualization index; the
                // buffer is created once with one slot per visualization.
                var newSensorValueMatrixVisDev0 = GetVisSpecificValuesFromSensorValues(nSensorConnectionIndex, 0, arrNewSensorValuesFilteredNegative);   
                if (SensorValueRecordBuffer == null)
                {
                    SensorValueRecordBuffer = new float[VizViewSingleton.VisualizationCount][];
                }
                SensorValueRecordBuffer[visLeftIdx] = newSensorValueMatrixVisDev0;

                // The parallel options are built once and then reused for every frame: a
                // concurrent scheduler, no cancellation, and at most one task per visualization.
                if (ParallelOptionsLive == null)
                {
                    ParallelOptionsLive = new ParallelOptions();
                    var scheduler = new ConcurrentExclusiveSchedulerPair();

                    ParallelOptionsLive.CancellationToken = CancellationToken.None;
                    ParallelOptionsLive.TaskScheduler = scheduler.ConcurrentScheduler;
                    ParallelOptionsLive.MaxDegreeOfParallelism = VizViewSingleton.VisualizationCount;
                }
                System.Threading.Tasks.Parallel.Invoke(ParallelOptionsLive,
                    async () => { bRenderedVisDev = await ConnectionManager_OnNewDataFromSensor(nSensorConnectionIndex, 0, newSensorValueMatrixVisDev0, newSensorValueMatrixVisDev0.Length, timeStamp); }
                    );
                await Task.Delay(1);

                return true;
            }

            return false;  // skip with wrong sensor index
        }


        /// <summary>
        /// Renders one visualization slice. Out-of-range indices are logged as a warning and return
        /// false. A running visualizer first has its pending render awaited, then both throttles
        /// must pass. A frame that fails a throttle, is skipped or cannot be rendered still returns
        /// true, so true means the frame was consumed, not that it was drawn.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewDataFromSensor(int sensorIdx, int streamVisIndex, float[] arrNewSensorValues, int sensorDataLength, DateTime timeStamp)
        {
            int visPerStream = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            int visIdx = sensorIdx * visPerStream + streamVisIndex;

            if (sensorIdx < 0 ||
                    sensorIdx >= ConnectionManager.Connection.Clients.ConnectionCount ||
                    visIdx < 0 ||
                    visIdx >= VizViewSingleton.VisualizationCount
                )
            {
                Logger.LogWarning("ConnectionManager_OnNewDataFromSensor called with invalid index, sensorIdx =  {0} and visIdx {1}", sensorIdx, visIdx);
                return false;
            }

            var myTimer = new System.Diagnostics.Stopwatch();

            // Only a running visualizer is awaited; for any other visualizer the frame goes
            // straight to the throttles.
            if (VizViewSingleton.IsVisualizationRunning(visIdx))
            {
                int waitingTimeInMs = -1;
                if (waitingTimeInMs > 0)
                {
                    Logger.LogDebug("Duration mesurement:: ConnectionManager_OnNewDataFromSensor Wait for Rendering {0}ms (blocking) at time {1} at {2}", waitingTimeInMs, timeStamp.ToString("HH:mm:ss.ff"), DateTime.Now.ToString("HH:mm.ss.ff"));
                    myTimer.Start();
                }
                await VizViewSingleton.GetVisualizer(visIdx).WaitForCompleteRenderingAsync(waitingTimeInMs);
                if (waitingTimeInMs > 0)
                {
                    myTimer.Stop();
                    Logger.LogDebug("Duration mesurement:: ConnectionManager_OnNewDataFromSensor ready after {0}ms (blocking) at time {1} at {2}", myTimer.ElapsedMilliseconds, timeStamp.ToString("HH:mm:ss.ff"), DateTime.Now.ToString("HH:mm.ss.ff"));
                }
                
            }

            // Because of the && order, CheckMustRender runs only after CheckRenderRate has passed,
            // and CheckRenderRate has then already counted the frame as played and reset its tick,
            // even when CheckMustRender refuses the frame afterwards.
            if (CheckRenderRate(sensorIdx, visIdx) && CheckMustRender(sensorIdx, streamVisIndex, arrNewSensorValues))
            {
                var currentVisSettings = VizViewSingleton.GetVisualizer(visIdx);

                int maxMasspointsOnVisualizer = currentVisSettings.MaxMasspointsRealizedOnVisualization;
                MaxMasspointsOnVisualizerDefinedByTime = false;

                // The log labels a realized masspoint count of 1, 4 or 9 with a fixed name and
                // prints any other count as a number.
                Logger.LogDebug("ConnectionManager_OnNewDataFromSensor called to Sensor {0} for vis {1}, with {2}/{3}/{4}", sensorIdx, visIdx, ((maxMasspointsOnVisualizer == 1) ? "TAWL" : ((maxMasspointsOnVisualizer == 4) ? "TAVL" : ((maxMasspointsOnVisualizer == 9) ? "GREY" : (maxMasspointsOnVisualizer + " masspoints")))), ((MaxMasspointsOnVisualizerDefinedByTime) ? "auto" : "manual"), CurrentVisualizationMode);

                bool bSkipFrame = false;
                if (MaxMasspointsOnVisualizerDefinedByTime) // => Auto mode => masspoint from 16 to 196 for anti aliasing (256 maybe to performance heavy)
                {
                    bool bNumValuesAreInWrongRange = false;
                    int newMaxMasspointCount = FunctionHelper.GetMaxMasspointsValueOnVisualizer(arrNewSensorValues, currentVisSettings.RenderParameter, 16, 196);
                    float uniqueSensorValues = arrNewSensorValues.Distinct().Where(x => x > 0).Count();

                    if (newMaxMasspointCount < uniqueSensorValues)   // not every value is shown => use best value
                    {
                        newMaxMasspointCount = FunctionHelper.GetNumBestBilinearResults((int)uniqueSensorValues);
                        Logger.LogDebug("Use best value for !@!= " + newMaxMasspointCount + " for defined value => " + uniqueSensorValues);
                    }
                    else
                    {
                        Logger.LogDebug("Uses2 == " + uniqueSensorValues);
                        newMaxMasspointCount = (int)uniqueSensorValues;
                    }

                    if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != newMaxMasspointCount)
                    {
                        if (bNumValuesAreInWrongRange)
                        {
                            if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != 16)
                            {
                                newMaxMasspointCount = 16;
                            }
                            else
                            {
                                bSkipFrame = true;
                            }
                        }
                        if (newMaxMasspointCount == 9)   // special checking for greyscale rendering
                        {
                            if (MinRenderRateInMs > 30)   // enough timegap to update to grey mode
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);

                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips bilinear interpolation and switch to only GREYSCALE values", newMaxMasspointCount);
                                return true;
                            }
                            else
                            {
                                Logger.LogDebug("NOT UPDATED to grey rendering bacause MinRenderRateInMs <= {0}", MinRenderRateInMs);
                            }
                        }
                        else if (newMaxMasspointCount == 1)   // special checking for touch area white cross rendering
                        {
                            if (MinRenderRateInMs > 16)   // enough timegap to update to taw/cgrey mode
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);

                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips bilinear interpolation and switch to only TAW values", newMaxMasspointCount);
                                return true;
                            }
                            else
                            {
                                Logger.LogDebug("NOT UPDATED to TACwhite rendering bacause MinRenderRateInMs <= {0}", MinRenderRateInMs);
                            }
                        }

                        if (bNumValuesAreInWrongRange)
                        {
                            if (MaxMasspointsSensor == null || MaxMasspointsSensor.Length != 16)
                            {
                                MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);
                                currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                                Logger.LogDebug("Skips each value because of non matching masspoints => LIMIT to 16 masspoints", newMaxMasspointCount);
                            }
                            else
                            {
                                Logger.LogDebug("Skips each value because of non matching masspoints => KEEP THE OLD Masspoints", newMaxMasspointCount);
                            }
                        }
                        else
                        {
                            MaxMasspointsSensor = VizViewSingleton.ResetArrayForAllVisualizations(newMaxMasspointCount);
                            currentVisSettings.MaxMasspointsRealizedOnVisualization = newMaxMasspointCount;
                            Logger.LogDebug("Change render values for MaxMasspointsSensor limitation to " + newMaxMasspointCount);
                        }
                    }
                }

                // Unless bSkipFrame was set above, the slice is rendered through
                // RawPreRenderingHook and the render time is logged in milliseconds.
                if (!bSkipFrame)
                {
                    myTimer.Restart();
                    // render all visualization
                    myTimer.Start();
                    myTimer.Restart();
                    bool bRendered = VisCtrls[visIdx].Render(arrNewSensorValues, RawPreRenderingHook);
                    myTimer.Stop();
                    Logger.LogDebug("Rendering needs {0}ms", myTimer.ElapsedMilliseconds);
                    // A render that is refused counts as a dropped frame for this visualization
                    // but still returns true, so the caller treats the frame as consumed.
                    if (!bRendered)
                    {
                        DroppedFrames[visIdx]++;
                        return true;   // can not be rendered because last render iteration is not over, is skipped
                    }

                    // After a successful render the control's last bitmap becomes the mouse-over
                    // image of this visualization, and the two info helpers are started without
                    // being awaited.
                    SetPositionSpecific_MouseOverBuffer(visIdx, VisCtrls[visIdx].LastRenderedBitmap);
                    SetPositionSpecific_VisFPSInfo(visIdx);
                    SetPositionSpecific_DataFPSInfo(visIdx);
                }
            }
            return true;
        }

        #region Process message upon updated download status

        /// <summary>
        /// Rebuilds the wait-screen text whenever a file transfer on one connection reports
        /// progress. ProgressMessages holds one line per connection; it is created empty on the
        /// first call from the sender's connection count and kept between calls. Each call
        /// therefore updates only its own connection's line and reprints the other lines as they
        /// were last reported. Indices outside the array are ignored.
        /// </summary>
        private async Task OnDownloadRecordProgress(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, string filename, int percentDone)
        {
            if (ProgressMessages==null&&sender!=null)
            {
                
                ProgressMessages = ArrayHelper.CreateAndInitArray((int)sender.ConnectionCount,"");
            }
            
            if (nSensorConnectionIndex<0|| nSensorConnectionIndex>= ProgressMessages.Length) 
            {
                return;
            }
            var progressMessage = "";
            
            NotifyWaitScreenAbort abortEvt = null;
            
            
            // In multi-file mode each line gets a prefix showing the current file number, counted
            // from 1, out of the list size, and the wait screen offers an abort that calls
            // FileDownloadAbortedByUser.
            if (ThisPage.MultiFileRecordingAllowed && DownloadFileList != null && DownloadFileList.Count > 0)
            {
                abortEvt = new NotifyWaitScreenAbort(FileDownloadAbortedByUser);
                progressMessage = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), CurrentDownloadFileIndex + 1, DownloadFileList.Count);
            }
            var message = "";
            // If there is a warning about checksum distance, always write it at the beginning of the message.
            var checksumDistanceMessage = GetPageStringResource("DistanceWarningText") + System.Environment.NewLine;

            // Check which progress message must be displayed.
            if (filename.Contains(".bin~"))
            {
                // ".bin~" is tested before ".bin" because every name that contains ".bin~" also
                // contains ".bin"; in the other order, a missed-parts file would be reported as a
                // normal record file.
                message += checksumDistanceMessage;
                ProgressMessages[nSensorConnectionIndex]= progressMessage +  string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordDataMissedPartsFromClient"), nSensorConnectionIndex + 1, percentDone);
            }
            else if (filename.Contains(".bin"))
            {
                message += checksumDistanceMessage;
                ProgressMessages[nSensorConnectionIndex] = progressMessage + string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordDataFromClient"), nSensorConnectionIndex + 1, percentDone);
            }
            else if (filename.Contains(".info"))
            {
                message += checksumDistanceMessage;
                ProgressMessages[nSensorConnectionIndex] = progressMessage + string.Format(GetPageStringResource("WaitScreenMsg_ReadSensorInfoFromClient"), nSensorConnectionIndex + 1, percentDone);
            }
            else if (filename.Contains(".tara"))
            {
                message += checksumDistanceMessage;
                ProgressMessages[nSensorConnectionIndex] = progressMessage + string.Format(GetPageStringResource("WaitScreenMsg_ReadSensorTaraInfoFromClient"), nSensorConnectionIndex + 1, percentDone);
            }
            else if (filename.Contains(".vprec"))
            {
                // Of the recognized file types, only ".vprec" is shown without the distance
                // warning at the top of the message.
                ProgressMessages[nSensorConnectionIndex]= progressMessage + string.Format(GetPageStringResource("WaitScreenMsg_ReadSensorRecordDataFromClient"), nSensorConnectionIndex + 1, percentDone);
            }
            else
            {
                // Any other file name replaces the whole text with a single line of the form "File
                // n/m: name (p%)", for example "File 2/5: data.csv (40%)", and the per-connection
                // list is skipped.
                message = "File " + (this.CurrentDownloadFileIndex + 1).ToString() + "/" + this.DownloadFileList.Count.ToString() + ": " + filename + " (" + percentDone.ToString() + "%)";
                await ChangeWaitScreenMessage(message, -1, abortEvt);
                return;
            }
            // Loop for all Sencors in case there are more sensors are connected.
            for (int sensorIndex = 0; sensorIndex < ProgressMessages.Length; sensorIndex++)
            {
                // Connections that have not reported yet show the wait text with their number
                // counted from 1. Example: with two connections, where connection 0 is at 40 % of
                // a .bin file and connection 1 has not reported, the text is the warning line, the
                // record line for sensor 1 at 40 %, then the wait text for sensor 2, each followed
                // by a newline.
                var temp = ProgressMessages[sensorIndex];
                if (temp == "")
                {
                    // No process file to be downloaded for this sensor yet.
                    message += progressMessage +  string.Format(GetPageStringResource("WaitText"), sensorIndex + 1);
                }
                else
                {
                    // Normal message.
                    message += temp;
                }

                message += System.Environment.NewLine;
            }

            await ChangeWaitScreenMessage(message, -1, abortEvt);
        }
        /// <summary>
        /// Nothing is checked here: OnEndUpdateTransferData also receives unsuccessful downloads,
        /// with finishedSuccessful set to false.
        /// </summary>
        private async Task OnDownloadRecordFinished(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex,
            SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
            SortedDictionary<DateTime, FtdiCommunication.MatrixSensor.IMU.MatrixIMUData> newDownloadedRecordIMUData,
            Dictionary<string, string> newDownloadedRecordInfo,
            Dictionary<ushort, byte[]> newDownloadedSensorInfo,
            float[] newDownloadedSensorTara,
            bool finishedSuccessful
            )
        {
            // The downloaded data of each sensor connection is taken over like a finished stream record.
            await OnEndUpdateTransferData(newDownloadedRecordInfo, newDownloadedSensorTara, newDownloadedSensorInfo, newDownloadedRecordPressureData, newDownloadedRecordIMUData, finishedSuccessful, nSensorConnectionIndex);
        }
        #endregion

        #region Data Stream Recording Connection Problem 

        /// <summary>
        /// Shows the live-disturbed flag on the UI thread when a connection reports an interruption
        /// of any type; reports during a mode change are ignored. The raw-frame handler clears the
        /// flag again once a valid frame arrives and no connection is disturbed.
        /// </summary>
        private async Task ConnectionManager_OnDisturbedCommunication(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            if (ChangingCurrentMode)
                return;

            await Dispatcher.InvokeAsync(() =>
            {
                if (ViewModeFlag_LiveDisturbed_Visibility == Visibility.Collapsed)
                    ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
            });
        }
        #endregion

        #endregion
        #endregion

        public void StartDataReading()
        {
            // The per-visualization RenderingSensor flags are reset to false before the connection
            // manager starts delivering frames, so they start from a known state.
            RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations(false);
            ConnectionManager.Measure.StartDataReading();
        }

        public GridLength VizualizationBitmapHeight
        {
            get { return m_VizBitmapHeight; }
            set
            {
                m_VizBitmapHeight = value;
                NotifyPropertyChanged(nameof(VizualizationBitmapHeight));
            }
        }

        /// <summary>
        /// Visible only when sensor 0 exists, is initialized and is defined; otherwise Hidden,
        /// which in WPF keeps the element's layout space, unlike Collapsed.
        /// </summary>
        public Visibility VisDevice0Visibility
        {
            get
            {
                if (CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.GetSensorDataByIndex(0) != null && CurrentDeviceSetInfo.GetSensorDataByIndex(0).IsInitialized && CurrentDeviceSetInfo.IsSensorDataDefined(0))
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Makes the bindings re-read the visibility and size of visualization 0, then updates the
        /// IMU display.
        /// </summary>
        private void RefreshCompleteVisDev()
        {
            NotifyPropertyChanged(nameof(VisDev0Visibility));
            NotifyPropertyChanged(nameof(VisMaxHeight));
            NotifyPropertyChanged(nameof(VisMaxWidth));
            UpdateIMUData();
        }

        private void SetCompleteVisDevVisible()
        {
            VisDev0Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The stored visibility is only returned while device 0 itself is visible; otherwise the
        /// getter returns Hidden whatever is stored. The setter writes the same m_VisDevVisibility
        /// entry that CheckMustRender reads, so setting anything other than Visible stops rendering
        /// for stream 0, slot 0.
        /// </summary>
        public Visibility VisDev0Visibility
        {
            get
            {
                if (VisDevice0Visibility == Visibility.Visible)
                {
                    return m_VisDevVisibility[0][0];
                }
                return Visibility.Hidden;
            }
            set
            {
                m_VisDevVisibility[0][0] = value;
                NotifyPropertyChanged(nameof(VisDev0Visibility));
            }
        }

        /// <summary>
        /// Prefers the image size of an initialized visualizer 0. Otherwise it falls back to the
        /// render size of the device parameter variant returned for the given arguments, and it
        /// returns 0 when neither exists.
        /// </summary>
        public double VisMaxHeight
        {
            get
            {
                double maxHeight = 0;
                if (VizViewSingleton.IsVisualizerInitialized(0) && VizViewSingleton.GetVisualizer(0).IsInitialized)
                {
                    maxHeight = VizViewSingleton.GetVisualizer(0).VisualizationImageSize.Height;
                }
                else if (CurrentDeviceSetInfo != null)
                {
                    var deviceParameters = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(-1, -1, -1, "Unknown");
                    if (deviceParameters != null)
                    {
                        maxHeight = deviceParameters.Sensor.RenderParameter.VisualizationRenderSize.Height;
                    }
                }
                return maxHeight;
            }
        }

        /// <summary>
        /// Uses the same fallback order as VisMaxHeight, applied to the width.
        /// </summary>
        public double VisMaxWidth
        {
            get
            {
                double maxWidth = 0;
                if (VizViewSingleton.IsVisualizerInitialized(0) && VizViewSingleton.GetVisualizer(0).IsInitialized)
                {
                    maxWidth = VizViewSingleton.GetVisualizer(0).VisualizationImageSize.Width;
                }
                else if (CurrentDeviceSetInfo != null)
                {
                    var deviceParameters = CurrentDeviceSetInfo.GetSensorDeviceParameterVariant(-1, -1, -1, "Unknown");
                    if (deviceParameters != null)
                    {
                        maxWidth = deviceParameters.Sensor.RenderParameter.VisualizationRenderSize.Width;
                    }
                }
                return maxWidth;
            }
        }

        /// <summary>
        /// Indexed by visualization; SetPositionSpecific_MouseOverBuffer fills it with the last
        /// rendered image.
        /// </summary>
        public byte[][] VisImageBuffer { get; set; }

        public byte[] HeatMapRampBuffer { get; set; }

        /// <summary>
        /// Indexed by visualization; the raw-frame handler creates it on the first frame and fills
        /// it at each connection's first visualization index.
        /// </summary>
        public float[][] SensorValueRecordBuffer { get; set; }

        public ulong StreamLengthInFrames
        {
            get { return streamLengthInFrames; }
        }

        public override VisualizationMode CurrentVisualizationMode
        {
            get { return m_CurrentVisualizationMode; }
            set
            {
                m_CurrentVisualizationMode = value;
                NotifyPropertyChanged(nameof(CurrentVisualizationMode));
            }
        }

        /// <summary>
        /// Setting the mode queues the flag updates on the dispatcher at Render priority without
        /// awaiting them, so the flags change after the setter has returned. Only Pause shows the
        /// frame marker canvas; None and any unknown value hide every flag.
        /// </summary>
        public PlayMode CurrentPlayMode
        {
            get { return currentPlayMode; }
            set
            {
                currentPlayMode = value;
                switch (currentPlayMode)
                {
                    case PlayMode.Play:
                        Dispatcher.InvokeAsync(() =>
                        {
                            FlagMarkerCanvas.Visibility = Visibility.Hidden;
                            PlayModeFlag_Play_Visibility = Visibility.Visible;
                            PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                        }, System.Windows.Threading.DispatcherPriority.Render);
                        break;
                    case PlayMode.Pause:
                        Dispatcher.InvokeAsync(() =>
                        {
                            FlagMarkerCanvas.Visibility = Visibility.Visible;
                            PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                            PlayModeFlag_Pause_Visibility = Visibility.Visible;
                        }, System.Windows.Threading.DispatcherPriority.Render);
                        break;
                    case PlayMode.None:
                    default:
                        Dispatcher.InvokeAsync(() =>
                        {
                            FlagMarkerCanvas.Visibility = Visibility.Hidden;
                            PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                            PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                        }, System.Windows.Threading.DispatcherPriority.Render);
                        break;
                }
            }
        }

        /// <summary>
        /// Aligns the calibration flag and the tara display with the device set: calibrated
        /// thresholds turn tara on and uncalibrated ones turn it off. SetShowTaraAsync is only
        /// called when the current tara state differs. CurrentDeviceSetInfo must be non-null.
        /// </summary>
        private async Task SetCurrentCalibrationFlagAsync()
        {
            if (CurrentDeviceSetInfo.SensorThresholdsAreCalibrated)
            {
                CurrentCalibrationFlag = CalibrationFlag.WasCalibrated;
                if (!m_bShowTara)
                {
                    await SetShowTaraAsync(true);
                }
            }
            else
            {
                CurrentCalibrationFlag = CalibrationFlag.WasNotCalibrated;
                if (m_bShowTara)
                {
                    await SetShowTaraAsync(false);
                }
            }
        }
    }
}
