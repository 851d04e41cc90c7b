/*
 * Collects the record files stored on the connected seat-mat clients, downloads a user's selection
 * of them, and acts on the button chosen in the download selection screen. GetDeviceFileList pairs
 * each .bin with its .info (and optional .tara) file by name. It merges copies of one recording
 * from several clients by their UTC timestamp and marks whether each record already exists
 * locally. StartFileDowload runs the selected downloads strictly one after another: each file gets
 * a background task, and the loop blocks on SignalEvent_DownloadAndSaveRecordFinished until that
 * file is done. The per-file result lists DownloadingRecordsSuccessStates and
 * DownloadingRecordsHandleStates stay aligned by index with m_lstDownloadFiles, and the final
 * report depends on that alignment. SelectionFinishedForDownload routes the selection result
 * either to that download or to RemoveAllFiles.
 */
using FtdiCommunication;
using Helpers;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Device file list, file download and the download selection of the seat mat page.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region File access

        /// <summary>
        /// Reads the record files (.bin with .info) found in filePath on every connected client. A record
        /// stored on both clients is listed once. Files without a partner are removed from the device when
        /// every file name could be read.
        /// </summary>
        protected async Task<List<DeviceFileInfo>> GetDeviceFileList(string filePath, WaitScreenCtrl waitScreenCtrl = null)
        {
            // Starts as null so the finally block can run even if setup throws; the return below
            // reads it after the finally.
            Dictionary<DateTime, DeviceFileInfo> tmpDictRecFiles = null;
            try
            {
                // Without a given element wait screen the page-wide one is used. The same choice
                // is repeated for progress messages and for hiding, so the method always talks to
                // one wait screen.
                if (waitScreenCtrl == null)
                {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                }
                else
                {
                    await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                }
                Cursor = Cursors.Wait;

                // Keyed by the recording's UTC timestamp, so the same recording found on two
                // clients produces a single entry instead of two.
                tmpDictRecFiles = new Dictionary<DateTime, DeviceFileInfo>();

                int nPrefixLength = Properties.Settings.Default.CustomRecordFileNamePrefixLength;
                int nSuffixLength = Properties.Settings.Default.CustomRecordFileNameSuffixLength;
                string strFileDelimeter = Properties.Settings.Default.CustomPrefixAndSuffixDelimeter;
                int nFileDelimeterLength = strFileDelimeter.Length;
                string strRecordFileExt = ".bin"; // Binary
                string strInfoFileExt = ".info"; // Informationsdatei
                string strTaraInfoFileExt = ".tara"; // TaraInformationsdatei

                // Only clients that report a compatible connection are queried; the others
                // contribute nothing to the list and have nothing deleted.
                for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                    {
                        // The file calls address a client by its bus address, while GetRecordInfo
                        // and the file info objects below use the client index.
                        ushort clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
                        int nNumberOfFiles = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);
                        if (nNumberOfFiles > 0)
                        {
                            // All names are fetched first so the pairing below can search the
                            // complete listing of this client rather than a growing one.
                            string[] arrAllFilenames = new string[nNumberOfFiles];

                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                arrAllFilenames[fileIdx] = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                            }

                            // Second pass: every index whose name came back null is requested once
                            // more. A name that is still null keeps the array incomplete, which
                            // blocks the cleanup below.
                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                if (arrAllFilenames[fileIdx] == null)
                                {
                                    string sfileName = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                                    if (sfileName != null)
                                    {
                                        arrAllFilenames[fileIdx] = sfileName;
                                    }
                                }
                            }


                            // determine if file list can be cleanup
                            bool bCleanUpPossible = !arrAllFilenames.IfAny(null);

                            // The three lists are copies of the name array split by lower-cased
                            // extension. Entries in them are later set to null to mark files that
                            // must stay on the device.
                            List<string> lstRecFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strRecordFileExt))).ToList();
                            List<string> lstInfoFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strInfoFileExt))).ToList();
                            List<string> lstTaraFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strTaraInfoFileExt))).ToList();

                            // Holds the last progress percentage shown, so the message is only
                            // rewritten when the value rises.
                            int perc = 0;
                            for (int fileIdx = 0; fileIdx < lstRecFiles.Count; fileIdx++)
                            {
                                string sFileName = lstRecFiles[fileIdx];
                                if ((sFileName != null) && (sFileName != "") && (Path.GetExtension(sFileName).ToLower() == ".bin"))
                                {
                                    // Derives the partner names by swapping the extension:
                                    // "rec_01.bin" gives "rec_01.info" and "rec_01.tara". IndexOf
                                    // then searches for that exact name in the client's lists.
                                    string sInfoFileName = sFileName.Replace(Path.GetExtension(sFileName), strInfoFileExt);
                                    string sTaraFileName = sFileName.Replace(Path.GetExtension(sFileName), strTaraInfoFileExt);
                                    var infoIdx = lstInfoFiles.IndexOf(sInfoFileName);
                                    var taraIdx = lstTaraFiles.IndexOf(sTaraFileName);

                                    // A .bin without a matching .info is not listed and stays
                                    // non-null, so it is deleted in the cleanup pass when cleanup
                                    // is possible.
                                    if (infoIdx != -1)
                                    {
                                        // es gibt ein Record und ein Info file
                                        try
                                        {
                                            // The prefix of the bare file name selects the parser.
                                            // A name with neither prefix is not listed, but its
                                            // files are still nulled below and therefore kept on
                                            // the device.
                                            if (Path.GetFileName(sFileName).StartsWith(ThisPage.InternalRecordFileNamePrefix))
                                            {
                                                bool recordExist = false;
                                                SeatMatDeviceFile currFileInfoEntry = new SeatMatDeviceFile(sFileName, null, clientIdx);
                                                currFileInfoEntry.IsFromSupportedSensor = true;
                                                // An entry that could not be initialized from its
                                                // name hits continue, which skips the nulling below;
                                                // its .bin and .info then count as orphans and are
                                                // deleted during cleanup.
                                                if (currFileInfoEntry.IsInitialized == true)
                                                {
                                                    // Example: client 0 lists a recording at 10:15:00
                                                    // UTC and client 1 lists one with the same
                                                    // timestamp; the second one only flags client 1 on
                                                    // the first entry and is not queried again.
                                                    if (tmpDictRecFiles.ContainsKey(currFileInfoEntry.TimestampUTC))
                                                    {
                                                        // this is a second recording from second client, add it to the first one!
                                                        tmpDictRecFiles[currFileInfoEntry.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                    }
                                                    else
                                                    {
                                                        // Reads the record's stored metadata from the
                                                        // device. Both the RecordGuid and PatientId keys
                                                        // must be present, otherwise the record is treated
                                                        // as not existing locally.
                                                        var recInfo = await ConnectionManager.Record.GetRecordInfo(clientIdx, sFileName);
                                                        string strRecordGuid = null;
                                                        string strPatientId = null;
                                                        if (recInfo != null && recInfo.TryGetValue("RecordGuid", out strRecordGuid) && recInfo.TryGetValue("PatientId", out strPatientId))
                                                        {
                                                            var masterdataGuid = Guid.Empty;
                                                            var recGuid = Guid.Empty;
                                                            // The master-data id comes from the parsed file name
                                                            // and the record GUID from the device metadata; if
                                                            // either is not a valid GUID, recordExist stays
                                                            // false.
                                                            if (Guid.TryParse(currFileInfoEntry.MasterDataId, out masterdataGuid) && Guid.TryParse(strRecordGuid, out recGuid))
                                                            {
                                                                // With a database server, the lookup uses a record
                                                                // id built from timestamp and record GUID; otherwise
                                                                // it uses the local file name.
                                                                if (VisuPressApp.UseDataBaseServer)
                                                                {
                                                                    string strPayLoad = RecordInfo.CreateRecordId(currFileInfoEntry.TimestampUTC, recGuid);
                                                                    recordExist = await RecordAlreadyExist(masterdataGuid, strPayLoad, null);
                                                                }
                                                                else
                                                                {
                                                                    var fileName = currFileInfoEntry.FileNameLocal;
                                                                    recordExist = await RecordAlreadyExist(masterdataGuid, null, fileName);
                                                                }
                                                            }
                                                        }

                                                        // The flag is set before the entry is stored, so the
                                                        // selection screen and the overwrite query in
                                                        // StartFileDowload can read it.
                                                        currFileInfoEntry.RecordExistLocally = recordExist;
                                                        tmpDictRecFiles.Add(currFileInfoEntry.TimestampUTC, currFileInfoEntry);
                                                    }
                                                }
                                                else
                                                {
                                                    continue;
                                                }

                                            }
                                            else if (Path.GetFileName(sFileName).StartsWith(Properties.Settings.Default.PlantaPress_InternalRecordFileNamePrefix))
                                            {
                                                // PlantaPress records need no device metadata: only
                                                // the master-data id parsed from the file name
                                                // decides the existence lookup.
                                                PlantaPressDeviceFile currFileInfoEntry = new PlantaPressDeviceFile(sFileName, null, clientIdx);
                                                var masterdataGuid = Guid.Empty;
                                                bool isExisting = false;
                                                if (Guid.TryParse(currFileInfoEntry.MasterDataId, out masterdataGuid))
                                                {
                                                    if (VisuPressApp.UseDataBaseServer)
                                                    {
                                                        var fileName = currFileInfoEntry.FileNameLocal;
                                                        // In the database-server case the local file name is
                                                        // passed as the second argument, the one that holds
                                                        // the record id in the seat-mat branch above.
                                                        isExisting = await RecordAlreadyExist(masterdataGuid, fileName, null);
                                                    }
                                                    else
                                                    {
                                                        var fileName = currFileInfoEntry.FileNameLocal;
                                                        isExisting = await RecordAlreadyExist(masterdataGuid, null, fileName);
                                                    }
                                                }

                                                // Unlike the seat-mat branch, the existence flag is
                                                // looked up and set before the IsInitialized check,
                                                // so even an entry that is then discarded has
                                                // already made the lookup.
                                                currFileInfoEntry.RecordExistLocally = isExisting;

                                                if (currFileInfoEntry.IsInitialized == true)
                                                {
                                                    if (tmpDictRecFiles.ContainsKey(currFileInfoEntry.TimestampUTC))
                                                    {
                                                        // this is a second recording from second client, add it to the first one!
                                                        tmpDictRecFiles[currFileInfoEntry.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                    }
                                                    else
                                                    {
                                                        tmpDictRecFiles.Add(currFileInfoEntry.TimestampUTC, currFileInfoEntry);
                                                    }
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }

                                            // Nulling the matched .bin, .info and any .tara keeps
                                            // these files out of the deletion pass below.
                                            lstRecFiles[fileIdx] = null; // -> delete entries
                                            lstInfoFiles[infoIdx] = null; // -> delete entries
                                            if (taraIdx != -1)
                                            {
                                                lstTaraFiles[taraIdx] = null; // -> delete entries
                                            }
                                            // Progress is computed from the record-file index.
                                            // Example: 40 record files at fileIdx 10 give
                                            // 100*10/40 = 25. Index 0 yields 0, which is not above
                                            // the start value, so the first message appears from
                                            // the second file on.
                                            int percNew = (100 * fileIdx / lstRecFiles.Count);
                                            if (percNew > perc)
                                            {
                                                if (waitScreenCtrl == null)
                                                {
                                                    await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew), 0, null);
                                                }
                                                else
                                                {
                                                    await ChangeElementWaitScreenMessage(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew), 0, null);
                                                }
                                            }
                                            perc = percNew;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed entry is logged and skipped without
                                            // stopping the listing. Its files are nulled too, so a
                                            // broken entry is never deleted from the device.
                                            await Logger.LogExceptionAsync($"GetDeviceFileList() Create FileInfo failed unexpected!", ex);
                                            lstRecFiles[fileIdx] = null; // -> keep files on device
                                            lstInfoFiles[infoIdx] = null; // -> keep files on device
                                            if (taraIdx != -1)
                                            {
                                                lstTaraFiles[taraIdx] = null; // -> keep files on device
                                            }
                                        }
                                    }

                                }
                            }

                            // Deletes every file left non-null in the three lists: unpaired .bin,
                            // .info or .tara files and uninitialized entries. This happens only
                            // when all names of this client could be read, because a missing name
                            // could be the partner of a file that would otherwise be deleted.
                            if (bCleanUpPossible == true)
                            {
                                foreach (var fileRec in lstRecFiles)
                                {
                                    if (fileRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileRec);
                                    }
                                }
                                foreach (var fileInfoRec in lstInfoFiles)
                                {
                                    if (fileInfoRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileInfoRec);
                                    }
                                }
                                foreach (var fileTaraInfoRec in lstTaraFiles)
                                {
                                    if (fileTaraInfoRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileTaraInfoRec);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the entries gathered up to the failure are
                // still returned.
                await Logger.LogExceptionAsync($"GetDeviceFileList() failed unexpected!", ex);
            }
            finally
            {
                // The finally block restores the cursor and hides whichever wait screen was
                // opened, on success and on failure alike.
                await Task.Delay(10);
                Cursor = Cursors.Arrow;
                if (waitScreenCtrl == null)
                {
                    HideWaitScreen(false);
                }
                else
                {
                    HideElementWaitScreen(waitScreenCtrl, false);
                }
            }
            // The order of the returned list is the dictionary's enumeration order, not the order
            // on the device.
            return tmpDictRecFiles.Values.ToList();
        }

        #endregion File access

        #region File Download

        /// <summary>
        /// Downloads the given files one after another and reports failed, skipped or aborted downloads.
        /// </summary>
        protected async Task<bool> StartFileDowload(List<DeviceFileInfo> lstDeviceFileInfos)
        {
            // Cleared by any failed or unstartable download. It is also written from the
            // background download task, which is why it is shared through the lambda's closure.
            bool bResAll = true;
            try
            {
                //Show wait screen and abort download when wait screen abort button is clikced
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDownload, 0, FileDownloadAbortedByUser);


                // The shared per-batch lists are reset before the guard below, so they start empty
                // even when the method returns false.
                DownloadFileList.Clear();

                #region MainForm specific Code - Start file download - parallel file download
                // Each handled file adds one state to this list, whether finished, failed or
                // canceled. The reports below read it by the same index as m_lstDownloadFiles.
                DownloadingRecordsSuccessStates.Clear();

                DownloadingRecordsHandleStates.Clear();
                #endregion MainForm specific Code - Start file download - parallel file download

                m_CurrentDownloadFileIndex = 0;

                //Reset states for answering messagebox when overwriting record file
                Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = false;
                Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)MessageBoxResult.None;

                
                // Without a connection manager, a connected device set or a file list, false is
                // returned; the finally block still hides the wait screen and refreshes the
                // selection screen.
                if ((ConnectionManager != null) && (ConnectionManager.Connection.CurrentConnectedDeviceSet != null) && (lstDeviceFileInfos != null))
                {
                    // Downloads work on a private copy, so later changes to the caller's list do
                    // not shift the indexes the background tasks read.
                    m_lstDownloadFiles = new List<DeviceFileInfo>(lstDeviceFileInfos);

                    // The event must be unset before the first file, otherwise the first wait
                    // below would return at once.
                    SignalEvent_DownloadAndSaveRecordFinished.Reset();
                    FileDownloadIsAborted = false;

                    m_CurrentDownloadFileIndex = 0;

                    // The index only advances after the current file's wait has returned, so the
                    // files are processed strictly in order.
                    while (m_CurrentDownloadFileIndex < m_lstDownloadFiles.Count)
                    {

                        // Only in multi-file mode does each file get an overwrite decision. Its
                        // state goes to DownloadingRecordsHandleStates, one entry per file, so
                        // Last() below is the current file's choice.
                        if (ThisPage.MultiFileRecordingAllowed)
                        {

                            bool doOverwrite = true;
                            bool doSkip = false;

                            // A record not marked as existing locally keeps the defaults, so it is
                            // handled as Overwrite without a question.
                            bool recordExists = lstDeviceFileInfos[m_CurrentDownloadFileIndex].RecordExistLocally;
                            // The cast assumes every entry offered for download in multi-file mode
                            // is a SeatMatDeviceFile. An entry of another type would throw an
                            // InvalidCastException here.
                            string recordLabel = ((SeatMatDeviceFile)(object)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).RecordLabel;
                            string associatedMasterData = ((SeatMatDeviceFile)(object)lstDeviceFileInfos[m_CurrentDownloadFileIndex]).MasterDataShortString;


                            if (recordExists)
                            {
                                if (Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite == false)
                                {
                                    MessageDialogEx QuerySaveRecordOverwriteDialog = new MessageDialogEx(
                                                String.Format(GetPageStringResource("QuerySaveRecordOverwriteDialogText_MultiRecord"), recordLabel, associatedMasterData),
                                                GetPageStringResource("QuerySaveRecordOverwriteDialogTitle"),
                                                MessageBoxButton.YesNoCancel,
                                                MessageBoxImage.Question,
                                                MessageBoxResult.Yes,
                                                GetPageStringResource("DontShowAgain_SaveRecord_OverwriteDataText"),
                                                false
                                    );
                                    QuerySaveRecordOverwriteDialog.ButtonYesText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonOverwriteLabel");
                                    QuerySaveRecordOverwriteDialog.ButtonNoText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSaveCopyLabel");
                                    QuerySaveRecordOverwriteDialog.ButtonCancelText = GetPageStringResource("DontShowAgain_SaveRecord_OverwriteData_ButtonSkipLabel");

                                    // The buttons are relabelled: Yes means overwrite, No means
                                    // save a copy and Cancel means skip. Any other result, such as
                                    // closing the dialog, keeps the defaults and therefore
                                    // overwrites.
                                    var msgBxRes = await QuerySaveRecordOverwriteDialog.ShowAsync();
                                    if (msgBxRes == MessageBoxResult.Cancel)
                                    {
                                        doOverwrite = false;
                                        doSkip = true;
                                        // The checkbox state and the chosen answer are stored, so
                                        // later existing records in this batch reuse the answer
                                        // instead of asking again.
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)MessageBoxResult.Cancel;
                                    }
                                    else if (msgBxRes == MessageBoxResult.No)
                                    {
                                        doOverwrite = false;
                                        doSkip = false;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)msgBxRes;
                                    }
                                    else if (msgBxRes == MessageBoxResult.Yes)
                                    {
                                        doOverwrite = true;
                                        doSkip = false;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite = QuerySaveRecordOverwriteDialog.CheckboxChecked;
                                        Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult = (uint)msgBxRes;
                                    }
                                }
                                else
                                {
                                    // A remembered Cancel skips later existing records, Yes
                                    // overwrites them and No saves a copy.
                                    if ((uint)MessageBoxResult.Cancel == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = false;
                                        doSkip = true;
                                    }
                                    else if ((uint)MessageBoxResult.Yes == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = true;
                                    }
                                    else if ((uint)MessageBoxResult.No == Properties.Settings.Default.DontShowAgain_SaveRecordOverwrite_MessageBoxResult)
                                    {
                                        doOverwrite = false;
                                    }
                                }
                            }

                            // Example: Cancel chosen gives Skip; No gives SaveCopy; Yes or no
                            // question asked gives Overwrite.
                            if (doSkip)
                            {
                                DownloadingRecordsHandleStates.Add(DownloadHandleState.Skip);
                            }
                            else
                            {
                                DownloadingRecordsHandleStates.Add(
                                    doOverwrite ? DownloadHandleState.Overwrite : DownloadHandleState.SaveCopy);
                            }
                        }


                        // Starting a file and waiting for its end happen inside one lock, so no
                        // second download can start under this lock until the current one has
                        // signalled.
                        lock (AsyncDownloadQueueLock)
                        {
                            //Start download and save process
                            if (!ThisPage.MultiFileRecordingAllowed || DownloadingRecordsHandleStates.Last() != DownloadHandleState.Skip)
                            {
                                // The task is not awaited; completion is reported only through the
                                // finished event. The lambda reads m_CurrentDownloadFileIndex,
                                // which stays fixed while the thread below is blocked in the wait.
                                Task.Factory.StartNew(async () =>
                                {
                                    // System files take their own download path; everything else
                                    // is treated as a record download.
                                    if (m_lstDownloadFiles[m_CurrentDownloadFileIndex] is SeatMatSystemFile)
                                    {
                                        await DownloadSystemFile(m_lstDownloadFiles[m_CurrentDownloadFileIndex]);
                                    }
                                    else
                                    {
                                        // Reset before each record so the choice about opening a
                                        // just-downloaded file does not carry over from the
                                        // previous file.
                                        UserChoiceOpenJustDownloadedFile = false;
                                        if (!await DownloadRecordData(m_lstDownloadFiles[m_CurrentDownloadFileIndex]))
                                        {
                                            bResAll = false;
                                            // No transfer runs to set the finished event, so it
                                            // is set here to release the wait below.
                                            SignalEvent_DownloadAndSaveRecordFinished.Set();
                                        }
                                    }
                                }
                                , TaskCreationOptions.LongRunning);
                            }
                            else
                            {
                                // A skipped file still adds a Canceled state to keep the state
                                // list aligned with the file list, and sets the event so the wait
                                // returns at once.
                                DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Canceled);
                                DownloadingRecord = false;
                                SignalEvent_DownloadAndSaveRecordFinished.Set();
                            }

                            // Blocks the loop thread with a -1 ms timeout until the current file's
                            // download and save signal the event.
                            VisuPressMainWindow.WaitForEvent(SignalEvent_DownloadAndSaveRecordFinished, TimeSpan.FromMilliseconds(-1));

                            // Unset again right away so the next file's wait cannot see this
                            // file's signal.
                            SignalEvent_DownloadAndSaveRecordFinished.Reset();

                            // Either the user's abort flag or a cancellation request on the record
                            // transfer ends the batch. The break leaves the index at the
                            // interrupted file, so m_CurrentDownloadFileIndex counts the files
                            // before it.
                            if (FileDownloadIsAborted || ConnectionManager.Record.IsListeningForDataCancellationRequested)
                            {
                                FileDownloadIsAborted = true;
                                break;
                            }
                        }


                        m_CurrentDownloadFileIndex++;
                    }

                    // Example: 5 files, aborted during the third (index 2): only states 0 and 1
                    // are examined, and the success text reports 2 files.
                    if (FileDownloadIsAborted)
                    {
                        string sFilesFailed = "";
                        for (int nIndex = 0; nIndex < DownloadingRecordsSuccessStates.Count; nIndex++)
                        {
                            if (nIndex < m_CurrentDownloadFileIndex)
                            {
                                if (DownloadingRecordsSuccessStates[nIndex] == DownloadFinishedState.Failed)
                                {
                                    bResAll = false;
                                    sFilesFailed += m_lstDownloadFiles[nIndex].FileNameLocal + Environment.NewLine;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Names of failed files are listed in an error dialog. Without failures,
                        // an information message is shown unless IfAll finds every recorded state
                        // to be Canceled, which is the case when all handled files were skipped.
                        if (sFilesFailed != "")
                        {
                            await new ErrorMessageDialog(Properties.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + String.Format(Properties.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, sFilesFailed), Properties.VisuPressMainWindow.DownloadFilesAbortedDialogTitle).ShowAsync();
                        }
                        else
                        {
                            if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                            {
                                await new MessageDialog(Properties.VisuPressMainWindow.DownloadFilesAbortedDialogText + Environment.NewLine + String.Format(Properties.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex),
                                    Properties.VisuPressMainWindow.DownloadFilesAbortedDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None).ShowAsync();
                            }
                        }
                    }
                    else
                    {
                        string sFilesFailed = "";

                        // Equal counts mean every file produced a state, so each state can be
                        // mapped to its file name by index.
                        if (DownloadingRecordsSuccessStates.Count == m_lstDownloadFiles.Count)
                        {
                            for (int nIndex = 0; nIndex < DownloadingRecordsSuccessStates.Count; nIndex++)
                            {
                                if (DownloadingRecordsSuccessStates[nIndex] == DownloadFinishedState.Failed)
                                {
                                    bResAll = false;
                                    sFilesFailed += m_lstDownloadFiles[nIndex].FileNameLocal + Environment.NewLine;
                                }
                            }
                            // Failures are listed by local file name. Otherwise the success count
                            // is m_CurrentDownloadFileIndex, which equals the number of files once
                            // the loop has finished.
                            if (sFilesFailed != "")
                            {
                                await new ErrorMessageDialog(String.Format(Properties.VisuPressMainWindow.DownloadFilesFailedSpecificDialogText, sFilesFailed), Properties.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync();
                            }
                            else
                            {
                                if (!DownloadingRecordsSuccessStates.ToArray().IfAll(DownloadFinishedState.Canceled))
                                {
                                    await new MessageDialog(String.Format(Properties.VisuPressMainWindow.DownloadFilesSuccessDialogText, m_CurrentDownloadFileIndex), Properties.VisuPressMainWindow.DownloadFilesSuccessDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None).ShowAsync();
                                }
                            }
                        }
                        else
                        {
                            // When the counts differ, the states cannot be mapped to names, so
                            // only a general failure dialog is shown if bResAll was cleared or any
                            // Failed state exists.
                            if (!bResAll || ((m_lstDownloadFiles.Count > 0) && (DownloadingRecordsSuccessStates.Count > 0) && DownloadingRecordsSuccessStates.Exists(it => it == DownloadFinishedState.Failed)))
                            {
                                await new ErrorMessageDialog(Properties.VisuPressMainWindow.DownloadFilesFailedDialogText, Properties.VisuPressMainWindow.DownloadFilesFailedDialogTitle).ShowAsync();
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged; bResAll is returned with whatever value it had by
                // then.
                await Logger.LogExceptionAsync("StartFileDowload(...) failed!", ex);
            }
            finally
            {
                // Always hides the wait screen and refreshes the selection screen, including after
                // the early return of false, so the downloaded files drop out of the list.
                HideWaitScreen(false);

                //Reload file download list selection screen to remove recently downloaded files
                ThisPage.MainWindowFileDownloadSelectionScreen.UpdateSelection();
                ThisPage.MainWindowFileDownloadSelectionScreen.UpdateButtonEnabledState();
            }

            return bResAll;
        }

        #endregion File Download

        /// <summary>
        /// Handles the button the user clicked in the download selection: download, remove (with or
        /// without reloading the list) or cancel.
        /// </summary>
        private async Task<bool> SelectionFinishedForDownload(object selectionResult, object selectionParameter)
        {
            bool bRes = false;
            try
            {
                // The clicked button comes in as the selection parameter. Anything that is not
                // exactly a FileSelectionResultType stays Unknown, and then nothing is done and
                // false is returned.
                FileSelectionResultType LastButtonClicked = FileSelectionResultType.Unknown;
                if ((selectionParameter != null) && (selectionParameter.GetType() == typeof(FileSelectionResultType)))
                {
                    LastButtonClicked = (FileSelectionResultType)selectionParameter;
                }

                if (LastButtonClicked != FileSelectionResultType.Unknown)
                {
                    // Load, Remove and RemoveAndReload act only when the result is exactly a
                    // List<DeviceFileInfo>; with any other result type bRes stays false.
                    if (LastButtonClicked == FileSelectionResultType.Load)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            bRes = await StartFileDowload(lstSelectedFiles);
                        }
                    }

                    else if (LastButtonClicked == FileSelectionResultType.Remove)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            // Only the selected device files are removed; the argument false is
                            // the difference from the RemoveAndReload branch, which passes true.
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            //Don't delete local files (the user probably wants to keep them)

                            //Reload List? if user conntinues to manage files, remove already removed files from list
                            bRes = await RemoveAllFiles(lstSelectedFiles, false);
                        }
                    }

                    else if (LastButtonClicked == FileSelectionResultType.RemoveAndReload)
                    {
                        if ((selectionResult != null) && (selectionResult.GetType() == typeof(List<DeviceFileInfo>)))
                        {
                            // Same removal as the Remove branch, but with true as the second
                            // argument of RemoveAllFiles.
                            List<DeviceFileInfo> lstSelectedFiles = (List<DeviceFileInfo>)selectionResult;
                            //Don't delete local files (the user probably wants to keep them, or maybe not?)

                            //Reload List? if user conntinues to manage files, remove already removed files from list
                            bRes = await RemoveAllFiles(lstSelectedFiles, true);
                        }
                    }

                    else if(LastButtonClicked == FileSelectionResultType.Cancel)
                    {
                        //Update master data loaded from database to hold neccessary data for button states
                        await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
                        //Update loaded records from database marking loaded master data finding file names with out master data part and check them for existence
                        await RefreshHasRecordState();

                        // Cancel first reloads the master data and the record state used for the
                        // button states, and only then closes the selection; bRes stays false.
                        CloseDownloadSelection();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in any branch are logged and reported as false to the caller.
                await VisuPress.Logging.Logger.LogExceptionAsync("SelectionFinishedForDownload(...) failed!", ex);
            }
            finally
            {
                // Hides the page-wide wait screen for every branch, including one that failed
                // before a download or removal started.
                HideWaitScreen(false);
            }

            return bRes;
        }
    }
}
