/*
 * Handles what happens after a connection selection closes, plus the tara dialog and calibration
 * wizard, as part of the Measurement page class. For record download and for live view, it copies
 * or reads device state from ConnectionManager, checks each client's flash storage status and
 * shows a warning for each left or right sensor in a Format or Error state. It also deals with a
 * recording already running on the devices. The live-view path reloads saved live markers per
 * sensor serial and resumes the record timer when the clients' record info agrees, before entering
 * Record mode; otherwise it enters Live mode. The tara callbacks reset, capture and save
 * per-client thresholds held in m_arrCurrentCalibratedThresholds, and
 * RefreshIsDevicePairCalibrated derives the global calibration flag and tara visibility from that
 * array.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using MatrixSensor = FtdiCommunication.MatrixSensor;
using Helpers;
using MasterDataComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using VisuPress.CoreTypes;
using VisuPressPlugins;
using VisuPress.Serializing;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement
	{
        #region PrepareForRecordDownload / ConnectionSelectionFinishedForRecordDownloadAsync

        /// <summary>
        /// Copies the property dictionaries found during connection into the sensor data of both
        /// CurrentDeviceSetInfo and the connected device set, then checks each client's flash
        /// storage before a download. Returns true when storage is usable or a running recording
        /// was stopped, and false only when StopRecord fails. A missing status array or any other
        /// exception is logged and rethrown, so the caller decides the fallback. The finally block
        /// raises TimerRecordingAllowed on every exit.
        /// </summary>
        private async Task<bool> PrepareForRecordDownloadAsync()
        {
            try
            {
                // Indices with no sensor data are skipped; the found dictionaries are indexed by
                // the same client index, so their order must line up with SensorConnectionCount.
                for (int i = 0; i < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetSensorDataByIndex(i) != null)
                    {
                        // Both objects are given the same dictionary reference, so later reads
                        // through either one see identical client and sensor properties.
                        CurrentDeviceSetInfo.GetSensorDataByIndex(i).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[i];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(i).ClientProperties = ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[i];

                        CurrentDeviceSetInfo.GetSensorDataByIndex(i).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[i];
                        ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(i).SensorProperties = ConnectionManager.Connection.Sensors.FoundSensorPropertyDictionaries[i];
                    }
                }

                // Runs only after the property dictionaries are in place on both objects.
                UpdatePressureUnit();

                // Reset before the check; it becomes true only while a recording found on the
                // devices is being stopped, and it remains true if StopRecord fails and false is
                // returned.
                m_bRecordWasRunningWhileConnecting = false;
                FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();

                // A null status array means no status could be read; throwing routes into the
                // catch, which logs and rethrows.
                if (arrStorageStates == null)
                {
                    throw new Exception("Could not read FlashStorageStatus from connected devices!");
                }

                // The warning pass runs only if at least one client reports Format or Error;
                // clients in other states get no dialog.
                if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Format) || ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Error))
                {
                    // The position label starts as "?" and is replaced with the localized left or
                    // right label when the client's horizontal position matches one of them.
                    string strSensorClientPos = "?";
                    for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                    {
                        if (arrStorageStates[clientIdx] == FlashStorageStatus.Format || arrStorageStates[clientIdx] == FlashStorageStatus.Error)
                        {
                            if (MatrixSensor.Pressure.HorizontalPosition.LeftPosition == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                            {
                                strSensorClientPos = GetPageStringResource("FramePositionLeftLabel_Text");
                            }
                            else if (MatrixSensor.Pressure.HorizontalPosition.RightPosition == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                            {
                                strSensorClientPos = GetPageStringResource("FramePositionRightLabel_Text");
                            }

                            // One modal warning per flagged client, awaited in turn, so with two
                            // flagged sensors the user confirms two dialogs before the method goes
                            // on; these states do not abort the preparation.
                            await (new MessageDialog(String.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"),
                                                                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None)).ShowAsync(false);
                        }
                    }
                }

                // A recording still running on any client is stopped before preparation counts as
                // successful.
                if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Recording))
                {
                    m_bRecordWasRunningWhileConnecting = true;
                    
                    bool bStopped = await StopRecord();
                    if (!bStopped)
                    {
                        return false;
                    }

                    m_bRecordWasRunningWhileConnecting = false;
                }

                return true;
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", exc);
                throw exc;
            }
            finally
            {
                NotifyPropertyChanged("TimerRecordingAllowed");
            }
        }

        /// <summary>
        /// Callback run when the connection selection for record download closes. A non-null
        /// selection result triggers PrepareForRecordDownloadAsync. On success it either opens the
        /// file selection, when multi-file recording is allowed, or downloads directly, and returns
        /// that step's result. A null result, a failed preparation or an exception returns false;
        /// an exception is also logged and resets the mode to None. The finally block closes the
        /// selection, hides the wait screen and raises TimerRecordingAllowed on every path.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForRecordDownloadAsync(object selectionResult)
        {
            try
            {
                CloseConnectionSelection();

                if (selectionResult != null)
                {
                    bool prepareResult = await PrepareForRecordDownloadAsync();

                    if (prepareResult)
                    {
                        if (VisuPressApp.PlantaPress_MultiFileRecordingAllowed)
                        {
                            return await StartLoadRecordDataSelection();
                        }
                        else
                        {
                            return await DownloadRecordData();
                        }
                    }
                    else
                    {
                        HideWaitScreen(false);
                    }
                }

                return false;
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", exc);
                // Exceptions rethrown by the preparation end up here, so a failed connection
                // leaves the page in no visualization mode.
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

        #endregion  // PrepareForRecordDownload

        #region ConnectionSelectionFinishedForLiveView (SelectionFinished ConnectForLiveVisualization)
        
        /// <summary>
        /// Init callback for the live-view connection selection: hands over the main window's
        /// connection screen and marks the selection as a LiveView one.
        /// </summary>
        private object ConnectionSelectionInitForLiveView()
        {
            return new ConnectionSelectionParameter<ConnectionScreen> { ScreenType = ConnectionScreenType.LiveView, Screen = ThisPage.MainWindowConnectionScreen };
        }

        /// <summary>
        /// Callback run when the live-view connection selection closes. It shows the stored device
        /// set configuration label and checks flash storage per client, then branches. If any
        /// client is recording, it reloads saved live markers, tries to resume the record timer
        /// from the devices' record info and enters Record mode; otherwise it resets the record
        /// time and enters Live mode. It returns true once a mode switch was attempted. It returns
        /// false when the selection result or device info is missing, storage cannot be read, the
        /// session check fails or an exception occurs; all of these except the failed session check
        /// also set mode None.
        /// </summary>
        private async Task<bool> ConnectionSelectionFinishedForLiveViewAsync(object selectionResult)
        {
            try // CheckConnection for LiveView
            {
                CloseConnectionSelection();

                // workaround: wait until MainWindowConnectionScreen is CLOSED before initializing connection
                await Task.Delay(100);

                // Zusatzinformationen holen
                await CheckDeviceSetConfigFeature();

                // init with AppSettings Label
                DeviceSetConfigContainer initDeviceSetConfigContainerForDisplay =
                                            new DeviceSetConfigContainer
                                            {
                                                IsDefaultConfig = true,
                                                Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
                                            };

                // Inner try so that an unreadable stored configuration falls back to the default
                // label instead of ending the connection attempt.
                try
                {
                    // prevent errors from first app starts or wrong data
                    if (CurrentMasterData.LastUsedDeviceSetConfiguration != null && CurrentMasterData.LastUsedDeviceSetConfiguration.Length > 0)
                    {
                        // Only a non-empty stored configuration is used; a null or empty value
                        // keeps the default container built above.
                        initDeviceSetConfigContainerForDisplay = new DeviceSetConfigContainer(CurrentMasterData.LastUsedDeviceSetConfiguration);
                    }
                }
                catch (Exception)
                {
                    // ignore errors and assume non is available
                    initDeviceSetConfigContainerForDisplay =
                                            new DeviceSetConfigContainer
                                            {
                                                IsDefaultConfig = true,
                                                Label = Properties.SettingsPage.DeviceSetConfigContainerInitDefaultLabel_Text
                                            };
                }
                finally
                {
                    // update display
                    DeviceSetConfigIcon.Visibility = Visibility.Visible;
                    // Runs whether parsing succeeded or not, so the icon is always shown and the
                    // current configuration is set from whichever container was chosen.
                    this.CurrentConnectedDeviceSetConfig = new DeviceSetConfigContainer(initDeviceSetConfigContainerForDisplay);
                }

                // Without a selection result, the method only switches to mode None and, through
                // the finally block, closes the screens.
                if (selectionResult != null)
                {
                    if (CurrentDeviceSetInfo == null)
                    {
                        await SetCurrentMode(VisualizationMode.None);

                        return false;
                    }
                    else
                    {
                        // Abfrage, ob die Sensoren bespielt werden können (SD-Karte vorhanden, Format aktuell?)
                        FlashStorageStatus[] arrStorageStates = await ConnectionManager.Record.CheckSDCardStatusCurrentDeviceSet();

                        // An unreadable storage status ends the attempt in mode None and returns
                        // false instead of throwing, unlike the record-download path.
                        if (arrStorageStates == null)
                        {
                            await SetCurrentMode(VisualizationMode.None);

                            return false;
                        }

                        // Same per-client Format/Error warning as in the download preparation; the
                        // dialogs only inform, and the flow continues afterwards.
                        if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Format) || ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Error))
                        {
                            string strSensorClientPos = "?";
                            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                            {
                                if (arrStorageStates[clientIdx] == FlashStorageStatus.Format || arrStorageStates[clientIdx] == FlashStorageStatus.Error)
                                {
                                    if (MatrixSensor.Pressure.HorizontalPosition.LeftPosition == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                                    {
                                        strSensorClientPos = GetPageStringResource("FramePositionLeftLabel_Text");
                                    }
                                    else if (MatrixSensor.Pressure.HorizontalPosition.RightPosition == ConnectionManager.Connection.CurrentConnectedDeviceSet.GetHorizontalPosition(clientIdx))
                                    {
                                        strSensorClientPos = GetPageStringResource("FramePositionRightLabel_Text");
                                    }

                                    await (new MessageDialog(String.Format(GetPageStringResource("SDCardInvalidDialogText"), strSensorClientPos), GetPageStringResource("SDCardInvalidDialogTitle"),
                                                                            MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None)).ShowAsync(false);
                                }
                            }
                        }

                        // Recording branch: at least one client reports Recording, so the page
                        // joins the running recording instead of starting live view.
                        if (ArrayHelper.IfAny(arrStorageStates, FlashStorageStatus.Recording))
                        {
                            // Per-client working arrays: whether markers were reloaded, the
                            // device's record start timestamp and its recording time in minutes.
                            // RecordTimestampHexStringForLiveMarker is cleared so it is rebuilt
                            // only from this connection's data.
                            bool[]? arrReloadLiveMarkers = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);
                            RecordTimestampHexStringForLiveMarker = null;

                            DateTime?[] arrCurrentRecTS = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<DateTime?>(null);
                            double[] arrRecTimeInMin = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(0.0);

                            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                            {
                                // Values for the current client only; the hex timestamp string is
                                // reused below as the live marker key.
                                DateTime? dtOriginalTimeStamp = null;
                                string? strTimeStampBytes = null;
                                string? strAddInfoRecTime = null;

                                // The record info is a string dictionary; missing or empty entries
                                // leave this client's timestamp null and its recording time 0.0.
                                Dictionary<string, string>? recInfoDict = await ConnectionManager.Record.GetRecordInfo(clientIdx);
                                if (recInfoDict != null && recInfoDict.Count > 0)
                                {
                                    if (recInfoDict.TryGetValue("TimeStamp", out strTimeStampBytes) == true)
                                    {
                                        if (strTimeStampBytes != null && strTimeStampBytes != "")
                                        {
                                            // The TimeStamp entry is a hex string, decoded with
                                            // the communication endianness before being turned
                                            // into a DateTime; an empty byte array or a null
                                            // result leaves the client's timestamp unset.
                                            byte[] arrTimeStampBytes = TransferData.HexStringToByteArray(strTimeStampBytes, ConnectionManager.DeviceSetup.CommunicationEndianess);
                                            if (arrTimeStampBytes != null && arrTimeStampBytes.Length > 0)
                                            {
                                                dtOriginalTimeStamp = TransferData.GetTimestampFromBytes(arrTimeStampBytes, ConnectionManager.DeviceSetup.CommunicationEndianess);

                                                if (dtOriginalTimeStamp != null)
                                                {
                                                    arrCurrentRecTS[clientIdx] = (DateTime)dtOriginalTimeStamp;
                                                }
                                            }
                                        }
                                    }

                                    if (recInfoDict.TryGetValue("RecordingTimeInMs", out strAddInfoRecTime) == true)
                                    {
                                        if (strAddInfoRecTime != null && strAddInfoRecTime != "")
                                        {
                                            try
                                            {
                                                double dblRecordingTimeInMs = Convert.ToDouble(strAddInfoRecTime);
                                                arrRecTimeInMin[clientIdx] = TimeSpan.FromMilliseconds(dblRecordingTimeInMs).TotalMinutes;
                                            }
                                            catch (Exception innerExc)
                                            {
                                                await Logger.LogExceptionAsync("Reading RecordingTimeInMs from RecordInfo failed unexpected!", innerExc);        
                                            }
                                        }
                                    }
                                }

                                // Live markers are looked up only for a defined sensor whose found
                                // client property dictionary has entries, because the marker file
                                // is found by the device serial number taken from that dictionary.
                                if (CurrentDeviceSetInfo.IsSensorDataDefined(clientIdx) &&
                                        ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries != null && 
                                        ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx] != null &&
                                        ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx].Count > 0)
                                {
                                    string? strSerial = null;

                                    if (ConnectionManager.Connection.Clients.FoundClientPropertyDictionaries[clientIdx].TryGetValue(BaseConstants.PROP_DEVICE_SERIALNUMBER, out Byte[]? arrSerial) == true)
                                    {
                                        // The serial bytes are converted to a string; a missing or
                                        // empty serial skips marker handling for this client.
                                        strSerial = TransferData.ByteArrayToString(arrSerial, true, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                    }

                                    if (strSerial != null && strSerial != "")
                                    {
                                        // The path is built from the serial and the device's
                                        // record timestamp, which is still null when the record
                                        // info had none.
                                        string strLiveMarkerFilepath = GetLiveMarkerFilepath(strSerial, dtOriginalTimeStamp);

                                        if (File.Exists(strLiveMarkerFilepath) == true)
                                        {
                                            LiveMarkerListContainer? loadedLiveMarkerList = await CustomSerializer.LoadFromFile<LiveMarkerListContainer>(strLiveMarkerFilepath);

                                            // When the device gave no timestamp, the timestamp
                                            // saved in the marker file is converted to Unix
                                            // timestamp bytes and then to hex, so the client still
                                            // gets a key.
                                            if (strTimeStampBytes == null)
                                            {
                                                byte[] arrTimeStampBytesLiveMarker = TransferData.GetUnixTimeStampBytes(loadedLiveMarkerList.TimeStamp.Value, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                                strTimeStampBytes = TransferData.ByteArrayToHexString(arrTimeStampBytesLiveMarker, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                            }

                                            // The per-client hex array is created on the first
                                            // client that has a marker file, with null entries for
                                            // the others until they are filled.
                                            if (RecordTimestampHexStringForLiveMarker == null)
                                            {
                                                RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(null);
                                            }

                                            RecordTimestampHexStringForLiveMarker[clientIdx] = strTimeStampBytes;

                                            // Markers are numbered downward from the list count in
                                            // file order: with three loaded markers, the labels
                                            // use 3, 2 and 1.
                                            if (loadedLiveMarkerList.LiveMarkerList != null && loadedLiveMarkerList.LiveMarkerList.Count > 0)
                                            {
                                                int iLiveMarkerCount = loadedLiveMarkerList.LiveMarkerList.Count;

                                                arrReloadLiveMarkers[clientIdx] = true;

                                                foreach (var loadedLiveMarker in loadedLiveMarkerList.LiveMarkerList)
                                                {
                                                    var foundLoadedMarker = new LiveMarkerItem(String.Format(GetPageStringResource("LiveMarkerLabelFormat"), iLiveMarkerCount), loadedLiveMarker.Text)
                                                    {
                                                        SymbolText = loadedLiveMarker.SymbolText,
                                                        CreationDateTime = loadedLiveMarker.CreationDateTime,
                                                        IsMarker = true
                                                    };

                                                    // Markers are matched by CreationDateTime, so one
                                                    // already in the list, for example from another
                                                    // client's file, is not added twice; the counter
                                                    // still decrements for it.
                                                    if (m_LiveMarkerList.Exists(it => it.CreationDateTime == foundLoadedMarker.CreationDateTime) == false)
                                                    {
                                                        m_LiveMarkerList.Add(foundLoadedMarker);
                                                    }

                                                    iLiveMarkerCount--;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no marker file, the first client that has a
                                            // device timestamp initialises the per-connection
                                            // array with its hex timestamp; later clients leave it
                                            // alone because the array is no longer null.
                                            if (RecordTimestampHexStringForLiveMarker == null && dtOriginalTimeStamp != null)
                                            {
                                                byte[] arrTimeStampBytesLiveMarker = TransferData.GetUnixTimeStampBytes((DateTime)dtOriginalTimeStamp, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
                                                strTimeStampBytes = TransferData.ByteArrayToHexString(arrTimeStampBytesLiveMarker, ConnectionManager.DeviceSetup.CommunicationIsBigEndian);

                                                RecordTimestampHexStringForLiveMarker = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<string>(strTimeStampBytes);
                                            }
                                        }

                                        dtOriginalTimeStamp = null;
                                        strTimeStampBytes = null;
                                    }
                                }
                            }

                            // Only when some client actually reloaded markers is the list
                            // re-sorted newest first and its visibility refreshed.
                            if (ArrayHelper.IfAny(arrReloadLiveMarkers, true))
                            {
                                // resort marker list
                                m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime).ToList();

                                UpdateLiveMarkerListVisibility();
                            }

                            // Marks that a recording was found running when connecting; unlike the
                            // download path, it is left true here.
                            m_bRecordWasRunningWhileConnecting = true;

                            // Checks that the clients with a timestamp agree: every non-null
                            // timestamp must be equal, and every nonzero recording time must be
                            // equal. Example: two clients at timestamp T with 30 minutes each
                            // pass; if the second reports 45 minutes, the loop breaks with false.
                            // Clients without a timestamp are ignored, and a 0.0 duration is
                            // ignored only in the duration comparison.
                            bool? bAreAllRecordTimersEqual = true;

                            DateTime? dtCurrentTimeStampSaved = null;
                            TimeSpan timeSpanCurrentRecTimeInMinSaved = TimeSpan.FromMinutes(0);

                            for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
                            {
                                if (arrCurrentRecTS[clientIdx] != null)
                                {
                                    if (arrRecTimeInMin[clientIdx] != 0.0)
                                    {
                                        if (timeSpanCurrentRecTimeInMinSaved.TotalMinutes == 0)
                                        {
                                            timeSpanCurrentRecTimeInMinSaved = TimeSpan.FromMinutes(arrRecTimeInMin[clientIdx]);
                                        }
                                        else
                                        {
                                            if (TimeSpan.FromMinutes(arrRecTimeInMin[clientIdx]) != timeSpanCurrentRecTimeInMinSaved)
                                            {
                                                bAreAllRecordTimersEqual = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (dtCurrentTimeStampSaved == null)
                                    {
                                        dtCurrentTimeStampSaved = arrCurrentRecTS[clientIdx];
                                    }
                                    else
                                    {
                                        if (arrCurrentRecTS[clientIdx] != dtCurrentTimeStampSaved)
                                        {
                                            bAreAllRecordTimersEqual = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Only a consistent set sets the record time. A common nonzero
                            // duration becomes RecordTimeInMinutes; if all durations were 0.0,
                            // MaxRecordTimeInMinutes is used instead.
                            if (bAreAllRecordTimersEqual == true)
                            {
                                if (timeSpanCurrentRecTimeInMinSaved.TotalMinutes != 0)
                                {
                                    RecordTimeInMinutes = timeSpanCurrentRecTimeInMinSaved.TotalMinutes;
                                }
                                else
                                {
                                    RecordTimeInMinutes = MaxRecordTimeInMinutes;
                                }

                                // With no timestamp from any client, the record time is set but
                                // the timer is not started.
                                if (dtCurrentTimeStampSaved != null)
                                {
                                    // new DateTime(Ticks) keeps the tick value but yields
                                    // DateTimeKind.Unspecified. The same start time is stored for
                                    // live markers and on the record manager before the timer
                                    // starts and the shown record time is updated.
                                    RecordTimestampForLiveMarkerUtc = new DateTime(((DateTime)dtCurrentTimeStampSaved).Ticks);

                                    ConnectionManager.Record.CurrentRecordTimeStampUtc = new DateTime(((DateTime)dtCurrentTimeStampSaved).Ticks);

                                    CurrentRecordTimer.Start();

                                    await UpdateCurrentRecordTime();
                                }
                            }

                            // A failed session check returns false without changing the mode; the
                            // finally block still closes the screens.
                            if (! await VisuPressApp.HandleSession<DeviceSetInfo_SeatMat>())
                            {
                                return false;
                            }

                            // SetCurrentMode returns the mode actually entered; if Record could
                            // not be entered, the page falls back to None, and true is still
                            // returned below.
                            if (await SetCurrentMode(VisualizationMode.Record) != VisualizationMode.Record)
                            {
                                await SetCurrentMode(VisualizationMode.None);
                            }
                        }
                        else
                        {
                            // Live branch: no client is recording, so the shown record time is
                            // zeroed and a record timer that is still running is stopped.
                            if (CurrentRecordTimer.IsEnabled)
                            {
                                CurrentRecordTime = TimeSpan.FromMinutes(0);
                                CurrentRecordTimer.Stop();
                            }
                            else
                            {
                                CurrentRecordTime = TimeSpan.FromMinutes(0);
                            }

                            if (!await VisuPressApp.HandleSession<DeviceSetInfo_SeatMat>())
                            {
                                return false;
                            }

                            // Same fallback as for Record: if Live is not entered, the mode
                            // becomes None.
                            if (await SetCurrentMode(VisualizationMode.Live) != VisualizationMode.Live)
                            {
                                await SetCurrentMode(VisualizationMode.None);
                            }
                        }

                        return true;
                    }
                }
                else
                {
                    await SetCurrentMode(VisualizationMode.None);
                }
            }
            catch (Exception exc)
            {
                // Any exception, including one from marker loading or the dialogs, is logged and
                // leaves the page in mode None.
                await Logger.LogExceptionAsync("Verbindung mit Sohlensensor-Set kann nicht hergestellt werden!", exc);
                await SetCurrentMode(VisualizationMode.None);
            }
            finally
            {
                NotifyPropertyChanged("TimerRecordingAllowed");

                // Closed again here so that every exit path, including early returns and
                // exceptions, leaves the selection and wait screens closed.
                CloseConnectionSelection();

                HideWaitScreen(false);
            }

            return false;
        }

        #endregion  // SelectionFinished ConnectForLiveVisualization

        #region StartNewTaraDialog

        /// <summary>
        /// Opens the tara dialog; SetTaraPressureInit builds its init object and
        /// SetTaraPressureFinishedAsync handles the result.
        /// </summary>
        private void StartNewTaraDialog()
        {
            ShowSetTaraPressureDialog(
                        new InitSelection(this.SetTaraPressureInit),
                        new SelectionFinishedExt(this.SetTaraPressureFinishedAsync));
        }

        #endregion  // StartNewTaraDialog

        #region SetTaraPressureInit

        //Called from StartNewTaraDialog
        private object SetTaraPressureInit()
        {
            // Status-Screen für den Tara-Assistenten vorbereiten

            var arrRelevantClients = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);

            // Clears the tared display first through the Unset position, before the state of each
            // sensor is set.
            VisuPressMainWindow.TaraScreen.ShowTaredState(MatrixSensor.Pressure.HorizontalPosition.Unset, false);
            
            // Every defined sensor is marked relevant; its tared state and border image are shown
            // only when its visualizer is initialized. The client index is cast directly to
            // HorizontalPosition, so the index order must match the enum's position values.
            for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
            {
                if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                {
                    int clientIdxForTara = i;

                    arrRelevantClients[clientIdxForTara] = true;

                    if (VizViewSingleton.IsVisualizerInitialized(i))
                    {
                        if (CurrentCalibratedThresholds[i].WasCalibrated)
                        {
                            VisuPressMainWindow.TaraScreen.ShowTaredState((MatrixSensor.Pressure.HorizontalPosition)i, true);
                        }
                        else
                        {
                            VisuPressMainWindow.TaraScreen.ShowTaredState((MatrixSensor.Pressure.HorizontalPosition)i, false);
                        }

                        // Only indices 0 and 1 have image slots, left and right; any further
                        // client gets a tared state but no image.
                        if (i == 0)
                        {
                            VisuPressMainWindow.TaraScreen.LeftDeviceImageSource = VizViewSingleton.GetVisualizer(i).BorderImage.Value;
                        }
                        else if (i == 1)
                        {
                            VisuPressMainWindow.TaraScreen.RightDeviceImageSource = VizViewSingleton.GetVisualizer(i).BorderImage.Value;
                        }
                    }
                }
            }

            // Per-client flags, true for each defined sensor, returned as the dialog's init
            // object.
            return arrRelevantClients;
        }

        #endregion  // SetTaraPressureInit

        #region SetTaraPressureFinishedAsync

        //Called from StartNewTaraDialog
        private async Task<bool> SetTaraPressureFinishedAsync(object selectionResult, object selectionParameter)
        {
            // Handles the tara dialog's result for one client. selectionParameter carries the
            // client index, which is also cast to the sensor's HorizontalPosition, and
            // selectionResult carries the chosen TaraAssistentResult. Returns true to close the
            // dialog once a result was handled. Returns false to keep it open when either argument
            // is null or an exception was logged. The finally block always returns the calibration
            // state to Nothing and resets the statistics, so a failure during capture cannot leave
            // the page in tara mode.
            try
            {
                if (selectionResult != null && selectionParameter != null)
                {
                    MatrixSensor.Pressure.HorizontalPosition sensorPos = (MatrixSensor.Pressure.HorizontalPosition)((int)selectionParameter);
                    int clientIdxForTara = (int)selectionParameter;

                    TaraAssistentResult enumResult = (TaraAssistentResult)selectionResult;

                    switch (enumResult)
                    {
                        case TaraAssistentResult.Reset:

                            // Reset: the client's thresholds are rebuilt with defaults, and those
                            // defaults are saved as its tara, so a successful save clears its
                            // tared indicator.
                            await ResetCalibration(clientIdxForTara);

                            bool bTaraSaved = await SaveTara(clientIdxForTara, m_arrCurrentCalibratedThresholds[clientIdxForTara].TaraThresholds);

                            await Task.Delay(200);

                            // set global calibration flag
                            foreach (var sensorCalib in CurrentCalibratedThresholds)
                            {
                                // This loop only raises the flag. If any sensor, such as the other
                                // side, is still calibrated, the flag becomes IsCalibrated again
                                // after ResetCalibration cleared it; otherwise it stays as the
                                // reset left it.
                                if (sensorCalib.WasCalibrated)
                                {
                                    CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                                }
                            }

                            if (bTaraSaved == true)
                            {
                                VisuPressMainWindow.TaraScreen.ShowTaredState(sensorPos, false);
                            }

                            break;

                        case TaraAssistentResult.SetNew:

                            // SetNew: after a reset, TaraPressureForSensor selects this client and
                            // the state switches to TaraPressure for 2000 ms. Then the sensor
                            // index goes back to -1, the thresholds now held for that client are
                            // saved, and the whole array is passed to SetNewCalibration.
                            await ResetCalibration(clientIdxForTara);
                            TaraPressureForSensor = clientIdxForTara;
                            m_eCalibrationState = PressureCalibrationState.TaraPressure;

                            await Task.Delay(2000);
                            TaraPressureForSensor = -1;

                            bool bNewTaraSaved = await SaveTara(clientIdxForTara, m_arrCurrentCalibratedThresholds[clientIdxForTara].TaraThresholds);
                            
                            SetNewCalibration(m_arrCurrentCalibratedThresholds);

                            // set global calibration flag
                            foreach (var sensorCalib in CurrentCalibratedThresholds)
                            {
                                if (sensorCalib.WasCalibrated)
                                {
                                    CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
                                }
                            }

                            if (bNewTaraSaved == true)
                            {
                                // The tared indicator turns on only when saving succeeded; a
                                // failed save leaves the previous display.
                                VisuPressMainWindow.TaraScreen.ShowTaredState(sensorPos, true);
                            }

                            break;

                        case TaraAssistentResult.Cancel:

                            // Cancel closes the dialog and the wait screen itself, and still
                            // returns true after the calibration refresh below.
                            CloseSetTaraPressureDialog();
                            HideWaitScreen(false);

                            break;
                    }

                    // Recomputes the global calibration flag and tara visibility from all sensors
                    // after any of the three results.
                    await RefreshIsDevicePairCalibrated();

                    return true; // finished: hide dialog
                }

                return false; // keep dialog open
            }
            catch (Exception exc)
            {
                await Logger.LogExceptionAsync("Neuer Tara Druck konnte nicht gesetzt werden!", exc);
            }
            finally
            {
                m_eCalibrationState = PressureCalibrationState.Nothing;

                ResetCompleteStatisticNow(false);
            }

            return false;
        }

        #endregion  // SetTaraPressureFinishedAsync

        #region CalibrationWizard

        /// <summary>
        /// Bound visibility of the calibration wizard, normally set through
        /// IsCalibrationWizardVisible; every set raises change notification.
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
        /// Boolean view of the wizard's visibility: true maps to Visible and false to Collapsed,
        /// and notification comes from the CalibrationWizardVisibility setter.
        /// </summary>
        public bool IsCalibrationWizardVisible
        {
            get
            {
                return m_CalibrationWizardVisible;
            }
            set
            {
                m_CalibrationWizardVisible = value;

                if (m_CalibrationWizardVisible == true)
                {
                    CalibrationWizardVisibility = Visibility.Visible;
                }
                else
                {
                    CalibrationWizardVisibility = Visibility.Collapsed;
                }
            }
        }

        #endregion CalibrationWizard

        #region RefreshIsDevicePairCalibrated / IsDevicePairCalibrated

        /// <summary>
        /// Walks the per-sensor thresholds until the first calibrated one, counting the
        /// uncalibrated sensors before it. Any calibrated sensor shows tara. Only when the count
        /// reaches the array length, for example 2 of 2 uncalibrated, is the flag cleared and tara
        /// hidden. With [false, true] the loop stops at a count of 1, so nothing is cleared. An
        /// empty array also counts as not calibrated. IsDevicePairCalibrated is notified in every
        /// case.
        /// </summary>
        public async Task RefreshIsDevicePairCalibrated()
        {
            int notCalibratedCounter = 0;
            foreach (var sensorCalib in CurrentCalibratedThresholds)
            {
                if (sensorCalib.WasCalibrated)
                {
                    await SetShowTaraAsync(true);
                    break;
                }

                ++notCalibratedCounter;
            }

            if (notCalibratedCounter >= CurrentCalibratedThresholds.Length)
            {
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;

                if (ShowTara == true)
                {
                    await SetShowTaraAsync(false);
                }
            }

            NotifyPropertyChanged("IsDevicePairCalibrated");
        }

        /// <summary>
        /// True as soon as any sensor was calibrated. When none was, it raises notifications for
        /// the tara state and the button label before returning false, so reading this property can
        /// trigger bound updates.
        /// </summary>
        public bool IsDevicePairCalibrated
        {
            get
            {
                foreach (var sensorCalib in CurrentCalibratedThresholds)
                {
                    if (sensorCalib.WasCalibrated)
                    {
                        return true;
                    }
                }

                NotifyPropertyChanged("IsTaraSet");

                NotifyPropertyChanged("SwitchTaraButtonLabel_Text");

                return false;
            }
        }

        #endregion RefreshIsDevicePairCalibrated / IsDevicePairCalibrated

        #region ResetCalibration

        /// <summary>
        /// Rebuilds the whole threshold array for the current device set. The global flag is
        /// cleared only if an array already existed, and the scale texts are reset with one
        /// decimal, for example 5 becomes "5.0" with the current culture's separator. Each sensor
        /// with data gets fresh default thresholds on the connected device set, with a zero offset,
        /// and in the local array.
        /// </summary>
        private async Task ResetCalibration()
        {
            if (m_arrCurrentCalibratedThresholds != null)
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;

            MinNmScale = MINSCALE.ToString("F1");
            MaxNmScale = MAXSCALE.ToString("F1");

            // Sized by SensorConnectionCount; entries for indices without sensor data stay null.
            m_arrCurrentCalibratedThresholds = new SensorThresholdParameters[CurrentDeviceSetInfo.SensorConnectionCount];

            for (int i = 0; i < m_arrCurrentCalibratedThresholds.Length; i++)
            {
                uint nSensorMatrixSize = 0;
                if (CurrentDeviceSetInfo.GetSensorDataByIndex(i) != null)
                {
                    nSensorMatrixSize = CurrentDeviceSetInfo.GetSensorDataByIndex(i).MatrixSize;

                    ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(i).SensorThresholdParameters.ResetDefaultThresholds(0.0f, MINSCALE, MAXSCALE, MINSCALE);

                    m_arrCurrentCalibratedThresholds[i] = new SensorThresholdParameters(nSensorMatrixSize);

                    // The new parameters are reset with their own TaraValuesOffset and the current
                    // min/max scale fields, unlike the device set's copy, which uses a zero offset
                    // and the constant scales.
                    m_arrCurrentCalibratedThresholds[i].ResetDefaultThresholds(m_arrCurrentCalibratedThresholds[i].TaraValuesOffset, m_MinNmScale, m_MaxNmScale, m_MinNmScale);
                }
            }

            // Refresh afterwards so that the flag and tara visibility match the rebuilt array.
            await RefreshIsDevicePairCalibrated();
        }

        /// <summary>
        /// Same reset for a single client, leaving the other sensors' thresholds untouched; it
        /// expects the array to exist already, as created by the parameterless overload.
        /// </summary>
        private async Task ResetCalibration(int clientIndex)
        {
            if (m_arrCurrentCalibratedThresholds != null)
                CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;

            MinNmScale = MINSCALE.ToString("F1");
            MaxNmScale = MAXSCALE.ToString("F1");

            uint nSensorMatrixSize = 0;
            if (CurrentDeviceSetInfo.GetSensorDataByIndex(clientIndex) != null)
            {
                nSensorMatrixSize = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIndex).MatrixSize;

                ConnectionManager.Connection.CurrentConnectedDeviceSet.GetSensorDataByIndex(clientIndex).SensorThresholdParameters.ResetDefaultThresholds(0.0f, MINSCALE, MAXSCALE, MINSCALE);

                m_arrCurrentCalibratedThresholds[clientIndex] = new SensorThresholdParameters(nSensorMatrixSize);

                m_arrCurrentCalibratedThresholds[clientIndex].ResetDefaultThresholds(m_arrCurrentCalibratedThresholds[clientIndex].TaraValuesOffset, m_MinNmScale, m_MaxNmScale, m_MinNmScale);
            }

            // The refresh never sets the flag back to calibrated; it only clears it when no sensor
            // is calibrated, and SetTaraPressureFinishedAsync recomputes it afterwards.
            await RefreshIsDevicePairCalibrated();
        }

        #endregion // ResetCalibration
        #region Calibration Wizard

        /// <summary>
        /// Starts the wizard: saves the statistics text brush so StopDevicePairCalibration can
        /// restore it, shows the wizard, resets the navigation and moves from step -1 to step 0.
        /// </summary>
        private async Task StartDevicePairCalibration()
        {
            // The cast requires the text's foreground to be a SolidColorBrush.
            m_InitialStatisticBrush = (SolidColorBrush) Device0CurrentMaxPressureText.Foreground;
            IsCalibrationWizardVisible = true;
            m_CurrentCalibrationStep = -1;
            InitCalibNavigation();

            await NextStep(m_CurrentCalibrationStep + 1);
        }

        /// <summary>
        /// Creates eight step flags, all disabled and unfinished, and collects as navigation
        /// buttons the direct visual children of CalibNavigation whose exact type is TextBlock, in
        /// visual order. Derived types are skipped because the types are compared with Equals.
        /// </summary>
        private void InitCalibNavigation()
        {
            m_StepEnabled = new List<bool>(){false, false, false, false, false, false, false, false};
            m_StepFinished = new List<bool>() { false, false, false, false, false, false, false, false };
            // Cleared first so that repeated wizard starts do not pile up buttons.
            m_NavStepButtons.Clear();
            int nNavButtons = VisualTreeHelper.GetChildrenCount(CalibNavigation);

            for (int child = 0; child < nNavButtons; ++child)
            {
                DependencyObject navButton = VisualTreeHelper.GetChild(CalibNavigation, child);
                System.Type navButtonType = navButton.GetType();
                if (navButtonType.Equals(typeof (TextBlock)))
                {
                    m_NavStepButtons.Add((TextBlock) navButton);
                }
            }
        }

        /// <summary>
        /// Restores the brush saved at wizard start on the min/max labels and texts, resets the
        /// step to -1 and hides the visualization tools and the wizard.
        /// </summary>
        private void StopDevicePairCalibration()
        {
            MaxPressureLabel.Foreground = m_InitialStatisticBrush;
            MinPressureLabel.Foreground = m_InitialStatisticBrush;

            Device0CurrentMaxPressureText.Foreground = m_InitialStatisticBrush;
            Device0CurrentMinPressureText.Foreground = m_InitialStatisticBrush;

            m_CurrentCalibrationStep = -1;

            IsVisualizationToolsVisible = false;

            IsCalibrationWizardVisible = false;
        }

        /// <summary>
        /// Goes one step back by passing the current step minus one to NextStep, the same method
        /// used for forward moves.
        /// </summary>
        private async void CalibrationWizardPreviousButton_Clicked(object sender, MouseEventArgs e)
        {
            await NextStep(m_CurrentCalibrationStep - 1);
        }

        #endregion Calibration Wizard
    }
}
