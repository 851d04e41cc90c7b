/*
 * Reacts to device handshake events and drives the connection screens, checks the USB master's
 * firmware to switch the device set configuration feature, and opens and closes the device,
 * record, record-handling and tara overlay screens. Each Show method first stores its completion
 * callback in a field and fills its screen's data, then reaches the UI through nested
 * fire-and-forget dispatcher calls that make the overlay topmost. The screen's button handlers
 * later call the stored callback, so a Show call has to come before any of those clicks. The tara
 * wizard keeps the array of defined sensors in a field, and the button layout, ready and reset
 * steps read it.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using Helpers;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;

namespace VisuPress
{
	public partial class VisuPressMainWindowBusinessLogic : IPlantaPressConnectionSelection, IPlantaPressDownloadSelection, ISeatMatConnectionSelection, ISeatMatDownloadSelection, System.ComponentModel.INotifyPropertyChanged, IRecordSelection, IDeviceSelection, IChooseRecordHandling, ISetTaraPressure, ICSVOptionsSelection
	{
		/// <summary>
		/// First updates the state of the master, or the readiness of a client or sensor, for the
		/// given state. It then recounts how many clients and sensors are ready and have good
		/// signal, picks a connection stage and pushes stage, counts and the OK button state to
		/// whichever connection screens exist. Any exception is logged and not rethrown.
		/// </summary>
		private async Task DeviceHandshakeCallback(int deviceId, DeviceType deviceType, HandshakeState handshakeState)
		{
			try
			{
				// Holds one flag per connection index, true when that link's RSSI is above the
				// streaming alarm threshold. For example, with a threshold of -80, an RSSI of -70
				// gives true and -85 gives false.
				List<bool> rssiValuesOk = new List<bool>();
				if (CurrentConnectionManager != null)
				{
					int index = 0;
					while (index < CurrentConnectionManager.Connection.Clients.ConnectionCount)
					{
						rssiValuesOk.Add(CurrentConnectionManager.Connection.Clients.GetRSSI(index) > Properties.Settings.Default.RSSIThresholdStreamingAlarm);
						index++;
					}
				}
				switch (deviceType)
				{
				// Each master state sets exactly one of Ready, Blocked or Resetted. The Blocked
				// and Resetted counters grow only on repeats of their own state; any other state
				// resets them. For example, Blocked, Blocked, Connected gives a block counter of
				// 1, then 2, then 0.
				case DeviceType.Master:
					switch (handshakeState)
					{
					case HandshakeState.Connected:
						MasterReady = true;
						MasterBlocked = false;
						MasterResetted = false;
						MasterBlockCounter = 0;
						MasterResetCounter = 0;
						// Invoke runs synchronously at Render priority, so the UI change is done
						// before the handler continues. When there is no application or
						// dispatcher, the change is skipped.
						Application.Current?.Dispatcher?.Invoke(delegate
						{
							DisturbedFlag_Visibility = Visibility.Collapsed;
						}, DispatcherPriority.Render);
						break;
					case HandshakeState.Disconnected:
						MasterReady = false;
						MasterBlocked = false;
						MasterResetted = false;
						MasterBlockCounter = 0;
						MasterResetCounter = 0;
						Application.Current?.Dispatcher?.Invoke(delegate
						{
							ResetClientsConnectionInfos();
						}, DispatcherPriority.Render);
						break;
					case HandshakeState.Blocked:
						MasterReady = false;
						MasterBlocked = true;
						MasterResetted = false;
						MasterBlockCounter++;
						MasterResetCounter = 0;
						Application.Current?.Dispatcher?.Invoke(delegate
						{
							ResetClientsConnectionInfos();
						}, DispatcherPriority.Render);
						break;
					case HandshakeState.Resetted:
						MasterReady = false;
						MasterBlocked = false;
						MasterResetted = true;
						MasterBlockCounter = 0;
						MasterResetCounter++;
						Application.Current?.Dispatcher?.Invoke(delegate
						{
							ResetClientsConnectionInfos();
						}, DispatcherPriority.Render);
						break;
					}
					break;
				// Only ids already present in the readiness dictionary are updated, so handshakes
				// from unknown ids are ignored. A disconnect also clears that client's connection
				// info on the UI thread.
				case DeviceType.Client:
					switch (handshakeState)
					{
					case HandshakeState.Connected:
						if (ClientsReadyToMeasure.ContainsKey(deviceId))
						{
							ClientsReadyToMeasure[deviceId] = true;
						}
						break;
					case HandshakeState.Disconnected:
						if (ClientsReadyToMeasure.ContainsKey(deviceId))
						{
							ClientsReadyToMeasure[deviceId] = false;
						}
						Application.Current?.Dispatcher?.Invoke(delegate
						{
							ResetClientConnectionInfo(deviceId);
						}, DispatcherPriority.Render);
						break;
					}
					break;
				// Mirrors the client case for sensors, but a disconnect does not touch any UI
				// info.
				case DeviceType.Sensor:
					switch (handshakeState)
					{
					case HandshakeState.Connected:
						if (SensorsReadyToMeasure.ContainsKey(deviceId))
						{
							SensorsReadyToMeasure[deviceId] = true;
						}
						break;
					case HandshakeState.Disconnected:
						if (SensorsReadyToMeasure.ContainsKey(deviceId))
						{
							SensorsReadyToMeasure[deviceId] = false;
						}
						break;
					}
					break;
				}
				// The screens are only updated once both dictionaries have an entry for every
				// connection index, unless the connection view is shown for a record download. For
				// example, with two connections and sensor entries only for index 0, the method
				// returns here.
				int nConnectedClients = 0;
				int nConnectedSensors = 0;
				ConnectionStages currConnectionStage = ConnectionStages.Waiting;
				bool bAllDataReceived = true;
				for (int index = 0; index < CurrentConnectionManager.Connection.Clients.ConnectionCount; index++)
				{
					if (!ClientsReadyToMeasure.ContainsKey(index))
					{
						bAllDataReceived = false;
						break;
					}
					if (!SensorsReadyToMeasure.ContainsKey(index))
					{
						bAllDataReceived = false;
						break;
					}
				}
				if (!bAllDataReceived && !ShowConnectionViewForRecordDownload)
				{
					return;
				}
				// A client or sensor is counted only when its own flag is true and its link passed
				// the RSSI check. A client is complete when it is counted and its sensor is ready;
				// in the record download view, the sensor is not needed.
				if (MasterReady)
				{
					bool bAtLeastOneClientIsCompleteReady = false;
					// Snapshots of the dictionary values are taken here, before the UI delegate
					// runs, so the delegate works on the state as it was after this handshake.
					bool[] clientsStateArray = ClientsReadyToMeasure.Values.ToArray();
					bool[] sensorsStateArray = SensorsReadyToMeasure.Values.ToArray();
					for (int i = 0; i < CurrentConnectionManager.Connection.Clients.ConnectionCount; i++)
					{
						bool rssiOkLocal = rssiValuesOk[i];
						bool clientReady = ClientsReadyToMeasure.TryGetValue(i, out bool clientValue) && clientValue;
						bool sensorReady = SensorsReadyToMeasure.TryGetValue(i, out bool sensorValue) && sensorValue;
						if (clientReady && rssiOkLocal)
						{
							nConnectedClients++;
						}
						if (sensorReady && rssiOkLocal)
						{
							nConnectedSensors++;
						}
						if (clientReady && rssiOkLocal && (sensorReady || ShowConnectionViewForRecordDownload))
						{
							bAtLeastOneClientIsCompleteReady = true;
						}
					}
					await (Application.Current?.Dispatcher?.InvokeAsync(delegate
					{
						if (bAtLeastOneClientIsCompleteReady)
						{
							// If a client is complete while no sensor flag is true at all, which
							// can only happen in the record download view, the stage is
							// ClientsConnected. Otherwise it is SensorsConnected. In both cases
							// the OK button is enabled.
							if (sensorsStateArray.IfAll(value: false) & bAtLeastOneClientIsCompleteReady)
							{
								currConnectionStage = ConnectionStages.ClientsConnected;
							}
							else
							{
								currConnectionStage = ConnectionStages.SensorsConnected;
							}
							if (UsedPlantaPress_ConnectionScreen != null)
							{
								UsedPlantaPress_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
								UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = true;
							}
							if (UsedSeatMat_ConnectionScreen != null)
							{
								UsedSeatMat_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
								UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = true;
							}
						}
						else
						{
							// With no complete client, the stage becomes ClientsConnected if any
							// client flag is true, whatever its RSSI, and otherwise stays Waiting.
							// The OK button is disabled.
							if (clientsStateArray.IfAny(value: true))
							{
								currConnectionStage = ConnectionStages.ClientsConnected;
							}
							if (UsedPlantaPress_ConnectionScreen != null)
							{
								UsedPlantaPress_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
								UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
							}
							if (UsedSeatMat_ConnectionScreen != null)
							{
								UsedSeatMat_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
								UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
							}
						}
					}, DispatcherPriority.Render)).Task;
					return;
				}
				// When the master is not ready, the screens get the Waiting stage with zero counts
				// and a disabled OK button.
				await Application.Current?.Dispatcher?.InvokeAsync(delegate
				{
					if (UsedPlantaPress_ConnectionScreen != null)
					{
						UsedPlantaPress_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
						UsedPlantaPress_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
					}
					if (UsedSeatMat_ConnectionScreen != null)
					{
						UsedSeatMat_ConnectionScreen.NotifyConnectionStageChanged(this, currConnectionStage, nConnectedClients, nConnectedSensors);
						UsedSeatMat_ConnectionScreen.DeviceConnectionOkayButton.IsEnabled = false;
					}
				}, DispatcherPriority.Render);
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("WifiComm_OnNewHandshakeState(...) failed!", ex);
			}
		}

		/// <summary>
		/// Reads the communication module firmware version from the USB master, found by its PnP
		/// device id, and treats version 3.0.1 or newer as supporting device set configuration. For
		/// example, "3.0.0" gives false, while "3.0.1" and "3.1" give true. A missing master, a
		/// missing property or a string that cannot be parsed leaves the result false; the last
		/// case is logged.
		/// </summary>
		protected async Task<bool> CheckDeviceSetConfigFeature()
		{
			bool activateDeviceSetConfigFeature = false;
			if (CurrentConnectionManager != null)
			{
				try
				{
					string pnPdeviceId = null;
					if (CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo != null)
					{
						pnPdeviceId = CurrentConnectionManager.Connection.Master.CurrentUSBMasterInfo.PnPDeviceId;
					}
					if (pnPdeviceId != null)
					{
						string strFWVersion_CommModule = null;
						byte[] propertyByteArray_FWVersion_CommModule = await CurrentConnectionManager.DeviceSetup.Master.GetMasterDeviceProperty(pnPdeviceId, BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE);
						if (propertyByteArray_FWVersion_CommModule != null)
						{
							strFWVersion_CommModule = TransferData.ByteArrayToString(propertyByteArray_FWVersion_CommModule, bSwapEndianess: true, CurrentConnectionManager.DeviceSetup.CommunicationEndianess);
							if (new Version(strFWVersion_CommModule) < new Version(3, 0, 1))
							{
								activateDeviceSetConfigFeature = false;
							}
							else
							{
								activateDeviceSetConfigFeature = true;
							}
						}
					}
				}
				catch (Exception ex)
				{
					await Logger.LogExceptionAsync("MasterDataDetails_USBMasterConnectionStateChanged(...) failed while checking FW of USB Mastermodule for DeviceSetConfiguration suport.", ex);
				}
			}
			// The feature is enabled only when the firmware supports it and the app allows it. The
			// returned value reflects only the firmware check.
			if (activateDeviceSetConfigFeature)
			{
				VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled = VisuPressApp.PlantaPress_DeviceSetConfigFeature_Allowed;
			}
			else
			{
				VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled = false;
			}
			// The setting is saved, and the bound property is notified, so the UI picks up the new
			// state.
			Properties.Settings.Default.Save();
			NotifyPropertyChanged(nameof(IsDeviceSetConfigFeature_Enabled));
			return activateDeviceSetConfigFeature;
		}

		/// <summary>
		/// True only when the feature is both allowed and enabled.
		/// </summary>
		public bool IsDeviceSetConfigFeature_Enabled
		{
			get
			{
				if (VisuPressApp.PlantaPress_DeviceSetConfigFeature_Allowed)
				{
					return VisuPressApp.PlantaPress_DeviceSetConfigFeature_Enabled;
				}
				return false;
			}
		}

		/// <summary>
		/// The init callback must return a List of FTDI_USBDeviceInfo. When a device was connected
		/// before, each in-use entry without a COM port gets a " *" suffix. The entry whose serial
		/// matches the last connected device is rebuilt with that device's remembered COM port.
		/// </summary>
		void IDeviceSelection.ShowSelection(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			List<FTDI_USBDeviceInfo> list = (List<FTDI_USBDeviceInfo>)OnInitSelection();
			List<FTDI_USBDeviceInfo> list2 = new List<FTDI_USBDeviceInfo>();
			foreach (FTDI_USBDeviceInfo item in list)
			{
				if (!(lastConnectedUsbDevice == null) && item.IsInUse && item.ComPort.Length == 0)
				{
					string comPort = "";
					if (lastConnectedUsbDevice.SerialNumber == item.SerialNumber)
					{
						comPort = lastConnectedUsbDevice.ComPort;
						// The node is rebuilt from the item's string fields. Type is parsed by
						// enum name, and ID is read as hexadecimal, so "1A" gives 26. A value that
						// cannot be converted throws out of this method.
						FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE tT_USBDeviceInfoNode = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE
						{
							Flags = Convert.ToUInt32(item.Flags),
							Type = (FTD2XX_NET.FTDI.FT_DEVICE)Enum.Parse(typeof(FTD2XX_NET.FTDI.FT_DEVICE), item.Type),
							ID = Convert.ToUInt32(item.ID, 16),
							LocId = Convert.ToUInt32(item.LocationID),
							SerialNumber = item.SerialNumber,
							Description = item.Name,
							ftHandle = IntPtr.Zero
						};
						list2.Add(new FTDI_USBDeviceInfo(item.Name + " *", tT_USBDeviceInfoNode, comPort, item.IsInUse));
					}
					else
					{
						// Other in-use entries are renamed in place, which changes the object from
						// the list that OnInitSelection returned.
						item.Name += " *";
						list2.Add(item);
					}
				}
				else
				{
					list2.Add(item);
				}
			}
			// The list is assigned synchronously, so the header count set later on the dispatcher
			// matches it.
			DeviceSelectionScreen.SelectionItemList = list2;
			CallbackForOnDeviceSelectionFinished = OnSelectionFinished;
			// Both dispatcher calls are fire-and-forget, so this method returns before the header
			// is set and before the screen becomes visible.
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (DeviceSelectionScreen != null)
				{
					DeviceSelectionScreen.ScreenHeaderText = string.Format(Properties.VisuPressMainWindow.DeviceSelectionScreenHeader_Text, DeviceSelectionScreen.SelectionItemList.Count);
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(DeviceSelectionScreenElementName, Visibility.Visible);
					});
				}
			});
		}

		void IDeviceSelection.CloseSelection()
		{
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (DeviceSelectionScreen != null)
				{
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(DeviceSelectionScreenElementName, Visibility.Collapsed);
					});
				}
			});
		}

		/// <summary>
		/// The selection, or null on cancel, is remembered as the last connected device, so the
		/// next ShowSelection can restore its COM port. It is then passed on to the stored
		/// callback. Without a stored callback, nothing happens.
		/// </summary>
		private async Task DeviceSelectedAsync(object selectedDevice)
		{
			if (CallbackForOnDeviceSelectionFinished != null)
			{
				lastConnectedUsbDevice = (FTDI_USBDeviceInfo)selectedDevice;
				await CallbackForOnDeviceSelectionFinished(selectedDevice);
			}
		}

		/// <summary>
		/// Cancel reports null as the selection, which also clears the remembered device.
		/// </summary>
		private async void DeviceSelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
		{
			await DeviceSelectedAsync(null);
		}

		/// <summary>
		/// The init callback returns a bool; fast save is possible when it is false. The fast save
		/// button is shown only if the app allows it, and its column collapses to Auto width when
		/// it is hidden. When disturbed communication is ignored, the button is enabled regardless
		/// of the init value.
		/// </summary>
		void IChooseRecordHandling.ShowChooseRecordHandlingDialog(InitSelection OnInitSelection, SelectionFinished OnSelectionFinished)
		{
			CallbackForOnChooseRecordHandlingFinished = OnSelectionFinished;
			bool bCanDoFastSave = !(bool)OnInitSelection();
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (RecordHandlingScreen != null)
				{
					if (VisuPressApp.PlantaPress_FastSaveRecordAllowed)
					{
						RecordHandlingScreen.FastSaveButton.Visibility = Visibility.Visible;
						RecordHandlingScreen.FastSaveColumn.Width = new GridLength(1.0, GridUnitType.Star);
					}
					else
					{
						RecordHandlingScreen.FastSaveButton.Visibility = Visibility.Collapsed;
						RecordHandlingScreen.FastSaveColumn.Width = GridLength.Auto;
					}
					if (Properties.Settings.Default.PlantaPress_IgnoreDisturbedCommunication)
					{
						RecordHandlingScreen.FastSaveButton.IsEnabled = true;
					}
					else
					{
						RecordHandlingScreen.FastSaveButton.IsEnabled = bCanDoFastSave;
					}
					// These buttons are re-enabled here because closing the dialog disables them.
					RecordHandlingScreen.DeviceSaveButton.IsEnabled = true;
					RecordHandlingScreen.SaveRecordCancelButton.IsEnabled = true;
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(RecordHandlingScreenElementName, Visibility.Visible);
					});
				}
			});
		}

		/// <summary>
		/// The buttons are disabled at once, so no further result can be chosen while the
		/// asynchronous collapse is still pending.
		/// </summary>
		void IChooseRecordHandling.CloseChooseRecordHandlingDialog()
		{
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (RecordHandlingScreen != null)
				{
					RecordHandlingScreen.FastSaveButton.IsEnabled = false;
					RecordHandlingScreen.DeviceSaveButton.IsEnabled = false;
					RecordHandlingScreen.SaveRecordCancelButton.IsEnabled = false;
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(RecordHandlingScreenElementName, Visibility.Collapsed);
					});
				}
			});
		}

		/// <summary>
		/// Each of these three handlers reports one fixed result to the callback stored by
		/// ShowChooseRecordHandlingDialog.
		/// </summary>
		private void FastSaveButton_Click(object sender, RoutedEventArgs e)
		{
			CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.FastSave);
		}

		private void DeviceSaveButton_Click(object sender, RoutedEventArgs e)
		{
			CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.DownloadAndSave);
		}

		private void SaveRecordCancelButton_Click(object sender, RoutedEventArgs e)
		{
			CallbackForOnChooseRecordHandlingFinished(ChooseRecordHandlingResult.Cancel);
		}

		/// <summary>
		/// The init callback must return a List of RecordInfo. The list and the callback are set
		/// synchronously, and the header shows the current master data's display string.
		/// </summary>
		void IRecordSelection.ShowSelection(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
		{
			RecordSelectionScreen.SelectionItemList = (List<RecordInfo>)OnInitSelection();
			CallbackForOnRecordSelectionFinished = OnSelectionFinished;
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (RecordSelectionScreen != null)
				{
					RecordSelectionScreen.ScreenHeaderText = CurrentMasterData.MasterDataFullDisplayString;
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(RecordSelectionScreenElementName, Visibility.Visible);
					});
				}
			});
		}

		void IRecordSelection.CloseSelection()
		{
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (RecordSelectionScreen != null)
				{
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(RecordSelectionScreenElementName, Visibility.Collapsed);
					});
				}
			});
		}

		/// <summary>
		/// Passes the selected record and the chosen action on to the stored callback, if there is
		/// one.
		/// </summary>
		private async Task RecordSelectedAsync(object selectedRecordInfo, RecordSelectionScreenAction action)
		{
			if (CallbackForOnRecordSelectionFinished != null)
			{
				await CallbackForOnRecordSelectionFinished(selectedRecordInfo, action);
			}
		}

		/// <summary>
		/// Cancel reports no record together with the None action.
		/// </summary>
		private async void RecordSelectionCancel_ClickAsync(object sender, RoutedEventArgs e)
		{
			await RecordSelectedAsync(null, RecordSelectionScreenAction.None);
		}

		/// <summary>
		/// This text is inserted into the tara description by SetReady and SetReset, so changing it
		/// only affects text built after the change.
		/// </summary>
		public string SetTaraPressureContinueButton_Text
		{
			get
			{
				return m_strSetTaraPressureContinueButton_Text;
			}
			set
			{
				m_strSetTaraPressureContinueButton_Text = value;
				NotifyPropertyChanged(nameof(SetTaraPressureContinueButton_Text));
			}
		}

		public string SetTaraPressureContinueButton_TooltipText
		{
			get
			{
				return m_strSetTaraPressureContinueButton_TooltipText;
			}
			set
			{
				m_strSetTaraPressureContinueButton_TooltipText = value;
				NotifyPropertyChanged("SetTaraPressureContinueButton_TooltipText");
			}
		}

		/// <summary>
		/// The init callback returns one bool per sensor slot, telling whether that sensor is
		/// defined. One slot selects the Bartacco layout and two select PlanataC; any other length
		/// keeps the previous type. The first defined sensor is then preselected by simulating a
		/// click on its button. For example, {false, true} selects the right button.
		/// </summary>
		void ISetTaraPressure.ShowTaraPressureDialog(InitSelection OnInitSelection, SelectionFinishedExt OnSelectionFinished)
		{
			CallbackForOnSetNeutralPressureFinished = OnSelectionFinished;
			m_bArrSensorsDefined = (bool[])OnInitSelection();
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (TaraScreen != null)
				{
					TaraScreen.ContinueButtonLabel = Properties.VisuPressMainWindow.SetTaraPressureContinueButton_Content_Finish;
					TaraScreen.ContinueButtonTooltip = Properties.VisuPressMainWindow.SetTaraPressureContinueButtonToolTip_Content_Finish;
					if (m_bArrSensorsDefined.Length == 1)
					{
						TaraScreen.CurrentVisuPressSensorType = VisuPress.CoreTypes.VisuPressSensorType.Bartacco;
					}
					else if (m_bArrSensorsDefined.Length == 2)
					{
						TaraScreen.CurrentVisuPressSensorType = VisuPress.CoreTypes.VisuPressSensorType.PlanataC;
					}
					// SetReady and InitSensorSwitchButtons read the sensor type set just above, so
					// they must run after it.
					SetReady();
					InitSensorSwitchButtons();
					if (m_bArrSensorsDefined[0])
					{
						TaraScreen.SelectSensorButton_Click(TaraScreen.LButton, new RoutedEventArgs());
					}
					else if (m_bArrSensorsDefined.Length > 1 && m_bArrSensorsDefined[1])
					{
						TaraScreen.SelectSensorButton_Click(TaraScreen.RButton, new RoutedEventArgs());
					}
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(TaraScreenElementName, Visibility.Visible);
					});
				}
			});
		}

		/// <summary>
		/// The wizard buttons are disabled before the asynchronous hide, so nothing can be clicked
		/// while it is pending.
		/// </summary>
		void ISetTaraPressure.CloseTaraPressureDialog()
		{
			CurrentVisuPressPage.Dispatcher.InvokeAsync(delegate
			{
				if (TaraScreen != null)
				{
					TaraScreen.CancelButton.IsEnabled = false;
					TaraScreen.ResetButton.IsEnabled = false;
					TaraScreen.ContinueButton.IsEnabled = false;
					TackMainWindow.Dispatcher.InvokeAsync(async delegate
					{
						await TackMainWindow.SetTopMostScreenVisibility(TaraScreenElementName, Visibility.Collapsed);
					});
				}
			});
		}

		/// <summary>
		/// The SetNew callback for the selected sensor index is awaited between SetWait and
		/// SetFinish, so the finish step follows only once the callback completes. The wizard then
		/// returns to its ready state.
		/// </summary>
		private async void SetTaraPressureContinue_Click(object sender, RoutedEventArgs e)
		{
			SetWait();
			await CallbackForOnSetNeutralPressureFinished(TaraAssistentResult.SetNew, TaraScreen.TaraSensorSelectionIndex);
			await SetFinish();
			SetReady();
			InitSensorSwitchButtons();
		}

		/// <summary>
		/// After the Reset callback, SetReset shows the reset text for two seconds. Then the
		/// calibrated marker of the selected sensor is hidden: index 0 is the left button and 1 is
		/// the right.
		/// </summary>
		private async void SetTaraPressureReset_Click(object sender, RoutedEventArgs e)
		{
			SetWait();
			await CallbackForOnSetNeutralPressureFinished(TaraAssistentResult.Reset, TaraScreen.TaraSensorSelectionIndex);
			await SetReset();
			if (TaraScreen.TaraSensorSelectionIndex == 0)
			{
				TaraScreen.LButton_CalibratedImg.Visibility = Visibility.Hidden;
			}
			else if (TaraScreen.TaraSensorSelectionIndex == 1)
			{
				TaraScreen.RButton_CalibratedImg.Visibility = Visibility.Hidden;
			}
			InitSensorSwitchButtons();
		}

		/// <summary>
		/// Reports Cancel with index -1, meaning no sensor. The returned task is not awaited, so
		/// the handler returns at once.
		/// </summary>
		private void SetTaraPressureCancel_Click(object sender, RoutedEventArgs e)
		{
			TaraScreen.CancelButton.IsEnabled = false;
			TaraScreen.ResetButton.IsEnabled = false;
			TaraScreen.ContinueButton.IsEnabled = false;
			InitSensorSwitchButtons();
			CallbackForOnSetNeutralPressureFinished(TaraAssistentResult.Cancel, -1);
		}

		/// <summary>
		/// The Bartacco layout shows only the left button, taking the full width, with the right
		/// column at zero stars. The Planta layouts split the width 0.5 and 0.5. A button for an
		/// undefined sensor is Hidden rather than Collapsed, so its space stays reserved. The
		/// Planta branch reads two entries, so it needs an array of at least two. For any other
		/// type, the buttons are left as they are.
		/// </summary>
		private void InitSensorSwitchButtons()
		{
			if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.Bartacco)
			{
				TaraScreen.LButton.IsEnabled = m_bArrSensorsDefined[0];
				if (m_bArrSensorsDefined[0])
				{
					TaraScreen.LButton.Visibility = Visibility.Visible;
				}
				else
				{
					TaraScreen.LButton.Visibility = Visibility.Hidden;
				}
				TaraScreen.RButton.Visibility = Visibility.Collapsed;
				TaraScreen.SensorSelectionButtonsGrid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
				TaraScreen.SensorSelectionButtonsGrid.ColumnDefinitions[1].Width = new GridLength(0.0, GridUnitType.Star);
			}
			else if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataC || TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataP)
			{
				TaraScreen.LButton.IsEnabled = m_bArrSensorsDefined[0];
				TaraScreen.RButton.IsEnabled = m_bArrSensorsDefined[1];
				if (m_bArrSensorsDefined[0])
				{
					TaraScreen.LButton.Visibility = Visibility.Visible;
				}
				else
				{
					TaraScreen.LButton.Visibility = Visibility.Hidden;
				}
				if (m_bArrSensorsDefined[1])
				{
					TaraScreen.RButton.Visibility = Visibility.Visible;
				}
				else
				{
					TaraScreen.RButton.Visibility = Visibility.Hidden;
				}
				TaraScreen.SensorSelectionButtonsGrid.ColumnDefinitions[0].Width = new GridLength(0.5, GridUnitType.Star);
				TaraScreen.SensorSelectionButtonsGrid.ColumnDefinitions[1].Width = new GridLength(0.5, GridUnitType.Star);
			}
		}

		/// <summary>
		/// Resets the wizard to its first image at a height of 80 and enables all three buttons. It
		/// also builds the preparation text for the current sensor type, with the continue button
		/// text as its format argument.
		/// </summary>
		private void SetReady()
		{
			TaraScreen.CalibrationWizardStepPicture.Height = 80.0;
			TaraScreen.WizardImageSource = ImageUtil.GetImageSourceFromResource("calib_step_0.png");
			TaraScreen.CancelButton.IsEnabled = true;
			TaraScreen.ResetButton.IsEnabled = true;
			TaraScreen.ContinueButton.IsEnabled = true;
			if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataC || TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataP)
			{
				TaraScreen.DescriptionText = string.Format(Properties.PlantaPressMeasurementPage.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);
			}
			else if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.Bartacco)
			{
				TaraScreen.DescriptionText = string.Format(Properties.SeatMatMeasurementPage.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);
			}
		}

		/// <summary>
		/// Shows the reset message for 2000 ms, then restores the preparation text. The three
		/// buttons are re-enabled only after this pause, so they keep whatever state SetWait left
		/// them in until then.
		/// </summary>
		private async Task SetReset()
		{
			TaraScreen.CalibrationWizardStepPicture.Height = 80.0;
			TaraScreen.WizardImageSource = ImageUtil.GetImageSourceFromResource("calib_step_0.png");
			if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataC || TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataP)
			{
				TaraScreen.DescriptionText = Properties.PlantaPressMeasurementPage.CalibrationWizardResetText_TaraOnly;
			}
			else if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.Bartacco)
			{
				TaraScreen.DescriptionText = Properties.SeatMatMeasurementPage.CalibrationWizardResetText_TaraOnly;
			}
			await Task.Delay(2000);
			TaraScreen.CancelButton.IsEnabled = true;
			TaraScreen.ResetButton.IsEnabled = true;
			TaraScreen.ContinueButton.IsEnabled = true;
			if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataC || TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.PlanataP)
			{
				TaraScreen.DescriptionText = string.Format(Properties.PlantaPressMeasurementPage.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);
			}
			else if (TaraScreen.CurrentVisuPressSensorType == VisuPress.CoreTypes.VisuPressSensorType.Bartacco)
			{
				TaraScreen.DescriptionText = string.Format(Properties.SeatMatMeasurementPage.CalibrationWizardPreparationText_TaraOnly, SetTaraPressureContinueButton_Text);
			}
		}
	}
}
