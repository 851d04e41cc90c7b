/*
 * Runs the remote record lifecycle of the measurement page: starting a record on the connected
 * sensors after battery, overwrite and time-sync checks, stopping it, and downloading, saving or
 * deleting recorded data. Each flow shows a wait screen and hides it again in a finally block, and
 * most refusals send the page back to Live mode through SetCurrentMode. Stopping and downloading
 * block on the shared events SignalEvent_ChooseRecordHandlingFinished and
 * SignalEvent_DownloadAndSaveRecordFinished, resetting them after each wait.
 * ThisPage.MultiFileRecordingAllowed selects a path that skips the overwrite and record-info
 * checks. Both button handlers share one guard that ignores clicks while another is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Converters;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Resources;

using Microsoft.Win32;

using VisuPressPlugins;


using Talmevio.AppConstructionKit.AppPage;

using Helpers;
using Helpers.Extensions;

using Talmevio.AppConstructionKit.AppControls;
using MasterDataComponents;
using MeasuringComponents;
using FtdiCommunication;
using VisuPress.DataTransfer;
using VisuPress.CoreTypes;
using VisuPress.Logging;


namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Measurement page
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        #region methods

        /// <summary>
        /// Returns true only when StartRemoteRecord reported 0 and the page has switched to Record
        /// mode. Every refusal or failure path hides the wait screen, returns to Live mode and
        /// returns false. The order matters: the battery check and overwrite confirmation come
        /// before anything changes on the devices, streaming is stopped before time sync, and time
        /// sync must succeed before the record is started.
        /// </summary>
        private async Task<bool> DoStartingRecord()
        {
            try
            {
                await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StartingRecord"), 0);


                // get lowest soci
                byte u8SOCIMin = 0xFF;
                // Scans every client slot and keeps the smallest SOCI among compatible connected
                // clients only. If no compatible client is connected the value stays 0xFF, so the
                // warning below then appears only when the threshold is set that high.
                for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(i) &&
                        GetSOCI(i) <= u8SOCIMin)
                    {
                        u8SOCIMin = GetSOCI(i);
                    }
                }

                // show hint if one connected component battery is low
                if (u8SOCIMin <= Properties.Settings.Default.SOCIThresholdStreamingAlarm)
                {
                    // Yes is the default button. Any other answer abandons the start before
                    // streaming has been touched, so switching back to Live mode is the only
                    // cleanup needed.
                    MessageDialog NoRecordPossibleBatteryLow_Dialog = new MessageDialog(GetPageStringResource("StartRecord_WarningLowBatteryDialogText"),
                        GetPageStringResource("StartRecord_WarningLowBatteryDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    MessageBoxResult res = await NoRecordPossibleBatteryLow_Dialog.ShowAsync(false);
                    if (res != MessageBoxResult.Yes)
                    {
                        HideWaitScreen(false);

                        await SetCurrentMode(VisualizationMode.Live);

                        return false;
                    }
                }


                // start record

                bool bLiveStreamStopped = true;

                // The overwrite warning is skipped when the user ticked its don't-show-again box
                // earlier, or when multi-file recording keeps previous data. Both branches stop
                // data reading on the current USB master. Without a master set, bLiveStreamStopped
                // stays true and time sync is still attempted.
                if (Properties.Settings.Default.DontShowAgain_StartRecord_OverwriteData == false &&
                    !ThisPage.MultiFileRecordingAllowed)
                {
                    MessageDialogEx StartRecord_OverwriteDataDialog = new MessageDialogEx(
                            GetPageStringResource("StartRecord_WarningOverwriteDataDialogText"),
                            GetPageStringResource("StartRecord_WarningOverwriteDataDialogTitle"),
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                            GetPageStringResource("DontShowAgain_StartRecord_OverwriteDataText"),
                            false
                        );

                    // stop streaming server
                    if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                    {
                        bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                    }

                    MessageBoxResult res = await StartRecord_OverwriteDataDialog.ShowAsync(false);
                    if (res != MessageBoxResult.Yes)
                    {
                        HideWaitScreen(false);

                        await SetCurrentMode(VisualizationMode.Live);

                        return false;
                    }

                    // The checkbox state is stored only after a Yes. A declined dialog leaves the
                    // setting unchanged, so the warning returns next time.
                    Properties.Settings.Default.DontShowAgain_StartRecord_OverwriteData =
                        StartRecord_OverwriteDataDialog.CheckboxChecked;
                }
                else
                {
                    // stop streaming server
                    if (ConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                    {
                        bLiveStreamStopped = await ConnectionManager.Measure.StopDataReading();
                    }
                }


                // sync time with sensors
                bool bTimeSyncSuccess = false;
                // If stopping the stream failed, time sync is not attempted and bTimeSyncSuccess
                // stays false. A failed stop therefore ends in the same time-sync error dialog.
                if (bLiveStreamStopped)
                {
                    bTimeSyncSuccess = await ConnectionManager.Record.SynchronizeTime();
                }

                if (bTimeSyncSuccess == false)
                {
                    await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCausedTimeSyncFailedDialogText"),
                        GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);

                    this.HideWaitScreen(false);

                    await SetCurrentMode(VisualizationMode.Live);

                    return false;
                }


                // A null span is passed when the chosen time reaches the maximum; otherwise the
                // minutes become a fixed duration. Example: 30 minutes with a maximum of 60 gives
                // a 30-minute span, while 60 of 60 passes null.
                TimeSpan? hTimeSpan = null;
                if (this.RecordTimeInMinutes < this.MaxRecordTimeInMinutes)
                {
                    hTimeSpan = TimeSpan.FromMinutes(this.RecordTimeInMinutes);
                }

                bool bIsRecordStarted = true;

                int iRecordStartRetValue = 0;

                // StartRemoteRecord takes the current master-data Id, the optional duration and
                // the loaded record description. 0 means started; any other value is an error code
                // decoded below.
                iRecordStartRetValue = await ConnectionManager.Record.StartRemoteRecord(this.CurrentMasterData.Id, hTimeSpan, CurrentLoadedRecordDescription);
                if (iRecordStartRetValue != 0)
                {
                    bIsRecordStarted = false;

                    // Codes 10 to 19 are storage-card errors, and subtracting 11 maps them onto
                    // FlashStorageStatus; for example, 13 becomes (FlashStorageStatus)2. Only the
                    // card-full, no-card/invalid-card and communication-error members get their
                    // own dialog. Any other status in this range shows nothing before the method
                    // returns to Live.
                    if (iRecordStartRetValue >= 10 && // 10 at least for sc card error
                        iRecordStartRetValue < 20) // 20 where sensor error start
                    {
                        FlashStorageStatus retVal = (FlashStorageStatus)(iRecordStartRetValue - 11);
                        if (retVal == FlashStorageStatus.CardIsFull)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardFullDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);
                        }
                        else if (retVal == FlashStorageStatus.ErrorOrNoCardPresent ||
                                 retVal == FlashStorageStatus.InvalidCard)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseSDCardErrorDialogText"),
                                    GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);
                        }
                        else if (retVal == FlashStorageStatus.CommunicationError)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"),
                                    GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);
                        }
                    }
                    else
                    {
                        // Codes outside 10..19 are logged. The dialog shown for them depends only
                        // on whether any connection is currently disturbed.
                        await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");

                        if (this.ConnectionManager.Connection.IsAtLeastOneConnectionDisturbed)
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedCauseDisturbedDialogText"),
                                GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);
                        }
                        else
                        {
                            await new ErrorMessageDialog(GetPageStringResource("StartRemoteRecordFailedDialogText"),
                                    GetPageStringResource("StartRemoteRecordFailedDialogTitle")).ShowAsync(false);
                        }
                    }

                    this.HideWaitScreen(false);

                    await SetCurrentMode(VisualizationMode.Live);

                    // bIsRecordStarted is false on this path, so the method returns false.
                    return bIsRecordStarted;
                }
                else
                {
                    bIsRecordStarted = true;
                }

                // Success path. The flag reset here is read again in DoStopRunningRecord, where it
                // decides whether the fast record-handling option may be offered.
                HideWaitScreen(false);

                this.m_bRecordWasRunningWhileConnecting = false;

                // Without multi-file recording, live markers and their folders for the current
                // devices are cleared before Record mode starts. This matches the overwrite
                // warning shown earlier.
                if (!ThisPage.MultiFileRecordingAllowed)
                {
                    ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices();
                }

                // After the mode switch, the record timer is started and
                // UpdateCurrentRecordTime(false) is called once. The elapsed time therefore shows
                // at once instead of after the first timer tick.
                await SetCurrentMode(VisualizationMode.Record);


                // start record timer to show record time
                this.CurrentRecordTimer.Start();

                // do direct update after record start
                await UpdateCurrentRecordTime(false);


                return bIsRecordStarted;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method falls through to return false without
                // changing the visualization mode.
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("DoStartingRecord() failed!", ex);
            }
            finally
            {
                // The finally block hides the wait screen on every exit, including the early
                // returns. It also raises IsRecordModeRunning so bindings re-read the running
                // state.
                HideWaitScreen(false);

                this.NotifyPropertyChanged("IsRecordModeRunning");
            }

            return false;
        }


        /// <summary>
        /// Returns true once the record was stopped and its follow-up handling has finished.
        /// Returns false when no record is running, when StopRecord fails, or on an exception. The
        /// finally block hides the wait screen and notifies IsRecordModeRunning on every exit.
        /// </summary>
        private async Task<bool> DoStopRunningRecord()
        {
            try
            {
                if (this.IsRecordModeRunning)
                {
                    // start wait screen
                    await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StoppingRecord"), 0);

                    bool bCouldUseFastDataRecord = false;
                    // IsListeningForStreamData is sampled before streaming is paused. A true value
                    // lets the fast-save option be offered further down.
                    if (this.ConnectionManager.Record.IsListeningForStreamData)
                    {
                        bCouldUseFastDataRecord = true;
                    }

                    // stop streaming and stop record.
                    await ConnectionManager.Measure.PauseStreamingData();
                    // Streaming is paused and given 100 ms before StopRecord sends
                    // StopRemoteRecord and stops the record timer. On failure the page returns to
                    // Live mode.
                    await Task.Delay(100);
                    if (!await StopRecord())
                    {
                        HideWaitScreen(false);

                        await SetCurrentMode(VisualizationMode.Live);

                        return false;
                    }

                    // Cleared before either branch. Only the multi-file Yes path below sets it
                    // back to true.
                    this.UserChoiceOpenJustDownloadedFile = false;

                    if (!ThisPage.MultiFileRecordingAllowed)
                    {
                        // If fast download / save record is not allowed at all (ThisPage.FastSaveRecordAllowed),
                        // StartChooseRecordHandlingDialog() is always called with the parameter 'bAlsoDownloadRecord = true'.
                        // The 'Don't show this again' option gets reset to 'false' again, when you leave the 'Einstellungen' page
                        // during stream mode or during record mode.
                        // -> It prevents doing things to fast.
                        if (ThisPage.FastSaveRecordAllowed)
                        {
                            // The handling dialog gets false only when the record was not already
                            // running while connecting and stream data was being listened to.
                            // Every other combination passes true.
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

                        // finish record stop handling with a certain DownloadAndSaveRecordStopRecordBehaviour.
                        VisuPressMainWindow.WaitForEvent(SignalEvent_ChooseRecordHandlingFinished, TimeSpan.FromMilliseconds(-1));

                        SignalEvent_ChooseRecordHandlingFinished.Reset();
                    }
                    else
                    {
                        // 'ThisPage.MultiFileRecordingAllowed' is mostly intented for run tests (Streaming Stability tests),
                        // so download and save automatically the recorded data, wait some time for the sensors
                        // to transfer the recorded rataframes to the connected master and continue as usually.
                        // It delete the current liveMarkerList, to - so far - no bad liveMarkers would remain in the list
                        // for the next .prc files and playing of this records (in the- so far- full VisuPress with
                        // several/many VisuPress views with liveMarkers).

                        m_LiveMarkerList.Clear();

                        // After the list is cleared, the marker controls are reset, LiveMarkerList
                        // is re-announced and visibility is updated, so the view matches the empty
                        // list.
                        this.SetLiveMarkerControlElementsToDefaults();
                        NotifyPropertyChanged("LiveMarkerList");
                        this.UpdateLiveMarkerListVisibility();

                        // The wait screen is hidden before the question so the Yes/No dialog is
                        // visible. Yes downloads the record file reported by the device and
                        // switches to Play mode; No returns to Live.
                        this.HideWaitScreen(false);
                        MessageDialog writeTestData = new MessageDialog(GetPageStringResource("CurrentRecord_HandlingDialogText"),
                            GetPageStringResource("CurrentRecord_HandlingDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                        MessageBoxResult res = await writeTestData.ShowAsync(false);
                        if (res == MessageBoxResult.Yes)
                        {
                            this.UserChoiceOpenJustDownloadedFile = true;

                            // if record was stopped, send stop record cmd allready done in 'StopRecord'
                            bool bDownloadStarted = await DownloadRecordData(this.ConnectionManager.Record.CurrentRecordDeviceFile);

                            // Only one file is allowd (FileName: RecordData.bin; RecordInfo.ini) 
                            if (bDownloadStarted)
                            {
                                // The wait happens only when bDownloadStarted is true, so the code
                                // does not block on an event no download will set. The reset runs
                                // in both cases, so a stale signal cannot release the next wait.
                                VisuPressMainWindow.WaitForEvent(SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1));
                            }

                            SignalEvent_DownloadAndSaveRecordFinished.Reset();

                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            this.UserChoiceOpenJustDownloadedFile = false;

                            await SetCurrentMode(VisualizationMode.Live);
                        }
                    }

                    // This true covers both the single-file and the multi-file branch. The final
                    // return false is reached only when no record was running or an exception
                    // occurred.
                    return true;
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("DoStopRunningRecord() failed!", ex);
            }
            finally
            {
                HideWaitScreen(false);

                this.NotifyPropertyChanged("IsRecordModeRunning");
            }

            return false;
        }


        /// <summary>
        /// If record is still running, stop it.
        /// The Stop command sent after clicking stop recording button will only stop the record on the
        /// connected master. Sometimes this only disturbs many other commands afterwards.<br />
        /// So it's recommendeded to send the correct sop record command to all connected clients. 
        /// </summary>
        private async Task<bool> StopRecord()
        {
            // Succeeds only when StopRemoteRecord returns true; the record timer is then stopped
            // and UpdateCurrentRecordTime(true) refreshes the shown time once more. A false result
            // is logged, shown in an error dialog and returned. An exception is logged and also
            // yields false. The finally block hides the wait screen on every exit, so the caller
            // continues without one.
            try
            {
                // start wait screen
                await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_StoppingRecord"), 0);

                bool bRet = await ConnectionManager.Record.StopRemoteRecord();
                if (bRet == false)
                {
                    await Logger.LogErrorAsync("Die Messdatenaufnahme konnten nicht korrekt gestoppt werden!");

                    await new ErrorMessageDialog(GetPageStringResource("StopDataReadingFailedDialogText"),
                        GetPageStringResource("StopDataReadingFailedDialogTitle")).ShowAsync(false);

                    this.HideWaitScreen(false);

                    return false;
                }

                // The timer is stopped only after the devices confirmed the stop. A failed stop
                // leaves the elapsed time running.
                this.CurrentRecordTimer.Stop();


                // do direct update after record stop
                await UpdateCurrentRecordTime(bRet);


                return true;
            }
            catch (Exception ex)
            {
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("StopRecord(() failed!", ex);
            }
            finally
            {
                HideWaitScreen(false);
            }

            return false;
        }


        /// <summary>
        /// Click handler for the download button. The lock makes the check-and-set of
        /// IsAsyncCmdBarBtnClickFinished atomic, so a second click while the first is still
        /// awaiting returns at once. The flag is released in finally, without the lock, once the
        /// work is done.
        /// </summary>
        private async void DownloadRecordDataButton_Click(object sender, RoutedEventArgs e)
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
                // start wait screen
                if (this.CurrentVisualizationMode == VisualizationMode.None ||
                    this.StartingLiveMode ||
                    this.CurrentVisualizationMode == VisualizationMode.Record)
                {
                    await SetCurrentMode(VisualizationMode.None);
                }
                await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_DownloadRecord"), 0);


                // StartConnectionSelection(true) continues the download flow with the wait screen
                // still visible. This handler hides it only on an exception.
                await StartConnectionSelection(true);
            }
            catch (Exception ex)
            {
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("DownloadRecordDataButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }


        /// <summary>
        /// deviceFileInfo must not be null despite its default, because it is dereferenced at once.
        /// Null ends in the general catch, which logs it and returns false. The file is read from
        /// the client where it was first found and offered for saving under a client-prefixed name.
        /// </summary>
        private async Task<bool> DownloadSystemFile(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                // Download from each selected connected device the same file to the same local path (per default: Desktop)
                // Differantiate between the same filenames from different devices by adding "Client" + idx + " ".
                byte[] FileBuffer;
                FileBuffer = await this.ConnectionManager.Files.DownloadFile(ConnectionManager.Connection.Clients.ClientAddressFromIndex(deviceFileInfo.FirstFoundOnClientIndex), deviceFileInfo.FilePathDevice, OnDownloadRecordProgress);

                SaveFileDialog sf = new SaveFileDialog();
                // Example: FirstFoundOnClientIndex 2 and FileNameLocal "trace.log" give the
                // suggested name "Client2 trace.log". The same file from different clients
                // therefore keeps distinct names.
                sf.FileName = "Client" + deviceFileInfo.FirstFoundOnClientIndex.ToString() + " " + deviceFileInfo.FileNameLocal;
                sf.Title = "Save system file";
                // If the save dialog is cancelled, nothing is written. The download still counts
                // as Successful and the finished event is still set.
                if (sf.ShowDialog() == true)
                {
                    using (Stream fs = sf.OpenFile())
                    {
                        await fs.WriteAsync(FileBuffer, 0, FileBuffer.Length);
                    }
                }

                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Successful);

                // Setting the event releases any code waiting on
                // SignalEvent_DownloadAndSaveRecordFinished, such as the multi-file stop path.
                SignalEvent_DownloadAndSaveRecordFinished.Set();

                return true;
            }
            // OperationCanceledException is thrown by pressing cancel Button from AbortWaitScreenBox
            catch (OperationCanceledException)
            {
                // A cancel becomes a finished signal only in multi-file mode, and
                // FileDownloadIsAborted makes that happen once per abort. Outside that mode the
                // cancel falls through to return false without signalling.
                if (ThisPage.MultiFileRecordingAllowed == true)
                {
                    if (FileDownloadIsAborted == false)
                    {
                        FileDownloadIsAborted = true;

                        this.DownloadingRecord = false;

                        SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("DownloadSystemFile() failed!", ex);
            }

            return false;
        }


        /// <summary>
        /// Prepares a fresh PlantaPressDataRecord and per-sensor counters, starts
        /// ProcessRecordData, and hands the transfer to ConnectionManager.Record.DownloadRecordData
        /// with OnDownloadRecordFinished and OnDownloadRecordProgress as callbacks. In multi-file
        /// mode this happens without checks and the wait screen can abort it. Otherwise the record
        /// info on the devices is checked and confirmed by the user first. True means the transfer
        /// was handed over; a failed hand-over is reported only by a dialog.
        /// </summary>
        private async Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                await this.ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ReadRecordInfo"), 0);

                if (ThisPage.MultiFileRecordingAllowed == true)
                {
                    this.CurrentDataRecord = new PlantaPressDataRecord(
                        this.ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                        CurrentMasterData.Id,
                        this.CurrentMasterData.AccountNumber,
                        this.m_MinNmScale,
                        this.m_MaxNmScale,
                        (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet);

                    // Passing FileDownloadAbortedByUser lets the wait screen's cancel button abort
                    // the transfer, which arrives as the OperationCanceledException handled below.
                    // The message starts with 0.
                    await this.ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0), 0, FileDownloadAbortedByUser);

                    // All per-transfer state is reset before ProcessRecordData starts: header
                    // fields from the previous transfer are cleared and the three per-sensor
                    // arrays are sized to the sensor connection count. Example: two sensors give
                    // two frame counters at 0 and two end and finish flags at false.
                    int connectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                    this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                    this.m_OnEndRecordTransferData_OriginalTimeStamp = null;
                    this.m_OnEndRecordTransferData_RecordGuid = null;
                    m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                    StreamRecordEnded = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                    StreamRecordFinishResult = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                    ProgressMessages = null;
                    this.DownloadingRecord = true;
                    ProcessRecordData.Start();

                    if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress))
                    {
                        // The failure dialog is shown through CurrentAppDispatcher.InvokeAsync.
                        // The method still returns true afterwards.
                        await CurrentAppDispatcher.InvokeAsync<Task>(async delegate ()
                        {
                            await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"),
                                GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error).ShowAsync(false);
                        });
                    }

                    return true;
                }
                else
                {
                    // Without multi-file recording, the device contents are checked first.
                    // IgnoreDownloadRestrictions bypasses both the CanDownload result and the
                    // patient-id comparison.
                    RecordInfoCheckResult resRecordInfo = await CheckRecordDataBeforeDownload();
                    if (resRecordInfo.CanDownload || ThisPage.IgnoreDownloadRestrictions)
                    {
                        // The check compares the Guid string of the current master data with the
                        // device's PatientId, ignoring case. On a mismatch the user must confirm
                        // with Yes, and the normal info dialog is then skipped.
                        if (ThisPage.IgnoreDownloadRestrictions == false &&
                            this.CurrentMasterData.Id.ToString().ToLower() != resRecordInfo.PatientId.ToLower())
                        {
                            MessageDialog idMatchFailed_Dialog = new MessageDialog(String.Format(GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogText"), resRecordInfo.RecordDate, resRecordInfo.PatientName),
                                GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

                            MessageBoxResult resDownloadNow = await idMatchFailed_Dialog.ShowAsync(false);
                            if (resDownloadNow != MessageBoxResult.Yes)
                            {
                                return false;
                            }
                        }
                        else if (Properties.Settings.Default.DontShowAgain_DownloadRecord == false)
                        {
                            // The info dialog appears only when the ids match and the user has not
                            // suppressed it. Its checkbox state is stored only after a Yes.
                            MessageDialogEx DownloadRecord_InfoDialog = new MessageDialogEx(
                                    String.Format(GetPageStringResource("DownloadRecord_InfoDialogText"), resRecordInfo.RecordDate, resRecordInfo.PatientName),
                                    GetPageStringResource("DownloadRecord_InfoDialogTitle"),
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes,
                                    GetPageStringResource("DontShowAgain_DownloadRecordText"),
                                    false
                                );

                            MessageBoxResult res = await DownloadRecord_InfoDialog.ShowAsync(false);
                            if (res != MessageBoxResult.Yes)
                            {
                                return false;
                            }

                            Properties.Settings.Default.DontShowAgain_DownloadRecord =
                                DownloadRecord_InfoDialog.CheckboxChecked;
                        }

                        this.CurrentDataRecord = new PlantaPressDataRecord(
                            this.ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                            CurrentMasterData.Id,
                            this.CurrentMasterData.AccountNumber,
                            this.m_MinNmScale,
                            this.m_MaxNmScale,
                            (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet);

                        // Here null is passed instead of FileDownloadAbortedByUser, so this
                        // transfer offers no abort from the wait screen.
                        await this.ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0), 0, null);

                        int connectionCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                        this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                        this.m_OnEndRecordTransferData_OriginalTimeStamp = null;
                        this.m_OnEndRecordTransferData_RecordGuid = null;
                        m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray<long>(connectionCount, 0);
                        StreamRecordEnded = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                        StreamRecordFinishResult = ArrayHelper.CreateAndInitArray<bool>(connectionCount, false);
                        this.DownloadingRecord = true;
                        ProgressMessages = null;
                        ProcessRecordData.Start();

                        if (!await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress))
                        {
                            await CurrentAppDispatcher.InvokeAsync<Task>(async delegate ()
                            {
                                await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"),
                                    GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error).ShowAsync(false);
                            });
                        }

                        return true;
                    }
                    else
                    {
                        // Reached when CanDownload is false and there is no override. The user is
                        // told no download is possible and nothing is transferred.
                        MessageDialog noRecordDataDialog = new MessageDialog(GetPageStringResource("DownloadRecord_ImpossibleDialogText"),
                            GetPageStringResource("DownloadRecord_ImpossibleDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
                        await noRecordDataDialog.ShowAsync(false);

                        return false;
                    }
                }
            }
            // OperationCanceledException is thrown by pressing cancel Button from AbortWaitScreenBox
            catch (OperationCanceledException)
            {
                // Same cancel handling as in DownloadSystemFile. Outside multi-file mode the
                // cancel falls through to the final return false.
                if (ThisPage.MultiFileRecordingAllowed == true)
                {
                    if (FileDownloadIsAborted == false)
                    {
                        FileDownloadIsAborted = true;

                        this.DownloadingRecord = false;

                        SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                HideWaitScreen(false);

                await Logger.LogExceptionAsync("DownloadRecordData() failed!", ex);
            }
            finally
            {
                // The wait screen is hidden on every exit, including after the transfer was handed
                // over.
                HideWaitScreen(false);
            }

            return false;
        }


        /// <summary>
        /// Collects the record info stored on each client and decides whether a download is
        /// possible, and for which patient and date. With all compatible clients connected the
        /// records must agree; otherwise the values of a connected compatible client are used. Any
        /// exception is logged and the result is returned as constructed, because its fields are
        /// assigned only at the end. Examples are a missing key, or a PatientId that is not a Guid.
        /// </summary>
        private async Task<RecordInfoCheckResult> CheckRecordDataBeforeDownload()
        {
            RecordInfoCheckResult resRecordInfo = new RecordInfoCheckResult();

            try
            {
                int iConnection = (int)this.ConnectionManager.Connection.Clients.ConnectionCount;

                bool bCanDownload = false;
                string strPatientId = "";
                string strRecordDate = "?";
                string strPatientName = "";
                // Each array holds one entry per client slot. Clients that return no info keep "?"
                // as their date and empty strings elsewhere.
                string[] strArrRecordDate = ArrayHelper.CreateAndInitArray<string>(iConnection, "?");
                string[] strArrPatientName = ArrayHelper.CreateAndInitArray<string>(iConnection, "");
                string[] strArrRecordLength = ArrayHelper.CreateAndInitArray<string>(iConnection, "");
                string[] strArrPatientId = ArrayHelper.CreateAndInitArray<string>(iConnection, "");
                string[] strArrVersion = ArrayHelper.CreateAndInitArray<string>(iConnection, "");
                string[] strArrTimeStamp = ArrayHelper.CreateAndInitArray<string>(iConnection, "");
                string[] strArrCalibDataHexStr = ArrayHelper.CreateAndInitArray<string>(iConnection, "");

                // Streaming is paused, with a 100 ms gap, before the per-client GetRecordInfo
                // requests are sent.
                await this.ConnectionManager.Measure.PauseStreamingData();
                await Task.Delay(100);

                for (int iClientIdx = 0; iClientIdx < iConnection; ++iClientIdx)
                {
                    Dictionary<string, string> dict = await this.ConnectionManager.Record.GetRecordInfo(clientIndex: iClientIdx);

                    if (dict != null && dict.Count > 0)
                    {
                        // TryGetValue sets the out value to null when the key is missing. A
                        // missing PatientId therefore makes the Length check throw and ends the
                        // whole check in the catch.
                        dict.TryGetValue("PatientId", out strArrPatientId[iClientIdx]);
                        if (strArrPatientId[iClientIdx].Length > 0)
                        {
                            // A non-empty PatientId must parse as a Guid. The matching master-data
                            // entry, if there is one, supplies the display name used in the
                            // dialogs.
                            HumanPatientData patientData = (HumanPatientData)(this.CurrentMasterDataCollection.GetDataById(new Guid(strArrPatientId[iClientIdx])));
                            if (patientData != null)
                            {
                                strArrPatientName[iClientIdx] = patientData.MasterDataFullDisplayString;
                            }
                        }


                        dict.TryGetValue("RecordDataLength", out strArrRecordLength[iClientIdx]);
                        dict.TryGetValue("Version", out strArrVersion[iClientIdx]);

                        dict.TryGetValue("TimeStamp", out strArrTimeStamp[iClientIdx]);
                        // The TimeStamp hex string is converted with the device's communication
                        // endianness, then to a DateTime, then to local time. It is formatted with
                        // the "F" full date/time pattern of the current culture. If any step
                        // yields null or an empty buffer, the date stays "?".
                        byte[] bufTimestamp = TransferData.HexStringToByteArray(strArrTimeStamp[iClientIdx], ConnectionManager.DeviceSetup.CommunicationEndianess);
                        if (bufTimestamp != null && bufTimestamp.Length > 0)
                        {
                            DateTime? dtConvertedTimeStamp = TransferData.GetTimestampFromBytes(bufTimestamp, ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (dtConvertedTimeStamp != null)
                            {
                                strArrRecordDate[iClientIdx] = dtConvertedTimeStamp.AsLocalTime().Value.ToString("F", CultureInfo.CurrentCulture.DateTimeFormat);
                            }
                        }

                        dict.TryGetValue("CalibrationData", out strArrCalibDataHexStr[iClientIdx]);
                    }
                }

                // due to time/console communication restrictions, a connection with both sensors
                // is allowed only for downloading (beside opening) older record files.
                if (this.ConnectionManager.Connection.AreAllCompatibleClientsConnected)
                {
                    // all contents are the same for one record, as it didin't recorded with its own erflog cycle.
                    bool bLenSame = strArrRecordLength.All(it =>
                    {
                        // Every client must report a non-empty length other than "0", and so must
                        // client 0. The lengths are not compared with each other. Example:
                        // {"4096","2048"} passes, {"4096","0"} fails.
                        bool bRet = false;
                        if (it.Length > 0
                            && it.Length > 0
                            && strArrRecordLength[0] != "0"
                            && it != "0")
                        {
                            bRet = true;
                        }
                        return bRet;
                    });
                    // Version, PatientId and TimeStamp must each be non-empty on every client and
                    // equal to client 0's value, ignoring case. Example: versions "V2" and "v2"
                    // pass, while "V2" and "" fail.
                    bool bVersionSame = strArrVersion.All(it =>
                    {
                        bool bRet = false;
                        if (it.Length > 0
                            && it.Length > 0
                            && strArrVersion[0].ToLower() == it.ToLower())
                        {
                            bRet = true;
                        }
                        return bRet;
                    });
                    bool bPatIdSame = strArrPatientId.All(it =>
                    {
                        bool bRet = false;
                        if (it.Length > 0
                            && it.Length > 0
                            && strArrPatientId[0].ToLower() == it.ToLower())
                        {
                            bRet = true;
                        }
                        return bRet;
                    });
                    bool bTimestampSame = strArrTimeStamp.All(it =>
                    {
                        bool bRet = false;
                        if (it.Length > 0
                            && it.Length > 0
                            && strArrTimeStamp[0].ToLower() == it.ToLower())
                        {
                            bRet = true;
                        }
                        return bRet;
                    });

                    // The reported patient, date and name come from client 0. The guard stops an
                    // empty client list from indexing the arrays.
                    if (iConnection > 0)
                    {
                        strPatientId = strArrPatientId[0];
                        strRecordDate = strArrRecordDate[0];
                        strPatientName = strArrPatientName[0];
                    }

                    // Download is allowed only when all four checks hold.
                    bCanDownload = bLenSame && bVersionSame && bPatIdSame && bTimestampSame;
                }
                else
                {
                    // With only some compatible clients connected, each connected client
                    // overwrites the reported values, so the last one in index order wins. One
                    // such client with a non-empty length other than "0" is enough to allow the
                    // download.
                    for (int iClient = 0; iClient < iConnection; ++iClient)
                    {
                        if (this.ConnectionManager.Connection.IsCompatibleClientConnected(iClient))
                        {
                            strPatientId = strArrPatientId[iClient];
                            strRecordDate = strArrRecordDate[iClient];
                            strPatientName = strArrPatientName[iClient];

                            if (strArrRecordLength[iClient].Length > 0 && strArrRecordLength[iClient] != "0")
                            {
                                bCanDownload = true;
                            }
                        }
                    }
                }

                resRecordInfo.PatientId = strPatientId;
                resRecordInfo.RecordDate = strRecordDate;
                resRecordInfo.PatientName = strPatientName;
                resRecordInfo.CanDownload = bCanDownload;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CheckRecordDataBeforeDownload() failed!", ex);
            }

            return resRecordInfo;
        }



        /// <summary>
        /// Remove the current selected record.
        /// </summary>
        private async void RemoveRecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Same re-entrancy guard as the download button. A click while another command-bar
            // action is running returns at once.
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
                // Looks up the RecordInfoCore of the current record and passes it as a one-element
                // list to OpenDeleteDialog. bRet stays false unless that dialog reports a
                // deletion.
                bool bRet = false;
                RecordInfoCore CurrRecordInfoCore = null;
                
                // With a database server, the info comes from the web API. The child-record call,
                // keyed by ParentRecordId and RecordId, is used when CurrentDataRecord is a child
                // record.
                if (this.VisuPressApp.UseDataBaseServer)
                {
                    if (CurrentDataRecord.IsChildRecord)
                    {
                        CurrRecordInfoCore = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(CurrentMasterData.AccountNumber, CurrentDataRecord.ParentRecordId, CurrentDataRecord.RecordId);
                    }
                    else
                    {
                        CurrRecordInfoCore = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(CurrentMasterData.AccountNumber, CurrentDataRecord.RecordId);
                    }
                    List<RecordInfoCore> ListRecordInfoCore = new List<RecordInfoCore>() { CurrRecordInfoCore };
                    bRet = await OpenDeleteDialog(ListRecordInfoCore);
                }
                else
                {
                    // Locally, the info file sits in the master-data folder. Its name is the
                    // record id without its extension plus the tmp info extension; for example,
                    // RecordId "walk1.prc" gives "walk1" followed by that extension. If the file
                    // is missing, no dialog opens and bRet stays false.
                    string strPathToInfoFile = System.IO.Path.Combine(CurrentMasterData.DataFolderPath, System.IO.Path.GetFileNameWithoutExtension(CurrentDataRecord.RecordId) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                    if (File.Exists(strPathToInfoFile))
                    {
                        CurrRecordInfoCore = await RecordInfoCore.LoadRecordInfoCoreAsync(strPathToInfoFile);
                        List<RecordInfoCore> ListRecordInfoCore = new List<RecordInfoCore>() { CurrRecordInfoCore };
                        bRet = await OpenDeleteDialog(ListRecordInfoCore);
                    }
                }

                // Only a confirmed deletion reloads the master data and refreshes the has-record
                // state. It then leaves the deleted record by switching to mode None.
                if (bRet == true)
                {
                    await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
                    await RefreshHasRecordState();
                    await SetCurrentMode(VisualizationMode.None);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The finally block re-enables the command-bar buttons
                // either way.
                await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }
        #endregion
    }
}
