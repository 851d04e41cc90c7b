using MasterDataComponents;
using MeasuringComponents;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using Helpers;
using Microsoft.Web.WebView2.Wpf;
using System.Runtime.ExceptionServices;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Measurement Page
    /// </summary>
    public partial class Measurement : SeatMatPageBase, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin, VisuPressPlugins.ISupportMasterDataOperationPlugin, VisuPressPlugins.ISupportRecordDataOperationPlugin, VisuPressPlugins.ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Calls the ExportRecRecordData unter the View tab of the VisuPress Main app
        /// Creates an export archive, and saves the file. 
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ExportRecRecordData()
        {
            if (CurrentDataRecord == null)
                return false;

            try
            {
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                string filenameOriginal = Path.GetFileName(m_strCurrentLoadedRecordFile);

                string recordDataArchiveName = "VisuPress RecordData Export " + Path.GetFileNameWithoutExtension(filenameOriginal)
                                            + GeneralSettings.GetVisuPressArchivDataFileExtension();

                // The record file name becomes part of the archive name, so invalid path
                // characters are stripped before use.
                recordDataArchiveName = RegexUtil.RgxFilterInvalidFileName.Replace(recordDataArchiveName, "");

                string archiveFilePath = null;
                VisuPressExportType exportType = VisuPressExportType.Measurements;

                //filter/sanitize and add prefix and extension
                if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                {
                    // export sportskier, dataset has to be exported first
                    List<Guid> MasterDataIds = new List<Guid>() { CurrentMasterData.Id };
                    // The athlete data is exported before the record notes so both can be packed
                    // into one archive.
                    var exportFileName = await CurrentMasterDataCollection.ExportDataAsync(MasterDataIds);

                    // When the master data export yields no file, archiveFilePath stays null and
                    // the failure dialog below is shown.
                    if (exportFileName != null)
                    {
                        // then export recordData notes
                        string recordeDataId = CurrentDataRecord.RecordId;
                        // The record id becomes part of a file name, so characters that are
                        // invalid in paths are removed first.
                        recordeDataId = RegexUtil.RgxFilterInvalidFileName.Replace(recordeDataId, "");

                        string exportFilename = Path.GetFileName(exportFileName);
                        string exportFilepath = Path.GetDirectoryName(exportFileName);

                        //determine "final" destination path for zip file containing both exported file
                        archiveFilePath = Path.Combine(exportFilepath, recordDataArchiveName);

                        //now try to export zip file from temp
                        string tempFileName = await ExportRecordDataFromWebAPIAsync<SeatMatDataRecord>(exportFilename, CurrentDataRecord, recordeDataId, exportType);

                        // then finally move it to the final location (necessary since WebAPI Server writes strictly to c:\temp
                        File.Move(tempFileName, archiveFilePath);

                    }
                }
                else
                {
                    // Without the database server the archive is built locally from the loaded
                    // record file.
                    archiveFilePath = await ExportRecordDataAsync(recordDataArchiveName, CurrentDataRecord, filenameOriginal, exportType);
                }

                if (archiveFilePath == null)
                {
                    await new ErrorMessageDialog(GetPageStringResource("ExportRecFailedDialogText"), GetPageStringResource("ExportRecFailedDialogTitle")).ShowAsync();

                    return false;
                }

                //Create awnother save dialog:
                SaveFileDialog saveExportRecRecordDataDialog = new SaveFileDialog();

                string pathMyDocuments = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveExportRecRecordDataDialog.InitialDirectory = pathMyDocuments;
                saveExportRecRecordDataDialog.Title = GetPageStringResource("SaveExportRecDialogTitle");
                saveExportRecRecordDataDialog.Filter = GetPageStringResource("SaveExportRecDialogFilter");

                //Filter Invalid File Name Characters
                recordDataArchiveName = RegexUtil.RgxFilterInvalidFileName.Replace(recordDataArchiveName, "");

                saveExportRecRecordDataDialog.FileName = recordDataArchiveName;

                bool bSavenameIsSet = false;

                // The loop ends only after a successful copy or a cancel; a locked file keeps it
                // running.
                while (!bSavenameIsSet)
                {
                    if (saveExportRecRecordDataDialog.ShowDialog() == true)
                    {
                        //Check if file is opened by another program, so File cannot be accessed.
                        //If user wants to override the file, we should prevet to use file that is in use.

                        string sPath = Path.GetDirectoryName(saveExportRecRecordDataDialog.FileName);
                        string sFile = Path.GetFileName(saveExportRecRecordDataDialog.FileName);
                        // The chosen name is filtered again, so the file actually written can
                        // differ from the name shown in the dialog when it contained characters
                        // the filter removes.
                        sFile = RegexUtil.RgxFilterInvalidFileName.Replace(sFile, "");
                        string tempFilePath = Path.Combine(sPath, sFile);

                        // A locked target would make the overwriting copy fail; the user is warned
                        // and the dialog opens again with the same settings.
                        if (FileAndFolderHelper.IsFileLocked(tempFilePath))
                        {
                            string sTextError = String.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(saveExportRecRecordDataDialog.FileName));
                            string sCaptionError = GetPageStringResource("SaveExportWarningFileInUseDialogTitle");

                            new MessageDialog(sTextError, sCaptionError, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None).Show();

                            // Repeats the dialog instead of failing, so the user can pick another
                            // name or cancel.
                            continue;
                        }

                        //Copy File with overwrite from TEMP to final download folder
                        File.Copy(archiveFilePath, tempFilePath, true);

                        // A copy that did not produce the target file ends the method with false
                        // instead of asking for another name.
                        if (!File.Exists(tempFilePath))
                        {
                            return false;
                        }

                        bSavenameIsSet = true;
                    }
                    else
                    {
                        bSavenameIsSet = true;
                        await Logger.LogDebugAsync("ExportRecRecordData(): Operation cancelled.");
                    }
                }

                // Also true when the user cancels the dialog, so a cancelled export is reported as
                // success to the caller.
                return bSavenameIsSet;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ExportRecRecordData() failed! Could not export record data.", ex);
            }
            finally
            {
                // Starts empty so the log message still has a value if building the path itself
                // throws.
                string tempPath = "";
                try
                {
                    string foldername = "VisuPress Export Tmp";
                    tempPath = Path.Combine(Path.GetTempPath(), foldername);
                    // Runs on every exit, including early returns and exceptions, so the temporary
                    // export folder is removed even when the save dialog is cancelled; a failure
                    // here is only logged and never changes the result.
                    Directory.Delete(tempPath, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{tempPath}'.", ex);
                }

                this.HideWaitScreen();
            }

            // Reached only when the try block throws, because every other path returns inside it.
            return false;
        }

        #region CSV

        /// <summary>
        /// Calls the ExportCsvRecordData unter the View tab of the VisuPress Main app
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ExportCsvRecordData()
        {
            if (CurrentDataRecord == null)
                return false;

            SaveFileDialog SaveExportCsvDialog = new SaveFileDialog();

            string SavePathMyDocuments = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveExportCsvDialog.InitialDirectory = SavePathMyDocuments;
            SaveExportCsvDialog.Title = GetPageStringResource("SaveExportCsvDialogTitle");
            SaveExportCsvDialog.Filter = GetPageStringResource("SaveExportCsvDialogFilter");

            var currentPatientOnMeasurementPage = CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId) as HumanPatientData;
            // The short date pattern of the current culture may contain characters such as "/"
            // that the filter below removes.
            var currentDate = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            var savenameBase = "export ";
            
            //the recordDataId would override the current patient data, so we need to keep the information
            if(CurrentDataRecord != null)
            {
                //check if the patients is still the same

                var recordDataId = CurrentMasterDataCollection.GetDataById(CurrentDataRecord.OwnerId) as HumanPatientData;

                // The athlete who owns the record replaces the page's athlete only when both share
                // the same id, so the file name always names the athlete active on the page.
                if (recordDataId != null
                    && currentPatientOnMeasurementPage != null
                    && currentPatientOnMeasurementPage.Id.Equals(recordDataId.Id))
                {
                    currentPatientOnMeasurementPage = recordDataId;
                }
            }
            
            // When no athlete is active on the page, the name part of the file name stays empty.
            var patientName = currentPatientOnMeasurementPage?.MasterDataShortDisplayString ?? string.Empty;

            if (patientName.Contains("()"))
            {
                // An empty name in the short display string shows as "()", which is replaced so
                // the file name stays readable.
                patientName = patientName.Replace("()","(no name)");
            }

            savenameBase += patientName;

            savenameBase += " " + currentDate;

            //Filter Invalid File Name Characters
            savenameBase = RegexUtil.RgxFilterInvalidFileName.Replace(savenameBase, "");

            SaveExportCsvDialog.FileName = savenameBase;

            bool bSavenameIsSet = false;

            try
            {
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                while (!bSavenameIsSet)
                {

                    if (SaveExportCsvDialog.ShowDialog() == true)
                    {
                        //Save selected visualisation information for export about trajectories and other stuff.
                        CurrentDataRecord.SetVisSpecificParametersForExport(ref VizViewSingleton);

                        //Check if file is opened by another program, so File cannot be accessed.
                        //If user wants to override the file, we should prevet to use file that is in use.

                        List<string> allFiles = CurrentDataRecord.GetSpecificExportDataFileNames(SaveExportCsvDialog.FileName, m_bUseAbsoluteTimeStamps);

                        bool bBreakFlag = false;

                        foreach (string tempFilePath in allFiles)
                        {
                            // The file name in the warning is the base name from the dialog, not
                            // the locked file itself.
                            if (tempFilePath != null && tempFilePath != "") //Must be not null because this depends of SensorType for sensor specific files.
                                if (FileAndFolderHelper.IsFileLocked(tempFilePath))
                                {
                                    string sTextError = String.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(SaveExportCsvDialog.FileName));
                                    string sCaptionError = GetPageStringResource("SaveExportWarningFileInUseDialogTitle");

                                    new MessageDialog(sTextError, sCaptionError, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None).Show();

                                    bBreakFlag = true;
                                    break;
                                }
                        }

                        // Any locked file cancels the whole export for this name, so no partial
                        // set of files is written.
                        if (bBreakFlag) //Case if used tries to override file(s) that are in use.
                        {
                            continue; //Choose new name.
                        }

                        //these files must be sensor specific
                        bSavenameIsSet =
                            await Task.Run(async () => { return await CurrentDataRecord.ExportDataCSVExt(SaveExportCsvDialog.FileName,
                                CsvOptionsCtrl.CSVSettings.SensorValues_Raw_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.SensorValues_Tared_CheckBoxIsChecked && IsTaraSet,
                                CsvOptionsCtrl.CSVSettings.StatisticValues_Raw_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.StatisticValues_Tared_CheckBoxIsChecked && IsTaraSet,
                                CsvOptionsCtrl.CSVSettings.RecordInfo_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.IMUValues_CheckBoxIsChecked,
                                ShowCsvExportPercentParallel,
                                m_bUseAbsoluteTimeStamps); });

                        //export complete statistic files

                        //write this into new file completedataset.csv
                        Boolean bCompleteDatasetExported =
                            await SaveCompleteStatisticFiles(SaveExportCsvDialog.FileName,
                            CsvOptionsCtrl.CSVSettings.StatisticValues_Raw_CheckBoxIsChecked,
                            CsvOptionsCtrl.CSVSettings.StatisticValues_Tared_CheckBoxIsChecked && IsTaraSet,
                            m_bUseAbsoluteTimeStamps);

                        //export COP
                        Boolean bCopExported = await ExportCopCSV(SaveExportCsvDialog.FileName,
                            CsvOptionsCtrl.CSVSettings.CopPoints_Raw_CheckBoxIsChecked,
                            CsvOptionsCtrl.CSVSettings.CopPoints_Tared_CheckBoxIsChecked && IsTaraSet,
                            m_bUseAbsoluteTimeStamps);

                        //export IMU History
                        bool bIMUExported = await SaveSensorspecificFiles(SaveExportCsvDialog.FileName, false);
                    }
                    else
                    {
                        //Save Dialog Canceled
                        bSavenameIsSet = true;
                        await Logger.LogDebugAsync("ExportCsvRecordData(): Operation cancelled.");
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception, including one from a cancelled or failed file write, ends the
                // export with false after logging.
                await Logger.LogExceptionAsync("ExportCsvRecordData() failed! Could not create csv files!", ex);

                return false;
            }
            finally
            {
                this.HideWaitScreen();
            }

            return bSavenameIsSet;
        }


        #endregion CSV

    }
}
