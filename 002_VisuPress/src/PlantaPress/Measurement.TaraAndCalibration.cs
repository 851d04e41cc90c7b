/*
 * Finishes connecting a sensor device set, either for a record download or for live view, and runs
 * the tara dialog and the reset of per-client calibration thresholds. After the connection screen
 * returns, the record-download path copies the found client and sensor property dictionaries into
 * the device-set data, checks each client's storage status and stops a record that is still
 * running. The live-view path checks the same storage status; when a record is found, it reloads
 * saved live markers, restores the record timer and switches to Record mode, and otherwise it
 * switches to Live mode. Tara handling goes through ShowSetTaraPressureDialog with
 * SetTaraPressureInit and SetTaraPressureFinishedAsync as callbacks, which reset or save the
 * thresholds in m_arrCurrentCalibratedThresholds and then refresh the calibrated flags. Both
 * connection handlers close the selection screen, hide the wait screen and raise
 * TimerRecordingAllowed in their finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FtdiCommunication.MatrixSensor.Pressure;
using System.Windows;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using System.Windows.Media;
using System.Windows.Controls;
using FtdiCommunication.MatrixSensor;
using System.Windows.Media.Effects;
using VisuPressPlugins;
using System.Threading.Tasks;
using VisuPress.Logging;
using System.Collections.Concurrent;
using Talmevio.AppConstructionKit;
using Helpers;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns true when the connected set is ready for a download and false when a running
        /// record could not be stopped. Exceptions are logged and rethrown, so the calling
        /// handler's catch block decides the mode afterwards.
        /// </summary>
        private async Task<bool> PrepareForRecordDownloadAsync()
        {
            try
            {
                // The same index cIdx reads both found-property arrays and addresses both
                // device-set objects, so these arrays are expected to follow the client order of
                // the connected device set. Slots whose sensor data is null are skipped.
                for (int cIdx = 0; cIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; cIdx++)
                {
                    if (CurrentDeviceSetInfo.GetSensorDataByIndex(cIdx) != null)
                    {
                        // The page's CurrentDeviceSetInfo and the connection manager's connected
                        // set receive the same dictionary objects, so both views of the device set
                        // carry the same client and sensor properties.
                        CurrentDeviceSetInfo.GetSensorDataByIndex(cIdx).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[cIdx];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(cIdx).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[cIdx];
                        CurrentDeviceSetInfo.GetSensorDataByIndex(cIdx).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[cIdx];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(cIdx).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[cIdx];
                    }
                }

                UpdatePressureUnit();

                // Cleared first, so the flag only reads true while StopRecord below is in progress
                // or after it has failed.
                m_bRecordWasRunningWhileConnecting = false;

                // The result holds one storage status per client; a null array means the status
                // could not be read at all.
                var arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();
                if(arrStorageStates == null)
                {
                    // Thrown rather than returned, so the catch block logs it and the caller's
                    // catch sets the mode to None.
                    throw new Exception("Could not read FlashStorageStatus from connected devices!");
                }

                // A missing card or an invalid file system only raises a warning; preparation goes
                // on to the record check below instead of returning.
                if (arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.NoSDCard) || arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.FileSystemInvalid))
                {
                    string strSensorClientPos = "?";
                    for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                    {
                        // One dialog per affected client. For example, if both clients lack a
                        // card, two dialogs appear in client-index order, each naming that
                        // client's side from the page resources.
                        if (arrStorageStates[clientIdx] == FtdiCommunication.FlashStorageStatus.NoSDCard || arrStorageStates[clientIdx] == FtdiCommunication.FlashStorageStatus.FileSystemInvalid)
                        {
                            if (FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                            {
                                strSensorClientPos = GetPageStringResource("FramePositionLeftLabel_Text");
                            }
                            else if (FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                            {
                                strSensorClientPos = GetPageStringResource("FramePositionRightLabel_Text");
                            }

                            //Modalities!
                            {
                                MessageDialog modal = new MessageDialog(String.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                // Awaiting each dialog shows the warnings one after another
                                // instead of stacking them.
                                await modal.ShowAsync(false);
                            }
                        }
                    }
                }

                //If a record is running on the devices, we have to stop it
                //because we only start reading a record if the Record LED has been off.
                if (arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.RecordFound))
                {
                    // The flag is set around StopRecord; if the stop fails, the method returns
                    // false with the flag still true, and the finally block still raises
                    // TimerRecordingAllowed.
                    m_bRecordWasRunningWhileConnecting = true;
                    if(!await StopRecord())
                    {
                        return false;
                    }
                    m_bRecordWasRunningWhileConnecting = false;
                }

                // Reached when no record was found or the running record was stopped successfully.
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                // Rethrown after logging, so ConnectionSelectionFinishedForRecordDownloadAsync
                // logs it as well and resets the visualization mode.
                throw ex;
            }
            finally
            {
                // Raised on every exit, including the early false return and the rethrow.
                NotifyPropertyChanged("TimerRecordingAllowed");
            }
        }

        /// <summary>
        /// Callback run after the user finishes the connection selection for a download. A null
        /// selectionResult means no set was chosen, and the method returns false without preparing
        /// anything.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForRecordDownloadAsync(object selectionResult)
        {
            try
            {
                // CloseConnectionSelection is also called in the finally block, so the screen is
                // closed on every exit, including exceptions.
                CloseConnectionSelection();

                if (selectionResult != null)
                {
                    // A false result here means a running record could not be stopped; in that
                    // case the wait screen is hidden and the method returns false.
                    if (await PrepareForRecordDownloadAsync())
                    {
                        // The app setting chooses between the record-selection screen, for several
                        // files, and a direct download of the record data with a null argument.
                        if (VisuPressApp.PlantaPress_MultiFileRecordingAllowed)
                        {
                            return await StartLoadRecordDataSelection();
                        }
                        else
                        {
                            return await DownloadRecordData(null);
                        }
                    }
                    else
                    {
                        HideWaitScreen(false);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Exceptions rethrown by PrepareForRecordDownloadAsync end up here too; the method
                // logs them, resets the mode to None and returns false at the end.
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                NotifyPropertyChanged("TimerRecordingAllowed");

                CloseConnectionSelection();
                // Runs after every path, so a wait screen shown earlier does not stay open after a
                // failure.
                HideWaitScreen(false);
            }

            return false;
        }

        /// <summary>
        /// Init callback for the connection screen. It returns a parameter object that selects the
        /// LiveView screen type on the main window's connection screen.
        /// </summary>
        private object ConnectionSelectionInitForLiveView()
        {
            return new ConnectionSelectionParameter<ConnectionScreen>()
            {
                ScreenType = ConnectionScreenType.LiveView,
                Screen = ThisPage.MainWindowConnectionScreen,
            };
        }

        /// <summary>
        /// Callback for live view. It loads the device-set configuration, checks storage, and then
        /// switches to Record mode if the devices report a record, or to Live mode if they do not.
        /// It returns true once a selection with device-set info has gone through, even if the mode
        /// later falls back to None.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForLiveViewAsync(object selectionResult)
        {
            try
            {
                CloseConnectionSelection();

                await Task.Delay(100);

                await CheckDeviceSetConfigFeature();

                // The default configuration is prepared first, so it is used when no saved
                // configuration exists; the catch block rebuilds the same default when the saved
                // data cannot be turned into a container.
                var newDevSetConfig = new DeviceSetConfigContainer()
                {
                    IsDefaultConfig = true,
                    Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
                };

                try
                {
                    // The saved configuration is only used when it is non-null and non-empty. An
                    // exception from its constructor falls through to the catch block below.
                    if (CurrentMasterData.LastUsedDeviceSetConfiguration != null && CurrentMasterData.LastUsedDeviceSetConfiguration.Length > 0)
                    {
                        newDevSetConfig = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                    }
                }
                catch (Exception)
                {
                    newDevSetConfig = new DeviceSetConfigContainer()
                    {
                        IsDefaultConfig = true,
                        Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
                    };
                }
                finally
                {
                    // The finally block runs whether or not the saved configuration loaded, so the
                    // icon is shown and CurrentConnectedDeviceSetConfig is built from whichever
                    // configuration was chosen.
                    DeviceSetConfigIcon.Visibility = Visibility.Visible;
                    CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(newDevSetConfig);
                }

                // Without a selection or device-set info, control skips to the end, which sets the
                // mode to None and returns false.
                if (selectionResult != null && CurrentDeviceSetInfo != null)
                {
                    //Check SD Card Status on Devices
                    var arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();

                    // Unlike the download path, an unreadable status does not throw here; the
                    // method resets the mode and returns false directly.
                    if (arrStorageStates == null)
                    {
                        await SetCurrentMode(VisualizationMode.None);
                        return false;
                    }

                    // Same per-client warning as in PrepareForRecordDownloadAsync; the user is
                    // warned, and the method continues.
                    if (arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.NoSDCard) || arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.FileSystemInvalid))
                    {
                        string strSensorClientPos = "?";
                        for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                        {
                            if (arrStorageStates[clientIdx] == FtdiCommunication.FlashStorageStatus.NoSDCard || arrStorageStates[clientIdx] == FtdiCommunication.FlashStorageStatus.FileSystemInvalid)
                            {
                                if (FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Left == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                                {
                                    strSensorClientPos = GetPageStringResource("FramePositionLeftLabel_Text");
                                }
                                else if (FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition.Right == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                                {
                                    strSensorClientPos = GetPageStringResource("FramePositionRightLabel_Text");
                                }

                                //Modalities!
                                {
                                    MessageDialog modal = new MessageDialog(String.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    await modal.ShowAsync(false);
                                }
                            }
                        }
                    }

                    // A record found on any client leads to the Record branch. The three arrays
                    // created below are sized for all connections and filled per client index.
                    if (arrStorageStates.IfAny(FtdiCommunication.FlashStorageStatus.RecordFound))
                    {
                        //At this point, we have to info the Pressure-Class to reload the possible LiveMarkers if any
                        var bReloadLiveMarkers = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);
                        // Cleared, so the array is only recreated below when a marker file or a
                        // device timestamp supplies a value.
                        RecordTimestampHexStringForLiveMarker = null;

                        //At this point, we have to read possible actice record time locations
                        var arrCurrentRecTS = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<DateTime?>(null);
                        var arrRecTimeInMin = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<double>(0d);

                        // For each client, reads the device's record info and then looks for a
                        // saved live-marker file for that sensor.
                        for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                        {
                            DateTime? dtOriginalTimeStamp = null;

                            string strSensorClientPos = null;
                            string strRecordingSizeInKBytes = null;

                            // The info dictionary may hold a hex TimeStamp and a RecordingTimeInMs
                            // entry; a null or empty dictionary leaves this client's timestamp
                            // null and its duration at 0.
                            var dicRecordInfo = await ConnectionManager.Record.GetRecordInfo(clientIdx);
                            if (dicRecordInfo != null && dicRecordInfo.Count > 0)
                            {
                                // Here strSensorClientPos receives the device's hex timestamp
                                // string, which is later stored for this client in
                                // RecordTimestampHexStringForLiveMarker.
                                if (dicRecordInfo.TryGetValue("TimeStamp", out strSensorClientPos) && strSensorClientPos != null && strSensorClientPos != "")
                                {
                                    // The hex string becomes bytes and then a DateTime, both read
                                    // with the device's endianness. A null result leaves this
                                    // client's slot null, which excludes the client from the
                                    // consistency check further down.
                                    var arrTimeStamp = VisuPress.DataTransfer.TransferData.HexStringToByteArray(strSensorClientPos, ConnectionManager.DeviceSetup.CommunicationEndianess);
                                    if (arrTimeStamp != null && arrTimeStamp.Length > 0)
                                    {
                                        dtOriginalTimeStamp = VisuPress.DataTransfer.TransferData.GetTimestampFromBytes(arrTimeStamp, ConnectionManager.DeviceSetup.CommunicationEndianess);
                                        if (dtOriginalTimeStamp != null)
                                        {
                                            arrCurrentRecTS[clientIdx] = dtOriginalTimeStamp.Value;
                                        }
                                    }
                                }

                                // Converts milliseconds to minutes. For example, "1800000" gives
                                // 1,800,000 ms, which is 30 minutes.
                                if (dicRecordInfo.TryGetValue("RecordingTimeInMs", out strRecordingSizeInKBytes) && strRecordingSizeInKBytes != null && strRecordingSizeInKBytes != "")
                                {
                                    try
                                    {
                                        var dRecTimeInMs = Convert.ToDouble(strRecordingSizeInKBytes);
                                        arrRecTimeInMin[clientIdx] = TimeSpan.FromMilliseconds(dRecTimeInMs).TotalMinutes;
                                    }
                                    catch(Exception ex)
                                    {
                                        await Logger.LogExceptionAsync("Reading RecordingTimeInMs from RecordInfo failed unexpected!", ex);
                                    }
                                }
                            }

                            // Live markers are only looked up for a client that has sensor data
                            // and a non-empty found-property dictionary.
                            if(CurrentDeviceSetInfo.IsSensorDataDefined(clientIdx) && ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries != null &&
                                ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx] != null && ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx].Count > 0)
                            {
                                byte[] arrSensorId = null;
                                string strSnrSerialNumber = null;
                                if (ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx].TryGetValue(VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_SERIALNUMBER,
                                    out arrSensorId))
                                {
                                    // The serial number bytes are turned into a string, which,
                                    // together with the device timestamp, locates the marker file
                                    // for this sensor.
                                    strSnrSerialNumber = VisuPress.DataTransfer.TransferData.ByteArrayToString(arrSensorId, true, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                }

                                if (strSnrSerialNumber != null && strSnrSerialNumber != "")
                                {
                                    // dtOriginalTimeStamp can still be null here when the device
                                    // reported no usable timestamp.
                                    string strRecPath = GetLiveMarkerFilepath(strSnrSerialNumber, dtOriginalTimeStamp);

                                    if (File.Exists(strRecPath))
                                    {
                                        var loadedCollection = await VisuPress.Serializing.CustomSerializer.LoadFromFile<LiveMarkerListContainer>(strRecPath, false, false, true);

                                        // When the device gave no timestamp string, one is derived
                                        // from the file's own TimeStamp: the code converts it to
                                        // Unix timestamp bytes and then to a hex string.
                                        if (strSensorClientPos == null)
                                        {
                                            var arrTsBytes = VisuPress.DataTransfer.TransferData.GetUnixTimeStampBytes(loadedCollection.TimeStamp.Value, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                            strSensorClientPos = VisuPress.DataTransfer.TransferData.ByteArrayToHexString(arrTsBytes, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                        }

                                        // The first client that has a marker file creates the
                                        // array with null entries; later clients only fill their
                                        // own slot.
                                        if (RecordTimestampHexStringForLiveMarker == null)
                                        {
                                            RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(null);
                                        }
                                        RecordTimestampHexStringForLiveMarker[clientIdx] = strSensorClientPos;

                                        if (loadedCollection.LiveMarkerList != null && loadedCollection.LiveMarkerList.Count > 0)
                                        {
                                            // Labels count down through the list: for a list of
                                            // three markers, the labels are formatted with 3, 2
                                            // and 1 in list order.
                                            var nCounter = loadedCollection.LiveMarkerList.Count;
                                            bReloadLiveMarkers[clientIdx] = true;

                                            foreach (var compItem in loadedCollection.LiveMarkerList)
                                            {
                                                var liveMarkerItem = new LiveMarkerItem(string.Format(GetPageStringResource("LiveMarkerLabelFormat"), nCounter), compItem.Text)
                                                {
                                                    SymbolText = compItem.SymbolText,
                                                    CreationDateTime = compItem.CreationDateTime,
                                                    IsMarker = true,
                                                };

                                                //Parallel Automesurements can produce one LiveMarker for each sensor at the same position
                                                if (!m_LiveMarkerList.Exists(it => it.CreationDateTime == liveMarkerItem.CreationDateTime))
                                                {
                                                    // A marker whose CreationDateTime is already in the
                                                    // list is skipped, so a pair of sensors that saved
                                                    // the same marker adds it once.
                                                    m_LiveMarkerList.Add(liveMarkerItem);
                                                }

                                                // The counter decreases for skipped duplicates too,
                                                // so the numbering follows the position in the
                                                // file's list.
                                                nCounter--;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //If a LiveMarkerList could not be found, we should create a new Time Stamp
                                        if (RecordTimestampHexStringForLiveMarker == null && dtOriginalTimeStamp != null)
                                        {
                                            // No marker file for this sensor. If no array exists
                                            // yet and the device gave a timestamp, every
                                            // connection gets that same hex string. Once an
                                            // earlier client has created the array, nothing
                                            // changes here.
                                            var arrTsBytes = VisuPress.DataTransfer.TransferData.GetUnixTimeStampBytes(dtOriginalTimeStamp.Value, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                            strSensorClientPos = VisuPress.DataTransfer.TransferData.ByteArrayToHexString(arrTsBytes, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);

                                            RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(strSensorClientPos);
                                        }
                                    }

                                    dtOriginalTimeStamp = null;
                                    strSensorClientPos = null;
                                }
                            }
                        }

                        // Sorting newest first and refreshing visibility only happen when at least
                        // one client loaded markers from a file.
                        if(bReloadLiveMarkers.IfAny(true))
                        {
                            m_LiveMarkerList = (m_LiveMarkerList).OrderByDescending(x => x.CreationDateTime).ToList();
                            UpdateLiveMarkerListVisibility();
                        }

                        //Run record, if it is still running
                        m_bRecordWasRunningWhileConnecting = true;

                        // All clients with a timestamp must agree on their timestamp and on any
                        // non-zero duration. For example, left and right both at 30 minutes with
                        // timestamp T pass, and RecordTimeInMinutes becomes 30; right at 45
                        // minutes fails, and neither the time nor the timer is set.
                        var bRecordTimeIsValid = true;

                        DateTime? utcCurrentRecordTime = null;
                        var recordTimeAccess = TimeSpan.FromMinutes(0);

                        for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                        {
                            // Clients with no timestamp are skipped entirely. A duration of 0 is
                            // ignored for comparison, but that client's timestamp is still
                            // compared.
                            if (arrCurrentRecTS[clientIdx] != null)
                            {
                                if (arrRecTimeInMin[clientIdx] != 0d)
                                {
                                    if (recordTimeAccess.TotalMinutes == 0d)
                                    {
                                        recordTimeAccess = TimeSpan.FromMinutes(arrRecTimeInMin[clientIdx]);
                                    }
                                    else
                                    {
                                        if (TimeSpan.FromMinutes(arrRecTimeInMin[clientIdx]) != recordTimeAccess)
                                        {
                                            bRecordTimeIsValid = false;
                                            break;
                                        }
                                    }
                                }

                                if (utcCurrentRecordTime == null)
                                {
                                    utcCurrentRecordTime = arrCurrentRecTS[clientIdx];
                                }
                                else
                                {
                                    if (arrCurrentRecTS[clientIdx] != utcCurrentRecordTime)
                                    {
                                        bRecordTimeIsValid = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bRecordTimeIsValid)
                        {
                            // A zero reference duration means no client reported one, so the
                            // maximum record time is used instead.
                            if (recordTimeAccess.TotalMinutes != 0)
                            {
                                RecordTimeInMinutes = recordTimeAccess.TotalMinutes;
                            } else
                            {
                                RecordTimeInMinutes = MaxRecordTimeInMinutes;
                            }

                            // The timer only starts when some client supplied a timestamp. new
                            // DateTime(ticks) produces a value with Kind Unspecified, which is
                            // stored both for live markers and on the record manager.
                            if (utcCurrentRecordTime != null)
                            {
                                RecordTimestampForLiveMarkerUtc = new DateTime(utcCurrentRecordTime.Value.Ticks);

                                ConnectionManager.Record.CurrentRecordTimeStampUtc = new DateTime?(new DateTime(utcCurrentRecordTime.Value.Ticks));

                                CurrentRecordTimer.Start();
                                await UpdateCurrentRecordTime(false);
                            }
                        }

                        // The session is handled before the mode switch; a false result ends the
                        // method with false, and the finally block still runs.
                        if (await VisuPressApp.HandleSession<DeviceSetInfo_PlantaPress>() == false)
                        {
                            return false;
                        }

                        // If Record mode cannot be entered, the mode falls back to None, but the
                        // method still returns true below.
                        if (await SetCurrentMode(VisualizationMode.Record) != VisualizationMode.Record)
                        {
                            await SetCurrentMode(VisualizationMode.None);
                        }
                    }
                    else
                    {
                        // No record is found, so the shown record time goes to zero, and the timer
                        // is stopped if it was running.
                        if (CurrentRecordTimer.IsEnabled)
                        {
                            CurrentRecordTime = TimeSpan.FromMinutes(0);
                            CurrentRecordTimer.Stop();
                        }
                        else
                        {
                            CurrentRecordTime = TimeSpan.FromMinutes(0);
                        }

                        if (await VisuPressApp.HandleSession<DeviceSetInfo_PlantaPress>() == false)
                        {
                            return false;
                        }

                        // Same fallback as for Record: a refused Live mode becomes None.
                        if (await SetCurrentMode(VisualizationMode.Live) != VisualizationMode.Live)
                        {
                            await SetCurrentMode(VisualizationMode.None);
                        }
                    }

                    return true;
                }

                await SetCurrentMode(VisualizationMode.None);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception in the sequence leaves the page in mode None, and the method
                // returns false at the end.
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", ex);
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                NotifyPropertyChanged("TimerRecordingAllowed");

                CloseConnectionSelection();
                HideWaitScreen(false);
            }

            return false;
        }

        private void StartNewTaraDialog()
        {
            // Opens the tara dialog with SetTaraPressureInit as the init callback and
            // SetTaraPressureFinishedAsync as the completion callback.
            ShowSetTaraPressureDialog(SetTaraPressureInit, SetTaraPressureFinishedAsync);
        }

        /// <summary>
        /// Builds the init data for the tara dialog: a bool array indexed by the integer value of
        /// the horizontal position, not by client index, marking which sides have a sensor. It also
        /// sets each side's tared state and device image on the tara screen.
        /// </summary>
        private object SetTaraPressureInit()
        {
            var bPresent = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);

            // ClientUnset clears the shown state first, before each present side sets its own
            // state below.
            VisuPressMainWindow.TaraScreen.ShowTaredState(HorizontalPosition.ClientUnset, false);

            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
            {
                if (CurrentDeviceSetInfo.IsSensorDataDefined(clientIdx))
                {
                    // Only positions whose integer value is 0 or 1 are used, since they index the
                    // bool array directly; other positions leave the array unchanged.
                    var eSide = (int)CurrentDeviceSetInfo.GetHorizontalPosition(clientIdx);
                    if (eSide == 0 || eSide == 1)
                    {
                        bPresent[eSide] = true;

                        if (VizViewSingleton.IsVisualizerInitialized(clientIdx))
                        {
                            // A side is shown as tared when its entry in
                            // CurrentCalibratedThresholds reports WasCalibrated. Sides whose
                            // visualizer is not initialized keep the cleared state.
                            if (CurrentCalibratedThresholds[clientIdx].WasCalibrated)
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState((HorizontalPosition)eSide, true);
                            }
                            else
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState((HorizontalPosition)eSide, false);
                            }

                            // The images are assigned by client index, with 0 as left and 1 as
                            // right, rather than by the side read above.
                            if (clientIdx == 0)
                            {
                                VisuPressMainWindow.TaraScreen.LeftDeviceImageSource = VizViewSingleton.GetVisualizer(clientIdx).BorderImage.Value;
                            }
                            else if (clientIdx == 1)
                            {
                                VisuPressMainWindow.TaraScreen.RightDeviceImageSource = VizViewSingleton.GetVisualizer(clientIdx).BorderImage.Value;
                            }
                        }
                    }
                }
            }

            return bPresent;
        }

        /// <summary>
        /// Completion callback of the tara dialog. selectionParameter carries a horizontal position
        /// as an int, and selectionResult carries the chosen button. Returns true when both are
        /// present and the chosen action ran, and false otherwise or after an exception.
        /// </summary>
        private async Task<bool> SetTaraPressureFinishedAsync(object selectionResult, object selectionParameter)
        {
            try
            {
                if(selectionResult != null && selectionParameter != null)
                {
                    // The position is mapped to the first client at that position. If no client
                    // matches, the integer itself is used as the client index; for example,
                    // parameter 1 with client 0 on side 1 gives index 0.
                    var sensorPos = (FtdiCommunication.MatrixSensor.Pressure.HorizontalPosition)(int)selectionParameter;
                    var clientIdxForTara = (int)selectionParameter;
                    for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                    {
                        if (CurrentDeviceSetInfo.GetHorizontalPosition(clientIdx) == sensorPos)
                        {
                            clientIdxForTara = clientIdx;
                            break;
                        }
                    }

                    var nDialogButton = (TaraAssistentResult)selectionResult;
                    switch (nDialogButton)
                    {
                        // Reset: this client's thresholds go back to defaults, the fresh default
                        // tara thresholds are saved, and after a 200 ms pause the flag is set to
                        // IsCalibrated if any other client is still calibrated.
                        case TaraAssistentResult.Reset:
                            await ResetCalibration(clientIdxForTara);
                            var bTaraSaved = await SaveTara(clientIdxForTara, m_arrCurrentCalibratedThresholds[clientIdxForTara].TaraThresholds);
                            await Task.Delay(200);

                            foreach (var calibrationParameter in CurrentCalibratedThresholds)
                            {
                                if (calibrationParameter.WasCalibrated)
                                {
                                    CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                                }
                            }

                            // The tared mark on screen is only cleared when saving succeeded.
                            if (bTaraSaved)
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState(sensorPos, false);
                            }

                            break;

                        // SetNew: after the reset, the state stays TaraPressure for 2000 ms with
                        // TaraPressureForSensor naming the client. Then the index goes back to -1,
                        // and this client's current thresholds are saved and applied through
                        // SetNewCalibration for the whole array.
                        case TaraAssistentResult.SetNew:
                            await ResetCalibration(clientIdxForTara);
                            TaraPressureForSensor = clientIdxForTara;
                            m_eCalibrationState = PressureCalibrationState.TaraPressure;

                            await Task.Delay(2000);
                            TaraPressureForSensor = -1;

                            var bTaraSaved2 = await SaveTara(clientIdxForTara, m_arrCurrentCalibratedThresholds[clientIdxForTara].TaraThresholds);

                            SetNewCalibration(m_arrCurrentCalibratedThresholds);
                            foreach (var calibrationParameter in CurrentCalibratedThresholds)
                            {
                                if (calibrationParameter.WasCalibrated)
                                {
                                    CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                                }
                            }

                            if (bTaraSaved2)
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState(sensorPos, true);
                            }

                            break;

                        // Cancel only closes the dialog and the wait screen; the method still
                        // refreshes the flags and returns true.
                        case TaraAssistentResult.Cancel:
                            CloseSetTaraPressureDialog();
                            HideWaitScreen(false);
                            break;
                    }

                    // Runs after every branch, so ShowTara and IsDevicePairCalibrated match the
                    // updated thresholds.
                    await RefreshIsDevicePairCalibrated();
                    return true;
                }
                return false;
            }
            catch (Exception exTara)
            {
                await Logger.LogExceptionAsync("Neuer Tara Druck konnte nicht gesetzt werden!", exTara);
            }
            finally
            {
                // The finally block clears the calibration state even after an exception in the
                // 2000 ms window, and resets the statistics.
                m_eCalibrationState = PressureCalibrationState.Nothing;
                this.ResetCompleteStatisticNow(false);
            }

            return false;
        }

        /// <summary>
        /// Bindable visibility of the calibration wizard; IsCalibrationWizardVisible sets it and
        /// raises the change.
        /// </summary>
        public Visibility CalibrationWizardVisibility
        {
            get
            {
                return calibrationWizardVisibility;
            }
            set
            {
                calibrationWizardVisibility = value;
                NotifyPropertyChanged("CalibrationWizardVisibility");
            }
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed; in WPF, Collapsed also frees the wizard's
        /// layout space.
        /// </summary>
        public bool IsCalibrationWizardVisible
        {
            set
            {
                m_CalibrationWizardVisible = value;

                if (m_CalibrationWizardVisible)
                {
					CalibrationWizardVisibility = Visibility.Visible;
                }
                else
                {
                    CalibrationWizardVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return m_CalibrationWizardVisible;
            }
        }

        /// <summary>
        /// If any client is calibrated, tara display is switched on. Only when none is calibrated
        /// does the flag become IsNotCalibrated and an active tara display is switched off. For
        /// example, [false, true] counts 1, which is below 2, so the flag is left unchanged; an
        /// empty array counts 0, which is at least 0, so it is treated as not calibrated.
        /// </summary>
        public async Task RefreshIsDevicePairCalibrated()
        {
            var nNotCalibratedCounter = 0;
            foreach (var calibrationParameter in CurrentCalibratedThresholds)
            {
                if (calibrationParameter.WasCalibrated)
                {
                    await SetShowTaraAsync(true);
                    break;
                }
                else
                {
                    // The counter only counts entries before the first calibrated one, because the
                    // loop breaks there.
                    nNotCalibratedCounter++;
                }
            }

            if (nNotCalibratedCounter >= CurrentCalibratedThresholds.Length)
            {
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;

                if (ShowTara == true)
                {
                    await SetShowTaraAsync(false);
                }
            }

            NotifyPropertyChanged(nameof(IsDevicePairCalibrated));
        }

        /// <summary>
        /// True when any client's thresholds are calibrated. On the false path, reading it also
        /// raises change notifications for IsTaraSet and SwitchTaraButtonLabel_Text.
        /// </summary>
        public bool IsDevicePairCalibrated
        {
            get
            {
                foreach (var calibrationParameter in CurrentCalibratedThresholds)
                {
                    if (calibrationParameter.WasCalibrated)
                    {
                        return true;
                    }
                }

				NotifyPropertyChanged("IsTaraSet");
                NotifyPropertyChanged("SwitchTaraButtonLabel_Text");

				return false;
            }
        }

        /// <summary>
        /// Rebuilds the whole threshold array with one slot per sensor connection; slots without
        /// sensor data stay null. The flag is only set to IsNotCalibrated when an array existed
        /// before.
        /// </summary>
        private async Task ResetCalibration()
        {
            if (m_arrCurrentCalibratedThresholds != null)
            {
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;
            }

            // Scale strings use one decimal with the current culture, so a value of 5 becomes
            // "5.0" or "5,0".
            MinNmScale = MINSCALE.ToString("F1");
            MaxNmScale = MAXSCALE.ToString("F1");

            m_arrCurrentCalibratedThresholds = new SensorThresholdParameters[CurrentDeviceSetInfo.SensorConnectionCount];

            for (int clientIdx = 0; clientIdx < m_arrCurrentCalibratedThresholds.Length; clientIdx++)
            {
                uint nMatrixSize = 0;
                if (CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx) != null)
                {
                    nMatrixSize = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).MatrixSize;
                    // The connected set's thresholds are reset with a tara offset of 0 and the
                    // MINSCALE and MAXSCALE constants, while the page copy keeps its own
                    // TaraValuesOffset and uses the m_MinNmScale and m_MaxNmScale fields.
                    ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(clientIdx).SensorThresholdParameters.ResetDefaultThresholds(0f, MINSCALE, MAXSCALE, MINSCALE);

                    m_arrCurrentCalibratedThresholds[clientIdx] = new SensorThresholdParameters(nMatrixSize);
                    m_arrCurrentCalibratedThresholds[clientIdx].ResetDefaultThresholds(m_arrCurrentCalibratedThresholds[clientIdx].TaraValuesOffset, m_MinNmScale, m_MaxNmScale, m_MinNmScale);
                }
            }

            await RefreshIsDevicePairCalibrated();
        }

        /// <summary>
        /// Single-client form of the reset; the other clients' thresholds stay as they are. It
        /// indexes m_arrCurrentCalibratedThresholds directly, so the array must already exist and
        /// cover clientIndex whenever that client has sensor data.
        /// </summary>
        private async Task ResetCalibration(int clientIndex)
        {
            if (m_arrCurrentCalibratedThresholds != null)
            {
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;
            }

            MinNmScale = MINSCALE.ToString("F1");
            MaxNmScale = MAXSCALE.ToString("F1");

            uint nMatrixSize = 0;
            if (CurrentDeviceSetInfo.GetSensorDataByIndex(clientIndex) != null)
            {
                nMatrixSize = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIndex).MatrixSize;
                ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(clientIndex).SensorThresholdParameters.ResetDefaultThresholds(0f, MINSCALE, MAXSCALE, MINSCALE);

                m_arrCurrentCalibratedThresholds[clientIndex] = new SensorThresholdParameters(nMatrixSize);
                m_arrCurrentCalibratedThresholds[clientIndex].ResetDefaultThresholds(m_arrCurrentCalibratedThresholds[clientIndex].TaraValuesOffset, m_MinNmScale, m_MaxNmScale, m_MinNmScale);
            }

            // The refresh runs even when the client has no sensor data, so the flags reflect the
            // current thresholds.
            await RefreshIsDevicePairCalibrated();
        }

        /// <summary>
        /// Starts the calibration wizard at its first step. The left max-pressure text's foreground
        /// is kept as a SolidColorBrush; the cast throws if the brush is of another type.
        /// </summary>
        private async Task StartDevicePairCalibration()
        {
            m_InitialStatisticBrush = ((SolidColorBrush)LeftCurrentMaxPressureText.Foreground);
            IsCalibrationWizardVisible = true;

            // The step starts at -1, so the NextStep call below opens step 0.
            m_CurrentCalibrationStep = -1;
            InitCalibNavigation();

            await NextStep(m_CurrentCalibrationStep + 1);
        }

        /// <summary>
        /// Resets the eight step-enabled and step-finished flags and collects the direct TextBlock
        /// children of CalibNavigation as step buttons, in visual-tree order.
        /// </summary>
        private void InitCalibNavigation()
        {
            m_StepEnabled = new List<bool>() { false, false, false, false, false, false, false, false };
            m_StepFinished = new List<bool>() { false, false, false, false, false, false, false, false };

            // Cleared first, so starting the wizard again does not add the same buttons twice.
            m_NavStepButtons.Clear();

            for (int i = 0, cnt = VisualTreeHelper.GetChildrenCount(CalibNavigation); i < cnt; i++)
            {
                var currentChild = VisualTreeHelper.GetChild(CalibNavigation, i);
                // The exact type comparison skips children of types derived from TextBlock.
                if(currentChild.GetType().Equals(typeof(TextBlock)))
                {
                    m_NavStepButtons.Add(currentChild as TextBlock);
                }
            }
        }
    }
}
