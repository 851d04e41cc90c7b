using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Helpers;
using Microsoft.Win32;
using System.Windows.Controls;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Newtonsoft.Json;

#if VISUPRESS_LED
using FtdiCommunication;
using FtdiCommunication.PVSlaveConnector;
using FtdiCommunication.VisuSportSki;
#endif

namespace VisuPress
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : VisuPressPageBase
    {
        #region Restore and Import Descendant

        public async Task<bool> RestoreDatabaseZipAsync()
        {
            var success = false;
            try
            {
                try
                {
                    string importPath = null;
                    var dialog = new OpenFileDialog();
                    var initialPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.InitialDirectory = initialPath;
                    dialog.Title = GetPageStringResource("QueryImportDialogTitle");
                    dialog.Filter = GetPageStringResource("ImportExportDialogFilter");

                    if (dialog.ShowDialog() == true)
                    {
                        importPath = dialog.FileName;
                        if (importPath != null && importPath != "")
                        {
                            var queryDialog = new MessageDialog(string.Format(GetPageStringResource("QueryImportDialogText"), importPath), GetPageStringResource("QueryImportDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None)
                            {
                                DialogButtons = MessageBoxButton.YesNo,
                                DialogIcon = MessageBoxImage.Question,
                                DefaultButton = MessageBoxResult.Yes
                            };

                            if (await queryDialog.ShowAsync(false, null) == MessageBoxResult.Yes)
                            {
                                await ShowWaitScreen(string.Format(GetPageStringResource("WaitScreenMessageImportDatabase"), 0), 0, null);

                                if (VisuPressApp.UseDataBaseServer && VisuPressApp.IsDataBaseServerFound)
                                {
                                    success = await CurrentMasterDataCollection.ImportCollectionAsync(importPath, new PercentProgressCallback(ShowImportDatabasePercent));
                                    if (success)
                                    {
                                        // Import records from temporary files to a cloud
                                        success = await ImportRecordsDataToWebAPIAsync(importPath, false, new PercentProgressCallbackExt(ShowImportDatabasePercentExtended));
                                    }
                                }
                                else
                                {
                                    // Import relevant collections
                                    success = await CurrentMasterDataCollection.ImportCollectionAsync(importPath, new PercentProgressCallback(ShowImportDatabasePercent));
                                }

                                HideWaitScreen(false);

                                if (success)
                                {
                                    await new MessageDialog(GetPageStringResource("RecordImportSucceededDialogText"), GetPageStringResource("RecordImportSucceededDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None).ShowAsync(false, null);

                                    // Reload database
                                    await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_LoadingDatabase, 0, null);
                                    success = await VisuPressApp.CurrentMasterDataCollection.LoadCollectionAsync(new PercentProgressCallback(VisuPressMainWindow.ShowLoadedDatabasePercent));
                                }
                            }
                            else
                            {
                                success = true;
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
                catch (Exception exc)
                {
                    await Logging.Logger.LogExceptionAsync("RestoreDatabaseZipAsync() failed!", exc);
                    HideWaitScreen(false);
                    await new ErrorMessageDialog(GetPageStringResource("ImportDatabaseFailedText"), GetPageStringResource("ImportDatabaseFailedTitle")).ShowAsync(false, null);
                }
            }
            finally
            {
                var tempPath = "";
                try
                {
                    // Delete temporary import folder
                    var tempFolder = "VisuPress Import Tmp";
                    tempPath = Path.Combine(Path.GetTempPath(), tempFolder);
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

        #endregion
    }
}
