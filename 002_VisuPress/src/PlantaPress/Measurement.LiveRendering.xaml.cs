/*
 * Runs a live pressure-measuring page against its sensor connection and visualizers. It attaches
 * and detaches handlers for pressure, IMU and connection-state events and for the per-frame WPF
 * render callback. Each raw pressure frame is size-checked and stripped of negative values, then
 * used for calibration and, while recording, stored untared with a frame statistic. Only after
 * that is tare applied to the display copy, which then goes to per-visualization processing and a
 * combined live centre-of-pressure trace. Render gates share one lock over per-visualization tick
 * timestamps to decide which frames are drawn. Layout handlers size rows and info boxes from the
 * window, and download progress from all connections is merged into one wait-screen message.
 */
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Direct2D.Controls.PressureVisualization;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using VisuPress.Properties;
using Helpers;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement
    : PlantaPressPageBase,
      IVisuPressPage,      // AppPage specific methods, which must not be implemented by inherited classes
      ITranslation,        // documentation for translations
      ILoadFiles,          // define and handle file extensions
      // Additional VisuPress Plugins requests
      ISupportDataVisualization2Plugin,  // normal+extended support for Visualization data (Devices)
      ISupportDataVisualizationPlugin,
      ISupportGeneralStatisticData2Plugin,// normal+extended support for General Statistic data (Devices)
      ISupportGeneralStatisticDataPlugin, 
      ISupportPageMenuIntegrationPlugin,    // adds a module accessible over menu bar (Devices)
      ISupportMasterDataOperationPlugin,    // open slp-file to show new record as measuring page (Devices)
      ISupportRecordDataOperationPlugin,    // open txt- or xml-file to show measuring page (Devices)
      ISupportRecordDataComparisionPlugin   // compare multiple slo- or txt- or xml-files (Devices) 
    {
        #region Public Methods

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription per event and a frame is not processed twice. A new delegate over the same
        /// target and method compares equal, which is why the -= finds the earlier subscription.
        /// </summary>
        public void SubscribeAllDataProcessingEventHandler()
        {
            ConnectionManager.Measure.OnNewPressureData -= new FtdiCommunication.MatrixSensor.NotifyNewPressureData(ConnectionManager_OnNewRawDataFromSensor);
            ConnectionManager.Measure.OnNewPressureData += new FtdiCommunication.MatrixSensor.NotifyNewPressureData(ConnectionManager_OnNewRawDataFromSensor);
            ConnectionManager.Measure.OnNewIMUData -= new FtdiCommunication.MatrixSensor.NotifyNewIMUData(ConnectionManager_OnNewIMUData);
            ConnectionManager.Measure.OnNewIMUData += new FtdiCommunication.MatrixSensor.NotifyNewIMUData(ConnectionManager_OnNewIMUData);
            ConnectionManager.Connection.Clients.OnNewConnectionStateInfo -= new FtdiCommunication.NotifyNewConnectionStateInfo(ConnectionManager_OnNewConnectionStateInfo);
            ConnectionManager.Connection.Clients.OnNewConnectionStateInfo += new FtdiCommunication.NotifyNewConnectionStateInfo(ConnectionManager_OnNewConnectionStateInfo);
            // CompositionTarget.Rendering is a static event raised once per WPF render pass, so
            // the page stays referenced by it until the handler is removed again.
            System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Rendering is detached first and unconditionally because it does not depend on
        /// ConnectionManager. The connection events are only detached when a ConnectionManager
        /// exists. Visualizers that are not initialized are skipped when their data and statistic
        /// events are removed.
        /// </summary>
        public void UnsubscribeAllDataProcessingEventHandler()
        {
            System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;

            if (ConnectionManager != null)
            {
                ConnectionManager.Measure.OnNewPressureData -= new FtdiCommunication.MatrixSensor.NotifyNewPressureData(ConnectionManager_OnNewRawDataFromSensor);
                ConnectionManager.Measure.OnNewIMUData -= new FtdiCommunication.MatrixSensor.NotifyNewIMUData(ConnectionManager_OnNewIMUData);
                ConnectionManager.Connection.OnDisturbedCommunication -= new FtdiCommunication.NotifyDisturbedCommunication(ConnectionManager_OnDisturbedCommunication);
                ConnectionManager.Connection.Clients.OnNewConnectionStateInfo -= new FtdiCommunication.NotifyNewConnectionStateInfo(ConnectionManager_OnNewConnectionStateInfo);
            }

            for (int nVisIdx = 0; nVisIdx < VizViewSingleton.VisualizationCount; nVisIdx++)
            {
                if (VizViewSingleton.IsVisualizerInitialized(nVisIdx))
                {
                    VizViewSingleton.GetVisualizer(nVisIdx).RemoveNewVizDataEvents();
                    VizViewSingleton.GetVisualizer(nVisIdx).RemoveNewStatisticDataEvents();
                }
            }
        }
        #endregion

        #region Timers
        /// <summary>
        /// A new DispatcherTimer is created stopped, so no tick fires until it is started. Its
        /// ticks run on the dispatcher of the thread that created it, so the handler may touch the
        /// controls directly.
        /// </summary>
        private void Init_Direct2DCtrls_IdleRefreshTimer()
        {
            Direct2DCtrls_IdleRefreshTimer = new DispatcherTimer();
            Direct2DCtrls_IdleRefreshTimer.Interval = Direct2DCtrls_IdleRefreshTimerInterval;
            Direct2DCtrls_IdleRefreshTimer.Tick -= Direct2DCtrls_IdleRefreshTimerTick;
            Direct2DCtrls_IdleRefreshTimer.Tick += Direct2DCtrls_IdleRefreshTimerTick;
        }

        /// <summary>
        /// Each tick redraws every visualization control, every COP control and both charts,
        /// whether or not new sensor data arrived since the last tick.
        /// </summary>
        private void Direct2DCtrls_IdleRefreshTimerTick(object sender, EventArgs e)
        {
            for (int nVisIdx = 0; nVisIdx < this.m_arrVisCtrls.Length; nVisIdx++)
            {
                m_arrVisCtrls[nVisIdx].UpdateContent();
            }

            for (int nVisIdx = 0; nVisIdx < this.m_arrCopCtrls.Length; nVisIdx++)
            {
                m_arrCopCtrls[nVisIdx].UpdateContent();
            }

            GaitProfileChartCtrl.UpdateContent();
            ChartPreviewCtrl.UpdateContent();
        }
        #endregion

        #region Update Layout

        /// <summary>
        /// Only Maximized and Normal trigger a relayout, because a minimized window has no size to
        /// fit. Queuing at Render priority runs the relayout after the state-change handling now in
        /// progress, instead of inside it.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (VisuPressApp.MainWindow.WindowState == WindowState.Maximized || VisuPressApp.MainWindow.WindowState == WindowState.Normal)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    OnUpdateContentSize();
                }, DispatcherPriority.Render);
            }
        }
        private void Content_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            OnUpdateContentSize();
        }

        /// <summary>
        /// Sizes the chart row from the window height, then splits the remaining width between the
        /// info boxes. Failures are logged rather than thrown back into the size event.
        /// </summary>
        public void OnUpdateContentSize()
        {
            try
            {

                int baseChartHeight = 720;
                int baseChartDisplayRowHeight = 100;

                Size actualContentSize = new Size(TackMainWindow.ActualWidth, TackMainWindow.ActualHeight + 30);
                // The row height scales 100 px per 720 px of (window height + 30), truncated to
                // int. For example, a window 690 high gives 720 and 100 px, and a window 1050 high
                // gives 1080 * 100 / 720 = 150 px.
                int pixelHeight = (int)(baseChartDisplayRowHeight * actualContentSize.Height / baseChartHeight);
                ChartDisplayRow.Height = new GridLength(pixelHeight);

                // Before the split view has been measured its width is 0. In that case only the
                // row height is set, because the widths below would come out zero or negative.
                if (SplitViewContent.ActualWidth <= 0)
                {
                    return;
                }

                var maxWidth = 0.0;
                var minWidth = 20.0;
                // With maxWidth at 0, each info box gets half of the split view width minus a 20
                // px gap, and the gap is dropped when the half is 20 or less. For example, width
                // 1000 gives 500 - 20 = 480 per box. Width 700 gives 330, but the MinWidth of 400
                // set below takes precedence in WPF layout, so the boxes stay 400 wide.
                var scrollBwidth = (SplitViewContent.ActualWidth - maxWidth) / 2;
                var MandMinInfoboxWidth = 400;
                if (scrollBwidth <= minWidth)
                {
                    minWidth = 0.0;
                }

                OverallFrameStatisticBox.Width = scrollBwidth - minWidth;
                CalibrationWizardBox.Width = scrollBwidth - minWidth;
                RemarksBox.Width = scrollBwidth - minWidth;

                OverallFrameStatisticBox.MinWidth = MandMinInfoboxWidth;
                CalibrationWizardBox.MinWidth = MandMinInfoboxWidth;
                RemarksBox.MinWidth = MandMinInfoboxWidth;

                // The margin column is sized to the same maxWidth used above, which is 0 here.
                ScrollbarMargin.Width = new GridLength(maxWidth);

                // The frame marker is positioned in layout coordinates, so it must be placed again
                // after the sizes change.
                SetFramePositionMarker(CurrentFrame);

                //since the one sided opacity (~100px) only updates when changing the main windows size, handle it now
                if (CopCtrls != null)
                {
                    for (int nVisIdx = 0; nVisIdx < this.m_arrCopCtrls.Length; nVisIdx++)
                    {
                        m_arrCopCtrls[nVisIdx].UpdateContent();
                    }
                }

                // Raising PropertyChanged makes the bindings read these label texts again after a
                // resize. This only happens while comparison statistics are displayed.
                if (ShowComparisionStatisticValues)
                {
                    NotifyPropertyChanged("MaxPressureLabelText");
                    NotifyPropertyChanged("MinPressureLabelText");
                    NotifyPropertyChanged("AvgPressureLabelText");
                    NotifyPropertyChanged("AvgPressureAreaLabelText");
                    NotifyPropertyChanged("AvgPressureAreaCM2LabelText");
                    NotifyPropertyChanged("TtlPressurePercentLabelText");
                    NotifyPropertyChanged("TtlFrontPressurePercentLabelText");
                    NotifyPropertyChanged("TtlBackPressurePercentLabelText");
                }
            }
            catch (Exception ex)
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
        /// A section counts as collapsed when its content row is not star-sized; the calibration
        /// section also counts as collapsed when its box is hidden. If only the remarks section is
        /// open, it takes the remaining space at 10* and the compare row shrinks to Auto. If both
        /// are open they share the space equally at 5* each, and in every other case both rows are
        /// Auto. Nothing changes until AnalyseTools has a measured height.
        /// </summary>
        private void UpdateInfoBoxHeights()
        {
            if (AnalyseTools.ActualHeight > 0)
            {

                bool bCalibrationCollapsed = !CompareRMBoxContentRow.Height.IsStar || CompareRMBoxVisibility == Visibility.Collapsed;
                bool bRemarksCollapsed = !RemarksContentRow.Height.IsStar;

                //Remarks wins
                if (bCalibrationCollapsed && !bRemarksCollapsed)
                {
                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = new GridLength(10, GridUnitType.Star);
                }
                //Cal wins
                else if (!bCalibrationCollapsed && bRemarksCollapsed)
                {
                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = GridLength.Auto;
                }
                else if (!bCalibrationCollapsed && !bRemarksCollapsed)
                {
                    CompareRowRight.Height = new GridLength(5, GridUnitType.Star);
                    RemarksRowRight.Height = new GridLength(5, GridUnitType.Star);
                }
                else if (bCalibrationCollapsed && bRemarksCollapsed)
                {
                    CompareRowRight.Height = GridLength.Auto;
                    RemarksRowRight.Height = GridLength.Auto;
                }
            }
        }

        #endregion

        #region Check

        /// <summary>
        /// Accepts a frame only when its length equals the configured matrix size of that sensor
        /// and the sensor has a horizontal position other than NA. For example, a 1024-cell sensor
        /// placed Left accepts 1024 values and rejects 1023. Any exception, such as an unknown
        /// index, is logged and the result is false.
        /// </summary>
        private bool CheckInputSizeForSensor(int clientIdx, int inputSize)
        {
            bool rc = false;

            // In None mode, when no play mode is starting, every frame is rejected before the
            // device set is consulted.
            if ((IsNoneModeRunning && StartingPlayMode == false) == true) return false;

            try
            {
                var recordSize = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).MatrixSize;
                if (inputSize == (int)recordSize && CurrentDeviceSetInfo.GetHorizontalPosition(clientIdx) != HorizontalPosition.NA)
                {
                    rc = true;
                }
                else
                {
                    rc = false;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException("CheckInputSizeForSensor() for sensor index: " + clientIdx.ToString() + " fails unexpected!", exception);
            }
            return rc;
        }

        /// <summary>
        /// true, when the input size is equals to visualization cell count
        /// </summary>
        private bool CheckInputSizeForVisualization(int visIdx, int inputSize)
        {
            bool rc = false;

            // Uses the same mode gate as the sensor check, so both checks reject input under the
            // same conditions.
            if ((IsNoneModeRunning && StartingPlayMode == false) == true) return false;

            try
            {
                // The comparison uses the cell count of the visualizer, not the sensor matrix
                // size, which matters when one sensor frame feeds several visualizations.
                var cellSize = (int)(VizViewSingleton.GetVisualizer(visIdx).VisualizationCellCount);
                if (inputSize == cellSize)
                {
                    rc = true;
                }
                else
                {
                    rc = false;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException("CheckInputSizeForVisualization() for visualization index: " + visIdx.ToString() + " fails unexpected!", exception);
            }
            return rc;
        }
        #endregion

        #region Sensor Specific Visualization Configuration
        /// <summary>
        /// for single sensor visualization
        /// </summary>
        private bool GetPositionSpecific_VisCtrl(int visIdx, out D2DVisualizationCtrlSensor visCtrl)
        {
            // The result is true only when the visualizer at visIdx is initialized and VisCtrls
            // holds a non-null control at that index. In every other case the out value is null.
            visCtrl = null;
            if (VizViewSingleton.IsVisualizerInitialized(visIdx))
            {
                visCtrl = VisCtrls[visIdx];
            }
            if (visCtrl == null) return false;
            return true;
        }

        /// <summary>
        /// The rendered image for a visualization is kept per index for mouse-over lookups. The
        /// image is stored only when that visualizer is initialized.
        /// </summary>
        private bool SetPositionSpecific_MouseOverBuffer(int visIdx, byte[] rawVisualizationRenderImage)
        {
            bool rc = false;
            if (VizViewSingleton.IsVisualizerInitialized(visIdx))
            {
                VisImageBuffer[visIdx] = rawVisualizationRenderImage;
            }
            return rc;
        }
        /// <summary>
        /// After a 1 ms yield, the max masspoint count for visIdx is set to 50. This happens only
        /// when the array exists and the index lies inside it.
        /// </summary>
        async private Task SetPositionSpecific_VisFPSInfo(int visIdx)
        {
            int newMaxMasspointCount = 50;
            await Task.Delay(1);
            if (this.MaxMasspointsSensor != null && visIdx >= 0 && visIdx < this.MaxMasspointsSensor.Length) MaxMasspointsSensor[visIdx] = newMaxMasspointCount;
        }
        async private Task SetPositionSpecific_DataFPSInfo(int visIdx)
        {
            await Task.Delay(1);
        }

        #endregion

        #region Visualization Handling

        /// <summary>
        /// The channel SoftwareRenderImageRaw sends ~21-27 messages per second. Maybe not all messages are necessary?!
        /// So filter the rendered frames by time or counter.
        /// </summary>
        /// <returns>returns true when the rendering process can accept the new sensor value for rendering</returns>
        private bool CheckRenderRate(int sensorIdx, int visIdx)
        {
            // A sensor index or visualization index outside its range rejects the frame before any
            // timing check is made.
            if (sensorIdx < 0 || sensorIdx >= ConnectionManager.Connection.Clients.ConnectionCount)    //invalid sensor client
            {
                return false;
            }
            if (visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount)    //invalid visualization input
            {
                return false;
            }
            // The sign of MaxRenderRateInMs selects the mode. A value of 0 rejects every frame, a
            // negative value accepts every frame, and a positive value throttles each
            // visualization separately below.
            if (MaxRenderRateInMs == 0)
            {
                return false;
            }
            if (MaxRenderRateInMs < 0)    //all frames will be drawn, set by config.
            {
                return true;
            }

            //MaxRenderRateInMs > 0 (Unlocked)
            lock (AsyncLockCheckRenderRate)
            {
                if (m_arrCheckRenderRateLastTicks == null)
                {    //needed in case the system is booted freshly
                    // The array is filled with the current tick. As a result, the first frame
                    // after initialization sees a difference of 0 and is dropped unless the limit
                    // is 0 or less.
                    m_arrCheckRenderRateLastTicks = VizViewSingleton.ResetArrayForAllVisualizations(Environment.TickCount);
                }
                // For example, with a limit of 40 ms and a last tick of 1000, a frame at 1030 is
                // dropped and counted. A frame at 1045 is accepted, stores 1045 and counts as
                // played. The int subtraction stays correct across a TickCount wrap, because C#
                // integer arithmetic is unchecked by default.
                if (Environment.TickCount - m_arrCheckRenderRateLastTicks[visIdx] >= this.MaxRenderRateInMs)
                {   //set new time stemp for this visIdx
                    m_arrCheckRenderRateLastTicks[visIdx] = Environment.TickCount;
                    PlayedFrames[visIdx]++;
                    return true;
                }
                else
                {
                    DroppedFrames[visIdx]++;
                }
            }
            return false;
        }

        /// <summary>
        /// Check value changes or the MinRenderRateInMs
        /// </summary>
        private bool CheckMustRender(int streamIdx, int streamVisIndex, float[] arrNewSensorValues)
        {
            // Stream indices are mapped to a flat visualization index. For example, with 4
            // visualizations and 2 sensors there are 2 per sensor, so stream 1 with streamVisIndex
            // 1 maps to visIdx 3.
            int visPerSensor = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            int visIdx = (streamIdx * visPerSensor) + streamVisIndex;

            if (streamIdx < 0 || streamIdx >= ConnectionManager.Connection.Clients.ConnectionCount)
            {
                return false;
            }
            if (visIdx < 0 || visIdx >= VizViewSingleton.VisualizationCount)
            {
                return false;
            }

            // Any visibility entry other than 0 for this stream visualization ends the check with
            // false, so no render is forced.
            if (m_VisDevVisibility[streamIdx][streamVisIndex] != 0)
            {
                return false;
            }

            lock (AsyncLockCheckRenderRate)
            {
                if (m_arrCheckMustRenderRateLastTicks == null)
                {    //needed in case the system is booted freshly
                    m_arrCheckMustRenderRateLastTicks = VizViewSingleton.ResetArrayForAllVisualizations(Environment.TickCount);
                }

                // When the cache is missing or the frame length changes, the cache is rebuilt for
                // all visualizations from a zero-filled array of the new length. A following frame
                // that is not all zeros then differs from it and renders.
                if(CachedLastSensorValues == null || this.CachedLastSensorValues.Length < visIdx || CachedLastSensorValues[visIdx] == null || CachedLastSensorValues[visIdx].Length != arrNewSensorValues.Length)
                {
                    CachedLastSensorValues = VizViewSingleton.ResetArrayForAllVisualizations(new float[arrNewSensorValues.Length]);
                }

                if (CachedLastSensorValues[visIdx] != null)
                {
                    // A frame renders when its values differ from the last rendered ones, or when
                    // MinRenderRateInMs has passed since this visualization last rendered. With a
                    // minimum of 500 ms, identical frames arriving every 100 ms still refresh
                    // roughly every 500 ms.
                    if (!CachedLastSensorValues[visIdx].SequenceEqual(arrNewSensorValues) || Environment.TickCount - m_arrCheckMustRenderRateLastTicks[visIdx] >= this.MinRenderRateInMs)
                    {
                        m_arrCheckMustRenderRateLastTicks[visIdx] = Environment.TickCount;
                        // Array assignment stores the caller's array reference, not a copy. Later
                        // comparisons therefore see that array as it is at that time.
                        CachedLastSensorValues[visIdx] = arrNewSensorValues;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Data for Single Measurement

        /// <summary>
        /// When there is one visualization per sensor connection, the whole frame is returned
        /// unchanged as the same array. Otherwise a block of cellCount values is copied out for the
        /// requested stream visualization.
        /// </summary>
        private float[] GetVisSpecificValuesFromSensorValues(int streamIdx, int streamVisIndex, float[] sensorValues)
        {
            if ((int)CurrentDeviceSetInfo.SensorConnectionCount == VizViewSingleton.VisualizationCount)
            {
                return sensorValues;
            }

            int visPerSensor = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;
            int visIdx = (streamIdx * visPerSensor) + streamVisIndex;

            MeasuringComponents.SensorVisualizationBase vis = VizViewSingleton.GetVisualizer(visIdx);
            int cellCount = (int)vis.VisualizationCellCount;

            float[] visSensorValues = new float[cellCount];

            int startIndex = 0;
            // The block order depends on the sensor type. For the page's own sensor type, blocks
            // are taken from the end: with 2048 values and 1024 cells, streamVisIndex 0 starts at
            // 1024 and index 1 starts at 0. For other types, blocks run forward: index 0 starts at
            // 0 and index 1 starts at 1024.
            if (vis.SensorDataInfos.SensorTypeId == (int)ThisPage.VisuPressSensorType)
            {
                startIndex = sensorValues.Length - ((streamVisIndex + 1) * cellCount);
            }
            else
            {
                startIndex = streamVisIndex * cellCount;
            }

            // Buffer.BlockCopy works in bytes, so the start offset and the length are both
            // multiplied by sizeof(float).
            Buffer.BlockCopy(sensorValues, startIndex * sizeof(float), visSensorValues, 0, visSensorValues.Length * sizeof(float));

            return visSensorValues;
        }
        #endregion

        #region ConnectionManager_OnNewDataFromSensor
        /// <summary>
        /// This is the new framed data from the sensor but not rendered.
        /// The rendering depends on visualization events.
        /// This event only handle values, cop, mvt etc.
        /// </summary>
        /// <param name="nSensorConnectionIndex">sensor channel</param>
        private async Task<bool> ConnectionManager_OnNewRawDataFromSensor(int nSensorConnectionIndex, float[] arrNewSensorValuesRaw, int sensorDataLength, DateTime timeStamp)
        {
            // During a mode change the frame is ignored but still reported as handled with true.
            if (ChangingCurrentMode) return true;

            int visPerSensor = VizViewSingleton.VisualizationCount / (int)CurrentDeviceSetInfo.SensorConnectionCount;

            // A frame is processed only for a valid connection index, a defined sensor and a
            // matching matrix size. Anything else returns false without touching calibration,
            // recording or display.
            if (nSensorConnectionIndex >= 0 && nSensorConnectionIndex < ConnectionManager.Connection.Clients.ConnectionCount &&
                CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) && CheckInputSizeForSensor(nSensorConnectionIndex, arrNewSensorValuesRaw.Length))
            {
                // The disturbed flag is cleared once data flows and no connection is disturbed any
                // more. The change is made on the dispatcher because this handler can run off the
                // UI thread.
                if (this.ViewModeFlag_LiveDisturbed_Visibility == Visibility.Visible && !ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                {
                   
                   await Dispatcher.InvokeAsync(() =>
                   {
                       ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
                   });
                }

                //--------------------------------------------------
                //get working copy
                float[] arrNewSensorValuesRawFiltered = arrNewSensorValuesRaw.FilterNegativeValues<float>();

                //--------------------------------------------------
                //do calibration things
                if (m_eCalibrationState > PressureCalibrationState.Nothing && m_eCalibrationState < PressureCalibrationState.Finishing)
                {
                    // Calibration sees only the filtered frame, and only for states strictly
                    // between Nothing and Finishing.
                    SetupCalibration(m_eCalibrationState, arrNewSensorValuesRawFiltered, nSensorConnectionIndex);
                }


                //--------------------------------------------------
                //do recording tasks

                //don't record in any transition state caused by the user
                if (CurrentFastDataRecord != null && this.IsRecordModeRunning == true && IsFastDataRecordInitialized == true && IsRecordStopping == false && StartingPlayMode == false)
                {
                    //original, non tared value for record and analysing:
                    //original passed sensor data are always non tared values
                    CurrentFastDataRecord.AddFrameValues(nSensorConnectionIndex, arrNewSensorValuesRaw, timeStamp);

                    //add initial statistic for this frame
                    SensorThresholdParameters sensorThresholdParameters = CurrentFastDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters;
                    // Sensor area and thresholds come from the record's own device set, so the
                    // statistic matches the stored record rather than the current configuration.
                    uint sensorSurfaceAreaInMM2 = CurrentFastDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorSurfaceAreaInMM2;
                    // The statistic is built from the unfiltered raw frame, the same data that was
                    // just stored, and not from the display copy.
                    CurrentFastDataRecord.AddStatisticForFrame(nSensorConnectionIndex, new FrameStatistic(arrNewSensorValuesRaw, sensorThresholdParameters, sensorSurfaceAreaInMM2, null, -1), timeStamp);
                }

                //--------------------------------------------------
                //do tara - only for view when live measuring/viewing record
                if (this.IsLiveModeRunning == true || this.IsRecordModeRunning == true || IsPlayModeRunning == true)
                {
                    // Tare is applied only after recording, and only to the display copy, so
                    // stored frames and their statistics stay untared.
                    if (ShowTara)
                    {
                        //check for tared value and change the sensor value array
                        arrNewSensorValuesRawFiltered = CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.TaraSensorValues(arrNewSensorValuesRawFiltered);
                    }
                }

                //--------------------------------------------------
                //do visualization 
                //show raw and tared or only tared values

                bool bRendered0 = false;
                bool bRendered1 = false;

                // Allocated lazily with one slot per visualization.
                if (SensorValueRecordBuffer == null)
                {
                    SensorValueRecordBuffer = new float[VizViewSingleton.VisualizationCount][];
                }

                // The display values are kept per connection. The COP step below reads slots 0 and
                // 1, so the live COP stays undrawn until both connections have delivered a frame.
                LiveCopValuesRaw[nSensorConnectionIndex] = arrNewSensorValuesRawFiltered;

                int streamVisIndex = 0;

                // The options are built once and reused for every frame. Work is scheduled on the
                // concurrent side of a scheduler pair, with parallelism capped at the
                // visualization count.
                if (ParallelOptionsLive == null)
                {
                    ParallelOptionsLive = new ParallelOptions();

                    ConcurrentExclusiveSchedulerPair scp = new ConcurrentExclusiveSchedulerPair();
                    ParallelOptionsLive.CancellationToken = CancellationToken.None;
                    ParallelOptionsLive.TaskScheduler = scp.ConcurrentScheduler;
                    ParallelOptionsLive.MaxDegreeOfParallelism = VizViewSingleton.VisualizationCount;
                }


                // Each delegate makes its call only when streamVisIndex matches its slot. With the
                // value 0 set above, the first delegate calls
                // ConnectionManager_OnNewDataFromSensor with the latest display values of this
                // connection.
                Parallel.Invoke(ParallelOptionsLive,
                               async () => { if (streamVisIndex == 0) { bRendered0 = await ConnectionManager_OnNewDataFromSensor(nSensorConnectionIndex, streamVisIndex, LiveCopValuesRaw[nSensorConnectionIndex], LiveCopValuesRaw[nSensorConnectionIndex].Length, timeStamp); } },
                               async () => { if (streamVisIndex == 1) { bRendered1 = await ConnectionManager_OnNewDataFromSensor(nSensorConnectionIndex, streamVisIndex, LiveCopValuesRaw[nSensorConnectionIndex], LiveCopValuesRaw[nSensorConnectionIndex].Length, timeStamp); } }
                               );



                await Task.Delay(1);

                //--------------------------Cop Live Draw-----------------------------
                if (ShowLiveCop)
                {
                    // The combined COP needs the latest frames of both sensors, so it is skipped
                    // until both slots are filled.
                    if (LiveCopValuesRaw[0] != null && LiveCopValuesRaw[1] != null)
                    {
                        RenderLiveCop(LiveCopValuesRaw[0], LiveCopValuesRaw[1], timeStamp);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// These flags choose between trimming the masspoint history by elapsed time and trimming
        /// it by point count.
        /// </summary>
        public bool MaxMasspointsOnVisualizerDefinedByTime { get; protected set; }
        public bool MaxMasspointLiveCopDefinedByTime { get; protected set; }
        /// <summary>
        /// Computes one combined mass point from the frames of both sensors and appends it to the
        /// history of COP control 0. The trimmed history is then copied to LiveCopCache, and
        /// masspoints and the coordinate system are switched on. Any exception is logged and the
        /// frame's COP is skipped.
        /// </summary>
        private void RenderLiveCop(float[] valuesStreamVis0, float[] valuesStreamVis1, DateTime timeStamp)
        {
            try
            {
                if (CurrentDeviceSetInfo.IsSensorDataDefined(0) && CurrentDeviceSetInfo.IsSensorDataDefined(0))
                {
                    SensorThresholdParameters sensorThreshold0 = CurrentDeviceSetInfo.GetSensorDataByIndex(0).SensorThresholdParameters;
                    SensorThresholdParameters sensorThreshold1 = CurrentDeviceSetInfo.GetSensorDataByIndex(1).SensorThresholdParameters;
                    int copStreamIndex = 0;

                    HorizontalPosition horizontalPosition0 = CurrentDeviceSetInfo.GetHorizontalPosition(0);
                    HorizontalPosition horizontalPosition1 = CurrentDeviceSetInfo.GetHorizontalPosition(1);
                    bool horizontalSensorAlignment = false;

                    // The alignment flag is true only when sensor 0 is Right and sensor 1 is Left.
                    // All other position pairs keep it false.
                    if (horizontalPosition0 == HorizontalPosition.Right && horizontalPosition1 == HorizontalPosition.Left)
                    {
                        horizontalSensorAlignment = true;
                    }

                    Point? readedMassPoint = VizViewSingleton.FastCalculateCurrentMasspoint(copStreamIndex, valuesStreamVis0, valuesStreamVis1, sensorThreshold0, sensorThreshold1, horizontalSensorAlignment, false);

                    if (!readedMassPoint.HasValue)
                    {
                        // When no mass point can be computed, (-1, -1) is recorded instead. The
                        // history therefore still gains an entry and a timestamp for this frame.
                        readedMassPoint = new Point(-1, -1);
                    }

                    // The time or count limit comes from the application settings. The timestamp
                    // array is passed by ref so the trimming helper can update it together with
                    // the history.
                    if (MaxMasspointLiveCopDefinedByTime)
                    {
                        //get visualization limit from config
                        this.CopCtrls[copStreamIndex].MasspointHistory = HandleMasspointsByTime(ref CopMasspointTimestamps[copStreamIndex], CopCtrls[copStreamIndex].MasspointHistory,
                            timeStamp, new Point2F((float)readedMassPoint.Value.X, (float)readedMassPoint.Value.Y), Properties.Settings.Default.MaxMasspointsLiveCopTimeInMs);
                    }
                    else
                    {
                        this.CopCtrls[copStreamIndex].MasspointHistory = HandleMasspointsByCount(ref CopMasspointTimestamps[copStreamIndex], CopCtrls[copStreamIndex].MasspointHistory,
                            timeStamp, new Point2F((float)readedMassPoint.Value.X, (float)readedMassPoint.Value.Y), Properties.Settings.Default.MaxMasspointsLiveCopCount);
                    }

                    // ToArray copies the history, so the cache does not change when the control's
                    // history is replaced later.
                    LiveCopCache[copStreamIndex] = CopCtrls[copStreamIndex].MasspointHistory.ToArray();
                    CopCtrls[copStreamIndex].ShowMasspoints = true;


                    CopCtrls[copStreamIndex].ShowCoordinateSystem = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("RenderLiveCop(...) failed!", ex);
            }
        }
        #endregion

        /// <summary>
        /// Shows the disturbed-live flag. The flag is set on the dispatcher because this event can
        /// come from a communication thread; it is cleared again only in the raw-data handler.
        /// </summary>
        private async Task ConnectionManager_OnDisturbedCommunication(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType)
        {
            // Disturbance reports are ignored during a mode change.
            if (ChangingCurrentMode)
                return;

            await Dispatcher.InvokeAsync(() =>
            {
                if (ViewModeFlag_LiveDisturbed_Visibility == Visibility.Collapsed)
                    ViewModeFlag_LiveDisturbed_Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Keeps one progress line per connection and rebuilds the whole wait-screen message on
        /// each report. The message array is created lazily from the sender's connection count with
        /// empty strings, and reports for indices outside it are dropped.
        /// </summary>
        private async Task OnDownloadRecordProgress(FtdiCommunication.ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, String filename, int percentDone)
        {
            if (this.ProgressMessages == null && sender != null)
            {
                this.ProgressMessages = Helpers.ArrayHelper.CreateAndInitArray(Convert.ToInt32(sender.ConnectionCount), "");
            }

            if (nSensorConnectionIndex < 0 || nSensorConnectionIndex >= this.ProgressMessages.Length)
            {
                return;
            }

            string msg2 = "";
            NotifyWaitScreenAbort abort = null;
            // For multi-file downloads, each line gets a prefix with the 1-based index of the
            // current file and the total count, and the wait screen is given an abort callback.
            if (ThisPage.MultiFileRecordingAllowed && DownloadFileList != null && DownloadFileList.Count > 0)
            {
                abort = new NotifyWaitScreenAbort(FileDownloadAbortedByUser);
                msg2 = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), CurrentDownloadFileIndex + 1, DownloadFileList.Count);
            }

            string progressMessage = "";
            string distanceWarning = GetPageStringResource("DistanceWarningText") + Environment.NewLine;
            // ".bin~" must be tested before ".bin", because a name containing ".bin~" also
            // contains ".bin" and would otherwise get the normal read message.
            if (filename.Contains(".bin~"))
            {
                progressMessage += distanceWarning;
                ProgressMessages[nSensorConnectionIndex] = msg2 + string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordDataMissedPartsFromClient"), (nSensorConnectionIndex + 1), percentDone);
            }
            else if (filename.Contains(".bin"))
            {
                progressMessage += distanceWarning;
                ProgressMessages[nSensorConnectionIndex] = msg2 +
                    string.Format(
                        GetPageStringResource("WaitScreenMsg_ReadRecordDataFromClient"),
                        (nSensorConnectionIndex + 1),
                        percentDone);
            }
            else if (filename.Contains(".info"))
            {
                progressMessage += distanceWarning;
                ProgressMessages[nSensorConnectionIndex] = msg2 + string.Format(
                                    GetPageStringResource("WaitScreenMsg_ReadSensorInfoFromClient"),
                                    (nSensorConnectionIndex + 1),
                                    percentDone);
            }
            else if (filename.Contains(".tara"))
            {
                progressMessage += distanceWarning;
                ProgressMessages[nSensorConnectionIndex] = msg2 + string.Format(
                                    GetPageStringResource("WaitScreenMsg_ReadSensorTaraInfoFromClient"),
                                    (nSensorConnectionIndex + 1),
                                    percentDone);
            }
            else if (filename.Contains(".vprec"))
            {
                // Unlike the other known kinds, the record-data kind adds no distance warning.
                ProgressMessages[nSensorConnectionIndex] = msg2 + string.Format(
                                    GetPageStringResource("WaitScreenMsg_ReadSensorRecordDataFromClient"),
                                    (nSensorConnectionIndex + 1),
                                    percentDone);
            }
            else
            {
                // Any other file name replaces the whole message with one line, such as "File 2/5:
                // name (40%)", and skips the per-connection list.
                progressMessage = "File " + (CurrentDownloadFileIndex + 1).ToString() + "/" + (DownloadFileList.Count).ToString() + ": " + filename + " (" + percentDone.ToString() + "%)";

                await ChangeWaitScreenMessage(progressMessage, -1, abort);
                return;
            }


            // Starts from the distance warning, if any, and adds one line per connection.
            // Connections whose slot is still empty show the waiting text. For example, with 2
            // connections where the first is at 40% on a .bin file, the message is the warning,
            // then the first connection's line, then the waiting text for connection 2.
            for (int nMsgIdx = 0; nMsgIdx < ProgressMessages.Length; nMsgIdx++)
            {
                string singleMsg = ProgressMessages[nMsgIdx];
                if (singleMsg == "")  // client has still not started and waits
                {
                    progressMessage = progressMessage + msg2 + string.Format(GetPageStringResource("WaitText"), (nMsgIdx + 1));
                }
                else
                {
                    progressMessage += singleMsg;
                }
                progressMessage += Environment.NewLine;
            }
            await ChangeWaitScreenMessage(progressMessage, -1, abort);
        }

        #region Download Data From all for the Selected Device

        /// <summary>
        /// Every rendering flag is reset to false for all visualizations before the sensors are
        /// told to start transmitting.
        /// </summary>
        public void StartDataReading()
        {
            RenderingSensor = VizViewSingleton.ResetArrayForAllVisualizations(false);

            //enable sensors for data transmit
            ConnectionManager.Measure.StartDataReading();
        }
        #endregion

        /// <summary>
        /// PropertyChanged is raised on every set, even when the value is unchanged.
        /// </summary>
        public System.Windows.GridLength VizualizationBitmapHeight
        {
            set
            {
                this.m_VizBitmapHeight = value;
                NotifyPropertyChanged("VizualizationBitmapHeight");
            }
            get
            {
                return (this.m_VizBitmapHeight);
            }
        }
        /// <summary>
        /// Raises change notifications for the visibility and size bindings and refreshes the IMU
        /// data. VisuOriginalWidth is reset before the COP spacer width is recalculated.
        /// </summary>
        private void RefreshCompleteVisDev()
        {
            NotifyPropertyChanged("LeftVisVisibility");
            NotifyPropertyChanged("RightVisVisibility");
            NotifyPropertyChanged("VisMaxHeight");
            NotifyPropertyChanged("VisMaxWidth");

            UpdateIMUData();

            VisuOriginalWidth = -1;
            CalculateCopSpacerWidth();
        }

        private void SetCompleteVisDevVisible()
        {
            this.LeftVisVisibility = System.Windows.Visibility.Visible;
            this.RightVisVisibility = System.Windows.Visibility.Visible;
        }
    }
}
