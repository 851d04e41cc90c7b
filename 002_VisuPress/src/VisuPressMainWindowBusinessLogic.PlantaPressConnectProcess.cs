/*
 * Runs the PlantaPress connection process and reports whether a usable device tree is ready. It
 * first tries a cached path: if the master and every client still answer, their serial numbers
 * match the cached ones and at least one sensor answers, the connection screen is updated and true
 * is returned with ReconnectWithCachedDevices set. Otherwise it sets up the screen texts and the
 * per-client ready maps, shows the screen and loops over a master handshake followed by a client
 * and sensor handshake. The loop ends only on success, on a requested cancellation, or on one of
 * the early returns. Shared state includes the serial number arrays, the per-manager closed flags,
 * the handshake cancellation source and the master block and reset counters.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;
using VisuPress.Properties;
using Helpers;
using MasterDataComponents;
using Talmevio.AppConstructionKit.AppControls;
using Microsoft.Win32;
using VisuPress.Logging;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Shell;
using static System.Resources.ResXFileRef;
using static System.Net.WebRequestMethods;



namespace VisuPress
{
    public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
    {
        /// <summary>
        /// Returns true when the cached reconnect is allowed or when the handshake loop breaks. It
        /// returns false on a wrong manager type, on an open connection, while stream data is being
        /// received, without a passed screen, or after an exception. bForceCompleteReconnect skips
        /// the cached check and always takes the full handshake path.
        /// </summary>
        public async Task<bool> ShowConnections(ConnectionScreenType screenType, VisuPress.PlantaPress.ConnectionScreen connectionScreen = null, bool bForceCompleteReconnect = false)
        {
            try
            {
                // Only the PlantaPress manager type is handled. The finally block still signals
                // the finished event on this early return.
                if (CurrentConnectionManagertype != ConnectionManagerType.PlantaPress)
                    return false;

                // The serial arrays are created lazily, one entry per client connection, each
                // starting as an empty byte array. An empty entry means no serial is known yet,
                // and the match checks below count it as a mismatch.
                if (PlantaPress_ConnectedSerialNumberClients == null)
                    PlantaPress_ConnectedSerialNumberClients = ArrayHelper.CreateAndInitArray((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                if (PlantaPress_ConnectedSerialNumberSensors == null)
                    PlantaPress_ConnectedSerialNumberSensors = ArrayHelper.CreateAndInitArray((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                if (PlantaPress_CurrentSerialNumberClients == null)
                    PlantaPress_CurrentSerialNumberClients = ArrayHelper.CreateAndInitArray((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);
                if (PlantaPress_CurrentSerialNumberSensors == null)
                    PlantaPress_CurrentSerialNumberSensors = ArrayHelper.CreateAndInitArray((int)CurrentConnectionManager.Connection.Clients.ConnectionCount, new byte[0]);

                // Cleared first so that every path except the cached-reconnect return leaves it
                // false.
                ReconnectWithCachedDevices = false;
                if (!bForceCompleteReconnect)
                {
                    // The cached path is tried only when the master itself still answers.
                    if (await (this as IPlantaPressConnectionSelection).CheckReconnectionState(WifiCommunicationBase.ADDR_MASTER))
                    {
                        bool clientsIdentitiesMatched = true;
                        bool sensorsIdentitiesMatched = true;

                        int numConnectionsClient = 0;
                        int numConnectionsSensor = 0;
                        ConnectionStages connectionStage = ConnectionStages.NOT_STARTED;
                        // Probes each client by index. The first client that does not answer marks
                        // both clients and sensors as unmatched and stops the loop, so the
                        // remaining clients are not probed.
                        for (int i = 0; i < CurrentConnectionManager.Connection.Clients.ConnectionCount; i++)
                        {
                            byte clientAddress = CurrentConnectionManager.Connection.Clients.ClientAddressFromIndex(i);
                            if (await (this as IPlantaPressConnectionSelection).CheckReconnectionState(clientAddress))
                            {
                                numConnectionsClient++;
                            }
                            else
                            {
                                clientsIdentitiesMatched = false;
                                sensorsIdentitiesMatched = false;
                                break;
                            }

                            // Example: client 0 answers, but its cached serial is still empty, so
                            // clientsIdentitiesMatched becomes false even though the device is
                            // live.
                            if (PlantaPress_CurrentSerialNumberClients[i].Length == 0 ||
                                !(this as IPlantaPressConnectionSelection).ConnectedSerialNumberClient(i).SequenceEqual(PlantaPress_CurrentSerialNumberClients[i]))
                            {
                                clientsIdentitiesMatched = false;
                            }

                            // The second argument switches the probe to the client's sensor. A
                            // silent sensor does not stop the loop; it only leaves the sensor
                            // count lower.
                            if (await (this as IPlantaPressConnectionSelection).CheckReconnectionState(clientAddress, true))
                            {
                                numConnectionsSensor++;
                            }

                            // Sensor serials are compared the same way as client serials, and an
                            // empty cached serial also counts as a mismatch.
                            if (PlantaPress_CurrentSerialNumberSensors[i].Length == 0 ||
                                !(this as IPlantaPressConnectionSelection).ConnectedSerialNumberSensor(i).SequenceEqual(PlantaPress_CurrentSerialNumberSensors[i]))
                            {
                                sensorsIdentitiesMatched = false;
                            }
                        }

                        // Example: two clients answer with matching serials, sensor serials match
                        // and one sensor answers, so the stage becomes SEARCHED_SENSORS and no
                        // full reconnect is needed. If the sensor serials differ, the stage stays
                        // SEARCHED_CLIENTS but a full reconnect is still required.
                        bool completeReconnectRequired = true;
                        if (clientsIdentitiesMatched && numConnectionsClient > 0)
                        {
                            connectionStage = ConnectionStages.SEARCHED_CLIENTS;
                            completeReconnectRequired = false;
                            if (sensorsIdentitiesMatched)
                            {
                                // The okay button is enabled only when at least one sensor also
                                // answered. With matching identities but no live sensor, a full
                                // reconnect is forced.
                                if (numConnectionsSensor >= 1)
                                {
                                    connectionStage = ConnectionStages.SEARCHED_SENSORS;
                                    UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = true;
                                }
                                else
                                {
                                    completeReconnectRequired = true;
                                }
                            }
                            else
                            {
                                completeReconnectRequired = true;
                            }
                        }

                        // The stage is reported and the early return taken only when a screen is
                        // already in use. Without one, the full path runs even if the cached
                        // devices matched.
                        if (UsedPlantaPress_ConnectionScreen != null)
                        {
                            UsedPlantaPress_ConnectionScreen.NotifyConnectionStageChanged(this, connectionStage, numConnectionsClient, numConnectionsSensor);

                            if (!completeReconnectRequired)
                            {
                                await Logger.LogInfoAsync($"Reconnect with cached Devices allowed...");
                                ReconnectWithCachedDevices = true;
                                return ReconnectWithCachedDevices;
                            }
                        }
                    }

                }
                // Download screens get the record-download texts below; all other screen types get
                // the configuration texts.
                if (screenType == ConnectionScreenType.Download)
                {
                    ShowConnectionViewForRecordDownload = true;
                }
                else
                {
                    ShowConnectionViewForRecordDownload = false;
                }


                // Reconnect for device configuration - close connection forced
                #region private Methods - connection automat

                if (this.m_arrDeviceConnectionClosed[PlantaPress_ConnectionManagerIdx] == false)
                    return false;

                // Reading is stopped and the manager marked as not closed before the loop, so the
                // full path runs only for a manager whose connection was flagged as closed.
                PlantaPress_IsAsyncConnectionScreenBtnClickFinished = true;
                await ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Measure.StopDataReading();
                m_arrDeviceConnectionClosed[PlantaPress_ConnectionManagerIdx] = false;

                while (true)
                {
                    // Checked on every pass, so streaming that starts during a retry also ends the
                    // process with false.
                    while (ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Measure.IsListeningForStreamData)
                    {
                        await Logger.LogWarnAsync("Stop Reconnect loop because ConnectionManager is in listen for streaming data now!!!");

                        return false;
                    }

                    #endregion

                    #region InitPlantaPress-Connection-Process
                    // The previous screen is set back to NOT_STARTED before it may be replaced by
                    // the passed screen.
                    if (UsedPlantaPress_ConnectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen.NotifyConnectionStageChanged(this, ConnectionStages.NOT_STARTED, 0, 0);
                    }

                    if (connectionScreen != null)
                    {
                        UsedPlantaPress_ConnectionScreen = connectionScreen;
                        UsedPlantaPress_ConnectionScreen.ShowForRecordDownload = ShowConnectionViewForRecordDownload;
                    }

                    // Connection infos are reset on every pass, so each retry starts from a clean
                    // client state.
                    ResetClientsConnectionInfos();
                    ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Record.ShowConnectionViewForRecordDownload = ShowConnectionViewForRecordDownload;

                    // The texts are set on the page's dispatcher because the screen is a UI
                    // element. Three text sets are possible: configuration (its header depends on
                    // the device-set-config feature), single record download and multi record
                    // download.
                    await CurrentVisuPressPage.Dispatcher.InvokeAsync(() =>
                    {
                        //Cancel-Button
                        this.UsedPlantaPress_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCancelButton_Content;
                        this.UsedPlantaPress_ConnectionScreen.CancelButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionCancelButtonToolTip_Content;

                        if (!this.ShowConnectionViewForRecordDownload)
                        {
                            //Device configuration button=> text replacement configuration
                            this.UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionOkayButton_Content;
                            this.UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayButtonToolTip_Content;

                            if (IsDeviceSetConfigFeature_Enabled)
                                this.UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text_WithDevSetCfg;
                            else
                                this.UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeader_Text;
                        }
                        else
                        {
                            if (!VisuPressApp.PlantaPress_MultiFileRecordingAllowed)
                            {
                                //Channel download button
                                this.UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                                this.UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                                this.UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                            }

                            else
                            {
                                //Channel download button
                                this.UsedPlantaPress_ConnectionScreen.OkayButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                                this.UsedPlantaPress_ConnectionScreen.OkayButtonTooltip = Properties.VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                                this.UsedPlantaPress_ConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                            }

                            
                        }

                        // The okay button starts disabled on every pass. In this method only the
                        // cached path enables it.
                        this.UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
                    }
                    );

                    // The handshake token is renewed before the handshakes, so a cancellation from
                    // an earlier attempt does not abort this one.
                    PlantaPress_ResetWifiOperationCancelationToken();

                    // A passed screen is required to go on. Without one, only the texts above are
                    // applied to the screen already in use.
                    if (connectionScreen == null)
                        return false;

                    //Init Cient- and Sensor-Lists for current connection
                    this.ClientsReadyToMeasure.Clear();
                    this.SensorsReadyToMeasure.Clear();
                    // Both ready maps are keyed by client index and start as false. Multi-file and
                    // timer recording are marked as supported for each client before the handshake
                    // runs.
                    for (int i = 0; i < this.ArrayConnectionManager[this.PlantaPress_ConnectionManagerIdx].Connection.Clients.ConnectionCount; i++)
                    {
                        this.ClientsReadyToMeasure.Add(i, false);
                        this.SensorsReadyToMeasure.Add(i, false);

                        VisuPressApp.PlantaPress_SetMultiFileRecordingSupported(i, true);
                        VisuPressApp.PlantaPress_SetTimerRecordingSupported(i, true);
                    }

                    //Init ConnectionProcessControl
                    this.ArrayConnectionManager[this.PlantaPress_ConnectionManagerIdx].Connection.ConnectionControl.InitConnectionProcessControl(this.UsedPlantaPress_ConnectionScreen.ConnectionScreenCtrl);

                    //Reset ConnectionProcessControl
                    this.ArrayConnectionManager[this.PlantaPress_ConnectionManagerIdx].Connection.ConnectionControl.InitDeviceConnectionTopology(true);

                    // For Combined screens this method does not raise the connection screen to the
                    // top or hide the wait screen.
                    if (screenType != ConnectionScreenType.Combined)
                    {
                        await TackMainWindow.Dispatcher.InvokeAsync(async () =>
                        {
                            await TackMainWindow.SetTopMostScreenVisibility(PlantaPress_ConnectionScreenElementName, Visibility.Visible);
                            TackMainWindow.HideWaitScreen();
                        });
                    }

                    //Stop Streaming because we wait for master result in order to continue
                    if (ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterSet)
                    {
                        // Data reading is stopped again while a USB master is set, because the
                        // master handshake result is awaited before anything else continues.
                        await ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Measure.StopDataReading();
                    }


                    //Create connection tree with master, clients and sensors
                    MasterCount = await ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.HandleMasterHandshake(PlantaPress_CancellationHandshakeOperations.Token, DeviceHandshakeCallback);
                    // A result of -1 restarts the loop, which again resets the screen, the texts
                    // and the ready maps.
                    if (MasterCount == -1)
                    {
                        //Repeat, because no master was found
                        continue;
                    }

                    //Choose master when more than 1 master found
                    if (MasterCount > 1)
                    {
                        //Selects the device
                        ((IDeviceSelection)this).ShowSelection(PlantaPress_InitConnectedUSBDevicesSelection, PlantaPress_ConnectedUSBDevicesSelectionFinishedAsync);
                        // The selection screen is shown, then the current thread blocks on the
                        // selection event with a -1 ms timeout, which in .NET means waiting
                        // without limit. Reset makes the next wait block again.
                        WaitForEvent(SignalEvent_DeviceSelected, TimeSpan.FromMilliseconds(-1));
                        SignalEvent_DeviceSelected.Reset();
                    }


                    //Forbidden for Multi-MasterCount
                    bool handshakeSucceded = false;
                    // Client and sensor handshakes run only when exactly one master is counted at
                    // this point. Any other count leaves handshakeSucceded false.
                    if(MasterCount == 1)
                    {
                        //Check Device-Set-Config feature, when only one device is connected
                        await CheckDeviceSetConfigFeature();

                        if (IsDeviceSetConfigFeature_Enabled && connectionScreen != null)
                        {
                            await UsedPlantaPress_ConnectionScreen.InitDeviceSetConfigFeature(true);
                        }
                        else
                        {
                            // The default LED colour is built from the first three bytes of the
                            // default table, as red, green and blue.
                            Color defaultDeviceSetConfigColor = Color.FromRgb(DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[0], DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[1], DeviceSetConfigContainer.DefaultDeviceSetConfigLEDColor[2]);
                            UsedPlantaPress_ConnectionScreen.SetCurrentDeviceSetConfigBaseColor(defaultDeviceSetConfigColor);    //Normal connection or (avoid) connection to device with device-set-config FW
                        }

                        //Search possible devices in tree
                        handshakeSucceded = await ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Clients.HandleClientSensorHandshake(PlantaPress_CancellationHandshakeOperations.Token, DeviceHandshakeCallback, DeviceHandshakeCallback);
                        // No client or sensor was found, so the whole handshake is repeated from
                        // the master stage.
                        if (!handshakeSucceded)
                        {
                            //Repeat, because no client or sensor was found
                            continue;
                        }
                    }

                    // Leaving the loop here leads to the final return of true.
                    if (handshakeSucceded)
                    {
                        //Connection process succeeded when a master, client and sensor was found
                        break;
                    }


                    //Failed => Wifi-op canceled or master blocked or master currently not in use
                    if (PlantaPress_CancellationHandshakeOperations.IsCancellationRequested)
                    {
                        // On cancellation the cancel button is relabelled as a close button before
                        // the loop is left, and the method still returns true.
                        this.UsedPlantaPress_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCloseButton_Content;

                        break;   //Wifi-op canceled => Close Connection-Screen
                    }
                    else if (ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterSet == false)
                    {
                        // The block and reset checks apply only when master info exists and
                        // reports the device as in use. Once a counter reaches its limit, an error
                        // dialog is shown and the counter is set back to zero, so the dialog
                        // appears again only after the limit is reached again.
                        if (ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.CurrentUSBMasterInfo != null
                            && ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.CurrentUSBMasterInfo.IsInUse)
                        {
                            //Master is currenlty in use or blocked => Check bocked-counters
                            if (MasterBlocked)
                            {
                                //Master was blocked by other instance
                                await Logger.LogErrorAsync($"HandleMasterHandshake() failed! Device is blocked ...");

                                if (MasterBlockCounter >= MasterBlockLimit)
                                {
                                    //Show error-screen to user, because master was too long blocked during handshake/identification-process
                                    await new ErrorMessageDialog(Properties.VisuPressMainWindow.USBBlockedErrorDialogText, Properties.VisuPressMainWindow.USBBlockedErrorDialogTitle).ShowAsync();
                                    
                                    MasterBlockCounter = 0;
                                }
                            }
                            else if (MasterResetted)
                            {
                                //Master was resetted by other instance
                                await Logger.LogErrorAsync($"HandleMasterHandshake() failed! Device was blocked and resetted ...");

                                if (MasterResetCounter >= MasterResetLimit)
                                {
                                    //Show error-screen to user, because master was too long blocked or resetted during handshake/identification-process
                                    await new ErrorMessageDialog(Properties.VisuPressMainWindow.USBResetErrorDialogText, Properties.VisuPressMainWindow.USBResetErrorDialogTitle).ShowAsync();

                                    MasterResetCounter = 0;
                                }
                            }
                        }
                        // The USB master is disposed whether or not a dialog was shown. The loop
                        // then starts a new attempt, so a blocked master is retried until
                        // cancellation.
                        ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();
                    }
                    else if (MasterCount == 0)
                    {
                        bool masterBlocked = ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.IsCurrentUSBMasterBlocked;
                        // With no master found, the current USB master is disposed and the search
                        // starts over.
                        ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();

                        //Repeat, because no master was found
                        continue;
                    }
                    else
                    {
                        // Remaining cases, such as a handshake with several masters, dispose the
                        // current master and fall through to a new loop pass.
                        ArrayConnectionManager[PlantaPress_ConnectionManagerIdx].Connection.Master.DisposeCurrentUSBMaster();
                    }
                }



                //Finish connection handshake
                this.UsedPlantaPress_ConnectionScreen.CancelButtonLabel = Properties.VisuPressMainWindow.DeviceConnectionCloseButton_Content;

                // Reached after the loop breaks, either on a successful handshake or on a
                // requested cancellation.
                return true;
                #endregion
            }

            catch ( OperationCanceledException)
            {
                // A thrown cancellation is logged as info, not as an error. The token is renewed
                // so later operations are not cancelled at once, and the method returns false.
                await Logger.LogInfoAsync($"IPlantaPressConnectionSelection.ShowConnections(...) WiFi configuration operation was canceled!");
                PlantaPress_ResetWifiOperationCancelationToken();
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its exception, and the method returns false.
                await Logger.LogExceptionAsync($"IPlantaPressConnectionSelection.ShowConnections(...) failed!", ex);
            }
            finally
            {
                // Set on every exit path, including the early returns inside the try, so code
                // waiting for the connection operations is released whatever the outcome.
                PlantaPress_SignalEvent_DeviceConnectionOperationsFinished.Set();

                // A 10 ms pause follows the signal before the method's result is returned.
                await Task.Delay(10);
            }

            // Reached only after one of the catch blocks has run.
            return false;
        }
    }
}
