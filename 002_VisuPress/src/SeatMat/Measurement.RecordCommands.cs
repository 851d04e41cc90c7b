/*
 * Handles a seat-mat measurement page's record and live-view commands: downloading record data or
 * a raw system file from the connected device clients, checking record headers on every client
 * before a download, removing or closing a record, closing the live view, starting live mode and
 * toggling playback. A record download creates a fresh CurrentDataRecord and resets the per-sensor
 * transfer state. It then starts ProcessRecordData and hands the transfer to
 * ConnectionManager.Record.DownloadRecordData with the finish and progress callbacks. Download
 * outcomes are reported through DownloadingRecordsSuccessStates, FileDownloadIsAborted,
 * DownloadingRecord and SignalEvent_DownloadAndSaveRecordFinished. The async command-bar handlers
 * share IsAsyncCmdBarBtnClickFinished, guarded by AsyncCmdBarBtnLock, so that only one of them
 * runs at a time.
 */
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPressPlugins;


namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// True once a fast data record has been assigned; it only checks CurrentFastDataRecord for
        /// null and does not look at the record's contents.
        /// </summary>
        public bool IsFastDataRecordInitialized
        {
            get
            {
                return CurrentFastDataRecord != null;
            }
        }

        /// <summary>
        /// True once CurrentDataRecord is set, which both download paths of DownloadRecordData do
        /// before the transfer starts.
        /// </summary>
        public bool IsDataRecordInitialized
        {
            get
            {
                return CurrentDataRecord != null;
            }
        }

        /// <summary>
        /// Downloads the whole file into memory from the client whose address is resolved from
        /// FirstFoundOnClientIndex, and only then asks the user where to save it. deviceFileInfo is
        /// dereferenced at once, so a null argument ends in the general catch, which logs and
        /// returns false.
        /// </summary>
        private async Task<bool> DownloadSystemFile(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                byte[] systemFileData = await ConnectionManager.Files.DownloadFile(ConnectionManager.Connection.Clients.ClientAddressFromIndex(deviceFileInfo.FirstFoundOnClientIndex), deviceFileInfo.FilePathDevice, OnDownloadRecordProgress);
                var dialog = new SaveFileDialog();
                // Suggested name combines the client index and the local file name, e.g. index 1
                // and "sys.bin" give "Client1 sys.bin".
                dialog.FileName = "Client" + deviceFileInfo.FirstFoundOnClientIndex + " " + deviceFileInfo.FileNameLocal;
                dialog.Title = "Save system file";
                // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or
                // null) skips the write and the downloaded bytes are dropped.
                if (dialog.ShowDialog() == true)
                {
                    using (Stream fs = dialog.OpenFile())
                    {
                        await fs.WriteAsync(systemFileData, 0, systemFileData.Length);
                    }
                }
                // Success is recorded and the finished event is set whether or not the user saved
                // the file, so anything waiting on the event resumes in both cases.
                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Successful);
                SignalEvent_DownloadAndSaveRecordFinished.Set();
                return true;
            }
            catch (OperationCanceledException)
            {
                // In multi-file mode only the first cancellation marks the abort, clears
                // DownloadingRecord and sets the finished event; later cancellations just return
                // false. In single-file mode cancellation falls through to the final return false
                // without signalling.
                if (ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        DownloadingRecord = false;
                        SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The wait screen is hidden before the exception is logged, so the UI is released
                // even if logging takes time.
                HideWaitScreen(false);
                await Logger.LogExceptionAsync("DownloadSystemFile() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Starts a record download and returns true once the transfer has been requested, even if
        /// the device layer reports failure (a dialog is shown then). Multi-file mode skips all
        /// header checks and prompts. Single-file mode first compares the record headers of all
        /// clients and may ask the user to confirm. The finally block hides the wait screen on
        /// every exit path.
        /// </summary>
        private async Task<bool> DownloadRecordData(DeviceFileInfo deviceFileInfo = null)
        {
            try
            {
                // The wait screen is shown before any branch; the finally block hides it again
                // after success, refusal or error.
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ReadRecordInfo"));

                if (ThisPage.MultiFileRecordingAllowed)
                {
                    // Do the file download without asking user (interrupting the file download!)
                    CurrentDataRecord = new SeatMatDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                                                              CurrentMasterData.Id,
                                                              CurrentMasterData.AccountNumber,
                                                              this.m_MinNmScale,
                                                              this.m_MaxNmScale,
                                                              (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                    // Progress starts at 0; unlike the single-file path, this call also passes
                    // FileDownloadAbortedByUser.
                    await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0), 0, FileDownloadAbortedByUser);
                    // The sensor count of the connected device set sizes every per-sensor array
                    // below, e.g. 2 sensors give two-element arrays.
                    int nActualSensors = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                    // Values captured at the end of a previous transfer are cleared so the new
                    // record cannot inherit its description, timestamp or GUID.
                    m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                    m_OnEndRecordTransferData_OriginalTimeStamp = null;
                    m_OnEndRecordTransferData_RecordGuid = null;
                    // One frame counter per sensor, all starting at zero, e.g. [0, 0] for two
                    // sensors.
                    m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray(nActualSensors, (long)0);
                    // Per-sensor end and finish flags start false and are rebuilt for each
                    // download, so flags from an earlier transfer do not carry over.
                    StreamRecordEnded = ArrayHelper.CreateAndInitArray(nActualSensors, false);
                    StreamRecordFinishResult = ArrayHelper.CreateAndInitArray(nActualSensors, false);
                    DownloadingRecord = true;
                    ProgressMessages = null;
                    // Processing is started after all transfer state has been reset and before the
                    // transfer is requested.
                    ProcessRecordData.Start();

                    // The finished and progress callbacks are handed to the device layer; a false
                    // result only triggers the failure dialog, and the method still returns true.
                    bool DownloadRecordDataInParts = await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress);
                    if (!DownloadRecordDataInParts)
                    {
                        // The failure dialog is shown through CurrentAppDispatcher and awaited
                        // before returning.
                        await CurrentAppDispatcher.InvokeAsync<Task>(async () => await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None).ShowAsync(false));
                    }
                    return true;
                }
                else
                {
                    // Single-file mode reads and compares the record headers of all clients before
                    // anything is created.
                    RecordInfoCheckResult resultRecordInfo = await CheckRecordDataBeforeDownload();
                    // IgnoreDownloadRestrictions bypasses both the CanDownload verdict and the
                    // patient-id check below.
                    if (resultRecordInfo.CanDownload || ThisPage.IgnoreDownloadRestrictions)
                    {
                        // The current patient's id is compared case-insensitively with the
                        // header's PatientId; on a mismatch the user must explicitly answer Yes
                        // (the default) to continue.
                        if (!ThisPage.IgnoreDownloadRestrictions
                            && CurrentMasterData.Id.ToString().ToLower() != resultRecordInfo.PatientId.ToLower())
                        {
                            MessageBoxResult warnIdMatchResult = await new MessageDialog(string.Format(GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogText"), resultRecordInfo.RecordDate, resultRecordInfo.PatientName),
                                                                                                           GetPageStringResource("DownloadRecord_WarningIdMatchFailDialogTitle"),
                                                                                                           MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes).ShowAsync(false);
                            if (warnIdMatchResult != MessageBoxResult.Yes)
                            {
                                return false;
                            }
                        }
                        else if (!Properties.Settings.Default.DontShowAgain_DownloadRecord)
                        {
                            MessageDialogEx DownloadRecord_InfoDialog = new MessageDialogEx(string.Format(GetPageStringResource("DownloadRecord_InfoDialogText"), resultRecordInfo.RecordDate, resultRecordInfo.PatientName),
                                                                                                    GetPageStringResource("DownloadRecord_InfoDialogTitle"),
                                                                                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgain_DownloadRecordText"));
                            MessageBoxResult downloadRecordResult = await DownloadRecord_InfoDialog.ShowAsync(false);
                            if (downloadRecordResult != MessageBoxResult.Yes)
                            {
                                return false;
                            }
                            // The don't-show-again choice is stored only after a Yes, so
                            // cancelling never suppresses the dialog.
                            Properties.Settings.Default.DontShowAgain_DownloadRecord = DownloadRecord_InfoDialog.CheckboxChecked;
                        }

                        // Same setup as the multi-file path; it runs only after the checks and
                        // prompts above have passed.
                        CurrentDataRecord = new SeatMatDataRecord(ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount,
                                                                  CurrentMasterData.Id,
                                                                  CurrentMasterData.AccountNumber,
                                                                  this.m_MinNmScale,
                                                                  this.m_MaxNmScale,
                                                                  (DeviceSetInfo_SeatMat)ConnectionManager.Connection.CurrentConnectedDeviceSet);
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0));
                        int nActualSensors = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                        m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                        m_OnEndRecordTransferData_OriginalTimeStamp = null;
                        m_OnEndRecordTransferData_RecordGuid = null;
                        m_arrReadCountRecordDataFramesSensor = ArrayHelper.CreateAndInitArray(nActualSensors, (long)0);
                        StreamRecordEnded = ArrayHelper.CreateAndInitArray(nActualSensors, false);
                        StreamRecordFinishResult = ArrayHelper.CreateAndInitArray(nActualSensors, false);
                        DownloadingRecord = true;
                        ProgressMessages = null;
                        ProcessRecordData.Start();

                        bool DownloadRecordDataInParts = await ConnectionManager.Record.DownloadRecordData(deviceFileInfo, OnDownloadRecordFinished, OnDownloadRecordProgress);
                        if (!DownloadRecordDataInParts)
                        {
                            await CurrentAppDispatcher.InvokeAsync<Task>(async () => await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None).ShowAsync(false));
                        }
                        return true;
                    }
                    else
                    {
                        // Reached when the headers do not allow a download and restrictions are
                        // not ignored; nothing is created and false is returned.
                        await (new MessageDialog(GetPageStringResource("DownloadRecord_ImpossibleDialogText"), GetPageStringResource("DownloadRecord_ImpossibleDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None)).ShowAsync(false);
                        return false;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Same abort handling as in DownloadSystemFile: in multi-file mode the abort is
                // signalled once; single-file mode falls through to return false.
                if (ThisPage.MultiFileRecordingAllowed)
                {
                    if (!FileDownloadIsAborted)
                    {
                        FileDownloadIsAborted = true;
                        DownloadingRecord = false;
                        SignalEvent_DownloadAndSaveRecordFinished.Set();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The wait screen is also hidden in finally, so on this path HideWaitScreen is
                // called twice.
                HideWaitScreen(false);
                await Logger.LogExceptionAsync("DownloadRecordData() failed!", ex);
            }
            finally
            {
                HideWaitScreen(false);
            }
            return false;
        }

        /// <summary>
        /// Pauses streaming, reads the record header of every client into per-client arrays and
        /// decides whether a download is allowed. With all compatible clients connected, every
        /// client needs a non-zero length and the same version, patient id and timestamp as client
        /// 0, whose values are reported. Otherwise any connected compatible client with a non-zero
        /// length allows the download. The result's fields are assigned only at the end, so an
        /// exception returns it as constructed.
        /// </summary>
        private async Task<RecordInfoCheckResult> CheckRecordDataBeforeDownload()
        {
            RecordInfoCheckResult result = new RecordInfoCheckResult();
            try
            {
                int connectionCount = (int)ConnectionManager.Connection.Clients.ConnectionCount;
                bool bCanDownload = false;
                string strPatientId = "";
                // "?" stays as the displayed date when no timestamp can be read or parsed.
                string strRecordDate = "?";
                string strPatientName = "";
                // One slot per client connection; a client without a header keeps these defaults.
                string[] strArrRecordDate = ArrayHelper.CreateAndInitArray(connectionCount, "?");
                string[] strArrPatientName = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrRecordLength = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrPatientId = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrVersion = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrTimeStamp = ArrayHelper.CreateAndInitArray(connectionCount, "");
                string[] strArrCalibDataHexStr = ArrayHelper.CreateAndInitArray(connectionCount, "");

                // pause streaming data
                await ConnectionManager.Measure.PauseStreamingData();
                // A short pause after stopping the stream, before the header queries are sent.
                await Task.Delay(100);

                for (int clientIdx = 0; clientIdx < connectionCount; clientIdx++)
                {
                    Dictionary<string, string> recordHeaderDict = await ConnectionManager.Record.GetRecordInfo(clientIdx, null);
                    if (recordHeaderDict != null && recordHeaderDict.Count > 0)
                    {
                        // A non-empty patient id must be a GUID string for the master-data lookup;
                        // the display name is filled only if that patient exists.
                        recordHeaderDict.TryGetValue("PatientId", out strArrPatientId[clientIdx]);
                        if (strArrPatientId[clientIdx].Length > 0)
                        {
                            HumanPatientData patientData = (HumanPatientData)CurrentMasterDataCollection.GetDataById(new Guid(strArrPatientId[clientIdx]));
                            if (patientData != null)
                            {
                                strArrPatientName[clientIdx] = patientData.MasterDataFullDisplayString;
                            }
                        }
                        recordHeaderDict.TryGetValue("RecordDataLength", out strArrRecordLength[clientIdx]);
                        recordHeaderDict.TryGetValue("Version", out strArrVersion[clientIdx]);
                        recordHeaderDict.TryGetValue("TimeStamp", out strArrTimeStamp[clientIdx]);
                        // The hex timestamp is turned into bytes using the device endianness,
                        // decoded to a DateTime, converted to local time and formatted with the
                        // current culture's full date/time pattern "F".
                        byte[] arrTimeStamp = TransferData.HexStringToByteArray(strArrTimeStamp[clientIdx], ConnectionManager.DeviceSetup.CommunicationEndianess);
                        if (arrTimeStamp != null && arrTimeStamp.Length > 0)
                        {
                            DateTime? dtTimeStamp = TransferData.GetTimestampFromBytes(arrTimeStamp, ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (dtTimeStamp.HasValue)
                            {
                                DateTime dtLocalTimeStamp = dtTimeStamp.AsLocalTime().Value;
                                strArrRecordDate[clientIdx] = dtLocalTimeStamp.ToString("F", CultureInfo.CurrentCulture.DateTimeFormat);
                            }
                        }
                        recordHeaderDict.TryGetValue("CalibrationData", out strArrCalibDataHexStr[clientIdx]);
                    }
                }

                if (ConnectionManager.Connection.AreAllCompatibleClientsConnected)
                {
                    // Record data length found on all clients?
                    bool bAllRecordDataLengthsExists = strArrRecordLength.All((it) =>
                    {
                        bool Result = false;
                        if ((it.Length > 0) && (it.Length > 0)
                            && (strArrRecordLength[0] != "0") && (it != "0"))
                        {
                            Result = true;
                        }
                        return Result;
                    });
                    // Is Version identical?
                    bool bIsVersionIdentical = strArrVersion.All((it) =>
                    {
                        bool Result = false;
                        if ((it.Length > 0) && (it.Length > 0)
                            && (strArrVersion[0].ToLower() == it.ToLower()))
                        {
                            Result = true;
                        }
                        return Result;
                    });
                    // Is PatientID identical?
                    bool bIsPatientIdIdentical = strArrPatientId.All((it) =>
                    {
                        bool Result = false;
                        if ((it.Length > 0) && (it.Length > 0)
                            && (strArrPatientId[0].ToLower() == it.ToLower()))
                        {
                            Result = true;
                        }
                        return Result;
                    });
                    // Is Timestamp identical?
                    bool bIsTimeStampIdentical = strArrTimeStamp.All((it) =>
                    {
                        bool Result = false;
                        if ((it.Length > 0) && (it.Length > 0)
                            && (strArrTimeStamp[0].ToLower() == it.ToLower()))
                        {
                            Result = true;
                        }
                        return Result;
                    });
                    // With zero connections the arrays are empty, All returns true for each check,
                    // and the reported strings keep their initial values.
                    if (connectionCount > 0)
                    {
                        strPatientId = strArrPatientId[0];
                        strRecordDate = strArrRecordDate[0];
                        strPatientName = strArrPatientName[0];
                    }
                    bCanDownload = (bAllRecordDataLengthsExists
                                    && bIsVersionIdentical
                                    && bIsPatientIdIdentical
                                    && bIsTimeStampIdentical);
                }
                else
                {
                    // At least one record was found!
                    for (int fc = 0; fc < connectionCount; fc++)
                    {
                        if (ConnectionManager.Connection.IsCompatibleClientConnected(fc))
                        {
                            strPatientId = strArrPatientId[fc];
                            strRecordDate = strArrRecordDate[fc];
                            strPatientName = strArrPatientName[fc];
                            if (strArrRecordLength[fc].Length > 0 && strArrRecordLength[fc] != "0")
                            {
                                bCanDownload = true;
                            }
                        }
                    }
                }

                result.PatientId = strPatientId;
                result.RecordDate = strRecordDate;
                result.PatientName = strPatientName;
                result.CanDownload = bCanDownload;
            }
            catch (Exception ex)
            {
                // Errors are only logged; since the fields are assigned after the checks, the
                // caller gets the result as it was constructed.
                await Logger.LogExceptionAsync("CheckRecordDataBeforeDownload() failed!", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes the open record after confirmation in the delete dialog. The lock makes the
        /// check-and-set of IsAsyncCmdBarBtnClickFinished atomic, so a second click while any
        /// guarded handler is running returns at once. The flag is reset in finally.
        /// </summary>
        private async void RemoveRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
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
                bool bChangesMade = false;
                RecordInfoCore recordInfoCore = null;

                // With a database server the record info is fetched through the web API, using the
                // child-record call when the current record is a child of another.
                if (this.VisuPressApp.UseDataBaseServer)
                {
                    if (CurrentDataRecord.IsChildRecord)
                    {
                        recordInfoCore = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordInfoAsync(CurrentMasterData.AccountNumber, CurrentDataRecord.ParentRecordId, CurrentDataRecord.RecordId);
                    }
                    else
                    {
                        recordInfoCore = await this.VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerRecordInfoAsync(CurrentMasterData.AccountNumber, CurrentDataRecord.RecordId);
                    }
                    // OpenDeleteDialog takes a list, so the single record is wrapped in a
                    // one-element list.
                    List<RecordInfoCore> agedRecordList = new List<RecordInfoCore>() { recordInfoCore };
                    bChangesMade = await OpenDeleteDialog(agedRecordList);
                }
                else
                {
                    // Without a server the record info is read from a local info file named after
                    // the record id with the temporary info extension, inside the patient's data
                    // folder; if that file does not exist, nothing happens.
                    string filenameRecInfo = Path.Combine(CurrentMasterData.DataFolderPath, Path.GetFileNameWithoutExtension(CurrentDataRecord.RecordId) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                    if (File.Exists(filenameRecInfo))
                    {
                        recordInfoCore = await RecordInfoCore.LoadRecordInfoCoreAsync(filenameRecInfo);
                        List<RecordInfoCore> agedRecordList = new List<RecordInfoCore>() { recordInfoCore };
                        bChangesMade = await OpenDeleteDialog(agedRecordList);
                    }
                }

                // Only after a deletion is the patient's data reloaded, the has-record state
                // refreshed and the view reset to no visualization.
                if (bChangesMade)
                {
                    await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
                    await RefreshHasRecordState();
                    await SetCurrentMode(VisualizationMode.None);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Closes the open record after an optional confirmation, then notifies the proxy that
        /// comparison has finished, hides the visualization and returns to the start view. It uses
        /// the same re-entrancy guard as the other command-bar handlers.
        /// </summary>
        public async void CloseRecordButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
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
                bool doClose = true;
                if (!Properties.Settings.Default.DontShowAgain_CloseRecord)
                {
                    MessageDialogEx CloseRecord_InfoDialog = new MessageDialogEx(GetPageStringResource("CloseRecord_InfoDialogText"),
                                                                                 GetPageStringResource("CloseRecord_InfoDialogTitle"),
                                                                                 MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgainQuestionText"));
                    MessageBoxResult closeRecordResult = await CloseRecord_InfoDialog.ShowAsync(false);
                    if (closeRecordResult != MessageBoxResult.Yes)
                    {
                        doClose = false;
                    }
                    else
                    {
                        // The don't-show-again choice is stored only when the user confirms with
                        // Yes.
                        Properties.Settings.Default.DontShowAgain_CloseRecord = CloseRecord_InfoDialog.CheckboxChecked;
                    }
                }
                if (doClose)
                {
                    await this.VisuPressApp.ProxySend_NotifyFinishComparision();

                    VisualizationPage_Visibility = Visibility.Collapsed;
                    await SetCurrentMode(VisualizationMode.None);
                    await InitStartView();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CloseRecordButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Closes the live view, asking for confirmation only while a visualization mode is active
        /// and the prompt is not suppressed. It uses the same re-entrancy guard as the other
        /// command-bar handlers.
        /// </summary>
        public async void CloseLiveViewButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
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
                bool doClose = true;
                if ((CurrentVisualizationMode != VisualizationMode.None) && !Properties.Settings.Default.DontShowAgain_CloseLiveView)
                {
                    // Logging is paused while the dialog is open. Afterwards it is continued
                    // whenever the logger window is paused, whatever the answer was.
                    if ((m_loggerWindow != null) && !m_loggerWindow.IsLoggingPaused)
                    {
                        m_loggerWindow.PauseLogging();
                    }
                    MessageDialogEx CloseLiveView_InfoDialog = new MessageDialogEx(GetPageStringResource("CloseLiveView_InfoDialogText"),
                                                                                   GetPageStringResource("CloseLiveView_InfoDialogTitle"),
                                                                                   MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, GetPageStringResource("DontShowAgainQuestionText"));
                    // The dialog is owned by the application's main window.
                    MessageBoxResult closeLiveViewResult = await CloseLiveView_InfoDialog.ShowAsync(false, VisuPressApp.MainWindow);
                    if ((m_loggerWindow != null) && m_loggerWindow.IsLoggingPaused)
                    {
                        m_loggerWindow.ContinueLogging();
                    }
                    if (closeLiveViewResult != MessageBoxResult.Yes)
                    {
                        doClose = false;
                    }
                    else
                    {
                        Properties.Settings.Default.DontShowAgain_CloseLiveView = CloseLiveView_InfoDialog.CheckboxChecked;
                    }
                }

                if (doClose)
                {
                    VisualizationPage_Visibility = Visibility.Collapsed;

                    // Listening is cancelled before the awaited stop of data reading, and the mode
                    // is reset only after reading has stopped.
                    ConnectionManager.Measure.CancelListeningData();
                    await ConnectionManager.Measure.StopDataReading();
                    await SetCurrentMode(VisualizationMode.None);
                    await InitStartView();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CloseLiveViewButton_Click() failed!", ex);
            }
            finally
            {
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Builds the label from the page resource plus the sensor variant of each connection
        /// joined by "/", with "-" for undefined sensors. For example, two sensors with the second
        /// undefined give "&lt;label&gt; (X/-)". It returns "unknown" without a device set, and the
        /// finally block makes DeviceSetLabel visible even on that early return.
        /// </summary>
        private string CreateDeviceSetLabelText()
        {
            string sdnName = "unknown";
            try
            {
                if (CurrentDeviceSetInfo == null)
                {
                    return sdnName;
                }
                sdnName = GetPageStringResource("WithSeatMatLabel") + " (";
                for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++)
                {
                    string sensorType = "-";
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        sensorType = ((SeatMatVariants)(int)CurrentDeviceSetInfo.GetSensorDataByIndex(i).SensorVariantId).Stringified();
                    }
                    sdnName += sensorType;
                    // The separator is skipped after the last sensor; the 1u literal keeps the
                    // comparison unsigned like SensorConnectionCount, and with zero connections
                    // the loop body never runs, giving "<label> ()".
                    if (i < (CurrentDeviceSetInfo.SensorConnectionCount - 1u))
                    {
                        sdnName += "/";
                    }
                }
                sdnName += ")";
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateDeviceSetLabelText() failed!", ex);
            }
            finally
            {
                DeviceSetLabel.Visibility = System.Windows.Visibility.Visible;
                DeviceSetLabel.UpdateLayout();
            }
            return sdnName;
        }

        /// <summary>
        /// Records the connected device set as the patient's last used one and saves it, resets the
        /// visualization, connects the device set and frees the current record. It then either
        /// configures the page for live measurement and starts reading, or shows a connection
        /// error. Returns true only when the device set connected.
        /// </summary>
        private async Task<bool> StartLiveMode()
        {
            try
            {
                bool DeviceSetSuccessfulConnected = false;
                if (ConnectionManager.Connection.HasCurrentConnectedDeviceSet)
                {
                    ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).LastUsedDeviceSetId = ConnectionManager.Connection.CurrentConnectedDeviceSet.Id;
                }
                // Master data is saved even when no device set is connected, in which case
                // LastUsedDeviceSetId is left as it was.
                await ((HumanPatientData)CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId)).SaveMasterDataAsync();

                await ResetCompleteVisualization(0);
                // Removing before adding keeps exactly one subscription, even when live mode is
                // started repeatedly.
                ConnectionManager.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
                ConnectionManager.Connection.OnDisturbedCommunication += ConnectionManager_OnDisturbedCommunication;
                DeviceSetSuccessfulConnected = await ConnectionManager.Connection.ConnectCurrentDeviceSet(true); //  Live view mode
                // The current record and playback are released after the connect attempt, whatever
                // its outcome.
                await FreeCurrentRecordAndPlaySyncAndAnalyseData();
                if (DeviceSetSuccessfulConnected)
                {
                    UpdatePressureUnit();
                    ParallelOptionsLive = null;
                    await ResetCalibration();
                    await ToggleAppBarButton(LiveViewButton, ToggleStatus.Inactive);
                    DeviceSetLabelText = CreateDeviceSetLabelText();
                    NotifyPropertyChanged(nameof(PlayPauseButtonText));
                    ClearCopCtrlsMassPoints();
                    BlendInCOPDiagram = false;
                    IsPlayControlVisible = false;
                    IsVisualizationToolsVisible = false;
                    CmdDeleteRecordButton_IsEnabled = false;
                    CmdCloseRecordButton_IsEnabled = false;
                    CmdCloseLiveViewButton_IsEnabled = true;
                    ExportCsvDataButton_IsEnabled = false;
                    ExportRecDataButton_IsEnabled = false;
                    AutoMaxButton.Visibility = System.Windows.Visibility.Visible;
                    AutoMinButton.Visibility = System.Windows.Visibility.Visible;
                    MaxScaleValueEdit.IsEnabled = true;
                    MinScaleValueEdit.IsEnabled = true;
                    // Scale limits are reset to the configured initial values on every live start.
                    MAXSCALE = Properties.Settings.Default.VisuPressMaxInitScale;
                    MINSCALE = Properties.Settings.Default.VisuPressMinScale;
                    // Tara is loaded and calibration date and lifetime are checked for each sensor
                    // connection, one client after another, before time sync.
                    for (uint clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                    {
                        bool useableTaraFound = await LoadTara((int)clientIdx);
                        await CheckLastCalibrationDateAndLifeTimeInfo((int)clientIdx); // Show warning if needed
                    }
                    // Device time is synchronized before StartDataReading begins the live stream.
                    await ConnectionManager.Record.SynchronizeTime();

                    StartDataReading();
                    CalibrateButton_IsEnabled = true;
                    LiveCopButtonIsEnabled = true;
                    ResetCompleteStatisticNow(false);
                    SetCompleteVisDevVisible();
                    // The calibration flag shown is taken from IsDevicePairCalibrated at this
                    // point, after each client's tara has been loaded.
                    if (!IsDevicePairCalibrated)
                    {
                        CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;
                    }
                    else
                    {
                        CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                    }
                    RefreshCompleteVisDev();
                    RefreshMeasureFreqencyStatusOnGUI();
                    UpdateLiveMarkerListVisibility();
                    return DeviceSetSuccessfulConnected;
                }
                else
                {
                    await Logger.LogErrorAsync("Verbindung mit Sohlenset konnte nicht hergestellt werden!");
                    await (new ErrorMessageDialog(GetPageStringResource("ConnectionFailedDialogText"), GetPageStringResource("ConnectionFailedDialogTitle"))).ShowAsync(false);
                    // On failure calibration stays disabled, the live COP button is restored from
                    // the general setting and the live view button is set back to active.
                    CalibrateButton_IsEnabled = false;
                    ShowLiveCop = GeneralSettings.IsShowLiveCopSelected;
                    ToggleLiveCopButton();
                    await ToggleAppBarButton(LiveViewButton, ToggleStatus.Active);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("StartLiveMode(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// Toggles between pause and continue, but only while play mode is running; otherwise the
        /// click does nothing. Unlike the async command-bar handlers it is synchronous and uses no
        /// re-entrancy guard.
        /// </summary>
        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsPlayModeRunning)
                {
                    if (IsPlaying)
                    {
                        Pause_PlayView();
                    }
                    else
                    {
                        Continue_PlayView();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"PlayPauseButton_Click() failed! StackTrace={ex.StackTrace}", ex);
            }
        }
    }
}
