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
            return await RestoreDatabaseZipAsync();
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
                    await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0, null);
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
