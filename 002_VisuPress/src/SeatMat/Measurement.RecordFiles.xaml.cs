/*
 * Manages the stored records of the current customer on the seat mat measurement page. Records
 * come from a web API in database-server mode, or otherwise from record files in the customer's
 * data folder and in subfolders named after each parent record. For local files a small temp info
 * file next to each record caches its summary, and it is rebuilt from the full record only when
 * stale or incomplete. The results go into m_recordList; a wait screen, whose target is held in
 * RecordListWaitScreenCtrl during loading, shows progress. Other methods release the loaded record
 * with its playback and analysis arrays, and save the current record locally or to the server.
 */
using FtdiCommunication.MatrixSensor;
using Helpers;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.Win32;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using VisuPressPlugins;
using Point2 = System.Windows.Point;
using Path = System.IO.Path;
using VisuPress.Logging;
using VisuPress.CoreTypes;
using System.Windows.Media.Media3D;
using FtdiCommunication.MatrixSensor.IMU;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Answers whether the current customer has any records, asking the server or the file
        /// system afresh, so that callers entering the page get a current answer rather than a
        /// cached one.
        /// </summary>
        public async Task<bool> HasRecords()
        {
            // In server mode the master data's own HasRecords flag is checked first; only when it
            // is false does the slower web API count run.
            if (VisuPressApp.UseDataBaseServer)
            {
                // Without master data in server mode there is nothing to ask about, so the result
                // is false.
                if (CurrentMasterData != null)
                {
                    // Für jetzt, da wir wirklich überall beim Eintritt über diese Funktion eine aktuelle Anzeige brauhen.
                    if (CurrentMasterData.HasRecords || await GetRecordFileCount() > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
            else
            {
                // In local mode GetRecordFileCount itself returns 0 when no master data is set, so
                // no separate null check is needed here.
                if (await GetRecordFileCount() > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Counts the current customer's records, either as the length of the server's short info
        /// list or as the number of record files in the data folder; with no master data the count
        /// is 0.
        /// </summary>
        private async Task<int> GetRecordFileCount()
        {
            int recordCount = 0;
            if (CurrentMasterData != null)
            {
                if (VisuPressApp.UseDataBaseServer)
                {
                    // A null reply from the web API leaves the count at 0, so an unreachable
                    // server reads as "no records".
                    List<RecordShortInfo> remoteRecordInfo = await GetCustomerRecordShortInfoListFromWebAPIAsync(CurrentMasterData.AccountNumber);
                    if (remoteRecordInfo != null)
                    {
                        recordCount = remoteRecordInfo.Count;
                    }
                }
                else
                {
                    // Only the top folder is searched, so child records in the per-record
                    // subfolders are not counted; one parent file is enough to report records.
                    List<string> lstRecords = Helpers.FileAndFolderHelper.GetFilesWith(CurrentMasterData.DataFolderPath
                        , "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                    recordCount = lstRecords.Count;
                }
            }
            return recordCount;
        }

        /// <summary>
        /// Enables the history view button exactly when HasRecords is true and returns the new
        /// button state, so callers can both refresh the UI and branch on the result.
        /// </summary>
        private async Task<bool> RefreshHasRecordState()
        {
            if (await HasRecords())
            {
                HistoryViewButton_IsEnabled = true;
            }
            else
            {
                HistoryViewButton_IsEnabled = false;
            }
            return HistoryViewButton_IsEnabled;
        }

        /// <summary>
        /// Progress callback for reading records, also passed to the web API loader. It writes the
        /// percentage into the read-list message, showing it on the element wait screen set by
        /// InitRecordList if there is one, else on the page-wide wait screen.
        /// </summary>
        private async Task ShowReadRecordsPercent(int percentLoaded)
        {
            if (RecordListWaitScreenCtrl != null)
            {
                await ChangeElementWaitScreenMessage(RecordListWaitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), percentLoaded),0,null);
            }
            else
            { 
                await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), percentLoaded),0, null);  
            }
        }

        /// <summary>
        /// Same routing as ShowReadRecordsPercent, but with the delete-list message, so delete
        /// progress shows on whichever wait screen RecordListWaitScreenCtrl selects.
        /// </summary>
        private async Task ShowDeleteRecordsPercent(int percentDeleted)
        {
            if (RecordListWaitScreenCtrl != null)
            {
                await ChangeElementWaitScreenMessage(RecordListWaitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), percentDeleted), 0, null);
            }
            else
            {
                await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), percentDeleted), 0, null);
            }
        }

        /// <summary>
        /// Rebuilds m_recordList for the current customer and raises RecordList changed. Returns
        /// true only when the rebuilt list has at least one entry; it returns false for missing
        /// master data, a missing data folder, an empty result or any exception. When showProgress
        /// is set, a wait screen (the given element or the page one) is shown and hidden again in
        /// the finally block.
        /// </summary>
        private async Task<bool> InitRecordList(bool showProgress = false, WaitScreenCtrl waitScreenCtrl = null)
        {
            try
            {
                // Set first so that ShowReadRecordsPercent, called as a callback during loading,
                // reports on the same wait screen that was opened here.
                RecordListWaitScreenCtrl = waitScreenCtrl;

                if (CurrentMasterData == null)
                {
                    return false;
                }

                if (VisuPressApp.UseDataBaseServer)
                {
                    // If the server is not found nothing is reloaded, so the existing list stays
                    // as it was and its count decides the return value.
                    if (VisuPressApp.IsDataBaseServerFound)
                    {
                        // The list is cleared before the remote call and then replaced by its
                        // result, so on failure it may end up empty rather than keeping
                        // the old entries.
                        m_recordList.Clear();
                        if (showProgress)
                        {
                            if (waitScreenCtrl != null)
                            {
                                await ShowElementWaitScreen(waitScreenCtrl,string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"),0),0,null);
                            }
                            else
                            {
                                await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"),0),0,null);
                            }
                        }
                        // The list from the web API replaces the list object as a whole; the
                        // progress callback updates the wait screen while it loads.
                        m_recordList = await GetCustomerRecordInfoListFromWebAPIAsync(CurrentMasterData, new PercentProgressCallback(ShowReadRecordsPercent));
                    }
                }
                else
                {
                    string userFolder = CurrentMasterData.DataFolderPath;

                    // A null data folder ends the method with false; the finally block still runs,
                    // as it does for every return.
                    if (userFolder == null)
                    {
                        return false;
                    }

                    List<string> lstUserRecordFiles = Helpers.FileAndFolderHelper.GetFilesWith(userFolder, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                    int percNew = 0;
                    int percReal = 0;
                    int parentRecordsCount = 0;
                    int completeRecordsCount = 0;

                    // The total starts with the number of parent files, and the loop below adds
                    // each parent's child files, so progress is measured against parents plus
                    // children.
                    parentRecordsCount = lstUserRecordFiles.Count;
                    completeRecordsCount = parentRecordsCount;

                    m_recordList.Clear();
                    if (showProgress)
                    {
                        if (waitScreenCtrl != null)
                        {
                            await ShowElementWaitScreen(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0),0,null);
                        }
                        else
                        {
                            await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageReadRecordList"), 0),0,null);
                        }
                    }

                    // First get the complete amount of records to read.
                    for (int idxRecord = 0; idxRecord < parentRecordsCount; idxRecord++)
                    {
                        // A parent's children sit in a subfolder named after the parent file
                        // without extension, e.g. "walk1" plus the record extension has its
                        // children in the folder "walk1".
                        string fileRecord = lstUserRecordFiles[idxRecord];
                        string subChildFolder = Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord));
                        List<string> lstChildRecordFiles = Helpers.FileAndFolderHelper.GetFilesWith(subChildFolder, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);

                        completeRecordsCount += lstChildRecordFiles.Count;
                    }

                    int idxRecord_cn = 0;
                    while (idxRecord_cn < parentRecordsCount)
                    {
                        string fileRecord = lstUserRecordFiles[idxRecord_cn];
                        // Only names that end exactly in the record extension are processed; a
                        // parent that fails this check is skipped together with its children and
                        // gives no progress update.
                        if (fileRecord.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
                        {
                            FileInfo basicPropertiesRecordFile = new FileInfo(fileRecord);
                            DateTime dtLastWriteDateTime = File.GetLastWriteTime(fileRecord);
                            // The cached info file lies next to the record, with the same base
                            // name and the temp info extension.
                            string strInfoFilepath = Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());

                            RecordInfo tmpRecordInfo = null;

                            if (File.Exists(strInfoFilepath))
                            {
                                // A cached info is taken as valid at once, and its file path is
                                // set from the current location rather than the stored one.
                                tmpRecordInfo = await MeasuringComponents.RecordInfo.LoadRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(strInfoFilepath);
                                if(tmpRecordInfo != null)
                                {
                                    tmpRecordInfo.RecordFile = fileRecord;
                                    tmpRecordInfo.IsInitialized = true;

                                    // The full record is loaded only when the file on disk differs
                                    // from what the cache recorded or the cached info lacks
                                    // fields, which keeps list loading cheap for unchanged
                                    // records.
                                    if( tmpRecordInfo.IsRecordFileChanged(basicPropertiesRecordFile) || !tmpRecordInfo.IsComplete() )
                                    {
                                        // If this load returns null, the cached info stays
                                        // initialized and is listed with its old values.
                                        SeatMatDataRecord spipData = await SeatMatDataRecord.LoadRecordDataAsync<SeatMatDataRecord>(fileRecord);

                                        if (spipData != null)
                                        {
                                            tmpRecordInfo.RecordFormatVersion = spipData.Version;
                                            tmpRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                            tmpRecordInfo.Id = spipData.RecordId;
                                            // Start and end use the round-trip "O" format; the end
                                            // is the start time plus the record length.
                                            tmpRecordInfo.RecordStart = spipData.TimeStamp.ToString("O");
                                            tmpRecordInfo.RecordEnd = (spipData.TimeStamp + spipData.RecordLength).ToString("O");
                                            tmpRecordInfo.RecordDescription = spipData.RecordDescription;

                                            tmpRecordInfo.RemarksShortString = spipData.RemarksShortString;
                                            tmpRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;

                                            // Size and UTC write time are stored so that
                                            // IsRecordFileChanged can detect a later change to the
                                            // record file on the next load.
                                            tmpRecordInfo.RecordFileSize = (ulong)basicPropertiesRecordFile.Length;
                                            tmpRecordInfo.RecordFileModified = basicPropertiesRecordFile.LastWriteTimeUtc;
                                            // When the refreshed info cannot be saved it is marked
                                            // uninitialized, so this record is left out of the
                                            // list.
                                            if (!await MeasuringComponents.RecordInfo.SaveRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(tmpRecordInfo, strInfoFilepath))
                                            {
                                                tmpRecordInfo.IsInitialized = false;
                                                await Logger.LogErrorAsync("InitRecordList(...) failed! Could not save temp record info file.");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A null cached info is logged and tmpRecordInfo stays null,
                                    // so this parent is not listed, though its children are still
                                    // read.
                                    await Logger.LogErrorAsync("InitRecordList(...) failed! Could not load temp record info file.");
                                }
                            }
                            else
                            {
                                // First Create Temp Info.
                                tmpRecordInfo = new RecordInfoSeatMat(fileRecord, CurrentMasterData.MasterDataFullDisplayString, CurrentMasterData.RemarksShortString);
                                // Without a cache file the full record has to be read to fill the
                                // new info; IsInitialized is set true here only after that load
                                // succeeds.
                                SeatMatDataRecord spipData = await SeatMatDataRecord.LoadRecordDataAsync<SeatMatDataRecord>(fileRecord);

                                if (spipData != null)
                                {
                                    tmpRecordInfo.RecordFormatVersion = spipData.Version;
                                    tmpRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                    tmpRecordInfo.Id = spipData.RecordId;
                                    tmpRecordInfo.RecordStart = spipData.TimeStamp.ToString("O");
                                    tmpRecordInfo.RecordEnd = (spipData.TimeStamp + spipData.RecordLength).ToString("O");
                                    tmpRecordInfo.RecordDescription = spipData.RecordDescription;

                                    tmpRecordInfo.RemarksShortString = spipData.RemarksShortString;
                                    tmpRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;

                                    tmpRecordInfo.RecordFileSize = (ulong)basicPropertiesRecordFile.Length;
                                    tmpRecordInfo.RecordFileModified = basicPropertiesRecordFile.LastWriteTimeUtc;
                                    tmpRecordInfo.IsInitialized = true;

                                    // Unlike the refresh path, a failed save here is only logged
                                    // and the new info is still listed; the cache file is then
                                    // missing and will be rebuilt next time.
                                    if (!await MeasuringComponents.RecordInfo.SaveRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(tmpRecordInfo, strInfoFilepath))
                                    {
                                        await Logger.LogErrorAsync("InitRecordList(...) failed! Could not save temp record info file.");
                                    }
                                }
                            }

                            // Only initialized infos are listed, and each parent is added before
                            // its children, so the list groups every child directly after its
                            // parent.
                            if (tmpRecordInfo != null && tmpRecordInfo.IsInitialized)
                            {
                                m_recordList.Add(tmpRecordInfo);
                            }

                            string subChildFolder = Path.Combine(userFolder, Path.GetFileNameWithoutExtension(fileRecord));
                            List<string> lstChildRecordFiles = Helpers.FileAndFolderHelper.GetFilesWith(subChildFolder, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);

                            int idxChild = 0;
                            while (idxChild < lstChildRecordFiles.Count)
                            {
                                string childFile = lstChildRecordFiles[idxChild];
                                if (childFile.EndsWith(GeneralSettings.GetVisuPressRecordDataFileExtension()))
                                {
                                    FileInfo basicPropertiesChildRecordFile = new FileInfo(childFile);
                                    DateTime dtChildLastWriteDateTime = File.GetLastWriteTime(childFile);
                                    // A child's info file is placed in the child's own folder, not
                                    // in the customer folder.
                                    string strChildInfoFilepath = Path.Combine(Path.GetDirectoryName(childFile), Path.GetFileNameWithoutExtension(childFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());

                                    RecordInfo tmpChildRecordInfo = null;

                                    if (File.Exists(strChildInfoFilepath))
                                    {
                                        tmpChildRecordInfo = await MeasuringComponents.RecordInfo.LoadRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(strChildInfoFilepath);
                                        if(tmpChildRecordInfo != null)
                                        {
                                            tmpChildRecordInfo.RecordFile = childFile;
                                            // The link to the parent file path is reset on every
                                            // load, so it follows the parent's current location.
                                            tmpChildRecordInfo.ParentRecordFileName = fileRecord;
                                            tmpChildRecordInfo.IsInitialized = true;

                                            if (tmpChildRecordInfo.IsRecordFileChanged(basicPropertiesChildRecordFile) || !tmpChildRecordInfo.IsComplete())
                                            {
                                                SeatMatDataRecord spipData = await SeatMatDataRecord.LoadRecordDataAsync<SeatMatDataRecord>(childFile);

                                                if (spipData != null)
                                                {
                                                    tmpChildRecordInfo.RecordFormatVersion = spipData.Version;
                                                    tmpChildRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                                    tmpChildRecordInfo.Id = spipData.RecordId;
                                                    tmpChildRecordInfo.RecordStart = spipData.TimeStamp.ToString("O");
                                                    tmpChildRecordInfo.RecordEnd = (spipData.TimeStamp + spipData.RecordLength).ToString("O");
                                                    tmpChildRecordInfo.RecordDescription = spipData.RecordDescription;

                                                    tmpChildRecordInfo.RemarksShortString = spipData.RemarksShortString;
                                                    tmpChildRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;

                                                    tmpChildRecordInfo.RecordFileSize = (ulong)basicPropertiesChildRecordFile.Length;
                                                    tmpChildRecordInfo.RecordFileModified = basicPropertiesChildRecordFile.LastWriteTimeUtc;
                                                    if (!await MeasuringComponents.RecordInfo.SaveRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(tmpChildRecordInfo, strChildInfoFilepath))
                                                    {
                                                        tmpChildRecordInfo.IsInitialized = false;
                                                        await Logger.LogErrorAsync("InitRecordList(...) failed! Could not save temp record info childFile.");
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            await Logger.LogErrorAsync("InitRecordList(...) failed! Could not load temp record info childFile.");
                                        }
                                    }
                                    else
                                    {
                                        // First Create Temp Info.
                                        tmpChildRecordInfo = new RecordInfoSeatMat(childFile, CurrentMasterData.MasterDataFullDisplayString, CurrentMasterData.RemarksShortString);
                                        // New child infos get the parent link before the record is
                                        // read, so it is set even if saving the cache fails.
                                        tmpChildRecordInfo.ParentRecordFileName = fileRecord;
                                        SeatMatDataRecord spipData = await SeatMatDataRecord.LoadRecordDataAsync<SeatMatDataRecord>(childFile);

                                        if (spipData != null)
                                        {
                                            tmpChildRecordInfo.RecordFormatVersion = spipData.Version;
                                            tmpChildRecordInfo.AccountNumber = CurrentMasterData.AccountNumber;
                                            tmpChildRecordInfo.Id = spipData.RecordId;
                                            tmpChildRecordInfo.RecordStart = spipData.TimeStamp.ToString("O");
                                            tmpChildRecordInfo.RecordEnd = (spipData.TimeStamp + spipData.RecordLength).ToString("O");
                                            tmpChildRecordInfo.RecordDescription = spipData.RecordDescription;

                                            tmpChildRecordInfo.RemarksShortString = spipData.RemarksShortString;
                                            tmpChildRecordInfo.MasterDataDisplayString = CurrentMasterData.MasterDataFullDisplayString;

                                            tmpChildRecordInfo.RecordFileSize = (ulong)basicPropertiesChildRecordFile.Length;
                                            tmpChildRecordInfo.RecordFileModified = basicPropertiesChildRecordFile.LastWriteTimeUtc;
                                            tmpChildRecordInfo.IsInitialized = true;

                                            if (!await MeasuringComponents.RecordInfo.SaveRecordDataTmpInfoAsync<MeasuringComponents.RecordInfo>(tmpChildRecordInfo, strChildInfoFilepath))
                                            {
                                                await Logger.LogErrorAsync("InitRecordList(...) failed! Could not save temp record info childFile.");
                                            }
                                        }
                                    }

                                    // The same rule as for parents: children whose load or refresh
                                    // failed are left out.
                                    if (tmpChildRecordInfo != null && tmpChildRecordInfo.IsInitialized)
                                    {
                                        m_recordList.Add(tmpChildRecordInfo);
                                    }
                                }
                                idxChild++;
                            }

                            if (showProgress)
                            {
                                // Progress is the parent index over parents plus children,
                                // truncated to an integer; e.g. 4 parents with 6 children give a
                                // total of 10, and at parent index 2 the value is 100*2/10 = 20.
                                percNew = (int)(100 * idxRecord_cn / ((double)completeRecordsCount));
                                // The message is updated only when the percentage has risen, which
                                // avoids redrawing the wait screen for every file.
                                if (percNew > percReal)
                                {
                                    await ShowReadRecordsPercent(percNew);
                                }
                                percReal = percNew;
                            }
                        }
                        idxRecord_cn++;
                    }
                }

                // Raised on every path that reaches here, including server mode without a server,
                // so bindings always re-read the list.
                NotifyPropertyChanged("RecordList");

                if (m_recordList.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the method then returns false, and any
                // entries already added stay in m_recordList.
                await Logger.LogExceptionAsync("InitRecordList(...) failed!", ex);
            }
            finally 
            {
                // Hides the same kind of wait screen that showProgress selected, and clears
                // RecordListWaitScreenCtrl afterwards so later progress messages go to the page
                // wait screen again.
                if (showProgress)
                {
                    if (waitScreenCtrl != null)
                    {
                        HideElementWaitScreen(waitScreenCtrl, false);
                    }
                    else
                    {
                        HideWaitScreen();
                    }
                }
                RecordListWaitScreenCtrl = null;
            }

            return false;
        }

        /// <summary>
        /// Setting this raises a change notification so views bound to the fast record refresh.
        /// </summary>
        public SeatMatDataRecord CurrentFastDataRecord
        {
            get => m_CurrentFastDataRecord;
            set
            {
                m_CurrentFastDataRecord = value;
                NotifyPropertyChanged("CurrentFastDataRecord");
            }
        }

        /// <summary>
        /// Besides CurrentDataRecord, the setter also raises CurrentLoadedRecordDescription, so
        /// bindings on the description refresh whenever the record is swapped or cleared.
        /// </summary>
        public SeatMatDataRecord CurrentDataRecord
        {
            get => m_CurrentDataRecord;
            set
            {
                m_CurrentDataRecord = value;
                NotifyPropertyChanged("CurrentDataRecord");
                NotifyPropertyChanged("CurrentLoadedRecordDescription");
            }
        }

        /// <summary>
        /// Releases the loaded record and every array derived from it for playback and analysis,
        /// then forces a garbage collection. Returns false only when an exception was caught and
        /// logged.
        /// </summary>
        public async Task<bool> FreeCurrentRecordAndPlaySyncAndAnalyseData()
        {
            try
            {
                // Playback is stopped before the data is released so that it does not keep running
                // on arrays that are set to null below.
                if (IsPlaying)
                {
                    await StopDataPlaying();
                }

                // Goes through the property so that the record and description change
                // notifications fire.
                CurrentDataRecord = null;

                // Per-frame time keys and the sensor and IMU value lines used for playback sync.
                m_arrFramesTimeKeyLine = null;
                m_arrClientsFrameSensorValueLine = null;
                m_arrClientsFrameIMUValueLine = null;

                // Gait profile lines, kept in raw and tared form.
                m_arrClientFrameGaitProfileRawValuesLine = null;
                m_arrClientFrameGaitProfileTaredValuesLine = null;

                // Analysis results, each held in raw and tared form: selected, maximum, average
                // and difference frames, plus the index of the frame with maximum pressure.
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

                // Mass point arrays for analysis, raw and tared.
                m_arrAnalyseSensorMassPointsRaw = null;
                m_arrAnalyseSensorMassPointsTared = null;

                // Both are reset to empty strings rather than null.
                CurrentLoadedFilename = "";
                CurrentLoadedRecordDescription = "";
            }
            catch( Exception ex)
            {
                await Logger.LogExceptionAsync("FreeCurrentRecordAndPlaySyncAndAnalyseData() failed unexpected!", ex);
                return false;
            }
            finally
            {
                // Runs on success and failure alike so that the large frame arrays just dropped
                // are reclaimed at once.
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Saves CurrentDataRecord and returns whether SaveRecordFileAsync succeeded. In server
        /// mode the target is "AccountNumber/RecordId" and recordFilePath is ignored; the result is
        /// false when no server was found.
        /// </summary>
        private async Task<bool> SaveCurrentRecordDataAsync(string recordFilePath = null, bool doOverwrite = true)
        {
            bool bRet = false;

            if (VisuPressApp.UseDataBaseServer)
            {
                if (VisuPressApp.IsDataBaseServerFound)
                {
                    string strCustIDAsFolder = CurrentMasterData.AccountNumber;
                    string recordFolder = CurrentDataRecord.RecordId;

                    // The account number serves as the folder and the record id as the name under
                    // it, e.g. "12345/abc" for account 12345 and record id abc.
                    bRet = await SaveRecordFileAsync(CurrentDataRecord, strCustIDAsFolder + "/" + recordFolder, doOverwrite);
                }
            }
            else
            {
                // In local mode no master data means no data folder, so nothing is saved.
                if (CurrentMasterData == null)
                {
                    return false;
                }

                // By default the file the record was loaded from is overwritten, subject to
                // doOverwrite.
                string file = m_strCurrentLoadedRecordFile;

                if (recordFilePath != null)
                {
                    // Only the file name of recordFilePath is used; the file always goes into the
                    // customer's data folder, whatever directory the given path names.
                    file = Path.GetFileName(recordFilePath);
                    file = Path.Combine(CurrentMasterData.DataFolderPath, file);
                }

                bRet = await SaveRecordFileAsync(CurrentDataRecord, file, doOverwrite);
            }


            return bRet;
        }
    }
}
