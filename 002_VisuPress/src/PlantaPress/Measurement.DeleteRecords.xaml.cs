/*
 * Deletes measurement records selected on this page, either through the record web API when
 * VisuPressApp.UseDataBaseServer is set or directly on disk. On disk a parent record file may own
 * a sibling folder, named like the file without its extension, holding child record files whose
 * temporary info files name the parent. DeleteSelectedRecords asks for one confirmation, deletes
 * selected children along with their parent and, on disk, moves unselected children out next to
 * the parent and clears their link. OpenDeleteDialog also asks per parent whether its children are
 * deleted or kept, with an optional "for all" checkbox. Both collect one success flag per record
 * and rely on MoveRecordAndInfoFile and CreateAlternateFileNameForExistingFile, which picks an
 * unused file name so moves avoid existing files; a separate property reports whether play mode
 * shows a computed analysis frame.
 */
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage
    {

        #region Page data widget

        /// <summary>
        /// Löscht die übergebenen Messwerten aus der Messwertliste.
        /// </summary>
        /// <param name="lstDataRecordInfoToDelete">DataRecordInfo- Objekt..</param>
        /// <param name="showProgress">Flag, ob ein Fortschrittsdialog angezeigt werden soll. </param>
        /// <param name="waitScreenCtrl">Optional: Ein spezieller WaitScreen der lokal für den Vorgang aktiviert werden soll. </param>
        private async Task<bool> DeleteSelectedRecords(List<RecordInfoCore> lstDataRecordInfoToDelete, bool showProgress = false, WaitScreenCtrl waitScreenCtrl = null)
        {
            // A null list yields false, while an empty list yields true because nothing is left
            // undeleted; OpenDeleteDialog uses the same convention.
            if (lstDataRecordInfoToDelete == null)
            {
                return false;
            }

            if (lstDataRecordInfoToDelete.Count == 0)
            {
                return true;
            }

            // One flag per input index, all starting false; the result returned at the end comes
            // from IfAll(true) over these flags. A parent's pass can set the flag of a selected
            // child at a later index before the loop reaches it.
            bool[] arrRecordsDeleted = new bool[lstDataRecordInfoToDelete.Count];

            try
            {
                // Exposes the caller's local wait screen to the rest of the page while the
                // deletion runs; the finally block resets it to null on every exit path, including
                // the early return false.
                RecordListWaitScreenCtrl = waitScreenCtrl;

                // Last percentage sent to the progress display, so an update is only pushed when
                // the integer percentage actually rises.
                int perc = 0;
                int completeRecordsCount = lstDataRecordInfoToDelete.Count;

                // The progress message is first formatted with 0 percent; with a supplied
                // waitScreenCtrl it appears on that element, otherwise on the page-wide wait
                // screen.
                if (showProgress)
                {
                    if (waitScreenCtrl != null)
                    {
                        await ShowElementWaitScreen(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), 0));
                    }
                    else
                    {
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageDeleteRecordList"), 0));
                    }
                }

                // Set only by the dialog on the first iteration and kept for the whole loop, so
                // one answer applies to every record in the list.
                MessageBoxResult dlgDeleteRecordsRes = MessageBoxResult.None;

                for (int i = 0; i < lstDataRecordInfoToDelete.Count; i++)
                {
                    // Skips entries that an earlier parent already deleted as its child, so they
                    // are not deleted a second time.
                    if (arrRecordsDeleted[i] == false)
                    {
                        RecordInfoCore currentDataRecordInfo = lstDataRecordInfoToDelete[i];

                        // A null entry keeps its flag false, so the overall result cannot report
                        // full success. If the first entry is null, no dialog is shown, the answer
                        // stays None and the next record makes the method return false with
                        // nothing deleted.
                        if (currentDataRecordInfo == null)
                        {
                            arrRecordsDeleted[i] = false;
                            continue;
                        }

                        // The owner is resolved from the record's account number and cast to
                        // HumanPatientData; any exception here, for example from a failed cast,
                        // ends in the catch below and leaves the remaining flags false.
                        Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(currentDataRecordInfo.AccountNumber);
                        HumanPatientData recordOwner = (HumanPatientData)(CurrentMasterDataCollection.GetDataById(customerId));
                        string patientAccountNumber = recordOwner.AccountNumber;

                        // Only the first record triggers the confirmation, so the owner named in
                        // the dialog is the owner of the first record in the list.
                        if (i == 0)
                        {
                            string recordDateTimeString = "?";
                            // The original timestamp is preferred for the dialog text; the record
                            // start time is the fallback, both converted to local time.
                            if (currentDataRecordInfo.OriginalTimeStamp.HasValue)
                            {
                                recordDateTimeString = currentDataRecordInfo.OriginalTimeStamp.Value.AsLocalTime().AsTimestampString(false);
                            }
                            else
                            {
                                recordDateTimeString = currentDataRecordInfo.RecordStart.AsLocalTime().AsTimestampString(false);
                            }

                            MessageDialog QueryDeleteRecordDialog = null;
                            // A single record is described by its timestamp, several records only
                            // by their count, each together with the owner's name and birth date.
                            if (lstDataRecordInfoToDelete.Count == 1)
                            {
                                QueryDeleteRecordDialog = new MessageDialog(string.Format(
                                    GetPageStringResource("QueryDeleteRecordDialogText"),
                                    new object[]
                                    {
                                    recordDateTimeString,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString
                                    }),
                                    GetPageStringResource("QueryDeleteRecordDialogTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.None,
                                    MessageBoxResult.None);
                            }
                            else
                            {
                                QueryDeleteRecordDialog = new MessageDialog(string.Format(
                                    GetPageStringResource("QueryDeleteMultipleRecordDialogText"),
                                    new object[]
                                    {
                                    lstDataRecordInfoToDelete.Count,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString
                                    }),
                                    GetPageStringResource("QueryDeleteMultipleRecordDialogTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.None,
                                    MessageBoxResult.None);
                            }

                            // The dialog is built with OK and no icon, then switched here to
                            // Yes/No with a question icon and Yes as the default button.
                            QueryDeleteRecordDialog.DialogButtons = MessageBoxButton.YesNo;
                            QueryDeleteRecordDialog.DialogIcon = MessageBoxImage.Question;
                            QueryDeleteRecordDialog.DefaultButton = MessageBoxResult.Yes;
                            dlgDeleteRecordsRes = await QueryDeleteRecordDialog.ShowAsync(false);
                        }

                        // Any answer other than Yes, including a closed dialog, reaches the early
                        // return false further down; since the dialog only appears at index 0,
                        // nothing has been deleted by then.
                        if (dlgDeleteRecordsRes == MessageBoxResult.Yes)
                        {
                            // Delete the record
                            if (VisuPressApp.UseDataBaseServer)
                            {
                                // Delete the record from server
                                string currRecId = currentDataRecordInfo.Id;

                                // Server mode, parent record: its child list is fetched first, and
                                // only children that are also in the selection are deleted and
                                // marked; unselected children are not touched by this code.
                                if (currentDataRecordInfo.IsChildRecord == false)
                                {
                                    // Delete all child records
                                    List<RecordShortInfo> lstChildRecords = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(patientAccountNumber, currRecId);
                                    if (lstChildRecords != null)
                                    {
                                        foreach (RecordShortInfo childRecInfo in lstChildRecords)
                                        {
                                            // Matches the server child Id against the selected
                                            // records so the child's own flag is set by this
                                            // deletion.
                                            int indexChildRec = lstDataRecordInfoToDelete.FindIndex(it => it.Id == childRecInfo.Id);
                                            if (indexChildRec >= 0)
                                            {
                                                arrRecordsDeleted[indexChildRec] = await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerChildRecordAsync(patientAccountNumber, currRecId, childRecInfo.Id);
                                            }
                                        }
                                    }

                                    // The record itself
                                    arrRecordsDeleted[i] = await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerRecordAsync(patientAccountNumber, currRecId);
                                }
                                else
                                {
                                    // A single child record should be deleted
                                    arrRecordsDeleted[i] = await VisuPressApp.RecordDataWebAPIClient.Http_DeleteCustomerChildRecordAsync(recordOwner.AccountNumber, currentDataRecordInfo.ParentRecordId, currRecId);
                                }
                            }
                            else
                            {
                                // Local mode; here currRecId becomes the full path of the parent
                                // record file rather than an Id.
                                List<string> lstChildRecordFiles = new List<string>();
                                if (currentDataRecordInfo.IsChildRecord == false)
                                {
                                    // Delete all files (childs) in the folder
                                    string currRecId = Path.Combine(recordOwner.DataFolderPath, currentDataRecordInfo.RecordFile);
                                    // The child folder sits beside the record file and has its
                                    // name without extension, e.g. DataFolderPath "Data\P1" and
                                    // RecordFile "rec1.ext" give "Data\P1\rec1.ext" and the child
                                    // folder "Data\P1\rec1".
                                    string strChildRecordFilepath = Path.Combine(Path.GetDirectoryName(currRecId), Path.GetFileNameWithoutExtension(currRecId));
                                    // Only record data files directly in that folder count as
                                    // children; subfolders are not searched.
                                    lstChildRecordFiles = FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                                    // If the helper returns null, the parent is not deleted and
                                    // its flag stays false.
                                    if (lstChildRecordFiles != null)
                                    {
                                        // The parent is deleted first; its children are only
                                        // handled when that deletion reports success.
                                        arrRecordsDeleted[i] = await DeleteRecordAndInfoFile(patientAccountNumber + "/" + currRecId);
                                        if (arrRecordsDeleted[i])
                                        {
                                            // Parent record successfully deleted!
                                            // Delete all child records which belongs to deleted parent record
                                            foreach (string childRecFile in lstChildRecordFiles)
                                            {
                                                // A child's Id is taken from its file name without
                                                // extension and compared with the Ids of the
                                                // selected records.
                                                string childRecId = Path.GetFileNameWithoutExtension(childRecFile);
                                                int indexChildRec = lstDataRecordInfoToDelete.FindIndex(it => it.Id == childRecId);
                                                if (indexChildRec >= 0)
                                                {
                                                    // Child record itself is selected
                                                    // Build a relative path to the RecordInfo TMP File in child record folder
                                                    string childRecordTmpInfoFilePath = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                                    // Load the TMP file and check if it's the right one!
                                                    if (File.Exists(childRecordTmpInfoFilePath))
                                                    {
                                                        // The temporary info file beside the child decides
                                                        // whether it belongs to this parent; a missing or
                                                        // unreadable info file leaves the child untouched
                                                        // and, if selected, its flag false.
                                                        RecordInfo tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(childRecordTmpInfoFilePath);
                                                        if (tmpChildRecordInfo != null)
                                                        {
                                                            // The stored parent file name is compared
                                                            // case-insensitively with the parent's full path, so
                                                            // only children recorded with exactly that path are
                                                            // deleted.
                                                            if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower())
                                                            {
                                                                // Now delete the child record, because it was deleted too in the above list (selected to delete)
                                                                arrRecordsDeleted[indexChildRec] = await DeleteRecordAndInfoFile(childRecFile);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Child record itself is not selected
                                                    // Build a relative path to the RecordInfo TMP File in child record folder
                                                    string childRecordTmpInfoFilePath = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                                    // Load the TMP file and check if it's the right one!
                                                    if (File.Exists(childRecordTmpInfoFilePath))
                                                    {
                                                        // Unselected child: the same ownership check is made
                                                        // before the child is detached from the deleted
                                                        // parent.
                                                        RecordInfo tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(childRecordTmpInfoFilePath);
                                                        if (tmpChildRecordInfo != null)
                                                        {
                                                            if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower())
                                                            {
                                                                // Move the child record to the same location as the parent record
                                                                string newFolder = Path.GetDirectoryName(currRecId);
                                                                // The target name for the child's info file is
                                                                // chosen before the move, adding a numeric suffix
                                                                // when a file of that name already exists there.
                                                                string newTmpInfoPath = CreateAlternateFileNameForExistingFile(Path.Combine(newFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(childRecFile)));
                                                                // Only after the record and its info file have been
                                                                // moved is the parent link cleared and the info
                                                                // saved at the new location.
                                                                if (await MoveRecordAndInfoFile(childRecFile, newFolder))
                                                                {
                                                                    // Remove the binding between the child record and the parent record (which is now deleted)
                                                                    tmpChildRecordInfo.ParentRecordFileName = "";
                                                                    await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, newTmpInfoPath);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Delete a single child Record
                                    string parentFolder = Path.Combine(recordOwner.DataFolderPath, Path.GetFileNameWithoutExtension(currentDataRecordInfo.ParentRecordFileName)); // The name of the parent folder is without extension!
                                    string childRecordFilepath = Path.Combine(parentFolder, currentDataRecordInfo.RecordFile);

                                    string childRPInfoPath = Path.Combine(parentFolder, Path.GetFileNameWithoutExtension(childRecordFilepath) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                    // The child is deleted only when its temporary info file
                                    // exists and loads; otherwise its flag stays false.
                                    if (File.Exists(childRPInfoPath))
                                    {
                                        RecordInfo childRInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(childRPInfoPath);
                                        if (childRInfo != null)
                                        {
                                            arrRecordsDeleted[i] = await DeleteRecordAndInfoFile(childRecordFilepath);
                                        }
                                    }
                                }
                            }

                            if (showProgress)
                            {
                                // Integer percentage of records handled before this one; with 4
                                // records the values are 0, 25, 50 and 75, so the loop never
                                // reports 100.
                                int currPerc = 100 * i / completeRecordsCount;
                                if (currPerc > perc)
                                {
                                    await ShowDeleteRecordsPercent(currPerc);
                                    // The short delay yields after each update so the new
                                    // percentage can be displayed before the next deletion starts.
                                    await Task.Delay(1);
                                }
                                perc = currPerc;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown; flags set before the failure still
                // decide the result, unset ones stay false.
                await Logger.LogExceptionAsync("DeleteSelectedRecords() failed unexpected!", exc);
            }
            finally
            {
                // Hide the wait screen
                if (showProgress)
                {
                    // Hides whichever wait screen was shown at the start, matching the branch
                    // chosen there.
                    if (waitScreenCtrl != null)
                    {
                        HideElementWaitScreen(waitScreenCtrl, false);
                    }
                    else
                    {
                        HideWaitScreen(false);
                    }

                }

                RecordListWaitScreenCtrl = null;
            }

            // The overall result is derived from the collected per-record flags.
            return arrRecordsDeleted.IfAll(true);
        }

        /// <summary>
        /// Öffnet den Dialog zum Löschen von Datensätzen.
        /// </summary>
        /// <param name="lstDataRecordInfoToDelete">DataRecordInfo- Objekt.</param>
        private async Task<bool> OpenDeleteDialog(List<RecordInfoCore> lstDataRecordInfoToDelete)
        {
            // Same null and empty handling as DeleteSelectedRecords: null gives false, an empty
            // list gives true.
            if (lstDataRecordInfoToDelete == null)
            {
                return false;
            }

            if (lstDataRecordInfoToDelete.Count == 0)
            {
                return true;
            }

            bool[] arrRecordsDeleted = new bool[lstDataRecordInfoToDelete.Count];

            try
            {
                // Set from the checkbox of the child-records dialog; once true, that dialog is no
                // longer shown and its last answer is reused for the remaining records.
                bool doForAll = false;

                // Both answers persist across iterations: the record answer is only asked at index
                // 0, and the child answer keeps the value of the last dialog shown, or None if
                // none was shown yet.
                MessageBoxResult dlgDeleteRecordsRes = MessageBoxResult.None;
                MessageBoxResult dlgDeleteChildsRes = MessageBoxResult.None;

                // Unlike DeleteSelectedRecords, entries are not skipped when handled earlier; each
                // non-null entry is processed in list order.
                for (int i = 0; i < lstDataRecordInfoToDelete.Count; i++)
                {
                    RecordInfoCore currentDataRecordInfo = lstDataRecordInfoToDelete[i];

                    if (currentDataRecordInfo == null)
                    {
                        arrRecordsDeleted[i] = false;
                        continue;
                    }

                    Guid customerId = VisuPressMainWindow.GetCustomerIdByAccountNumber(currentDataRecordInfo.AccountNumber);
                    HumanPatientData recordOwner = (HumanPatientData)(CurrentMasterDataCollection.GetDataById(customerId));
                    // Computed for every record because it also appears in the child-records
                    // dialog, not only in the first confirmation.
                    string recordDateTimeString = "?";
                    if (currentDataRecordInfo.OriginalTimeStamp.HasValue)
                    {
                        recordDateTimeString = currentDataRecordInfo.OriginalTimeStamp.Value.AsLocalTime().AsTimestampString(false);
                    }
                    else
                    {
                        recordDateTimeString = currentDataRecordInfo.RecordStart.AsLocalTime().AsTimestampString(false);
                    }

                    // The first record alone triggers the confirmation; its answer governs every
                    // later record.
                    if (i == 0)
                    {
                        MessageDialog QueryDeleteRecordDialog = null;
                        if (lstDataRecordInfoToDelete.Count == 1)
                        {
                            QueryDeleteRecordDialog = new MessageDialog(string.Format(
                                GetPageStringResource("QueryDeleteRecordDialogText"),
                                new object[]
                                {
                                    recordDateTimeString,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString
                                }),
                                GetPageStringResource("QueryDeleteRecordDialogTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
                        }
                        else
                        {
                            QueryDeleteRecordDialog = new MessageDialog(string.Format(
                                GetPageStringResource("QueryDeleteMultipleRecordDialogText"),
                                new object[]
                                {
                                    lstDataRecordInfoToDelete.Count,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString
                                }),
                                GetPageStringResource("QueryDeleteMultipleRecordDialogTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
                        }

                        QueryDeleteRecordDialog.DialogButtons = MessageBoxButton.YesNo;
                        QueryDeleteRecordDialog.DialogIcon = MessageBoxImage.Question;
                        QueryDeleteRecordDialog.DefaultButton = MessageBoxResult.Yes;
                        dlgDeleteRecordsRes = await QueryDeleteRecordDialog.ShowAsync(false);
                    }

                    if (dlgDeleteRecordsRes == MessageBoxResult.Yes)
                    {
                        // Check if record has a childs
                        string customerId_ = recordOwner.AccountNumber;
                        // Holds server child Ids in database mode and child file paths in local
                        // mode; it stays empty for child records, which therefore never get the
                        // child dialog.
                        List<string> lstChildRecordFiles = new List<string>();
                        string strChildRecordFilepath = "";

                        // Means the record Id in server mode and the full path of the record file
                        // in local mode; it is later joined to the account number to form the
                        // argument of DeleteRecordAndInfoFile.
                        string currRecId;
                        if (VisuPressApp.UseDataBaseServer)
                        {
                            currRecId = currentDataRecordInfo.Id;

                            if (currentDataRecordInfo.IsChildRecord == false)
                            {
                                // Collect all child records
                                List<RecordShortInfo> lstChildRecords = await VisuPressApp.RecordDataWebAPIClient.Http_GetCustomerChildRecordListAsync(recordOwner.AccountNumber, currRecId);
                                if (lstChildRecords != null)
                                {
                                    foreach (RecordShortInfo recShortInfo in lstChildRecords)
                                    {
                                        lstChildRecordFiles.Add(recShortInfo.Id);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A child record lives in its parent's folder, named after the parent
                            // file without extension; a parent record lives directly in the
                            // owner's data folder.
                            currRecId = currentDataRecordInfo.IsChildRecord
                                ? Path.Combine(recordOwner.DataFolderPath, Path.GetFileNameWithoutExtension(currentDataRecordInfo.ParentRecordFileName), currentDataRecordInfo.RecordFile)
                                : Path.Combine(recordOwner.DataFolderPath, currentDataRecordInfo.RecordFile);
                            // The folder that would hold children of this record, e.g.
                            // "Data\P1\rec1.ext" gives "Data\P1\rec1".
                            strChildRecordFilepath = Path.Combine(Path.GetDirectoryName(currRecId), Path.GetFileNameWithoutExtension(currRecId));

                            if (currentDataRecordInfo.IsChildRecord == false)
                            {
                                // Collect all files (childs) in the folder
                                lstChildRecordFiles = FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*" + GeneralSettings.GetVisuPressRecordDataFileExtension(), SearchOption.TopDirectoryOnly);
                            }
                        }

                        // The child dialog is only needed when children exist and "for all" has
                        // not been checked earlier.
                        if (doForAll == false && lstChildRecordFiles.Count > 0)
                        {
                            MessageDialogEx QueryDeleteChildRecordDialog = new MessageDialogEx(string.Format(
                                GetPageStringResource("QueryDeleteChildRecordDialogText"),
                                new object[]
                                {
                                    recordDateTimeString,
                                    recordOwner.GivenName,
                                    recordOwner.FamilyName,
                                    recordOwner.DateOfBirthShortString
                                }),
                                GetPageStringResource("QueryDeleteChildRecordDialogTitle"),
                                MessageBoxButton.OK,
                                MessageBoxImage.None,
                                MessageBoxResult.None);
                            // The Yes and No buttons are relabelled to mean deleting the children
                            // or keeping them.
                            QueryDeleteChildRecordDialog.ButtonYesText = GetPageStringResource("QueryDeleteChildRecordDialog_DeleteChildRecordsButtonLabel");
                            QueryDeleteChildRecordDialog.ButtonNoText = GetPageStringResource("QueryDeleteChildRecordDialog_KeepChildRecordsButtonLabel");

                            QueryDeleteChildRecordDialog.DialogButtons = MessageBoxButton.YesNo;
                            QueryDeleteChildRecordDialog.DialogIcon = MessageBoxImage.Question;
                            QueryDeleteChildRecordDialog.DefaultButton = MessageBoxResult.Yes;
                            // The "for all" checkbox is only offered when more than one record is
                            // being deleted, starting unchecked.
                            if (lstDataRecordInfoToDelete.Count > 1)
                            {
                                QueryDeleteChildRecordDialog.CheckboxChecked = false;
                                QueryDeleteChildRecordDialog.ShowCheckbox = true;
                                QueryDeleteChildRecordDialog.CheckboxText = GetPageStringResource("QueryHandling_ForAllChildRecords");
                            }

                            dlgDeleteChildsRes = await QueryDeleteChildRecordDialog.ShowAsync(false);
                            // The checkbox state is read after the dialog closes and decides
                            // whether later records are asked again.
                            doForAll = QueryDeleteChildRecordDialog.CheckboxChecked;
                        }

                        // Yes from the child dialog: the record is deleted together with its
                        // children.
                        if (dlgDeleteChildsRes == MessageBoxResult.Yes)
                        {
                            // Delete record and all of his childs
                            if (VisuPressApp.UseDataBaseServer)
                            {
                                // Delete the record from server
                                if (await DeleteRecordAndInfoFile($"{customerId_}/{currRecId}/*") == false)
                                {
                                    // A failed deletion is reported to the user only; the record's
                                    // flag is still set true further down.
                                    MessageDialog dlgError_ = new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"));
                                    await dlgError_.ShowAsync(false);
                                }
                                else
                                {
                                    if (VisuPressApp.UseDataBaseServer)
                                    {
                                        // Runs only after a successful server deletion.
                                        await CleanUpDataBase(true, true);
                                    }
                                }
                            }
                            else
                            {
                                // Delete record and all child records in the folder
                                if (await DeleteRecordAndInfoFile($"{customerId_}/{currRecId}"))
                                {
                                    // Successfully deleted
                                    foreach (string childRecFile in lstChildRecordFiles)
                                    {
                                        // Build a relative path to the RecordInfo TMP File in child record folder
                                        string tmpRecordInfoFilePath = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                        // A child is deleted only if its info file exists, loads
                                        // and names this parent's path, compared
                                        // case-insensitively.
                                        if (File.Exists(tmpRecordInfoFilePath))
                                        {
                                            RecordInfo recordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(tmpRecordInfoFilePath);
                                            if (recordInfo != null)
                                            {
                                                if (recordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower())
                                                {
                                                    await DeleteRecordAndInfoFile(childRecFile);
                                                }
                                            }
                                        }
                                    }

                                    // Delete the record folder if he is empty
                                    if (FileAndFolderHelper.GetDirectories(strChildRecordFilepath, "*", SearchOption.TopDirectoryOnly).Count == 0 &&
                                        FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*.*", SearchOption.AllDirectories).Count == 0)
                                    {
                                        try
                                        {
                                            // A failure to delete the empty folder is ignored,
                                            // since the records themselves are already gone.
                                            Directory.Delete(strChildRecordFilepath, true);
                                        }
                                        catch (Exception)
                                        {
                                            // Not important if delete fail!
                                        }
                                    }
                                }
                                else
                                {
                                    MessageDialog dlgError_ = new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"));
                                    await dlgError_.ShowAsync(false);
                                }
                            }
                        }
                        else if (dlgDeleteChildsRes == MessageBoxResult.No || dlgDeleteChildsRes == MessageBoxResult.None)
                        {
                            // Delete only the parent record
                            if (VisuPressApp.UseDataBaseServer)
                            {
                                if (await DeleteRecordAndInfoFile($"{customerId_}/{currRecId}") == false)
                                {
                                    MessageDialog dlgError_ = new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"));
                                    await dlgError_.ShowAsync(false);
                                }
                                else
                                {
                                    if (VisuPressApp.UseDataBaseServer)
                                    {
                                        await CleanUpDataBase(true, true);
                                    }
                                }
                            }
                            else
                            {
                                // In local mode a failed parent deletion is reported, but its
                                // children are still moved out and detached afterwards.
                                if (await DeleteRecordAndInfoFile($"{customerId_}/{currRecId}") == false)
                                {
                                    MessageDialog dlgError_ = new ErrorMessageDialog(GetPageStringResource("DeleteRecordFailedDialogText"), GetPageStringResource("DeleteRecordFailedDialogTitle"));
                                    await dlgError_.ShowAsync(false);
                                }

                                // Move childs together with their infos out of the record folder
                                foreach (string childRecFile in lstChildRecordFiles)
                                {
                                    // Each child's info file is expected in the child folder,
                                    // named after the child file without extension plus the
                                    // temporary info extension.
                                    string childRecordTmpInfoFilePath = Path.Combine(strChildRecordFilepath, Path.GetFileNameWithoutExtension(childRecFile) + GeneralSettings.GetVisuPressRecordDataTmpInfoFileExtension());
                                    // Load the TMP file and check if it's the right one!
                                    if (File.Exists(childRecordTmpInfoFilePath))
                                    {
                                        RecordInfo tmpChildRecordInfo = await RecordInfo.LoadRecordDataTmpInfoAsync<RecordInfo>(childRecordTmpInfoFilePath);
                                        if (tmpChildRecordInfo != null)
                                        {
                                            // Only children whose stored parent path matches this
                                            // record are moved; others stay in the folder, which
                                            // then keeps it from being deleted.
                                            if (tmpChildRecordInfo.ParentRecordFileName.ToLower() == currRecId.ToLower())
                                            {
                                                // Move the child record to the same location as the parent record
                                                string newFolder = Path.GetDirectoryName(currRecId);
                                                // The info file's target name is chosen before the
                                                // move and gets a numeric suffix if that name is
                                                // already taken in the parent's directory.
                                                string newTmpInfoPath = CreateAlternateFileNameForExistingFile(Path.Combine(newFolder, RecordInfo.GetTmpInfoFilenameForStorageFile(childRecFile)));
                                                if (await MoveRecordAndInfoFile(childRecFile, newFolder))
                                                {
                                                    // Remove the binding between the child record and the parent record
                                                    tmpChildRecordInfo.ParentRecordFileName = "";
                                                    // Clearing ParentRecordFileName turns the moved
                                                    // child into a standalone record; the info is
                                                    // written at the path chosen above.
                                                    await RecordInfo.SaveRecordDataTmpInfoAsync<RecordInfo>(tmpChildRecordInfo, newTmpInfoPath);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Delete the record folder if he is empty
                                if (FileAndFolderHelper.GetDirectories(strChildRecordFilepath, "*", SearchOption.TopDirectoryOnly).Count == 0 &&
                                    FileAndFolderHelper.GetFilesWith(strChildRecordFilepath, "*.*", SearchOption.AllDirectories).Count == 0)
                                {
                                    try
                                    {
                                        Directory.Delete(strChildRecordFilepath, true);
                                    }
                                    catch (Exception)
                                    {
                                        // Not important if delete fail!
                                    }
                                }
                            }
                        }

                        // Set once the Yes branch finishes without an exception; failed deletions
                        // show up only in the error dialogs, not in this flag.
                        arrRecordsDeleted[i] = true;
                    }
                    else if (dlgDeleteRecordsRes == MessageBoxResult.No)
                    {
                        arrRecordsDeleted[i] = false;
                    }
                    else
                    {
                        arrRecordsDeleted[i] = false;
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown; entries not reached keep their false
                // flag.
                await Logger.LogExceptionAsync("OpenDeleteDialog() failed unexpected!", exc);
            }

            return arrRecordsDeleted.IfAll(true);
        }

        /// <summary>
        /// Verschiebt eine Datei in ein anderes Verzeichnis.
        /// </summary>
        /// <param name="filepathRecord">Der Dateipfad.</param>
        /// <param name="folderToMove">Das Verzeichnis.</param>
        private async Task<bool> MoveRecordAndInfoFile(string filepathRecord, string folderToMove)
        {
            // A null or empty source path or target folder returns false without touching the file
            // system.
            if (filepathRecord == null)
            {
                return false;
            }

            if (filepathRecord == "")
            {
                return false;
            }

            if (folderToMove == null)
            {
                return false;
            }

            if (folderToMove == "")
            {
                return false;
            }

            try
            {
                // The record keeps its file name in the target folder, with a numeric suffix added
                // if that name is already taken.
                string newFilepath = Path.Combine(folderToMove, Path.GetFileName(filepathRecord));
                newFilepath = CreateAlternateFileNameForExistingFile(newFilepath);
                File.Move(filepathRecord, newFilepath);

                // Check if the file has moved successfull
                if (File.Exists(newFilepath) && File.Exists(filepathRecord) == false)
                {
                    // The info file is looked up in the record's original directory under the name
                    // derived from the record file.
                    string recordTmpInfoPath = RecordInfo.GetTmpInfoFilenameForStorageFile(filepathRecord);

                    string newFilepath_ = Path.Combine(Path.GetDirectoryName(filepathRecord), recordTmpInfoPath);
                    string targetFilepath_ = Path.Combine(folderToMove, recordTmpInfoPath);
                    // The info file also gets a free name in the target folder, chosen
                    // independently of the record's name.
                    targetFilepath_ = CreateAlternateFileNameForExistingFile(targetFilepath_);
                    File.Move(newFilepath_, targetFilepath_);

                    return true;
                }
                else
                {
                    // A failed check shows an error dialog and leads to false without moving the
                    // info file.
                    MessageDialog dlgError_ = new ErrorMessageDialog(GetPageStringResource("MoveRecordFailedDialogText"), GetPageStringResource("MoveRecordFailedDialogTitle"));
                    await dlgError_.ShowAsync(false);
                }
            }
            catch (Exception exc)
            {
                // Exceptions from either move are logged and lead to false; if the info move
                // throws, the record file has already been moved.
                await Logger.LogExceptionAsync("DeleteRecordAndInfoFile(...) failed!", exc);
            }

            return false;
        }

        /// <summary>
        /// Erstellt aus dem übergebenen Dateinamen einen alternativen Dateinamen.
        /// </summary>
        /// <param name="filepathExist">Der Dateipfad.</param>
        private string CreateAlternateFileNameForExistingFile(string filepathExist)
        {
            // Null and empty paths are returned unchanged without touching the file system.
            if (filepathExist == null)
            {
                return filepathExist;
            }

            if (filepathExist == "")
            {
                return filepathExist;
            }

            string result = filepathExist;
            try
            {
                // The suffix always starts at 2 and is applied to the original name, e.g. an
                // existing "Data\a.rec" gives "Data\a_2.rec", then "Data\a_3.rec" if that one
                // exists too.
                int postfix = 2;
                while (File.Exists(result))
                {
                    // If the counter reaches int.MaxValue, the original path is returned even
                    // though that file exists.
                    if (postfix == int.MaxValue)
                    {
                        return filepathExist;
                    }

                    result = Path.Combine(Path.GetDirectoryName(filepathExist), $"{Path.GetFileNameWithoutExtension(filepathExist)}_{postfix.ToString()}{Path.GetExtension(filepathExist)}");
                    postfix++;
                }
            }
            catch (Exception exc)
            {
                // The method is synchronous, so the logging task is started but not awaited; the
                // name reached so far is still returned.
                Logger.LogExceptionAsync("CreateAlternateFileNameForExistingFile(...) failed!", exc);
            }

            return result;
        }
        #endregion

        #region Analyse Buttons integration with Play_Mode

        /// <summary>
        /// True only in play mode when the first analyse toolbar button flagged true is the max
        /// pressure frame, the average computed or the difference computed button.
        /// </summary>
        public bool IsAnalyseComputedFrameShown
        {
            get
            {
                if (IsPlayModeRunning)
                {
                    // FirstOrDefault yields the default pair, with a null key and false, when no
                    // button is flagged; the check below turns that case into false.
                    KeyValuePair<Button, bool> kvp = m_AnalyseToolBarButtons.FirstOrDefault(it => it.Value == true);
                    if (kvp.Equals(default(KeyValuePair<Button, bool>)) || kvp.Key == null || kvp.Value == false)
                    {
                        return false;
                    }

                    if (kvp.Key == AnalyseButton_MaxPressureFrame || kvp.Key == AnalyseButton_AvgPressureComputed || kvp.Key == AnalyseButton_DiffPressureComputed)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion
    }
}
