/*
 * Exports a selection of measurement records into one archive file and then lets the user save a
 * copy of it. Each record is loaded through the web API when a database server is in use, or from
 * the patient's data folder otherwise. It is then added to a shared temporary archive whose path
 * is passed from one export call to the next. Progress is shown on either a supplied element wait
 * screen or the page-wide one, and a per-record result array decides whether the save dialog is
 * offered at all. The temporary export folder is removed and the wait screen hidden on every path,
 * including exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Talmevio.AppConstructionKit.AppControls;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Extensions;
using MeasuringComponents.Pressure.MatrixSensor;
using Microsoft.Win32;
using VisuPress.CoreTypes;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPress;
using VisuPressPlugins;
using WebAPIClientCommunication;
using System.Runtime.ExceptionServices;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using Helpers;
using Helpers.Extensions;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region // ISupportRecordDataOperations-Implementation

        /// <summary>
        /// Returns false for a null list, for any failed record, when the copied file is missing,
        /// or after an exception. Returns true for an empty list, after a completed save, and also
        /// when the user cancels the save dialog.
        /// </summary>
        public async Task<bool> ExportRecRecordData(List<RecordInfoCore> lstDataRecordInfoToExport=null, WaitScreenCtrl waitScreenCtrl = null)
        {
            if (lstDataRecordInfoToExport == null)
                return false;
            if (lstDataRecordInfoToExport.Count == 0)
                return true;

            // Holds one flag per input position. Positions that are never assigned keep the
            // default false and therefore count as failures.
            bool[] exportRecResults = new bool[lstDataRecordInfoToExport.Count];

            try
            {
                if (waitScreenCtrl != null)
                    await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_CreatingExport"), 0, null);
                else
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"), 0, null);

                string tmpZipRecFilePath = null;
                // Colons and dots are removed from the timestamp and its spaces become
                // underscores, so a stamp such as "1.2 3:4" turns into "12_34" before the archive
                // extension is appended.
                string tmpFileName = "VisuPress RecordData Export " + DateTime.Now.AsTimestampString().Replace(":", "").Replace(".", "").Replace(" ", "_") + GeneralSettings.GetVisuPressArchivDataFileExtension();

                tmpFileName = RegexUtil.RgxFilterInvalidFileName.Replace(tmpFileName, "");

                // These settings live outside the loop, so a child-record answer given for one
                // record can carry over to later records once the user chose to apply it to all.
                bool applyChildRecChoiceToAll = false;
                bool incMotionData = true;
                bool incChildRecs = false;
                int totalExportCount = lstDataRecordInfoToExport.Count;

                for (int currentExportIndex = 0; currentExportIndex < lstDataRecordInfoToExport.Count; currentExportIndex++)
                {
                    var isAdditionalForChildRec = false;
                    int currentIndex = currentExportIndex + 1;
                    var dataRecordInfoToExport = lstDataRecordInfoToExport[currentExportIndex];

                    if (dataRecordInfoToExport == null)
                    {
                        exportRecResults[currentExportIndex] = false;
                        continue;
                    }

                    // The master data entry is found through the record's account number. Its
                    // DataFolderPath is the base for the local record path built below.
                    var id = VisuPressMainWindow.GetCustomerIdByAccountNumber(dataRecordInfoToExport.AccountNumber);
                    var patientDataEntry = (HumanPatientData)CurrentMasterDataCollection.GetDataById(id);
                    var accountNumber = patientDataEntry.AccountNumber;
                    var recordId = dataRecordInfoToExport.Id;
                    var filePath = System.IO.Path.Combine(patientDataEntry.DataFolderPath, dataRecordInfoToExport.RecordFile);
                    var exportType = VisuPressExportType.Complete;

                    if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                    {
                        // Only the first item seeds the archive, with the master data of its own
                        // patient. If that call yields null, tmpZipRecFilePath stays null and
                        // every later item skips the block below, so its result stays false.
                        if (currentExportIndex == 0 && tmpZipRecFilePath == null)
                        {
                            // Der Ablauf hier ist, dass zuerst die benötigen Dateien aus der Datebank in eine ZIP-Datei geladen werden. 
                            List<Guid> patientIds = new List<Guid>();

                            patientIds.Add(patientDataEntry.Id);
                            var tmpZipFilePath = await CurrentMasterDataCollection.ExportDataAsync(patientIds);

                            tmpZipRecFilePath = tmpZipFilePath;
                        }

                        if (tmpZipRecFilePath != null)
                        {
                            PlantaPressDataRecord tmpRecord = null;

                            // The web API key is built as account number, a slash, then the record
                            // id.
                            tmpRecord = await PlantaPressDataRecord.LoadRecordDataFromWebAPIAsync<PlantaPressDataRecord>(patientDataEntry.AccountNumber + "/" + dataRecordInfoToExport.Id);

                            if (tmpRecord != null)
                            {
                                // ChildRecord?
                                if (tmpRecord.IsChildRecord && !lstDataRecordInfoToExport.Exists(x => x.RecordFile == tmpRecord.ParentDataFile))
                                {
                                    // A child record whose parent file is not part of the same
                                    // selection is flagged, and the export call is told that the
                                    // child goes out without its parent.
                                    isAdditionalForChildRec = true;
                                }

                                string dataRecordInfoToExportRecordIdFiltered = dataRecordInfoToExport.Id;

                                // The record id is stripped of characters that are invalid in file
                                // names before it is passed on as the record's name inside the
                                // archive.
                                dataRecordInfoToExportRecordIdFiltered = RegexUtil.RgxFilterInvalidFileName.Replace(dataRecordInfoToExportRecordIdFiltered, "");

                                string zipFileName = System.IO.Path.GetFileName(tmpZipRecFilePath);

                                // Each call receives the file name of the current archive and
                                // returns the path to use for the next item. A null return marks
                                // this record as failed.
                                tmpZipRecFilePath = await ExportRecordDataFromWebAPIAsync(zipFileName, tmpRecord, dataRecordInfoToExportRecordIdFiltered, exportType, incMotionData, incChildRecs, isAdditionalForChildRec);

                                if (tmpZipRecFilePath == null)
                                    exportRecResults[currentExportIndex] = false;
                                else
                                    exportRecResults[currentExportIndex] = true;
                            }
                            else
                                exportRecResults[currentExportIndex] = false;
                        }
                    }
                    else
                    {
                        PlantaPressDataRecord tmpRecord = await PlantaPressDataRecord.LoadRecordAsync(filePath) as PlantaPressDataRecord;

                        if (tmpRecord != null)
                        {
                            bool isChildRecordDirExisting = false;
                            // Only parent records are checked for child records. Those are
                            // expected in a folder next to the record file, named after the file
                            // without its extension.
                            if (!tmpRecord.IsChildRecord)
                                isChildRecordDirExisting = System.IO.Directory.Exists(System.IO.Path.Combine(patientDataEntry.DataFolderPath, System.IO.Path.GetFileNameWithoutExtension(filePath)));

                            // The question is asked for each parent record until the user ticks
                            // the checkbox. After that, the last answer is reused without asking
                            // again.
                            if (isChildRecordDirExisting && !applyChildRecChoiceToAll)
                            {
                                MessageDialogEx queryMultiRecExportDialog = new MessageDialogEx(GetPageStringResource("ExportChildRecordsDialogText"), GetPageStringResource("ExportChildRecordsDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                                // The "apply to all" checkbox is offered only when more than one
                                // record is being exported.
                                if (lstDataRecordInfoToExport.Count > 1)
                                {
                                    queryMultiRecExportDialog.CheckboxChecked = false;
                                    queryMultiRecExportDialog.ShowCheckbox = true;
                                    queryMultiRecExportDialog.CheckboxText = GetPageStringResource("QueryHandling_ForAllChildRecords");
                                }

                                MessageBoxResult queryResult = await queryMultiRecExportDialog.ShowAsync();

                                if (MessageBoxResult.Yes == queryResult)
                                    incChildRecs = true;
                                else
                                    incChildRecs = false;

                                applyChildRecChoiceToAll = queryMultiRecExportDialog.CheckboxChecked;
                            }
                            // A record without a remark list gets an empty one. A non-empty legacy
                            // Remarks text becomes its first item, labelled "#1" because the list
                            // is still empty, and dated with the record's timestamp.
                            if (tmpRecord.RemarkList == null)
                            {
                                tmpRecord.RemarkList = new List<RemarkItem>();
                                if (tmpRecord.Remarks != null && tmpRecord.Remarks.Length > 0)
                                {
                                    RemarkItem remark = new RemarkItem("#" + (tmpRecord.RemarkList.Count + 1), tmpRecord.Remarks);
                                    remark.CreationDateTime = tmpRecord.TimeStamp;
                                    tmpRecord.RemarkList.Add(remark);
                                }
                            }
                            // On the first local record tmpZipRecFilePath is still null, so the
                            // archive is started under the default export name.
                            string zipFileName = System.IO.Path.GetFileName(tmpZipRecFilePath ?? tmpFileName);

                            // For local records, the name passed on is the record's own file name,
                            // not its id.
                            tmpZipRecFilePath = await ExportRecordDataAsync(zipFileName, tmpRecord, System.IO.Path.GetFileName(filePath), exportType, incMotionData, incChildRecs, isAdditionalForChildRec);
                            if (tmpZipRecFilePath == null)
                                exportRecResults[currentExportIndex] = false;
                            else
                                exportRecResults[currentExportIndex] = true;
                        }
                        else
                            exportRecResults[currentExportIndex] = false;
                    }

                    // Progress uses a 1-based position and the total, so the third of five records
                    // shows 3 and 5.
                    if (waitScreenCtrl != null)
                        await ChangeElementWaitScreenMessage(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMsg_CreatingExportExt"), currentIndex, totalExportCount));
                    else
                        await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_CreatingExportExt"), currentIndex, totalExportCount));

                    // Für die Messages kurz warten. 
                    await Task.Delay(1);
                }

                // Sollte ein Export fehlschlagen, darf der Export nicht benutzt werden.
                if (ArrayHelper.IfAny(exportRecResults, false))
                {
                    // A single false entry anywhere discards the whole archive. The user sees the
                    // error and is never offered the save dialog.
                    await new ErrorMessageDialog(GetPageStringResource("ExportRecFailedDialogText"), GetPageStringResource("ExportRecFailedDialogTitle")).ShowAsync();

                    return false;
                }
                else
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The save dialog starts in the user's documents folder.
                    string initialFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                    saveFileDialog.InitialDirectory = initialFolderPath;
                    saveFileDialog.Title = GetPageStringResource("SaveExportRecDialogTitle");
                    saveFileDialog.Filter = GetPageStringResource("SaveExportRecDialogFilter");
                    tmpFileName = RegexUtil.RgxFilterInvalidFileName.Replace(tmpFileName, "");
                    saveFileDialog.FileName = tmpFileName;

                    bool saveSuccessfully = false;

                    // The dialog reopens until a copy succeeds or the user cancels. Cancelling
                    // also ends the loop and still leads to a true result.
                    while (saveSuccessfully != true)
                    {
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // In anderen Komponenten(EnhancedFootScan-Client, EnhancedFootScanEvaluationViewer) funktioniert es im 
                            // Zusammenhang mit Überschreiben von Dateien, wenn man die ZipFile.Open-Methode in einen using klammert. 
                            // Das funktionriert hier irgendwie nicht mehr. Anstelle dessen behandlen wir die Datei als "locked", 
                            // wenn man eine Zip-Datei öffnet.
                            string destFolderPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                            string destFileName = System.IO.Path.GetFileName(saveFileDialog.FileName);

                            // The chosen name is filtered again, so the written path can differ
                            // from what the user typed.
                            destFileName = RegexUtil.RgxFilterInvalidFileName.Replace(destFileName, "");

                            string destFilePath = System.IO.Path.Combine(destFolderPath, destFileName);

                            // A locked destination is not overwritten. The user is warned instead,
                            // and the loop shows the save dialog again.
                            bool fileNotInUse = !FileAndFolderHelper.IsFileLocked(destFilePath);

                            if (fileNotInUse)
                            {
                                // Copying with overwrite allowed lets an existing unlocked file
                                // with the same name be replaced by the temporary archive.
                                File.Copy(tmpZipRecFilePath, destFilePath, true);
                                // If the destination is still absent after the copy, the method
                                // ends with false; the finally block still runs.
                                if (!File.Exists(destFilePath))
                                {
                                    return false;
                                }

                                saveSuccessfully = true;
                            }
                            else
                            {
                                MessageDialog fileIsInUseDialog = new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), System.IO.Path.GetFileName(saveFileDialog.FileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);

                                fileIsInUseDialog.Show();
                            }
                        }
                        else
                        {
                            saveSuccessfully = true;

                            await Logger.LogDebugAsync($"ExportRecRecordData(): Operation cancelled.");
                        }
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                // The exception is only logged. Execution then runs the finally block and reaches
                // the closing false return.
                await Logger.LogExceptionAsync("ExportRecRecordData() failed! Could not export record data.", exc);
            }
            finally
            {
                string tempFolderPath = "";
                try
                {
                    string tempFolderName = "VisuPress Export Tmp";

                    tempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempFolderName);
                    // The folder is deleted recursively whatever the outcome. A failure here, for
                    // instance when the folder does not exist, is only logged and does not change
                    // the return value.
                    System.IO.Directory.Delete(tempFolderPath, true);
                }
                catch (Exception exc)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{tempFolderPath}'.", exc);
                }

                // Runs on every exit path, so no wait screen stays visible after a return or an
                // exception.
                HideWaitScreen(false);
            }

            // Reached only after an exception was caught, because every other path returns
            // earlier.
            return false;
        }

        #endregion
    }
}
