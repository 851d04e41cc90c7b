/*
 * Drives the record workflow of the seat-mat measurement page. Mouse input on the chart preview
 * strip moves the current frame or jumps to a marker. After a recording, a dialog either keeps the
 * fast record or downloads the full record from the device. The record selection screen opens,
 * deletes or exports stored records. Dialog results arrive as plain objects and are type-tested as
 * RecordInfo or List<RecordInfo>. Opening a record goes through LoadRecordFileAsync, which sets
 * CurrentDataRecord and m_strCurrentLoadedRecordFile and then switches to Play mode; the selection
 * flags m_RecordSelected and m_RecordSelectionCanceled are exposed through public properties.
 */
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using VisuPress.Properties;

namespace VisuPress.SeatMat
{
    public partial class Measurement
    {
        #region ChartPreview

        /// <summary>
        /// Handles a left click on the preview strip in one of two ways. If the preview window is
        /// hidden, the click only looks for a marker, makes its Index the current frame and runs
        /// gait profile analysis. Otherwise the press goes to the preview control, playback pauses,
        /// and the frame under the cursor becomes the current frame.
        /// </summary>
        private async void ChartPreview_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A disabled canvas ignores all mouse input; each preview handler below starts with
            // the same check.
            if (!ChartPreviewCanvas.IsEnabled)
            {
                return;
            }

            if (!ChartPreviewCtrl.ShowPreviewWindow)
            {
                // click on marker point
                System.Windows.Point point = e.GetPosition(ChartPreviewCanvas);
                // TryGetMarkerPoint yields null when no marker lies under the point, and the click
                // then changes nothing.
                var marker = ChartPreviewCtrl.TryGetMarkerPoint(point);
                if (marker != null)
                {
                    // The frame is set before the analysis runs, so the gait profile is built for
                    // the clicked marker's frame.
                    m_CurrentFrame = marker.Index;
                    await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
                }

                return;
            }

            // The press goes to the control first so that it can update its drag state, which
            // ChartPreview_MouseMove reads through IsDragging.
            ChartPreviewCtrl.OnPointerPressed(sender, e);

            if (ShallPlayingData)
            {
                // pause playing data
                Pause_PlayView();
            }

            System.Windows.Point mousePos = e.GetPosition(ChartPreviewCanvas);
            // FramePosToValue turns the canvas position into a frame value that becomes the new
            // current frame.
            await SetCurrentFrameAsync(FramePosToValue(mousePos, true), false);
        }

        /// <summary>
        /// The current frame follows the mouse only while the preview control reports a drag, which
        /// starts with the press forwarded in ChartPreview_MouseLeftButtonDown.
        /// </summary>
        private async void ChartPreview_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!ChartPreviewCanvas.IsEnabled)
            {
                return;
            }

            ChartPreviewCtrl.OnPointerMove(sender, e);

            if (ChartPreviewCtrl.IsDragging)
            {
                System.Windows.Point mousePos = e.GetPosition(ChartPreviewCanvas);
                await SetCurrentFrameAsync(FramePosToValue(mousePos, true), false);
            }
        }

        /// <summary>
        /// Forwards pointer entry to the preview control, unless the canvas is disabled.
        /// </summary>
        private void ChartPreview_MouseEntered(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!ChartPreviewCanvas.IsEnabled)
            {
                return;
            }

            ChartPreviewCtrl.OnPointerEntered(sender, e);
        }

        /// <summary>
        /// Forwards pointer exit to the preview control, unless the canvas is disabled.
        /// </summary>
        private void ChartPreview_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!ChartPreviewCanvas.IsEnabled)
            {
                return;
            }

            ChartPreviewCtrl.OnPointerExited(sender, e);
        }

        private void ClearGaitProfilePreview()
        {
            ChartPreviewCtrl.ClearPreview();
        }

        /// <summary>
        /// Builds one preview series per device set from the gait profile line arrays and passes
        /// them to the preview control. A defined device set places its visualization-0 series at
        /// the slot given by its horizontal position, so the array follows the on-screen layout and
        /// not the connection index. Undefined device sets leave null slots. Example: 2 device sets
        /// and VisualizationCount 5 give 5 / 2 = 2 visualizations per set, so the array has 2 * 2 =
        /// 4 slots, of which at most slots 0 and 1 are filled.
        /// </summary>
        private void SetGaitProfilePreview(int previewWindowItemSize)
        {
            try
            {
                // With no record, or with gait profile lines not computed yet, the method returns
                // and the preview stays as it was.
                if (CurrentDataRecord == null)
                {
                    return;
                }

                if (m_arrClientFrameGaitProfileTaredValuesLine == null)
                {
                    return;
                }

                if (m_arrClientFrameGaitProfileRawValuesLine == null)
                {
                    return;
                }

                int nFrameCount = CurrentDataRecord.FrameCount;
                int nDeviceSetCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;
                int nVizPerDeviceSetCount = VizViewSingleton.VisualizationCount / nDeviceSetCount;
                float[][] chartValueSetPreview = new float[nDeviceSetCount * nVizPerDeviceSetCount][];

                for (int dsIndex = 0; dsIndex < nDeviceSetCount; dsIndex++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(dsIndex))
                    {
                        int VisuIndex = 0;
                        int nViewPos = (int)CurrentDeviceSetInfo.GetHorizontalPosition(dsIndex);
                        chartValueSetPreview[nViewPos] = new float[nFrameCount];
                        // ShowTara decides whether the tared or the raw gait profile line is
                        // shown.
                        if (ShowTara)
                        {
                            chartValueSetPreview[nViewPos] = m_arrClientFrameGaitProfileTaredValuesLine[dsIndex][VisuIndex];
                        }
                        else
                        {
                            chartValueSetPreview[nViewPos] = m_arrClientFrameGaitProfileRawValuesLine[dsIndex][VisuIndex];
                        }
                    }
                }

                ChartPreviewCtrl.CalculatePreview(chartValueSetPreview, previewWindowItemSize);

            }
            catch (Exception ex)
            {
                // Any failure is logged only, and the preview is not recalculated.
                Logger.LogException("Error: SetGaitProfilePreview(...) failed!", ex);
            }
        }

        #endregion

        #region Choose Record handling

        /// <summary>
        /// Both variants share the same finish handler; only the init callback differs. It hands
        /// the dialog its CanOnlyDownload flag.
        /// </summary>
        private void StartChooseRecordHandlingDialog(bool canDownloadOnly)
        {
            if (canDownloadOnly == false)
            {
                ShowChooseRecordHandlingDialog(ChooseRecordHandlingInit, ChooseRecordHandlingFinishedAsync);
            }
            else
            {
                ShowChooseRecordHandlingDialog(ChooseDownloadHandlingInit, ChooseRecordHandlingFinishedAsync);
            }
        }

        /// <summary>
        /// Init data for the full dialog: CanOnlyDownload is false here and true in
        /// ChooseDownloadHandlingInit.
        /// </summary>
        private object ChooseRecordHandlingInit()
        {
            bool CanOnlyDownload = false;
            return CanOnlyDownload;
        }

        private object ChooseDownloadHandlingInit()
        {
            bool CanOnlyDownload = true;
            return CanOnlyDownload;
        }

        /// <summary>
        /// Acts on the choice made in the record handling dialog. A null result skips all handling
        /// and returns false. Whatever happens, the finally block closes the dialog, sets
        /// SignalEvent_ChooseRecordHandlingFinished so that code waiting on it resumes, and hides
        /// the wait screen. True is returned only when a choice was handled without an exception.
        /// </summary>
        private async Task<bool> ChooseRecordHandlingFinishedAsync(object selectionResult)
        {
            try
            {
                if (selectionResult != null)
                {
                    CloseChooseRecordHandlingDialog();

                    switch ((ChooseRecordHandlingResult)selectionResult)
                    {
                        case ChooseRecordHandlingResult.FastSave:

                            #region Save fast record

                            // FastSave adopts the fast record as the current record and switches
                            // to Play. If no fast record is initialized, the page falls back to
                            // Live mode instead.
                            if (IsFastDataRecordInitialized)
                            {
                                CurrentDataRecord = CurrentFastDataRecord;
                                CurrentDataRecord.RecordDescription = CurrentLoadedRecordDescription;
                                // OriginalTimeStamp is only filled when it is empty, so a value
                                // that is already set survives the save.
                                if (!CurrentDataRecord.OriginalTimeStamp.HasValue)
                                {
                                    _ = CurrentFastDataRecord.TimeStamp;
                                    CurrentDataRecord.OriginalTimeStamp = CurrentFastDataRecord.TimeStamp;
                                }

                                // For each stream with sensor data and client properties, the used
                                // and desired scan frequency entries are removed. ContainsKey
                                // guards each Remove, so a missing key is not an error.
                                for (int devSetIdx = 0; devSetIdx < CurrentDataRecord.StreamCount; devSetIdx++)
                                {
                                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(devSetIdx) && CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(devSetIdx).ClientProperties != null)
                                    {
                                        if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(devSetIdx).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_USEDSCANFREQ))
                                        {
                                            _ = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(devSetIdx).ClientProperties
                                                .Remove(BaseConstants.PROP_DEVICE_USEDSCANFREQ);
                                        }

                                        if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(devSetIdx).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ))
                                        {
                                            _ = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(devSetIdx).ClientProperties
                                                .Remove(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ);
                                        }
                                    }
                                }

                                _ = await SetCurrentMode(VisualizationMode.Play);
                            }
                            else
                            {
                                HideWaitScreen(false);
                                _ = await SetCurrentMode(VisualizationMode.Live);
                            }

                            #endregion

                            break;

                        case ChooseRecordHandlingResult.DownloadAndSave:

                            #region Download and save record

                            // DownloadAndSave first resets all per-transfer state, so that the
                            // finish and progress callbacks start from a clean slate.
                            await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0), 0);

                            m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
                            m_OnEndRecordTransferData_OriginalTimeStamp = null;
                            m_OnEndRecordTransferData_RecordGuid = null;
                            // Frame counters start at 0 and the ended and finish flags start at
                            // false, one entry per connected client.
                            m_arrReadCountRecordDataFramesSensor = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<long>(0);
                            StreamRecordEnded = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
                            StreamRecordFinishResult = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);

                            // Success and handle states from any earlier download are cleared so
                            // they do not mix with this transfer.
                            DownloadingRecordsSuccessStates.Clear();
                            DownloadingRecordsHandleStates.Clear();
                            DownloadingRecord = true;
                            ProgressMessages = null;
                            ProcessRecordData.Start();

                            // The transfer reports through OnDownloadRecordFinished and
                            // OnDownloadRecordProgress. Only a false start result shows the error
                            // dialog here, and that dialog is shown through the app dispatcher.
                            if (!await ConnectionManager.Record.DownloadRecordData(null, OnDownloadRecordFinished, OnDownloadRecordProgress))
                            {
                                _ = await CurrentAppDispatcher.InvokeAsync(async () =>
                                {
                                    _ = await new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"),
                                                                                                    GetPageStringResource("DownloadRecord_FailDialogTitle"),
                                                                                                    MessageBoxButton.OK,
                                                                                                    MessageBoxImage.Error)
                                                                                                    .ShowAsync();
                                });
                            }

                            #endregion

                            break;

                        // Cancel and any unlisted value both hide the wait screen and return to
                        // Live mode.
                        case ChooseRecordHandlingResult.Cancel:
                        default:
                            HideWaitScreen(false);
                            _ = await SetCurrentMode(VisualizationMode.Live);
                            break;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. Control falls through to the finally block, and
                // false is returned.
                await Logger.LogExceptionAsync("Aufnahme konnte nicht gespeichert werden!", ex);
            }
            finally
            {
                CloseChooseRecordHandlingDialog();
                SignalEvent_ChooseRecordHandlingFinished.Set();
                HideWaitScreen(false);
            }

            return false;
        }

        #endregion

        #region Record selection

        /// <summary>
        /// Becomes true as soon as a record to open has been identified, before the load runs, so
        /// it stays true even if the load fails.
        /// </summary>
        public bool IsRecordSelected { get => m_RecordSelected; }

        /// <summary>
        /// True only after the selection screen was closed without a result.
        /// </summary>
        public bool IsRecordSelectionCanceled { get => m_RecordSelectionCanceled; }

        private void StartRecordSelection()
        {
            ShowRecordSelection(RecordSelectionInit, RecordSelectionFinished);
        }

        /// <summary>
        /// Resets both selection flags and builds the list shown on the selection screen. Parents
        /// are sorted newest first, and each is directly followed by its own children, also newest
        /// first. Example: if parent P2 is newer than P1 and C1 is a child of P1, the list reads
        /// P2, P1, C1. A child whose parent is not itself in RecordList never appears, because only
        /// non-child records are walked.
        /// </summary>
        private object RecordSelectionInit()
        {
            m_RecordSelected = false;
            m_RecordSelectionCanceled = false;

            List<RecordInfo> parentRecords = new List<RecordInfo>();

            List<RecordInfo> selectableRecords = new List<RecordInfo>();

            Dictionary<RecordInfo, List<RecordInfo>> lstGroups = new Dictionary<RecordInfo, List<RecordInfo>>();

            foreach (RecordInfo it in RecordList)
            {
                if (it.IsChildRecord == false)
                {
                    parentRecords.Add(it);
                    // Parent and child ids are matched without regard to case; a record with a
                    // null Id, or a child with a null ParentRecordId, never matches.
                    List<RecordInfo> childList = RecordList.Where(x => x.ParentRecordId != null && it.Id != null && x.ParentRecordId.ToLower() == it.Id.ToLower()).ToList();
                    if (childList != null && childList.Count > 0)
                    {
                        // Only parents with at least one child get an entry. The dictionary is
                        // keyed by the RecordInfo instance taken from RecordList.
                        lstGroups.Add(it, childList.OrderByDescending(x => x.RecordStart.ConvertToDateTimeEx()).ToList());
                    }
                }
            }

            parentRecords = parentRecords.OrderByDescending(x => x.RecordStart.ConvertToDateTimeEx()).ToList();
            foreach (RecordInfo it in parentRecords)
            {
                selectableRecords.Add(it);
                if (lstGroups.ContainsKey(it))
                {
                    selectableRecords.AddRange(lstGroups[it]);
                }
            }

            return selectableRecords;
        }

        /// <summary>
        /// Handles the close of the selection screen. A null result means the user canceled: the
        /// flags record that, and live data reading restarts if live mode is running. Otherwise the
        /// action parameter picks Open, Delete or Export, with Open as the default when no
        /// parameter is given. The method returns true only when the chosen action succeeded.
        /// </summary>
        private async Task<bool> RecordSelectionFinished(object selectionResult, object selectionActionParameter)
        {
            bool bRes = false;

            try
            {
                bool bWaitScreenIsOpened = false;

                // The screen is closed before any long-running work starts, and closed again in
                // the finally block.
                CloseRecordSelection();

                if (selectionResult != null)
                {
                    RecordSelectionScreenAction action = RecordSelectionScreenAction.Open;

                    if (selectionActionParameter != null)
                    {
                        action = (RecordSelectionScreenAction)selectionActionParameter;
                    }

                    switch (action)
                    {
                        case RecordSelectionScreenAction.Open:

                            // With a database server that is configured but not found, nothing is
                            // loaded and the result stays false.
                            if (VisuPressApp.UseDataBaseServer)
                            {
                                // database server

                                if (VisuPressApp.IsDataBaseServerFound)
                                {
                                    string strRecordId = null;
                                    // A subclass of RecordInfo or List<RecordInfo> is also
                                    // accepted. For a list, only the first record is opened.
                                    if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
                                    {
                                        strRecordId = ((RecordInfo)selectionResult).Id;
                                    }
                                    else if (selectionResult.GetType() == typeof(List<RecordInfo>) || selectionResult.GetType().BaseType == typeof(List<RecordInfo>))
                                    {
                                        var lstRecInfo = (List<RecordInfo>)selectionResult;
                                        if (lstRecInfo != null && lstRecInfo.Count > 0)
                                        {
                                            strRecordId = lstRecInfo.First().Id;
                                        }
                                    }

                                    if (strRecordId != null)
                                    {
                                        // The flags are set before loading, so a failed load still
                                        // leaves m_RecordSelected true.
                                        m_strCurrentLoadedRecordFile = strRecordId;
                                        m_RecordSelectionCanceled = false;
                                        m_RecordSelected = true;
                                        // The load path is the account number, a slash and the
                                        // record id. Example: account "1234" and id "abc" give
                                        // "1234/abc".
                                        string strRecordRootPath = CurrentMasterData.AccountNumber;

                                        bRes = await LoadRecordFileAsync(strRecordRootPath + "/" + strRecordId);
                                    }
                                }
                            }
                            else
                            {
                                // no database server

                                string strSelectedRecordFile = null;

                                // Without a database server, the record's RecordFile path is
                                // loaded. This list branch only accepts the exact List<RecordInfo>
                                // type, not a subclass of it.
                                if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
                                {
                                    strSelectedRecordFile = ((RecordInfo)selectionResult).RecordFile;
                                }
                                else if (selectionResult.GetType() == typeof(List<RecordInfo>))
                                {
                                    var lstRecInfo = (List<RecordInfo>)selectionResult;
                                    if (lstRecInfo != null && lstRecInfo.Count > 0)
                                    {
                                        strSelectedRecordFile = lstRecInfo.First().RecordFile;
                                    }
                                }

                                if (strSelectedRecordFile != null)
                                {
                                    m_strCurrentLoadedRecordFile = strSelectedRecordFile;
                                    m_RecordSelectionCanceled = false;
                                    m_RecordSelected = true;
                                    bRes = await LoadRecordFileAsync(strSelectedRecordFile);
                                }
                            }

                            // This setting is reset on every Open action, whether or not the load
                            // worked.
                            Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;

                            if (bRes)
                            {
                                // After a successful load, the record is checked for frames. A
                                // null or empty frameset array, or any null or empty frameset
                                // among the first StreamCount entries, shows a warning; the record
                                // stays loaded even so.
                                bool bNoFrames = false;
                                if (CurrentDataRecord.SensorValuesFramesets == null || CurrentDataRecord.SensorValuesFramesets.Length == 0)
                                {
                                    bNoFrames = true;
                                }
                                else
                                {
                                    for (int i = 0; i < CurrentDataRecord.StreamCount; i++)
                                    {
                                        if (CurrentDataRecord.SensorValuesFramesets[i] == null || CurrentDataRecord.SensorValuesFramesets[i].Count == 0)
                                        {
                                            bNoFrames = true;
                                            break;
                                        }
                                    }
                                }

                                if (bNoFrames)
                                {
                                    _ = await new Talmevio.AppConstructionKit.AppControls.MessageDialog(GetPageStringResource("LoadedRecordIsEmptyDialogText"),
                                                                GetPageStringResource("LoadedRecordIsEmptyDialogTitle"),
                                                                MessageBoxButton.OK,
                                                                MessageBoxImage.Warning)
                                                                .ShowAsync();
                                }
                            }

                            break;

                        // Delete turns the selection into RecordInfoCore entries through ToCore
                        // and skips any that convert to null. The list is therefore non-null but
                        // empty when every conversion fails.
                        case RecordSelectionScreenAction.Delete:

                            try
                            {
                                bool bRecordsDeleted = false;

                                List<RecordInfoCore> lstRecordsToDelete = null;
                                if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
                                {
                                    var internalInfo = await RecordInfo.ToCore((RecordInfo)selectionResult);
                                    if (internalInfo != null)
                                    {
                                        lstRecordsToDelete = new() { internalInfo };
                                    }
                                }
                                else if (selectionResult.GetType() == typeof(List<RecordInfo>))
                                {
                                    var recordinfos = (List<RecordInfo>)selectionResult;
                                    if (recordinfos != null && recordinfos.Count > 0)
                                    {
                                        lstRecordsToDelete = [];
                                        foreach (RecordInfo rec in recordinfos)
                                        {
                                            var internalInfo = await RecordInfo.ToCore(rec);
                                            if (internalInfo != null)
                                            {
                                                lstRecordsToDelete.Add(internalInfo);
                                            }
                                        }
                                    }
                                }

                                if (lstRecordsToDelete != null)
                                {
                                    // In the measurement start view, records are deleted directly
                                    // with the list's wait screen. When a database server is in
                                    // use and something was deleted, the database is cleaned up
                                    // afterwards. Otherwise a delete dialog takes over.
                                    if (UseMeasurementStartView)
                                    {
                                        bWaitScreenIsOpened = RecordListWaitScreenCtrl != null;
                                        bRecordsDeleted = await DeleteSelectedRecords(lstRecordsToDelete, bWaitScreenIsOpened, RecordListWaitScreenCtrl);

                                        if (VisuPressApp.UseDataBaseServer && bRecordsDeleted)
                                        {
                                            _ = await CleanUpDataBase(true, true);
                                        }
                                    }
                                    else
                                    {
                                        bRecordsDeleted = await OpenDeleteDialog(lstRecordsToDelete);
                                    }

                                    // Master data is reloaded and the has-record state refreshed
                                    // only when at least one record was deleted.
                                    if (bRecordsDeleted)
                                    {
                                        await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);

                                        _ = await RefreshHasRecordState();
                                    }
                                }

                                // The mode is reset to None whether or not anything was deleted.
                                _ = await SetCurrentMode(VisualizationMode.None);
                                bRes = bRecordsDeleted;

                            }
                            catch (Exception ex)
                            {
                                await VisuPress.Logging.Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
                            }

                            break;

                        // Export converts the selection exactly as Delete does. The export result
                        // becomes the return value, and the mode is then reset to None.
                        case RecordSelectionScreenAction.Export:
                            try
                            {
                                bool bRecordsDeleted = false;

                                List<RecordInfoCore> lstRecordsToDelete = null;
                                if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
                                {
                                    var internalInfo = await RecordInfo.ToCore((RecordInfo)selectionResult);
                                    if (internalInfo != null)
                                    {
                                        lstRecordsToDelete = new() { internalInfo };
                                    }
                                }
                                else if (selectionResult.GetType() == typeof(List<RecordInfo>))
                                {
                                    var recordinfos = (List<RecordInfo>)selectionResult;
                                    if (recordinfos != null && recordinfos.Count > 0)
                                    {
                                        lstRecordsToDelete = [];
                                        foreach (RecordInfo rec in recordinfos)
                                        {
                                            var internalInfo = await RecordInfo.ToCore(rec);
                                            if (internalInfo != null)
                                            {
                                                lstRecordsToDelete.Add(internalInfo);
                                            }
                                        }
                                    }
                                }

                                if (lstRecordsToDelete != null)
                                {
                                    bRecordsDeleted = await ExportRecRecordDataAsync(lstRecordsToDelete, RecordListWaitScreenCtrl);
                                }

                                _ = await SetCurrentMode(VisualizationMode.None);
                                bRes = bRecordsDeleted;

                            }
                            catch (Exception ex)
                            {
                                await VisuPress.Logging.Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", ex);
                            }

                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    // Cancel path: no record is selected, and a running live mode resumes reading
                    // data.
                    m_RecordSelectionCanceled = true;
                    m_RecordSelected = false;

                    if (IsLiveModeRunning)
                    {
                        StartDataReading();
                    }
                }
            }
            catch (Exception ex)
            {
                // An unexpected failure resets the mode to None. bRes keeps any value already set
                // before the exception.
                Logger.LogException("RecordSelectionFinished(...) failed!", ex);
                _ = await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                CloseRecordSelection();
            }

            return bRes;
        }

        #endregion

        #region Load and save record files

        /// <summary>
        /// Loads a record file and brings it into Play mode. A null path returns false before any
        /// wait screen is shown. On every later path, the finally block hides the wait screen. A
        /// failed load, a failed harmonization or a refused switch to Play all reset the mode to
        /// None and return false.
        /// </summary>
        private async Task<bool> LoadRecordFileAsync(string recordFileToLoad)
        {
            bool bRes = false;

            if (recordFileToLoad == null)
            {
                return bRes;
            }

            try
            {
                SeatMatDataRecord loadedRecord = null;

                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"), 0);

                Benchmark LoadRecordData = new Benchmark("LoadRecordData");
                // The loaded object is cast with as, so anything other than a SeatMatDataRecord is
                // treated like a failed load.
                loadedRecord = await SeatMatDataRecord.LoadRecordAsync(recordFileToLoad) as SeatMatDataRecord;
                _ = LoadRecordData.Stop(true);

                if (loadedRecord != null)
                {
                    // Records without a RemarkList get an empty one. A non-empty legacy Remarks
                    // string is then moved into it as one item named "#1" (count 0 plus 1),
                    // stamped with the record's TimeStamp.
                    if (loadedRecord.RemarkList == null)
                    {
                        loadedRecord.RemarkList = [];
                        if (loadedRecord.Remarks != null && loadedRecord.Remarks.Length > 0)
                        {
                            var remarkItem = new RemarkItem("#" + (loadedRecord.RemarkList.Count + 1).ToString(), loadedRecord.Remarks);
                            remarkItem.CreationDateTime = loadedRecord.TimeStamp;
                            loadedRecord.RemarkList.Add(remarkItem);
                        }
                    }

                    CurrentDataRecord = loadedRecord;
                    m_strCurrentLoadedRecordFile = recordFileToLoad;
                }
                else
                {
                    _ = await SetCurrentMode(VisualizationMode.None);
                    m_strCurrentLoadedRecordFile = "";
                    return false;
                }

                // Only stream 0 is checked. When it has no frames, the framesets are rebuilt by
                // complementation, and failure ends the load with an error dialog.
                if (CurrentDataRecord.SensorValuesFramesets[0] == null || CurrentDataRecord.SensorValuesFramesets[0].Count == 0)
                {
                    // load fails -> try loading with complementation

                    Benchmark HarmonizeRecordData = new Benchmark("HarmonizeRecordData");
                    bRes = CurrentDataRecord.CalculateComplementedRecordFramesets();
                    _ = HarmonizeRecordData.Stop(true);

                    if (!bRes)
                    {
                        await Logger.LogErrorAsync("Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!");
                        _ = await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("HarmonizeRecordFailedDialogText"),
                                                GetPageStringResource("HarmonizeRecordFailedDialogTitle")).ShowAsync();

                        HideWaitScreen(false);
                        _ = await SetCurrentMode(VisualizationMode.None);
                        m_strCurrentLoadedRecordFile = "";
                        return false;
                    }
                }

                // If play mode cannot be entered, the mode is reset to None and false is
                // returned.
                if (await SetCurrentMode(VisualizationMode.Play) != VisualizationMode.Play)
                {
                    _ = await SetCurrentMode(VisualizationMode.None);
                    return false;
                }

                // Fixed 200 ms pauses separate the switch to Play, the gait profile analysis and
                // the scale update.
                await Task.Delay(200);
                _ = await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
                await Task.Delay(200);
                await ScaleChanged(false);
                // Success is set here even when complementation was never needed.
                bRes = true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadRecordFileAsync(...) failed!", ex);
                _ = await SetCurrentMode(VisualizationMode.None);
                bRes = false;
            }
            finally
            {
                HideWaitScreen(false);
            }

            return bRes;
        }

        /// <summary>
        /// Returns false without saving when the path, the record or CurrentMasterData is null.
        /// Exceptions from the save are logged and turn into false, and the finally block hides the
        /// wait screen on every path past the null checks.
        /// </summary>
        private async Task<bool> SaveRecordFileAsync(SeatMatDataRecord recordData, string recordFileToSave, bool doOverwrite)
        {
            bool bRes = false;

            if (recordFileToSave == null)
            {
                return bRes;
            }

            if (recordData == null)
            {
                return bRes;
            }

            if (CurrentMasterData == null)
            {
                return bRes;
            }

            try
            {
                Benchmark SaveRecordData = new Benchmark("SaveRecordData");
                bRes = await SeatMatDataRecord.SaveRecordAsync(recordData, recordFileToSave, doOverwrite);
                _ = SaveRecordData.Stop(true);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("SaveRecordFileAsync(...) failed!", ex);
                bRes = false;
            }
            finally
            {
                HideWaitScreen(false);
            }

            return bRes;
        }

        /// <summary>
        /// Deletes a record and, when no database server is used, also the temporary info file that
        /// sits in the same directory. A null or empty path returns false without a dialog. A
        /// failure in either delete step shows an error dialog, while an exception is only logged.
        /// </summary>
        private async Task<bool> DeleteRecordAndInfoFile(string filepathRecToDelete)
        {
            bool bRes = false;

            if (filepathRecToDelete == null)
            {
                return false;
            }

            if (filepathRecToDelete == "")
            {
                return false;
            }

            try
            {
                bRes = await SeatMatDataRecord.DeleteRecordAsync(filepathRecToDelete);

                if (bRes && VisuPressApp.UseDataBaseServer == false)
                {
                    string strInfoFileName = RecordInfo.GetTmpInfoFilenameForStorageFile(filepathRecToDelete);
                    // The info file name comes from the record path, and it is combined with the
                    // record's directory.
                    bRes = await RecordInfo.DeleteRecordDataTmpInfoFileAsync(Path.Combine(Path.GetDirectoryName(filepathRecToDelete), strInfoFileName));
                }

                if (!bRes)
                {
                    _ = await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"),
                                                                                            GetPageStringResource("DeleteRecordFailedDialogTitle")).ShowAsync();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DeleteRecordAndInfoFile(...) failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Prepares the play view for CurrentDataRecord and returns false when there is none. The
        /// order matters: the calibration from the record's threshold parameters must succeed
        /// before statistics are computed. The statistics must succeed before markers and gait
        /// charts are reset and the gait chart is set up over frames 0 to FrameCount. Calibration
        /// pairing and remarks come last.
        /// </summary>
        private async Task<bool> InitPlayViewForCurrentRecord()
        {
            bool bRes = false;

            if (CurrentDataRecord != null)
            {
                try
                {
                    // The visibility flag is set synchronously through the dispatcher, so the
                    // tools are visible before the loop below runs.
                    Dispatcher.Invoke(() =>
                    {
                        IsVisualizationToolsVisible = true;
                    });

                    // the analyse toolbar buttons
                    foreach (Button it in m_AnalyseToolBarButtons.Keys)
                    {
                        // Records below version 1.0 carry no tare data, so only the gait profile
                        // button stays usable. Example: a version 0.9 record shows just that
                        // button, while 1.0 and later show all of them.
                        if (CurrentDataRecord.Version < 1.0 && it.Equals(AnalyseButton_GaitProfile) == false)
                        {
                            // No tara data supported -> disable these buttons
                            it.IsEnabled = false;
                            it.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // data fully supported -> enable buttons
                            it.IsEnabled = true;
                            it.Visibility = Visibility.Visible;
                        }
                    }

                    // do not show Analyse_DiffPressureComputed button
                    AnalyseButton_DiffPressureComputed.Visibility = Visibility.Collapsed;

                    bRes = SetNewCalibration(CurrentDataRecord.SensorThresholdParameters);

                    // If the record's calibration cannot be applied, the method stops here and
                    // returns false.
                    if (!bRes)
                    {
                        HideWaitScreen(false);
                        return false;
                    }

                    // analyse loaded data
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMsg_AnalyzingData"), 0), 0);
                    Benchmark AnalyseRecordData = new Benchmark("AnalyseRecordData");
                    ResetCompleteStatisticNow(false);
                    ShowAllDeviceValuesInCharts();
                    bRes = await LoadOverallStatistic();
                    _ = AnalyseRecordData.Stop(true);
                    HideWaitScreen(false);

                    // load data into play view
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"), 0);

                    // If the statistics fail, false is returned while the loading wait screen is
                    // up; the finally block hides it.
                    if (!bRes)
                    {
                        return false;
                    }

                    UpdatePressureUnit();

                    // clear marker and gait profile chart
                    ClearFlagMarkerOnCanvas();
                    ClearMaxMarkerDictionary();
                    ClearMaxMarkerAreasDictionary();
                    ClearGeneralMarkerDictionary();
                    ClearGeneralMarkerAreasDictionary();
                    // Passing null clears the gait profile chart data for every visualization
                    // before the chart is rebuilt.
                    for (int VisuIndex = 0; VisuIndex < VizViewSingleton.VisualizationCount; VisuIndex++)
                    {
                        GaitProfileChartCtrl.SetChartDataValues(VisuIndex, null, -1, -1, null);
                    }

                    bRes = InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);

                    // reset calibration storage
                    await RefreshIsDevicePairCalibrated();

                    LoadRemarkListFromCurrentDataRecord();

                    // The result of the gait profile chart setup is returned. An exception in the
                    // try block leads to false at the end instead.
                    return bRes;
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("InitPlayViewForCurrentRecord(...) failed!", ex);
                }
                finally
                {
                    HideWaitScreen(false);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Each read returns a new ObservableCollection filled from m_recordList. Adding or
        /// removing items in it leaves m_recordList unchanged, and RecordSelectionInit builds a
        /// fresh one on every access.
        /// </summary>
        public ObservableCollection<RecordInfo> RecordList => new ObservableCollection<RecordInfo>(m_recordList);

        #endregion

    }
}
