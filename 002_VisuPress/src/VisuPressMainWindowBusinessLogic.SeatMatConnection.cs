/*
 * Connects the main window logic to the application's matrix connection managers and drives the
 * seat mat connection, file download and CSV export screens. Reconnection checks validate the
 * master or a client and its sensor and refresh the stored serial numbers. Finishing the
 * connection screen first cancels running handshake operations and blocks until they signal
 * completion through a shared event. It then configures the device and hands the result to a
 * stored callback. The selection screens store the callbacks passed to ShowSelection, and the
 * click handlers later call them with the user's choice.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.SeatMat;
using VisuPress.Properties;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic :
        IPlantaPressConnectionSelection, IPlantaPressDownloadSelection,
        ISeatMatConnectionSelection, ISeatMatDownloadSelection,
        System.ComponentModel.INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        #region Common

        /// <summary>
        /// Uses "as" with "?." so the result is null when Application.Current is not a
        /// VisuPressApp. The array is indexed by the fixed slot numbers below.
        /// </summary>
        public IMatrixConnectionManager[] ArrayConnectionManager => (System.Windows.Application.Current as VisuPressApp)?.ArrayConnectionManager;

        /// <summary>
        /// These are fixed slots in ArrayConnectionManager. The SeatMat_ methods always address
        /// slot 2, whichever manager is current.
        /// </summary>
        public int PlantaPress_ConnectionManagerIdx => 1;
        public int SeatMat_ConnectionManagerIdx => 2;
        public int BedMat_ConnectionManagerIdx => 3;

        /// <summary>
        /// Unlike ArrayConnectionManager, this accessor and the two below dereference the
        /// application directly, so they require Application.Current to be a VisuPressApp. The
        /// index is the integer value of the current enum member.
        /// </summary>
        public int CurrentConnectionManagerIdx => (int)(System.Windows.Application.Current as VisuPressApp).CurrentConnectionManagerType;

        public ConnectionManagerType CurrentConnectionManagertype => (System.Windows.Application.Current as VisuPressApp).CurrentConnectionManagerType;

        public IMatrixConnectionManager CurrentConnectionManager => (System.Windows.Application.Current as VisuPressApp).CurrentConnectionManager;

        /// <summary>
        /// The application does the switching, and its awaited bool is passed back unchanged.
        /// </summary>
        public async Task<bool> SetCurrentConnectionManagerIndex(ConnectionManagerType connectionManagerType)
        {
            return await (System.Windows.Application.Current as VisuPressApp).SetCurrentConnectionManagerIndex(connectionManagerType);
        }
        #endregion

        #region Connection SeatMat

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName, a call without an argument from inside a property raises
        /// PropertyChanged with that property's name.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// checkSensor selects the sensor check; otherwise the client is checked. The method
        /// returns false early when there is no current manager, no connected device set or no USB
        /// master selected.
        /// </summary>
        async Task<bool> ISeatMatConnectionSelection.CheckReconnectionState(ushort devAddr, bool checkSensor)
        {
            bool checkClient = !checkSensor;
            if (CurrentConnectionManager is null) return false;
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet is null) return false;
            if (!CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet) return false;

            try
            {
                // For the master address, the result is MasterReady, but only when handshake
                // events are subscribed for the master. No serial numbers are touched.
                if (devAddr == FtdiCommunication.WifiCommunicationBase.ADDR_MASTER)
                {
                    if (!CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed(FtdiCommunication.WifiCommunicationBase.ADDR_MASTER))
                    {
                        Logger.LogError($"CheckReconnectionState(): Master Handshake events not subscribed!");
                        return false;
                    }
                    return MasterReady;
                }
                else
                {
                    // The client index selects the slot in both serial number arrays and in the
                    // ClientsReadyToMeasure and SensorsReadyToMeasure lists.
                    int clientIdx = CurrentConnectionManager.Connection.Clients.ClientIndexFromAddress(devAddr);

                    // reset serial number on reconnection
                    if (checkClient)
                    {
                        // The slot is set to an empty array rather than null. A check that fails
                        // after this point therefore leaves it empty instead of holding the number
                        // from before the disconnect.
                        SeatMat_CurrentSerialNumberClients[clientIdx] = new byte[0];
                    }
                    else
                    {
                        SeatMat_CurrentSerialNumberSensors[clientIdx] = new byte[0];
                    }

                    // For a compatible client, every gate below must pass: a readable client
                    // serial number, subscribed handshake events, the client ready before, and
                    // RSSI above the threshold. A sensor check also needs the sensor ready before
                    // and a readable sensor serial number. Any failed gate is logged and falls
                    // through to the final return false.
                    if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                    {
                        // read new serial number on reconnection
                        byte[] serialNoClient = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_SERIALNUMBER);
                        if (serialNoClient == null)
                        {
                            Logger.LogError($"CheckReconnectionState(): Could not read serial number on client with adress {devAddr.ToString()} !");
                            return false;
                        }
                        // In a sensor check, the client slot was not cleared above and keeps its
                        // previous value. Here the read only confirms that the client still
                        // answers.
                        if (!checkSensor)
                        {
                            SeatMat_CurrentSerialNumberClients[clientIdx] = serialNoClient;
                        }

                        if (CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed(devAddr))
                        {
                            // A null list, or one shorter than clientIdx, counts as "not ready
                            // before" instead of throwing. For example, Count 2 with clientIdx 3
                            // goes to the error branch.
                            if (ClientsReadyToMeasure is not null && clientIdx < ClientsReadyToMeasure.Count && ClientsReadyToMeasure[clientIdx] == true)
                            {
                                // The comparison is strict, so an RSSI exactly equal to the
                                // configured threshold is treated as a bad signal.
                                if (CurrentConnectionManager.Connection.Clients.GetRSSI(clientIdx) > Properties.Settings.Default.RSSIThresholdStreamingAlarm)
                                {
                                    if (checkClient)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        // The same null and length guard is applied to the sensor
                                        // readiness list before its entry is read.
                                        if (SensorsReadyToMeasure is not null && clientIdx < SensorsReadyToMeasure.Count && SensorsReadyToMeasure[clientIdx] == true)
                                        {
                                            // read new serial number on reconnection
                                            byte[] serialNoSensor = await CurrentConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_SERIALNUMBER);
                                            if (serialNoSensor == null)
                                            {
                                                Logger.LogError($"CheckReconnectionState(): Could not read serial number on sensor on client with adress {devAddr.ToString()} !");
                                                return false;
                                            }
                                            // Only when every gate has passed does the sensor slot
                                            // receive the new serial number. Otherwise it stays
                                            // empty after the reset above.
                                            SeatMat_CurrentSerialNumberSensors[clientIdx] = serialNoSensor;

                                            return true;
                                        }
                                        else
                                        {
                                            Logger.LogError($"CheckReconnectionState(): Sensor on Client with adress {devAddr.ToString()} was not valid connected before!");
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.LogError($"CheckReconnectionState(): Bad signal detected < -85dBm on client with adress {devAddr.ToString()} !");
                                }
                            }
                            else
                            {
                                Logger.LogError($"CheckReconnectionState(): Client with adress {devAddr.ToString()} was not valid connected before!");
                            }
                        }
                        else
                        {
                            Logger.LogError($"CheckReconnectionState(): Client Handshake events not subscribed on client with adress {devAddr.ToString()} !");
                        }
                    }
                    else
                    {
                        // read new serial number on reconnection
                        byte[] serialNoClient = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_SERIALNUMBER);
                        // For a client not reported as compatible, the method returns true whether
                        // or not the serial number could be read. Only the client slot is updated,
                        // and only on success, so a sensor slot cleared above stays empty.
                        if (serialNoClient != null)
                        {
                            SeatMat_CurrentSerialNumberClients[clientIdx] = serialNoClient;
                        }
                        else
                        {
                            Logger.LogError($"CheckReconnectionState(): Could not read serial number on client with adress {devAddr.ToString()} !");
                        }
                        return true;
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions, for example from the device property reads, are logged, and the
                // method then returns false below.
                Logger.LogException($"CheckReconnectionState(...) failed unexpected!", ex);
            }
            return false;
        }

        /// <summary>
        /// Cleanup runs before the search, so the search starts with no device set carried over.
        /// Progress is reported through the manager's search progress callback.
        /// </summary>
        public async Task<bool> ConnectDevices(UserControl connectionScreen, ConnectionScreenType screenType, bool bForceCompleteReconnect = false)
        {
            CurrentConnectionManager.Connection.CleanupConnectedDevice();
            return await CurrentConnectionManager.Connection.Master.SearchDevices(CurrentConnectionManager.Connection.Callbacks.OnDeviceSearchProggressCallback, bForceCompleteReconnect);
        }

        /// <summary>
        /// InvokeAsync is not awaited, so this returns before the screen is actually hidden.
        /// </summary>
        void ISeatMatConnectionSelection.CloseConnections()
        {
            TackMainWindow.Dispatcher.InvokeAsync(async () =>
            {
                if (SeatMat_ConnectionScreen != null)
                {
                    await TackMainWindow.SetTopMostScreenVisibility(SeatMat_ConnectionScreenElementName, Visibility.Hidden);
                }
            });
        }

        /// <summary>
        /// The lock makes the check-and-set of the flag atomic, so a second click while the first
        /// is still awaiting returns at once. Okay and Cancel share this flag, so the two buttons
        /// also exclude each other. The finally block clears the flag even after an exception, so
        /// the buttons do not stay blocked.
        /// </summary>
        private async void SeatMat_DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncConnectionScreenBtnLock)
            {
                if (!SeatMat_IsAsyncConnectionScreenBtnClickFinished) return;
                SeatMat_IsAsyncConnectionScreenBtnClickFinished = false;
            }

            try
            {
                bool bRes = await SeatMat_DeviceConnectionsFinishOkay();
            }
            catch (Exception ex)
            {
                Logger.LogException($"SeatMat_DeviceConnectionOkay_Click() failed!", ex);
            }
            finally
            {
                SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Uses the same guard flag as the Okay handler and resets it the same way.
        /// </summary>
        private async void SeatMat_DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncConnectionScreenBtnLock)
            {
                if (!SeatMat_IsAsyncConnectionScreenBtnClickFinished) return;
                SeatMat_IsAsyncConnectionScreenBtnClickFinished = false;
            }

            try
            {
                bool bRes = await SeatMat_DeviceConnectionsFinishCancel();
            }
            catch (Exception ex)
            {
                Logger.LogException($"SeatMat_DeviceConnectionCancel_Click() failed!", ex);
            }
            finally
            {
                SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        public async Task<bool> SeatMat_DeviceConnectionsFinishOkay()
        {
            // The device set is read from the seat mat slot, not from CurrentConnectionManager. If
            // nothing is connected it is null, and the cancel path is taken.
            MatrixDeviceSetInfo selectedDevice = ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;
            return await SeatMat_DeviceConnectionsFinished(selectedDevice);
        }

        public async Task<bool> SeatMat_DeviceConnectionsFinishCancel()
        {
            // A null device skips the configuration step, but operations are still stopped and the
            // finish callback still receives null.
            return await SeatMat_DeviceConnectionsFinished(null);
        }

        public void SeatMat_StopDeviceConnectionOperations()
        {
            // A closed connection runs no operation that could signal its end.
            if (m_arrDeviceConnectionClosed[SeatMat_ConnectionManagerIdx])
            {
                return;
            }
            // This blocks until the running handshake operations set the finished event. Marking
            // the slot closed afterwards makes later calls return immediately.
            SeatMat_CancelAndWaitForDeviceConnectionOperationsFinished();
            m_arrDeviceConnectionClosed[SeatMat_ConnectionManagerIdx] = true;
        }

        public async Task<bool> SeatMat_DeviceConnectionsFinished(MatrixDeviceSetInfo selectedDevice)
        {
            // Operations are stopped first so that no handshake operation runs while the scan rate
            // and IMU request are sent.
            SeatMat_StopDeviceConnectionOperations();

            if (selectedDevice != null)
            {
                try
                {
                    // The finally block hides the wait screen even when configuration throws. The
                    // exception is only logged, and the method still goes on to the callback.
                    TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_ConnectingDevices);

                    await SetScanRate();
                    await SetIMUDataRequest(new IMUDataRequest());
                }
                catch (Exception ex)
                {
                    Logger.LogException($"SeatMat_DeviceConnectionsFinished(...) something went wrong!", ex);
                }
                finally
                {
                    TackMainWindow.HideWaitScreen(false);
                }
            }

            // The wait screen is hidden once more before the callback runs. The method returns
            // true on every path, including cancel and failed configuration.
            if (SeatMat_CallbackForOnDeviceConnectionsFinished != null)
            {
                TackMainWindow.HideWaitScreen(false);
                SeatMat_CallbackForOnDeviceConnectionsFinished?.Invoke(selectedDevice);
            }
            return true;
        }

        private object SeatMat_InitConnectedUSBDevicesSelection()
        {
            // The Okay button is disabled before scanning and is not re-enabled in this method.
            TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_SearchConnectedDevices, 0);
            if (UsedSeatMat_ConnectionScreen != null)
            {
                UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
            }
            List<FTDI_USBDeviceInfo> usbDevices_Connected = ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.GetFTDIUSBDevices();
            TackMainWindow.HideWaitScreen(false);

            // The list is returned typed as object.
            // SeatMat_ConnectedUSBDevicesSelectionFinishedAsync later casts the chosen entry back
            // to FTDI_USBDeviceInfo.
            return usbDevices_Connected;
        }

        private async Task<bool> SeatMat_ConnectedUSBDevicesSelectionFinishedAsync(object selectionResult)
        {

            // The selection is closed both here and in finally, so the screen is hidden even if an
            // exception is thrown between them.
            bool bRes = false;
            try
            {
                (this as IDeviceSelection).CloseSelection();
                if (selectionResult != null)
                {
                    // If the selection is not an FTDI_USBDeviceInfo, the cast throws
                    // InvalidCastException. The catch below handles it, and the method returns
                    // false.
                    bRes = await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.SetCurrentUSBMaster((FTDI_USBDeviceInfo)selectionResult);
                }
                else
                {
                    if (UsedSeatMat_ConnectionScreen != null)
                    {
                        // Dispatcher.Invoke runs the control updates synchronously on the UI
                        // thread, where WPF control properties must be set.
                        Application.Current?.Dispatcher?.Invoke(new Action(() =>
                        {
                            UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl.DescriptionColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                            UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl.Description = Properties.VisuPressMainWindow.ConnectionScreenMsg_NoMasterSelected;
                        }));
                    }
                }
                return bRes;
            }
            catch (System.Exception ex)
            {
                // The exception is logged asynchronously. finally still runs, and false is
                // returned after it.
                await Logger.LogExceptionAsync("Verbindung mit USB Gerät kann nicht hergestellt werden!", ex);
            }
            finally
            {
                (this as IDeviceSelection).CloseSelection();
                TackMainWindow.HideWaitScreen(false);
                // On success MasterCount becomes 1. On failure the operations-finished event is
                // set, which releases a thread blocked in
                // SeatMat_CancelAndWaitForDeviceConnectionOperationsFinished.
                // SignalEvent_DeviceSelected is set in both cases.
                if (bRes)
                {
                    MasterCount = 1;
                }
                else SeatMat_SignalEvent_DeviceConnectionOperationsFinished.Set();
                SignalEvent_DeviceSelected.Set();
            }
            return false;
        }

        private void SeatMat_ResetWifiOperationCancelationToken()
        {
            // A fresh source replaces the canceled one, so the next handshake operations start
            // with a token that is not canceled.
            SeatMat_CancellationHandshakeOperations = new CancellationTokenSource();
        }

        private void SeatMat_CancelAndWaitForDeviceConnectionOperationsFinished()
        {
            // If cancellation was already requested, the method returns without waiting on the
            // event a second time.
            if (SeatMat_CancellationHandshakeOperations.IsCancellationRequested)
            {
                return;
            }
            SeatMat_CancellationHandshakeOperations.Cancel();

            // -1 ms equals Timeout.InfiniteTimeSpan in .NET. The calling thread waits with no
            // timeout until the handshake operations, or a failed master selection, set the
            // finished event.
            WaitForEvent(SeatMat_SignalEvent_DeviceConnectionOperationsFinished, TimeSpan.FromMilliseconds(-1));

            // The event is reset and the token replaced only after the wait. The next round then
            // starts with an unsignaled event and a live token, and the IsCancellationRequested
            // check above does not skip it.
            SeatMat_SignalEvent_DeviceConnectionOperationsFinished.Reset();
            SeatMat_ResetWifiOperationCancelationToken();
        }

        /// <summary>
        /// Returns true when every slot is marked closed or the seat mat handshake source is
        /// canceled. That one cancellation check applies to all slots alike. For example, flags
        /// true,false,true,true with an uncanceled source return false at index 1.
        /// ArrayConnectionManager only supplies the count, so m_arrDeviceConnectionClosed needs at
        /// least as many entries.
        /// </summary>
        private bool SeatMat_AreAllDeviceConnectionClosed
        {
            get
            {
                int arrIdx = 0;
                foreach (var connectionManager in ArrayConnectionManager)
                {
                    if (!m_arrDeviceConnectionClosed[arrIdx] && !SeatMat_CancellationHandshakeOperations.IsCancellationRequested) return false;
                    arrIdx++;
                }
                return true;
            }
        }
        #endregion

        #region DownloadFileSelection SeatMat

        public void SeatMat_InitFileDownloadSelectionScreen()
        {
            // All captions and tooltips come from the localized main window resources.
            SeatMat_FileDownloadSelectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.FileDownloadSelectionScreenHeaderText;
            SeatMat_FileDownloadSelectionScreen.SelectionDescriptionText = Properties.VisuPressMainWindow.FileDownloadSelectionDescription_Format;

            SeatMat_FileDownloadSelectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionCancelButton_Content;
            SeatMat_FileDownloadSelectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionCancelButtonToolTip_Content;

            SeatMat_FileDownloadSelectionScreen.RemoveButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionRemoveButton_Content;
            SeatMat_FileDownloadSelectionScreen.RemoveButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionRemoveButtonToolTip_Content;

            SeatMat_FileDownloadSelectionScreen.DownloadButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionDownloadButton_Content;
            SeatMat_FileDownloadSelectionScreen.DownloadButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionDownloadButtonToolTip_Content;

            // Each handler is removed before it is added, so calling this init more than once
            // still leaves exactly one subscription per event.
            SeatMat_FileDownloadSelectionScreen.OnCancelClick -= SeatMat_SelectionCancel_ClickAsync;
            SeatMat_FileDownloadSelectionScreen.OnCancelClick += SeatMat_SelectionCancel_ClickAsync;

            SeatMat_FileDownloadSelectionScreen.OnRemoveClick -= SeatMat_RemoveClickAsync;
            SeatMat_FileDownloadSelectionScreen.OnRemoveClick += SeatMat_RemoveClickAsync;

            SeatMat_FileDownloadSelectionScreen.OnDownloadClick -= SeatMat_DownloadClickAsync;
            SeatMat_FileDownloadSelectionScreen.OnDownloadClick += SeatMat_DownloadClickAsync;

            TackMainWindow.AddTopMostScreenElement(SeatMat_FileDownloadSelectionScreenElementName, SeatMat_FileDownloadSelectionScreen, new System.Windows.Size(0, 0), 199);
        }

        async Task<bool> ISeatMatDownloadSelection.ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
        {
            // Without master data, nothing is shown and the method returns false.
            if (CurrentMasterData is null) return false;

            // The init callback must return a List<DeviceFileInfo> or null. Null makes the method
            // show an error dialog and return false without opening the screen.
            List<DeviceFileInfo> selectionListItems = (List<DeviceFileInfo>)await OnInitSelection();
            if (selectionListItems == null)
            {
                var messageDlg = new ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorReadFilesDialogText, Properties.VisuPressMainWindow.ErrorReadFilesDialogTitle);
                await messageDlg.ShowAsync();
                return false;
            }
            await CurrentVisuPressPage.Dispatcher.InvokeAsync(async () =>
            {
                // These callbacks are stored for the click handlers below. The init callback is
                // kept so that the list can be reloaded after a download.
                SeatMat_CallbackForOnSelectionFinished = OnSelectionFinished;
                SeatMat_CallbackForOnInitSelection = OnInitSelection;

                if (SeatMat_FileDownloadSelectionScreen != null)
                {
                    SeatMat_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
                    await TackMainWindow.Dispatcher.InvokeAsync(async () => await TackMainWindow.SetTopMostScreenVisibility(SeatMat_FileDownloadSelectionScreenElementName, Visibility.Visible));
                }
            });
            // Returns true once the dispatched work has finished. The visibility change itself is
            // queued on the main window's dispatcher.
            return true;
        }

        void ISeatMatDownloadSelection.CloseSelection()
        {
            // The hide is queued on the dispatcher, so this returns before the screen disappears.
            CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
            {
                if (SeatMat_FileDownloadSelectionScreen != null)
                {
                    TackMainWindow.Dispatcher.InvokeAsync(async () => await TackMainWindow.SetTopMostScreenVisibility(SeatMat_FileDownloadSelectionScreenElementName, Visibility.Hidden));
                }
            });

        }

        private async void SeatMat_SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Cancel reports a null file list together with FileSelectionResultType.Cancel.
            if (SeatMat_CallbackForOnSelectionFinished != null) await SeatMat_CallbackForOnSelectionFinished?.Invoke(null, FileSelectionResultType.Cancel);
        }

        private async Task SeatMat_RemoveClickAsync(object sender, List<DeviceFileInfo> filesToRemove)
        {
            // Passes the chosen files with RemoveAndReload. This handler does not refresh the list
            // itself, unlike the download handler.
            if (SeatMat_CallbackForOnSelectionFinished != null) await SeatMat_CallbackForOnSelectionFinished?.Invoke(filesToRemove, FileSelectionResultType.RemoveAndReload);
        }

        private async Task SeatMat_DownloadClickAsync(object sender, List<DeviceFileInfo> filesToDownload)
        {
            if (SeatMat_CallbackForOnSelectionFinished != null)
            {
                // The list is refreshed only when the callback returns true. A null result from
                // the refresh leaves the previous list on screen.
                if (await SeatMat_CallbackForOnSelectionFinished?.Invoke(filesToDownload, FileSelectionResultType.Load))
                {
                    if (SeatMat_CallbackForOnInitSelection != null)
                    {
                        // refresh list
                        List<DeviceFileInfo> selectionListItems = (List<DeviceFileInfo>)await SeatMat_CallbackForOnInitSelection();
                        if (selectionListItems != null)
                        {
                            SeatMat_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
                        }
                    }
                }
            }
        }
        #endregion

        #region CSV export options
        private void CSVOptionsDialog_DialogClosed(MessageBoxResult screenResult)
        {
            // A dialog closed before any ShowSelection call has no callback and is ignored.
            if (CallbackForOnCSVOptionsSelectionFinished == null)
                return;

            // Passes the dialog's MessageBoxResult unchanged to the callback stored by
            // ShowSelection.
            CallbackForOnCSVOptionsSelectionFinished(screenResult);
        }

        void ICSVOptionsSelection.ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            CallbackForOnCSVOptionsSelectionFinished = OnSelectionFinished;
            CallbackForOnCSVOptionsInitSelection = OnInitSelection;

            // The init callback must return a boxed bool. Null or another type makes this cast
            // throw.
            CsvOptionsScreen.HasTara = (bool)OnInitSelection();

            CsvOptionsScreen.UseZones = false;
            // UseIMU is true only when the setting is exactly the string "1.0". The screen is then
            // shown through the two dispatchers without waiting.
            CsvOptionsScreen.UseIMU = Properties.Settings.Default.UsedSupportedIMUVersion == "1.0";
            CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
            {
                if (CsvOptionsScreen != null)
                {
                    TackMainWindow.Dispatcher.InvokeAsync(async () => await TackMainWindow.SetTopMostScreenVisibility(CsvOptionsScreenElementName, Visibility.Visible));
                }
            });
        }
        void ICSVOptionsSelection.CloseSelection()
        {
            CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
            {
                if (CsvOptionsScreen != null)
                {
                    // The hide is queued on the main window's dispatcher without waiting, as in
                    // the other CloseSelection methods.
                    TackMainWindow.Dispatcher.InvokeAsync(async () => await TackMainWindow.SetTopMostScreenVisibility(CsvOptionsScreenElementName, Visibility.Hidden));
                }
            });
        }

        /// <summary>
        /// Exposes the same CsvOptionsScreen instance that ShowSelection configures.
        /// </summary>
        CSVOptionsScreen ICSVOptionsSelection.CSVOptionsCtrl => CsvOptionsScreen;
        #endregion
    }
}
