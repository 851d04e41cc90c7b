/*
 * Finishes the download of one recorded measurement for one sensor connection and, once every
 * sensor has reported, finishes the whole record. The handler runs once per sensor index. It
 * copies header details (description, original timestamp, record GUID) into member fields that
 * persist across those calls, loads pressure and then IMU frames into the current record on
 * background tasks behind a wait screen, and replaces the sensor's identity, properties and tara
 * thresholds. When all sensors are done it stops processing. Single-file mode then switches to
 * Play or Live; multi-file mode saves or logs the file's outcome and signals the download loop to
 * continue.
 */
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
	#region PlantaPress Page

	/// <summary>
	/// Measurement Page
	/// </summary>
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage
	{
		/// <summary>
		/// Being async void, no exception can reach the event source, so the outer catch logs
		/// everything. Each call writes its own slot in StreamRecordEnded and
		/// StreamRecordFinishResult, and the final step runs only on the call that completes every
		/// slot.
		/// </summary>
		private async void ConnectionManager_OnEndRecordTransferData(object sender, int nSensorConnectionIndex, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData, SortedDictionary<DateTime, MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, Dictionary<ushort, byte[]> newDownloadedSensorInfo, float[] newDownloadedSensorTara, Dictionary<string, string> newDownloadedRecordInfo)
		{
			// Set only on the call that runs the all-sensor final step, so the outer finally hides
			// the wait screen just once, after that step.
			bool bHideWaitScreen = false;

			try
			{
				// Stores the transfer outcome first; later failures in this call overwrite it with
				// false.
				this.StreamRecordEnded[nSensorConnectionIndex] = finishedSuccessful;

				// If any check fails, loading is skipped, but control still reaches the finish
				// marking below, so the all-sensor check can still complete.
				if (finishedSuccessful && this.ConnectionManager.Connection.IsCompatibleClientConnected(nSensorConnectionIndex) && (newDownloadedRecordPressureData != null) && (newDownloadedSensorInfo != null) && (this.CurrentDataRecord.DeviceSetInfo != null))
				{
					#region Tmp-Data
					var clientData = this.CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex);

					// These fields outlive a single call, so the description comes from the first
					// sensor whose header supplies one. A missing key makes TryGetValue set null,
					// so a later sensor can still fill it.
					if ((this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == null) || (this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader == ""))
					{
						// Extrahiere aus dem Datensatz-Header-Infos die Beschreibung
						if (newDownloadedRecordInfo != null)
						{
							newDownloadedRecordInfo.TryGetValue("RecordDescription", out this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader);
						}
					}

					// The first sensor with a decodable timestamp wins; later sensors never
					// overwrite it.
					if (!this.m_OnEndRecordTransferData_OriginalTimeStamp.HasValue && (newDownloadedRecordInfo != null))
					{
						// Extrahiere aus dem Datensatz-Header-Infos den originalen Timestamp, wobei der ursprünglichste Timestamp des aktuellen Davices bekannt werden soll...
						string timeStampString = null;
						if (newDownloadedRecordInfo.TryGetValue("TimeStamp", out timeStampString))
						{
							// The hex string is decoded with the device's communication
							// endianness. A null or empty result leaves the field unset for a
							// later sensor to supply.
							byte[] timeStampBytes = VisuPress.DataTransfer.TransferData.HexStringToByteArray(timeStampString, this.ConnectionManager.DeviceSetup.CommunicationEndianess);
							if ((timeStampBytes != null) && (timeStampBytes.Length > 0))
							{
								this.m_OnEndRecordTransferData_OriginalTimeStamp = VisuPress.DataTransfer.TransferData.GetTimestampFromBytes(timeStampBytes, this.ConnectionManager.DeviceSetup.CommunicationEndianess);
							}
						}
					}

					// newDownloadedRecordInfo is checked for null here as for the timestamp above.
					if (!this.m_OnEndRecordTransferData_RecordGuid.HasValue && (newDownloadedRecordInfo != null))
					{
						// Extrahiere aus dem Datensatz-Header-Infos den RecordGuid, wobei der ursprünglichste Guid des aktuellen Davices bekannt werden soll...
						string recordguidString = null;
						if (newDownloadedRecordInfo.TryGetValue("RecordGuid", out recordguidString))
						{
							Guid guidFromString;
							// An empty GUID is rejected, so another sensor's header can still
							// provide a real one.
							if (Guid.TryParse(recordguidString, out guidFromString) && (!guidFromString.Equals(Guid.Empty)))
							{
								this.m_OnEndRecordTransferData_RecordGuid = guidFromString;
							}
						}
					}

					string strTmpPressureFile = null;
					string strTmpIMUFile = null;
					if (newDownloadedRecordInfo != null)
					{
						// Keys carry the connection index; for index 1 the key is
						// "TmpPressureFileClient1". An absent key leaves null, which selects the
						// in-memory collection below.
						newDownloadedRecordInfo.TryGetValue("TmpPressureFileClient" + nSensorConnectionIndex.ToString(), out strTmpPressureFile);
						newDownloadedRecordInfo.TryGetValue("TmpIMUFileClient" + nSensorConnectionIndex.ToString(), out strTmpIMUFile);
					}

					#endregion

					if ((clientData != null) && (clientData.SensorProperties != null))
					{
						try
						{
							await this.ShowWaitScreen(this.GetPageStringResource("WaitScreenMsg_InitializePressureValues"));

							// The temp file is used only when a path exists and the setting is
							// enabled; otherwise the collection delivered with the event is
							// loaded.
							if ((strTmpPressureFile != null) && Properties.Settings.Default.PlantaPress_UseTmpFilesForRecord)
							{
								// The returned inner task is unwrapped and awaited, so loading has
								// finished when the wait screen is hidden.
								await Task.Factory.StartNew(async () => await this.CurrentDataRecord.InitializePressureRawFramesFromTmpFile(nSensorConnectionIndex, strTmpPressureFile), TaskCreationOptions.LongRunning).Unwrap();
							}
							else
							{
								await Task.Factory.StartNew(async () => await this.CurrentDataRecord.InitializePressureRawFramesFromCollection(nSensorConnectionIndex, newDownloadedRecordPressureData), TaskCreationOptions.LongRunning).Unwrap();
							}
						}
						catch (Exception)
						{
							// Pressure data that could not be loaded fails this sensor's record.
							this.StreamRecordEnded[nSensorConnectionIndex] = false;
						}
						finally
						{
							// Runs on success and failure, so a load error never leaves the wait
							// screen up.
							this.HideWaitScreen();
						}

						// Captured before the sensor entry is replaced further down, then written
						// back onto the new entry, so these properties survive the replacement.
						var clientProperties = clientData.ClientProperties;

						int nNumIMUValuesPerSec = -1;
						int nUsedScanFreqBeforeDownload = -1;
						// Only when both values are found are the properties overwritten. Each is
						// stored as a two-byte UInt16 in the communication byte order, and the IMU
						// rate goes into the desired scan frequency property.
						if (this.TryGetScanFrequenciesFromRecInfoDictionary(ref newDownloadedRecordInfo, out nNumIMUValuesPerSec, out nUsedScanFreqBeforeDownload))
						{
							if (clientProperties.ContainsKey(VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_USEDSCANFREQ))
							{
								clientProperties[VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_USEDSCANFREQ] = VisuPress.DataTransfer.TransferData.ConvertToBytesFrom((UInt16)nUsedScanFreqBeforeDownload, this.ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
							}
							else
							{
								clientProperties.Add(VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_USEDSCANFREQ, VisuPress.DataTransfer.TransferData.ConvertToBytesFrom((UInt16)nUsedScanFreqBeforeDownload, this.ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
							}

							if (clientProperties.ContainsKey(VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_DESIREDSCANFREQ))
							{
								clientProperties[VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_DESIREDSCANFREQ] = VisuPress.DataTransfer.TransferData.ConvertToBytesFrom((UInt16)nNumIMUValuesPerSec, this.ConnectionManager.DeviceSetup.CommunicationIsBigEndian);
							}
							else
							{
								clientProperties.Add(VisuPress.CoreTypes.BaseConstants.PROP_DEVICE_DESIREDSCANFREQ, VisuPress.DataTransfer.TransferData.ConvertToBytesFrom((UInt16)nNumIMUValuesPerSec, this.ConnectionManager.DeviceSetup.CommunicationIsBigEndian));
							}
						}

						// Starting values; the identifier lookup replaces them when it succeeds.
						UInt16 uSensorTypeID = 0;
						UInt16 uSensorVersionID = 2;
						UInt16 uDesignID = 45;
						UInt16 uPropertyBitmask = 0;
						String strSensorIdentifier = "";
						var localSensorInfo = newDownloadedSensorInfo;
						// If identifiers cannot be read from the downloaded sensor info, the
						// sensor is marked as not ended, which fails the record in the final
						// check.
						if (this.ConnectionManager.Connection.Sensors.GetSensorIdentifiersFromSensorProperties(ref localSensorInfo, ref uSensorTypeID, ref uSensorVersionID, ref uDesignID, ref uPropertyBitmask, ref strSensorIdentifier))
						{
							var sensorData = new MatrixDeviceSetInfo.MatrixSensorData(uSensorTypeID, uSensorVersionID, uDesignID, uSensorVersionID, uPropertyBitmask, strSensorIdentifier);

							// A new sensor data object replaces the entry, so properties and tara
							// thresholds are set through fresh lookups on that new object.
							this.CurrentDataRecord.DeviceSetInfo.SetSensorDataByIndex(null, nSensorConnectionIndex, sensorData);
							this.CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorProperties = localSensorInfo;
							this.CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(newDownloadedSensorTara, false);

							// Calibration state is re-evaluated after this sensor's thresholds
							// have changed.
							await this.RefreshIsDevicePairCalibrated();
						}
						else
						{
							this.StreamRecordEnded[nSensorConnectionIndex] = false;
						}

						this.CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).ClientProperties = clientProperties;

						// IMU loading is tried when a temp file name exists or the collection
						// holds frames. IMU failures are swallowed and do not change
						// StreamRecordEnded.
						if ((strTmpIMUFile != null) || ((newDownloadedRecordIMUData != null) && (newDownloadedRecordIMUData.Count > 0)))
						{
							try
							{
								await this.ShowWaitScreen(this.GetPageStringResource("WaitScreenMsg_InitializeIMUValues"));

								if ((strTmpIMUFile != null) && Properties.Settings.Default.PlantaPress_UseTmpFilesForRecord)
								{
									await Task.Factory.StartNew(async () => await this.CurrentDataRecord.InitializeIMURawFramesFromTmpFile(nSensorConnectionIndex, strTmpIMUFile, true), TaskCreationOptions.LongRunning).Unwrap();
								}
								else
								{
									await Task.Factory.StartNew(async () => await this.CurrentDataRecord.InitializeIMURawFramesFromCollection(nSensorConnectionIndex, newDownloadedRecordIMUData), TaskCreationOptions.LongRunning).Unwrap();
								}
							}
							catch (Exception)
							{
								// ignore
							}
							finally
							{
								this.HideWaitScreen();
							}
						}
					}
				}

				// Marks this sensor as handled whether or not its data loaded.
				this.StreamRecordFinishResult[nSensorConnectionIndex] = true;
				// With two sensors, the first call leaves [true, false] and does nothing more; the
				// second makes [true, true] and runs the final step.
				if (Helpers.ArrayHelper.IfAll(this.StreamRecordFinishResult, true))
				{
					this.ProcessRecordData.Stop(true);

					if (!ThisPage.MultiFileRecordingAllowed)
					{
						// Every sensor must have ended successfully; otherwise an error is logged
						// and shown, and the page returns to Live mode.
						if (Helpers.ArrayHelper.IfAll(this.StreamRecordEnded, true))
						{
							if (this.m_OnEndRecordTransferData_OriginalTimeStamp.HasValue)
							{
								// Header values gathered across all sensor calls are applied to
								// the record only now.
								this.CurrentDataRecord.OriginalTimeStamp = this.m_OnEndRecordTransferData_OriginalTimeStamp.Value;
							}

							if (this.m_OnEndRecordTransferData_RecordGuid.HasValue)
							{
								this.CurrentDataRecord.RecordGuid = this.m_OnEndRecordTransferData_RecordGuid.Value;
							}

							// Assigned even when no sensor supplied a description, so it may be
							// null.
							this.CurrentDataRecord.RecordDescription = this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;

							// Thresholds are rebuilt from DeviceSetInfo after every sensor entry
							// has been updated.
							this.CurrentDataRecord.SensorThresholdParameters = this.CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();
							await this.SetCurrentMode(VisualizationMode.Play);
						}
						else
						{
							this.DownloadingRecord = false;
							await VisuPress.Logging.Logger.LogErrorAsync("Die Übertragung der Messdatenaufnahme ist fehlgeschlagen!");
							await (new ErrorMessageDialog(this.GetPageStringResource("DataReadingFailedDialogText"), this.GetPageStringResource("DataReadingFailedDialogTitle"))).ShowAsync();
							await this.SetCurrentMode(VisualizationMode.Live);
						}

						bHideWaitScreen = true;
					}
					else
					{
						// Multi-file branch: each file's outcome is recorded and the loop
						// continues even after a failure.
						if (Helpers.ArrayHelper.IfAll(this.StreamRecordEnded, true))
						{
							if (this.m_OnEndRecordTransferData_OriginalTimeStamp.HasValue)
							{
								this.CurrentDataRecord.OriginalTimeStamp = this.m_OnEndRecordTransferData_OriginalTimeStamp.Value;
							}

							if (this.m_OnEndRecordTransferData_RecordGuid.HasValue)
							{
								this.CurrentDataRecord.RecordGuid = this.m_OnEndRecordTransferData_RecordGuid.Value;
							}

							this.CurrentDataRecord.RecordDescription = this.m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader;

							this.CurrentDataRecord.SensorThresholdParameters = this.CurrentDataRecord.SetSensorThresholdParametersFromDeviceSetInfo();

							DownloadFinishedState eNewCurrentRecordIsSaved = DownloadFinishedState.Canceled;
							// If the user chose to open the downloaded file, the file counts as
							// Successful without being saved here.
							if (this.UserChoiceOpenJustDownloadedFile)
							{
								eNewCurrentRecordIsSaved = DownloadFinishedState.Successful;
							}
							else
							{
								eNewCurrentRecordIsSaved = await this.SaveJustDownloadedCurrentRecord();
							}

							// One entry is appended per finished file, so the list follows the
							// download order.
							this.DownloadingRecordsSuccessStates.Add(eNewCurrentRecordIsSaved);
							this.DownloadingRecord = false;
						}
						else
						{
							// Only Failed is recorded; the record fields are left untouched.
							this.DownloadingRecordsSuccessStates.Add(DownloadFinishedState.Failed);
						}

						bHideWaitScreen = true;

						// After an abort, the event is not signalled, so the waiting loop does not
						// move on to another file.
						if (!this.FileDownloadIsAborted)
						{
							if (this.ConnectionManager != null)
							{
								// Wenn alle Dialoge durch sind oder Fehler auftreten, den DownloadProcess wieder abbrechen, so dass im Anfangszustand weitergearbeitet werden kann...
								if (this.ConnectionManager.Record.IsListeningForDataCancellationRequested || this.ConnectionManager.Record.IsProcessDownloadDataCancellationRequested)
								{
									this.FileDownloadIsAborted = true;
									this.DownloadingRecord = false;
								}
							}

							// Prozess mit between-Datei-Dialogen fortsetzen, selbst wenn ein einzelner fehl geschlagen ist...
							this.SignalEvent_DownloadAndSaveRecordFinished.Set();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logged only, since an async void handler cannot pass the exception back to the
				// event source.
				await VisuPress.Logging.Logger.LogExceptionAsync("ConnectionManager_OnEndUpdateTransferData(...) files unexpected!", ex);
			}
			finally
			{
				// Paired with the flag, so the screen is hidden even when the final step throws
				// partway through.
				if (bHideWaitScreen)
				{
					this.HideWaitScreen();
				}
			}
		}
	}

	#endregion
}
