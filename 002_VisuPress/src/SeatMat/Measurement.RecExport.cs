/*
 * Builds a record-data export for a list of seat-mat record entries and lets the user save it
 * through a file dialog. Each entry is resolved to its patient. It is then loaded either from the
 * web API, when a database server is in use and found, or from the patient's data folder. It is
 * passed to an export call that returns an archive path, and that path feeds the next record's
 * call. Per-record success is kept in a Boolean array, and any failed slot ends the run with an
 * error dialog instead of the save step. A wait screen is shown throughout, and a finally block
 * removes a temporary export folder and hides the wait screen on every path that entered the try
 * block.
 */
#region Using directives

using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;

#endregion

namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase
	{
        /// <summary>
        /// Returns true after a successful save, after a cancelled save dialog, or for an empty
        /// list. Returns false for a null list, a failed record, a failed copy or a caught
        /// exception. A non-null waitScreenCtrl selects an element-level wait screen; null selects
        /// the page wait screen.
        /// </summary>
        private async Task<bool> ExportRecRecordDataAsync(List<RecordInfoCore> lstDataRecordInfoToExport, WaitScreenCtrl waitScreenCtrl)
        {
            #region Sanity Checks

            // Make sure that we have something to export
            if (lstDataRecordInfoToExport == null)
            {
                return false;
            }
            // A null list yields false but an empty one yields true, since nothing to export
            // counts as success. Both return before the try block, so no wait screen appears and
            // the finally cleanup does not run.
            if (lstDataRecordInfoToExport.Count == 0)
            {
                return true;
            }

            #endregion

            // One slot per input record, indexed by intRecordNumber - 1. Slots start as false, so
            // a record whose branch never assigns its slot counts as failed.
            Boolean[] arrayHandledExports = new Boolean[lstDataRecordInfoToExport.Count];
            try
            {
                try
                {
                    if (waitScreenCtrl != null)
                    {
                        await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_CreatingExport"));
                    }
                    else
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"));
                    }

                    // strSourceFilePath holds the path returned by the most recent export call and
                    // is carried through every iteration; after the loop it is the file copied to
                    // the location the user picks.
                    String strSourceFilePath = null;
                    String strTargetFilePath = null;

                    // bUseTrendlines and exportType (Pdf) are fixed for every record and passed
                    // unchanged to both export calls.
                    Boolean bUseTrendlines = true;

                    Int32 intNumberOfRecordsToExport = lstDataRecordInfoToExport.Count;
                    // intRecordNumber is 1-based and advanced on every path, including skipped
                    // null entries, so it stays aligned with the array and with the progress
                    // count.
                    Int32 intRecordNumber = 1;
                    Boolean bRecordIsChildRecord;

                    // The suggested name for the save dialog, also the name a local export starts
                    // its archive under; colons, dots and spaces are stripped from the timestamp
                    // so it forms a valid file name.
                    strTargetFilePath = "VisuPress RecordData Export " + DateTime.Now.AsTimestampString(false).Replace(":", "").Replace(".", "").Replace(" ", "_") + this.GeneralSettings.GetVisuPressArchivDataFileExtension();
                    strTargetFilePath = RegexUtil.RgxFilterInvalidFileName.Replace(strTargetFilePath, "");

                    // Both flags live across iterations. bExportChildRecordsAsWell keeps the last
                    // dialog answer for later records, and once bUseForAllChildRecords is true the
                    // child-record dialog is not shown again. The server branch changes neither,
                    // so bExportChildRecordsAsWell stays false there.
                    bool bUseForAllChildRecords = false;
                    bool bExportChildRecordsAsWell = false;

                    foreach (RecordInfoCore recordDataToExport in lstDataRecordInfoToExport)
                    {
                        // Reset for each record; only the server branch can set it to true.
                        bRecordIsChildRecord = false;

                        if (recordDataToExport == null)
                        {
                            arrayHandledExports[intRecordNumber - 1] = false;
                            intRecordNumber += 1;
                            continue;
                        }

                        // If the looked-up master data is not HumanPatientData, the cast throws
                        // InvalidCastException. A null result throws on the next line. Both land
                        // in the outer catch, which logs and ends with false.
                        MasterDataComponents.HumanPatientData hPatData = (MasterDataComponents.HumanPatientData)CurrentMasterDataCollection.GetDataById(VisuPressMainWindow.GetCustomerIdByAccountNumber(recordDataToExport.AccountNumber));

                        string customerId = hPatData.AccountNumber;
                        string recordId = recordDataToExport.Id;

                        // recordPath is read only by the local branch.
                        string recordPath = Path.Combine(hPatData.DataFolderPath, recordDataToExport.RecordFile);

                        VisuPressExportType exportType = VisuPressExportType.Pdf;

                        if (this.VisuPressApp.UseDataBaseServer && this.VisuPressApp.IsDataBaseServerFound)
                        {
                            // The master-data export runs only while intRecordNumber is 1, using
                            // the first record's patient. If the first entry is null, the continue
                            // above has already moved the counter to 2, so this call never runs,
                            // strSourceFilePath stays null and every server-mode slot stays false.
                            if (intRecordNumber == 1)
                            {
                                strSourceFilePath = await CurrentMasterDataCollection.ExportDataAsync(new List<Guid>() { hPatData.Id });
                            }

                            // A null path skips the record and leaves its slot false. The null can
                            // come from the master-data export or from an earlier record's export
                            // call.
                            if (strSourceFilePath != null)
                            {
                                // The record is fetched by the key "account/id"; account "A7" and
                                // record "R3" give "A7/R3".
                                PlantaPressDataRecord recordToExport = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(customerId + "/" + recordId);

                                if (recordToExport != null)
                                {
                                    #region New markup question - exporting child records

                                    // A child record is flagged only when its parent is not itself
                                    // in the export list, found by comparing StaticParentRecordId
                                    // with the listed Ids.
                                    if (recordToExport.IsChildRecord && !lstDataRecordInfoToExport.Exists(r => r.Id == recordToExport.StaticParentRecordId)) { bRecordIsChildRecord = true; }
                                    #endregion

                                    // The web lookup above used the raw id; only the export call
                                    // receives the filtered one.
                                    recordId = RegexUtil.RgxFilterInvalidFileName.Replace(recordId, "");

                                    string sourceFilePath = Path.GetFileName(strSourceFilePath);

                                    // Only the file name of the current archive path is passed.
                                    // The returned path replaces strSourceFilePath, so a null
                                    // return also makes every later server-mode record skip.
                                    strSourceFilePath = await ExportRecordDataFromWebAPIAsync<PlantaPressDataRecord>(sourceFilePath, recordToExport, recordId, exportType, bUseTrendlines, bExportChildRecordsAsWell, bRecordIsChildRecord);

                                    if (strSourceFilePath != null)
                                    {
                                        arrayHandledExports[intRecordNumber - 1] = true;
                                    }
                                    else
                                    {
                                        arrayHandledExports[intRecordNumber - 1] = false;
                                    }
                                }
                                else
                                {
                                    arrayHandledExports[intRecordNumber - 1] = false;
                                }

                                recordToExport = null;
                            }
                        }
                        else
                        {
                            // Local branch: the record is loaded from the patient's folder. A
                            // result that is not a SeatMatDataRecord, including null, becomes null
                            // through the as cast and marks the slot false.
                            MatrixSensorDataRecordBase recordDataReference = await SeatMatDataRecord.LoadRecordAsync(recordPath);

                            SeatMatDataRecord recordData = recordDataReference as SeatMatDataRecord;

                            if (recordData != null)
                            {
                                #region New markup question - exporting child records

                                //Ermitteln ob Verzeichnis Child-Aufzeichnungen enthält
                                bool bContainsChildRecords = false;
                                // Records that are children themselves are never checked for
                                // children of their own.
                                if (!recordData.IsChildRecord)
                                {
                                    // A parent's children sit in a folder named after the record
                                    // file without its extension. For a recordPath ending in
                                    // Rec01.rec, the check looks for a Rec01 folder beside it.
                                    bContainsChildRecords = Directory.Exists(Path.Combine(hPatData.DataFolderPath, Path.GetFileNameWithoutExtension(recordPath)));
                                }

                                //Nachfragen welche Aufzeichnung exportiert werden soll, wenn Parent-Aufzeichnung (also Verzeichnis mit Child-Aufzeichnungen) existiert
                                if (bContainsChildRecords && !bUseForAllChildRecords)
                                {
                                    MessageDialogEx windowShowExportChildRecordsDialog = new MessageDialogEx(GetPageStringResource("ExportChildRecordsDialogText"),
                                                         GetPageStringResource("ExportChildRecordsDialogTitle"),
                                                         MessageBoxButton.YesNo,
                                                         MessageBoxImage.Question,
                                                         MessageBoxResult.Yes);

                                    // The apply-to-all checkbox is offered only when more than one
                                    // record is exported.
                                    if (lstDataRecordInfoToExport.Count > 1)
                                    {
                                        windowShowExportChildRecordsDialog.CheckboxChecked = false;
                                        windowShowExportChildRecordsDialog.ShowCheckbox = true;
                                        windowShowExportChildRecordsDialog.CheckboxText = GetPageStringResource("QueryHandling_ForAllChildRecords");
                                    }

                                    if (MessageBoxResult.Yes == await windowShowExportChildRecordsDialog.ShowAsync())
                                    {
                                        bExportChildRecordsAsWell = true;
                                    }
                                    else
                                    {
                                        bExportChildRecordsAsWell = false;
                                    }

                                    // A checked box suppresses this dialog for every later parent
                                    // record, which then reuses the stored
                                    // bExportChildRecordsAsWell answer.
                                    bUseForAllChildRecords = windowShowExportChildRecordsDialog.CheckboxChecked;
                                }
                                #endregion

                                // Records without a RemarkList get one built from the single
                                // Remarks string. The count is 0 at that point, so the item is
                                // labelled "#1". A null or empty Remarks string leaves the new
                                // list empty.
                                if (recordData.RemarkList == null)
                                {
                                    recordData.RemarkList = new List<RemarkItem>();

                                    if (recordData.Remarks != null &&
                                        recordData.Remarks.Length > 0)
                                    {
                                        recordData.RemarkList.Add(new RemarkItem("#" + (recordData.RemarkList.Count + 1).ToString(),
                                                                                 recordData.Remarks)
                                        { CreationDateTime = recordData.TimeStamp });  // So that we keep the data record creation date rather than using DateTime.Now
                                    }
                                }

                                // On the first local record strSourceFilePath is still null, so the
                                // export call starts a new archive under the suggested name.
                                string sourceFilePath = Path.GetFileName(strSourceFilePath ?? strTargetFilePath);

                                // The entry is named by the record's file name, not its id.
                                // bRecordIsChildRecord is always false on this branch.
                                strSourceFilePath = await ExportRecordDataAsync<SeatMatDataRecord>(sourceFilePath, recordData, Path.GetFileName(recordPath), exportType, bUseTrendlines, bExportChildRecordsAsWell, bRecordIsChildRecord);

                                if (strSourceFilePath != null)
                                {
                                    arrayHandledExports[intRecordNumber - 1] = true;
                                }
                                else
                                {
                                    arrayHandledExports[intRecordNumber - 1] = false;
                                }
                            }
                            else
                            {
                                arrayHandledExports[intRecordNumber - 1] = false;
                            }
                        }


                        #region Update waiting screen message

                        // The progress text is filled with the current 1-based number and the
                        // total, for example 2 and 5 for the second of five records.
                        if (waitScreenCtrl != null)
                        {
                            await ChangeElementWaitScreenMessage(waitScreenCtrl, String.Format(GetPageStringResource("WaitScreenMsg_CreatingExportExt"), intRecordNumber, intNumberOfRecordsToExport));
                        }
                        else
                        {
                            await ChangeWaitScreenMessage(String.Format(GetPageStringResource("WaitScreenMsg_CreatingExportExt"), intRecordNumber, intNumberOfRecordsToExport));
                        }

                        #endregion

                        // Awaiting a short delay hands control back to the dispatcher between
                        // records, so the updated message can render.
                        await Task.Delay(1);

                        hPatData = null;
                        customerId = null;
                        recordId = null;
                        recordPath = null;

                        intRecordNumber += 1;

                    }

                    // IfAny is asked about false values in the per-record array. This branch shows
                    // the export-failed dialog and returns false without offering the save dialog.
                    if (Helpers.ArrayHelper.IfAny(arrayHandledExports, false))
                    {
                        //Fehlermeldung falls es Exports gibt welche nicht durchgeführt werden konnten
                        await new ErrorMessageDialog(GetPageStringResource("ExportRecFailedDialogText"),
                                                     GetPageStringResource("ExportRecFailedDialogTitle")).ShowAsync();

                        return false;
                    }
                    else
                    {
                        #region Export file with common file dialog
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        String strFolderPath = null;

                        // The dialog opens in the user's documents folder
                        // (SpecialFolder.Personal).
                        strFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        saveFileDialog.InitialDirectory = strFolderPath;

                        saveFileDialog.Title = GetPageStringResource("SaveExportRecDialogTitle");
                        saveFileDialog.Filter = GetPageStringResource("SaveExportRecDialogFilter");
                        strTargetFilePath = RegexUtil.RgxFilterInvalidFileName.Replace(strTargetFilePath, "");
                        saveFileDialog.FileName = strTargetFilePath;

                        bool bFileSaved = false;
                        // The dialog reopens until a copy succeeds or the user cancels. A locked
                        // target only shows a warning and loops back.
                        while (!bFileSaved)
                        {
                            if (saveFileDialog.ShowDialog() == true)
                            {
                                string strTargetFolderPath = Path.GetDirectoryName(saveFileDialog.FileName);
                                string strFileName = Path.GetFileName(saveFileDialog.FileName);
                                // The chosen name is filtered, so the saved file can differ from
                                // what the user typed. The lock check and the copy both use the
                                // filtered path.
                                strFileName = RegexUtil.RgxFilterInvalidFileName.Replace(strFileName, "");

                                String strSaveFileFullPath = Path.Combine(strTargetFolderPath, strFileName);

                                if (FileAndFolderHelper.IsFileLocked(strSaveFileFullPath)) //File is locked
                                {
                                    MessageDialog windowShowUnableToDeleteDialog = new MessageDialog(
                                                string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(saveFileDialog.FileName)),
                                                GetPageStringResource("SaveExportWarningFileInUseDialogTitle"),
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Exclamation,
                                                MessageBoxResult.None);

                                    // Show is non-modal and not awaited, so the save dialog
                                    // reopens straight away.
                                    windowShowUnableToDeleteDialog.Show();
                                }
                                else
                                {
                                    // Overwrites an existing target. The source is the path
                                    // returned by the last export call.
                                    File.Copy(strSourceFilePath, strSaveFileFullPath, true);

                                    if (File.Exists(strSaveFileFullPath))
                                    {
                                        bFileSaved = true;
                                    }
                                    else
                                    {
                                        // A missing file after the copy returns false at once; the
                                        // finally block still cleans up.
                                        return false;
                                    }
                                }


                            }
                            else
                            {
                                // Cancelling ends the loop with bFileSaved true, so a cancelled
                                // save returns true, the same as a saved file.
                                bFileSaved = true;
                                await Logger.LogDebugAsync("ExportRecRecordData(): Operation cancelled.");
                            }
                        }


                        return bFileSaved;
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // After logging, execution leaves the try block, runs the finally block and
                    // reaches the final return false.
                    await Logger.LogExceptionAsync("ExportRecRecordData() failed! Could not export record data.", ex);
                }
            }
            finally
            {
                string tempFolder = "";
                try
                {
                    string tempFolderName = @"VisuPress Export Tmp";
                    // The folder sits under the system temp path and is deleted recursively. If it
                    // is absent or in use, Directory.Delete throws, and that is only logged.
                    tempFolder = Path.Combine(Path.GetTempPath(), tempFolderName);
                    Directory.Delete(tempFolder, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{tempFolder}'.", ex);
                }

                // Runs after the temp cleanup on every path that entered the outer try, including
                // the returns inside it and caught exceptions.
                this.HideWaitScreen();
            }


            // Reached only after an exception was caught and logged.
            return false;
        }
    }
}
