/*
 * Finishes a downloaded record for one sensor connection. It fills the current data record with
 * that connection's pressure and IMU frames, its sensor identifiers and properties, its tara
 * thresholds and its scan frequencies. Per-connection flags in StreamRecordEnded and
 * StreamRecordFinishResult gather the results until every connection has reported. The header
 * values cached in the m_OnEndRecordTransferData_ fields are then applied to the record. The
 * record is then either saved and reported for multi-file download, or played back on its own, or
 * the user is shown an error and the page returns to live mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPress.DataTransfer;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using System.IO.Ports;
using WebAPIClientCommunication;
using Helpers;
using VisuPressPlugins;

#pragma warning disable 1591
namespace VisuPress.SeatMat
{
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin
    {
        // Event for recieving the new Recorded-Data-File
        #region Called Events Handlers // Part 2 (are related to all pages which inherited this page)
        public override async Task OnEndUpdateTransferData(Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara, Dictionary<ushort, byte[]> newDownloadedSensorInfo, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData, SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, int nSensorConnectionIndex)
        {
            // Set only on the paths where every connection has reported, so the finally block
            // hides the wait screen just once, after the last call.
            bool bHideWaitScreenAtEnd = false;
            try
            {
                // Per-connection success flag; it is cleared again below if the pressure data or
                // the sensor identifiers cannot be read, so the record is then treated as failed.
                StreamRecordEnded[nSensorConnectionIndex] = finishedSuccessful;

                // If the transfer failed, the client is incompatible or any data is missing,
                // nothing is loaded, but the connection is still counted as finished further below
                // with StreamRecordEnded left at finishedSuccessful.
                if (finishedSuccessful && ConnectionManager.Connection.IsCompatibleClientConnected(nSensorConnectionIndex) && newDownloadedRecordPressureData != null && newDownloadedSensorInfo != null && CurrentDataRecord.DeviceSetInfo != null)
                {
                    var sensorData = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex);
                    // The description is taken only while it is still null or empty, so the first
                    // connection whose header holds one decides it for the whole record.
                    if (m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == null || m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == "")
                    { if (newDownloadedRecordInfo != null) newDownloadedRecordInfo.TryGetValue("RecordDescription", out m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader); }
                    // The timestamp arrives as a hex string and is turned into bytes in the
                    // device's byte order; if that yields no bytes, the field stays null and a
                    // later connection can still supply it.
                    if (m_OnEndRecordTransferData_OriginalTimeStamp == null && newDownloadedRecordInfo != null)
                    {
                        string strTimestamp = null;
                        if (newDownloadedRecordInfo.TryGetValue("TimeStamp", out strTimestamp))
                        {
                            byte[] arrTimestamp = TransferData.HexStringToByteArray(strTimestamp, ConnectionManager.DeviceSetup.CommunicationEndianess);
                            if (arrTimestamp != null && arrTimestamp.Length > 0)
                            { m_OnEndRecordTransferData_OriginalTimeStamp = TransferData.GetTimestampFromBytes(arrTimestamp, ConnectionManager.DeviceSetup.CommunicationEndianess); }
                        }
                    }
                    // A GUID is kept only if it parses and is not Guid.Empty; otherwise the field
                    // stays null and the record's own RecordGuid is left unchanged at the end.
                    if (m_OnEndRecordTransferData_RecordGuid == null && newDownloadedRecordInfo != null)
                    {
                        string strGuid = null;
                        System.Guid _recordGuid;
                        if (newDownloadedRecordInfo.TryGetValue("RecordGuid", out strGuid))
                        { if (System.Guid.TryParse(strGuid, out _recordGuid)) { if (!_recordGuid.Equals(System.Guid.Empty)) { m_OnEndRecordTransferData_RecordGuid = _recordGuid; } } }
                    }
                    // The temp file keys carry the connection index, so connection 1 looks up
                    // "TmpPressureFileClient1" and "TmpIMUFileClient1".
                    string strTmpPressureFile = null, strTmpIMUFile = null;
                    if (newDownloadedRecordInfo != null)
                    {
                        newDownloadedRecordInfo.TryGetValue("TmpPressureFileClient" + nSensorConnectionIndex, out strTmpPressureFile);
                        newDownloadedRecordInfo.TryGetValue("TmpIMUFileClient" + nSensorConnectionIndex, out strTmpIMUFile);
                    }

                    // Without sensor data for this index nothing is loaded or replaced, but the
                    // connection still reports as finished below.
                    if (sensorData != null && sensorData.SensorProperties != null)
                    {
                        try
                        {
                            // A failed pressure load marks this connection as not ended, and the
                            // finally block hides the wait screen in both cases.
                            await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_InitializePressureValues"), 0);
                            // StartNew with an async lambda returns a Task of Task; it is
                            // unwrapped so the await lasts until the values are fully loaded.
                            if (strTmpPressureFile != null && Properties.Settings.Default.SeatMat_UseTmpFilesForRecord)
                            { await System.Threading.Tasks.Task.Factory.StartNew(async () => { await CurrentDataRecord.InitializePressureRawFramesFromTmpFile(nSensorConnectionIndex, strTmpPressureFile); }, System.Threading.Tasks.TaskCreationOptions.LongRunning).Unwrap(); }
                            else { await System.Threading.Tasks.Task.Factory.StartNew(async () => { await CurrentDataRecord.InitializePressureRawFramesFromCollection(nSensorConnectionIndex, newDownloadedRecordPressureData); }, System.Threading.Tasks.TaskCreationOptions.LongRunning).Unwrap(); }
                        }
                        catch (Exception) { StreamRecordEnded[nSensorConnectionIndex] = false; }
                        finally { HideWaitScreen(); }
                        // The client properties are captured before SetSensorDataByIndex swaps in
                        // a new sensor object, and are written back onto that new object further
                        // below so the scan frequencies merged here are not lost.
                        var clientProperties = sensorData.ClientProperties;
                        int nDesiredScanFrequency = -1, nUsedScanFrequency = -1;
                        // Both frequencies are cast to ushort and stored as byte arrays in the
                        // device's byte order; when the record info holds no frequencies, the
                        // existing entries stay as they are.
                        if (TryGetScanFrequenciesFromRecInfoDictionary(ref newDownloadedRecordInfo, out nDesiredScanFrequency, out nUsedScanFrequency))
                        {
                            // Each key is updated if present and added otherwise, so there is one
                            // entry per key.
                            if (clientProperties.ContainsKey(BaseConstants.PROP_DEVICE_USEDSCANFREQ)) { clientProperties[BaseConstants.PROP_DEVICE_USEDSCANFREQ] = TransferData.ConvertToBytesFrom((ushort)nUsedScanFrequency, ConnectionManager.DeviceSetup.CommunicationIsBigEndian); }
                            else { clientProperties.Add(BaseConstants.PROP_DEVICE_USEDSCANFREQ, TransferData.ConvertToBytesFrom((ushort)nUsedScanFrequency, ConnectionManager.DeviceSetup.CommunicationIsBigEndian)); }
                            if (clientProperties.ContainsKey(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ)) { clientProperties[BaseConstants.PROP_DEVICE_DESIREDSCANFREQ] = TransferData.ConvertToBytesFrom((ushort)nDesiredScanFrequency, ConnectionManager.DeviceSetup.CommunicationIsBigEndian); }
                            else { clientProperties.Add(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, TransferData.ConvertToBytesFrom((ushort)nDesiredScanFrequency, ConnectionManager.DeviceSetup.CommunicationIsBigEndian)); }
                        }
                        // Defaults passed by ref; the identifier lookup below may overwrite any of
                        // them with values read from the downloaded sensor info.
                        ushort nSensor_UniqueID_Hard = 0x0000, nSensor_HardwareTypeID = 0x0002, nSensor_SoftwareTypeID = 0x002D, nSensor_SoftwareTypeVersion = 0x0000;
                        string strSensor_SoftwareTypeDescription = "";
                        // A local reference is passed by ref because the lookup may replace the
                        // dictionary; whatever it ends up pointing to is stored as the sensor's
                        // properties.
                        Dictionary<ushort, byte[]> tmp_sensorData = newDownloadedSensorInfo;
                        if (ConnectionManager.Connection.Sensors.GetSensorIdentifiersFromSensorProperties(ref tmp_sensorData, ref nSensor_UniqueID_Hard, ref nSensor_HardwareTypeID, ref nSensor_SoftwareTypeID, ref nSensor_SoftwareTypeVersion, ref strSensor_SoftwareTypeDescription))
                        {
                            // The new sensor object replaces the old one at this connection index,
                            // so properties and thresholds must be set on the object fetched back
                            // afterwards.
                            MatrixDeviceSetInfo.MatrixSensorData newSensorData = new MatrixDeviceSetInfo.MatrixSensorData(nSensor_UniqueID_Hard, nSensor_HardwareTypeID, nSensor_SoftwareTypeID, nSensor_HardwareTypeID, nSensor_SoftwareTypeVersion, strSensor_SoftwareTypeDescription);
                            // Set sensor data
                            CurrentDataRecord.DeviceSetInfo.SetSensorDataByIndex(null, nSensorConnectionIndex, newSensorData);
                            // Stored after the replacement, because the freshly built sensor
                            // object holds no properties yet.
                            CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorProperties = tmp_sensorData;
                            // Set tara values
                            CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(newDownloadedSensorTara, false);
                            // Calibration state is recomputed each time a sensor's identity and
                            // tara values change.
                            await RefreshIsDevicePairCalibrated();
                        }
                        else
                        {
                            // Frames may already be loaded, but without valid identifiers this
                            // connection counts as failed, which blocks the success path once all
                            // connections are in.
                            StreamRecordEnded[nSensorConnectionIndex] = false;
                        }

                        // Overwrite with merged client data ... 
                        CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).ClientProperties = clientProperties;

                        // IMU data is loaded when a temp file is named or the in-memory collection
                        // is non-empty; unlike the pressure load, an IMU failure is swallowed and
                        // does not change StreamRecordEnded.
                        if (strTmpIMUFile != null || (newDownloadedRecordIMUData != null && newDownloadedRecordIMUData.Count > 0))
                        {
                            try
                            {
                                await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_InitializeIMUValues"), 0);
                                if (strTmpIMUFile != null && Properties.Settings.Default.SeatMat_UseTmpFilesForRecord)
                                { await System.Threading.Tasks.Task.Factory.StartNew(async () => { await CurrentDataRecord.InitializeIMURawFramesFromTmpFile(nSensorConnectionIndex, strTmpIMUFile, true); }, System.Threading.Tasks.TaskCreationOptions.LongRunning).Unwrap(); }
                                else { await System.Threading.Tasks.Task.Factory.StartNew(async () => { await CurrentDataRecord.InitializeIMURawFramesFromCollection(nSensorConnectionIndex, newDownloadedRecordIMUData); }, System.Threading.Tasks.TaskCreationOptions.LongRunning).Unwrap(); }
                            }
                            catch (Exception) { }
                            finally { HideWaitScreen(); }
                        }
                    }
                }
                // Marked on every path, success or not. With two connections, the first call
                // leaves [true, false] and does nothing more; the second gives [true, true] and
                // runs the final step.
                StreamRecordFinishResult[nSensorConnectionIndex] = true;
                if (ArrayHelper.IfAll(StreamRecordFinishResult, true))
                {
                    // Record processing is stopped once, when the last connection has reported.
                    ProcessRecordData.Stop(true);
                    if (ThisPage.MultiFileRecordingAllowed)
                    {
                        // Header values are applied only if every connection ended successfully.
                        if (ArrayHelper.IfAll(StreamRecordEnded, true))
                        {
                            if (m_OnEndRecordTransferData_OriginalTimeStamp != null) { CurrentDataRecord.OriginalTimeStamp = m_OnEndRecordTransferData_OriginalTimeStamp; }
                            if (m_OnEndRecordTransferData_RecordGuid != null) { CurrentDataRecord.RecordGuid = ((System.Guid)m_OnEndRecordTransferData_RecordGuid); }
                            // Assigned even when still null, so a header without a description
                            // clears the record's description.
                            CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;
                            // Thresholds are rebuilt from the device set info after each sensor's
                            // tara values were set above.
                            CurrentDataRecord.SensorThresholdParameters = CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();
                            DownloadFinishedState downloadStateResult = DownloadFinishedState.Canceled;
                            // When the user chose to open the record just downloaded, it is
                            // counted as successful without saving; otherwise the save result
                            // decides the state.
                            if (UserChoiceOpenJustDownloadedFile == true) { downloadStateResult = DownloadFinishedState.Successful; }
                            else { downloadStateResult = await SaveJustDownloadedCurrentRecord(); }
                            // One state is appended per finished record, success or failure, so
                            // the list grows with each record in a multi-file download.
                            DownloadingRecordsSuccessStates.Add(downloadStateResult);
                            DownloadingRecord = false;
                        }
                        else
                        {
                            // DownloadingRecord is not cleared on this path; only the failed state
                            // is recorded.
                            DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Failed);
                        }
                        // The wait screen is hidden in the finally block on both branches.
                        bHideWaitScreenAtEnd = true;

                        // Once the download is marked aborted, the finish signal is no longer set
                        // for later records.
                        if (FileDownloadIsAborted == false)
                        {
                            // Is Download process canceled by the user?
                            if (ConnectionManager != null && (ConnectionManager.Record.IsListeningForDataCancellationRequested == true || ConnectionManager.Record.IsProcessDownloadDataCancellationRequested == true))
                            { FileDownloadIsAborted = true; DownloadingRecord = false; }

                            // Signals that this record's download and save step has finished,
                            // whether it succeeded or not.
                            SignalEvent_DownloadAndSaveRecordFinished.Set();
                        }
                    }
                    else
                    {
                        // Single-file case: a fully successful transfer is applied to the record
                        // and shown in play mode.
                        if (ArrayHelper.IfAll(StreamRecordEnded, true))
                        {
                            if (m_OnEndRecordTransferData_OriginalTimeStamp != null) { CurrentDataRecord.OriginalTimeStamp = m_OnEndRecordTransferData_OriginalTimeStamp; }
                            if (m_OnEndRecordTransferData_RecordGuid != null) { CurrentDataRecord.RecordGuid = ((System.Guid)m_OnEndRecordTransferData_RecordGuid); }
                            CurrentDataRecord.RecordDescription = m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;
                            CurrentDataRecord.SensorThresholdParameters = CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();
                            // Set current value to first value
                            await SetCurrentMode(VisualizationMode.Play);
                        }
                        else
                        {
                            // Failure path: the download flag is cleared, the error is logged, a
                            // dialog is shown and the page goes back to live mode.
                            DownloadingRecord = false;
                            await VisuPress.Logging.Logger.LogErrorAsync("Die Übertragung der Messdatenaufnahme ist fehlgeschlagen!");
                            await (new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("DataReadingFailedDialogText"), GetPageStringResource("DataReadingFailedDialogTitle"))).ShowAsync();
                            await SetCurrentMode(VisualizationMode.Live);
                        }
                        bHideWaitScreenAtEnd = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; if it occurs before the final step,
                // bHideWaitScreenAtEnd is still false and the wait screen stays as it was.
                await VisuPress.Logging.Logger.LogExceptionAsync("ConnectionManager_OnEndUpdateTransferData(...) files unexpected!", ex);
            }
            finally
            {
                // Hides the wait screen once all connections have finished, even if an exception
                // was thrown after the flag was set.
                if (bHideWaitScreenAtEnd) { HideWaitScreen(); }
            }
        }
        #endregion Called Events Handlers // Part 2 (are related to all pages which inherited this page) - END
    }
}
