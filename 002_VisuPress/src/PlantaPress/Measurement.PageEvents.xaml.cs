/*
 * Lifecycle and diagnostics part of the Measurement page. Page_Loading pushes port settings and
 * switches the connection manager. Page_Loaded waits for that switch, restores settings, builds
 * the views and opens whatever record the master data asks for. Page_Unloading and Page_Unloaded
 * tear the page down again. ResetPage links these steps: its load branch creates the Direct2D
 * controls, cancellation sources and event subscriptions, its unload branch cancels, unsubscribes
 * and disposes them, and two flags record which branch ran last. Windows session events stop the
 * Direct2D controls on lock or logoff and rebuild them on logon or unlock, while the remaining
 * members format frame-rate and playback statistics and finish the preview chart each frame.
 */
namespace VisuPress.PlantaPress
{
    using Helpers;
    using Microsoft.Win32;
    using Talmevio.AppConstructionKit.AppControls;
    using System;
    using System.IO;
    using System.Windows;
    using System.IO.Compression;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using MessageBox = System.Windows.MessageBox;
    using System.Threading.Tasks;
    using Direct2D;
    using VisuPress.Logging;
    using WebAPIClientCommunication;
    using Direct2D.Controls.Charts;
    using MasterDataComponents;
    using Direct2D.Controls.PressureVisualization;
    using MeasuringComponents;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using Talmevio.AppConstructionKit.AppPage;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Threading;
    using VisuPressPlugins;
    using Microsoft.Web.WebView2.Core;
    using FtdiCommunication;
    using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement :
        PlantaPressPageBase,
        IVisuPressPage,
        ITranslation,
        ILoadFiles,
        ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin,
        ISupportPageMenuIntegrationPlugin,
        ISupportMasterDataOperationPlugin,
        ISupportRecordDataComparisionPlugin,
        ISupportRecordDataOperationPlugin
    {
        /// <summary>
        /// Finalizer that aborts streaming and then runs the full unload-and-shutdown reset; any
        /// exception is swallowed so the finalizer itself never throws.
        /// </summary>
        ~Measurement()
        {
            try
            {
                // Cleanup code in case Page_Unloaded wasn't called (when closing app)
                if (ConnectionManager != null)
                {
                    // Called without await here, so the finalizer does not wait for the abort to
                    // complete, unlike Page_Unloaded which awaits the same call.
                    ConnectionManager.Measure.AbortStreamingAndListening();
                }

                // forShutdownPage true keeps the teardown branch from queuing SetCurrentMode on
                // the dispatcher, which it does in a normal unload.
                ResetPage(true, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Two-way reset: with forUnloadPage false it prepares the page for display, otherwise it
        /// tears it down. forShutdownPage only matters in the teardown branch.
        /// m_PageResettedForLoad and m_PageResettedForUnload are always set as an opposite pair, so
        /// Page_Loaded can tell whether a teardown happened since the last preparation.
        /// </summary>
        public void ResetPage(bool forUnloadPage = false, bool forShutdownPage = false)
        {
            if (!forUnloadPage)
            {
                // Creates the Direct2D controls ahead of the data-processing subscription below;
                // StopD2DControls in the teardown branch disposes them again.
                StartD2DControls();

                // initial neue canelationTokens fürs abspielen (die alten können nicht wiederverwendet werden, nachdem sie einmal gecancelt wurden)
                PlayingDataCancellationTokenSource = new CancellationTokenSource();
                VizualizationCancellationTokenSource = new CancellationTokenSource();

                // Datenverarbeitungspipeline aufsetzen
                SubscribeAllDataProcessingEventHandler();
                // SystemEvents is static, so these handlers keep the page reachable until the
                // teardown branch removes them; removal with a freshly constructed delegate works
                // because delegates compare equal by target and method.
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);

                // necessary for showing the first visualization one the first measurement data is availible (new modus of showing both Erg visualizations at the same time!)
                IsPlayControlVisible = false;
                VisualizationPage_Visibility = System.Windows.Visibility.Collapsed;

                // Display options are copied from GeneralSettings on every preparation, so a
                // setting changed elsewhere takes effect the next time the page is prepared.
                ShowMasspointsOnVisualizer = GeneralSettings.IsShowMasspointsSelected;
                ShowLiveCop = GeneralSettings.IsShowLiveCopSelected;
                ShowRelativeTimeKey = GeneralSettings.IsShowRelativeTimeKeySelected;

                IsOpen = GeneralSettings.IsCmdBarOpen;
                // Marks the page as prepared; Page_Loaded skips another preparation until a
                // teardown sets the opposite pair.
                m_PageResettedForLoad = true;
                m_PageResettedForUnload = false;
            }
            else
            {
                // Cancelling signals any playback or visualization work holding these tokens; the
                // sources are not replaced here but in the load branch.
                if (PlayingDataCancellationTokenSource != null)
                {
                    PlayingDataCancellationTokenSource.Cancel();
                }

                if (VizualizationCancellationTokenSource != null)
                {
                    VizualizationCancellationTokenSource.Cancel();
                }

                // Counterpart of SubscribeAllDataProcessingEventHandler in the load branch.
                UnsubscribeAllDataProcessingEventHandler();

                SystemEvents.SessionEnding -= new SessionEndingEventHandler(SystemEvents_SessionEnding);
                SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                // Called with the default stoppedUnexpected false, so SystemEvents_SessionSwitch
                // will not rebuild the controls after this deliberate stop.
                StopD2DControls();


                IsPlayControlVisible = false;
                VisualizationPage_Visibility = System.Windows.Visibility.Collapsed;

                // The mode reset is queued, not awaited, and only when an application dispatcher
                // still exists and the page is not being shut down.
                if (!forShutdownPage && System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    Dispatcher.InvokeAsync(async () => { await SetCurrentMode(VisualizationMode.None); }, DispatcherPriority.Normal);
                }

                m_PageResettedForLoad = false;
                m_PageResettedForUnload = true;
            }
        }

        /// <summary>
        /// Runs before the page is shown: copies the current port and FT4222 settings into the
        /// connection manager's master setup, flags whether the manager type must change, and
        /// returns whether switching to this page's manager type succeeded.
        /// </summary>
        private async Task<bool> Page_Loading(AppPageBase sender, string Name)
        {
            // Update connection manager parameter.
            if (ConnectionManager != null && GeneralSettings != null)
            {
                ConnectionManager.DeviceSetup.Master.DefaultPortSettings = GeneralSettings.GetPortsSettings();
                ConnectionManager.DeviceSetup.Master.DefaultFT4222Settings = GeneralSettings.GetFT4222Settings();
            }

            // IsChangingConnectionManager is true only when the app's current manager type differs
            // from the one this page needs.
            if (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
            {
                IsChangingConnectionManager = true;
            }
            else
            {
                IsChangingConnectionManager = false;
            }
            return await VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType);
        }

        /// <summary>
        /// Main initialization once the page is shown. It waits for the connection manager switch,
        /// drops a restored session that belongs to other master data, copies settings, then
        /// initializes calibration, statistics, play view, command bar, optional start view and
        /// visualization view in that order. Finally it opens the view requested by
        /// CurrentMasterData.RecordFileToOpen and tries to restore a connection session.
        /// </summary>
        private async void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // restore and refresh visualization!
            if (!m_PageResettedForLoad && m_PageResettedForUnload)
            {
                // Runs the load branch only if the last reset was a teardown, so a page that was
                // unloaded and is shown again gets fresh controls and subscriptions without being
                // prepared twice.
                ResetPage();
            }

            try
            {
                // Removing before adding keeps a single StateChanged subscription even if
                // Page_Loaded runs again without an unload in between.
                this.VisuPressApp.MainWindow.StateChanged -= new EventHandler(MainWindow_StateChanged);
                this.VisuPressApp.MainWindow.StateChanged += new EventHandler(MainWindow_StateChanged);
                // Polls every 100 ms, so 50 iterations give the manager about five seconds to
                // switch on its own before one explicit retry via
                // SetCurrentConnectionManagerIndex.
                int waitLimit = 50;
                await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ChangingSensorType"));

                while (this.VisuPressApp.CurrentConnectionManagerType != ThisPage.ConnectionManagerType)
                {
                    await Task.Delay(100);

                    waitLimit--;
                    if (waitLimit <= 0)
                    {
                        // A successful retry is given 200 ms to settle; a failed one shows an
                        // error dialog. Either way the loop ends, so loading continues even if the
                        // manager type still differs.
                        if (await this.VisuPressMainWindow.SetCurrentConnectionManagerIndex(ThisPage.ConnectionManagerType))
                        {
                            await Task.Delay(200);
                            break;
                        }
                        else
                        {
                            await new ErrorMessageDialog(GetPageStringResource("ErrorSwitchConnMgrDialogText"), GetPageStringResource("ErrorSwitchConnMgrDialogTitle")).ShowAsync(false);
                            break;
                        }
                    }
                } // Wait until manager is ready
                await Task.Delay(100);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even when the wait loop throws, and that exception is discarded, so the
                // wait screen is always hidden before initialization goes on.
                this.HideWaitScreen(false);
            }

            // -1 means no restored session; a restored one is kept only when its id equals the
            // current master data Id, compared case-insensitively through ToLower on both sides.
            if (this.VisuPressApp.ActiveConnectionSessionIndex != -1)
            {
                // Session was restored!!
                if (CurrentMasterData.Id.ToString().ToLower() != this.VisuPressApp.ActiveConnectionSessionId.ToLower())
                {
                    // remove session, cause it is (in VisuPress - use case) not the right one (e.g. wrong patient selected)
                    await this.VisuPressApp.RemoveSession<DeviceSetInfo_PlantaPress>(this.VisuPressApp.ActiveConnectionSessionId);
                }
            }

            // all other initialization stuff 
            MaxMasspointsOnVisualizerDefinedByTime = Properties.Settings.Default.MaxMasspointsOnVisualizerDefinedByTime;// no hardcode
            DoOutputBenchmarkResults = Properties.Settings.Default.DoOutputBenchmarkResults;// no hardcode
            CurrentSensorInterpolationVariant = this.VisuPressApp.PlantaPress_CurrentSensorInterpolationVariant;

            // The page's values are written into MeasuringComponents' own settings so that library
            // works with the same benchmark and interpolation choices.
            MeasuringComponents.Properties.Settings.Default.DoOutputBenchmarkResults = DoOutputBenchmarkResults;
            MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant = (int)CurrentSensorInterpolationVariant;
            // The cell index font size is set to a fixed 10 rather than read from settings.
            MeasuringComponents.Properties.Settings.Default.CellIndiecesFontSize = 10;

            // default settings setzen (hier aus diese Zeile!!)
            MINSCALE = Properties.Settings.Default.VisuPressMinScale;
            MINSCALE_DISPLAY = Properties.Settings.Default.VisuPressMinScaleDisplay;
            MAXSCALE = Properties.Settings.Default.VisuPressMaxScale;

            GeneralSettings.LoadCompanyLogo();

            // Calibration and statistics are reset before the play and visualization views are
            // initialized.
            await ResetCalibration();
            ResetCompleteStatisticNow();
            bool bRes = await InitializePlayView();
            await InitializeCommandBar();

            if (UseMeasurementStartView)
            {
                // starte virtuelln connect, aktiviere oberflächen, um userinput zum patientsegestetzen zu ermöglichen
                await InitStartView();
            }

            // bRes now holds the visualization view result; the record-opening branches below
            // overwrite it with RecordSelectionFinished's result when they open a record.
            bRes = await InitVisualizationView();

            PatientLabelText = CurrentMasterData.MasterDataShortDisplayString;

            //DABS ANPASSEN!\
            DeviceSetLabel.Visibility = System.Windows.Visibility.Collapsed;
            // Hidden rather than Collapsed keeps the icon's layout space while the configuration
            // is resolved; the finally block below makes it visible again.
            DeviceSetConfigIcon.Visibility = System.Windows.Visibility.Hidden;

            // Starts from a default configuration labeled from resources; only a non-null,
            // non-empty stored configuration replaces it.
            DeviceSetConfigContainer deviceSetConfig = new DeviceSetConfigContainer()
            {
                IsDefaultConfig = true,
                Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text,
            };
            try
            {
                if (CurrentMasterData.LastUsedDeviceSetConfiguration != null && CurrentMasterData.LastUsedDeviceSetConfiguration.Length > 0)
                {
                    // Building from the stored value may throw; the catch then falls back to a
                    // fresh default configuration.
                    deviceSetConfig = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                }
            }
            catch (Exception)
            {
                deviceSetConfig = new DeviceSetConfigContainer()
                {
                    IsDefaultConfig = true,
                    Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text,
                };
            }
            finally
            {
                // Always runs, so CurrentConnectedDeviceSetConfig is set from either the stored or
                // the default configuration through the DeviceSetConfigContainer constructor that
                // takes a container.
                CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(deviceSetConfig);

                DeviceSetConfigIcon.Visibility = System.Windows.Visibility.Visible;
            }
            //DABS ANPASSEN ENDE!\



            base.UseHighlightning = true;

            // update and doublechecked
            InitRecordTimeSettings();
            InitScanRateSettings();
            // Change notifications are raised after the record time and scan rate init calls, so
            // the bound slider and labels re-read the updated values.
            NotifyPropertyChanged("MaxRecordTimeInMinutes");
            NotifyPropertyChanged("RecordTimeSliderLabel");
            NotifyPropertyChanged("MinRecordTimeText");
            NotifyPropertyChanged("MaxRecordTimeText");
            NotifyPropertyChanged("RecordTimeInMinutes");

            NotifyPropertyChanged("UseColorScaleSlider");
            NotifyPropertyChanged("VisMaxHeight");
            NotifyPropertyChanged("VisMaxWidth");

            NotifyPropertyChanged("InterpolationModeButtonLabel");

            NotifyPropertyChanged("PlaySpeedButtonColor");
            SetCompleteVisDevVisible();

            ShowInterpolationSwitch = Properties.Settings.Default.ShowInterpolationSwitch;

            // just to make sure that no double key event fires 
            IsSetFlagMode = GeneralSettings.IsReferenceMarkerEditSelected;

            // RecordFileToOpen selects what opens: "new" starts live view and "download" starts
            // the download. Otherwise, if the master data has records, "*" opens the history view,
            // a path with the record-data extension opens that file, and with a database server
            // any other value is taken as a record Id. Without records an error dialog appears.
            // Keyword comparisons ignore case.
            if (CurrentMasterData != null && CurrentMasterData.RecordFileToOpen != null)
            {
                // if selected record in measurement has to be opened
                if (CurrentMasterData.RecordFileToOpen != null && CurrentMasterData.RecordFileToOpen != "")
                {
                    // All three view buttons are dehighlighted and both hint flyouts closed before
                    // one view is chosen in code.
                    this.DehighlightingButton(DownloadRecordDataButton);
                    this.DehighlightingButton(LiveViewButton);
                    this.DehighlightingButton(HistoryViewButton);

                    BetweenDownloadAndLiveAndHistoryView_Hint_Flyout.IsOpen = false;
                    BetweenDownloadAndLiveViewButton_Hint_Flyout.IsOpen = false;

                    if (CurrentMasterData.RecordFileToOpen.ToLower() == "new")
                    {
                        LiveViewButton.Focus();
                        // The click handler is called directly with a new RoutedEventArgs, the
                        // same path as a user click.
                        LiveViewButton_Click(LiveViewButton, new System.Windows.RoutedEventArgs());
                    }
                    else if (CurrentMasterData.RecordFileToOpen.ToLower() == "download")
                    {
                        DownloadRecordDataButton.Focus();
                        DownloadRecordDataButton_Click(DownloadRecordDataButton, new System.Windows.RoutedEventArgs());
                    }
                    else if (CurrentMasterData.HasRecords)
                    {
                        HistoryViewButton.Focus();
                        // wenn es das letzte Record ist, wird die passende Datei im
                        // GetSelectedRecordData() -HistoryViewButton_Click eingelesen
                        if (CurrentMasterData.RecordFileToOpen == "*")
                        {
                            HistoryViewButton_Click(HistoryViewButton, new System.Windows.RoutedEventArgs());
                        }
                        else if (Path.GetExtension(CurrentMasterData.RecordFileToOpen) == this.GeneralSettings.GetVisuPressRecordDataFileExtension())
                        {
                            // On the dispatcher the start view is collapsed when used, then the
                            // file is opened with a RecordInfoPlantaPress built from the path, the
                            // full master data display string and the short remarks.
                            await Dispatcher.InvokeAsync(async () =>
                            {
                                if (UseMeasurementStartView)
                                {
                                    StartViewPage_Visibility = System.Windows.Visibility.Collapsed;
                                }

                                bRes = await RecordSelectionFinished(new RecordInfoPlantaPress(CurrentMasterData.RecordFileToOpen, CurrentMasterData.MasterDataFullDisplayString, CurrentMasterData.RemarksShortString), RecordSelectionScreenAction.Open);
                            }, DispatcherPriority.Normal);
                        }
                        else if (this.VisuPressApp.UseDataBaseServer)
                        {
                            // Only Id is filled in, so the value is handed to
                            // RecordSelectionFinished as a database record identifier rather than
                            // a file path.
                            RecordInfoPlantaPress dbRecInfo = new RecordInfoPlantaPress() { Id = CurrentMasterData.RecordFileToOpen };
                            await Dispatcher.InvokeAsync(async () =>
                            {
                                if (UseMeasurementStartView)
                                {
                                    StartViewPage_Visibility = System.Windows.Visibility.Collapsed;
                                }

                                var bSelRes = await RecordSelectionFinished(dbRecInfo, RecordSelectionScreenAction.Open);
                                bRes = bSelRes;
                            }, DispatcherPriority.Normal);
                        }

                        // The history button is toggled only when bRes is true.
                        if (bRes)
                        {
                            await ToggleAppBarButton(HistoryViewButton, ToggleStatus.HistoryView);
                        }
                    }
                    else
                    {
                        await new ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorRecordListEmptyDialogText, Properties.VisuPressMainWindow.ErrorRecordListEmptyDialogTitle).ShowAsync(false);
                    }
                }

                // Cleared once handled, so the same request is not repeated on the next load.
                CurrentMasterData.RecordFileToOpen = null;

                // When a record request was present, any remaining restored session is removed,
                // whether or not its id matched the master data.
                if (this.VisuPressApp.ActiveConnectionSessionIndex != -1)
                {
                    // Session was restored!!
                    await this.VisuPressApp.RemoveSession<DeviceSetInfo_PlantaPress>(this.VisuPressApp.ActiveConnectionSessionId);
                }
            }

            // RecordSelectionFinished values wurden gesetzt -> Restoring feasible!
            await TryRestoreConnectionSession();
        }

        /// <summary>
        /// Runs before navigation away: if the start view is visible it shows a wait screen and
        /// stops device connection operations, logging any failure. It always returns true, and its
        /// finally block sets SignalEvent_PageUnloadingFinished, which Page_Unloaded waits on.
        /// </summary>
        private async Task<bool> Page_Unloading(AppPageBase sender, string newPageName)
        {
            try
            {
                if (UseMeasurementStartView && StartViewPage_Visibility == System.Windows.Visibility.Visible)
                {
                    TackMainWindow.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_Disconnecting"), 0, null);
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    this.VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                }
            }
            catch (Exception excp)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("Page_Unloading(...) failed!", excp);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                this.HideWaitScreen(false);
                // Set in finally so Page_Unloaded's wait ends even when stopping the device
                // operations fails.
                this.SignalEvent_PageUnloadingFinished.Set();
            }

            return true;
        }

        /// <summary>
        /// Teardown after the page is unloaded. The steps run in this order: wait for
        /// Page_Unloading, notify the end of comparison, drop the StateChanged handler, abort
        /// streaming, stop playback, deinitialize the command bar, run the teardown branch of
        /// ResetPage, and free the record data last. Any exception is logged and ends the sequence
        /// early.
        /// </summary>
        private async void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Waits at most 2000 ms for Page_Unloading to signal; the reset afterwards makes
                // the next unload wait for a fresh signal.
                VisuPressMainWindow.WaitForEvent(SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));
                SignalEvent_PageUnloadingFinished.Reset();
                await this.VisuPressApp.ProxySend_NotifyFinishComparision();

                // Removes the handler that Page_Loaded added.
                VisuPressApp.MainWindow.StateChanged -= new EventHandler(MainWindow_StateChanged);

                if (ConnectionManager != null)
                {
                    await ConnectionManager.Measure.AbortStreamingAndListening();
                }

                await StopDataPlaying();

                DeinitializeCommandBar();

                // forShutdownPage stays false here, so the visualization mode is reset to None
                // through the dispatcher.
                ResetPage(true);

                await FreeCurrentRecordAndPlaySyncAndAnalyseData();
            }
            catch (Exception excp)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", excp);
            }
        }

        /// <summary>
        /// Logon, unlock and remote connect rebuild the Direct2D controls, but only when a chart
        /// control is disposed and m_bRenderingStoppedUnexpected shows a session event stopped
        /// them. Every other reason, such as lock, logoff or remote disconnect, disposes the
        /// controls with that flag set.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLogon || e.Reason == SessionSwitchReason.SessionUnlock || e.Reason == SessionSwitchReason.RemoteConnect)
            {
                // Restart Direct2D control (it will be recreated, because it has an underling lost device)!
                try
                {
                    if (GaitProfileChartCtrl.IsDisposed || ChartPreviewCtrl.IsDisposed)
                    {
                        if (m_bRenderingStoppedUnexpected)
                        {
                            StartD2DControls();

                            if (CurrentDataRecord != null)
                            {
                                // The gait profile chart is reinitialized over the current
                                // record's full frame range, from 0 to FrameCount.
                                InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
                            }

                            // restart render threads of visualizer
                            if (VisCtrls != null)
                            {
                                // Null slots are skipped; each control restarts rendering only if
                                // it is not already rendering, then its canvas is invalidated when
                                // one exists for that index and its content updated.
                                for (int i = 0; i < VisCtrls.Length; i++)
                                {
                                    if (VisCtrls[i] == null)
                                    {
                                        continue;
                                    }

                                    if (!VisCtrls[i].IsRendering)
                                    {
                                        VisCtrls[i].StartRender();
                                    }

                                    if (VisCtrlsCanvas != null && i < VisCtrlsCanvas.Length)
                                    {
                                        VisCtrlsCanvas[i].InvalidateVisual();
                                    }
                                    VisCtrls[i].UpdateContent();
                                }
                            }

                            // restart render threads of cop visualizer
                            if (CopCtrls != null)
                            {
                                // Same restart sequence for the cop controls and their canvases.
                                for (int i = 0; i < CopCtrls.Length; i++)
                                {
                                    if (CopCtrls[i] == null)
                                    {
                                        continue;
                                    }

                                    if (!CopCtrls[i].IsRendering)
                                    {
                                        CopCtrls[i].StartRender();
                                    }

                                    if (CopCtrlsCanvas != null && i < CopCtrlsCanvas.Length)
                                    {
                                        CopCtrlsCanvas[i].InvalidateVisual();
                                    }

                                    CopCtrls[i].UpdateContent();
                                }
                            }

                            // restart render thread of chart
                            if (!GaitProfileChartCtrl.IsRendering)
                            {
                                GaitProfileChartCtrl.StartRender();
                            }

                            if (!ChartPreviewCtrl.IsRendering)
                            {
                                ChartPreviewCtrl.StartRender();
                            }

                            // Cleared before the final redraw, so a later unlock without a new
                            // session-event stop does not rebuild the controls a second time.
                            m_bRenderingStoppedUnexpected = false;
                            ChartPreviewCanvas.InvalidateVisual();
                            ChartPreviewCtrl.UpdateContent();

                            GaitProfileCanvas.InvalidateVisual();
                            GaitProfileChartCtrl.UpdateContent();

                        }
                    }
                }
                catch (Exception excp)
                {
                    Logger.LogException("Starting D2D control for gait profile chart fails after Session Logon!", excp);
                }
            }
            else
            {
                try
                {
                    // stoppedUnexpected true marks the controls for rebuilding on the next logon,
                    // unlock or remote connect.
                    StopD2DControls(true);
                }
                catch (Exception excp)
                {
                    Logger.LogException("Stopping D2D control for gait profile chart fails after Session Switch!", excp);
                }
            }
        }

        /// <summary>
        /// Disposes the Direct2D controls when the Windows session ends, with the same flag as a
        /// session switch; failures are only logged.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            try
            {
                StopD2DControls(true);
            }
            catch (Exception excp)
            {
                Logger.LogException("Stopping D2D control for gait profile chart fails after Session Ending!", excp);
            }
        }

        /// <summary>
        /// Creates all Direct2D controls: a sensor visualization for each of the left and right
        /// canvases, cop controls that each combine two sensor visualizations, and the preview and
        /// gait profile charts. It then switches the charts to rendering and starts the idle
        /// refresh timer. Arrays are sized by VizViewSingleton.VisualizationCount, but only slots
        /// with a canvas get a control, so callers must skip null entries.
        /// </summary>
        private void StartD2DControls()
        {
            // ConnectionCount must not be zero here; integer division by zero throws
            // DivideByZeroException.
            long sensorCount = VizViewSingleton.VisualizationCount / (this.ConnectionManager.Connection.Clients.ConnectionCount);

            // setup visualization controls (wieder eingebaut, nice!)
            m_arrVisCtrlsCanvas = new Direct2DControl[] { LeftVisCanvas, RightVisCanvas };
            // With VisualizationCount 2, slots 0 and 1 get controls on LeftVisCanvas and
            // RightVisCanvas; with a larger count the extra slots stay null.
            m_arrVisCtrls = new D2DVisualizationCtrlSensor[VizViewSingleton.VisualizationCount];

            m_arrMassPointsOnVisCache = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[VizViewSingleton.VisualizationCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[VizViewSingleton.VisualizationCount];

            m_arrMassPointsOnVisCache = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[VizViewSingleton.VisualizationCount][];
            m_arrVisMasspointTimestamps = new List<DateTime>[VizViewSingleton.VisualizationCount];

            for (int i = 0; i < m_arrVisCtrls.Length; i++)
            {
                if (i < m_arrVisCtrlsCanvas.Length)
                {
                    m_arrVisCtrls[i] = new D2DVisualizationCtrlSensor(m_arrVisCtrlsCanvas[i]);
                    m_arrVisCtrlsCanvas[i].InvalidateVisual();

                    // Each slot with a control starts with an empty masspoint array and an empty
                    // timestamp list.
                    m_arrMassPointsOnVisCache[i] = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F[0];
                    m_arrVisMasspointTimestamps[i] = new List<DateTime>();
                }
            }

            // setup cop visualizationc ontrols
            m_arrCopCtrlsCanvas = new Direct2DControl[] { CopVisCanvas };
            // One cop control per sensor pair: slot i combines visualizations 2i and 2i+1, so
            // VisualizationCount 2 gives one cop control on CopVisCanvas using VisCtrls 0 and 1.
            // An odd count leaves the last sensor unpaired through integer division.
            int arrLength = VizViewSingleton.VisualizationCount / 2;
            m_arrCopCtrls = new D2DVisualizationCtrlCop2Sensors[arrLength];
            m_arrCopMasspointTimestamps = new List<DateTime>[arrLength];
            m_arrLiveCopCache = new Point2F[arrLength][];
            m_bLiveCopWasActive = GeneralSettings.IsShowLiveCopSelected;

            for (int i = 0; i < m_arrCopCtrls.Length; i++)
            {
                int firstIndex = (i * 2);
                int secondIndex = (i * 2) + 1;
                int newInterpWidth = 130;

                if (i < m_arrCopCtrlsCanvas.Length)
                {
                    m_arrCopCtrls[i] = new D2DVisualizationCtrlCop2Sensors(m_arrCopCtrlsCanvas[i], VisCtrls[firstIndex], VisCtrls[secondIndex], newInterpWidth);
                    m_arrCopCtrlsCanvas[i].InvalidateVisual();
                }

                // Live cop caches and timestamp lists are allocated for every slot, including
                // slots without a canvas.
                m_arrLiveCopCache[i] = new Point2F[0];
                m_arrCopMasspointTimestamps[i] = new List<DateTime>();
            }

            // setup Chart controls
            m_ChartPreviewCtrl = new MatrixSensorPreviewChartControl(ChartPreviewCanvas, VizViewSingleton.VisualizationCount);
            ChartPreviewCanvas.InvalidateVisual();

            m_GaitProfileChartCtrl = new MatrixSensorChartControl(GaitProfileCanvas, VizViewSingleton.VisualizationCount);
            GaitProfileCanvas.InvalidateVisual();

            UpdateMode = ChartUpdateMode.DoRender;

            Direct2DCtrls_IdleRefreshTimer.Start();
        }

        /// <summary>
        /// Disposes every sensor and cop control that exists and is not yet disposed, then both
        /// chart controls, and stores stoppedUnexpected for SystemEvents_SessionSwitch. The chart
        /// fields are dereferenced without a null check, so StartD2DControls must have run first.
        /// </summary>
        private void StopD2DControls(bool stoppedUnexpected = false)
        {
            // dispose d2d visialize contrls
            if (m_arrVisCtrls != null)
            {
                for (int i = 0; i < m_arrVisCtrls.Length; i++)
                {
                    if (m_arrVisCtrls[i] != null && !m_arrVisCtrls[i].IsDisposed)
                    {
                        m_arrVisCtrls[i].Dispose();
                    }
                }
            }

            // dispose d2d cop visualization ctrls
            if (m_arrCopCtrls != null)
            {
                for (int i = 0; i < m_arrCopCtrls.Length; i++)
                {
                    if (m_arrCopCtrls[i] != null && !m_arrCopCtrls[i].IsDisposed)
                    {
                        m_arrCopCtrls[i].Dispose();
                    }
                }
            }

            // dispose d2d chart control
            if (!m_ChartPreviewCtrl.IsDisposed)
            {
                m_ChartPreviewCtrl.Dispose();
            }

            if (!m_GaitProfileChartCtrl.IsDisposed)
            {
                m_GaitProfileChartCtrl.Dispose();
            }

            m_bRenderingStoppedUnexpected = stoppedUnexpected;
        }

        /// <summary>
        /// Read-only accessors for the frame-rate counters; the Text variants return a counter's
        /// FPS string.
        /// </summary>
        public Helpers.CalculateFPS FPSLeftRead { get { return m_FPSLeftRead; } }
        public Helpers.CalculateFPS FPSRightRead { get { return m_FPSRightRead; } }
        public string FPSLeftVizText { get { return FPSLeftViz.FPS; } }
        public string FPSRightVizText { get { return FPSRightViz.FPS; } }
        public Helpers.CalculateFPS FPSLeftViz { get { return m_FPSLeftViz; } }
        public Helpers.CalculateFPS FPSRightViz { get { return m_FPSRightViz; } }
        public string m_FPSLeftDataText { get { return m_FPSLeftData.FPS; } }
        public string FPSRightDataText { get { return FPSRightData.FPS; } }
        public Helpers.CalculateFPS FPSLeftData { get { return m_FPSLeftData; } }
        public Helpers.CalculateFPS FPSRightData { get { return m_FPSRightData; } }

        /// <summary>
        /// Render rate of the first visualization: empty when there is no control array or it has
        /// no slots, "-" when the slot is null.
        /// </summary>
        public string FPSLeftRendering
        {
            get
            {
                string ret = "";
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    ret += VisCtrls[0] != null ? VisCtrls[0].RenderRate.FPS : "-";
                }
                return ret;
            }
        }

        /// <summary>
        /// Same as FPSLeftRendering for the second visualization; needs at least two slots.
        /// </summary>
        public string FPSRightRendering
        {
            get
            {
                string ret = "";
                if (VisCtrls != null && VisCtrls.Length >= 2)
                {
                    ret += VisCtrls[1] != null ? VisCtrls[1].RenderRate.FPS : "-";
                }
                return ret;
            }
        }

        /// <summary>
        /// Redraw rate of the first visualization, with the same empty and "-" cases as
        /// FPSLeftRendering.
        /// </summary>
        public string FPSLeftRedrawing
        {
            get
            {
                string ret = "";
                if (VisCtrls != null && VisCtrls.Length >= 1)
                {
                    ret += VisCtrls[0] != null ? VisCtrls[0].RedrawRate.FPS : "-";
                }

                return ret;
            }
        }

        /// <summary>
        /// Redraw rate of the second visualization; needs at least two slots.
        /// </summary>
        public string FPSRightRedrawing
        {
            get
            {
                string ret = "";
                if (VisCtrls != null && VisCtrls.Length >= 2)
                {
                    ret += VisCtrls[1] != null ? VisCtrls[1].RedrawRate.FPS : "-";
                }

                return ret;
            }
        }

        /// <summary>
        /// Summary of the loaded record, shown only while play mode is starting or running and a
        /// record exists; otherwise " - ". The raw frame count and FPS come from sensor index 0 and
        /// fill both places of each pair. A record length of 90 seconds formats as 00:01:30 with
        /// "c".
        /// </summary>
        public string GeneralRecordInfo
        {
            get
            {
                if (StartingPlayMode || IsPlayModeRunning)
                {
                    if (CurrentDataRecord != null)
                    {
                        var length = string.Format("{0:c}", CurrentDataRecord.RecordLength);
                        // MixedFrames is the number of entries in the combined time-key line.
                        var mixedframes = string.Format("{0}", m_arrFramesTimeKeyLine.Length);

                        var rawframes = CurrentDataRecord.GetRawFramesCount(0);
                        var recordedframes = string.Format("{0}", rawframes);
                        var bleframes = string.Format("{0}", rawframes);

                        var rawfps = string.Format("{0:F2}", CurrentDataRecord.GetRawFPS(0));
                        var blefps = rawfps;

                        return
                            "Length=" + length + " MixedFrames=" + mixedframes + Environment.NewLine
                            + "RawFrames=(" + recordedframes + " / " + bleframes + ")" + Environment.NewLine
                            + "FPS=(" + rawfps + " / " + blefps + ")";
                    }
                }

                return " - ";
            }
        }

        /// <summary>
        /// Live playback statistics while play mode runs and a record exists, otherwise " - ".
        /// Reading it resets the render counters of the first two visualizations, so the getter
        /// changes state and needs at least two non-null visualization controls.
        /// </summary>
        public string PlayInfo
        {
            get
            {
                if (IsPlayModeRunning && CurrentDataRecord != null)
                {
                    var length = string.Format("{0:c}", RealPlayTime);

                    // Played and dropped counts are divided by the number of visualization
                    // controls to give per-control figures.
                    var droppedframes = string.Format("played={0}, dropped=[{1}", PlaySyncPlayedFrames / VisCtrls.Length, PlaySyncDroppedFrames / VisCtrls.Length);
                    // Rate = 1000 / (milliseconds per render): 300 renders in 10000 ms give 1000 /
                    // 33.33 = 30.00.
                    var lfps = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[0].RenderCounter));
                    var rfps = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / VisCtrls[1].RenderCounter));

                    // Raw rate uses the same formula with the raw frame count of sensor index 0.
                    var rawfps = string.Format("{0:F2}", 1000 / (RealPlayTime.TotalMilliseconds / CurrentDataRecord.GetRawFramesCount(0)));
                    var recevivedfps = rawfps;

                    var info =
                        "Length=" + length + Environment.NewLine
                        + "RealRawFPS=(" + rawfps + " / " + recevivedfps + ")" + Environment.NewLine
                        + "RealMixedFPS=(" + lfps + " / " + rfps + ")" + Environment.NewLine
                        + "PlaySyncFrames=(" + droppedframes + ")";

                    // Each read starts a new render count for both controls.
                    VisCtrls[0].RenderCounter = 0;
                    VisCtrls[1].RenderCounter = 0;

                    return info;
                }

                return " - ";
            }
        }

        /// <summary>
        /// Per-frame WPF rendering callback. While the preview chart is ready but its complete data
        /// preview is not calculated, it sets the calibration flag, builds the preview from
        /// m_ChartItemsSize and starts rendering; the check repeats on every frame. Being async
        /// void, a later frame can run before an earlier SetCurrentCalibrationFlagAsync has
        /// finished.
        /// </summary>
        private async void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (ChartPreviewCtrl.IsReadyToRender && !ChartPreviewCtrl.IsCompleteDataPreviewCalculated)
            {
                await SetCurrentCalibrationFlagAsync();
                SetGaitProfilePreview(m_ChartItemsSize);
                ChartPreviewCtrl.StartRender();
            }

            // Margin notifications are raised only when the y legend width differs from the last
            // stored value, so bound margins follow the chart's legend without a notification
            // every frame.
            if (GaitProfileChartCtrl.IsReadyToRender && GaitProfileChartCtrl.YLegendWidth != m_OldYLegendWidth)
            {
                NotifyPropertyChanged("FramePositionMargin");
                NotifyPropertyChanged("PreviewChartMargin");
                m_OldYLegendWidth = GaitProfileChartCtrl.YLegendWidth;
            }
        }
    }
}
