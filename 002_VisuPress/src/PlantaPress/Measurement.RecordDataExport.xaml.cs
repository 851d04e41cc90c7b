/*
 * Exports the current data record from the measurement page in two ways: as one archive-type file,
 * or as a set of CSV files. Both routines return false when no record is loaded, show a wait
 * screen, and keep reopening a save dialog until the user picks a target that is not locked or
 * cancels. Cancelling counts as success. The archive export first builds an intermediate file,
 * either through the database server or locally, and then copies it to the chosen path. It deletes
 * the "VisuPress Export Tmp" folder under the system temp path afterwards. The CSV export writes
 * record, statistic, COP and sensor-specific files straight to the chosen location, following the
 * CSV option checkboxes and the tare state.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using Helpers;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using MasterDataComponents;
using MeasuringComponents;
using VisuPressPlugins;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Grid = System.Windows.Controls.Grid;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using ToolTipService = System.Windows.Controls.ToolTipService;
using UserControl = System.Windows.Controls.UserControl;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles,
        ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin,
        ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Exports the current record data to a export file that users select.
        /// Does not use the export timeout.
        /// </summary>
        /// <returns>True if export was successful or the user cancelled. False when errors occured.</returns>
        public async Task<bool> ExportRecRecordData()
        {
            // Holds the path of the intermediate export file. It is reset to null before the
            // export so that a failed export can be detected by the null check further down.
            string strTempFilename = "";
            // This early return happens before the try block, so no wait screen is shown and no
            // temp cleanup runs.
            if (null == this.CurrentDataRecord)
                return false;

            try
            {
                // The finally block hides this wait screen again on every path out of the try,
                // including errors and cancellation.
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                // The default name is the fixed prefix plus the loaded record file's name without
                // its extension, plus the archive extension. For example, a loaded file
                // "C:\Data\Run 7.ext" gives "VisuPress RecordData Export Run 7" followed by that
                // extension.
                string strDefaultFilename = $"VisuPress RecordData Export " +
                                            $"{Path.GetFileNameWithoutExtension(Path.GetFileName(m_strCurrentLoadedRecordFile))}" +
                                            $"{GeneralSettings.GetVisuPressArchivDataFileExtension()}";
                strDefaultFilename = RegexUtil.RgxFilterInvalidFileName.Replace(strDefaultFilename, "");

                strTempFilename = null;
                // The same culture export type is passed to both the server and the local export
                // path.
                var cultureExportType = VisuPressExportType.Norm_Culture;

                // The server path is taken only when a database server is both configured and
                // found. Otherwise the local export is used.
                if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                {
                    List<Guid> lGUIDs = new List<Guid>() { CurrentMasterData.Id };
                    // Exports the current master data first. Its result supplies the folder and
                    // file name for the record export. A null result leaves strTempFilename null,
                    // which leads to the failure dialog below.
                    var strFullExportTempPath = await CurrentMasterDataCollection.ExportDataAsync(lGUIDs, null);
                    if (null != strFullExportTempPath)
                    {
                        // The record id is passed with every character matched by the
                        // invalid-file-name filter removed.
                        string cleanDataRecordId = CurrentDataRecord.RecordId;
                        cleanDataRecordId = RegexUtil.RgxFilterInvalidFileName.Replace(cleanDataRecordId, "");
                        string fileName = Path.GetFileName(strFullExportTempPath);
                        string folder = Path.GetDirectoryName(strFullExportTempPath);
                        strTempFilename = Path.Combine(folder, strDefaultFilename);
                        strFullExportTempPath = await ExportRecordDataFromWebAPIAsync(fileName, CurrentDataRecord, cleanDataRecordId, cultureExportType);
                        // The record export result is renamed to the default file name in the
                        // folder of the master data export. If that name already exists, File.Move
                        // throws, and the exception ends in the catch block and a false result.
                        File.Move(strFullExportTempPath, strTempFilename);
                    }
                }
                else
                {
                    // The local export returns the intermediate file path, or null on failure.
                    strTempFilename = await ExportRecordDataAsync(strDefaultFilename, CurrentDataRecord, Path.GetFileName(m_strCurrentLoadedRecordFile), cultureExportType);
                }

                if (null == strTempFilename)
                {
                    await new ErrorMessageDialog(GetPageStringResource("ExportRecFailedDialogText"), GetPageStringResource("ExportRecFailedDialogTitle")).ShowAsync();
                    return false;
                }

                // The dialog starts in the user's documents folder, with a localized title and
                // file-type filter.
                SaveFileDialog SaveExportRecDialog = new SaveFileDialog();
                string strInitUserDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SaveExportRecDialog.InitialDirectory = strInitUserDir;
                SaveExportRecDialog.Title = GetPageStringResource("SaveExportRecDialogTitle");
                SaveExportRecDialog.Filter = GetPageStringResource("SaveExportRecDialogFilter");

                strDefaultFilename = RegexUtil.RgxFilterInvalidFileName.Replace(strDefaultFilename, "");
                SaveExportRecDialog.FileName = strDefaultFilename;

                bool bExportAbort = false;
                bool bResult = false;
                // The loop ends on a successful copy, on cancel, or by returning false when the
                // copied file does not appear. A locked target reopens the dialog.
                while (!bResult)
                {
                    var dialogResult = SaveExportRecDialog.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Check that the target export file is not read-only (in use, locked and so on)
                        string strDir = Path.GetDirectoryName(SaveExportRecDialog.FileName);
                        string destFileName = Path.GetFileName(SaveExportRecDialog.FileName);
                        // The chosen name is filtered again, so the actual copy target can differ
                        // from the name the user typed if filtered characters were removed.
                        destFileName = RegexUtil.RgxFilterInvalidFileName.Replace(destFileName, "");
                        string target = Path.Combine(strDir, destFileName);
                        // A locked target only shows a warning and continues the loop, so the
                        // dialog reopens with its previous settings.
                        if (FileAndFolderHelper.IsFileLocked(target))
                        {
                            new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(SaveExportRecDialog.FileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK).Show();
                            continue;
                        }

                        // The third argument allows an existing file at the target to be
                        // overwritten.
                        File.Copy(strTempFilename, target, true);
                        // The existence check confirms the copy. If the file is missing, the
                        // method returns false without showing an error dialog.
                        if (File.Exists(target))
                            bResult = true;
                        else
                        {
                            return false;
                        }
                        bExportAbort = true;
                    }
                    else
                    {
                        // Cancelling sets both flags, so the method returns true, as the summary
                        // describes.
                        bExportAbort = true;
                        bResult = true;
                        await Logger.LogDebugAsync(
                                 $"ExportRecRecordData(): Operation cancelled.");
                    }

                    // End export loop
                    if (bExportAbort)
                        break;
                }

                return bResult;
            }
            catch (Exception ex)
            {
                // Any exception, including from the server export or the file move, is logged.
                // Execution then falls through the finally block to the final return false.
                await Logger.LogExceptionAsync("ExportRecRecordData() failed! Could not export record data.", ex);
            }
            finally
            {
                // Clean temp file.
                string strDirPath = "";
                try
                {
                    // This folder is deleted recursively after every attempt, whether it
                    // succeeded, failed or was cancelled. A failure to delete is only logged and
                    // does not change the result.
                    string strTempDir = "VisuPress Export Tmp";
                    strDirPath = Path.Combine(Path.GetTempPath(), strTempDir);
                    Directory.Delete(strDirPath, true);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{strDirPath}'.", ex);
                }

                HideWaitScreen();
            }

            return false;
        }


        /// <summary>
        /// Asks the user for a target location and exports the current record data as csv files there.
        /// </summary>
        /// <returns>True if export was successful or the user cancelled. False when errors occured.</returns>
        public async Task<bool> ExportCsvRecordData()
        {
            // Returns before any dialog or wait screen is shown.
            if (null == this.CurrentDataRecord)
                return false;

            SaveFileDialog SaveExportCsvDialog = new SaveFileDialog();
            string strInitUserDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            SaveExportCsvDialog.InitialDirectory = strInitUserDir;
            SaveExportCsvDialog.Title = GetPageStringResource("SaveExportCsvDialogTitle");
            SaveExportCsvDialog.Filter = GetPageStringResource("SaveExportCsvDialogFilter");

            // Looks up the master data of the collection's active id. The "as" cast gives null if
            // that entry is not HumanPatientData, in which case the name part below stays empty.
            var masterData = CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId) as HumanPatientData;
            string strCurrentDate = DateTime.Now.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
            string strDateNameExtension = "export ";

            // Check preselection of current data (used in document manager, mainly)
            if (null != this.CurrentDataRecord)
            {
                // When the record's owner has the same id as the active master data, the found
                // instance is used in place of the first lookup.
                var foundMasterData = CurrentMasterDataCollection.GetDataById(this.CurrentDataRecord.OwnerId) as HumanPatientData;

                if (foundMasterData != null && masterData != null)
                {
                    if (masterData.Id.Equals(foundMasterData.Id))
                        masterData = foundMasterData; // Use the same local instance of selected data
                }
            }

            // An empty parenthesis pair in the display string is replaced, for example "() 42"
            // becomes "(no name) 42".
            string masterDataString = masterData?.MasterDataShortDisplayString ?? "";
            if (masterDataString.Contains("()"))
            { // Handle empty name
                masterDataString = masterDataString.Replace("()", "(no name)");
            }

            // Add the name
            strDateNameExtension += masterDataString;
            // The suggested name is "export " followed by the master data string, a space and
            // today's short date in the current culture. Characters matched by the
            // invalid-file-name filter are then removed.
            strDateNameExtension += " " + strCurrentDate;
            strDateNameExtension = RegexUtil.RgxFilterInvalidFileName.Replace(strDateNameExtension, "");

            SaveExportCsvDialog.FileName = strDateNameExtension;

            try
            {
                // The wait screen is shown before the dialog loop, so every save dialog opens
                // while it is active. The finally block hides it again.
                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_CreatingExport"));

                bool bExportAbort = false;
                bool bResult = false;
                while (!bResult)
                {
                    var dialogResult = SaveExportCsvDialog.ShowDialog();
                    if (dialogResult == true)
                    {
                        // Sets visualization-specific export parameters on the record, passing
                        // VizViewSingleton by reference. This happens before the export file names
                        // are derived from the chosen base name.
                        CurrentDataRecord.SetVisSpecificParametersForExport(ref VizViewSingleton);

                        // Check that no export file is locked
                        var lstFiles = CurrentDataRecord.GetSpecificExportDataFileNames(SaveExportCsvDialog.FileName, m_bUseAbsoluteTimeStamps);
                        bool bAnyFileInUse = false;
                        foreach (var file in lstFiles)
                        {
                            if (file != null && file != "" && FileAndFolderHelper.IsFileLocked(file))
                            {
                                new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(SaveExportCsvDialog.FileName)), GetPageStringResource("SaveExportWarningFileInUseDialogTitle"), MessageBoxButton.OK).Show();
                                bAnyFileInUse = true;
                                break;
                            }
                        }

                        if (!bAnyFileInUse)
                        {
                            // Begin the export (moved to separate task)
                            bool bAsyncResult = await Task.Run(() => CurrentDataRecord.ExportDataCSVExt(SaveExportCsvDialog.FileName, CsvOptionsCtrl.CSVSettings.SensorValues_Raw_CheckBoxIsChecked, CsvOptionsCtrl.CSVSettings.SensorValues_Tared_CheckBoxIsChecked && this.IsTaraSet, CsvOptionsCtrl.CSVSettings.StatisticValues_Raw_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.StatisticValues_Tared_CheckBoxIsChecked && this.IsTaraSet, CsvOptionsCtrl.CSVSettings.RecordInfo_CheckBoxIsChecked, CsvOptionsCtrl.CSVSettings.IMUValues_CheckBoxIsChecked, ShowCsvExportPercentParallel, m_bUseAbsoluteTimeStamps));

                            // Only the main export's result decides the outcome. If it is false,
                            // the loop shows the dialog again. The results of the statistic, COP
                            // and sensor-specific exports below are not checked.
                            bResult = bAsyncResult;
                            await SaveCompleteStatisticFiles(SaveExportCsvDialog.FileName, CsvOptionsCtrl.CSVSettings.StatisticValues_Raw_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.StatisticValues_Tared_CheckBoxIsChecked && this.IsTaraSet, m_bUseAbsoluteTimeStamps);

                            await ExportCopCSV(SaveExportCsvDialog.FileName, CsvOptionsCtrl.CSVSettings.CopPoints_Raw_CheckBoxIsChecked,
                                CsvOptionsCtrl.CSVSettings.CopPoints_Tared_CheckBoxIsChecked && this.IsTaraSet, m_bUseAbsoluteTimeStamps);

                            // Sensor-specific files are written last, using the same base file
                            // name.
                            await SaveSensorspecificFiles(SaveExportCsvDialog.FileName);
                        }
                    }
                    else
                    {
                        bExportAbort = true;
                    }

                    // Force abort loop
                    if (bExportAbort)
                    {
                        await Logger.LogDebugAsync(
                                 $"ExportCsvRecordData(): Operation cancelled.");
                        // Cancelling sets bResult to true, which ends the loop and makes the
                        // method return true.
                        bResult = bExportAbort;
                    }
                }

                return bResult;
            }
            catch (Exception ex)
            {
                // The exception is logged, and the method returns false after the finally block.
                await Logger.LogExceptionAsync("ExportCsvRecordData() failed! Could not create csv files!", ex);
            }
            finally
            {
                HideWaitScreen();
            }

            return false;
        }

    }
}
