/*
 * Deletes a chosen set of recordings from every connected client of the measurement device, after
 * the user confirms. For each file and each compatible client connection it deletes the .bin,
 * .info and .tara variants of the device path, and it reports progress on the wait screen. It then
 * shows either an error dialog or a summary with the number of deleted files. Finally it hides the
 * wait screen and, if asked to, reloads the device file list (plus hardware log files when
 * enabled) into the download selection screen, newest first.
 */
using FtdiCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Logik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        #region File handling methods

        /// <summary>
        /// Rempves all files from tack/devce
        /// </summary>
        /// <returns>whole task Success</returns>
        public async Task<bool> RemoveAllFiles(List<DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved = true)
        {
            // Starts as true, so a declined confirmation still returns true; it is set to false
            // only by a missing connection, a failed .bin delete or an exception.
            bool wholeTaskSuccess = true;
            MessageBoxResult showMSgBoxResult = MessageBoxResult.No;
            // A null or empty list returns false right away, before the try, so no dialog is
            // shown, no wait screen is hidden and no list is reloaded.
            if (filesToRemove == null || filesToRemove.Count == 0)
            {
                return false;
            }
            try
            {
                if ((ConnectionManager != null)
                    && (ConnectionManager.Connection.CurrentConnectedDeviceSet != null)
                    && (filesToRemove != null))
                {
                    // The dialog's default result is No, so only an explicit Yes starts deleting.
                    MessageDialog confirmDialog = new MessageDialog(
                        string.Format(Properties.VisuPressMainWindow.RemoveAllFileDialogText, filesToRemove.Count),
                        Properties.VisuPressMainWindow.RemoveFileDialogTitle,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No);

                    // The result is kept outside the try because the finally block reloads the
                    // file list only when the user answered Yes.
                    showMSgBoxResult = confirmDialog.Show();

                    if (showMSgBoxResult == MessageBoxResult.Yes)
                    {
                        await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDeleteDownload);
                        if (filesToRemove != null)
                        {
                            // Progress denominator is files times connections, e.g. 3 files on 2
                            // connections gives 6.
                            int max = filesToRemove.Count * (int)ConnectionManager.Connection.Clients.ConnectionCount;
                            string waitScreenMsg = "";
                            int fileSuccesfulDelCount = 0;
                            for (int i = 0; i < filesToRemove.Count; i++)
                            {
                                bool fileInstanceIsFullDeleted = false;
                                // Progress advances per file, not per connection: with max 6, file
                                // index 1 shows 16 and file index 2 shows 33.
                                int percentageDone = i * 100 / max;

                                for (int conectionIndex = 0; conectionIndex < ConnectionManager.Connection.Clients.ConnectionCount; conectionIndex++)
                                {
                                    // A client that is not compatible is skipped for this file,
                                    // and max is lowered by one. The reduction adds up across
                                    // files. If max drops to 0, the display falls back to 100
                                    // instead of dividing by zero.
                                    if (!ConnectionManager.Connection.IsCompatibleClientConnected(conectionIndex))
                                    {
                                        max--;
                                        percentageDone = 100;
                                        if (max > 0)
                                        {
                                            percentageDone = i * 100 / max;
                                        }

                                        waitScreenMsg = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), i + 1, filesToRemove.Count);
                                        await TackMainWindow.ChangeWaitScreenMessage(waitScreenMsg + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, percentageDone));
                                        continue;
                                    }
                                    var clientAddress = ConnectionManager.Connection.Clients.ClientAddressFromIndex(conectionIndex);
                                    
                                    DeviceFileInfo fileToDel = filesToRemove[i];

                                    bool currFileExistInFolder = true;

                                    // The existence flags exist only for clients 0 and 1, so on
                                    // any further connection a file is always treated as present.
                                    if (conectionIndex == 0)
                                    {
                                        currFileExistInFolder = fileToDel.RecordExistOnClient0;
                                    }
                                    else if (conectionIndex == 1)
                                    {
                                        currFileExistInFolder = fileToDel.RecordExistOnClient1;
                                    }

                                    string binExt = ".bin";
                                    string infoExt = ".info";
                                    string taraExt = ".tara";

                                    // GetExtension includes the dot, so "rec.dat" becomes
                                    // "rec.bin". Replace swaps every occurrence of that text in
                                    // the path. A path with no extension makes Replace throw on an
                                    // empty old value, and the catch block then turns that into a
                                    // false result.
                                    var pathFileToDel = fileToDel.FilePathDevice.Replace(System.IO.Path.GetExtension(fileToDel.FilePathDevice), binExt);
                                    var pathFileInfoToDel = fileToDel.FilePathDevice.Replace(System.IO.Path.GetExtension(fileToDel.FilePathDevice), infoExt);
                                    var pathTaraFileToDel = fileToDel.FilePathDevice.Replace(System.IO.Path.GetExtension(fileToDel.FilePathDevice), taraExt);
                                    // The three deletes run one after another on the same client.
                                    // Only the .bin result decides success; the .info and .tara
                                    // results are not checked.
                                    var resultBinFile = await ConnectionManager.Files.DeleteFile(clientAddress, pathFileToDel);
                                    var resultInfoFile = await ConnectionManager.Files.DeleteFile(clientAddress, pathFileInfoToDel);
                                    var resultTaraFile = await ConnectionManager.Files.DeleteFile(clientAddress, pathTaraFileToDel);


                                    // A failed .bin delete counts as a failure only if the record
                                    // was known to exist on that client. A failed delete of a file
                                    // that was absent is treated as fully deleted.
                                    if (resultBinFile == false && currFileExistInFolder == true)
                                    {
                                        wholeTaskSuccess = false;
                                        fileInstanceIsFullDeleted = false;
                                    }
                                    else
                                    {
                                        // This flag is overwritten on every compatible connection,
                                        // so the count below follows the outcome of the last
                                        // compatible client visited for this file.
                                        fileInstanceIsFullDeleted = true;
                                    }

                                    waitScreenMsg = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), i + 1, filesToRemove.Count);
                                    await TackMainWindow.ChangeWaitScreenMessage(waitScreenMsg + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, percentageDone));
                                }

                                // Zähle Anzahl der gelöschten Dateien
                                if (fileInstanceIsFullDeleted)
                                {
                                    // Files where every connection was skipped as incompatible
                                    // keep the flag false and are not counted.
                                    fileSuccesfulDelCount++;
                                }

                            }

                            // Forces the display to 100 percent after the loop, because the
                            // per-file percentage never reaches it.
                            await TackMainWindow.ChangeWaitScreenMessage(waitScreenMsg + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, 100));

                            if (wholeTaskSuccess == false)
                            {
                                // One failed .bin delete on any client is enough to show this
                                // error dialog instead of the summary.
                                MessageDialog errorDialog = new ErrorMessageDialog
                                           (Properties.VisuPressMainWindow.ErrorRemoveFilesDialogText,
                                           Properties.VisuPressMainWindow.ErrorRemoveFilesDialogTitle);
                                await errorDialog.ShowAsync();
                            }
                            else
                            {
                                
                                // The summary shows how many files were counted as deleted.
                                MessageDialog errorDialog = new MessageDialog
                                          (string.Format(Properties.VisuPressMainWindow.OkayRemoveFilesDialogText, fileSuccesfulDelCount),
                                          Properties.VisuPressMainWindow.ErrorRemoveFilesDialogTitle,
                                          MessageBoxButton.OK,
                                          MessageBoxImage.Asterisk,
                                          MessageBoxResult.OK);
                                await errorDialog.ShowAsync();
                                
                            }
                        }
                    }
                }
                else
                {
                    // No connection manager or no connected device set counts as failure, and no
                    // dialog is shown.
                    wholeTaskSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and the whole task is reported as failed.
                wholeTaskSuccess = false;
                // Exceptions from dialogs, deletes or path handling all end here, so the caller
                // gets false instead of an exception.
                await Logger.LogExceptionAsync("RemoveAllFiles(...) failed!", ex);
            }
            finally
            {
                // Runs on every path inside the try, including a declined dialog and exceptions,
                // so the wait screen opened at the start of deletion is always closed.
                HideWaitScreen();
                // The list is reloaded after a confirmed run even if deletion failed or threw, so
                // the selection screen shows what actually remains on the device.
                if (doReloadListAfterRemoved && showMSgBoxResult == MessageBoxResult.Yes)
                {
                    List<DeviceFileInfo> reloadedFileList = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen);
                    if (Properties.Settings.Default.ShowHardwareLogFiles)
                    {
                        // Hardware log files from their own folder and extension are appended only
                        // when the setting enables them.
                        reloadedFileList.AddRange(await GetDeviceSystemFileList(Properties.Settings.Default.HardwareLogFilesFolder, Properties.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen)   );
                    }
                    // The list is sorted by TimestampUTC descending so the most recent recordings
                    // appear first.
                    List<DeviceFileInfo> reloadedFileListOrderedByDeviceLastModificationDate = reloadedFileList.OrderByDescending(x => x.TimestampUTC).ToList();
                    ThisPage.MainWindowFileDownloadSelectionScreen.SelectionItemList = reloadedFileListOrderedByDeviceLastModificationDate;
                }
            }
            return wholeTaskSuccess;
        }
        #endregion  File handling methods
    }
}
