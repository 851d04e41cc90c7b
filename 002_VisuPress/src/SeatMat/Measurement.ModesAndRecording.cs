/*
 * Lets the seat-mat measurement page switch between the None, Live, Play and Record visualization
 * modes, and handles the command-bar buttons that lead into these modes. SetCurrentMode is the
 * hub. It first leaves the current mode, stopping a record or the player, then starts the
 * requested mode and sets the matching visibility flags. CurrentVisualizationMode changes only
 * when that start succeeds. The button handlers share IsAsyncCmdBarBtnClickFinished, guarded by
 * AsyncCmdBarBtnLock, so a click is ignored while another command-bar action is still awaiting. A
 * recording runs DoStartingRecord, then SetCurrentMode(Record), then DoStopRunningRecord and
 * StopRecord, and failed steps fall back to Live.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using Panel = System.Windows.Forms.Panel;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Windows.Controls;
using MasterDataComponents;
using System.Windows.Threading;
using FtdiCommunication;
using System.IO.Compression;
using System.ComponentModel.Composition;



namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin,
                                       ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
                                       ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, IVisuPressPage, ITranslation, ILoadFiles
    {
        /// <summary>
        /// Stores the flag and shows exactly one of the four calibration indicators. None, or any
        /// value outside the four named cases, collapses all of them.
        /// </summary>
        public CalibrationFlag CurrentCalibrationFlag
        {
            get { return currentCalibrationFlag; }
            set
            {
                currentCalibrationFlag = value;
                // For example, WasCalibrated makes only CalibrationFlag_WasCalibrated_Visibility
                // Visible and sets the other three to Collapsed.
                switch (currentCalibrationFlag)
                {
                    case CalibrationFlag.IsCalibrated:
                        CalibrationFlag_IsCalibrated_Visibility = Visibility.Visible;
                        CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                        break;
                    case CalibrationFlag.IsNotCalibrated:
                        CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Visible;
                        CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                        break;
                    case CalibrationFlag.WasCalibrated:
                        CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasCalibrated_Visibility = Visibility.Visible;
                        CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                        break;
                    case CalibrationFlag.WasNotCalibrated:
                        CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Visible;
                        break;
                    case CalibrationFlag.None:
                    default:
                        CalibrationFlag_IsCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_IsNotCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasCalibrated_Visibility = Visibility.Collapsed;
                        CalibrationFlag_WasNotCalibrated_Visibility = Visibility.Collapsed;
                        break;
                }

                // Raised after every assignment, even an unchanged one, so bindings on the tara
                // state and the tara button label re-read their values after the flag is set.
                NotifyPropertyChanged(nameof(IsTaraSet));
                NotifyPropertyChanged(nameof(SwitchTaraButtonLabel_Text));
            }
        }

        /// <summary>
        /// A plain backing-field property. It has no validation and raises the change notification
        /// on every set, including when the value is unchanged.
        /// </summary>
        public bool MixedHorizontalPosition
        {
            get
            {
                return m_bMixedHorizontalPosition;
            }
            set
            {
                m_bMixedHorizontalPosition = value;
                NotifyPropertyChanged(nameof(MixedHorizontalPosition));
            }
        }

        /// <summary>
        /// Same pattern as MixedHorizontalPosition: it stores the value and always notifies,
        /// without comparing it to the old value.
        /// </summary>
        public bool SwitchedHorizontalPosition
        {
            get
            {
                return m_bSwitchedHorizontalPosition;
            }
            set
            {
                m_bSwitchedHorizontalPosition = value;
                NotifyPropertyChanged(nameof(SwitchedHorizontalPosition));
            }
        }

        /// <summary>
        /// Returns the mode that is active afterwards. This is newMode only if the new mode's start
        /// method reported success, and otherwise the unchanged previous mode. For example, going
        /// from Record to Play with a failing StopRecordMode and MultiFileRecordingAllowed false
        /// rewrites newMode to None, and None is returned only if StartNoneMode succeeds.
        /// </summary>
        public async Task<VisualizationMode> SetCurrentMode(VisualizationMode newMode)
        {
            // Set before the first await and cleared in the finally block, so even an exception
            // leaves the flag false afterwards.
            ChangingCurrentMode = true;

            try
            {
                #region STEP-1. Leave current Mode

                bool bSuccess = false;
                try
                {
                    // Stopping the record is needed when leaving Record for Play, or whenever
                    // DownloadingRecord is set, whatever the current mode is.
                    if ((CurrentVisualizationMode == VisualizationMode.Record && newMode == VisualizationMode.Play)
                        || DownloadingRecord)
                    {
                        bool bSuccessMode = await StopRecordMode();
                        // Raised right after stopping, because the record tooltip reflects the
                        // record state that StopRecordMode has just changed.
                        NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));

                        // If it was just an intermediary Play-Mode only for Downlaod the Record to restart the Measure and 
                        // while pressing the Record button, it was failed to opening the downloaded File, then a backup
                        // live mode should try to start
                        if (!bSuccessMode)
                        {
                            // Fallback target when stopping the record failed: Live if several
                            // record files are allowed, otherwise None. The rewritten newMode
                            // drives the switch below.
                            if (ThisPage.MultiFileRecordingAllowed)
                            {
                                newMode = VisualizationMode.Live;
                            }
                            else
                            {
                                newMode = VisualizationMode.None;
                            }
                        }
                    }

                    // Only a real exit from Play clears the highlighting, for both statistic views
                    // 0 and 1, and stops a running player. Play to Play skips this.
                    if (CurrentVisualizationMode == VisualizationMode.Play
                        && newMode != VisualizationMode.Play)
                    {
                        // Reset Highlighting of Record Statistics
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                        ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                        if (IsPlaying)
                        {
                            await StopDataPlaying();
                        }
                    }

                    // Both tooltips are reset to their inactive texts first. Only a successful
                    // Live or Play start below switches one of them to its active text.
                    LiveViewButtonToolTipText = Properties.SeatMatMeasurementPage.LiveViewButtonToolTip_Content;
                    HistoryViewButtonToolTipText = Properties.SeatMatMeasurementPage.HistoryViewButtonToolTip_Content;

                    switch (newMode)
                    {
                        ///////////////////////////////////////
                        case VisualizationMode.Live:

                            // StartingLiveMode stays true while StartLiveMode runs, and
                            // DownloadButton_Click checks it. The page is hidden during the start
                            // and only shown again on success.
                            StartingLiveMode = true;
                            VisualizationPage_Visibility = Visibility.Hidden;
                            DownloadingRecord = false;
                            bSuccess = await StartLiveMode();
                            // Unsubscribing runs whether or not Live started, because image
                            // tooltips are only subscribed for a successful Play mode.
                            UnsubscribeTooltipsToImageEvents();

                            if (bSuccess)
                            {
                                LiveViewButtonToolTipText = Properties.SeatMatMeasurementPage.LiveViewButtonToolTip_ContentIfActive;
                                NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                                VisualizationPage_Visibility = Visibility.Visible;
                                LiveControlVisibility = Visibility.Visible;
                                FileDescriptionVisibility = Visibility.Visible;


                                // The Live flag is shown and the Play, Record and player-state
                                // flags are hidden, so at most one view-mode flag from this set is
                                // visible.
                                ViewModeFlag_Live_Visibility = Visibility.Visible;
                                ViewModeFlag_Play_Visibility = Visibility.Collapsed;
                                ViewModeFlag_Record_Visibility = Visibility.Collapsed;

                                PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                                PlayModeFlag_Play_Visibility = Visibility.Collapsed;

                                // RSSI and SOCI flags are shown in the device-connected modes Live
                                // and Record, and hidden in Play.
                                RSSIFlag_Visibility = Visibility.Visible;
                                SOCIFlag_Visibility = Visibility.Visible;
                                // Show Toolbar-Image only if Live-Mode is really running!
                                ShowCmdBarStatusFlags();
                            }
                            else
                            {
                                // On failure the page and live controls stay collapsed and the
                                // status flags are hidden, so no half-started live view is shown.
                                LiveControlVisibility = Visibility.Collapsed;
                                VisualizationPage_Visibility = Visibility.Collapsed;
                                HideCmdBarStatusFlags();
                            }
                            StartingLiveMode = false;
                            break;

                        ///////////////////////////////////////
                        case VisualizationMode.Play:

                            StartingPlayMode = true;
                            VisualizationPage_Visibility = Visibility.Hidden;
                            DownloadingRecord = false;

                            // First reset visualization, because Vel-, Acc-, Alpha-Maximum should take affect in starting visualization
                            await ReInitVisualisation();

                            // ReInitVisualisation has already run before this start, which is why
                            // the STEP-2 block skips re-initialisation for Play.
                            bSuccess = await StartPlayMode();
                            if (bSuccess)
                            {
                                HistoryViewButtonToolTipText = Properties.SeatMatMeasurementPage.HistoryViewButtonToolTip_ContentIfActive;
                                NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                                // Image tooltips are subscribed only here, for a successfully
                                // started Play mode. All other branches unsubscribe them.
                                SubscribeTooltipsToImageEvents();
                                VisualizationPage_Visibility = Visibility.Visible;
                                LiveControlVisibility = Visibility.Collapsed;
                                FileDescriptionVisibility = Visibility.Visible;

                                ViewModeFlag_Live_Visibility = Visibility.Collapsed;
                                ViewModeFlag_LiveDisturbed_Visibility = Visibility.Collapsed;
                                ViewModeFlag_Play_Visibility = Visibility.Visible;
                                ViewModeFlag_Record_Visibility = Visibility.Collapsed;

                                RSSIFlag_Visibility = Visibility.Collapsed;
                                SOCIFlag_Visibility = Visibility.Collapsed;
                                ShowCmdBarStatusFlags();
                            }
                            else
                            {
                                // A failed Play start unsubscribes the tooltips and collapses the
                                // page and live controls, like a failed Live start.
                                UnsubscribeTooltipsToImageEvents();
                                VisualizationPage_Visibility = Visibility.Collapsed;
                                LiveControlVisibility = Visibility.Collapsed;
                                HideCmdBarStatusFlags();
                            }

                            // Re-draw Gaitprofile after Start of GaitRecord.
                            // This is necessary because Gaitprofile-Flag updates aren't correct when change the visibility to visible at start time.
                            GaitProfileCanvas.InvalidateVisual();
                            // These redraws run after success and after failure, since they sit
                            // outside the bSuccess branches.
                            GaitProfileChartCtrl.UpdateContent();

                            // Re-draw preview of Curve Charts after Start of GaitRecord.
                            // This is necessary because the Curve Charts Previews aren't set up correctly when change the visibility to visible at start time.
                            ChartPreviewCanvas.InvalidateVisual();
                            ChartPreviewCtrl.UpdateContent();

                            // Cleared at the end of the Play branch. An exception in StartPlayMode
                            // jumps to the catch below without resetting it.
                            StartingPlayMode = false;
                            break;

                        ///////////////////////////////////////
                        case VisualizationMode.Record:

                            // Unlike Live and Play, Record sets no Starting... flag and does not
                            // hide the page before StartRecordMode runs.
                            DownloadingRecord = false;
                            bSuccess = await StartRecordMode();
                            UnsubscribeTooltipsToImageEvents();

                            if (bSuccess)
                            {
                                VisualizationPage_Visibility = Visibility.Visible;
                                LiveControlVisibility = Visibility.Visible;
                                FileDescriptionVisibility = Visibility.Visible;

                                ViewModeFlag_Live_Visibility = Visibility.Collapsed;
                                ViewModeFlag_Play_Visibility = Visibility.Collapsed;
                                ViewModeFlag_Record_Visibility = Visibility.Visible;

                                PlayModeFlag_Pause_Visibility = Visibility.Collapsed;
                                PlayModeFlag_Play_Visibility = Visibility.Collapsed;

                                RSSIFlag_Visibility = Visibility.Visible;
                                SOCIFlag_Visibility = Visibility.Visible;

                                ShowCmdBarStatusFlags();
                                // The record tooltip is notified on both outcomes, because it
                                // depends on whether the record start succeeded.
                                NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                            }
                            else
                            {
                                VisualizationPage_Visibility = Visibility.Collapsed;
                                LiveControlVisibility = Visibility.Collapsed;
                                HideCmdBarStatusFlags();
                                NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                            }
                            break;
                        ///////////////////////////////////////
                        case VisualizationMode.None:
                        default:

                            // None hides the frequency display, file description and live controls
                            // before StartNoneMode runs. VisualizationPage_Visibility is left as
                            // it was.
                            MeasureFreq_Visibility = Visibility.Collapsed;

                            FileDescriptionVisibility = Visibility.Collapsed;
                            LiveControlVisibility = Visibility.Collapsed;

                            DownloadingRecord = false;

                            StartingNoneMode = true;
                            bSuccess = await StartNoneMode();
                            UnsubscribeTooltipsToImageEvents();
                            StartingNoneMode = false;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception thrown before bSuccess becomes true leaves it false, so STEP-2
                    // does not commit newMode and the previous mode is kept.
                    await Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while changing mode!", ex);
                }
                #endregion


                #region STEP-2. Update visualization
                try
                {
                    // Update visualization
                    if (bSuccess)
                    {
                        // This is the only place the mode is committed, and it happens only after
                        // the start method reported success.
                        CurrentVisualizationMode = newMode;

                        // Don't have to update visulization while opening a new file because it was already handled while loading the file
                        // This could cause an overriding of highlighted image part!!!
                        if (CurrentVisualizationMode != VisualizationMode.Play)
                        {
                            // Play is skipped because it was re-initialised before StartPlayMode
                            // and while the file loaded. A second pass could overwrite the
                            // highlighted image part.
                            await ReInitVisualisation();
                            UpdatePressureUnit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected while reinitialize visualization!", ex);
                }
                #endregion

                // These computed properties are refreshed after every attempt, successful or not,
                // so bindings match whatever mode is now active.
                NotifyPropertyChanged(nameof(FileDescriptionVisibility));
                NotifyPropertyChanged(nameof(IsFileDescriptionEnabled));
                // Passed as a string literal instead of nameof, so renaming that property requires
                // updating this text as well.
                NotifyPropertyChanged("IsNotDisplayValues");
                NotifyPropertyChanged(nameof(LiveToolsVisibility));

                NotifyPropertyChanged(nameof(IsTaraSet));
                NotifyPropertyChanged(nameof(SwitchTaraButtonLabel_Text));

                NotifyPropertyChanged(nameof(CloseLiveViewButtonVisibility));

                UpdateLiveMarkerHintVisibility();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SetCurrentMode(...) failed unexpected!", ex);
            }
            finally
            {
                // Cleared before the player reset below, so code that checks ChangingCurrentMode
                // sees the change as finished while the reset runs.
                ChangingCurrentMode = false;

                // If the Play-Mode ist already running, the Gaitprofile and chart image will be not the displayed correctly.
                // So it is recommed to re-set the player frame to 1, after mode changed completly
                if (IsPlayModeRunning)
                {
                    // Dispatcher.Invoke returns the Task of the async lambda, and that Task is
                    // awaited, so SetCurrentMode returns only after the whole reset sequence.
                    await Dispatcher.Invoke(async () =>
                    {
                        await Task.Delay(200);
                        await SetPlayerToFrame(1);
                        await Task.Delay(200);
                        await ResetPlayerToStart();
                    }, DispatcherPriority.Normal);
                }
            }

            // Read after the finally block, so callers compare it with the mode they asked for to
            // detect a failed change.
            return CurrentVisualizationMode;
        }

        /// <summary>
        /// Each of the four Is...ModeRunning properties is a pure comparison with
        /// CurrentVisualizationMode, so exactly one of them is true for these four values.
        /// </summary>
        public bool IsLiveModeRunning
        {
            get { return CurrentVisualizationMode.Equals(VisualizationMode.Live); }
        }

        public bool IsPlayModeRunning
        {
            get { return CurrentVisualizationMode.Equals(VisualizationMode.Play); }
        }

        public bool IsRecordModeRunning
        {
            get { return CurrentVisualizationMode.Equals(VisualizationMode.Record); }
        }

        public bool IsNoneModeRunning
        {
            get { return CurrentVisualizationMode.Equals(VisualizationMode.None); }
        }

        /// <summary>
        /// Not guarded by the command-bar lock, so the tara dialog can open while another
        /// command-bar action is still awaiting.
        /// </summary>
        private void CalibrateButton_Click(object sender, RoutedEventArgs e)
        {
            StartNewTaraDialog();
        }

        /// <summary>
        /// An async void handler: a false result is only logged, and the user gets no dialog here.
        /// </summary>
        private async void ExportCsvDataButton_Click(object sender, RoutedEventArgs e)
        {
            bool bSuccess = await StartCsvExport();
            if (!bSuccess)
            {
                Logger.LogError("StartCsvExport() failed!");
            }
        }

        /// <summary>
        /// Handles a false result from the REC export the same way as the CSV export, by only
        /// writing a log entry.
        /// </summary>
        private async void ExportRecDataButton_Click(object sender, RoutedEventArgs e)
        {
            bool bSuccess = await StartRecExport();
            if (!bSuccess)
            {
                Logger.LogError("StartCsvExport() failed!");
            }
        }

        /// <summary>
        /// SetCurrentMode sets this tooltip to its active or inactive text, depending on whether
        /// Live started.
        /// </summary>
        public string LiveViewButtonToolTipText
        {
            get
            {
                return m_strLiveViewButtonToolTipText;
            }
            set
            {
                m_strLiveViewButtonToolTipText = value;
                NotifyPropertyChanged(nameof(LiveViewButtonToolTipText));
            }
        }

        /// <summary>
        /// The lock only guards the check and set of the flag, because await is not allowed inside
        /// a lock. The flag itself blocks re-entry until the finally block resets it.
        /// </summary>
        private async void LiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (IsAsyncCmdBarBtnClickFinished == false)
                {
                    return;
                }
                else
                {
                    IsAsyncCmdBarBtnClickFinished = false;
                }
            }

            try
            {
                // Hides the page and the device-set label first. UpdateLayout applies the collapse
                // before the following awaits give the UI a chance to render.
                VisualizationPage_Visibility = Visibility.Hidden;
                DeviceSetLabel.Visibility = Visibility.Collapsed;
                DeviceSetLabel.UpdateLayout();

                // Short-circuit: in Live mode the restore is not tried and connection selection
                // opens directly. Otherwise selection opens only if TryRestoreConnectionSession
                // returns false.
                if (CurrentVisualizationMode == VisualizationMode.Live
                   || !await TryRestoreConnectionSession())
                {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingLiveView"));
                    await StartConnectionSelection();
                }
            }
            catch (Exception ex)
            {
                // The wait screen may already be showing when the exception occurs, so it is
                // hidden before logging.
                HideWaitScreen();
                await Logger.LogExceptionAsync("LiveViewButton_Click() failed!", ex);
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
                return m_strHistoryViewButtonToolTipText;
            }
            set
            {
                m_strHistoryViewButtonToolTipText = value;
                NotifyPropertyChanged(nameof(HistoryViewButtonToolTipText));
            }
        }

        /// <summary>
        /// Opens the record list from Live, None or Play. In Record mode the click does nothing, so
        /// a running record has to be stopped first.
        /// </summary>
        private async void HistoryViewButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (IsAsyncCmdBarBtnClickFinished == false)
                {
                    return;
                }
                else
                {
                    IsAsyncCmdBarBtnClickFinished = false;
                }
            }

            try
            {
                if (IsLiveModeRunning || IsNoneModeRunning || IsPlayModeRunning)
                {

                    // Play stops the player. Live cancels listening and stops data reading. None
                    // goes straight to the record list without a wait screen.
                    if (IsPlayModeRunning)
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingHistoryView_IfActive"));
                        await StopDataPlaying();
                    }
                    else if (IsLiveModeRunning)
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_EndLiveView"));
                        ConnectionManager.Measure.CancelListeningData();
                        await ConnectionManager.Measure.StopDataReading();
                    }
                    // The wait screen is hidden before the record list loads, so InitRecordList
                    // and the selection run without it.
                    HideWaitScreen();

                    // The selection opens only if InitRecordList reports success. Otherwise the
                    // click ends without a dialog.
                    if (await InitRecordList())
                    {
                        StartRecordSelection();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// One button both starts and stops a record. While IsRecordButtonOptionClicked is set it
        /// only toggles the option flyout instead.
        /// </summary>
        private async void RecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (IsAsyncCmdBarBtnClickFinished == false)
                {
                    return;
                }
                else
                {
                    IsAsyncCmdBarBtnClickFinished = false;
                }
            }

            try
            {
                // Opening the flyout closes the scan-rate flyout and disables its button. Closing
                // re-enables that button and clears IsRecordButtonOptionClicked, so the next click
                // acts on the record again.
                if (IsRecordButtonOptionClicked)
                {
                    if (RecordButtonOption_Flyout.IsOpen)
                    {
                        RecordButtonOption_Flyout.IsOpen = false;
                        IsRecordButtonOptionClicked = false;
                        ScanRateOptionButton_IsEnabled = true;

                        return;
                    }
                    else
                    {
                        RecordButtonOption_Flyout.IsOpen = true;

                        // Allow touching of other buttons
                        if (ScanRateOption_Flyout.IsOpen)
                        {
                            ScanRateOption_Flyout.IsOpen = false;
                        }
                        ScanRateOptionButton_IsEnabled = false;

                        return;
                    }
                }

                // A record starts only from Live and stops only in Record. In None or Play the
                // click does nothing beyond the notifications in finally.
                if (!IsRecordModeRunning && IsLiveModeRunning)
                {
                    await DoStartingRecord();
                }
                else if (IsRecordModeRunning)
                {
                    await DoStopRunningRecord();
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen();
                await Logger.LogExceptionAsync("RecordDataButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
                // Raised on every path, including the flyout returns, so the tooltip and record
                // state bindings stay current.
                NotifyPropertyChanged(nameof(RecordButtonOptionTooltip_Text));
                NotifyPropertyChanged(nameof(IsRecordModeRunning));
            }
        }

        /// <summary>
        /// Returns true only when StartRemoteRecord returned 0. Every failure or user cancellation
        /// switches back to Live and returns false.
        /// </summary>
        private async Task<bool> DoStartingRecord()
        {
            try
            {
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingRecord"));

                // Check, if the battery capacity is to low for recording a complete measurement
                byte nCurrentMinimalBatteryPower = byte.MaxValue;
                for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(i) && GetSOCI(i) <= nCurrentMinimalBatteryPower)
                    {
                        nCurrentMinimalBatteryPower = GetSOCI(i);
                    }
                }

                // At or below the alarm threshold the user is asked to confirm. Any answer other
                // than Yes aborts and goes back to Live.
                if (nCurrentMinimalBatteryPower <= Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                {
                    if (await new MessageDialog(GetPageStringResource("StartRecord_WarningLowBatteryDialogText"),
                             GetPageStringResource("StartRecord_WarningLowBatteryDialogTitle"),
                             MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes).ShowAsync() != MessageBoxResult.Yes)
                    {
                        HideWaitScreen();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }
                }

                // Defaults to true, so without a USB master the stream is not stopped here and
                // time sync is still attempted.
                bool bLiveStreamStopped = true;
                // The overwrite warning appears only if it was not suppressed and single-file
                // recording applies. In that branch data reading stops before the dialog is shown.
                if (!Properties.Settings.Default.DontShowAgain_StartRecord_OverwriteData
                    && !ThisPage.MultiFileRecordingAllowed)
                {
                    MessageDialogEx StartRecord_OverwriteDataDialog = new MessageDialogEx(
                        GetPageStringResource("StartRecord_WarningOverwriteDataDialogText"),
                        GetPageStringResource("StartRecord_WarningOverwriteDataDialogTitle"),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                        GetPageStringResource("DontShowAgain_StartRecord_OverwriteDataText"));

                    // Live stream has to be stopped to be able to check, if current Master is still active
                    if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                    {
                        bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                    }

                    if (await StartRecord_OverwriteDataDialog.ShowAsync() != MessageBoxResult.Yes)
                    {
                        HideWaitScreen();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }

                    // The checkbox state goes into the same setting that gates this dialog, so
                    // checking it skips the dialog on later starts.
                    Properties.Settings.Default.DontShowAgain_StartRecord_OverwriteData = StartRecord_OverwriteDataDialog.CheckboxChecked;
                }
                else if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                {
                    bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                }

                // Time sync is attempted only after the stream stopped. A failed stop and a failed
                // sync both end in the same time-sync error dialog.
                bool bTimeSync = false;
                if (bLiveStreamStopped)
                {
                    bTimeSync = await ConnectionManager.Record.SynchronizeTime();
                }

                if (!bTimeSync)
                {
                    await new ErrorMessageDialog(
                        GetPageStringResource("StartRemoteRecordFailedCausedTimeSyncFailedDialogText"),
                        GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                    HideWaitScreen();
                    await SetCurrentMode(VisualizationMode.Live);
                    return false;
                }

                // A time limit is passed only while RecordTimeInMinutes is below
                // MaxRecordTimeInMinutes. For example, 5 gives five minutes, and a value equal to
                // the maximum passes null.
                TimeSpan? recordTime = null;
                if (RecordTimeInMinutes < MaxRecordTimeInMinutes)
                {
                    recordTime = TimeSpan.FromMinutes(RecordTimeInMinutes);
                }

                bool bIsRecordStarted = true;
                // A result of 0 means started. Any other value is treated as a failure code below.
                int result = await ConnectionManager.Record.StartRemoteRecord(CurrentMasterData.Id, recordTime, CurrentLoadedRecordDescription);          

                if (result != 0)
                {
                    bIsRecordStarted = false;

                    // Codes 10 to 19 are turned into a FlashStorageStatus by subtracting 11, so 13
                    // becomes (FlashStorageStatus)2. Statuses not matched below show no dialog,
                    // but still return to Live.
                    if (result >= 10
                        && result < 20)
                    {
                        FlashStorageStatus flashErrorNo = (FlashStorageStatus)(result - 11);
                        if (flashErrorNo == FlashStorageStatus.FLASH_STORAGE_ERROR_FULL)
                        {
                            await new ErrorMessageDialog(
                                GetPageStringResource("StartRemoteRecordFailedCauseSDCardFullDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else if (flashErrorNo == FlashStorageStatus.FLASH_STORAGE_NOT_INSERTED || flashErrorNo == FlashStorageStatus.FLASH_STORAGE_ERROR_IO)
                        {
                            await new ErrorMessageDialog(
                                GetPageStringResource("StartRemoteRecordFailedCauseSDCardErrorDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else if (flashErrorNo == FlashStorageStatus.FLASH_STORAGE_ERROR_DISTURBED)
                        {
                            await new ErrorMessageDialog(
                                GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                    }
                    else
                    {
                        // Any other nonzero code is logged, and the dialog text depends on whether
                        // at least one connection reports as disturbed.
                        await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");
                        if (ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                        {
                            await new ErrorMessageDialog(
                                GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                        else
                        {
                            await new ErrorMessageDialog(
                                GetPageStringResource("StartRemoteRecordFailedDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync();
                        }
                    }

                    HideWaitScreen();
                    await SetCurrentMode(VisualizationMode.Live);
                    // bIsRecordStarted was set to false above, so this always returns false after
                    // switching back to Live.
                    return bIsRecordStarted;
                }
                else
                {
                    bIsRecordStarted = true;

                    HideWaitScreen();
                    // Reset on each successful start. DoStopRunningRecord reads it to choose the
                    // argument for StartChooseRecordHandlingDialog.
                    m_bRecordWasRunningWhileConnecting = false;

                    // Only clear Livemarker if we just recording a single file
                    if (!ThisPage.MultiFileRecordingAllowed)
                    {
                        // Markers are kept when several record files are allowed. In single-file
                        // mode they are cleared together with their folders for the current
                        // devices.
                        ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices();
                    }

                    // The mode switches to Record before the timer starts, so the displayed record
                    // time begins once Record mode is active.
                    await SetCurrentMode(VisualizationMode.Record);

                    CurrentRecordTimer.Start();
                    await UpdateCurrentRecordTime();

                    return bIsRecordStarted;
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen();
                await Logger.LogExceptionAsync("DoStartingRecord() failed!", ex);
            }
            finally
            {
                // Runs on success as well, so the wait screen is hidden on every exit, even where
                // it was already hidden.
                HideWaitScreen();
                NotifyPropertyChanged(nameof(IsRecordModeRunning));
            }

            // Reached only after an exception, because both branches of the result check return.
            return false;
        }

        /// <summary>
        /// Returns true once the record is stopped and its handling has been chosen. It returns
        /// false when not in Record, when StopRecord fails, or on an exception.
        /// </summary>
        private async Task<bool> DoStopRunningRecord()
        {
            try
            {
                if (IsRecordModeRunning)
                {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StoppingRecord"));

                    // Captured before PauseStreamingData, because the listening state is read
                    // while the stream is still active.
                    bool bCouldUseFastDataRecord = false;
                    if (ConnectionManager.Record.IsListeningForStreamData)
                    {
                        // This mode could support fast save of the streamed data to a file
                        bCouldUseFastDataRecord = true;
                    }

                    await ConnectionManager.Measure.PauseStreamingData();

                    // Give the connection to breath a bit after disable live streaming before try to stop record and download record
                    await Task.Delay(100);

                    // If the device record cannot be stopped, the wait screen is hidden and the
                    // page returns to Live without asking about the record data.
                    if (!await StopRecord())
                    {
                        HideWaitScreen();
                        await SetCurrentMode(VisualizationMode.Live);
                        return false;
                    }

                    // Reset before the handling choice. Only the multi-file Yes path below sets it
                    // to true.
                    UserChoiceOpenJustDownloadedFile = false;

                    // If multifile record is allowed we won't ask for download and save settings
                    if (!ThisPage.MultiFileRecordingAllowed)
                    {
                        // StartChooseRecordHandlingDialog gets false only when fast save is
                        // allowed, the record did not already run while connecting and stream data
                        // was being listened to. Otherwise it gets true.
                        if (ThisPage.FastSaveRecordAllowed)
                        {
                            if (!m_bRecordWasRunningWhileConnecting && bCouldUseFastDataRecord)
                            {
                                StartChooseRecordHandlingDialog(false);
                            }
                            else
                            {
                                StartChooseRecordHandlingDialog(true);
                            }
                        }
                        else
                        {
                            StartChooseRecordHandlingDialog(true);
                        }

                        // Waits until the handling dialog signals completion, with -1 ms as the
                        // timeout. The event is then reset so the next stop waits again.
                        VisuPressMainWindow.WaitForEvent(SignalEvent_ChooseRecordHandlingFinished, TimeSpan.FromMilliseconds(-1));
                        SignalEvent_ChooseRecordHandlingFinished.Reset();
                    }
                    else
                    {
                        // Multi-file mode clears the live markers and resets their controls, then
                        // asks directly whether to download the record.
                        m_LiveMarkerList.Clear();
                        SetLiveMarkerControlElementsToDefaults();
                        NotifyPropertyChanged(nameof(LiveMarkerList));
                        UpdateLiveMarkerListVisibility();

                        HideWaitScreen();

                        MessageDialog MultiFileRecord_DownloadRecordDataDialog = new MessageDialog(
                           GetPageStringResource("CurrentRecord_HandlingDialogText"),
                           GetPageStringResource("CurrentRecord_HandlingDialogTitle"),
                           MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (await MultiFileRecord_DownloadRecordDataDialog.ShowAsync() == MessageBoxResult.Yes)
                        {
                            // Downloads the current device file and then switches to Play. Since
                            // the current mode is Record, SetCurrentMode calls StopRecordMode
                            // before starting Play.
                            UserChoiceOpenJustDownloadedFile = true;
                            await DownloadRecordData(ConnectionManager.Record.CurrentRecordDeviceFile);
                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            UserChoiceOpenJustDownloadedFile = false;
                            await SetCurrentMode(VisualizationMode.Live);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen();
                await Logger.LogExceptionAsync("DoStopRunningRecord() failed!", ex);
            }
            finally
            {
                // Hides the wait screen and notifies IsRecordModeRunning on every exit, including
                // the early false return for a non-Record mode.
                HideWaitScreen();
                NotifyPropertyChanged(nameof(IsRecordModeRunning));
            }

            return false;
        }

        /// <summary>
        /// Stops the device record and then the local record timer. If StopRemoteRecord fails, the
        /// timer keeps running and false is returned after an error dialog.
        /// </summary>
        private async Task<bool> StopRecord()
        {
            try
            {
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StoppingRecord"));

                if (!await ConnectionManager.Record.StopRemoteRecord())
                {
                    await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");
                    await new ErrorMessageDialog(
                        GetPageStringResource("StopDataReadingFailedDialogText"),
                        GetPageStringResource("StopDataReadingFailedDialogTitle")).ShowAsync();
                    HideWaitScreen();
                    return false;
                }

                CurrentRecordTimer.Stop();
                // Runs after the timer stops, so the shown record time matches the moment the stop
                // succeeded.
                await UpdateCurrentRecordTime();

                return true;
            }
            catch (Exception ex)
            {
                HideWaitScreen();
                await Logger.LogExceptionAsync("StopRecord(() failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Guarded by the same flag as the other command-bar buttons, so it is ignored while
        /// another click is still awaiting.
        /// </summary>
        private async void DownloadRecordDataButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (IsAsyncCmdBarBtnClickFinished == false)
                {
                    return;
                }
                else
                {
                    IsAsyncCmdBarBtnClickFinished = false;
                }
            }

            try
            {
                // Live, a Live start still in progress, and Record are first switched to None.
                // Leaving Record this way still runs StopRecordMode only when DownloadingRecord is
                // set.
                if (CurrentVisualizationMode == VisualizationMode.Live || StartingLiveMode || CurrentVisualizationMode == VisualizationMode.Record)
                {
                    await SetCurrentMode(VisualizationMode.None);
                }

                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_DownloadRecord"));
                // Unlike the live-view button, connection selection is called here with true as
                // its argument.
                await StartConnectionSelection(true);
            }
            catch (Exception ex)
            {
                HideWaitScreen();
                await Logger.LogExceptionAsync("DownloadRecordDataButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }
    }
}
