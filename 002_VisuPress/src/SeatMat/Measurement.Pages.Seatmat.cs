/*
 * Runs the seat-mat measurement page through its load and unload cycle and drives its Direct2D
 * rendering. Page_Loading asks the main window to switch to this page's connection manager type,
 * and Page_Loaded waits for that switch before it loads settings, builds the views and opens any
 * requested record. Page_Unloading sets SignalEvent_PageUnloadingFinished, which Page_Unloaded
 * waits on before it aborts streaming, stops playback and tears the page down. ResetPage switches
 * between a prepared-for-load state and a torn-down state, and records the last one in
 * m_PageResettedForLoad and m_PageResettedForUnload. Windows session events stop the Direct2D
 * controls and rebuild them later, and the rest of the class supplies FPS and record diagnostics
 * plus a per-frame rendering handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Direct2D;
using Direct2D.Controls.PressureVisualization;
using FtdiCommunication.MatrixSensor;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using MeasuringComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Direct2D.Controls.Charts;

namespace VisuPress.SeatMat
{
    #region SeatMat
    public partial class Measurement
    {
        #region Cleanup
        /// <summary>
        /// The finalizer aborts streaming without awaiting it, then runs the teardown branch of
        /// ResetPage with the shutdown flag set, so no mode change is queued on the dispatcher.
        /// Every exception is swallowed, because an exception that escapes a finalizer ends the
        /// process.
        /// </summary>
        ~Measurement()
        {
            try
            {
                if (ConnectionManager != null)
                {
                    // The returned task is not awaited here, unlike the same call in
                    // Page_Unloaded.
                    ConnectionManager.Measure.AbortStreamingAndListening();
                }

                // Call further cleanup code:
                ResetPage(true, true);
            }
            catch (Exception) { }
        }
        #endregion

        #region Reset Page
        /// <summary>
        /// With forUnloadPage false it builds the Direct2D controls, creates fresh cancellation
        /// sources and attaches every handler. With forUnloadPage true it cancels, detaches and
        /// disposes instead. forShutdownPage only matters in the teardown branch, where it
        /// suppresses the queued switch to VisualizationMode.None. The two m_PageResetted flags
        /// always end up opposite, and Page_Loaded reads them.
        /// </summary>
        public void ResetPage(bool forUnloadPage = false, bool forShutdownPage = false)
        {
            if (!forUnloadPage)
            {
                // The controls are built before the handlers below are attached, because
                // CompositionTarget_Rendering reads the chart controls on every frame.
                StartD2DControls();
                // A cancelled CancellationTokenSource can't be reset, so each load needs new
                // sources after the teardown branch has cancelled the old ones.
                PlayingDataCancellationTokenSource = new System.Threading.CancellationTokenSource();
                VizualizationCancellationTokenSource = new System.Threading.CancellationTokenSource();

                // The subscribe method removes each handler before adding it, so a repeated load
                // leaves one subscription per event, not two.
                SubscribeAllDataProcessingEventHandler();
                // SystemEvents are static, so these subscriptions keep the page reachable until
                // the teardown branch removes them.
                Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

                IsPlayControlVisible = false;

                VisualizationPage_Visibility = Visibility.Collapsed;

                // These display options are read from GeneralSettings again on every load, so
                // changes made between visits take effect.
                ShowMasspointsOnVisualizer = GeneralSettings.IsShowMasspointsSelected;
                ShowRelativeTimeKey = GeneralSettings.IsShowRelativeTimeKeySelected;
                IsOpen = GeneralSettings.IsCmdBarOpen;

                // This pair tells Page_Loaded that a load reset has already happened, so it does
                // not reset a second time.
                m_PageResettedForLoad = true;
                m_PageResettedForUnload = false;
            }
            else
            {
                // Cancelling lets running playback and visualization loops that observe these
                // tokens end before the controls they draw on are disposed.
                if (PlayingDataCancellationTokenSource != null)
                {
                    PlayingDataCancellationTokenSource.Cancel();
                }

                if (VizualizationCancellationTokenSource != null)
                {
                    VizualizationCancellationTokenSource.Cancel();
                }

                // Detaching the pressure, IMU, connection-state and per-frame handlers stops new
                // data from reaching the page during teardown.
                UnsubscribeAllDataProcessingEventHandler();

                // These removals pair with the additions in the load branch and release the static
                // references to this page.
                Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                Microsoft.Win32.SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;

                // Wichtig, damit der Rendering-Thread nicht mehr auf die Controls zugreift
                StopD2DControls(false);

                // The play controls and the visualization page are hidden in both branches, so the
                // page always starts and ends in the same visible state.
                IsPlayControlVisible = false;

                VisualizationPage_Visibility = Visibility.Collapsed;

                // Only a normal unload resets the visualization mode; on shutdown the dispatcher
                // may no longer process the queued work.
                if (!forShutdownPage)
                {
                    // After checking that the application and its dispatcher still exist, the mode
                    // reset is queued on the page's Dispatcher and not awaited, so ResetPage
                    // returns before SetCurrentMode finishes.
                    if ((Application.Current != null) && (Application.Current.Dispatcher != null))
                    {
                        _ = Dispatcher.InvokeAsync(async () =>
                        {
                            await SetCurrentMode(VisualizationMode.None);
                        }, DispatcherPriority.Normal);
                    }

                }

                // The unload flag lets Page_Loaded detect a teardown that was not followed by a
                // load reset, and run that reset itself.
                m_PageResettedForLoad = false;
                m_PageResettedForUnload = true;
            }
        }
        #endregion

        #region Page Loading
        /// <summary>
        /// Before navigation it pushes the default port and FT4222 settings from GeneralSettings
        /// into the master device setup. It marks IsChangingConnectionManager when the app's
        /// current manager type differs from this page's type, and then requests the switch. The
        /// bool returned is the result of SetCurrentConnectionManagerIndex.
        /// </summary>
        async Task<bool> Page_Loading(AppPageBase sender, string Name)
        {
            // Assign default device set connection setup info to current connection manager
            if ((ConnectionManager != null) && (GeneralSettings != null))
            {
                // The settings are assigned only when both the manager and GeneralSettings exist;
                // otherwise the device setup keeps its previous defaults.
                ConnectionManager.DeviceSetup.Master.DefaultPortSettings = GeneralSettings.GetPortsSettings();
                ConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = GeneralSettings.GetFT4222Settings();
            }

            // Check, if connection manager change is required
            if (VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
            { IsChangingConnectionManager = true; }
            else { IsChangingConnectionManager = false; }

            // The switch may complete after this returns, which is why Page_Loaded polls the
            // current type afterwards.
            var bRes = await VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);

            return bRes;
        }
        #endregion

        #region Page Loaded
        /// <summary>
        /// It resets the page if needed, waits for the connection manager switch, and loads
        /// settings and calibration. Then it builds the play view, command bar, optional start view
        /// and visualization view, restores the device set configuration and handles a pending
        /// RecordFileToOpen request. It ends with the session restore attempt.
        /// </summary>
        async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset all page content, when no reset was done by page loading
            // This happens, when page has been unloaded by cancellation or by
            // an exception during page unloading procedure
            if ((!m_PageResettedForLoad) && (m_PageResettedForUnload))
            {
                // A reset runs here only when the last reset was for unload and no load reset
                // followed it.
                ResetPage(false, false);
            }

            try
            {
                // The handler is removed before it is added, so reloading the page never attaches
                // MainWindow_StateChanged twice.
                VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;
                VisuPressApp.MainWindow.StateChanged += MainWindow_StateChanged;

                // Wait for changing connection manager
                int iWaitLimit = 50; // 5 seconds
                // The wait screen stays up during the polling loop and is hidden in the finally
                // block, even if the loop throws.
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ChangingSensorType"));
                // The loop polls every 100 ms up to 50 times, about 5 seconds in all. At the limit
                // it requests the switch once more. On success it waits 200 ms and leaves the
                // loop; on failure it shows an error dialog and leaves the loop, so loading goes
                // on either way.
                while (VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
                {
                    // Wait 100ms
                    await Task.Delay(100);
                    // The count reaches 0 on the fiftieth pass, and that pass triggers the retry
                    // branch.
                    iWaitLimit--;
                    if (iWaitLimit <= 0)
                    {
                        // if still not contained, reset the current connection manager and break the loop
                        var bSuccess = await VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
                        // The extra 200 ms gives the new manager time to finish its assignments
                        // before the page uses it.
                        if (bSuccess)
                        {
                            // Wait that the new connection manager has done all assignments 
                            await Task.Delay(200);
                            break;
                        }
                        else
                        {
                            // After the dialog, loading continues with whatever connection manager
                            // is active.
                            await new ErrorMessageDialog(GetPageStringResource("ErrorSwitchConnMgrDialogText"),
                                                   GetPageStringResource("ErrorSwitchConnMgrDialogTitle")).ShowAsync();
                            break;
                        }
                    }
                }

                // Wait for update of connection devices after changing the sensortype
                await Task.Delay(100);
            }
            catch (Exception) { }
            finally
            {
                // Exceptions inside the try are swallowed, so this hide call is what keeps a
                // failed wait from leaving the screen blocked.
                HideWaitScreen();
            }

            // Check if a cached session is loaded
            // In case, reset patient data
            if (VisuPressApp.ActiveConnectionSessionIndex != -1)
            {
                // A cached session whose id does not match the current master data id is removed;
                // both ids are lowered first, so case does not matter.
                if (CurrentMasterData.Id.ToString().ToLower() != VisuPressApp.ActiveConnectionSessionId.ToLower())
                {
                    await VisuPressApp.RemoveSession<DeviceSetInfo_SeatMat>(VisuPressApp.ActiveConnectionSessionId);
                }
            }

            // Load settings
            MaxMasspointsOnVisualizerDefinedByTime = Properties.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;
            // Each value is copied both into this page's fields and into the MeasuringComponents
            // settings, so both parts use the same options.
            DoOutputBenchmarkResults = Properties.Settings.Default.DoOutputBenchmarkResults;
            // The interpolation variant is stored in the component settings as its int value.
            CurrentSensorInterpolationVariant = VisuPressApp.SeatMat_CurrentSensorInterpolationVariant;
            MeasuringComponents.Properties.Settings.Default.DoOutputBenchmarkResults = DoOutputBenchmarkResults;
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = ((int)CurrentSensorInterpolationVariant);
            // The cell index font size is fixed at 10.0 on every load, whatever was stored before.
            MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize = 10.0;
            // The scale limits are read from the settings on every load, so the color scale starts
            // from the stored values.
            MINSCALE = Properties.Settings.Default.VisuPressMinScale;
            MINSCALE_DISPLAY = Properties.Settings.Default.VisuPressMinScaleDisplay;
            MAXSCALE = Properties.Settings.Default.VisuPressMaxScale;

            // Initial setup
            GeneralSettings.LoadCompanyLogo();
            // Calibration is reset before the statistics and views are built.
            await ResetCalibration();
            ResetCompleteStatisticNow(false);

            bool bRes = false;

            // Page content initialization
            //  - Execute playing and visualization initializations sequentialy
            bRes = await InitializePlayView();
            // The views are initialized one after another in this order: play view, command bar,
            // optional start view, visualization view.
            await InitializeCommandBar();
            if (UseMeasurementStartView)
            {
                await InitStartView();
            }

            // bRes keeps only the result of the visualization view init; the record-open branches
            // below reuse the same variable.
            bRes = await InitVisualizationView();

            // Set title text
            PatientLabelText = CurrentMasterData.MasterDataShortDisplayString;
            // The label is hidden and the config icon collapsed until the device set configuration
            // is resolved; the finally block shows the icon again.
            DeviceSetLabel.Visibility = Visibility.Hidden;
            DeviceSetConfigIcon.Visibility = Visibility.Collapsed;

            // tmpConfig starts as the default container and is replaced by the stored
            // configuration only when that string is non-empty.
            DeviceSetConfigContainer tmpConfig;
            // Set (sensor) device set with last saved configuration
            // If last connected device set configuration is available
            tmpConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text };
            // If the stored configuration can't be turned into a container, the catch falls back
            // to the default configuration.
            try
            {
                if ((CurrentMasterData.LastUsedDeviceSetConfiguration != null) && (CurrentMasterData.LastUsedDeviceSetConfiguration.Length > 0))
                {
                    // This constructor builds the container from the stored configuration string;
                    // an exception here leads to the catch fallback.
                    tmpConfig = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                }
            }
            catch (Exception) { tmpConfig = new DeviceSetConfigContainer() { IsDefaultConfig = true, Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text }; }
            finally
            {
                // The finally block always assigns a new container built from tmpConfig and shows
                // the config icon, whichever path ran.
                CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(tmpConfig);
                DeviceSetConfigIcon.Visibility = Visibility.Visible;
            }


            // Highlighting is used
            UseHighlightning = true;

            // Init time settings
            InitRecordTimeSettings();
            // After the record time and scan rate settings are set up, each bound property is
            // announced so the UI reads the new values.
            InitScanRateSettings();
            NotifyPropertyChanged(nameof(MaxRecordTimeInMinutes));
            NotifyPropertyChanged(nameof(RecordTimeSliderLabel));
            NotifyPropertyChanged(nameof(MinRecordTimeText));
            NotifyPropertyChanged(nameof(MaxRecordTimeText));
            NotifyPropertyChanged(nameof(RecordTimeInMinutes));

            // Color scale slider
            NotifyPropertyChanged(nameof(UseColorScaleSlider));

            // Visualization area dimension
            NotifyPropertyChanged(nameof(VisMaxHeight));
            // The visualization size limits are announced again so the layout picks up the current
            // bounds.
            NotifyPropertyChanged(nameof(VisMaxWidth));

            // The interpolation button label and play speed color are announced so they match the
            // values loaded above.
            NotifyPropertyChanged(nameof(InterpolationModeButtonLabel));
            NotifyPropertyChanged(nameof(PlaySpeedButtonColor));

            // Set visibility of visualization devices
            SetCompleteVisDevVisible();

            // The interpolation switch visibility is read from the app settings on every load.
            ShowInterpolationSwitch = Properties.Settings.Default.ShowInterpolationSwitch;

            // Notify record load request, when required
            if ((CurrentMasterData != null) && (CurrentMasterData.RecordFileToOpen != null))
            {
                // Values of RecordFileToOpen: "new" opens live view and "download" opens the
                // download view, both matched case-insensitively. Otherwise records must exist:
                // "*" (exact) opens the history list, a name with the record data file extension
                // opens that file, and any other value is taken as a database record id when a
                // database server is used.
                if ((CurrentMasterData.RecordFileToOpen != null) &&
                    (CurrentMasterData.RecordFileToOpen != ""))
                {
                    // Dehighlighting application bar button, when highlighting is used
                    DehighlightingButton(DownloadRecordDataButton);
                    // All three app bar buttons are dehighlighted, and the hint flyouts are
                    // closed, before a view is opened programmatically.
                    DehighlightingButton(LiveViewButton);
                    DehighlightingButton(HistoryViewButton);

                    BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                    BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;

                    // Focus is set before the click handler is called directly, so the button
                    // state matches a real click.
                    if (CurrentMasterData.RecordFileToOpen.ToLower() == "new")
                    {
                        LiveViewButton.Focus();
                        LiveViewButton_Click(LiveViewButton, new RoutedEventArgs());
                    }
                    else if (CurrentMasterData.RecordFileToOpen.ToLower() == "download")
                    {
                        DownloadRecordDataButton.Focus();
                        DownloadRecordDataButton_Click(DownloadRecordDataButton, new RoutedEventArgs());
                    }
                    else
                    {
                        // Without records, only the error dialog is shown and no view is opened.
                        if (CurrentMasterData.HasRecords)
                        {
                            HistoryViewButton.Focus();
                            if (CurrentMasterData.RecordFileToOpen == "*")
                            {
                                HistoryViewButton_Click(HistoryViewButton, new RoutedEventArgs());
                            }
                            else
                            {
                                // The extension comparison is case-sensitive, so for example
                                // ".ABC" does not match ".abc" and falls through to the
                                // database-id branch.
                                if (Path.GetExtension(CurrentMasterData.RecordFileToOpen) ==
                                    GeneralSettings.GetVisuPressRecordDataFileExtension())
                                {
                                    // The start view is collapsed first so the record view is not
                                    // covered, then the record is opened with the file name and
                                    // master data display strings.
                                    await this.Dispatcher.InvokeAsync(async () =>
                                    {
                                        if (UseMeasurementStartView)
                                        {
                                            StartViewPage_Visibility = Visibility.Collapsed;
                                        }

                                        bRes = await RecordSelectionFinished(
                                                new RecordInfoSeatMat(
                                                        CurrentMasterData.RecordFileToOpen,
                                                        CurrentMasterData.MasterDataFullDisplayString,
                                                        CurrentMasterData.RemarksShortString),
                                                RecordSelectionScreenAction.Open
                                        );
                                    }, DispatcherPriority.Normal);
                                }
                                else
                                {
                                    // Database record ID
                                    if (VisuPressApp.UseDataBaseServer)
                                    {
                                        // Only the Id is set; the value of RecordFileToOpen is
                                        // passed on as the record id.
                                        var recInfo = new RecordInfoSeatMat() { Id = CurrentMasterData.RecordFileToOpen };
                                        await this.Dispatcher.InvokeAsync(async () =>
                                        {
                                            if (UseMeasurementStartView)
                                            {
                                                StartViewPage_Visibility = Visibility.Collapsed;
                                            }

                                            bRes = await RecordSelectionFinished(
                                                    recInfo,
                                                    RecordSelectionScreenAction.Open
                                            );
                                        }, DispatcherPriority.Normal);
                                    }
                                }
                            }

                            // The history button is toggled on only when the record was opened
                            // successfully.
                            if (bRes)
                            {
                                await ToggleAppBarButton(HistoryViewButton, AppPageBase.ToggleStatus.AllOn);
                            }
                        }
                        else
                        {
                            // This dialog is shown when the history view was requested but the
                            // master data has no records.
                            await new ErrorMessageDialog(
                                        Properties.VisuPressMainWindow.ErrorRecordListEmptyDialogText,
                                        Properties.VisuPressMainWindow.ErrorRecordListEmptyDialogTitle).ShowAsync();
                        }
                    }
                }
                // Clearing the request makes sure it is handled only once, even if the page loads
                // again.
                CurrentMasterData.RecordFileToOpen = null;

                // After using once the cached session data, remove the cached session data
                if (VisuPressApp.ActiveConnectionSessionIndex != -1)
                {
                    // Once the request has used the cached session, that session is removed so it
                    // isn't applied again.
                    await VisuPressApp.RemoveSession<DeviceSetInfo_SeatMat>(VisuPressApp.ActiveConnectionSessionId);
                }
            }

            // !!! Must be last action. Otherwise all record open action is stopped !!!
            // Try to restore the previous session, if it is available and not forbidden
            await TryRestoreConnectionSession();

        }
        #endregion Page Loaded

        #region Page Unloading
        /// <summary>
        /// If the start view is showing, it shows a disconnect wait screen, sets the wait cursor
        /// and stops device connection operations. The finally block always restores the cursor,
        /// hides the wait screen and sets SignalEvent_PageUnloadingFinished, which Page_Unloaded
        /// waits on. It always returns true, so navigation is never blocked here.
        /// </summary>
        async Task<bool> Page_Unloading(AppPageBase sender, string newPageName)
        {
            try
            {
                // If main window or application is shut down, this return value will be ignored!!!

                // Test, if start view is visible and visualizer control windows has been switched to maximized
                if (UseMeasurementStartView)
                {
                    if (StartViewPage_Visibility == Visibility.Visible)
                    {
                        // ShowWaitScreen is called here without awaiting it.
                        TackMainWindow.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_Disconnecting"));
                        Cursor = Cursors.Wait;

                        VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
            finally
            {
                Cursor = Cursors.Arrow;
                HideWaitScreen();
                // The event is set even after an exception, so Page_Unloaded's wait ends without
                // running into its timeout.
                SignalEvent_PageUnloadingFinished.Set();
            }

            return true;
        }
        /// <summary>
        /// It waits up to 2000 ms for the unloading signal and resets the event for the next cycle.
        /// Then it notifies the REST proxy, detaches the window handler, aborts streaming, stops
        /// playback, deinitializes the command bar, runs ResetPage(true) and frees record data. Any
        /// exception is logged, and the remaining steps are skipped.
        /// </summary>
        async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Wait for connection manager disconnect action
                VisuPressMainWindow.WaitForEvent(SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));
                // The event is reset right after the wait, so the next unload waits for its own
                // signal.
                SignalEvent_PageUnloadingFinished.Reset();

                // Update REST API Server
                await VisuPressApp.ProxySend_NotifyFinishComparision();

                // The handler is detached so the window no longer calls into an unloaded page.
                VisuPressApp.MainWindow.StateChanged -= MainWindow_StateChanged;

                // Streaming is aborted and awaited before playback stops, as the next comment
                // requires.
                if (ConnectionManager != null)
                {
                    await ConnectionManager.Measure.AbortStreamingAndListening();
                }

                // Stopping all current job actions after aborting all streaming job actions
                // Playing operations
                await StopDataPlaying();

                // Deinit command bar actions (remove event handler and other things)
                DeinitializeCommandBar();

                // Reset page 
                ResetPage(true);

                // Free all data
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
        }
        #endregion

        #region Handle Device Start/Stop/Abort
        /// <summary>
        /// Logon, unlock and remote connect rebuild the Direct2D controls, but only when a chart
        /// control is disposed and the last stop was flagged as unexpected. Every other reason,
        /// such as lock or disconnect, stops the controls with that flag set.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            if ((e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogon) ||
                (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock) ||
                (e.Reason == Microsoft.Win32.SessionSwitchReason.RemoteConnect))
            {
                try
                {
                    // Disposed charts show that a session event stopped rendering; if they are
                    // still alive, nothing is rebuilt.
                    if (GaitProfileChartCtrl.IsDisposed || ChartPreviewCtrl.IsDisposed)
                    {
                        // Reload Direct2D controls
                        if (m_bRenderingStoppedUnexpected)
                        {
                            // New control instances are created here, because disposed Direct2D
                            // controls can't be restarted.
                            StartD2DControls();

                            // Refresh current gait profile chart
                            if (CurrentDataRecord != null)
                            {
                                // The gait profile chart is rebuilt over the whole record, from
                                // frame 0 to FrameCount.
                                InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
                            }

                            // Refresh visualization controls
                            if (VisCtrls != null)
                            {
                                // Each visualization control is started, its canvas is invalidated
                                // when a canvas exists at the same index, and its content is
                                // refreshed.
                                for (int i = 0; i < VisCtrls.Length; i++)
                                {
                                    if (!VisCtrls[i].IsRendering)
                                    {
                                        VisCtrls[i].StartRender();
                                    }

                                    if (VisCtrlsCanvas != null)
                                    {
                                        if (i < VisCtrlsCanvas.Length)
                                        {
                                            VisCtrlsCanvas[i].InvalidateVisual();
                                        }
                                    }

                                    VisCtrls[i].UpdateContent();
                                }
                            }

                            // Refresh COP controls
                            if (CopCtrls != null)
                            {
                                // COP controls are handled the same way as the visualization
                                // controls, with the same bounds check on their canvas array.
                                for (int i = 0; i < CopCtrls.Length; i++)
                                {
                                    if (!CopCtrls[i].IsRendering)
                                    {
                                        CopCtrls[i].StartRender();
                                    }

                                    if (CopCtrlsCanvas != null)
                                    {
                                        if (i < CopCtrlsCanvas.Length)
                                        {
                                            CopCtrlsCanvas[i].InvalidateVisual();
                                        }
                                    }

                                    CopCtrls[i].UpdateContent();
                                }
                            }

                            // Each chart is started only if it is not already rendering, so it is
                            // never started twice.
                            if (!GaitProfileChartCtrl.IsRendering)
                            {
                                GaitProfileChartCtrl.StartRender();
                            }

                            if (!ChartPreviewCtrl.IsRendering)
                            {
                                ChartPreviewCtrl.StartRender();
                            }

                            // The flag is cleared so later unlock events do not rebuild the
                            // controls again.
                            m_bRenderingStoppedUnexpected = false;

                            // Both chart canvases are invalidated and updated so their content
                            // appears without waiting for new data.
                            ChartPreviewCanvas.InvalidateVisual();
                            ChartPreviewCtrl.UpdateContent();

                            GaitProfileCanvas.InvalidateVisual();
                            GaitProfileChartCtrl.UpdateContent();
                        }
                    }
                }
                catch (Exception ex)
                {
                    { Logger.LogException("Starting D2D control for gait profile chart fails after Session Logon!", ex); }
                }
            }
            else
            {
                try
                {
                    // The true flag lets a later logon or unlock rebuild the controls.
                    StopD2DControls(true);
                }
                catch (Exception ex)
                { Logger.LogException("Stopping D2D control for gait profile chart fails after Session Switch!", ex); }
            }
        }

        /// <summary>
        /// At session end the controls are stopped and flagged as unexpected, the same as a lock.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            try
            {
                StopD2DControls(true);
            }
            catch (Exception ex)
            { Logger.LogException("Stopping D2D control for gait profile chart fails after Session Ending!", ex); }
        }
        #endregion Handle Device Start/Stop/Abort

        /// <summary>
        /// lCount is computed but not used below. The division is skipped when ConnectionCount is 0.
        /// </summary>
        private void StartD2DControls()
        {
            long lCount = (ConnectionManager.Connection.Clients.ConnectionCount != 0) ? VizViewSingleton.VisualizationCount / ConnectionManager.Connection.Clients.ConnectionCount : 0;

            //-- Display canvas (visualization) and visualization manager --//
            //---------------------------------------------------------------// 
            m_arrVisCtrlsCanvas = new Direct2DControl[] { VisCanvasDevice0 };

            // The arrays are sized by VizViewSingleton.VisualizationCount, but only one canvas
            // exists. With a count of 2, slot 0 gets a control, an empty mass-point cache and a
            // timestamp list, while slot 1 stays null.
            m_arrVisCtrls = new D2DVisualizationCtrlSensor[VizViewSingleton.VisualizationCount];
            m_arrMassPointsOnVisCache = new Point2F[VizViewSingleton.VisualizationCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[VizViewSingleton.VisualizationCount];

            // Visualization
            m_arrMassPointsOnVisCache = new Point2F[VizViewSingleton.VisualizationCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[VizViewSingleton.VisualizationCount];
            for (int i = 0; i < m_arrVisCtrls.Length; i++)
            {
                if (i < m_arrVisCtrlsCanvas.Length)
                {
                    m_arrVisCtrls[i] = new D2DVisualizationCtrlSensor(m_arrVisCtrlsCanvas[i]);
                    m_arrVisCtrlsCanvas[i].InvalidateVisual();

                    // Each filled slot starts with an empty mass-point array and an empty
                    // timestamp list, not null.
                    m_arrMassPointsOnVisCache[i] = new Point2F[0];
                    m_arrVisMasspointTimestamps[i] = new List<DateTime>();
                }
            }

            // Display canvas (chart preview) and chart preview manager 
            //---------------------------------------------------------//
            m_ChartPreviewCtrl = new MatrixSensorPreviewChartControl(ChartPreviewCanvas, VizViewSingleton.VisualizationCount);
            // Both chart controls receive the visualization count so they can hold one series per
            // visualization slot.
            ChartPreviewCanvas.InvalidateVisual();

            // Display canvas (gait profile chart) and gait profile chart manager 
            //-------------------------------------------------------------------//
            m_GaitProfileChartCtrl = new MatrixSensorChartControl(GaitProfileCanvas, VizViewSingleton.VisualizationCount);
            // The gait chart canvas is invalidated so it redraws with its new control.
            GaitProfileCanvas.InvalidateVisual();

            // continuous update graphics mode
            UpdateMode = ChartUpdateMode.Continuous;

            // Start over-sampling rendering timer
            //------------------------------------//
            Direct2DCtrls_IdleRefreshTimer.Start();
        }

        /// <summary>
        /// It disposes every visualization and COP control that isn't already disposed, then both
        /// charts, and then stores stoppedUnexpected. SystemEvents_SessionSwitch rebuilds only when
        /// that flag is true, so the false value passed by ResetPage prevents a rebuild after a
        /// normal unload.
        /// </summary>
        private void StopD2DControls(bool stoppedUnexpected = false)
        {

            if (m_arrVisCtrls != null)
            {
                // Slots left empty by StartD2DControls (index 1 and above) are skipped here.
                for (int i = 0; i < m_arrVisCtrls.Length; i++)
                {
                    if ((m_arrVisCtrls[i] != null) && !m_arrVisCtrls[i].IsDisposed)
                    {
                        m_arrVisCtrls[i].Dispose();
                    }
                }
            }

            if (m_arrCopCtrls != null)
            {
                for (int i = 0; i < m_arrCopCtrls.Length; i++)
                {
                    if (!m_arrCopCtrls[i].IsDisposed)
                    {
                        m_arrCopCtrls[i].Dispose();
                    }
                }
            }


            // Both chart controls are disposed only if they aren't already disposed, so a second
            // stop after a session event does not dispose them again.
            if (!m_ChartPreviewCtrl.IsDisposed)
            {
                m_ChartPreviewCtrl.Dispose();
            }

            if (!m_GaitProfileChartCtrl.IsDisposed)
            {
                m_GaitProfileChartCtrl.Dispose();
            }

            // The flag is stored only after disposal, so a later rebuild sees both disposed
            // controls and the reason for the stop.
            m_bRenderingStoppedUnexpected = stoppedUnexpected;

        }

        #region FPS measurement
        /// <summary>
        /// FPS measurement: Data read
        /// </summary>
        public CalculateFPS FPSDevice0Read
        {
            // These getters expose the per-device read-rate counters for binding.
            get { return m_FPSDevice0Read; }
        }
        public CalculateFPS FPSDevice1Read
        {
            get { return m_FPSDevice1Read; }
        }

        /// <summary>
        /// FPS measurement: Data visualize
        /// </summary>
        public string FPSDevice0Viz
        {
            // The left and right rates are joined with a slash, for example "30/29".
            get { return FPSDevice0LeftViz.FPS + "/" + FPSDevice0RightViz.FPS; }
        }

        public string FPSDevice1Viz
        {
            get { return FPSDevice1LeftViz.FPS + "/" + FPSDevice1RightViz.FPS; }
        }
        /// <summary>
        /// Each side and device has its own counter, which the combined strings above read.
        /// </summary>
        public CalculateFPS FPSDevice0LeftViz
        {
            get { return m_FPSDevice0LeftViz; }
        }
        public CalculateFPS FPSDevice0RightViz
        {
            get { return m_FPSDevice0RightViz; }
        }
        public CalculateFPS FPSDevice1LeftViz
        {
            get { return m_FPSDevice1LeftViz; }
        }
        public CalculateFPS FPSDevice1RightViz
        {
            get { return m_FPSDevice1RightViz; }
        }

        /// <summary>
        /// FPS measurement: Data processing
        /// </summary>
        public string FPSDevice0Data
        {
            // Same format as the visualize strings, built from the data-processing counters.
            get { return FPSDevice0LeftData.FPS + "/" + FPSDevice0RightData.FPS; }
        }
        public string FPSDevice1Data
        {
            get { return FPSDevice1LeftData.FPS + "/" + FPSDevice1RightData.FPS; }
        }
        /// <summary>
        /// These getters back the data-processing strings for devices 0 and 1.
        /// </summary>
        public CalculateFPS FPSDevice0LeftData
        {
            get { return m_FPSDevice0LeftData; }
        }
        public CalculateFPS FPSDevice0RightData
        {
            get { return m_FPSDevice0RightData; }
        }
        public CalculateFPS FPSDevice1LeftData
        {
            get { return m_FPSDevice1LeftData; }
        }
        public CalculateFPS FPSDevice1RightData
        {
            get { return m_FPSDevice1RightData; }
        }

        /// <summary>
        /// FPS measurement: Composition target rendering
        /// </summary>
        public string FPSDevice0Rendering
        {
            get
            {
                string strLine = "";
                // It returns an empty string when there are no controls, "-" when slot 0 is null,
                // and otherwise the render rate of control 0.
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    if (VisCtrls[0] != null)
                    {
                        strLine = strLine + VisCtrls[0].RenderRate.FPS;
                    }
                    else { strLine = strLine + "-"; }
                }

                return strLine;
            }
        }
        public string FPSDevice1Rendering
        {
            get
            {
                // Device 1 has no rendering counter here, so this always returns an empty string.
                return "";
            }
        }

        /// <summary>
        /// FPS measurement: Composition target rendering with redraw
        /// </summary>
        public string FPSDevice0Redrawing
        {
            get
            {
                string strLine = "";
                // Same rules as FPSDevice0Rendering, but it reads the redraw rate.
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    if (VisCtrls[0] != null)
                    {
                        strLine = strLine + VisCtrls[0].RedrawRate.FPS;
                    }
                    else { strLine = strLine + "-"; }
                }

                return strLine;
            }
        }
        public string FPSDevice1Redrawing
        {
            get
            {
                // Always an empty string, like FPSDevice1Rendering.
                return "";
            }
        }
        #endregion

        #region Update Action Parameters
        /// <summary>
        /// General record info text
        /// </summary>
        public string GeneralRecordInfo
        {
            get
            {
                // It reports only while play mode is starting or running and a record is loaded;
                // otherwise it returns " - ". The device 1 values are copies of device 0's,
                // because only index 0 is queried.
                if (StartingPlayMode || IsPlayModeRunning)
                {
                    if (this.CurrentDataRecord != null)
                    {
                        // The "c" TimeSpan format gives for example "00:01:30" for a 90-second
                        // record.
                        string strRecordLength = String.Format("{0:c}", CurrentDataRecord.RecordLength);
                        string strMixedFrames = String.Format("{0}", m_arrFramesTimeKeyLine.Length);
                        string strRawFrames_Device0 = String.Format("{0}", this.CurrentDataRecord.GetRawFramesCount(0));
                        string strRawFrames_Device1 = strRawFrames_Device0;
                        string strRawFPS_Device0 = String.Format("{0:F2}", this.CurrentDataRecord.GetRawFPS(0));
                        string strRawFPS_Device1 = strRawFPS_Device0;
                        return "Length=" + strRecordLength + " MixedFrames=" + strMixedFrames + Environment.NewLine +
                            "RawFrames=(" + strRawFrames_Device0 + " / " + strRawFrames_Device1 + ")" + Environment.NewLine +
                            "FPS=(" + strRawFPS_Device0 + " / " + strRawFPS_Device1 + ")";
                    }
                }

                return " - ";
            }
        }

        /// <summary>
        ///  Playing mode play info text
        /// </summary>
        public string PlayInfo
        {
            get
            {
                // It reports only while play mode runs with a record loaded. Played and dropped
                // frame counts are divided by the number of visualization controls.
                if (IsPlayModeRunning && (this.CurrentDataRecord != null))
                {
                    string strPlayLength = String.Format("{0:c}", RealPlayTime);
                    string strPlaySyncFrames = String.Format("played={0}, dropped=[{1}",
                        PlaySyncPlayedFrames / VisCtrls.Length,
                        PlaySyncDroppedFrames / VisCtrls.Length);

                    // FPS is 1000 divided by the milliseconds per rendered frame. For example,
                    // 10000 ms and 250 renders give 25.00. A zero RenderCounter gives infinity,
                    // not an exception, because the arithmetic is double. Without a control in
                    // VisCtrls[1] the device 1 value is "-".
                    string strRealMixedFPS_VisDevice0 = String.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[0].RenderCounter));
                    string strRealMixedFPS_VisDevice1 = ((VisCtrls.Length > 1) && (VisCtrls[1] != null)) ? String.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[1].RenderCounter)) : "-";

                    string strRealRawFPS_Device0 = String.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / this.CurrentDataRecord.GetRawFramesCount(0)));
                    string strRealRawFPS_Device1 = strRealRawFPS_Device0;
                    string strPlay = "Length=" + strPlayLength + Environment.NewLine +
                        "RealRawFPS=(" + strRealRawFPS_Device0 + " / " + strRealRawFPS_Device1 + ")" + Environment.NewLine +
                        "RealMixedFPS=(" + strRealMixedFPS_VisDevice0 + " / " + strRealMixedFPS_VisDevice1 + ")" + Environment.NewLine +
                        "PlaySyncFrames=(" + strPlaySyncFrames + ")";

                    // Reading this property resets the render counter of control 0, so each read
                    // changes the value the next read reports.
                    VisCtrls[0].RenderCounter = 0;

                    return strPlay;
                }

                return " - ";
            }
        }

        // OnRendering Event
        private async void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // ChartControl is realtime and playtime
            if (ChartPreviewCtrl.IsReadyToRender && !ChartPreviewCtrl.IsCompleteDataPreviewCalculated)
            {
                // The calibration flag is set before the preview is built, so the preview uses the
                // current calibration state.
                await SetCurrentCalibrationFlagAsync();

                // The preview is built and started only while the control is ready and the
                // complete preview isn't calculated yet, so this runs only until the preview is
                // complete.
                SetGaitProfilePreview(m_ChartItemsSize);

                ChartPreviewCtrl.StartRender();
            }

            //++++++++++++++++++++++++++++++++++++++++//
            // Updating UI when new Y legend is given //
            //++++++++++++++++++++++++++++++++++++++++//
            if (GaitProfileChartCtrl.IsReadyToRender)
            {
                // The margins are announced only when the Y legend width changes, and the width is
                // stored so unchanged frames do nothing.
                if (GaitProfileChartCtrl.YLegendWidth != m_OldYLegendWidth)
                {
                    NotifyPropertyChanged(nameof(this.FramePositionMargin));
                    NotifyPropertyChanged(nameof(this.PreviewChartMargin));
                    m_OldYLegendWidth = GaitProfileChartCtrl.YLegendWidth;
                }
            }
        }

        /// <summary>
        /// It removes each handler before adding it, so repeated calls leave one subscription for
        /// raw pressure data, IMU data, connection-state changes and the WPF per-frame rendering
        /// event.
        /// </summary>
        public void SubscribeAllDataProcessingEventHandler()
        {
            //------------------------------//
            // Subscribe to data processing //
            //------------------------------//
            ConnectionManager.Measure.OnNewPressureData -= ConnectionManager_OnNewRawDataFromSensor;
            ConnectionManager.Measure.OnNewPressureData += ConnectionManager_OnNewRawDataFromSensor;

            ConnectionManager.Measure.OnNewIMUData -= ConnectionManager_OnNewIMUData;
            ConnectionManager.Measure.OnNewIMUData += ConnectionManager_OnNewIMUData;
            ConnectionManager.Connection.Clients.OnNewConnectionStateInfo -= ConnectionManager_OnNewConnectionStateInfo;
            ConnectionManager.Connection.Clients.OnNewConnectionStateInfo += ConnectionManager_OnNewConnectionStateInfo;

            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }
        #endregion
    }
    #endregion

}
