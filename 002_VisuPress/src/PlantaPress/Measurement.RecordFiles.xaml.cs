/*
 * Loads, saves, deletes and lists pressure record files for the measurement page and prepares the
 * play and analysis view for a loaded record. LoadRecordFileAsync reads a record, upgrades its
 * remarks, complements its two framesets if needed and stores it in CurrentDataRecord, and only
 * then switches the mode to Play and triggers the gait profile analysis. InitRecordList rebuilds
 * m_recordList either from the web API or from record files in the master data folder and their
 * child subfolders, using cached temporary info files next to each record so that records only
 * need to be read again when the cache is stale or incomplete. The shared state is
 * CurrentDataRecord, m_strCurrentLoadedRecordFile (the default target for
 * SaveCurrentRecordDataAsync), m_recordList and RecordListWaitScreenCtrl, which routes progress
 * messages while a list is being built. FreeCurrentRecordAndPlaySyncAndAnalyseData stops playback
 * before dropping the record and every analysis array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.Logging;
using VisuPressPlugins;
using MeasuringComponents;
using VisuPress.PlantaPress;
using MeasuringComponents.Pressure.MatrixSensor;
using Helpers;

namespace VisuPress.PlantaPress
{
    public partial class Measurement

    {
        /// <summary>
        /// Load record file and initialize view to analyze record file data.
        /// </summary>
        private async Task<bool> LoadRecordFileAsync(string recordFileToLoad)
        {
            // A null path returns false before any wait screen is shown, so nothing needs to be
            // hidden on that path.
            bool bRes = false;
            if (recordFileToLoad == null)
                return bRes;

            try
            {
                PlantaPressDataRecord loadedData = null;
                // From here on every exit, including the early returns inside the try, passes
                // through the finally block that hides this wait screen.
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"));
                // Load Record
                Benchmark LoadRecordData = new Benchmark("LoadRecordData");
                // The "as" cast gives null both when loading fails and when the loaded object is
                // not a PlantaPressDataRecord, and both cases take the else branch below.
                loadedData = await PlantaPressDataRecord.LoadRecordAsync(recordFileToLoad) as PlantaPressDataRecord;
                LoadRecordData.Stop(true);
                if (loadedData != null)
                {
                    // Support old format version < 1.0 that have only one "remark"
                    if (loadedData.RemarkList == null)
                    {
                        // The list is created even when there is no old remark, so later code can
                        // rely on RemarkList being non-null.
                        loadedData.RemarkList = new List<RemarkItem>();
                        if ((loadedData.Remarks != null) && (loadedData.Remarks.Length > 0))
                        {
                            // Because the list was just created, the label is always "#1" here;
                            // for example, Remarks "left heel" becomes RemarkItem("#1", "left
                            // heel") dated with the record's TimeStamp.
                            RemarkItem remarkItem = new RemarkItem("#" + (loadedData.RemarkList.Count + 1).ToString(), loadedData.Remarks);
                            remarkItem.CreationDateTime = loadedData.TimeStamp;
                            loadedData.RemarkList.Add(remarkItem);
                        }
                    }

                    // Transfer loaded data to CurrentDataRecord 
                    CurrentDataRecord = loadedData;
                    // The path is stored only after a successful load, and
                    // SaveCurrentRecordDataAsync uses it as the default save target.
                    m_strCurrentLoadedRecordFile = recordFileToLoad;
                }
                else
                {
                    // A failed load resets the mode and empties the remembered path, but
                    // CurrentDataRecord keeps whatever record it held before.
                    await SetCurrentMode(VisualizationMode.None);
                    m_strCurrentLoadedRecordFile = "";
                    return false;
                }

                // Complement raw and tared channels for missing one, if needed
                if (
                    (CurrentDataRecord.GetFramesCount(0) != CurrentDataRecord.GetFramesCount(1)) ||
                    (CurrentDataRecord.SensorValuesFramesets[0] == null) ||
                    (CurrentDataRecord.SensorValuesFramesets[1] == null) ||
                    (CurrentDataRecord.SensorValuesFramesets[0].Count == 0) ||
                    (CurrentDataRecord.SensorValuesFramesets[1].Count == 0))
                {
                    // Harmonizing runs when frameset 0 and frameset 1 differ in frame count or
                    // either is null or empty; for example, 120 frames in set 0 and 0 frames in
                    // set 1 triggers it.
                    Benchmark HarmonizeRecordData = new Benchmark("HarmonizeRecordData");
                    // Harmonize record frames in raw and tared frames respectively
                    bRes = CurrentDataRecord.CalculateComplementedRecordFramesets();
                    HarmonizeRecordData.Stop(true);

                    if (!bRes)
                    {
                        // The failure is logged and then shown to the user in a dialog before the
                        // method gives up with the mode set to None.
                        await Logger.LogErrorAsync("Das harmonisieren der Messdatenaufnahme ist fehlgeschlagen!");

                        await new ErrorMessageDialog(GetPageStringResource("HarmonizeRecordFailedDialogText"),
                                               GetPageStringResource("HarmonizeRecordFailedDialogTitle"))
                                                .ShowAsync();
                        // The wait screen is hidden before the mode change; the finally block
                        // hides it again, which is harmless.
                        HideWaitScreen();
                        await SetCurrentMode(VisualizationMode.None);
                        m_strCurrentLoadedRecordFile = "";
                        return false;
                    }
                }

                // Switch to play mode and init pagets
                if ((await SetCurrentMode(VisualizationMode.Play) != VisualizationMode.Play))
                {
                    // SetCurrentMode returns the mode actually reached, so any result other than
                    // Play counts as a failure and falls back to None.
                    await SetCurrentMode(VisualizationMode.None);
                    bRes = false;
                }
                else
                {
                    // Wait for Shadow button, calculate max pressure and init charts 
                    await Task.Delay(200);
                    // The gait profile analysis is triggered as if its toolbar button had been
                    // pressed, and it runs before the scale update so that the charts are rescaled
                    // after the analysis.
                    await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
                    await Task.Delay(200);
                    await ScaleChanged(false);
                    bRes = true;
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false with the mode set to None.
                // CurrentDataRecord and m_strCurrentLoadedRecordFile keep whatever values were set
                // before the throw.
                await Logger.LogExceptionAsync($"LoadRecordFileAsync(...) failed!", ex);
                await SetCurrentMode(VisualizationMode.None);
                bRes = false;
            }
            finally
            {
                // This runs on every path through the try, including the early returns at the
                // failure branches.
                HideWaitScreen();
            }

            // bRes is true only when the switch to play mode and its setup succeeded.
            return bRes;
        }

        /// <summary>
        /// Save record file and update record infos 
        /// </summary>
        private async Task<bool> SaveRecordFileAsync(PlantaPressDataRecord recordData, string recordFileToSave, bool doOverwrite)
        {
            // Each of the three guards returns false without saving. CurrentMasterData is only
            // checked here and is not otherwise used by this method.
            bool bRes = false;
            if (recordFileToSave == null)
                return bRes;
            if (recordData == null)
                return bRes;

            if (CurrentMasterData == null)
                return bRes;

            try
            {
                Benchmark SaveRecordData = new Benchmark("SaveRecordData");
                // The result comes straight from SaveRecordAsync, and doOverwrite is passed
                // through unchanged.
                bRes = await PlantaPressDataRecord.SaveRecordAsync(recordData, recordFileToSave, doOverwrite);
                SaveRecordData.Stop(true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result, so callers only need to
                // check the returned value.
                await Logger.LogExceptionAsync($"SaveRecordFileAsync(...) failed!", ex);
                bRes = false;
            }
            finally
            {
                // This method shows no wait screen itself, but it hides one on every path, which
                // closes any wait screen that was open when the save started.
                HideWaitScreen();
            }

            return bRes;
        }

        /// <summary>
        /// Delete recordfile/recordinfo file matching recordfile.
        /// </summary>
        private async Task<bool> DeleteRecordAndInfoFile(string filepathRecToDelete)
        {
            bool bRes = false;
            // A null or empty path returns false without showing the failure dialog.
            if (filepathRecToDelete == null) return false;
            if (filepathRecToDelete == "") return false;
            try
            {
                // The record is deleted first. Its temporary info file is only deleted after that
                // succeeds, and only in file mode, because the database mode keeps no such file.
                bRes = await PlantaPressDataRecord.DeleteRecordAsync(filepathRecToDelete);
                if (bRes && !VisuPressApp.UseDataBaseServer)
                {
                    // The info file name is derived from the record path and combined with the
                    // record's own directory, so the info file is expected to sit beside the
                    // record.
                    string strTmpInfoFilename = RecordInfo.GetTmpInfoFilenameForStorageFile(filepathRecToDelete);
                    bRes = await RecordInfo.DeleteRecordDataTmpInfoFileAsync(Path.Combine(Path.GetDirectoryName(filepathRecToDelete), strTmpInfoFilename));
                }

                // The dialog covers both steps: either a failed record delete or a failed info
                // file delete leads here.
                if (!bRes)
                {
                    await new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"),
                                                 GetPageStringResource("DeleteRecordFailedDialogTitle"))
                                                .ShowAsync();
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged and shows no dialog. If the record delete succeeded
                // and the info file step throws, bRes is still true from that first step and true
                // is returned.
                await Logger.LogExceptionAsync($"DeleteRecordAndInfoFile(...) failed!", ex);
            }

            return bRes;
        }

        /// <summary>
        /// Init complete play view for the current record.
        /// </summary>
        private async Task<bool> InitPlayViewForCurrentRecord()
        {
            // When there is no CurrentDataRecord, the method returns false without touching the
            // UI.
            bool bRes = false;

            if (CurrentDataRecord != null)
            {
                try
                {
                    // Dispatcher.Invoke runs the setter synchronously on the UI thread before the
                    // button loop below continues.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Display buttons to switch in multi threshold sensors visualization mode after finishing initialization
                        IsVisualizationToolsVisible = true;
                    }));

                    // Records with a version below 1 only offer the gait profile analysis, so
                    // every other analysis button is disabled and collapsed. Records with version
                    // 1 or higher get every button enabled and visible.
                    foreach (System.Windows.Controls.Button button in m_AnalyseToolBarButtons.Keys)
                    {
                        if (CurrentDataRecord.Version < 1)
                        {
                            if (!button.Equals(AnalyseButton_GaitProfile))
                            {
                                button.IsEnabled = false;
                                button.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                button.IsEnabled = true;
                                button.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            button.IsEnabled = true;
                            button.Visibility = Visibility.Visible;
                        }
                    }

                    // This runs after the loop, so this button stays collapsed whatever the loop
                    // set for it.
                    AnalyseButton_DiffPressureComputed.Visibility = Visibility.Collapsed;

                    // Update calibration from record infos
                    bRes = SetNewCalibration(CurrentDataRecord.SensorThresholdParameters);
                    if (!bRes)
                    {
                        HideWaitScreen();
                        return false;
                    }

                    // The analyzing message is formatted with 0 as its starting progress value.
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMsg_AnalyzingData"), 0));
                    Benchmark AnalyseRecordData = new Benchmark("AnalyseRecordData");
                    // The statistics are reset and the device values are shown in the charts
                    // before the overall statistic is loaded, and the result of that load decides
                    // whether the setup continues.
                    ResetCompleteStatisticNow(false);
                    ShowAllDeviceValuesInCharts();
                    bRes = await LoadOverallStatistic();

                    AnalyseRecordData.Stop(true);
                    HideWaitScreen();
                    // The wait screen is swapped back to the loading message even when the
                    // statistic load failed; the finally block hides it on the return.
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"));
                    if (!bRes)
                        return false;

                    // The pressure unit is updated, and the flag, max and general markers from any
                    // previous record are cleared before the new chart is built.
                    UpdatePressureUnit();
                    ClearFlagMarkerOnCanvas();
                    ClearMaxMarkerDictionary();
                    ClearMaxMarkerAreasDictionary();
                    ClearGeneralMarkerDictionary();
                    ClearGeneralMarkerAreasDictionary();
                    // Every visualization's gait profile chart is emptied, using null data and -1
                    // indices, before it is initialized again for frames 0 to FrameCount.
                    for (int idxViz = 0; idxViz < VizViewSingleton.VisualizationCount; idxViz++)
                    {
                        GaitProfileChartCtrl.SetChartDataValues(idxViz, null, -1, -1, null);
                    }

                    // The method's result is the result of this chart initialization. The
                    // calibration pair refresh and the remark load that follow do not change it
                    // unless they throw.
                    bRes = InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);

                    // Update state of device pair calibration
                    await RefreshIsDevicePairCalibrated();

                    // Update a local version of remark data for async load
                    await LoadRemarkListFromCurrentDataRecord();

                    return bRes;
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync($"InitPlayViewForCurrentRecord(...) failed!", ex);
                }
                finally
                {
                    // Every return inside the try passes through here, so no wait screen is left
                    // open.
                    HideWaitScreen();
                }
                // This is reached only after an exception, which is logged and then reported as
                // failure.
                return false;
            }
            return false;
        }

        public ObservableCollection<RecordInfo> RecordList
        {
            get
            {
                // Each get returns a new copy of m_recordList, so changes made to the returned
                // collection never reach the list, and rebuilding the list is announced through
                // NotifyPropertyChanged("RecordList").
                return new ObservableCollection<RecordInfo>(m_recordList);
            }
        }

        /// <summary>
        /// Check the existence of record infos for selected master data or customer account in view, independently of using file based records
        /// or data base based records. So this methods can be used to check the existence of records independently
        /// of the logged in master data.
        /// </summary>
        public async Task<bool> HasRecords()
        {
            // In database mode the master data's HasRecords flag is trusted first, and the web API
            // count is only asked for when that flag is false. Null master data gives false in
            // both modes.
            if (VisuPressApp.UseDataBaseServer)
            {
                if (CurrentMasterData != null)
                {
                    bool hasRecords = CurrentMasterData.HasRecords;
                    if (!hasRecords)
                    {
                        hasRecords = ((await GetRecordFileCount()) > 0);
                    }
                    return hasRecords;
                }
                return false;
            }
            else
            {
                return ((await GetRecordFileCount()) > 0);
            }
        }

        /// <summary>
        /// In database mode the count is the length of the web API short info list, and a null list
        /// counts as 0. In file mode only the record files at the top level of the master data
        /// folder are counted, so child records in subfolders are not included.
        /// </summary>
        private async Task<int> GetRecordFileCount()
        {
            int recordCount = 0;
            // -------- Check the existence of record files  ---------------------
            if (CurrentMasterData != null)
            {
                if (VisuPressApp.UseDataBaseServer)
                {
                    List<CoreTypes.RecordShortInfo> custRecordList = await GetCustomerRecordShortInfoListFromWebAPIAsync(CurrentMasterData.AccountNumber);
                    if (custRecordList != null)
                    {
                        recordCount = custRecordList.Count;
                    }
                }
                else
                {
                    List<string> recordFileList =
                    FileAndFolderHelper.GetFilesWith(CurrentMasterData.DataFolderPath,
                                        "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(),
                                        SearchOption.TopDirectoryOnly);
                    recordCount = recordFileList.Count;
                }
            }
            return recordCount;
        } 

        private async Task<bool> RefreshHasRecordState()
        {
            if (await HasRecords())
            {
                // The history view button is enabled exactly when records exist, and the same
                // value is returned to the caller.
                HistoryViewButton_IsEnabled = true;
            }
            else
            {
                HistoryViewButton_IsEnabled = false;
            }
            return HistoryViewButton_IsEnabled;
        }

        private async Task ShowReadRecordsPercent(int percentLoaded)
        {
            // RecordListWaitScreenCtrl is only set while InitRecordList runs, so progress reported
            // during that call goes to the element wait screen that was passed in, and otherwise
            // to the page wait screen.
            if (RecordListWaitScreenCtrl != null)
            {
                await ChangeElementWaitScreenMessage(RecordListWaitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), percentLoaded));
            }
            else
            {
                await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), percentLoaded));
            }
        }

        private async Task ShowDeleteRecordsPercent(int percentDeleted)
        {
            // This uses the same routing as the read progress, with the delete message text.
            if (RecordListWaitScreenCtrl != null)
            {
                await ChangeElementWaitScreenMessage(RecordListWaitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), percentDeleted));
            }
            else
            {
                await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), percentDeleted));
            }
        }


        private async Task<bool> InitRecordList(bool showProgress = false, WaitScreenCtrl waitScreenCtrl = null)
        {
            try
            {
                // The control is stored so that the ShowReadRecordsPercent callback can reach it;
                // the finally block clears it again.
                RecordListWaitScreenCtrl = waitScreenCtrl; 

                // A null master data returns false, but the finally block still runs and hides the
                // wait screen according to showProgress.
                if (CurrentMasterData == null)
                    return false;

                if (VisuPressApp.UseDataBaseServer)
                {
                    // When the database server is not found, m_recordList is left unchanged, so
                    // the method returns true if the old list still has entries.
                    if (VisuPressApp.IsDataBaseServerFound)
                    {
                        // Clear UI record list
                        m_recordList.Clear();
                        // Create async wait screen
                        if (showProgress)
                        {
                            if (waitScreenCtrl != null)
                            {
                                await ShowElementWaitScreen(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0));
                            }
                            else
                            {
                                await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0));
                            }
                        }

                        // The whole list is replaced by the web API result, and
                        // ShowReadRecordsPercent is passed in as the progress callback.
                        m_recordList = await GetCustomerRecordInfoListFromWebAPIAsync(CurrentMasterData, ShowReadRecordsPercent);
                    }
                }
                else
                {
                    string userFolder = CurrentMasterData.DataFolderPath;
                    // A null folder aborts before anything is cleared, so the previous list stays
                    // in place.
                    if (userFolder == null)
                        return false;

                    List<string> lstUserRecordFiles =
                        FileAndFolderHelper.GetFilesWith(userFolder,
                                            "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(),
                                            SearchOption.TopDirectoryOnly);
                    
                    // Prepare async percentage progress display
                    int perc = 0;
                    int parentRecordsCount = 0;
                    int completeRecordsCount = 0;
                    // The total used for the progress percentage counts the parents plus all their
                    // children, so it has to be computed before the read loop starts.
                    parentRecordsCount = lstUserRecordFiles.Count;
                    completeRecordsCount = parentRecordsCount;

                    // Compute count of all records
                    for (int idxRecord = 0; idxRecord < parentRecordsCount; idxRecord++)
                    {
                        // The children of a parent record are the record files in a subfolder
                        // named after the parent without its extension; for example, "rec1" plus
                        // the record extension has its children in userFolder\rec1. The search is
                        // not recursive.
                        string fileRecord = lstUserRecordFiles[idxRecord];
                        List<string> lstChildRecordFiles =
                            FileAndFolderHelper.GetFilesWith(Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord)),
                                                "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(),
                                                SearchOption.TopDirectoryOnly);
                        completeRecordsCount += lstChildRecordFiles.Count;
                    }
                    // Clear UI record list
                    m_recordList.Clear();
                    // Create async wait screen
                    if (showProgress)
                    {
                        if (waitScreenCtrl != null)
                        {
                            await ShowElementWaitScreen(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0));
                        }
                        else
                        {
                            await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0));
                        }
                    }

                    // Read record files
                    for (int idxRecord = 0; idxRecord < parentRecordsCount; idxRecord++)
                    {
                        string fileRecord = lstUserRecordFiles[idxRecord];

                        // Try to load corresponding temp record infos that could be already computed on a previous run
                        if (fileRecord.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
                        {
                            // The FileInfo supplies the size and the UTC write time that are
                            // stored in the info and used to decide whether the cache is stale.
                            FileInfo basicPropertiesRecordFile = new FileInfo(fileRecord);
                            DateTime modifiedRecordFile = File.GetLastWriteTime(fileRecord);
                            // The cached info file sits next to the record and has the same base
                            // name with the temporary info extension.
                            string strInfoFilepath = Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord) +
                                                                                                    GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                            RecordInfo tmpRecordInfo = null;
                            if (File.Exists(strInfoFilepath))
                            {
                                // The record file is only read again when IsRecordFileChanged
                                // reports a change against the current file properties or the
                                // cached info is incomplete; otherwise the cache alone fills the
                                // entry.
                                tmpRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(strInfoFilepath);
                                if (tmpRecordInfo != null)
                                {
                                    // Check, if fast record info temp file was created before record file was modified
                                    tmpRecordInfo.RecordFile = fileRecord;
                                    // The entry is marked initialized before any refresh happens.
                                    // It is only reset when saving the refreshed cache fails, so
                                    // if the record itself cannot be loaded, the stale cached info
                                    // is still listed.
                                    tmpRecordInfo.IsInitialized = true;
                                    if (tmpRecordInfo.IsRecordFileChanged(basicPropertiesRecordFile) ||
                                        (!tmpRecordInfo.IsComplete()))
                                    {
                                        PlantaPressDataRecord tmpPlantaPressRecord =
                                            await MatrixSensorDataRecordBase.
                                            LoadRecordDataAsync<PlantaPressDataRecord>(fileRecord);

                                        if (tmpPlantaPressRecord != null)
                                        {
                                            tmpRecordInfo.RecordFormatVersion = tmpPlantaPressRecord.Version;
                                            tmpRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                            tmpRecordInfo.Id = tmpPlantaPressRecord.RecordId;
                                            // Start and end are written in the round-trip "O"
                                            // format, and the end is the start plus RecordLength;
                                            // for example, 10:00:00 plus 1 min 30 s gives
                                            // 10:01:30.
                                            tmpRecordInfo.RecordStart = tmpPlantaPressRecord.TimeStamp.ToString("O");
                                            tmpRecordInfo.RecordEnd = (tmpPlantaPressRecord.TimeStamp + tmpPlantaPressRecord.RecordLength).ToString("O");
                                            tmpRecordInfo.RecordDescription = tmpPlantaPressRecord.RecordDescription;
                                            tmpRecordInfo.RemarksShortString = tmpPlantaPressRecord.RemarksShortString;
                                            tmpRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;
                                            tmpRecordInfo.RecordFileSize = (ulong)basicPropertiesRecordFile.Length;
                                            tmpRecordInfo.RecordFileModified = basicPropertiesRecordFile.LastWriteTimeUtc;
                                            if (!await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpRecordInfo, strInfoFilepath))
                                            {
                                                tmpRecordInfo.IsInitialized = false;
                                                await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not save temp record info file.");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An unreadable cache leaves tmpRecordInfo null, so this
                                    // parent is not listed, but its children below are still
                                    // processed.
                                    await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not load temp record info file.");
                                }
                            }
                            else
                            {
                                // Without a cache the info is built from the record file. It only
                                // becomes initialized when the record loads, and if saving the new
                                // cache fails, the failure is only logged and the entry is still
                                // listed.
                                tmpRecordInfo = new RecordInfoPlantaPress(fileRecord, CurrentMasterData.MasterDataFullDisplayString, CurrentMasterData.RemarksShortString);
                                PlantaPressDataRecord tmpPlantaPressRecord =
                                    await MatrixSensorDataRecordBase.
                                    LoadRecordDataAsync<PlantaPressDataRecord>(fileRecord);

                                if (tmpPlantaPressRecord != null)
                                {
                                    tmpRecordInfo.RecordFormatVersion = tmpPlantaPressRecord.Version;
                                    tmpRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                    tmpRecordInfo.Id = tmpPlantaPressRecord.RecordId;
                                    tmpRecordInfo.RecordStart = tmpPlantaPressRecord.TimeStamp.ToString("O");
                                    tmpRecordInfo.RecordEnd = (tmpPlantaPressRecord.TimeStamp + tmpPlantaPressRecord.RecordLength).ToString("O");
                                    tmpRecordInfo.RecordDescription = tmpPlantaPressRecord.RecordDescription;
                                    tmpRecordInfo.RemarksShortString = tmpPlantaPressRecord.RemarksShortString;
                                    tmpRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;
                                    tmpRecordInfo.RecordFileSize = (ulong)basicPropertiesRecordFile.Length;
                                    tmpRecordInfo.RecordFileModified = basicPropertiesRecordFile.LastWriteTimeUtc;
                                    tmpRecordInfo.IsInitialized = true;
                                    if (!await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpRecordInfo, strInfoFilepath))
                                    {
                                        await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not save temp record info file.");
                                    }
                                }
                            }

                            // Only infos that reached the initialized state are listed, so records
                            // that could not be loaded are left out silently.
                            if ((tmpRecordInfo != null) && tmpRecordInfo.IsInitialized)
                            {
                                m_recordList.Add(tmpRecordInfo);
                            }
                            // Handle child record files
                            string childRecordPath = Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord));
                            // Child records go through the same cache-or-load steps as their
                            // parent, and each one also records its parent's full path.
                            List<string> lstChildRecordFiles =
                                FileAndFolderHelper.GetFilesWith(childRecordPath,
                                                    "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(),
                                                    SearchOption.TopDirectoryOnly);
                            for (int idxChild = 0; idxChild < lstChildRecordFiles.Count; idxChild++)
                            {
                                string childFile = lstChildRecordFiles[idxChild];
                                if (childFile.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
                                {
                                    FileInfo basicPropertiesChildRecordFile = new FileInfo(childFile);
                                    DateTime modifiedChildRecordFile = File.GetLastWriteTime(childFile);
                                    // A child's info file lives in the child's own subfolder, not
                                    // in userFolder.
                                    string strChildInfoFilepath = Path.Combine(Path.GetDirectoryName(childFile), Path.GetFileNameWithoutExtension(childFile) +
                                                                                                    GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                    RecordInfo tmpChildRecordInfo = null;
                                    if (File.Exists(strChildInfoFilepath))
                                    {
                                        tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(strChildInfoFilepath);
                                        if (tmpChildRecordInfo != null)
                                        {
                                            // Check, if fast record info temp file was created before record file was modified
                                            tmpChildRecordInfo.RecordFile = childFile;
                                            // Setting ParentRecordFileName links the child entry
                                            // to the parent record file it belongs to.
                                            tmpChildRecordInfo.ParentRecordFileName = fileRecord;
                                            tmpChildRecordInfo.IsInitialized = true;
                                            if (tmpChildRecordInfo.IsRecordFileChanged(basicPropertiesChildRecordFile) ||
                                                (!tmpChildRecordInfo.IsComplete()))
                                            {
                                                PlantaPressDataRecord tmpChildPlantaPressRecord =
                                                    await MatrixSensorDataRecordBase.
                                                    LoadRecordDataAsync<PlantaPressDataRecord>(childFile);

                                                if (tmpChildPlantaPressRecord != null)
                                                {
                                                    tmpChildRecordInfo.RecordFormatVersion = tmpChildPlantaPressRecord.Version;
                                                    tmpChildRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                                    tmpChildRecordInfo.Id = tmpChildPlantaPressRecord.RecordId;
                                                    tmpChildRecordInfo.RecordStart = tmpChildPlantaPressRecord.TimeStamp.ToString("O");
                                                    tmpChildRecordInfo.RecordEnd = (tmpChildPlantaPressRecord.TimeStamp + tmpChildPlantaPressRecord.RecordLength).ToString("O");
                                                    tmpChildRecordInfo.RecordDescription = tmpChildPlantaPressRecord.RecordDescription;
                                                    tmpChildRecordInfo.RemarksShortString = tmpChildPlantaPressRecord.RemarksShortString;
                                                    tmpChildRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;
                                                    tmpChildRecordInfo.RecordFileSize = (ulong)basicPropertiesChildRecordFile.Length;
                                                    tmpChildRecordInfo.RecordFileModified = basicPropertiesChildRecordFile.LastWriteTimeUtc;

                                                    if (!await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, strChildInfoFilepath))
                                                    {
                                                        tmpChildRecordInfo.IsInitialized = false;
                                                        await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not save temp record info childFile.");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A child whose cache cannot be read is skipped, and
                                            // the remaining children are still processed.
                                            await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not load temp record info childFile.");
                                        }
                                    }
                                    else
                                    {
                                        // A child without a cache gets a new info whose parent is
                                        // set before the record is loaded, so the link exists even
                                        // if the load fails; the entry is only listed when the
                                        // load succeeds.
                                        tmpChildRecordInfo = new RecordInfoPlantaPress(childFile, CurrentMasterData.MasterDataFullDisplayString, CurrentMasterData.RemarksShortString);
                                        tmpChildRecordInfo.ParentRecordFileName = fileRecord;
                                        PlantaPressDataRecord tmpChildPlantaPressRecord =
                                        await MatrixSensorDataRecordBase.
                                        LoadRecordDataAsync<PlantaPressDataRecord>(childFile);

                                        if (tmpChildPlantaPressRecord != null)
                                        {
                                            tmpChildRecordInfo.RecordFormatVersion = tmpChildPlantaPressRecord.Version;
                                            tmpChildRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                            tmpChildRecordInfo.Id = tmpChildPlantaPressRecord.RecordId;
                                            tmpChildRecordInfo.RecordStart = tmpChildPlantaPressRecord.TimeStamp.ToString("O");
                                            tmpChildRecordInfo.RecordEnd = (tmpChildPlantaPressRecord.TimeStamp + tmpChildPlantaPressRecord.RecordLength).ToString("O");
                                            tmpChildRecordInfo.RecordDescription = tmpChildPlantaPressRecord.RecordDescription;
                                            tmpChildRecordInfo.RemarksShortString = tmpChildPlantaPressRecord.RemarksShortString;
                                            tmpChildRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;
                                            tmpChildRecordInfo.RecordFileSize = (ulong)basicPropertiesChildRecordFile.Length;
                                            tmpChildRecordInfo.RecordFileModified = basicPropertiesChildRecordFile.LastWriteTimeUtc;

                                            tmpChildRecordInfo.IsInitialized = true;
                                            if (!await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, strChildInfoFilepath))
                                            {
                                                await Logger.LogErrorAsync($"InitRecordList(...) failed! Could not save temp record info childFile.");
                                            }
                                        }
                                    }

                                    if ((tmpChildRecordInfo != null) && tmpChildRecordInfo.IsInitialized)
                                    {
                                        m_recordList.Add(tmpChildRecordInfo);
                                    }
                                }
                            }

                            if (showProgress)
                            {
                                // The percentage uses integer division of the parent index by the
                                // full total, children included, and is only shown when it rises.
                                // For example, with 4 parents and 6 children the total is 10, so
                                // idxRecord 2 gives 20. The value never reaches 100 inside this
                                // loop, and an empty folder never enters the loop, so there is no
                                // division by zero.
                                int perc1 = 100 * idxRecord / completeRecordsCount;
                                if (perc1 > perc)
                                    await ShowReadRecordsPercent(perc1);
                                perc = perc1;
                            }
                        }
                    }
                }
                // The property is announced after every rebuild because RecordList hands out
                // copies and would not report the change on its own.
                NotifyPropertyChanged("RecordList");

                // The method returns true only when the list has entries, so an empty folder
                // returns false even though nothing failed.
                if (m_recordList.Count > 0)
                    return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"InitRecordList(...) failed!", ex);
            }
            finally
            {
                // The same showProgress and waitScreenCtrl values that chose which wait screen to
                // show now choose which one to hide.
                if (showProgress)
                {
                    if (waitScreenCtrl != null)
                    {
                        HideElementWaitScreen(waitScreenCtrl);
                    }
                    else
                    {
                        HideWaitScreen();
                    }
                }
                // Clearing the control sends later progress messages to the page wait screen
                // again.
                RecordListWaitScreenCtrl = null;
            }
            return false;
        }

        /// <summary>
        /// Current temporary fast data record, if one exists.
        /// It could be created by Record infos to get preliminary data to display for higher speed  
        /// for complex record database operations.
        /// </summary>
        public PlantaPressDataRecord CurrentFastDataRecord
        {
            get
            {
                return m_CurrentFastDataRecord;
            }
            set
            {
                // Each assignment raises a change notification, even when the same record is
                // assigned again.
                m_CurrentFastDataRecord = value;
                this.NotifyPropertyChanged("CurrentFastDataRecord");
            }
        }

        /// <summary>
        /// Current loaded data record to display
        /// It could update by Record infos with complete data from storage files or database in a fast download mode.
        /// </summary>
        public PlantaPressDataRecord CurrentDataRecord
        {
            get
            {
                return m_CurrentDataRecord;
            }
            set
            {
                m_CurrentDataRecord = value;
                // CurrentLoadedRecordDescription is also announced, because a new record changes
                // the description shown for it.
                this.NotifyPropertyChanged("CurrentDataRecord");

                NotifyPropertyChanged("CurrentLoadedRecordDescription");
            }
        }

        public async Task<bool> FreeCurrentRecordAndPlaySyncAndAnalyseData()
        {
            try
            {
                // Playback is stopped before the record is dropped, so the player no longer uses
                // frames that are about to be released.
                if (IsPlaying)
                {
                    await StopDataPlaying();
                }

                // Assigning through the property raises the record and description notifications.
                // The fields below release all frame, chart and analysis arrays that were derived
                // from the record.
                CurrentDataRecord = null;

                m_arrFramesTimeKeyLine = null;
                m_arrClientsFrameSensorValueLine = null;
                m_arrClientsFrameIMUValueLine = null;
                m_arrClientFrameGaitProfileRawValuesLine = null;
                m_arrClientFrameGaitProfileTaredValuesLine = null;
                m_Analyse_CurrentlySelectedFrameRaw = null;
                m_Analyse_CurrentlySelectedFrameTared = null;
                m_Analyse_MaxPressureFrameRaw = null;
                m_Analyse_MaxPressureFrameTared = null;
                m_Analyse_AvgPressureFrameRaw = null;
                m_Analyse_AvgPressureFrameTared = null;
                m_Analyse_DiffPressureFrameRaw = null;
                m_Analyse_DiffPressureFrameTared = null;
                m_FrameIndexWithMaxPressureSensorRaw = null;
                m_FrameIndexWithMaxPressureSensorTared = null;
                m_arrAnalyseSensorMassPointsRaw = null;
                m_arrAnalyseSensorMassPointsTared = null;
                m_arrAnalyseAllSensorsMassPointsRaw = null;
                m_arrAnalyseAllSensorsMassPointsTared = null;
                CurrentLoadedFilename = "";
                CurrentLoadedRecordDescription = "";
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"FreeCurrentRecordAndPlaySyncAndAnalyseData() failed unexpected!", ex);
                // False is returned only when an exception occurs while releasing the data;
                // otherwise the method returns true.
                return false;
            }
            finally
            {
                // GC.Collect runs on both the success path and the failure path, to reclaim the
                // released arrays.
                GC.Collect();
            }
            return true;
        }

        private async Task<bool> SaveCurrentRecordDataAsync(string recordFilePath = null, bool doOverwrite = true)
        {
            bool bRes = false;
            // When the database is used but the server is not found, nothing is saved and false is
            // returned.
            if (VisuPressApp.UseDataBaseServer)
            {
                if (VisuPressApp.IsDataBaseServerFound)
                {
                    string strCustomeraccount = CurrentMasterData.AccountNumber;
                    string strRecordid = CurrentDataRecord.RecordId;
                    // In database mode the target is not a path but the account number and the
                    // record id joined by "/"; for example, account A1 and record R7 give "A1/R7".
                    bRes = await SaveRecordFileAsync(CurrentDataRecord, strCustomeraccount + "/" + strRecordid, doOverwrite);
                }
            }
            else
            {
                if (CurrentMasterData == null)
                    return false;

                // Without an explicit path, the file this record was loaded from is overwritten by
                // default.
                string recordFileToSave = m_strCurrentLoadedRecordFile;
                if (recordFilePath != null)
                {
                    // Only the file name of the given path is kept and the folder is always the
                    // master data folder; for example, "D:\other\rec" is saved as
                    // DataFolderPath\rec.
                    recordFileToSave = Path.GetFileName(recordFilePath);
                    recordFileToSave = Path.Combine(CurrentMasterData.DataFolderPath, recordFileToSave);
                }
                bRes = await SaveRecordFileAsync(CurrentDataRecord, recordFileToSave, doOverwrite);
            }

            return bRes;
        }


    }
}
