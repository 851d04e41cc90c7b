/*
 * This part of the measurement page switches between the Live, Play, Record and None view modes
 * and turns device, visualizer and mode state into bindable visibility, size and tooltip values.
 * SetCurrentMode is the central path: it ends a running recording or playback, starts the
 * requested mode, sets the matching flags and tooltips on success, and only then stores the new
 * mode. For modes other than Play it also rebuilds the visualization after storing the mode. The
 * command-bar click handlers share AsyncCmdBarBtnLock and IsAsyncCmdBarBtnClickFinished, so only
 * one of their asynchronous actions runs at a time. GenerateCOPSensorCoordinateMapping pairs the
 * visualizers two per COP control to size each control and build its left/right coordinate
 * mapping.
 */
namespace VisuPress.PlantaPress {
    using Direct2D.Controls.Charts;
    using Direct2D.Controls.PressureVisualization;
    using FtdiCommunication.MatrixSensor.Pressure;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    
    
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, Talmevio.AppConstructionKit.AppPage.ITranslation, Talmevio.AppConstructionKit.AppPage.ILoadFiles, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportDataVisualizationPlugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportGeneralStatisticDataPlugin, VisuPressPlugins.ISupportPageMenuIntegrationPlugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin {
        
        /// <summary>
        /// Returns the stored value m_VisDevVisibility[0][0] only when device slot 0 or slot 1 is
        /// placed on the left. With no device set, or no left device, it returns Hidden. The setter
        /// stores the value whatever the positions are, so a value that was just set can still read
        /// back as Hidden.
        /// </summary>
        public Visibility LeftVisVisibility {
            get {
                if ((CurrentDeviceSetInfo != null)) {
                    if (((CurrentDeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Left) 
                                || (CurrentDeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Left))) {
                        return this.m_VisDevVisibility[0][0];
                    }
                }
                
                return Visibility.Hidden;
            }
            set {
                this.m_VisDevVisibility[0][0] = value;
                this.NotifyPropertyChanged("LeftVisVisibility");
            }
        }
        
        /// <summary>
        /// Mirrors LeftVisVisibility for the right side, using m_VisDevVisibility[1][0] and
        /// HorizontalPosition.Right. It returns Hidden when no device set exists or neither slot is
        /// on the right.
        /// </summary>
        public Visibility RightVisVisibility {
            get {
                if ((CurrentDeviceSetInfo != null)) {
                    if (((CurrentDeviceSetInfo.GetHorizontalPosition(0) == HorizontalPosition.Right) 
                                || (CurrentDeviceSetInfo.GetHorizontalPosition(1) == HorizontalPosition.Right))) {
                        return this.m_VisDevVisibility[1][0];
                    }
                }
                
                return Visibility.Hidden;
            }
            set {
                this.m_VisDevVisibility[1][0] = value;
                this.NotifyPropertyChanged("RightVisVisibility");
            }
        }
        
        /// <summary>
        /// The height comes from the first available source, and the sources are not compared with
        /// each other. The order is visualizer 0, then visualizer 1, then the render size of the
        /// device set's sensor parameter variant, and 0 when none is available. For example, if
        /// visualizer 0 is 300 high and visualizer 1 is 400 high, the result is 300.
        /// </summary>
        public double VisMaxHeight {
            get {
                double num = 0;
                // A visualizer counts only when the singleton reports it as initialized and the
                // visualizer's own IsInitialized is also true. If either is false, the next source
                // is tried.
                if ((this.VizViewSingleton.IsVisualizerInitialized(0) 
                            && this.VizViewSingleton.GetVisualizer(0).IsInitialized)) {
                    num = this.VizViewSingleton.GetVisualizer(0).VisualizationImageSize.Height;
                }
                else {
                    if ((this.VizViewSingleton.IsVisualizerInitialized(1) 
                                && this.VizViewSingleton.GetVisualizer(1).IsInitialized)) {
                        num = this.VizViewSingleton.GetVisualizer(1).VisualizationImageSize.Height;
                    }
                    else {
                        // This is the fallback used before any visualizer is ready, so bindings
                        // get a size from the sensor parameters instead of 0.
                        if ((this.CurrentDeviceSetInfo != null)) {
                            MatrixSensorDeviceParametersBase MaxSizeDevPara = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant();
                            if ((MaxSizeDevPara != null)) {
                                num = MaxSizeDevPara.Sensor.RenderParameter.VisualizationRenderSize.Height;
                            }
                        }
                    }
                }
                
                return num;
            }
        }
        
        /// <summary>
        /// Uses the same sources in the same order as VisMaxHeight, so both values come from the
        /// same source as long as the state does not change between the two reads.
        /// </summary>
        public double VisMaxWidth {
            get {
                double num = 0;
                if ((this.VizViewSingleton.IsVisualizerInitialized(0) 
                            && this.VizViewSingleton.GetVisualizer(0).IsInitialized)) {
                    num = this.VizViewSingleton.GetVisualizer(0).VisualizationImageSize.Width;
                }
                else {
                    if ((this.VizViewSingleton.IsVisualizerInitialized(1) 
                                && this.VizViewSingleton.GetVisualizer(1).IsInitialized)) {
                        num = this.VizViewSingleton.GetVisualizer(1).VisualizationImageSize.Width;
                    }
                    else {
                        if ((this.CurrentDeviceSetInfo != null)) {
                            MatrixSensorDeviceParametersBase MaxSizeDevPara = this.CurrentDeviceSetInfo.GetSensorDeviceParameterVariant();
                            if ((MaxSizeDevPara != null)) {
                                num = MaxSizeDevPara.Sensor.RenderParameter.VisualizationRenderSize.Width;
                            }
                        }
                    }
                }
                
                return num;
            }
        }

        public byte[][] VisImageBuffer {
            get;
            set;
        }

        public Byte[] HeatMapRampBuffer {
            get;
            set;
        }
        
        public float[][] SensorValueRecordBuffer {
            get;
            set;
        }
        
        /// <summary>
        /// A read-only view of streamLengthInFrames that raises no change notification, so bindings
        /// must be refreshed some other way when the stream length changes.
        /// </summary>
        public ulong StreamLengthInFrames {
            get {
                return this.streamLengthInFrames;
            }
        }
        
        /// <summary>
        /// The setter notifies even when the value does not change. SetCurrentMode assigns it only
        /// after the new mode has started successfully, so it always holds the last mode that
        /// actually started.
        /// </summary>
        public override VisualizationMode CurrentVisualizationMode {
            get {
                return this.m_CurrentVisualizationMode;
            }
            set {
                this.m_CurrentVisualizationMode = value;
                this.NotifyPropertyChanged("CurrentVisualizationMode");
            }
        }

        /// <summary>
        /// The value is stored at once, but the matching UI changes are queued on the dispatcher at
        /// Render priority and are not awaited. They therefore take effect after the setter
        /// returns, and the setter can be called from any thread. Play hides both flag marker
        /// canvases and shows the play flag. Pause shows the canvases and the pause flag. Any other
        /// value hides the canvases and collapses both flags. No notification is raised for
        /// CurrentPlayMode itself.
        /// </summary>
        public PlayMode CurrentPlayMode {
            get {
                return this.currentPlayMode;
            }
            set {
                this.currentPlayMode = value;
                if ((this.currentPlayMode == PlayMode.Play)) {
                    _ = this.Dispatcher.InvokeAsync(new Action(() => {
                        this.FlagMarkerCanvasLeft.Visibility = Visibility.Hidden;
                        this.FlagMarkerCanvasRight.Visibility = Visibility.Hidden;
                        this.PlayModeFlag_Play_Visibility = Visibility.Visible;
                        this.PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                    }), DispatcherPriority.Render);
                }
                else {
                    if ((this.currentPlayMode == PlayMode.Pause)) {
                        _ = this.Dispatcher.InvokeAsync(new Action(() => {
                            this.FlagMarkerCanvasLeft.Visibility = Visibility.Visible;
                            this.FlagMarkerCanvasRight.Visibility = Visibility.Visible;
                            this.PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                            this.PlayModeFlag_Pause_Visibility = Visibility.Visible;
                        }), DispatcherPriority.Render);
                    }
                    else {
                        _ = this.Dispatcher.InvokeAsync(new Action(() => {
                            this.FlagMarkerCanvasLeft.Visibility = Visibility.Hidden;
                            this.FlagMarkerCanvasRight.Visibility = Visibility.Hidden;
                            this.PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                            this.PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                        }), DispatcherPriority.Render);
                    }
                }
            }
        }

        /// <summary>
        /// Makes exactly one of the four calibration flag visibilities Visible for each known flag,
        /// and collapses all four for any other value. Unlike CurrentPlayMode, this runs
        /// synchronously on the caller's thread. Afterwards it notifies IsTaraSet and
        /// SwitchTaraButtonLabel_Text, because those depend on the calibration state, but it does
        /// not notify CurrentCalibrationFlag itself.
        /// </summary>
        public CalibrationFlag CurrentCalibrationFlag {
            get {
                return this.currentCalibrationFlag;
            }
            set {
                this.currentCalibrationFlag = value;
                if ((this.currentCalibrationFlag == CalibrationFlag.IsCalibrated)) {
                    this.CalibrationFlag_IsCalibrated_Visibility = Visibility.Visible;
                    this.CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                    this.CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                    this.CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                }
                else {
                    if ((this.currentCalibrationFlag == CalibrationFlag.IsNotCalibrated)) {
                        this.CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                        this.CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Visible;
                        this.CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                        this.CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                    }
                    else {
                        if ((this.currentCalibrationFlag == CalibrationFlag.WasCalibrated)) {
                            this.CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                            this.CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                            this.CalibrationFlag_WasCalibrated_Visibility = Visibility.Visible;
                            this.CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                        }
                        else {
                            if ((this.currentCalibrationFlag == CalibrationFlag.WasNotCalibrated)) {
                                this.CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Visible;
                            }
                            else {
                                this.CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                                this.CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }

                this.NotifyPropertyChanged("IsTaraSet");
                this.NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
            }
        }

        /// <summary>
        /// Converts the device set's calibration status into the "Was" flags, never the "Is" flags,
        /// and keeps the tara display in step: shown when calibrated, hidden when not.
        /// SetShowTaraAsync is called only when m_bShowTara differs from the target, so repeated
        /// calls do nothing extra. CurrentDeviceSetInfo must be non-null, because it is read
        /// without a check.
        /// </summary>
        private async Task SetCurrentCalibrationFlagAsync()
        {
            if (CurrentDeviceSetInfo.SensorThresholdsAreCalibrated)
            {
                CurrentCalibrationFlag = CalibrationFlag.WasCalibrated;
                if (m_bShowTara == false)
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
        
        /// <summary>
        /// The setters here and in SwitchedHorizontalPosition notify on every assignment, including
        /// when the value is the same.
        /// </summary>
        public bool MixedHorizontalPosition {
            get {
                return this.m_bMixedHorizontalPosition;
            }
            set {
                this.m_bMixedHorizontalPosition = value;
                this.NotifyPropertyChanged("MixedHorizontalPosition");
            }
        }
        
        public bool SwitchedHorizontalPosition {
            get {
                return this.m_bSwitchedHorizontalPosition;
            }
            set {
                this.m_bSwitchedHorizontalPosition = value;
                this.NotifyPropertyChanged("SwitchedHorizontalPosition");
            }
        }
        
        /// <summary>
        /// Returns the mode in effect after the call, which can differ from the one requested. If
        /// the requested mode fails to start, CurrentVisualizationMode keeps its old value and that
        /// value is returned. ChangingCurrentMode stays true for the whole call and is cleared in
        /// the finally block, even when an exception is thrown.
        /// </summary>
        public async Task<VisualizationMode> SetCurrentMode(VisualizationMode newMode) {
            this.ChangingCurrentMode = true;
            try {
                bool bSuccess = false;
                try {
                    // Leaving Record for Play, or any change while DownloadingRecord is set, stops
                    // the recording first. If stopping fails, the target becomes Live when
                    // multi-file recording is allowed, and None otherwise. For example, a Record
                    // to Play request whose stop fails, with multi-file recording allowed, goes on
                    // to start Live instead.
                    if ((((this.CurrentVisualizationMode == VisualizationMode.Record) 
                                    && (newMode == VisualizationMode.Play)) 
                                    || this.DownloadingRecord)) {
                        bool bStopRecordSuccess = await this.StopRecordMode();
                        this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                        if ((bStopRecordSuccess == false)) {
                            if ((ThisPage.MultiFileRecordingAllowed == true)) {
                                newMode = VisualizationMode.Live;
                            }
                            else {
                                newMode = VisualizationMode.None;
                            }
                        }
                    }

                    // Leaving Play clears the statistic row highlighting for both index 0 and
                    // index 1, and stops playback if it is still running, before the next mode
                    // starts.
                    if ((this.CurrentVisualizationMode == VisualizationMode.Play)
                                    && (newMode != VisualizationMode.Play)) {
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

                        if (IsPlaying) {
                            await StopDataPlaying();
                        }
                    }
                    
                    // Both tooltips are reset to their inactive text. Only a successful Live or
                    // Play start switches its own tooltip to the active text, so a failed start or
                    // any other mode leaves both inactive.
                    this.LiveViewButtonToolTipText = Properties.PlantaPressMeasurementPage.LiveViewButtonToolTip_Content;
                    this.HistoryViewButtonToolTipText = Properties.PlantaPressMeasurementPage.HistoryViewButtonToolTip_Content;

                    switch (newMode) {
                        case VisualizationMode.Live:
                            // StartingLiveMode brackets StartLiveMode, and the page stays hidden
                            // while the start runs. The image tooltips are unsubscribed whether or
                            // not the start succeeds.
                            this.StartingLiveMode = true;
                            this.VisualizationPage_Visibility = Visibility.Hidden;
                            DownloadingRecord = false;
                            bSuccess = await this.StartLiveMode();
                            this.UnsubscribeTooltipsToImageEvents();
                            if (bSuccess) {
                                this.LiveViewButtonToolTipText = Properties.PlantaPressMeasurementPage.LiveViewButtonToolTip_ContentIfActive;
                                this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                                this.VisualizationPage_Visibility = Visibility.Visible;
                                this.LiveControlVisibility = Visibility.Visible;
                                this.FileDescriptionVisibility = Visibility.Visible;
                                this.ViewModeFlag_Live_Visibility = Visibility.Visible;
                                this.ViewModeFlag_Play_Visibility = Visibility.Collapsed;
                                this.ViewModeFlag_Record_Visibility = Visibility.Collapsed;
                                this.PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                                this.PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                                this.RSSIFlag_Visibility = Visibility.Visible;
                                this.SOCIFlag_Visibility = Visibility.Visible;
                                this.ShowCmdBarStatusFlags();
                            }
                            else {
                                // On failure, the live controls, the page and the command-bar
                                // status flags are hidden, but the stored mode is left as it was.
                                this.LiveControlVisibility = Visibility.Collapsed;
                                this.VisualizationPage_Visibility = Visibility.Collapsed;
                                this.HideCmdBarStatusFlags();
                            }

                            this.StartingLiveMode = false;
                            break;
                        case VisualizationMode.Play:
                            // Play rebuilds the visualization before StartPlayMode runs. For this
                            // reason, the rebuild after a successful start is skipped for Play
                            // further down, so it does not happen twice.
                            this.StartingPlayMode = true;
                            this.VisualizationPage_Visibility = Visibility.Hidden;
                            DownloadingRecord = false;
                            await this.ReInitVisualisation();
                            bSuccess = await this.StartPlayMode();
                            if (bSuccess) {
                                this.HistoryViewButtonToolTipText = Properties.PlantaPressMeasurementPage.HistoryViewButtonToolTip_ContentIfActive;
                                this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                                this.SubscribeTooltipsToImageEvents();
                                this.VisualizationPage_Visibility = Visibility.Visible;
                                this.LiveControlVisibility = Visibility.Collapsed;
                                this.FileDescriptionVisibility = Visibility.Visible;
                                this.ViewModeFlag_Live_Visibility = Visibility.Collapsed;
                                this.ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
                                this.ViewModeFlag_Play_Visibility = Visibility.Visible;
                                this.ViewModeFlag_Record_Visibility = Visibility.Collapsed;
                                this.RSSIFlag_Visibility = Visibility.Collapsed;
                                this.SOCIFlag_Visibility = Visibility.Collapsed;
                                this.ShowCmdBarStatusFlags();
                                // When comparison mode is running, its GUI is updated before
                                // RestoreSetFlagMode restores the flag markers.
                                if (VisuPressApp.IsComparisionModeRunning)
                                {
                                    await VisuPressApp.UpdateGuiForStartComparision();
                                }
                                this.RestoreSetFlagMode();
                            }
                            else {
                                this.UnsubscribeTooltipsToImageEvents();
                                this.VisualizationPage_Visibility = Visibility.Collapsed;
                                this.LiveControlVisibility = Visibility.Collapsed;
                                this.HideCmdBarStatusFlags();
                            }

                            // The gait profile and chart preview are redrawn after every Play
                            // attempt, whether it succeeded or failed.
                            this.GaitProfileCanvas.InvalidateVisual();
                            this.GaitProfileChartCtrl.UpdateContent();

                            this.ChartPreviewCanvas.InvalidateVisual();
                            this.ChartPreviewCtrl.UpdateContent();

                            this.StartingPlayMode = false;
                            break;
                        case VisualizationMode.Record:
                            // Record sets no Starting flag and does not hide the page before
                            // starting. The record button tooltip is notified in both the success
                            // and the failure branch.
                            this.DownloadingRecord = false;
                            bSuccess = await this.StartRecordMode();
                            this.UnsubscribeTooltipsToImageEvents();
                            if (bSuccess) {
                                this.VisualizationPage_Visibility = Visibility.Visible;
                                this.LiveControlVisibility = Visibility.Visible;
                                this.FileDescriptionVisibility = Visibility.Visible;
                                this.ViewModeFlag_Live_Visibility = Visibility.Collapsed;
                                this.ViewModeFlag_Play_Visibility = Visibility.Collapsed;
                                this.ViewModeFlag_Record_Visibility = Visibility.Visible;
                                this.PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                                this.PlayModeFlag_Play_Visibility = Visibility.Collapsed;
                                this.RSSIFlag_Visibility = Visibility.Visible;
                                this.SOCIFlag_Visibility = Visibility.Visible;
                                this.ShowCmdBarStatusFlags();
                                this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                            }
                            else {
                                this.VisualizationPage_Visibility = Visibility.Collapsed;
                                this.LiveControlVisibility = Visibility.Collapsed;
                                this.HideCmdBarStatusFlags();
                                this.NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                            }

                            break;
                        case VisualizationMode.None:
                        // None and any unlisted value end up here. The measurement frequency, file
                        // description and live controls are collapsed before StartNoneMode runs,
                        // whatever its result.
                        default:
                            this.MeasureFreq_Visibility = Visibility.Collapsed;
                            this.FileDescriptionVisibility = Visibility.Collapsed;
                            this.LiveControlVisibility = Visibility.Collapsed;
                            this.DownloadingRecord = false;
                            this.StartingNoneMode = true;
                            bSuccess = await this.StartNoneMode();
                            this.UnsubscribeTooltipsToImageEvents();
                            this.StartingNoneMode = false;
                            break;
                    }
                }
                catch (Exception ex) {
                    await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while changing mode!", ex);
                }

                try {
                    // The new mode is stored only after a successful start. Every mode except Play
                    // then rebuilds the visualization and updates the pressure unit.
                    if (bSuccess) {
                        this.CurrentVisualizationMode = newMode;
                        if ((this.CurrentVisualizationMode != VisualizationMode.Play)) {
                            await this.ReInitVisualisation();
                            this.UpdatePressureUnit();
                        }
                    }
                }
                catch (Exception ex) {
                    await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while reinitialize visualization!", ex);
                }

                // These notifications are raised whether the change succeeded or not, so the
                // bindings show whatever mode is current at this point.
                this.NotifyPropertyChanged("FileDescriptionVisibility");
                this.NotifyPropertyChanged("IsFileDescriptionEnabled");
                this.NotifyPropertyChanged("IsNotDisplayValues");
                this.NotifyPropertyChanged("LiveToolsVisibility");
                this.NotifyPropertyChanged("IsTaraSet");
                this.NotifyPropertyChanged("SwitchTaraButtonLabel_Text");
                this.NotifyPropertyChanged("CloseLiveViewButtonVisibility");

                this.UpdateLiveMarkerHintVisibility();
            }
            catch (Exception ex) {
                await VisuPress.Logging.Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected!", ex);
            }
            finally {
                this.ChangingCurrentMode = false;
                // Whenever the mode after the call is Play, the player is moved to frame 1 and
                // then back to the start, with a 200 ms wait before each step, on the dispatcher.
                // This also happens when Play was already current and another mode failed to
                // start, because the mode then stays Play.
                if (IsPlayModeRunning)
                {
                    await Dispatcher.Invoke(async () =>
                    {
                        await Task.Delay(200);
                        await SetPlayerToFrame(1);
                        await Task.Delay(200);
                        await ResetPlayerToStart(true);
                    }, DispatcherPriority.Normal);
                }
            }

            return this.CurrentVisualizationMode;
        }

        /// <summary>
        /// This and the other Is…ModeRunning properties are computed from CurrentVisualizationMode
        /// and raise no notifications of their own. RecordDataButton_Click notifies
        /// IsRecordModeRunning explicitly.
        /// </summary>
        public bool IsLiveModeRunning {
            get {
                return this.CurrentVisualizationMode.Equals(VisualizationMode.Live);
            }
        }
        
        public bool IsPlayModeRunning {
            get {
                return this.CurrentVisualizationMode.Equals(VisualizationMode.Play);
            }
        }
        
        public bool IsRecordModeRunning {
            get {
                return this.CurrentVisualizationMode.Equals(VisualizationMode.Record);
            }
        }
        
        public bool IsNoneModeRunning {
            get {
                return this.CurrentVisualizationMode.Equals(VisualizationMode.None);
            }
        }
        
        /// <summary>
        /// COP control i uses visualizers 2i and 2i+1, swapped when switchedHorizontalPosition is
        /// true. For example, for i = 1 the pair is 2 and 3, or 3 then 2 when swapped. The render
        /// width is the original spacer width plus the widths of the initialized visualizers, and
        /// the render height is the tallest of them. For example, a spacer of 20 with widths 100
        /// and 120 and heights 300 and 280 gives 240 × 300. An uninitialized visualizer adds
        /// nothing, and the (int) casts truncate any fractions.
        /// </summary>
        private void GenerateCOPSensorCoordinateMapping(bool switchedHorizontalPosition) {
            for (int i = 0; (i < this.m_arrCopCtrls.Length); i++) {
                int VisIndexFirst = (i * 2);
                int VisIndexSecond = ((i 
                            * 2) 
                            + 1);
                if (switchedHorizontalPosition) {
                    int tmp = VisIndexFirst;
                    VisIndexFirst = VisIndexSecond;
                    VisIndexSecond = tmp;
                }
                
                // The control's current canvas size is passed to the coordinate mapping below as
                // the maximum size available.
                System.Windows.Size ctrlMaxSize = new System.Windows.Size(CopCtrls[i].CanvasSize.Width, ((double)(CopCtrls[i].CanvasSize.Height)));
                double visOriginalWidthMax = m_OriginalCopSpacerWidth;
                double visOriginalHeightMax = 0;
                if (this.VizViewSingleton.IsVisualizerInitialized(VisIndexFirst)) {
                    visOriginalWidthMax += this.VizViewSingleton.GetVisualizer(VisIndexFirst).VisualizationImageSize.Width;
                    visOriginalHeightMax = Math.Max(visOriginalHeightMax, this.VizViewSingleton.GetVisualizer(VisIndexFirst).VisualizationImageSize.Height);
                }
                
                if (this.VizViewSingleton.IsVisualizerInitialized(VisIndexSecond)) {
                    visOriginalWidthMax += this.VizViewSingleton.GetVisualizer(VisIndexSecond).VisualizationImageSize.Width;
                    visOriginalHeightMax = Math.Max(visOriginalHeightMax, this.VizViewSingleton.GetVisualizer(VisIndexSecond).VisualizationImageSize.Height);

                }
                
                this.CopCtrls[i].RenderWidth = ((int)(visOriginalWidthMax));
                this.CopCtrls[i].RenderHeight = ((int)(visOriginalHeightMax));
                // The mapping uses the same pair order, the same spacer width and the same swap
                // flag as the size calculation above, so the sizes and coordinates stay
                // consistent.
                this.VizViewSingleton.GenerateLeftRightSensorCoordinateMapping(i, VisIndexFirst, VisIndexSecond, m_OriginalCopSpacerWidth, ctrlMaxSize, switchedHorizontalPosition);
            }
        }

        private void CalibrateButton_Click(object sender, RoutedEventArgs e)
        {
            StartNewTaraDialog();
        }

        /// <summary>
        /// Awaits the CSV export. A false result is only written to the log, and no message is
        /// shown to the user here.
        /// </summary>
        private async void ExportCsvDataButton_Click(object sender, RoutedEventArgs e)
        {
            bool bSuccess = await this.StartCsvExport();
            
            if (!bSuccess)
                VisuPress.Logging.Logger.LogError("StartCsvExport() failed!");
        }

        /// <summary>
        /// Works the same way as the CSV handler, but for the record export.
        /// </summary>
        private async void ExportRecDataButton_Click(object sender, RoutedEventArgs e)
        {
            bool bSuccess = await this.StartRecExport();
            
            if (!bSuccess)
                VisuPress.Logging.Logger.LogError("StartRecExport() failed!");
        }
        
        public string LiveViewButtonToolTipText
        {
            get
            {
                return this.m_strLiveViewButtonToolTipText;
            }
            set
            {
                this.m_strLiveViewButtonToolTipText = value;
                this.NotifyPropertyChanged("LiveViewButtonToolTipText");
            }
        }
        
        /// <summary>
        /// The check and the setting of IsAsyncCmdBarBtnClickFinished happen inside the lock,
        /// because a lock cannot be held across an await. While an earlier command-bar action is
        /// still running, a new click returns at once. That early return happens before the try
        /// block, so the rejected click does not clear the flag the running action still relies on.
        /// </summary>
        private async void LiveViewButton_Click(object sender, RoutedEventArgs e) {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                IsAsyncCmdBarBtnClickFinished = false;                     
            }
            try
            {
                // The page and the device set label are hidden first. UpdateLayout forces a layout
                // pass so the label is collapsed before the awaited work begins.
                this.VisualizationPage_Visibility = Visibility.Hidden;
                this.DeviceSetLabel.Visibility = Visibility.Collapsed;
                this.DeviceSetLabel.UpdateLayout();

                // A new connection selection starts when already in Live mode, or when a restore
                // of the session fails, as on the SeatMat page. When the restore succeeds, nothing
                // more happens.
                if ((this.CurrentVisualizationMode == VisualizationMode.Live) 
                            || (await this.TryRestoreConnectionSession(false) == false)) 
                {
                    // The wait screen is shown before the connection selection starts. When the
                    // page is already in Live mode, no restore is attempted, because the ||
                    // operator stops at the first true condition.
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingLiveView"));
                    await this.StartConnectionSelection(false);
                }
            }
            catch (Exception ex)
            {
                // The wait screen may still be open when the exception is thrown, so it is hidden
                // before the exception is logged.
                HideWaitScreen(false);
                await VisuPress.Logging.Logger.LogExceptionAsync("LiveViewButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }
        
        public string HistoryViewButtonToolTipText
        {
            get
            {
                return this.m_strHistoryViewButtonToolTipText;
            }
            set
            {
                this.m_strHistoryViewButtonToolTipText = value;
                this.NotifyPropertyChanged("HistoryViewButtonToolTipText");
            }
        }
        
        /// <summary>
        /// Acts only in Live, None or Play mode, so a click during Record does nothing. A running
        /// playback, or the live data reading, is stopped behind a wait screen first. For Live,
        /// listening is cancelled before the reading is stopped. The record selection opens only
        /// when InitRecordList(true) succeeds.
        /// </summary>
        private async void HistoryViewButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                IsAsyncCmdBarBtnClickFinished = false;
            }
            try
            {
                if ((this.IsLiveModeRunning
                            || (this.IsNoneModeRunning || this.IsPlayModeRunning))) {

                    if (IsPlayModeRunning)
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingHistoryView_IfActive"));
                        await this.StopDataPlaying();
                    }
                    else if (IsLiveModeRunning)
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_EndLiveView"));
                        ConnectionManager.Measure.CancelListeningData();
                        await ConnectionManager.Measure.StopDataReading();
                    }

                    // Called in every mode this branch handles, including None, where no wait
                    // screen was opened above.
                    HideWaitScreen();

                    if (await this.InitRecordList(true))
                    {
                        this.StartRecordSelection();
                    }
                }
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }            
        }

        /// <summary>
        /// Uses the same single-action gate as the other command-bar buttons.
        /// </summary>
        private async void RecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                IsAsyncCmdBarBtnClickFinished = false;
            }
            try
            {
                // When the option part of the button was clicked, the record option flyout is
                // toggled instead of changing mode. While it is open, the scan rate flyout is
                // closed and its button is disabled, so only one of the two flyouts is open at a
                // time. Closing the record option flyout clears the option-click flag and enables
                // the scan rate button again.
                if (IsRecordButtonOptionClicked)
                {
                    if (RecordButtonOption_Flyout.IsOpen)
                    {
                        RecordButtonOption_Flyout.IsOpen = false;
                        IsRecordButtonOptionClicked = false;
                        ScanRateOptionButton_IsEnabled = true;
                    }
                    else
                    {
                        RecordButtonOption_Flyout.IsOpen = true;

                        if (ScanRateOption_Flyout.IsOpen) { ScanRateOption_Flyout.IsOpen = false; }
                        ScanRateOptionButton_IsEnabled = false;
                    }
                }
                else
                {
                    // Recording starts only from Live and stops only while recording. In None or
                    // Play mode a plain click does nothing.
                    if (!IsRecordModeRunning && IsLiveModeRunning)
                    {
                        await DoStartingRecord();
                    }
                    else if (IsRecordModeRunning)
                    {
                        await DoStopRunningRecord();
                    }
                }
            }
            catch (Exception ex)
            {
                this.HideWaitScreen();
                await VisuPress.Logging.Logger.LogExceptionAsync("RecordDataButton_Click() failed!", ex);
            }
            finally
            {
                // The gate is released and the record tooltip and IsRecordModeRunning are
                // refreshed even after an exception, because IsRecordModeRunning raises no
                // notification of its own.
                IsAsyncCmdBarBtnClickFinished = true;
                NotifyPropertyChanged("RecordButtonOptionTooltip_Text");
                NotifyPropertyChanged("IsRecordModeRunning");
            }
        }
        
    }
}
