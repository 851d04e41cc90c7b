using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime;
using System.Windows.Interop;

using Microsoft.Win32;

using VisuPress.Logging;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;


using Helpers;

using FtdiCommunication;
using FtdiCommunication.MatrixSensor;

namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic :
                                IPlantaPressConnectionSelection, IPlantaPressDownloadSelection,
                                ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged,
                                IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        /// <summary>
        /// Returns true when the cached devices may be reused, when a handshake pass completes, or
        /// when the user cancels the handshake (as for PlantaPress); callers ignore the result.
        /// Returns false when another connection is still open, when no connection screen is given,
        /// when streaming data is already being received, on an exception, or when the current
        /// manager is not the seat mat one.
        /// </summary>
        public async Task<bool> SeatMat_VisuPressConnectMatrixSensor(ConnectionScreenType screenType, VisuPress.SeatMat.ConnectionScreen connectionScreen, bool bForceCompleteReconnect)
        {
            try
            {
                if (CurrentConnectionManagertype == ConnectionManagerType.SeatMat)
                {
                    if (SeatMat_ConnectedSerialNumberClients == null)
                    {
                        // Each slot starts as an empty array, which means nothing is cached. An
                        // empty entry always fails the serial number match above, so a first
                        // connect never reuses devices. All four arrays are sized from the client
                        // ConnectionCount.
                        SeatMat_ConnectedSerialNumberClients = ArrayHelper.CreateAndInitArray<byte[]>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                    }
                    if (SeatMat_ConnectedSerialNumberSensors == null)
                    {
                        SeatMat_ConnectedSerialNumberSensors = ArrayHelper.CreateAndInitArray<byte[]>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                    }
                    if (SeatMat_CurrentSerialNumberClients == null)
                    {
                        SeatMat_CurrentSerialNumberClients = ArrayHelper.CreateAndInitArray<byte[]>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                    }
                    if (SeatMat_CurrentSerialNumberSensors == null)
                    {
                        SeatMat_CurrentSerialNumberSensors = ArrayHelper.CreateAndInitArray<byte[]>((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                    }

                    // Cleared first so that every path that does not reach the cached-device
                    // return leaves it false.
                    ReconnectWithCachedDevices = false;

                    if (bForceCompleteReconnect == false)
                    {
                        // Clients are checked only while the master is still reachable. Otherwise
                        // the full handshake below runs.
                        if (await ((ISeatMatConnectionSelection)this).CheckReconnectionState(WifiCommunicationBase.ADDR_MASTER, false) == true)
                        {
                            bool hasConnectedClients = true;
                            bool hasConnectedSensors = true;
                            int nConnectedClientsCount = 0;
                            int nConnectedSensorsCount = 0;
                            ConnectionStages connectionStage = ConnectionStages.NONE;

                            for (int i = 0; i < CurrentConnectionManager.Connection.Clients.ConnectionCount; i++)
                            {
                                byte nClientTCPAddress = CurrentConnectionManager.Connection.Clients.ClientAddressFromIndex(i);

                                if (await ((ISeatMatConnectionSelection)this).CheckReconnectionState(nClientTCPAddress, false) == true)
                                {
                                    nConnectedClientsCount++;
                                }
                                else
                                {
                                    // One unreachable client rules out reuse of both clients and
                                    // sensors. The loop stops, so the counts hold only the devices
                                    // checked so far.
                                    hasConnectedClients = false;
                                    hasConnectedSensors = false;
                                    break;
                                }
                                // Cached client serial numbers must exist and match the connected ones
                                if (SeatMat_CurrentSerialNumberClients[i].Length == 0 ||
                                    ((ISeatMatConnectionSelection)this).ConnectedSerialNumberClient(i).SequenceEqual(SeatMat_CurrentSerialNumberClients[i]) == false)
                                {
                                    hasConnectedClients = false;
                                }

                                // The sensor is counted on its own check, even when the client
                                // serial number did not match.
                                if (await ((ISeatMatConnectionSelection)this).CheckReconnectionState(nClientTCPAddress, true) == true)
                                {
                                    nConnectedSensorsCount++;
                                }
                                // Cached sensor serial numbers must exist and match the connected ones
                                if (SeatMat_CurrentSerialNumberSensors[i].Length == 0 ||
                                    ((ISeatMatConnectionSelection)this).ConnectedSerialNumberSensor(i).SequenceEqual(SeatMat_CurrentSerialNumberSensors[i]) == false)
                                {
                                    hasConnectedSensors = false;
                                }
                            }

                            // Reuse needs exactly one reachable client. With none or several, the
                            // stage stays NONE.
                            if (hasConnectedClients == true && nConnectedClientsCount == 1)
                            {
                                connectionStage = ConnectionStages.ClientsConnected;

                                // If exactly one matching sensor is connected too, the connection can be confirmed
                                if (hasConnectedSensors == true)
                                {
                                    if (nConnectedSensorsCount == 1)
                                    {
                                        connectionStage = ConnectionStages.SensorsConnected;

                                        UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = true;
                                    }
                                }
                            }

                            // Show all devices in connection screen
                            if (UsedSeatMat_ConnectionScreen != null)
                            {
                                // The counts are shown even when the serial numbers differ, so the
                                // screen reflects what is reachable and not only what may be
                                // reused.
                                UsedSeatMat_ConnectionScreen.NotifyConnectionStageChanged(this, connectionStage, nConnectedClientsCount, nConnectedSensorsCount);

                                // Use the cached connected devices if clients and sensors still match
                                if (hasConnectedClients == true && nConnectedClientsCount == 1 && hasConnectedSensors == true && nConnectedSensorsCount == 1)
                                {
                                    await Logger.LogInfoAsync("Reconnect with cached Devices allowed...");

                                    ReconnectWithCachedDevices = true;

                                    // This return skips the handshake loop and the screen type
                                    // setup below, so ShowConnectionViewForRecordDownload keeps
                                    // its previous value.
                                    return ReconnectWithCachedDevices;
                                }
                            }
                        }
                    }

                    // Set the connection screen type for record download feature
                    if (screenType == ConnectionScreenType.Download)
                    {
                        ShowConnectionViewForRecordDownload = true;
                    }
                    else
                    {
                        ShowConnectionViewForRecordDownload = false;
                    }

                    // Only a closed connection may start a new connect. While an earlier connect
                    // is still running, the flag is false and this call returns at once.
                    if (m_arrDeviceConnectionClosed[SeatMat_ConnectionManagerIdx] == false)
                    {
                        return false;
                    }
                    
                    // Set state to prevent other connect or disconnect asynchronous processes
                    SeatMat_IsAsyncConnectionScreenBtnClickFinished = true;

                    // Stop runnning reading cycle if still active
                    await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Measure.StopDataReading();

                    // The flag is cleared before the loop, so any connect started meanwhile stops
                    // at the check above. The finally block runs on every return, including this
                    // early one, so the finished event is still signaled.
                    m_arrDeviceConnectionClosed[SeatMat_ConnectionManagerIdx] = false;

                    // Repeat the connection process until it succeeds, is canceled or data streaming has started
                    while (ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Measure.IsListeningForStreamData == false)
                    {
                        if (UsedSeatMat_ConnectionScreen != null)
                        {
                            UsedSeatMat_ConnectionScreen.NotifyConnectionStageChanged(this, ConnectionStages.NONE, 0, 0);
                        }

                        if (connectionScreen != null)
                        {
                            // A passed screen replaces the stored one on each pass. With null, the
                            // stored screen is used for the reset below and the method then
                            // returns false.
                            UsedSeatMat_ConnectionScreen = connectionScreen;

                            // Set device connection type in device connection view
                            UsedSeatMat_ConnectionScreen.ShowForRecordDownload = ShowConnectionViewForRecordDownload;
                        }

                        ResetClientsConnectionInfos();

                        // Set parameters for device connection type in record class
                        ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Record.ShowConnectionViewForRecordDownload = ShowConnectionViewForRecordDownload;

                        // Reset connection screen button texts if been changed, because it's a new connection process
                        await CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
                        {
                            UsedSeatMat_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
                            UsedSeatMat_ConnectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;

                            if (ShowConnectionViewForRecordDownload == false)
                            {
                                UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
                                UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;

                                // Set header text
                                if (IsDeviceSetConfigFeature_Enabled == true)
                                {
                                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text_WithDevSetCfg;
                                }
                                else
                                {
                                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text;
                                }
                            }
                            else
                            {
                                // Use other button labels if record download has only one relevant file each day or only one measure file per day
                                if (VisuPressApp.SeatMat_MultiFileRecordingAllowed == false)
                                {
                                    UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                                    UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;

                                    // Set header text
                                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                                }
                                else
                                {
                                    UsedSeatMat_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                                    UsedSeatMat_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;

                                    // Set header text
                                    UsedSeatMat_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                                }
                            }

                            // Stays disabled until a handshake or cached reconnect confirms a
                            // sensor.
                            UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
                        }).Task;

                        // Reset Wifi operation cancelation token source
                        SeatMat_ResetWifiOperationCancelationToken();

                        if (connectionScreen != null)
                        {
                            // Both dictionaries are cleared first, because Add throws on a key
                            // already present from an earlier pass. After this, every client index
                            // from 0 to ConnectionCount - 1 starts as not ready.
                            ClientsReadyToMeasure.Clear();
                            SensorsReadyToMeasure.Clear();
                            for (int idx = 0; idx < ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Clients.ConnectionCount; idx++)
                            {
                                ClientsReadyToMeasure.Add(idx, false);
                                SensorsReadyToMeasure.Add(idx, false);

                                // Set Flag for supporting no file or more files a day record in Wifi measurement mode
                                VisuPressApp.SeatMat_SetMultiFileRecordingSupported(idx, true);

                                // Set Flag for deciding whether the seat mat connect with SkiSync version supports Wifi timer recording control
                                VisuPressApp.SeatMat_SetTimerRecordingSupported(idx, true);
                            }

                            // Init connection process at this program position to allow connection errors being handled and displayed correctly
                            ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.ConnectionControl.InitConnectionProcessControl(UsedSeatMat_ConnectionScreen.ConnectionScreenCtrl);

                            // Init the Wifi device topology images for error signaling
                            ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.ConnectionControl.InitDeviceConnectionTopology(isWifiMeasure: true);

                            // For the Combined screen type, this method does not make the
                            // connection screen visible.
                            if (screenType != ConnectionScreenType.Combined)
                            {
                                await TackMainWindow.Dispatcher.InvokeAsync(async () =>
                                {
                                    await TackMainWindow.SetTopMostScreenVisibility(SeatMat_ConnectionScreenElementName, Visibility.Visible);

                                    TackMainWindow.HideWaitScreen(false);
                                });
                            }
                        }
                        else
                        {
                            return false;
                        }


                        // When USB Master exists at connection time then release it because WifiMaster needs the USB port
                        if (ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterSet == true)
                        {
                            await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Measure.StopDataReading();
                        }

                        // Add handshake for master and clients or sensors
                        MasterCount = await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.HandleMasterHandshake(SeatMat_CancellationHandshakeOperations.Token, DeviceHandshakeCallback);
                        // Handle connection error
                        if (MasterCount == -1)
                        {
                            // Retries from the top of the loop, which resets the screen and the
                            // token again.
                            continue;
                        }
                        else
                        {
                            // Show USB Master selection dialog if more than one
                            if (MasterCount > 1)
                            {
                                ((IDeviceSelection)this).ShowSelection(new InitSelection(SeatMat_InitConnectedUSBDevicesSelection),
                                                                       new SelectionFinished(SeatMat_ConnectedUSBDevicesSelectionFinishedAsync));
                                // Wait until user has seleceted a master specification by using the IRecordSelection description possibility
                                WaitForEvent(SignalEvent_DeviceSelected, TimeSpan.FromMilliseconds(-1));
                                SignalEvent_DeviceSelected.Reset();
                            }

                            // Handle state change of clients and/or sensors with master sending handshake message to clients and/or sensors
                            bool bConnected = false;
                            // The client and sensor handshake runs only with exactly one master.
                            // With 0, or several even after selection, bConnected stays false and
                            // the failure handling below runs.
                            if (MasterCount == 1)
                            {
                                // Set Set Config LED colors
                                await CheckDeviceSetConfigFeature();
                                // The sensor-based setup needs a screen. Without the feature or a
                                // screen, the default LED color is used instead.
                                if (IsDeviceSetConfigFeature_Enabled == true && connectionScreen != null)
                                {
                                    // Init DeviceSetConfig Feature with default serialnumber when no sensor is connected
                                    await UsedSeatMat_ConnectionScreen.InitDeviceSetConfigFeature(true);
                                }
                                else
                                {
                                    // Init DeviceSetConfig Feature with default LED color
                                    Color customColor = Color.FromRgb(DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[0], 
                                                                  DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[1], 
                                                                  DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[2]);
                                    UsedSeatMat_ConnectionScreen.SetCurrentDeviceSetConfigBaseColor(customColor);
                                }

                                bConnected = await ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Clients.HandleClientSensorHandshake(SeatMat_CancellationHandshakeOperations.Token,
                                                                                                                                                      DeviceHandshakeCallback, DeviceHandshakeCallback);
                                if (bConnected == false)
                                {
                                    // A failed client or sensor handshake starts a new full pass,
                                    // including the master handshake.
                                    continue;
                                }
                            }

                            if (bConnected == false)
                            {
                                // If operation has been canceled then automatically set the cancel button to close or only if an error occurs
                                if (SeatMat_CancellationHandshakeOperations.IsCancellationRequested == true)
                                {
                                    UsedSeatMat_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
                                }
                                else if (ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterSet == false)
                                {
                                    // The blocked and reset dialogs apply only to a master whose
                                    // info reports it is in use.
                                    if (ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.CurrentUSBMasterInfo != null &&
                                        ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.CurrentUSBMasterInfo.IsInUse == true)
                                    {
                                        // If state MasterBlocked has changed from not blocked to blocked device handling is happend and showing an error dialog
                                        if (MasterBlocked == true)
                                        {
                                            // Device was blocked
                                            await Logger.LogErrorAsync("HandleMasterHandshake() failed! Device is blocked ...");

                                            // The dialog appears only once the counter reaches the
                                            // limit. The counter is then reset, so the next dialog
                                            // needs the same number of further failures.
                                            if (MasterBlockCounter >= MasterBlockLimit)
                                            {
                                                await new ErrorMessageDialog(Properties.VisuPressMainWindow.USBBlockedErrorDialogText,
                                                                         Properties.VisuPressMainWindow.USBBlockedErrorDialogTitle).ShowAsync();

                                                // Reset counters
                                                MasterBlockCounter = 0;
                                            }
                                        }
                                        else if (MasterResetted == true)
                                        {
                                            // Device was resetted
                                            await Logger.LogErrorAsync("HandleMasterHandshake() failed! Device was blocked and resetted ...");

                                            // Same rule as for the blocked case, with its own
                                            // counter and limit.
                                            if (MasterResetCounter >= MasterResetLimit)
                                            {
                                                await new ErrorMessageDialog(Properties.VisuPressMainWindow.USBResetErrorDialogText,
                                                                         Properties.VisuPressMainWindow.USBResetErrorDialogTitle).ShowAsync();

                                                // Reset counters
                                                MasterResetCounter = 0;
                                            }
                                        }
                                    }
                                    // Dispose the Wifi master interface
                                    ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();
                                    // The master is disposed before retrying, so the next pass
                                    // reopens the USB port.
                                    continue;
                                }
                                else if (MasterCount == 0 && ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterBlocked == true)
                                {
                                    // Dispose the Wifi master interface
                                    ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();
                                    continue;
                                }
                                else
                                {
                                    // Dispose the Wifi master interface
                                    ArrayConnectionManager[SeatMat_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();
                                    continue;
                                }
                            }
                            else
                            {
                                // If operation has been finished in time and without errors set the cancel button to close
                                UsedSeatMat_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCloseButton_Content;
                            }
                        }

                        // One successful pass, or a user cancel, ends the method with true. It is
                        // not repeated even if streaming has not started.
                        return true;
                    }

                    // Reached only when the loop condition finds streaming already active, either
                    // before the first pass or after a retry.
                    await Logger.LogWarnAsync("Stop Reconnect loop because ConnectionManager is in listen for streaming data now!!!");
                    return false;
                }
            }
            catch (OperationCanceledException ex)
            {
                // This can happen if the user resets the WiFi operation cancelation token ..
                await Logger.LogInfoAsync("ISeatMatConnectionSelection.ShowConnections(...) WiFi configuration operation was canceled!");
                // Replaces the canceled source so that later Wifi operations do not fail at once.
                SeatMat_ResetWifiOperationCancelationToken();
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ISeatMatConnectionSelection.ShowConnections(...) failed!", ex);
            }
            finally
            {
                // Unblock the cancellation handshake loop in any case 
                SeatMat_SignalEvent_DeviceConnectionOperationsFinished.Set();

                // Get a chance to finish all other outstanding tasks ... before app UI access is required ...
                await Task.Delay(10);
            }
            // Reached after a caught exception or when the current manager is not the seat mat
            // one.
            return false;
        }
    }
}
