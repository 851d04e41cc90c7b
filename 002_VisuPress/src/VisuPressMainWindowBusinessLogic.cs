/*
 * Drives the PlantaPress and SeatMat device connection screens and the PlantaPress file download
 * screen by storing each caller's init and finish callbacks and invoking them from the screen
 * button handlers. A connection session starts in ShowConnections, which keeps the finish callback
 * and stops any automatic connection still running; Okay or Cancel then cancels the handshake
 * token, blocks until the finished event is signalled unless the slot is already closed,
 * optionally sets scan rate and IMU request, and hands the chosen device set, or null, to that
 * callback. CheckReconnectionState and the serial-number getters read from the current connection
 * manager's connected device set and refresh the seven-entry serial-number caches. The USB master
 * selection callback signals the events that the cancel-and-wait step and device selection wait
 * on. Download screen buttons report Cancel, Remove or Load through the stored selection callback,
 * and the file list is reloaded after a successful download.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Logging;
using VisuPress.CoreTypes;

namespace VisuPress
{
    /// <summary>
    /// Doing the business logic off the VisuPressMainWindow
    /// </summary>
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        #region FIELDS
        /// <summary>
        /// Per-slot serial number caches with seven entries each; every entry starts as an empty
        /// array, so a slot without a device reads as zero length instead of null.
        /// </summary>
        private byte[][] PlantaPress_ConnectedSerialNumberClients = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        private byte[][] PlantaPress_ConnectedSerialNumberSensors = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        /// <summary>
        /// Written by CheckReconnectionState: the slot is reset to an empty array before each read,
        /// so a failed read leaves no serial number from an earlier check.
        /// </summary>
        private byte[][] PlantaPress_CurrentSerialNumberClients = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        private byte[][] PlantaPress_CurrentSerialNumberSensors = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };

        /// <summary>
        /// Shared by the Okay and Cancel handlers: false while one click is being processed, so a
        /// second click on either button is dropped until the first one has finished.
        /// </summary>
        private bool PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;

        /// <summary>
        /// Finish callback stored by ShowConnections and invoked by
        /// PlantaPress_DeviceConnectionsFinished with the chosen device set, or null on cancel.
        /// </summary>
        private SelectionFinished PlantaPress_CallbackForOnDeviceConnectionsFinished;
        /// <summary>
        /// Stored by ShowSelection; each download screen button reports its result through it,
        /// together with a FileSelectionResultType.
        /// </summary>
        private SelectionFinishedExtAsync PlantaPress_CallbackForOnSelectionFinished;
        /// <summary>
        /// Kept so the download handler can fetch a fresh file list after a successful load.
        /// </summary>
        private InitSelectionAsync PlantaPress_CallbackForOnInitSelection;

        /// <summary>
        /// SeatMat counterparts of the PlantaPress serial number caches, also seven empty entries
        /// to start with.
        /// </summary>
        private byte[][] SeatMat_ConnectedSerialNumberClients = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        private byte[][] SeatMat_ConnectedSerialNumberSensors = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        private byte[][] SeatMat_CurrentSerialNumberClients = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };
        private byte[][] SeatMat_CurrentSerialNumberSensors = new byte[][] { new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0], new byte[0] };

        /// <summary>
        /// Same double-click guard as the PlantaPress flag, for the SeatMat screen.
        /// </summary>
        private bool SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;

        /// <summary>
        /// SeatMat finish callback, stored by ISeatMatConnectionSelection.ShowConnections.
        /// </summary>
        private SelectionFinished SeatMat_CallbackForOnDeviceConnectionsFinished;
        private SelectionFinishedExtAsync SeatMat_CallbackForOnSelectionFinished;
        private InitSelectionAsync SeatMat_CallbackForOnInitSelection;

        private InitSelection CallbackForOnCSVOptionsInitSelection;

        private SelectionFinished CallbackForOnCSVOptionsSelectionFinished;

        private int MaxConnectionCount = 0;

        /// <summary>
        /// Tracks which indexes of the connection managers are fully disposed, so no pending operation is running.
        /// </summary>
        private volatile bool[] m_arrDeviceConnectionClosed = new bool[] { true, true, true, true, true, true, true };

        /// <summary>
        /// This is the used flyout window.
        /// </summary>
        public MainWindow TackMainWindow;

        /// <summary>
        /// Here we store the preloaded start page from the XML DVG
        /// </summary>
        private Page m_NewsPagePreloaded;

        /// <summary>
        /// We want to check after we get Focus if we are connected to the device. Otherwise
        /// we maybe want to change the visibility of the main dialog window
        /// </summary>
        private bool m_bIsNewsPageUpdated = false;

        /// <summary>
        /// Callback to update the Percent number for PropertyDeviceData loading
        /// </summary>
        public PercentProgressCallback PercentOfPatientDataLoadedCallback;

        public bool ShowConnectionViewForRecordDownload = false;

        private uint m_InputBufferSize = 89;

        /// <summary>
        /// Client RSSI values
        /// </summary>
        private sbyte[] m_arrSensorRSSI = new sbyte[] { 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Client SOCI values
        /// </summary>
        private byte[] m_arrSensorSOCI = new byte[] { 0, 0, 0, 0, 0, 0, 0 };

        /// <summary>
        /// Storage for last measured batterie value of stick 1
        /// </summary>
        private byte m_Sensor1SOCI = 0;

        /// <summary>
        /// To display the RSSI Overview tooltip
        /// </summary>
        private string[] m_arrSOCI_ToolTipLabelClients = new string[] { Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text, Properties.VisuPressMainWindow.PleaseConnect_Text };

        /// <summary>
        /// To display a different icon for the RSSI overview
        /// </summary>
        private string[] m_arrSOCI_ToolTipIconClients = new string[] { "Times", "Times", "Times", "Times", "Times", "Times", "Times" };

        /// <summary>
        /// Just a color
        /// </summary>
        private Color[] m_arrSOCI_ToolTipIconColorClients = new Color[] { Colors.Red, Colors.Red, Colors.Red, Colors.Red, Colors.Red, Colors.Red, Colors.Red };

        // Do we have already a registration record on the device?
        private int MasterCount;
        // Are we ready to start measure
        private bool MasterReady = false;
        // For blocking reconnect
        private bool MasterBlocked = false;
        // Resetted
        private bool MasterResetted = false;
        // saves a counter of settings during block
        private ushort MasterBlockCounter = 0;
        // for setting reset
        private ushort MasterResetCounter = 0;

        private SelectionFinished CallbackForOnDeviceSelectionFinished;

        private FTDI_USBDeviceInfo lastConnectedUsbDevice;

        private SelectionFinished CallbackForOnChooseRecordHandlingFinished;

        private SelectionFinishedExt CallbackForOnRecordSelectionFinished;

        private bool[] m_bArrSensorsDefined;

        private SelectionFinishedExt CallbackForOnSetNeutralPressureFinished;

        #endregion // FIELDS

        #region Present-Function

        #region Device-Connection

        /// <summary>
        /// Prepares the <see cref="PlantaPress_ConnectionScreen"/> to make it available for use.
        /// </summary>
        public void PlantaPress_InitConnectionScreen()
        {
            // Texte
            PlantaPress_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
            PlantaPress_ConnectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;
            PlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
            PlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
            PlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;

            // EventHandler
            PlantaPress_ConnectionScreen.OnOkayClick -= PlantaPress_DeviceConnectionOkay_Click;
            // Removing the handler before adding it keeps the subscription single when this init
            // runs more than once; otherwise one click would run the handler twice.
            PlantaPress_ConnectionScreen.OnOkayClick += PlantaPress_DeviceConnectionOkay_Click;
            PlantaPress_ConnectionScreen.OnCancelClick -= PlantaPress_DeviceConnectionCancel_Click;
            PlantaPress_ConnectionScreen.OnCancelClick += PlantaPress_DeviceConnectionCancel_Click;

            // Both signal strength and charge indicators are shown on the connection screen.
            PlantaPress_ConnectionScreen.RSSIFlag_Visibility = Visibility.Visible;
            PlantaPress_ConnectionScreen.SOCIFlag_Visibility = Visibility.Visible;

            // Registers the screen as a top-most element under its name; later calls show or
            // collapse it through that same name.
            TackMainWindow.AddTopMostScreenElement(PlantaPress_ConnectionScreenElementName, PlantaPress_ConnectionScreen, new Size(850, 550));
        }

        /// <summary>
        /// Run an operation to search and connect all devices
        /// </summary>
        async Task<bool> IPlantaPressConnectionSelection.ShowConnections(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            try
            {
                // Stored before anything else so that a later Okay or Cancel click can report back
                // to this caller.
                PlantaPress_CallbackForOnDeviceConnectionsFinished = OnSelectionFinished;

                // The init callback has to return a PlantaPress ConnectionSelectionParameter; any
                // other type throws InvalidCastException, which the catch below logs before the
                // method returns false.
                ConnectionSelectionParameter<VisuPress.PlantaPress.ConnectionScreen> initParam = (ConnectionSelectionParameter<VisuPress.PlantaPress.ConnectionScreen>)OnInitSelection.Invoke();

                // A connection the start view still runs is stopped first; the connection automat
                // starts only on a closed connection.
                PlantaPress_StopDeviceConnectionOperations();
                // Hands screen type and screen to the ShowConnections overload, whose result
                // becomes this call's result.
                return await ShowConnections(initParam.ScreenType, initParam.Screen);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast, is logged and leads to the false below.
                await VisuPress.Logging.Logger.LogExceptionAsync($"{nameof(IPlantaPressConnectionSelection)}.{nameof(IPlantaPressConnectionSelection.ShowConnections)}(...) failed!", ex);
            }
            return false;
        }
        /// <summary>
        /// The VisuConnectionScreen with the its controls currently in use.
        /// </summary>
        public VisuPress.PlantaPress.ConnectionScreen UsedPlantaPress_ConnectionScreen { get; protected set; }

        /// <summary>
        /// Serial number of the client at devIdx as stored in the connected device set; a missing
        /// manager, device set, sensor entry or property gives an empty array rather than null.
        /// </summary>
        byte[] IPlantaPressConnectionSelection.ConnectedSerialNumberClient(int devIdx)
        {
            if (CurrentConnectionManager == null)
                return new byte[0];
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                return new byte[0];

            // The index is passed on unchanged; how an out-of-range index is handled depends on
            // GetSensorDataByIndex.
            MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(devIdx);
            if (sensorData == null)
                return new byte[0];

            byte[] arrRes = new byte[0];
            // TryGetValue overwrites arrRes with the default value when the key is missing, which
            // is why the fallback below returns a fresh empty array.
            if (sensorData.ClientProperties.TryGetValue(BaseConstants.PROP_DEVICE_SERIALNUMBER, out arrRes))
                return arrRes;
            return new byte[0];
        }

        /// <summary>
        /// Same lookup as ConnectedSerialNumberClient, but reads the sensor serial number from
        /// SensorProperties.
        /// </summary>
        byte[] IPlantaPressConnectionSelection.ConnectedSerialNumberSensor(int devIdx)
        {
            if (CurrentConnectionManager == null)
                return new byte[0];
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                return new byte[0];

            MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(devIdx);
            if (sensorData == null)
                return new byte[0];

            byte[] arrRes = new byte[0];
            if (sensorData.SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_SERIALNUMBER, out arrRes))
                return arrRes;
            return new byte[0];
        }

        /// <summary>
        /// Checks whether the device at devAddr can be used again after a reconnect and refreshes
        /// the cached serial numbers on the way. checkSensor selects between a client check and a
        /// sensor check; the master address is answered from MasterReady alone.
        /// </summary>
        async Task<bool> IPlantaPressConnectionSelection.CheckReconnectionState(ushort devAddr, bool checkSensor = false)
        {
            // Exactly one of checkClient and checkSensor is true for any call.
            bool checkClient = !checkSensor;

            if (CurrentConnectionManager == null)
                return false;
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                return false;

            // Without a selected USB master no device can be reached, so the check fails before
            // any device is contacted.
            if (!CurrentConnectionManager.Connection.Master.IsCurrentUSBMasterSet)
                return false;

            try
            {
                // The master has no client slot; it counts as ready only if its handshake events
                // are subscribed and MasterReady is set.
                if (devAddr == WifiCommunicationBase.ADDR_MASTER)
                {
                    if (CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed(WifiCommunicationBase.ADDR_MASTER))
                        return MasterReady;
                    else
                    {
                        Logger.LogError($"{nameof(IPlantaPressConnectionSelection.CheckReconnectionState)}(): Master Handshake events not subscribed!");
                    }
                    return false;
                }

                // Maps the radio address to the slot index used by every per-slot array below.
                int clientIdx = CurrentConnectionManager.Connection.Clients.ClientIndexFromAddress(devAddr);
                // Clears only the cache being checked, so a read that fails below leaves an empty
                // entry instead of an old serial number.
                if (checkClient)
                    PlantaPress_CurrentSerialNumberClients[clientIdx] = new byte[0];
                else
                    PlantaPress_CurrentSerialNumberSensors[clientIdx] = new byte[0];

                // Compatible clients go through the full readiness chain below; other clients only
                // get a best-effort serial read in the else branch.
                if (CurrentConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                {
                    byte[] arrSerialNumber = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_SERIALNUMBER);
                    if (arrSerialNumber == null)
                    {
                        Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Could not read serial number on client with adress " + devAddr.ToString() + " !");
                        return false;
                    }

                    // A sensor check reads the client serial number only to make sure the client
                    // answers, and leaves the client cache empty.
                    if (!checkSensor)
                    {
                        PlantaPress_CurrentSerialNumberClients[clientIdx] = arrSerialNumber;
                    }

                    if (CurrentConnectionManager.Connection.AreHandshakeEventsSubscribed(devAddr))
                    {
                        // The slot must have been marked ready to measure earlier; a missing list
                        // or a slot past its end counts as not ready.
                        if ((ClientsReadyToMeasure != null) && (clientIdx < ClientsReadyToMeasure.Count) && ClientsReadyToMeasure[clientIdx])
                        {
                            // Strictly greater than the RSSIThresholdStreamingAlarm setting: with
                            // a threshold of -85, a reading of -85 fails and -80 passes.
                            if (CurrentConnectionManager.Connection.Clients.GetRSSI(clientIdx) > Properties.Settings.Default.RSSIThresholdStreamingAlarm)
                            {
                                if (checkClient)
                                {
                                    return true;
                                }
                                else
                                {
                                    // A sensor check also needs the sensor slot marked ready, and
                                    // a readable sensor serial number, before it passes.
                                    if ((SensorsReadyToMeasure != null) && (clientIdx < SensorsReadyToMeasure.Count) && SensorsReadyToMeasure[clientIdx])
                                    {
                                        byte[] arrSensorNumber = await CurrentConnectionManager.DeviceSetup.Sensors.GetSensorDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_SENSOR_SERIALNUMBER);
                                        if (arrSensorNumber == null)
                                        {
                                            Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Could not read serial number on sensor on client with adress " + devAddr.ToString() + " !");
                                            return false;
                                        }
                                        // The sensor cache is filled only after all checks passed
                                        // and the read returned data.
                                        PlantaPress_CurrentSerialNumberSensors[clientIdx] = arrSensorNumber;

                                        return true;
                                    }
                                    else
                                    {
                                        Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Sensor on Client with adress " + devAddr.ToString() + " was not valid connected before!");
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Bad signal detected < -85dBm on client with adress " + devAddr.ToString() + " !");
                                return false;
                            }
                        }
                        else
                        {
                            Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Client with adress " + devAddr.ToString() + " was not valid connected before!");
                            return false;
                        }
                    }
                    else
                    {
                        Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Client Handshake events not subscribed on client with adress " + devAddr.ToString() + " !");
                        return false;
                    }
                }
                else
                {
                    // read out serial number not critical, it's only a protocoll note
                    byte[] arrSerialNumber = await CurrentConnectionManager.DeviceSetup.Clients.GetClientDeviceProperty(CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.PnPDeviceId, devAddr, VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_SERIALNUMBER);
                    // For a client that is not compatible, a missing serial number is only logged
                    // and the check still returns true.
                    if (arrSerialNumber != null)
                        PlantaPress_CurrentSerialNumberClients[clientIdx] = arrSerialNumber;
                    else
                    {
                        Logger.LogError(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(): Could not read serial number on client with adress " + devAddr.ToString() + " !");
                    }

                    // In this branch the serial number is stored in the client cache whether the
                    // check was called for the client or for the sensor.
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(nameof(IPlantaPressConnectionSelection.CheckReconnectionState) + "(...) failed unexpected!", ex);
            }
            // Reached only after an exception, which is logged above.
            return false;
        }

        /// <summary>
        /// Disconnects all connections (private async operation
        /// </summary>
        void IPlantaPressConnectionSelection.CloseConnections()
        {
            // Fire-and-forget: the screen is collapsed on the main window dispatcher, and the
            // method returns before that has happened.
            _ = TackMainWindow.Dispatcher.InvokeAsync(async () =>
            {
                if (PlantaPress_ConnectionScreen != null)
                    await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_ConnectionScreenElementName, Visibility.Collapsed);
            });
        }

        /// <summary>
        /// Okay button from device connection page click
        /// </summary>
        private async void PlantaPress_DeviceConnectionOkay_Click(object sender, RoutedEventArgs e)
        {
            // The lock makes testing and clearing the flag one step, so two clicks arriving
            // together cannot both get through; resetting it in finally reopens the buttons even
            // after a failure.
            lock (AsyncConnectionScreenBtnLock)
            {
                if (!PlantaPress_IsAsyncConnectionScreenBtnClickFinished)
                    return; // doppelte Eingaben verhindern
                else
                    PlantaPress_IsAsyncConnectionScreenBtnClickFinished = false;
            }
            try
            {
                await PlantaPress_DeviceConnectionsFinishOkay();
            }
            catch (System.Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync(
                    nameof(PlantaPress_DeviceConnectionOkay_Click) + "() failed!", ex);
            }
            finally
            {
                // Written outside the lock; that is enough here because only the handler that
                // cleared the flag sets it again.
                PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Cancel button from device connection page click
        /// </summary>
        private async void PlantaPress_DeviceConnectionCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same guard and the same shared flag as the Okay handler, so Cancel is ignored while
            // Okay is still being processed, and the other way round.
            lock (AsyncConnectionScreenBtnLock)
            {
                if (!PlantaPress_IsAsyncConnectionScreenBtnClickFinished)
                    return; // doppelte Eingaben verhindern
                else
                    PlantaPress_IsAsyncConnectionScreenBtnClickFinished = false;
            }
            try
            {
                await PlantaPress_DeviceConnectionsFinishCancel();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(nameof(PlantaPress_DeviceConnectionCancel_Click) + "() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
            }
        }

        /// <summary>
        /// Finishing Okay operation of.
        /// </summary>
        public async Task<bool> PlantaPress_DeviceConnectionsFinishOkay()
        {
            // Takes the device set connected on the PlantaPress manager slot; if none is
            // connected, this is null and the finish runs the cancel path.
            MatrixDeviceSetInfo selectedDevice = ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;
            return await PlantaPress_DeviceConnectionsFinished(selectedDevice);
        }

        /// <summary>
        /// Finishing cancel operation of.
        /// </summary>
        public async Task<bool> PlantaPress_DeviceConnectionsFinishCancel()
        {
            // Null tells the finish step to skip device setup and to report a cancel to the
            // caller.
            return await PlantaPress_DeviceConnectionsFinished(null);
        }

        /// <summary>
        /// Stop any automatic connection operation and make sure no operation from internal is running
        /// </summary>
        public void PlantaPress_StopDeviceConnectionOperations()
        {
            // A closed connection runs no operation that could signal its end, so there is
            // nothing to wait for.
            if (m_arrDeviceConnectionClosed[PlantaPress_ConnectionManagerIdx])
            {
                return;
            }
            // Event handshake operations cancellation
            PlantaPress_CancelAndWaitForDeviceConnectionOperationsFinished();
            // closing the device fully
            m_arrDeviceConnectionClosed[PlantaPress_ConnectionManagerIdx] = true;
        }

        /// <summary>
        /// Stop any automatic connection operation and make sure no operation from internal is running
        /// <param name="selectedDevice">The device which is selected by the user - leave empty to cancel</param>
        /// </summary>
        public async Task<bool> PlantaPress_DeviceConnectionsFinished(MatrixDeviceSetInfo selectedDevice)
        {
            // Stops the automatic connection first, so scan rate and IMU requests are not sent
            // while handshake operations are still running.
            PlantaPress_StopDeviceConnectionOperations();

            // Device setup only runs after Okay with a connected device set; errors there are
            // logged and the callback still receives the device.
            if (selectedDevice != null)
            {
                try
                {
                    TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_ConnectingDevices);
                    // Scan rate is set before the IMU data request, and a default IMUDataRequest
                    // is sent.
                    await SetScanRate();
                    await SetIMUDataRequest(new IMUDataRequest());
                }
                catch (System.Exception ex)
                {
                    Logger.LogException($"{nameof(PlantaPress_DeviceConnectionsFinished)}(...) something went wrong!", ex);
                }
                finally
                {
                    TackMainWindow.HideWaitScreen();
                }
            }

            // The wait screen is hidden again before control goes back to the caller, whichever
            // path led here.
            if (PlantaPress_CallbackForOnDeviceConnectionsFinished != null)
            {
                TackMainWindow.HideWaitScreen();
                // The caller gets the chosen device set, or null for cancel or for a missing
                // connection.
                PlantaPress_CallbackForOnDeviceConnectionsFinished?.Invoke(selectedDevice);
            }

            // Returns true whenever it completes; an exception from the callback is not caught
            // here.
            return true;
        }

        /// <summary>
        /// Init function for connected usb PlantaPress_Devices (partially async operation)
        /// </summary>
        private object PlantaPress_InitConnectedUSBDevicesSelection()
        {
            // The wait screen stays up while the USB device list is read, and the Okay button
            // stays disabled until a master has been chosen.
            TackMainWindow.ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_SearchConnectedDevices);
            if (UsedPlantaPress_ConnectionScreen != null)
                UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;

            // Lists FTDI USB devices through the master of the PlantaPress manager slot.
            List<FTDI_USBDeviceInfo> usbDevices = ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.GetFTDIUSBDevices();

            TackMainWindow.HideWaitScreen();
            // Returned as object because the selection framework passes the init result through
            // untyped.
            return usbDevices; // object expected return type
        }

        /// <summary>
        /// Callback for connected usb device selection
        /// </summary>
        private async Task<bool> PlantaPress_ConnectedUSBDevicesSelectionFinishedAsync(object selectionResult)
        {
            // Stays false unless a USB master was chosen and set successfully; the finally block
            // decides on this value which event to signal.
            bool bRes = false;
            try
            {
                ((IDeviceSelection)this).CloseSelection();

                // A null selection means the user chose no master; the connection screen then
                // shows a red message instead.
                if (selectionResult != null)
                {
                    // The cast expects the FTDI_USBDeviceInfo item that came from the list made by
                    // PlantaPress_InitConnectedUSBDevicesSelection.
                    bRes = await ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.SetCurrentUSBMaster((FTDI_USBDeviceInfo)selectionResult);
                }
                else
                {
                    // Dispatcher.Invoke, because brushes and text of the screen control may only
                    // be changed on the UI thread.
                    if (UsedPlantaPress_ConnectionScreen != null)
                        Application.Current?.Dispatcher?.Invoke(() =>
                        {
                            UsedPlantaPress_ConnectionScreen.ConnectionScreenCtrl.DescriptionColor = new SolidColorBrush(Colors.Red);
                            UsedPlantaPress_ConnectionScreen.ConnectionScreenCtrl.Description = Properties.VisuPressMainWindow.ConnectionScreenMsg_NoMasterSelected;
                        });
                }

                return bRes;
            }
            catch (System.Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("Verbindung mit USB Gerät kann nicht hergestellt werden!", ex);
            }
            finally
            {
                ((IDeviceSelection)this).CloseSelection();

                TackMainWindow.HideWaitScreen();

                // On success MasterCount is set to 1; on failure the connection-finished event is
                // set, so a cancel-and-wait on the PlantaPress slot does not block with no
                // connection running.
                if (bRes)
                {
                    MasterCount = 1;
                }
                else
                {
                    PlantaPress_SignalEvent_DeviceConnectionOperationsFinished.Set();
                }

                // Set on every path, success, no selection or exception, so whatever waits for the
                // device choice is released.
                SignalEvent_DeviceSelected.Set();
            }
            // Only reached after an exception, because the try block returns bRes itself.
            return false;
        }

        /// <summary>
        /// Method to prepare a WIFI operation cancelation and call back to unlock functions which relly on wifi operations that are finished.
        /// </summary>
        private void PlantaPress_ResetWifiOperationCancelationToken()
        {
            // A fresh token source is needed because a cancelled one stays cancelled; without it
            // the next handshake run would stop at once.
            PlantaPress_CancellationHandshakeOperations = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancel all Wifi handshake operation and block execution thread until the operations have been finished.
        /// </summary>
        private void PlantaPress_CancelAndWaitForDeviceConnectionOperationsFinished()
        {
            // Once cancellation has been requested, nothing further happens here, which keeps a
            // second stop request from waiting for a signal that will not come again.
            if (PlantaPress_CancellationHandshakeOperations.IsCancellationRequested)
                return;
            PlantaPress_CancellationHandshakeOperations.Cancel();
            // -1 ms is the value .NET wait APIs use for no timeout, so the calling thread blocks
            // until the handshake side sets the event.
            WaitForEvent(PlantaPress_SignalEvent_DeviceConnectionOperationsFinished, TimeSpan.FromMilliseconds(-1));
            // Reset right away so the next cancel waits for a new signal and not for this one.
            PlantaPress_SignalEvent_DeviceConnectionOperationsFinished.Reset();
            // Arms a new token for the next connection run.
            PlantaPress_ResetWifiOperationCancelationToken();
        }

        /// <summary>
        /// Getter to ask if all connection cleanup operations are finished.
        /// </summary>
        private bool PlantaPress_AreAllDeviceConnectionClosed
        {
            get
            {
                // Walks the managers and the closed flags in step, so manager n is checked against
                // flag n.
                int index = 0;
                foreach (IMatrixConnectionManager matrixConnectionManager in ArrayConnectionManager)
                {
                    // A slot counts as closed if its flag is set, or if the PlantaPress handshake
                    // token has been cancelled; that token is shared by all slots.
                    if (!m_arrDeviceConnectionClosed[index] &&
                        !PlantaPress_CancellationHandshakeOperations.IsCancellationRequested)
                        return false;

                    index++;
                }
                // Also true when there are no connection managers at all.
                return true;
            }
        }

        #endregion // Device-Connection

        #region Patient-Data-File-Selection

        /// <summary>
        /// Zeigt die Patientenakten an, die auf dem Device gespeichert sind, und gibt ihnen die Möglichkeit, 
        /// diese herunter zu laden.
        /// </summary>
        public void PlantaPress_InitFileDownloadSelectionScreen()
        {
            // Header, description and button texts come from the resources; the handlers are
            // removed before being added so that repeated init calls keep one subscription each.
            PlantaPress_FileDownloadSelectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.FileDownloadSelectionScreenHeaderText;
            PlantaPress_FileDownloadSelectionScreen.SelectionDescriptionText = Properties.VisuPressMainWindow.FileDownloadSelectionDescription_Format;
            PlantaPress_FileDownloadSelectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionCancelButton_Content;
            PlantaPress_FileDownloadSelectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionCancelButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.RemoveButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionRemoveButton_Content;
            PlantaPress_FileDownloadSelectionScreen.RemoveButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionRemoveButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.DownloadButtonLabel = Properties.VisuPressMainWindow.FileDownloadSelectionDownloadButton_Content;
            PlantaPress_FileDownloadSelectionScreen.DownloadButtonTooltip = Properties.VisuPressMainWindow.FileDownloadSelectionDownloadButtonToolTip_Content;
            PlantaPress_FileDownloadSelectionScreen.OnCancelClick -= PlantaPress_SelectionCancel_ClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnCancelClick += PlantaPress_SelectionCancel_ClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnRemoveClick -= PlantaPress_RemoveClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnRemoveClick += PlantaPress_RemoveClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnDownloadClick -= PlantaPress_DownloadClickAsync;
            PlantaPress_FileDownloadSelectionScreen.OnDownloadClick += PlantaPress_DownloadClickAsync;

            // Registered without a size, unlike the connection screens.
            TackMainWindow.AddTopMostScreenElement(PlantaPress_FileDownloadSelectionScreenElementName, PlantaPress_FileDownloadSelectionScreen);
        }

        /// <summary>
        /// Zeigt die Selektion der Dateien auf dem VisuPress.PlantaPress_Device an.
        /// </summary>
        async Task<bool> IPlantaPressDownloadSelection.ShowSelection(InitSelectionAsync OnInitSelection, SelectionFinishedExtAsync OnSelectionFinished)
        {
            // Without current master data no file selection is shown and the caller gets false.
            if (CurrentMasterData == null)
                return false;

            // The init callback has to return a List of DeviceFileInfo; null goes to the error
            // dialog below, while any other type throws here.
            object objSelectionList = await OnInitSelection();
            List<DeviceFileInfo> selectionListItems = (List<DeviceFileInfo>)objSelectionList;
            // A failed file read shows an error dialog and no selection screen.
            if (selectionListItems == null)
            {
                await new ErrorMessageDialog(Properties.VisuPressMainWindow.ErrorReadFilesDialogText, Properties.VisuPressMainWindow.ErrorReadFilesDialogTitle).ShowAsync();
                return false;
            }

            // Callbacks and the item list are set on the page dispatcher, where the screen is made
            // visible as well.
            await CurrentVisuPressPage.Dispatcher.InvokeAsync(async delegate
            {
                PlantaPress_CallbackForOnSelectionFinished = OnSelectionFinished;
                PlantaPress_CallbackForOnInitSelection = OnInitSelection;
                PlantaPress_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
                await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_FileDownloadSelectionScreenElementName);
            });

            // True means the screen was requested; the user's choice comes later through the
            // stored callback.
            return true;
        }

        void IPlantaPressDownloadSelection.CloseSelection()
        {
            // Two nested fire-and-forget dispatcher calls; the method returns before the screen is
            // collapsed.
            _ = CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
            {
                if (PlantaPress_FileDownloadSelectionScreen != null)
                    _ = TackMainWindow.Dispatcher.InvokeAsync(async () =>
                    {
                        await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_FileDownloadSelectionScreenElementName, Visibility.Collapsed);
                    });
            });
        }

        /// <summary>
        /// On cancel click abortion callback to the PatientMasterData selection.
        /// </summary>
        private async void PlantaPress_SelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Cancel reports no files and FileSelectionResultType.Cancel; the caller decides
            // whether to close the screen.
            if (PlantaPress_CallbackForOnSelectionFinished != null)
                await PlantaPress_CallbackForOnSelectionFinished?.Invoke(null, FileSelectionResultType.Cancel);
        }

        /// <summary>
        /// On remove click callback to the PatientMasterData selection.
        /// </summary>
        private async Task PlantaPress_RemoveClickAsync(object sender, List<DeviceFileInfo> filesToRemove)
        {
            // Remove passes the chosen files with RemoveAndReload; this handler does not refresh
            // the list itself.
            if (PlantaPress_CallbackForOnSelectionFinished != null)
                await PlantaPress_CallbackForOnSelectionFinished?.Invoke(filesToRemove, FileSelectionResultType.RemoveAndReload);
        }

        /// <summary>
        /// On load click callback to the PatientMasterData selection.
        /// </summary>
        private async Task PlantaPress_DownloadClickAsync(object sender, List<DeviceFileInfo> filesToDownload)
        {
            // With no stored callback the click does nothing.
            if (PlantaPress_CallbackForOnSelectionFinished != null)
            {
                // The list is only refreshed when the load callback reports success and an init
                // callback was stored.
                bool res = await PlantaPress_CallbackForOnSelectionFinished?.Invoke(filesToDownload, FileSelectionResultType.Load);
                if (res && PlantaPress_CallbackForOnInitSelection != null)
                {
                    // prevent file-list update if we have a error while read files from devices
                    object objSelectionList = await PlantaPress_CallbackForOnInitSelection.Invoke();

                    // The pattern match leaves the current list in place if the reload returns
                    // null or another type.
                    if (objSelectionList is List<DeviceFileInfo> selectionListItems)
                        PlantaPress_FileDownloadSelectionScreen.SelectionItemList = selectionListItems;
                }
            }
        }

        #endregion // Patient-Data-File-Selection
        #endregion // Present-Function


        #region Aktueller-MessDevice-Vergleich

        /// <summary>
        /// Prepares the <see cref="SeatMat_ConnectionScreen"/> to make it available for use.
        /// </summary>
        public void SeatMat_InitConnectionScreen()
        {
            // Texte
            SeatMat_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
            // Uses the same resource texts as the PlantaPress connection screen, and removes each
            // handler before adding it so one subscription remains.
            SeatMat_ConnectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;
            SeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
            SeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
            SeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;

            // EventHandler
            SeatMat_ConnectionScreen.OnOkayClick -= SeatMat_DeviceConnectionOkay_Click;
            SeatMat_ConnectionScreen.OnOkayClick += SeatMat_DeviceConnectionOkay_Click;
            SeatMat_ConnectionScreen.OnCancelClick -= SeatMat_DeviceConnectionCancel_Click;
            SeatMat_ConnectionScreen.OnCancelClick += SeatMat_DeviceConnectionCancel_Click;

            SeatMat_ConnectionScreen.RSSIFlag_Visibility = Visibility.Visible;
            SeatMat_ConnectionScreen.SOCIFlag_Visibility = Visibility.Visible;

            // Registered with the same size as the PlantaPress connection screen.
            TackMainWindow.AddTopMostScreenElement(SeatMat_ConnectionScreenElementName, SeatMat_ConnectionScreen, new Size(850, 550));
        }

        /// <summary>
        /// Run an operation to search and connect all devices
        /// </summary>
        async Task<bool> ISeatMatConnectionSelection.ShowConnections(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
        {
            // Same flow as the PlantaPress ShowConnections: store callback, cast the init
            // parameter, stop running connections, start the screen.
            try
            {
                SeatMat_CallbackForOnDeviceConnectionsFinished = OnSelectionFinished;

                // Expects the SeatMat parameter type; a wrong type is caught and logged below and
                // the method returns false.
                ConnectionSelectionParameter<VisuPress.SeatMat.ConnectionScreen> initParam = (ConnectionSelectionParameter<VisuPress.SeatMat.ConnectionScreen>)OnInitSelection.Invoke();

                // As for PlantaPress: a running start view connection is stopped first.
                SeatMat_StopDeviceConnectionOperations();
                // The screen's connect routine gives this call its result; false is the third
                // argument it receives here.
                return await SeatMat_VisuPressConnectMatrixSensor(initParam.ScreenType, initParam.Screen, false);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync($"{nameof(ISeatMatConnectionSelection)}.{nameof(ISeatMatConnectionSelection.ShowConnections)}(...) failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// The VisuConnectionScreen with the its controls currently in use.
        /// </summary>
        public VisuPress.SeatMat.ConnectionScreen UsedSeatMat_ConnectionScreen { get; protected set; }

        /// <summary>
        /// Same lookup as the PlantaPress client serial getter, reading the current connection
        /// manager; any missing step gives an empty array.
        /// </summary>
        byte[] ISeatMatConnectionSelection.ConnectedSerialNumberClient(int devIdx)
        {
            if (CurrentConnectionManager == null)
                return new byte[0];
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                return new byte[0];

            MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(devIdx);
            if (sensorData == null)
                return new byte[0];

            byte[] arrRes = new byte[0];
            if (sensorData.ClientProperties.TryGetValue(BaseConstants.PROP_DEVICE_SERIALNUMBER, out arrRes))
                return arrRes;
            return new byte[0];
        }

        /// <summary>
        /// Sensor serial lookup for SeatMat, with the same empty-array fallback; TryGetValue resets
        /// arrRes on a miss.
        /// </summary>
        byte[] ISeatMatConnectionSelection.ConnectedSerialNumberSensor(int devIdx)
        {
            if (CurrentConnectionManager == null)
                return new byte[0];
            if (CurrentConnectionManager.Connection.CurrentConnectedDeviceSet == null)
                return new byte[0];

            MatrixDeviceSetInfo.MatrixSensorData sensorData = CurrentConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(devIdx);
            if (sensorData == null)
                return new byte[0];

            byte[] arrRes = new byte[0];
            if (sensorData.SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_SERIALNUMBER, out arrRes))
                return arrRes;
            return new byte[0];

        }

        #endregion
    }
}
