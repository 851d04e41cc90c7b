/*
 * Part of the Measurement page that deletes recordings from the connected measuring device and
 * refreshes reference-marker state. The removal method asks the user to confirm. It then goes
 * through every file and every compatible client, deleting the .bin, .info and .tara files that
 * belong to each device path. Meanwhile it updates a wait screen with a percentage, and at the end
 * it reports success or failure in a dialog. After a confirmed removal it can rebuild the device
 * file list shown in the download selection screen. A second method rescans the current record's
 * remarks for reference markers and refreshes the marker buttons, and a third hands records to the
 * export routine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VPCore = VisuPress.CoreTypes;
using VPMDComp = MasterDataComponents;
using VisuPress.Logging;
using VisuPress.CoreTypes;
using VisuPressPlugins;
using Talmevio.AppConstructionKit.AppControls;
using Microsoft.Win32;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppPage;
using System.Drawing;
using Image = System.Windows.Controls.Image;
using System.Threading.Tasks;
using FtdiCommunication;
using MeasuringComponents.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using System.IO;


namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles,
        ISupportDataVisualization2Plugin,
        ISupportDataVisualizationPlugin,
        ISupportGeneralStatisticData2Plugin,
        ISupportGeneralStatisticDataPlugin
    {

        /// <summary>
        /// Deletes the given device records from each connected compatible client after a Yes/No
        /// confirmation and optionally reloads the device file list afterwards. It returns false
        /// for an empty list, a missing connection, a failed required deletion or an exception.
        /// </summary>
        private async Task<bool> ConnectedDeviceRemoveAllRecords(List<DeviceFileInfo> filesToRemove, bool doReloadListAfterRemoved)
        {
            bool isSuccessful = true;
            // Starts as No so the list reload at the end only runs after a real confirmation;
            // early returns and exceptions before the dialog leave it at No.
            MessageBoxResult okayMessageBoxResult = MessageBoxResult.No;

            // This return happens before the try block, so HideWaitScreen is not called on this
            // path.
            if (filesToRemove == null || filesToRemove.Count == 0)
            {
                return false;
            }

            try
            {
                // Returning here still runs the finally block below, so HideWaitScreen is called.
                if (ConnectionManager == null || ConnectionManager.Connection.CurrentConnectedDeviceSet == null || filesToRemove == null)
                {
                    return false;
                }

                // The confirmation text is formatted with the number of files, and No is the
                // default button.
                var messageBox = new MessageDialog(string.Format(Properties.VisuPressMainWindow.RemoveAllFileDialogText, filesToRemove.Count),
                    Properties.VisuPressMainWindow.RemoveFileDialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                okayMessageBoxResult = messageBox.Show(false);

                if (okayMessageBoxResult == MessageBoxResult.Yes)
                {
                    await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDeleteDownload);

                    if (filesToRemove != null)
                    {
                        int removedSuccessCount = 0;
                        int fileCounter = 0;

                        // ClientCount we count the received noAcks, in the end the noAck Count = ClientCount
                        int clientCount = filesToRemove.Count * (int)ConnectionManager.Connection.Clients.ConnectionCount;
                        decimal totalPercent = 0;

                        string waitScreenMessagePostfix = "";

                        while (fileCounter < filesToRemove.Count)
                        {
                            // Reset for each file, but every compatible client overwrites it, so
                            // the value checked after the client loop reflects the last compatible
                            // client processed for this file.
                            bool reducedCount = false;

                            // This is integer division before the decimal assignment. With 3 files
                            // and 2 clients, clientCount is 6, so the second file (fileCounter 1)
                            // shows 100 / 6 = 16. If the connection count is 0, clientCount is 0
                            // and this division throws; the catch then logs it and the method
                            // returns false.
                            totalPercent = (fileCounter * 100) / (clientCount);

                            int clientIndex = 0;
                            while (clientIndex < ConnectionManager.Connection.Clients.ConnectionCount) // that we w8 till all clients sent us back there confirmation
                            {

                                // Incompatible clients are not touched; the else branch takes them
                                // out of the progress denominator instead.
                                if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIndex))
                                {
                                    ushort clientAddress = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIndex);

                                    var curentFileDataInfo = filesToRemove[fileCounter];
                                    bool isRecordFileExistsOnRecorder = true; // when there was not file found, then we dont hang, in this case we cant send back a ack
                                    // Only client indexes 0 and 1 have a per-file existence flag.
                                    // Any higher index keeps true, so a failed .bin deletion there
                                    // always counts as a failure.
                                    if (clientIndex == 0)
                                    {
                                        isRecordFileExistsOnRecorder = curentFileDataInfo.RecordExistOnClient0;

                                    }
                                    else if (clientIndex == 1)
                                    {
                                        isRecordFileExistsOnRecorder = curentFileDataInfo.RecordExistOnClient1;
                                    }

                                    // Each name is built by swapping the device file's extension
                                    // text for the new one; string.Replace swaps every occurrence
                                    // of that text in the path, not only the trailing one.
                                    string removeFileNameRec = curentFileDataInfo.FilePathDevice.Replace(Path.GetExtension(curentFileDataInfo.FilePathDevice), ".bin");
                                    string removeFileNameInfo = curentFileDataInfo.FilePathDevice.Replace(Path.GetExtension(curentFileDataInfo.FilePathDevice), ".info");
                                    string removeFileNameTara = curentFileDataInfo.FilePathDevice.Replace(Path.GetExtension(curentFileDataInfo.FilePathDevice), ".tara");

                                    // Only the .bin result decides success; the .info and .tara
                                    // results are discarded.
                                    bool isOkayBin = await ConnectionManager.Files.DeleteFile(clientAddress, removeFileNameRec);
                                    await ConnectionManager.Files.DeleteFile(clientAddress, removeFileNameInfo);
                                    await ConnectionManager.Files.DeleteFile(clientAddress, removeFileNameTara);

                                    if (isOkayBin == false && isRecordFileExistsOnRecorder == true) // when there was not file found, then we dont hang, in this case we cant send back a ack
                                    {
                                        isSuccessful = false;
                                        reducedCount = false;
                                    }
                                    else
                                    {
                                        reducedCount = true;
                                    }

                                    // The progress text combines the 1-based file position with
                                    // the percentage computed at the start of this file's pass.
                                    waitScreenMessagePostfix = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), fileCounter + 1, filesToRemove.Count);
                                    await TackMainWindow.ChangeWaitScreenMessage(waitScreenMessagePostfix + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, totalPercent), -1, null);

                                    curentFileDataInfo = null;
                                    removeFileNameRec = null;
                                    removeFileNameInfo = null;
                                    removeFileNameTara = null;
                                }
                                else
                                {
                                    // Dropping the incompatible client from the expected count
                                    // keeps the percentage based on clients actually handled. With
                                    // one file and two clients, one of them incompatible, the
                                    // count goes from 2 to 1. Once the count reaches 0 the
                                    // percentage is fixed at 100 rather than divided.
                                    clientCount--;
                                    totalPercent = 100;
                                    if (clientCount > 0)
                                    {
                                        totalPercent = (fileCounter * 100) / (clientCount);
                                    }

                                    waitScreenMessagePostfix = string.Format(GetPageStringResource("WaitScreenMsg_ReadMultiFileDataExtText"), fileCounter + 1, filesToRemove.Count);
                                    await TackMainWindow.ChangeWaitScreenMessage(waitScreenMessagePostfix + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, totalPercent), -1, null);
                                }
                                clientIndex++;
                            }

                            // A file is counted as removed only when its final reducedCount is
                            // true; a file with no compatible client keeps false and is not
                            // counted.
                            if (reducedCount == true)
                            {
                                removedSuccessCount++;
                            }
                            fileCounter++;
                        }

                        // total 100%
                        await TackMainWindow.ChangeWaitScreenMessage(waitScreenMessagePostfix + string.Format(Properties.VisuPressMainWindow.WaitScreenMsg_RemoveFileData, 100), -1, null);

                        // A single failed .bin deletion anywhere shows the error dialog instead of
                        // the success count.
                        if (isSuccessful == false)
                        {
                            MessageDialog errorMessageBox = new ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorRemoveFilesDialogText,
                                Properties.VisuPressMainWindow.ErrorRemoveFilesDialogTitle);
                            await errorMessageBox.ShowAsync(false);
                        }
                        else
                        {
                            // The reported count can be lower than the number of files requested,
                            // as described for reducedCount above.
                            var okayMessageBox = new MessageDialog(string.Format(Properties.VisuPressMainWindow.OkayRemoveFilesDialogText, removedSuccessCount),
                                Properties.VisuPressMainWindow.ErrorRemoveFilesDialogTitle, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                            await okayMessageBox.ShowAsync(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialogs, the device calls or the progress arithmetic are
                // logged and make the method return false.
                isSuccessful = false;
                await Logger.LogExceptionAsync("RemoveAllFiles(...) failed!", ex);
            }
            finally
            {
                // Runs on every path inside the try, so HideWaitScreen is also called when the
                // user declined and this method showed no wait screen.
                HideWaitScreen();
            }

            // The reload depends only on the flag and the confirmation, not on isSuccessful, so it
            // also runs after a failed or aborted removal.
            if (doReloadListAfterRemoved && okayMessageBoxResult == MessageBoxResult.Yes)
            {
                //Reload Liste
                var deviceFileItems = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen);

                // Hardware log files from the configured folder and extension are added only when
                // the setting is on. The combined list is then sorted newest first by
                // TimestampUTC.
                if (Properties.Settings.Default.ShowHardwareLogFiles == true)
                {
                    deviceFileItems.AddRange(await GetDeviceSystemFileList(Properties.Settings.Default.HardwareLogFilesFolder,
                        Properties.Settings.Default.HardwareLogFilesExtension,
                        DevRecordListWaitScreen));
                }

                //Sort die Liste reversed
                ThisPage.MainWindowFileDownloadSelectionScreen.SelectionItemList = deviceFileItems.OrderByDescending(x => x.TimestampUTC).ToList();
            }
            // A declined dialog returns true, because isSuccessful is only cleared by a failed
            // deletion or an exception.
            return isSuccessful;
        }





        /// <summary>
        /// used when we want to reload our reference marker as measurement creates no new object for it
        /// </summary>
        private async Task InitReferenceMarker()
        {
            // The method contains no await, so it runs to completion synchronously and returns an
            // already finished task.
            try
            {
                // Both flags are cleared first so a reference marker that is no longer in the
                // record stops showing as set.
                IsLeftReferenceMarkerSet = false;
                IsRightReferenceMarkerSet = false;

                // Only remarks flagged as markers whose MarkerType is ReferenceMarker are scanned.
                List<Talmevio.AppConstructionKit.AppControls.RemarkItem> remarkList = CurrentDataRecord.RemarkList.FindAll(it =>
                   it.IsMarker == true && it.MarkerType == VisuPress.CoreTypes.MarkerType.ReferenceMarker);

                foreach (Talmevio.AppConstructionKit.AppControls.RemarkItem remarkItem in remarkList)
                {

                    // Because of the else-if, a remark recognised as left is never also tested as
                    // right; separate remarks can still set both flags.
                    if (ReferenceMarkerItem.IsLeftReferenceMarker(remarkItem) == true)
                    {
                        IsLeftReferenceMarkerSet = true;
                    }
                    else if (ReferenceMarkerItem.IsRightReferenceMarker(remarkItem) == true)
                    {
                        IsRightReferenceMarkerSet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("InitReferenceMarker() failed unexpected!", ex);
            }
            finally
            {
                // Raised in finally so both buttons' status symbols and tooltips refresh even when
                // the scan throws and the flags stay as reset.
                NotifyPropertyChanged("LeftReferenceMarkerButton_MarkerStatusSymbol");
                NotifyPropertyChanged("RightReferenceMarkerButton_MarkerStatusSymbol");

                NotifyPropertyChanged("LeftReferenceMarkerButton_Tooltip");
                NotifyPropertyChanged("RightReferenceMarkerButton_Tooltip");
              
            }
        }
     

        /// <summary>
        /// Forwards the same record list and wait-screen control to ExportRecRecordData and returns
        /// its result unchanged.
        /// </summary>
        private async Task<bool> SaveMeasurementDataAsFileWithDialog(List<VPCore.RecordInfoCore> lstDataRecordInfoToExport, WaitScreenCtrl waitScreenCtrl)
        {
            return await ExportRecRecordData(lstDataRecordInfoToExport, waitScreenCtrl);
        }
    }
}
