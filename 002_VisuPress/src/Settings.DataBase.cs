/*
 * Exports the master-data database to a file the user picks, and builds a package from the older
 * per-folder database on disk so it can be imported. Both methods show a wait screen while they
 * work and hide it on every exit path, and each deletes its own fixed-name folder under the user's
 * temp path in a finally block. Export asks CurrentMasterDataCollection for a package file. In
 * server mode it then adds record data from the web API. The package is then copied to the chosen
 * target. Import zips every top-level folder under the document folder's "Database" directory. It
 * feeds that archive first to ImportCollectionAsync and then to ImportRecordsDataToWebAPIAsync.
 */
using Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;

namespace VisuPress
{    
    public partial class Settings
    {
        /// <summary>
        /// Export current database from the current data folder to a file selected by the user.
        /// </summary>
        public async Task<bool> ExportDataBaseAsync()
        {
            // Stays null until ExportCollectionAsync returns a package path, and a null value is
            // treated as a failed export in both branches below.
            string exportPackageFilePath = null;

            try
            {
                // Server mode applies only when a server is both configured and found. Otherwise
                // the local branch runs, which skips the web API step.
                if(VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                {
                    // The database is located on a server.
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), 0));

                    // ShowExportDatabasePercent is passed as the progress callback, so the wait
                    // screen is updated while the collection is written.
                    exportPackageFilePath = await CurrentMasterDataCollection.ExportCollectionAsync(this.ShowExportDatabasePercent);

                    // Record data is appended only to a package that was actually created, so a
                    // failed collection export never reaches the web API call.
                    if(exportPackageFilePath != null)
                    {
                        // Add the record data from the web API to the export package.
                        await ExportRecordDataFromWebAPIAsync(exportPackageFilePath, this.ShowImportDatabasePercentExtended);
                    }

                    // The wait screen is hidden before any dialog is shown, so that the error or
                    // save dialog is not covered by it.
                    HideWaitScreen();

                    if(exportPackageFilePath == null)
                    {
                        // Saving database failed.
                        await new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"),
                                                     GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync();
                        return false;
                    }
                }
                else
                {
                    // The database is located locally. Export the current database from the current data folder.
                    await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageExportDatabase"), 0));

                    // The local branch is the same as the server branch minus the record-data
                    // step.
                    exportPackageFilePath = await CurrentMasterDataCollection.ExportCollectionAsync(this.ShowExportDatabasePercent);

                    HideWaitScreen();

                    if(exportPackageFilePath == null)
                    {
                        await new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"),
                                                     GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync();
                        return false;
                    }
                }

                // The dialog suggests the package's own file name inside the user's documents
                // folder. A user-chosen name replaces it only as the copy target.
                SaveFileDialog fd = new SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Title = GetPageStringResource("SaveExportDialogTitle"),
                    Filter = GetPageStringResource("ImportExportDialogFilter"),
                    FileName = Path.GetFileName(exportPackageFilePath)
                };

                bool isSaveFinished = false;
                // The loop reopens the save dialog after a locked-file warning. It ends when a
                // copy succeeds or the user cancels, and a failed copy leaves the method with
                // false instead.
                while(isSaveFinished == false)
                {
                    bool? result = fd.ShowDialog();
                    if(result == true)
                    {
                        string dataBaseExportFilePath = fd.FileName;

                        // A locked target would make the overwriting copy throw, so the user is
                        // warned and can choose another file instead.
                        if(FileAndFolderHelper.IsFileLocked(dataBaseExportFilePath))
                        {
                            MessageDialog md = new MessageDialog(string.Format(GetPageStringResource("SaveExportWarningFileInUseDialogText"), Path.GetFileName(dataBaseExportFilePath)),
                                                                 GetPageStringResource("SaveExportWarningFileInUseDialogTitle"),
                                                                 MessageBoxButton.OK,
                                                                 MessageBoxImage.Warning,
                                                                 MessageBoxResult.None);
                            // Show is used here rather than an awaited ShowAsync, so the loop
                            // continues at once and the save dialog opens again next to the
                            // warning.
                            md.Show();

                            continue;
                        }

                        // Overwrite is true, so an existing unlocked file at the chosen path is
                        // replaced without a further prompt.
                        File.Copy(exportPackageFilePath, dataBaseExportFilePath, true);

                        // The copy is confirmed by checking that the target now exists before the
                        // save counts as finished.
                        if(File.Exists(dataBaseExportFilePath) == false)
                        {
                            // Saving database failed.
                            await new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"),
                                                         GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync();
                            return false;
                        }

                        isSaveFinished = true;
                    }
                    else
                    {
                        // Cancel button was pressed.
                        isSaveFinished = true;

                        await Logger.LogDebugAsync("ExportPatientData(): Operation cancelled.");
                    }
                }

                // Both a successful copy and a cancelled dialog set isSaveFinished, so both reach
                // this line and return true.
                return isSaveFinished;
            }
            catch(Exception ex)
            {
                // Any exception in the export or copy ends here, is logged, and the method falls
                // through to the final return false.
                await Logger.LogExceptionAsync("ExportDataBaseAsync() failed!", ex);
                HideWaitScreen();
                await new ErrorMessageDialog(GetPageStringResource("ExportDatabaseFailedText"),
                                             GetPageStringResource("ExportDatabaseFailedTitle")).ShowAsync();
            }
            finally
            {
                // The finally block runs after every return above, including the early failure
                // returns.
                string tempFolderName = "";

                try
                {
                    string subFolderName = "VisuPress Export Tmp";
                    tempFolderName = Path.Combine(Path.GetTempPath(), subFolderName);
                    // Recursive delete of a fixed temp folder. If the folder is missing or cannot
                    // be removed, the exception is logged and not rethrown, so the cleanup never
                    // changes the method's result.
                    Directory.Delete(tempFolderName, true);
                }
                catch(Exception ex)
                {
                    await Logger.LogExceptionAsync($"ExportRecRecordData() failed! Could not delete temporary folder '{tempFolderName}'.", ex);
                }

                HideWaitScreen();
            }

            // Reached only after the catch block, so every exception path returns false.
            return false;
        }

        /// <summary>
        /// Packs the old database folder from the documents folder into an export file and imports it.
        /// </summary>
        public async Task<bool> ImportOldDataBaseAsync(string exportFileName,
                                                       PercentProgressCallback percentProgressedExpCallback,
                                                       PercentProgressCallback percentProgressedImpCallback,
                                                       VisuPressPageBase.PercentProgressCallbackExt percentProgressedImpExtCallback)
        {
            // Stays false unless both the collection import and the record import report success.
            bool success = false;

            string tempFolderPath = Path.GetTempPath();
            string subFolderName = "VisuPress Old Database Export Tmp";
            // GetFullPath normalises the combined temp path before the trailing separator check
            // below.
            string tempFolderName = Path.GetFullPath(Path.Combine(tempFolderPath, subFolderName));

            try
            {
                try
                {
                    // Importing needs the database server, because records go to the web API.
                    // Without it the method returns false, and the finally block still tries to
                    // delete the temp folder and logs the failure if the folder is absent.
                    if(VisuPressApp.UseDataBaseServer == false || VisuPressApp.IsDataBaseServerFound == false)
                    {
                        return false;
                    }

                    // With the trailing separator the value names the folder itself, and
                    // Path.Combine then places the archive inside it.
                    if(tempFolderName.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                    {
                        // Make sure the temporary folder name ends with a backslash.
                        tempFolderName += Path.DirectorySeparatorChar.ToString();
                    }

                    // Any leftover folder from an earlier run is deleted and recreated. When
                    // exportFileName is a plain name, the OpenOrCreate stream below therefore
                    // starts on a new, empty file.
                    if(Directory.Exists(tempFolderName))
                    {
                        Directory.Delete(tempFolderName, true);
                    }
                    Directory.CreateDirectory(tempFolderName);

                    // The archive lives inside the temp folder, so the outer finally removes it
                    // together with the folder.
                    string exportfileToUpload = Path.Combine(tempFolderName, exportFileName);

                    try
                    {
                        // Only the "Database" subfolder of the document folder is exported. If it
                        // is missing, the method returns false before any archive is written.
                        string exportFolder = GeneralSettings.GetVisuPressDocumentFolder();
                        exportFolder = Path.Combine(exportFolder, "Database");

                        if(Directory.Exists(exportFolder) == false)
                        {
                            return false;
                        }

                        // Get all folders of this the database folder to transfer to a single compessed file.
                        List<string> folderList = FileAndFolderHelper.GetDirectories(exportFolder, "*", SearchOption.TopDirectoryOnly);
                        // Only top-level folders are listed, and each one is handed whole to
                        // CreateEntryFromAny, which handles its contents.
                        int cnt = folderList.Count;

                        // Holds the last percent computed, so the callback fires only when the
                        // whole-number percent goes up.
                        int folderPercentOld = 0;

                        string recordDataExtension = GeneralSettings.GetVisuPressArchivDataFileExtension();

                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageExportOldDatabase"), 0));

                        // Update mode needs a stream that can be read, written and sought, which a
                        // FileStream opened this way provides.
                        using(System.IO.FileStream zipFileStream = new System.IO.FileStream(exportfileToUpload, System.IO.FileMode.OpenOrCreate))
                        using(ZipArchive archive = new ZipArchive(zipFileStream, System.IO.Compression.ZipArchiveMode.Update))
                        {
                            // A marker entry with one text line is written first, ahead of the
                            // folder entries.
                            using(StreamWriter writer = new StreamWriter(archive.CreateEntry("VPExport_MasterData").Open()))
                            {
                                writer.WriteLine("This is a VisuPress MasterData Export");
                            }

                            for(int i = 0; i < cnt; i++)
                            {
                                string filePath = folderList[i];

                                // The empty last argument is passed as the entry prefix for each
                                // folder added.
                                archive.CreateEntryFromAny(filePath, CompressionLevel.Optimal, "");

                                if(percentProgressedExpCallback != null)
                                {
                                    // Integer division gives the percent before folder i is
                                    // counted. For example, with cnt = 200, i = 1 gives 0 and is
                                    // not reported, while i = 2 gives 1 and is reported. The
                                    // loop's last value is below 100, and cnt = 0 never enters the
                                    // loop, so there is no division by zero.
                                    int folderPercentNew = (100 * i / cnt);
                                    if(folderPercentNew > folderPercentOld)
                                    {
                                        await percentProgressedExpCallback.Invoke(folderPercentNew);
                                    }
                                    folderPercentOld = folderPercentNew;
                                }
                            }
                        }

                        // Sets the wait message to 100 once the using blocks have closed and
                        // flushed the archive.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageExportOldDatabase"), 100));

                        folderList = null;
                    }
                    catch(Exception ex)
                    {
                        // All other exceptions will be catched here and logged to a file.
                        await Logger.LogExceptionAsync("ExportOldPatientData(...) failed!", ex);
                        return false;
                    }
                    finally
                    {
                        HideWaitScreen();
                    }

                    try
                    {
                        // The import starts only after the archive is closed, because the first
                        // try block's using statements have ended.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageImportOldDatabase"), 0));

                        // Import MasterData from ZipArchive.
                        success = await CurrentMasterDataCollection.ImportCollectionAsync(exportfileToUpload, percentProgressedImpCallback);

                        // Records are sent only if the master data imported. Otherwise success
                        // stays false and the web API is never called.
                        if(success)
                        {
                            // Import Records from web API.
                            success = await ImportRecordsDataToWebAPIAsync(exportfileToUpload, false, percentProgressedImpExtCallback);
                        }

                        // Resets the wait message to 0 percent just before the finally block hides
                        // the screen.
                        await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageImportOldDatabase"), 0));
                    }
                    catch(Exception ex)
                    {
                        // All other exceptions will be catched here and logged to a file.
                        await Logger.LogExceptionAsync("ImportOldPatientData(...) failed!", ex);
                        return false;
                    }
                    finally
                    {
                        HideWaitScreen();
                    }

                    // The inner finally blocks have already hidden the wait screen, and the outer
                    // finally still deletes the temp folder after this return.
                    return success;
                }
                catch(Exception ex)
                {
                    // All other exceptions will be catched here and logged to a file.
                    await Logger.LogExceptionAsync("ImportOldPatientData(...) failed!", ex);
                }
            }
            finally
            {
                try
                {
                    // Removes the temp folder and the archive inside it on every exit. A failure
                    // here is only logged.
                    Directory.Delete(tempFolderName, true);
                }
                catch(Exception ex)
                {
                    await Logger.LogExceptionAsync($"ImportPatientData() failed! Could not delete temporary folder '{tempFolderName}'.", ex);
                }
                HideWaitScreen();
            }

            // Reached only after the outer catch has logged an exception.
            return false;
        }        
    }
}
