/*
 * Handles the measurement page's command-bar actions: closing a recorded measurement, closing the
 * live view, starting live mode, and toggling play/pause. The two close handlers share a busy
 * flag, guarded by a lock, so a click that arrives while another close is still awaiting is
 * ignored. Confirmation dialogs appear unless the matching "don't show again" setting is stored.
 * StartLiveMode saves the patient record, connects the device set, loads tara and calibration info
 * for each sensor connection, then starts data reading and updates the page controls. It returns
 * true only when the connection succeeded.
 */
using System;
using System.Threading.Tasks;
using MasterDataComponents;
using VisuPress.CoreTypes;
using Talmevio.AppConstructionKit.AppPage;
using Helpers.Extensions;
using Microsoft.Win32;
using System.Windows;
using Talmevio.AppConstructionKit.AppControls;
using System.Windows.Controls;
using System.Diagnostics;
using System.Security.Cryptography;
using VisuPress.Logging;

namespace VisuPress.PlantaPress
{
	public partial class Measurement : PlantaPressPageBase
	{
		///////////////////////////////////////////////////////////
		#region Eventhandler: ButtonClick

		public async void CloseRecordButton_Click(object sender, RoutedEventArgs e)
		{
            // The check and set happen together under the lock, so a second click while the first
            // is still awaiting returns at once. The finally block reopens the gate.
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
			{
				bool doClose = true;
				// When the user has opted out of the dialog, doClose stays true and the record
				// closes without asking.
				if (false == Properties.Settings.Default.DontShowAgain_CloseRecord)
				{
					MessageDialogEx CloseRecord_InfoDialog = new MessageDialogEx(GetPageStringResource("CloseRecord_InfoDialogText"),
													GetPageStringResource("CloseRecord_InfoDialogTitle"),
													MessageBoxButton.YesNo,
													MessageBoxImage.Question,
													MessageBoxResult.Yes,
													GetPageStringResource("DontShowAgainQuestionText"), false);

					if (MessageBoxResult.Yes != await CloseRecord_InfoDialog.ShowAsync(false, null))
					{
						doClose = false;
					}
					else
					{
						// The checkbox choice is stored only on Yes; answering No leaves the
						// setting unchanged, so the dialog appears again next time.
						Properties.Settings.Default.DontShowAgain_CloseRecord = CloseRecord_InfoDialog.CheckboxChecked;
					}
				}

				if (doClose)
				{
					// The proxy is notified before the page is hidden and reset to the start view.
					await this.VisuPressApp.ProxySend_NotifyFinishComparision();

					VisualizationPage_Visibility = Visibility.Collapsed;
					await SetCurrentMode(VisualizationMode.None);
					await InitStartView();
				}
			}
			catch (Exception error)
			{
				await Logger.LogExceptionAsync("CloseRecordButton_Click() failed!", error);
			}
			finally
			{
                // Without this reset in finally, an exception would leave every later close click
                // ignored.
                IsAsyncCmdBarBtnClickFinished = true;
            }
		}

		public async void CloseLiveViewButton_Click(object sender, RoutedEventArgs e)
		{
            lock (AsyncCmdBarBtnLock)
            {
                if (!IsAsyncCmdBarBtnClickFinished)
                {
                    return;
                }
                IsAsyncCmdBarBtnClickFinished = false;
            }

            try
			{
				bool doClose = true;
				// No question is asked when no visualization mode is active, so closing an idle
				// view goes straight to the teardown below.
				if (CurrentVisualizationMode != VisualizationMode.None &&
					false == Properties.Settings.Default.DontShowAgain_CloseLiveView)
				{
					// Logging is paused only while the modal dialog is open, and only if it was
					// running. It resumes afterwards whatever the answer was.
					if (null != m_loggerWindow && false == m_loggerWindow.IsLoggingPaused)
					{
						m_loggerWindow.PauseLogging();
					}

					MessageDialogEx CloseLiveView_InfoDialog = new MessageDialogEx(GetPageStringResource("CloseLiveView_InfoDialogText"),
													GetPageStringResource("CloseLiveView_InfoDialogTitle"),
													MessageBoxButton.YesNo,
													MessageBoxImage.Question,
													MessageBoxResult.Yes,
													GetPageStringResource("DontShowAgainQuestionText"), false);

					MessageBoxResult cliveviewmbr = await CloseLiveView_InfoDialog.ShowAsync(false, VisuPressApp.MainWindow);

					if (null != m_loggerWindow && m_loggerWindow.IsLoggingPaused)
					{
						m_loggerWindow.ContinueLogging();
					}

					if (MessageBoxResult.Yes != cliveviewmbr)
					{
						doClose = false;
					}
					else
					{
						Properties.Settings.Default.DontShowAgain_CloseLiveView = CloseLiveView_InfoDialog.CheckboxChecked;
					}
				}

				if (doClose)
				{
					VisualizationPage_Visibility = Visibility.Collapsed;
					// Listening is cancelled first, then the awaited stop of data reading runs
					// before the mode is reset.
					ConnectionManager.Measure.CancelListeningData();
					await ConnectionManager.Measure.StopDataReading();
					await SetCurrentMode(VisualizationMode.None);
					await InitStartView();
				}
			}
			catch (Exception error)
			{
				await Logger.LogExceptionAsync("CloseLiveViewButton_Click() failed!", error);
			}
			finally
			{
                IsAsyncCmdBarBtnClickFinished = true;
            }
        }

		#endregion Eventhandler: ButtonClick


		///////////////////////////////////////////////////////////
		#region internal handle functions

		private string CreateDeviceSetLabelText()
		{
			// Stays "unknown" when there is no device set info. If an exception occurs midway, the
			// partly built text is returned instead.
			string deviceSetLabelTxt = "unknown";
			try
			{
                if (null == CurrentDeviceSetInfo)
                {
                    return deviceSetLabelTxt;
                }

				deviceSetLabelTxt = GetPageStringResource("WithPlantaPressLabel") + " (";

				// Sensor ids are joined by "/" with no trailing slash. For three connections where
				// index 1 is undefined, the result looks like "label (A/-/C)".
				for (int ii = 0; ii < CurrentDeviceSetInfo.SensorConnectionCount; ii++)
				{
					string sensorDevTypeText = "-";
					if (CurrentDeviceSetInfo.IsSensorDataDefined(ii))
					{
						sensorDevTypeText = CurrentDeviceSetInfo.GetSensorDataByIndex(ii).SensorVariantId.Stringified();
					}
					deviceSetLabelTxt += sensorDevTypeText;
					if (ii < CurrentDeviceSetInfo.SensorConnectionCount - 1)
					{
						deviceSetLabelTxt += "/";
					}
				}

				deviceSetLabelTxt += ")";
			}
			catch (Exception e)
			{
				Logger.LogException("CreateDeviceSetLabelText() failed!", e);
			}
			finally
			{
				// Runs even on the early return, so the label is shown in every case.
				DeviceSetLabel.Visibility = Visibility.Visible;
				DeviceSetLabel.UpdateLayout();
			}

			return deviceSetLabelTxt;
        }

		private async Task<bool> StartLiveMode()
		{

			try
			{
				bool DeviceSetSuccessfulConnected = false;


				// The connected set id is written to the active patient only when a set is
				// connected, but the save below always runs.
				if (ConnectionManager.Connection.HasCurrentConnectedDeviceSet)
				{
					(CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId) as HumanPatientData)
						.LastUsedDeviceSetId = ConnectionManager.Connection.CurrentConnectedDeviceSet.Id;
				}
				await (CurrentMasterDataCollection.GetDataById(CurrentMasterDataCollection.ActiveDataId) as HumanPatientData).SaveMasterDataAsync();

				await ResetCompleteVisualization(0);

				
				// Removing before adding keeps repeated live starts from subscribing the handler
				// more than once.
				ConnectionManager.Connection.OnDisturbedCommunication -= ConnectionManager_OnDisturbedCommunication;
				ConnectionManager.Connection.OnDisturbedCommunication += ConnectionManager_OnDisturbedCommunication;

				DeviceSetSuccessfulConnected =
					await ConnectionManager.Connection.ConnectCurrentDeviceSet(true);

				// Runs whether or not the connection succeeded, so the loaded record and analysis
				// data are released in both cases.
				await FreeCurrentRecordAndPlaySyncAndAnalyseData();

				if (DeviceSetSuccessfulConnected)
				{
					UpdatePressureUnit();
					ParallelOptionsLive = null;

					await ResetCalibration();

					await ToggleAppBarButton(LiveViewButton, ToggleStatus.Checked);

					DeviceSetLabelText = CreateDeviceSetLabelText();

					NotifyPropertyChanged("PlayPauseButtonText");

					ClearCopCtrlsMassPoints();
                    BlendInCOPDiagram = false;

                    IsPlayControlVisible = false;
					IsVisualizationToolsVisible = false;

					CmdDeleteRecordButton_IsEnabled = false;
					CmdCloseRecordButton_IsEnabled = false;
					CmdCloseLiveViewButton_IsEnabled = true;

					ExportCsvDataButton_IsEnabled = false;
					ExportRecDataButton_IsEnabled = false;

					AutoMaxButton.Visibility = Visibility.Visible;
					AutoMinButton.Visibility = Visibility.Visible;
					MaxScaleValueEdit.IsEnabled = true;
					MinScaleValueEdit.IsEnabled = true;
					MAXSCALE = Properties.Settings.Default.VisuPressMaxInitScale;
					MINSCALE = Properties.Settings.Default.VisuPressMinScale;

					// load tara values
					for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; clientIdx++)
					{
						// Each sensor connection is handled in turn, loading its tara and then
						// checking its calibration date and lifetime.
						bool useableTaraFound = await LoadTara(clientIdx);
                        await CheckLastCalibrationDateAndLifeTimeInfo(clientIdx);
                    }

					// Time is synchronized before data reading starts.
					await ConnectionManager.Record.SynchronizeTime();
					StartDataReading();
					CalibrateButton_IsEnabled = true;
					LiveCopButtonIsEnabled = true;

					ResetCompleteStatisticNow(false);
					SetCompleteVisDevVisible();

					// The flag mirrors IsDevicePairCalibrated at start time.
					if (!IsDevicePairCalibrated)
					{
						CurrentCalibrationFlag = CalibrationFlag.IsNotCalibrated;
					}
					else
					{
						CurrentCalibrationFlag = CalibrationFlag.IsCalibrated;
					}

					RefreshCompleteVisDev();
					RefreshMeasureFreqencyStatusOnGUI();
					UpdateLiveMarkerListVisibility();

					return true;
				}
				else
				{
					// On failure the user sees an error, calibration stays disabled, live COP is
					// restored from the general settings, and the live view button is unchecked.
					// Execution then falls through to return false.
					await Logger.LogErrorAsync("Verbindung mit Sohlenset konnte nicht hergestellt werden!");
					await (new ErrorMessageDialog(GetPageStringResource("ConnectionFailedDialogText"), GetPageStringResource("ConnectionFailedDialogTitle"))).ShowAsync();
					CalibrateButton_IsEnabled = false;

					ShowLiveCop = GeneralSettings.IsShowLiveCopSelected;
					ToggleLiveCopButton();

					await ToggleAppBarButton(LiveViewButton, ToggleStatus.Unchecked);
				}
			} 
			catch (Exception s)
			{
				await Logger.LogExceptionAsync("StartLiveMode(...) failed unexpected!", s);
			}

			// Also reached after a caught exception, so callers see false for both failure kinds.
			return false;
		}

		private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The click has an effect only while play mode runs; otherwise it is ignored.
				if (IsPlayModeRunning)
				{
					if (IsPlaying)
					{
						Pause_PlayView();
					}
					else
					{
						Continue_PlayView();
					}
				}
			}
			catch (Exception s)
			{
				Logger.LogException($"PlayPauseButton_Click() failed! StackTrace={s.StackTrace}", s);
			}
		}

		/// <summary>
		/// True once a fast data record has been assigned.
		/// </summary>
		public bool IsFastDataRecordInitialized
		{
			get { return (null != CurrentFastDataRecord); }
		}

		/// <summary>
		/// True once a data record has been assigned.
		/// </summary>
		public bool IsDataRecordInitialized
		{
			get { return (null != CurrentDataRecord); }
		}



		#endregion internal handle functions

	}
}
