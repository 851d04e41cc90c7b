using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase
    {
        #region Data exchange

        /// <summary>
        /// Exports the database to a file selected by the user.
        /// </summary>
        private async Task<bool> ExportPatientData()
        {
            return await ExportDataBaseAsync();
        }

        /// <summary>
        /// Restores the database from an export package selected by the user, after the user has
        /// confirmed it, and reloads the database. With a database server the record data of the
        /// package is imported to the server as well.
        /// </summary>
        private async Task<bool> ImportPatientData()
        {
            var success = false;
            try
            {
                var dialog = new OpenFileDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Title = GetPageStringResource("QueryImportDialogTitle");
                dialog.Filter = GetPageStringResource("ImportExportDialogFilter");

                if (dialog.ShowDialog() == true)
                {
                    string importPath = dialog.FileName;
                    if (importPath != null && importPath != "")
                    {
                        var queryDialog = new MessageDialog(string.Format(GetPageStringResource("QueryImportDialogText"), importPath), GetPageStringResource("QueryImportDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

                        if (await queryDialog.ShowAsync(false, null) == MessageBoxResult.Yes)
                        {
                            await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageImportDatabase"), 0), 0, null);

                            success = await CurrentMasterDataCollection.ImportCollectionAsync(importPath, new PercentProgressCallback(ShowImportDatabasePercent));
                            if (success && VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                            {
                                // Import records from temporary files to a cloud
                                success = await ImportRecordsDataToWebAPIAsync(importPath, false, new PercentProgressCallbackExt(ShowImportDatabasePercentExtended));
                            }

                            HideWaitScreen(false);

                            if (success)
                            {
                                await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"), GetPageStringResource("RecordImportSucceededDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync(false, null);

                                // Reload database
                                await ShowWaitScreen(TorbeVan.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0, null);
                                success = await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(new PercentProgressCallback(VisuPressMainWindow.ShowLoadedDatabasePercent));
                            }
                        }
                    }
                }
                else
                {
                    success = true;
                }

                if (!success)
                {
                    await new ErrorMessageDialog(GetPageStringResource("ImportDatabaseFailedText"), GetPageStringResource("ImportDatabaseFailedTitle")).ShowAsync(false, null);
                }

                return success;
            }
            catch (Exception)
            {
                // A failed import ends with false.
            }
            finally
            {
                var tempPath = "";
                try
                {
                    // Delete temporary import folder
                    tempPath = Path.Combine(Path.GetTempPath(), "VisuPress Import Tmp");
                    Directory.Delete(tempPath, true);
                }
                catch (Exception exc)
                {
                    await Logging.Logger.LogExceptionAsync(string.Format("ImportPatientData() failed! Could not delete temporary folder '{0}'.", tempPath), exc);
                }

                HideWaitScreen(false);
            }

            return false;
        }

        /// <summary>
        /// Tells whether the old database folder ("Database" in the document folder) exists, so
        /// that its data can be imported.
        /// </summary>
        private bool ExistOldDatabaseFolder()
        {
            return Directory.Exists(Path.Combine(GeneralSettings.GetVisuPressDocumentFolder(), "Database"));
        }

        /// <summary>
        /// Event on Import Old Datasets Button
        /// </summary>
        /// <param name="sender">Element, of which the Event will be handled</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs">Event Arguments</see></param>
        private async void ImportOldDataButton_Click(object sender, RoutedEventArgs e)
        {
            string exportFileName = "OldFileDatabase.vpzip";

            try
            {
                // The current data is only reloaded when the import reports success; the wait
                // screen is hidden in every case by the finally block.
                if (await this.ImportOldDataBaseAsync(exportFileName,
                    this.ShowExportDatabasePercent,
                    this.ShowImportDatabasePercent,
                    this.ShowImportDatabasePercentExtended))
                {
                    // Info Dialog
                    await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"),
                        GetPageStringResource("RecordImportSucceededDialogTitle"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        MessageBoxResult.None).ShowAsync(false, null);

                    // Reload current data
                    await ShowWaitScreen(TorbeVan.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0, null);
                    await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(new PercentProgressCallback(VisuPressMainWindow.ShowLoadedDatabasePercent));
                }
            }
            catch (Exception ex)
            {
                await Logging.Logger.LogExceptionAsync("ImportOldDataButton_Click(...) failed!", ex);
            }
            finally
            {
                HideWaitScreen(false);
            }
        }

        #endregion // Data exchange
    }
}
