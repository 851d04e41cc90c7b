/*
 * Deletes measurement records for this page, either through the record web API when a database
 * server is used or directly on disk. On disk, a parent's child records sit in a folder named
 * after the parent record file, and each child's info file names its parent. DeleteSelectedRecords
 * asks one confirmation and deletes children only when they are in the list, moving any other
 * children up into the parent's folder. OpenDeleteDialog also asks whether children are deleted or
 * kept. Both use MoveRecordAndInfoFile and CreateAlternateFileNameForExistingFile to relocate kept
 * children without overwriting. IsAnalyseComputedFrameShown reports whether a computed analysis
 * frame is active during playback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat {
    public partial class Measurement : SeatMatPageBase, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin,
        ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin,
        ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin {

        /// <summary>
        /// Deletes the listed records after one Yes/No confirmation and returns the result of
        /// IfAll(true) over one flag per list entry. A null list gives false and an empty list
        /// gives true, both without any dialog. Choosing No returns false right away, and the
        /// finally block still hides the wait screen. A record is only marked deleted when its own
        /// delete call succeeded, so a null entry or a failed call leaves its flag false. When a
        /// parent is processed, its listed children are handled with it, so the list may hold
        /// parents and children mixed.
        /// </summary>
        private async Task<bool> DeleteSelectedRecords(List<RecordInfoCore> lstDataRecordInfoToDelete, bool showProgress = false, WaitScreenCtrl waitScreenCtrl = null) {
            if (lstDataRecordInfoToDelete == null) {
                return false;
            }
            if (lstDataRecordInfoToDelete.Count == 0) {
                return true;
            }

            // One flag per list entry, indexed like the list. A parent's pass can set a child's
            // flag before the loop reaches that child, so every entry starts false and is only set
            // by a delete call.
            bool[] arrRecordsDeleted = new bool[lstDataRecordInfoToDelete.Count];

            try {
                // Stores the wait-screen control on the page for the duration of the call. The
                // finally block clears it again, even when an exception or an early return
                // happens.
                RecordListWaitScreenCtrl = waitScreenCtrl;

                // Last percentage sent to the progress display, so each step is shown only once.
                int perc = 0;

                int completeRecordsCount = lstDataRecordInfoToDelete.Count;

                // Anzeige von Bildschirmmaske im Wartezustand.
                if (showProgress) {
                    // With a control given, the wait screen covers only that element; otherwise
                    // the page-wide wait screen is used. It starts at 0 percent.
                    if (waitScreenCtrl != null) {
                        await ShowElementWaitScreen(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), 0));
                    }
                    else {
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), 0));
                    }
                }

                // Filled only by the dialog at index 0 and reused for every later entry, so one
                // answer covers the whole list.
                MessageBoxResult dlgDeleteRecordsRes = MessageBoxResult.None;
                for (int idx = 0; idx < lstDataRecordInfoToDelete.Count; idx++) {
                    // Skips children that an earlier parent in the list already deleted, so they
                    // are not deleted twice.
                    if (arrRecordsDeleted[idx]) {
                        continue;
                    }
                    RecordInfoCore currentDataRecordInfo = lstDataRecordInfoToDelete[idx];
                    // A null entry keeps its false flag, which makes the overall result false.
                    if (currentDataRecordInfo == null) {
                        arrRecordsDeleted[idx] = false;
                        continue;
                    }

                    // Resolves the owning customer from the record's account number. The owner's
                    // account number is what the web API and the on-disk paths are keyed by.
                    Guid recordOwnerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(currentDataRecordInfo.AccountNumber);
                    var recordOwner = (HumanPatientData) CurrentMasterDataCollection.GetDataById(recordOwnerId);

                    // The owner's account number, used as the customer key in the web API calls
                    // and in the path given to DeleteRecordAndInfoFile.
                    string customerId = recordOwner.AccountNumber;

                    // Handling der MsgBox abfrage.
                    if (idx == 0) {
                        // Rückfrage.
                        string recordDateTimeString = "?";
                        // The dialog text shows the original timestamp when one exists and falls
                        // back to the record start. Both are shown in local time.
                        if (currentDataRecordInfo.OriginalTimeStamp != null) {
                            recordDateTimeString = currentDataRecordInfo.OriginalTimeStamp.Value.AsLocalTime().AsTimestampString();
                        }
                        else {
                            recordDateTimeString = currentDataRecordInfo.RecordStart.AsLocalTime().AsTimestampString();
                        }

                        MessageDialog dlgQueryDeleteRecord = null;
                        // A single record gets a dialog naming its timestamp. Several records get
                        // a dialog naming their count and the owner of the first record.
                        if (lstDataRecordInfoToDelete.Count == 1) {
                            dlgQueryDeleteRecord = new MessageDialog(
                                string.Format(GetPageStringResource("QueryDeleteRecordDialogText"), recordDateTimeString, recordOwner.GivenName, recordOwner.FamilyName, recordOwner.DateOfBirthShortString),
                                GetPageStringResource("QueryDeleteRecordDialogTitle"));
                        }
                        else {
                            dlgQueryDeleteRecord = new MessageDialog(
                                string.Format(GetPageStringResource("QueryDeleteMultipleRecordDialogText"), lstDataRecordInfoToDelete.Count, recordOwner.GivenName, recordOwner.FamilyName, recordOwner.DateOfBirthShortString),
                                GetPageStringResource("QueryDeleteMultipleRecordDialogTitle"));
                        }
                        // Yes is the default button, so confirming with the keyboard deletes.
                        dlgQueryDeleteRecord.DialogButtons = MessageBoxButton.YesNo;
                        dlgQueryDeleteRecord.DialogIcon = MessageBoxImage.Question;
                        dlgQueryDeleteRecord.DefaultButton = MessageBoxResult.Yes;

                        dlgDeleteRecordsRes = await dlgQueryDeleteRecord.ShowAsync();
                    }
                    
                    // Any answer other than Yes, including a closed dialog, leads to the early
                    // return below.
                    if (dlgDeleteRecordsRes == MessageBoxResult.Yes) {
                        // Server mode: records are addressed by Id, and the server returns a
                        // parent's children.
                        if (VisuPressApp.UseDataBaseServer) {
                            // Bei Datenbankserver.
                            var currRecId = currentDataRecordInfo.Id;
                            
                            // Löschen.
                            if (!currentDataRecordInfo.IsChildRecord) {
                                // Parent-Record.

                                // Child-Records löschen.
                                var lstChildRecords = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(customerId, currRecId);
                                // Only children that also appear in the delete list are deleted
                                // here. The server is not asked to delete any other child.
                                if (lstChildRecords != null) {
                                    foreach (var childRecInfo in lstChildRecords) {
                                        var idxChild = lstDataRecordInfoToDelete.FindIndex(it => it.Id == childRecInfo.Id);
                                        if (idxChild >= 0) {
                                            // The child's flag is set here, so the loop later
                                            // skips it through the check at the top.
                                            arrRecordsDeleted[idxChild] = await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerChildRecordAsync(customerId, currRecId, childRecInfo.Id);
                                        }
                                    }
                                }
                                // Dann den Record löschen.
                                arrRecordsDeleted[idx] = await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerRecordAsync(customerId, currRecId);
                            }
                            else {
                                
                                // Child-Record.
                                arrRecordsDeleted[idx] =  await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerChildRecordAsync(recordOwner.AccountNumber, currentDataRecordInfo.ParentRecordId, currRecId);
                            }

                        }
                        else {
                            // Without Database ... 

                            List<string> lstChildRecordFiles = new List<string>();
                            // On disk, the folder that holds a parent's children is named after
                            // the parent file without its extension.
                            string strChildRecordFilepath;

                            // Parent-Record.
                            if (!currentDataRecordInfo.IsChildRecord) {
                                // Full path of the parent record file. For example, data folder
                                // C:\d\c1 and RecordFile r7.rec give C:\d\c1\r7.rec, and the child
                                // folder below is C:\d\c1\r7.
                                var currRecId = Path.Combine(recordOwner.DataFolderPath, currentDataRecordInfo.RecordFile);
                                strChildRecordFilepath = Path.Combine(Path.GetDirectoryName(currRecId), Path.GetFileNameWithoutExtension(currRecId));
                                // Lists child record files by the record data extension, only
                                // directly in the child folder and not in deeper subfolders.
                                lstChildRecordFiles = Helpers.FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);

                                // With a null result the parent is not deleted and its flag stays
                                // false.
                                if (lstChildRecordFiles != null) {
                                    arrRecordsDeleted[idx] = await DeleteRecordAndInfoFile(customerId + "/" + currRecId);
                                    // Children are touched only after the parent was deleted, so a
                                    // failed parent delete leaves its whole folder as it was.
                                    if (arrRecordsDeleted[idx]) {
                                        //Child-Records löschen.
                                        foreach (var childRecFile in lstChildRecordFiles) {
                                            // A child file's name without its extension is
                                            // compared with the Ids in the delete list to see
                                            // whether the child was also selected.
                                            var childRecId = Path.GetFileNameWithoutExtension(childRecFile);
                                            var idxChild = lstDataRecordInfoToDelete.FindIndex(it => it.Id == childRecId);
                                            if (idxChild >= 0) {
                                                // Child wird ebenfalls gelöscht.
                                                var tmpChildRecordInfoFile = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                                // The child is only deleted when its info file
                                                // exists, can be loaded and names this parent. The
                                                // parent name is compared without regard to letter
                                                // case against the full parent path.
                                                if (File.Exists(tmpChildRecordInfoFile)) {
                                                    var tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfoFile);
                                                    if (tmpChildRecordInfo != null) {
                                                        if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower()) {
                                                            arrRecordsDeleted[idxChild] = await DeleteRecordAndInfoFile(childRecFile);
                                                        }
                                                    }
                                                }
                                            }
                                            else {
                                                // Sonderfall, ein Child soll erhalten bleiben!
                                                var tmpChildRecordInfoFile = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                                // A child that was not selected is kept, but only
                                                // when its info file names this parent.
                                                if (File.Exists(tmpChildRecordInfoFile)) {
                                                    var tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfoFile);
                                                    if (tmpChildRecordInfo != null) {
                                                        if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower()) {
                                                            // Child ist ein Kind des zu löschenden Records, aber wird nicht gelöscht.
                                                            // Also den Record und die INFO-Datei in den Parent-Ordner verschieben.
                                                            var newFolder = Path.GetDirectoryName(currRecId);
                                                            // The target name for the moved info file is chosen
                                                            // before the move, with a numbered suffix if the
                                                            // name is already taken in the parent folder.
                                                            var tmpChildRecordInfoFileNew = CreateAlternateFileNameForExistingFile(Path.Combine(newFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(childRecFile)));
                                                            // After a successful move, the child's parent link
                                                            // is cleared and its info is saved at the new place,
                                                            // so it becomes a top-level record.
                                                            if (await MoveRecordAndInfoFile(childRecFile, newFolder)) {
                                                                tmpChildRecordInfo.ParentRecordFileName = "";
                                                                await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, tmpChildRecordInfoFileNew);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            // Child-Record.
                            else {
                                // For a child record, currRecId is the parent's child folder,
                                // built from the parent file name without its extension, and the
                                // record file lies inside it.
                                var currRecId = Path.Combine(recordOwner.DataFolderPath, Path.GetFileNameWithoutExtension(currentDataRecordInfo.ParentRecordFileName));
                                strChildRecordFilepath = Path.Combine(currRecId, currentDataRecordInfo.RecordFile);
                                // Bei einem ChildRecord wird nur eine Datei sein.
                                var tmpChildRecordInfoFile = Path.Combine(currRecId, Path.GetFileNameWithoutExtension(strChildRecordFilepath) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                // The child is deleted only if its info file exists and loads.
                                // Otherwise its flag stays false.
                                if (File.Exists(tmpChildRecordInfoFile)) {
                                    var tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfoFile);
                                    if (tmpChildRecordInfo != null) {
                                        arrRecordsDeleted[idx] = await DeleteRecordAndInfoFile(strChildRecordFilepath);
                                    }
                                }
                            }

                        }

                        // Wartefortschanzeige
                        if (showProgress) {
                            // Anzeige von Bildschirmmaske im Wartezustand.
                            int percCurr = 100 * idx / completeRecordsCount;
                            // Integer percentage of records already processed. With 4 records, idx
                            // 0..3 gives 0, 25, 50, 75, so 100 is never shown before the screen is
                            // hidden.
                            if (percCurr > perc) {
                                await ShowDeleteRecordsPercent(percCurr);
                                // The short delay lets the UI render the new percentage between
                                // deletions.
                                await Task.Delay(1);
                            }
                            perc = percCurr;
                        }

                    }
                    else {
                        // Declined: nothing is deleted, and false is returned without reaching the
                        // result check.
                        return false;
                    }
                }
            }
            catch (Exception e) {
                // Exceptions are logged and not rethrown. The flags set so far decide the result,
                // and any records not yet processed count as not deleted.
                await Logger.LogExceptionAsync("DeleteSelectedRecords() failed unexpected!", e);
            }
            finally {
                // Anzeige von Bildschirmmaske im Wartezustand ausblenden.
                if (showProgress) {
                    // Hides the same kind of wait screen that was shown at the start.
                    if (waitScreenCtrl != null) {
                        HideElementWaitScreen(waitScreenCtrl, false);
                    }
                    else {
                        HideWaitScreen(false);
                    }
                }

                RecordListWaitScreenCtrl = null;
            }

            // The result comes from IfAll(true) over every entry's flag, including null entries
            // and entries never reached.
            return arrRecordsDeleted.IfAll(true);
        }

        /// <summary>
        /// Deletes the listed records after a confirmation at index 0, then asks per parent whether
        /// its children are deleted or kept. The "for all" checkbox stops further child questions.
        /// A confirmed record is marked true whatever its individual deletes returned. Failures are
        /// reported through an error dialog and do not change the flag. Declining marks every
        /// remaining entry false, and the loop still runs through all entries. The null and empty
        /// rules match DeleteSelectedRecords.
        /// </summary>
        private async Task<bool> OpenDeleteDialog(List<RecordInfoCore> lstDataRecordInfoToDelete) {
            if (lstDataRecordInfoToDelete == null) {
                return false;
            }
            if (lstDataRecordInfoToDelete.Count == 0) {
                return true;
            }

            bool[] arrRecordsDeleted = new bool[lstDataRecordInfoToDelete.Count];

            try {
                // Set from the child dialog's checkbox. Once true, the child dialog is skipped and
                // the last child answer is reused for all later records.
                bool doForAll = false;
                MessageBoxResult dlgDeleteRecordsRes = MessageBoxResult.None;
                // Keeps its value across iterations. A record with no children, or one processed
                // after "for all" was ticked, uses the last answer given. Before any answer it is
                // None, which is handled like No (keep children).
                MessageBoxResult dlgDeleteChildsRes = MessageBoxResult.None;

                for (int idx = 0; idx < lstDataRecordInfoToDelete.Count; idx++) {
                    RecordInfoCore currentDataRecordInfo = lstDataRecordInfoToDelete[idx];
                    if (currentDataRecordInfo == null) {
                        arrRecordsDeleted[idx] = false;
                        continue;
                    }

                    Guid recordOwnerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(currentDataRecordInfo.AccountNumber);
                    var recordOwner = (HumanPatientData) CurrentMasterDataCollection.GetDataById(recordOwnerId);

                    // The timestamp text is built for every record because the child dialog may
                    // appear for any of them, not just the first.
                    string recordDateTimeString = "?";
                    if (currentDataRecordInfo.OriginalTimeStamp != null) {
                        recordDateTimeString = currentDataRecordInfo.OriginalTimeStamp.Value.AsLocalTime().AsTimestampString();
                    }
                    else {
                        recordDateTimeString = currentDataRecordInfo.RecordStart.AsLocalTime().AsTimestampString();
                    }

                    // Handling der MsgBox abfrage.
                    if (idx == 0) {
                        // Rückfrage.
                        MessageDialog dlgQueryDeleteRecord = null;
                        if (lstDataRecordInfoToDelete.Count == 1) {
                            dlgQueryDeleteRecord = new MessageDialog(
                                string.Format(GetPageStringResource("QueryDeleteRecordDialogText"), recordDateTimeString, recordOwner.GivenName, recordOwner.FamilyName, recordOwner.DateOfBirthShortString),
                                GetPageStringResource("QueryDeleteRecordDialogTitle"));
                        }
                        else {
                            dlgQueryDeleteRecord = new MessageDialog(
                                string.Format(GetPageStringResource("QueryDeleteMultipleRecordDialogText"), lstDataRecordInfoToDelete.Count, recordOwner.GivenName, recordOwner.FamilyName, recordOwner.DateOfBirthShortString),
                                GetPageStringResource("QueryDeleteMultipleRecordDialogTitle"));
                        }
                        dlgQueryDeleteRecord.DialogButtons = MessageBoxButton.YesNo;
                        dlgQueryDeleteRecord.DialogIcon = MessageBoxImage.Question;
                        dlgQueryDeleteRecord.DefaultButton = MessageBoxResult.Yes;

                        dlgDeleteRecordsRes = await dlgQueryDeleteRecord.ShowAsync();
                    }

                    // dlgDeleteRecordsRes is set only at index 0, so one answer decides every
                    // entry.
                    if (dlgDeleteRecordsRes == MessageBoxResult.Yes) {
                        string customerId = recordOwner.AccountNumber;

                        List<string> lstChildRecordFiles = new List<string>();
                        string strChildRecordFilepath = "";
                        string currRecId;

                        // Server mode: the list holds child Ids from the server instead of file
                        // paths. It is used here only to decide whether the child dialog is shown.
                        if (VisuPressApp.UseDataBaseServer) {
                            currRecId = currentDataRecordInfo.Id;
                            // Parent-Record.
                            if (!currentDataRecordInfo.IsChildRecord) {
                                var lstChildRecords = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(recordOwner.AccountNumber, currRecId);
                                if (lstChildRecords != null) {
                                    foreach (var childRecord in lstChildRecords) {
                                        lstChildRecordFiles.Add(childRecord.Id);
                                    }
                                }
                            }
                        }
                        else {
                            // File mode: a child lies inside its parent's folder, and a parent
                            // lies directly in the owner's data folder. currRecId is the full
                            // record file path either way.
                            currRecId = currentDataRecordInfo.IsChildRecord
                                ? Path.Combine(recordOwner.DataFolderPath, Path.GetFileNameWithoutExtension(currentDataRecordInfo.ParentRecordFileName), currentDataRecordInfo.RecordFile)
                                : Path.Combine(recordOwner.DataFolderPath, currentDataRecordInfo.RecordFile);

                            // Sibling folder named after the record. For a parent it holds the
                            // children. For a child it is only searched when it is a parent, so
                            // its list stays empty.
                            strChildRecordFilepath = Path.Combine(Path.GetDirectoryName(currRecId), Path.GetFileNameWithoutExtension(currRecId));

                            // Parent-Record.
                            if (!currentDataRecordInfo.IsChildRecord) {
                                lstChildRecordFiles = Helpers.FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                            }
                        }

                        // The child dialog appears only for records that have children and while
                        // "for all" is not ticked.
                        if (!doForAll && lstChildRecordFiles.Count > 0) {
                            MessageDialogEx QueryDeleteChildRecordDialog = new MessageDialogEx(
                                string.Format(
                                    GetPageStringResource("QueryDeleteChildRecordDialogText"),
                                    recordDateTimeString,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString),
                                GetPageStringResource("QueryDeleteChildRecordDialogTitle"));

                            // The Yes and No buttons are relabelled as delete children and keep
                            // children.
                            QueryDeleteChildRecordDialog.ButtonYesText = GetPageStringResource("QueryDeleteChildRecordDialog_DeleteChildRecordsButtonLabel");
                            QueryDeleteChildRecordDialog.ButtonNoText = GetPageStringResource("QueryDeleteChildRecordDialog_KeepChildRecordsButtonLabel");

                            QueryDeleteChildRecordDialog.DialogButtons = MessageBoxButton.YesNo;
                            QueryDeleteChildRecordDialog.DialogIcon = MessageBoxImage.Question;
                            QueryDeleteChildRecordDialog.DefaultButton = MessageBoxResult.Yes;

                            // The "for all" checkbox is offered only when more than one record is
                            // being deleted.
                            if (lstDataRecordInfoToDelete.Count > 1) {
                                QueryDeleteChildRecordDialog.CheckboxChecked = false;
                                QueryDeleteChildRecordDialog.ShowCheckbox = true;
                                QueryDeleteChildRecordDialog.CheckboxText = GetPageStringResource("QueryHandling_ForAllChildRecords");
                            }

                            dlgDeleteChildsRes = await QueryDeleteChildRecordDialog.ShowAsync();
                            // The checkbox state is read after the dialog closes, so ticking it
                            // applies the current answer to all later records.
                            doForAll = QueryDeleteChildRecordDialog.CheckboxChecked;
                        }

                        if (dlgDeleteChildsRes == MessageBoxResult.Yes) {
                            // Die Unterdateien der Records löschen ...
                            if (VisuPressApp.UseDataBaseServer) {
                                // Server mode with children deleted: the record path gets a
                                // trailing wildcard, and the database is cleaned up only after
                                // success.
                                if (!await DeleteRecordAndInfoFile(customerId + "/" + currRecId + "/*")) {
                                    await new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle")).ShowAsync();
                                }
                                else {
                                    if (VisuPressApp.UseDataBaseServer) {
                                        // DB Server
                                        await CleanUpDataBase(true, true);
                                    }
                                }
                            }
                            else {
                                // File mode with children deleted: children are removed only after
                                // the parent was deleted, and only those whose info file names
                                // this parent.
                                if (await DeleteRecordAndInfoFile(customerId + "/" + currRecId)) {
                                    //Child-Records löschen.
                                    foreach (var childRecFile in lstChildRecordFiles) {
                                        var tmpChildRecordInfoFile = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                        if (File.Exists(tmpChildRecordInfoFile)) {
                                            var tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfoFile);
                                            if (tmpChildRecordInfo != null) {
                                                if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower()) {
                                                    await DeleteRecordAndInfoFile(childRecFile);
                                                }
                                            }
                                        }
                                    }

                                    // The child folder is removed only when it has no subfolders
                                    // and no files at any depth. Errors on removal are ignored.
                                    if (Helpers.FileAndFolderHelper.GetDirectories(strChildRecordFilepath, "*", SearchOption.TopDirectoryOnly).Count == 0
                                        && Helpers.FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*.*", SearchOption.AllDirectories).Count == 0) {
                                        try {
                                            Directory.Delete(strChildRecordFilepath, true);
                                        }
                                        catch (Exception) {
                                        }
                                    }
                                }
                                else {
                                    await new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle")).ShowAsync();
                                }
                            }
                        }
                        else if (dlgDeleteChildsRes == MessageBoxResult.No || dlgDeleteChildsRes == MessageBoxResult.None) {
                            // Die Unterdateien werden nicht gelöscht.
                            if (VisuPressApp.UseDataBaseServer) {
                                // Server mode without the wildcard deletes only the record itself.
                                if (!await DeleteRecordAndInfoFile(customerId + "/" + currRecId)) {
                                    await new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle")).ShowAsync();
                                }
                                else {
                                    if (VisuPressApp.UseDataBaseServer) {
                                        // DB Server
                                        await CleanUpDataBase(true, true);
                                    }
                                }
                            }
                            else {
                                // A failed parent delete shows an error, but the children are
                                // still moved up below.
                                if (!await DeleteRecordAndInfoFile(customerId + "/" + currRecId)) {
                                    await new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle")).ShowAsync();
                                }

                                foreach (var childRecFile in lstChildRecordFiles) {
                                    var tmpChildRecordInfoFile = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                    if (File.Exists(tmpChildRecordInfoFile)) {
                                        var tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfoFile);
                                        if (tmpChildRecordInfo != null) {
                                            // Only children whose info file names this parent are
                                            // moved into the parent folder and unlinked. Others
                                            // stay in the child folder, which then blocks the
                                            // folder removal below.
                                            if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower()) {
                                                // Child wird nicht gelöscht, aber ist ein Kind des zu löschenden Records.
                                                // Also den Record und die INFO-Datei in den Parent-Ordner verschieben.
                                                var newFolder = Path.GetDirectoryName(currRecId);
                                                // The info file target is named before the move,
                                                // with a numbered suffix if the name is taken.
                                                var tmpChildRecordInfoFileNew = CreateAlternateFileNameForExistingFile(Path.Combine(newFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(childRecFile)));
                                                if (await MoveRecordAndInfoFile(childRecFile, newFolder)) {
                                                    tmpChildRecordInfo.ParentRecordFileName = "";
                                                    await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, tmpChildRecordInfoFileNew);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Removes the child folder only once moving has emptied it,
                                // ignoring any delete error.
                                if (Helpers.FileAndFolderHelper.GetDirectories(strChildRecordFilepath, "*", SearchOption.TopDirectoryOnly).Count == 0
                                    && Helpers.FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*.*", SearchOption.AllDirectories).Count == 0) {
                                    try {
                                        Directory.Delete(strChildRecordFilepath, true);
                                    }
                                    catch (Exception) {
                                    }
                                }
                            }
                        }

                        // A confirmed record is marked true even if one of its deletes failed,
                        // because failures were already shown to the user.
                        arrRecordsDeleted[idx] = true;
                    }
                    else {
                        arrRecordsDeleted[idx] = false;
                    }
                }
            }
            catch (Exception e) {
                await Logger.LogExceptionAsync("OpenDeleteDialog() failed unexpected!", e);
            }

            return arrRecordsDeleted.IfAll(true);
        }
        /// <summary>
        /// Moves a record file and then its info file into another folder, numbering each name that
        /// is already taken so nothing is overwritten. Null or empty arguments return false without
        /// any dialog. The info file is moved only after the move of the record file was confirmed.
        /// Exceptions are logged and give false, and a record already moved stays moved.
        /// </summary>
        private async Task<bool> MoveRecordAndInfoFile(string filepathRecord, string folderToMove) {
            if (filepathRecord == null) {
                return false;
            }
            if (filepathRecord == "") {
                return false;
            }

            if (folderToMove == null) {
                return false;
            }
            if (folderToMove == "") {
                return false;
            }
            
            try {
                // The target keeps the file name, so the record lands next to the other records in
                // the target folder.
                var newRecordFilepath = Path.Combine(folderToMove, Path.GetFileName(filepathRecord));
                newRecordFilepath =
                    CreateAlternateFileNameForExistingFile(newRecordFilepath);
                File.Move(filepathRecord, newRecordFilepath);

                // Checks the move on disk: the new file must exist and the old one must be gone
                // before the info file follows.
                if (File.Exists(newRecordFilepath) && !File.Exists(filepathRecord)) {
                    // The info file name is derived from the source record path, and the info file
                    // is looked up in the record's source folder.
                    var tmpRecordInfoFilename =
                        RecordInfo.GetTmpInfoFilenameForStorageFile(filepathRecord);
                    var tmpRecordInfoFilepathSrc =
                        Path.Combine(Path.GetDirectoryName(filepathRecord), tmpRecordInfoFilename);
                    var tmpRecordInfoFilepathDest =
                        Path.Combine(folderToMove, tmpRecordInfoFilename);
                    tmpRecordInfoFilepathDest =
                        CreateAlternateFileNameForExistingFile(tmpRecordInfoFilepathDest);
                    // The info file gets its own free name, so it may carry a different number
                    // suffix than the moved record.
                    File.Move(tmpRecordInfoFilepathSrc, tmpRecordInfoFilepathDest);
                    return true;
                }
                else {
                    // A move that did not show up on disk is reported to the user and returns
                    // false.
                    await new ErrorMessageDialog(GetPageStringResource("MoveRecordFailedDialogText"), GetPageStringResource("MoveRecordFailedDialogTitle")).ShowAsync();
                    return false;
                }
            }
            catch (Exception exc) {
                await Logger.LogExceptionAsync("DeleteRecordAndInfoFile(...) failed!", exc);
            }

            return false;
        }
        
        /// <summary>
        /// Returns a path that does not exist yet by adding _2, _3 and so on before the extension.
        /// For example, if C:\x\a.dat exists it tries C:\x\a_2.dat, then C:\x\a_3.dat. Each try is
        /// built from the original name, so suffixes never stack. A free path comes back unchanged,
        /// and null or empty is returned as given.
        /// </summary>
        private string CreateAlternateFileNameForExistingFile(string filepathExist) {
            if (filepathExist == null) {
                return filepathExist;
            }
            if (filepathExist == "") {
                return filepathExist;
            }

            string alternateFilepath = filepathExist;

            try {
                int idx = 2;
                while (File.Exists(alternateFilepath)) {
                    // Stops when the counter reaches int.MaxValue and returns the original path,
                    // which still exists.
                    if (idx == int.MaxValue) {
                        return filepathExist;
                    }

                    alternateFilepath = Path.Combine(Path.GetDirectoryName(filepathExist), string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(filepathExist), idx.ToString(), Path.GetExtension(filepathExist)));
                    idx++;
                }
            }
            catch (Exception exc) {
                // The log call is not awaited. After an exception the last candidate built is
                // returned.
                Logger.LogExceptionAsync("CreateAlternateFileNameForExistingFile(...) failed!", exc);
            }

            return alternateFilepath;
        }

        /// <summary>
        /// True only while playback runs and the active analysis button is the max-pressure,
        /// average-pressure or difference-pressure computed frame.
        /// </summary>
        public bool IsAnalyseComputedFrameShown {
            get {
                if (IsPlayModeRunning) {
                    // Takes the first entry whose flag is true. If there is none, FirstOrDefault
                    // gives the default pair, which is caught by the check below.
                    var pair = m_AnalyseToolBarButtons.FirstOrDefault(it => it.Value == true);
                    if (pair.Equals(default(KeyValuePair<Button, bool>)) || pair.Key == null || !pair.Value) {
                        return false;
                    }

                    if (pair.Key == AnalyseButton_MaxPressureFrame || pair.Key == AnalyseButton_AvgPressureComputed || pair.Key == AnalyseButton_DiffPressureComputed) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
