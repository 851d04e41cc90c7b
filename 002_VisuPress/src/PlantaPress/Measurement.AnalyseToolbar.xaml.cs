/*
 * Drives the analyse toolbar of the measurement page, which switches between the normal
 * gait-profile playback view and the max, average, difference and COP analysis views.
 * m_AnalyseToolBarButtons maps every Button in CmdBarAnalyseTogglePanel to its toggled flag, and
 * several members index it directly, so InitializeAnalyseToolbarBarButtons must run first. A click
 * pauses playback and goes to AnalyseToolbarButtonPressed. That method snapshots the current frame
 * and swaps mass-point and live-COP state for the transition, then DoAnalyseToolbarButtonPressed
 * restyles the buttons and runs the chosen analysis. The stored analysis frames are drawn per
 * sensor through RefreshVisualizationForAnalyse_Frames, and ShowMaxMarker builds the MAX chart
 * markers.
 */
using Helpers;
using Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Logger = VisuPress.Logging.Logger;
using System.Windows.Threading;
using MeasuringComponents.Pressure.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using System.Windows.Media.Imaging;
using MeasuringComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Direct2D.Controls.PressureVisualization;
using VisuPressPlugins;
using Direct2D.Controls.Charts;

#nullable disable
namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin, ISupportPageMenuIntegrationPlugin
	{
		/// <summary>
		/// Rebuilds the toggle dictionary from scratch, so any earlier toggle state is lost. It
		/// adds every panel child whose exact runtime type is Button, each untoggled, and then
		/// marks the gait profile button as active. Its result comes from ChangeToggleStates, which
		/// returns false only for a null dictionary, so here it returns true.
		/// </summary>
		public async Task<bool> InitializeAnalyseToolbarBarButtons()
		{
			m_AnalyseToolBarButtons = new Dictionary<Button, bool>();

			UIElementCollection children = CmdBarAnalyseTogglePanel.Children;

			int count = children.Count;
			for (int i = 0; i < count; i++)
			{
				UIElement child = children[i];
				// The type is compared exactly, so instances of classes derived from Button are
				// skipped as well as non-button children.
				if (!child.GetType().Equals(typeof(System.Windows.Controls.Button)))
				{
					continue;
				}

				Button buttonChild = (Button)child;

				m_AnalyseToolBarButtons.Add(buttonChild, false);
			}

			// This only updates the dictionary and the button styling. No analysis routine runs,
			// so the initial view is not redrawn here.
			return await ChangeToggleStates(AnalyseButton_GaitProfile);
		}

		/// <summary>
		/// Returns true when the dictionary is null or no entry is true. It returns false as soon
		/// as one toggled entry is found.
		/// </summary>
		private bool IsNotToggled()
		{
			if (m_AnalyseToolBarButtons == null)
			{
				return true;
			}
			List<bool> list = m_AnalyseToolBarButtons.Values.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Makes toggledButton the only toggled entry, restyles every button and updates the
		/// toolbar label and legend from the pressed button's caption. It returns false only when
		/// the dictionary is null and otherwise returns true after the dispatcher work has
		/// finished.
		/// </summary>
		private async Task<bool> ChangeToggleStates(Button toggledButton)
		{
			if (m_AnalyseToolBarButtons == null)
			{
				return false;
			}

			// Keys are copied into a list because the dispatcher loop below writes to the
			// dictionary while it walks the buttons.
			List<Button> buttonList = m_AnalyseToolBarButtons.Keys.ToList();
			List<bool> boolList = m_AnalyseToolBarButtons.Values.ToList();

			// The loop touches controls, so it runs on the application dispatcher at Render
			// priority. It is awaited, so callers see the updated dictionary afterwards.
			await CurrentAppDispatcher.InvokeAsync(delegate
			{
				for (int j = 0; j < buttonList.Count; j++)
				{
					// If toggledButton is not a key, every button ends up untoggled with
					// transparent backgrounds.
					if (!buttonList[j].Equals(toggledButton))
					{
                        m_AnalyseToolBarButtons[buttonList[j]] = false;
                        buttonList[j].Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                        buttonList[j].Background = new SolidColorBrush(Colors.Transparent);
                        continue;
					}

					ToolTip toolTip = (ToolTip)ToolTipService.GetToolTip(buttonList[j]);
					// Requires the button Content to be a Grid whose second child is a TextBlock;
					// any other layout makes these casts throw. The caption is compared with
					// localized resource strings to decide which legend to show.
					string text2 = ((TextBlock)((Grid)buttonList[j].Content).Children[1]).Text;
					// Label and legend text change only when the button has a tooltip, but the
					// toggled flag and colours below are set either way.
					if (toolTip != null)
					{
						// Both legend lines are reset before the max branch appends its marker
						// note, so selecting max twice does not append the note twice.
						LegendLeftLine.Text = GetPageStringResource("LegendLeftLine_Text");
						LegendRightLine.Text = GetPageStringResource("LegendRightLine_Text");

						if (text2 == GetPageStringResource("AnalyseButton_GaitProfile_Content"))
						{
							AnalyseToolBarLabel.Text = string.Format(GetPageStringResource("ToolBarLabelText_GaitProfileSelected"), text2);
							LegendText.Text = GetPageStringResource("LegendText_GaitProfileSelected");
						}
						else
						{
							AnalyseToolBarLabel.Text = string.Format(GetPageStringResource("ToolBarLabelText_AnalyseFunctionSelected"), text2);
							if (text2 == GetPageStringResource("AnalyseButton_MaxPressureFrame_Content"))
							{
								LegendText.Text = GetPageStringResource("LegendText_MaxSelected");
								// Only the max-pressure view adds the marker note to both the left
								// and the right legend lines.
								LegendLeftLine.Text += " " + GetPageStringResource("LegendLeftRightLine_TextMarkerAdditional");
								LegendRightLine.Text += " " + GetPageStringResource("LegendLeftRightLine_TextMarkerAdditional");
							}
							else if (text2 == GetPageStringResource("AnalyseButton_AvgPressureComputed_Content"))
							{
								LegendText.Text = GetPageStringResource("LegendText_AvgSelected");
							}
							else if (text2 == GetPageStringResource("AnalyseButton_COPDiagram_Content"))
							{
								LegendText.Text = GetPageStringResource("LegendText_CopSelected");
							}
						}
					}

					m_AnalyseToolBarButtons[buttonList[j]] = true;
					buttonList[j].Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
					buttonList[j].Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
				}
			}, DispatcherPriority.Render);

			return true;
		}


		/// <summary>
		/// When playback is running, it pauses and then waits a fixed 500 ms before the button is
		/// processed. The returned bool is discarded because this is an async void event handler.
		/// </summary>
		private async void AnalyseToolbarButton_Click(object sender, RoutedEventArgs e)
		{
			if (IsPlaying)
			{
				Pause_PlayView();
				await Task.Delay(500);
			}

			await AnalyseToolbarButtonPressed((Button)sender);
		}

		private void AnalyseToolbarButton_MouseEnter(object sender, MouseEventArgs e)
		{
			((Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
		}

		/// <summary>
		/// Restores the pressed background for the toggled button and the transparent one
		/// otherwise. The sender must be a key in the dictionary, or the lookup throws
		/// KeyNotFoundException.
		/// </summary>
		private void AnalyseToolbarButton_MouseLeave(object sender, MouseEventArgs e)
		{
			if (m_AnalyseToolBarButtons[(Button)sender])
			{
				((Button)sender).Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");
				return;
			}

			((Button)sender).Background = new SolidColorBrush(Colors.Transparent);
		}

		/// <summary>
		/// Prepares the transition between the gait profile view and an analysis view, then hands
		/// over to DoAnalyseToolbarButtonPressed. Every toggle check here sees the state from
		/// before the click, because the dictionary is only updated later in ChangeToggleStates.
		/// </summary>
		private async Task<bool> AnalyseToolbarButtonPressed(Button pressedButton)
		{
            if (pressedButton == null)
            {
                return false;
            }

			// Pressing the already active button does nothing and returns false, unless
			// StartingPlayMode is set, in which case the view is rebuilt.
			if (m_AnalyseToolBarButtons[pressedButton] && !StartingPlayMode)
            {
                return false;
            }
			string istrName = pressedButton.Name;
			int SensorCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

			// Leaving the gait profile for an analysis function snapshots the frame currently
			// shown, both raw and tared, for each sensor with data. Sensors without data keep null
			// entries in both arrays.
			if (m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] && !pressedButton.Equals(AnalyseButton_GaitProfile))
            {
				// Integer division, so with VisualizationCount 2 and 2 sensors each sensor gets 1
				// slot. A sensor count of zero makes this division throw.
				int visualizationCountPerSensor = VizViewSingleton.VisualizationCount / SensorCount;
				
				m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[SensorCount];
				m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[SensorCount];

                float[][] filteredValues = ArrayHelper.CreateAndInitArray<float[]>(SensorCount, new float[0]);
                float[][] filteredTaredValues = ArrayHelper.CreateAndInitArray<float[]>(SensorCount, new float[0]);

                for (int i = 0; i < SensorCount; i++)
				{
					if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
						continue;

					// The frame of sensor i is fetched through the time key that belongs to
					// CurrentFrame for that sensor.
					float[] sensorValues = CurrentDataRecord.GetFrame(i, CurrentDataRecord.GetTimeKeyByFrameIndex(i, CurrentFrame));

					filteredValues[i] = ArrayHelper.FilterNegativeValues<float>(sensorValues);
					// The tara thresholds are filtered the same way as the values and wrapped in a
					// new SensorThresholdParameters sized to the filtered length, so taring works
					// on arrays processed alike.
					float[] thresholds = ArrayHelper.FilterNegativeValues<float>(CurrentDataRecord.SensorThresholdParameters[i].TaraThresholds);
					SensorThresholdParameters sensorThresholdParameters = new SensorThresholdParameters((uint)thresholds.Length);
					sensorThresholdParameters.SetTaraThresholds(thresholds, updateProperties: false);
					filteredTaredValues[i] = sensorThresholdParameters.TaraSensorValues(filteredValues[i]);

					float[][] arrVisSpecificValues = ArrayHelper.CreateAndInitArray<float[]>(visualizationCountPerSensor, new float[0]);
					float[][] arrVisSpecificTaredValues = ArrayHelper.CreateAndInitArray<float[]>(visualizationCountPerSensor, new float[0]);
					// This loop runs only for j = 0, so only the first visualization slot of each
					// sensor is filled and any further slots stay empty arrays.
					for (int j = 0; j < 1; j++)
					{
						int num3 = (int)VizViewSingleton.GetVisualizer(i).VisualizationCellCount;
						arrVisSpecificValues[j] = new float[num3];
						arrVisSpecificTaredValues[j] = new float[num3];
						arrVisSpecificValues[j] = GetVisSpecificValuesFromSensorValues(i, j, filteredValues[i]);
						arrVisSpecificTaredValues[j] = GetVisSpecificValuesFromSensorValues(i, j, filteredTaredValues[i]);
					}

					// Both frames share the record's MinNmScale and MaxNmScale, so raw and tared
					// snapshots are rendered against the same range.
					m_Analyse_CurrentlySelectedFrameRaw[i] = new MatrixSensorsAnalyseFrame(arrVisSpecificValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
					m_Analyse_CurrentlySelectedFrameTared[i] = new MatrixSensorsAnalyseFrame(arrVisSpecificTaredValues, CurrentDataRecord.MinNmScale, CurrentDataRecord.MaxNmScale);
				}
			}
			else if (!m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] && pressedButton.Equals(AnalyseButton_GaitProfile))
			{
				// Returning to the gait profile from an analysis view discards the previous
				// snapshot by replacing it with arrays of nulls.
				m_Analyse_CurrentlySelectedFrameRaw = new MatrixSensorsAnalyseFrame[SensorCount];
				m_Analyse_CurrentlySelectedFrameTared = new MatrixSensorsAnalyseFrame[SensorCount];
			}

			if (m_AnalyseToolBarButtons[AnalyseButton_GaitProfile] && !pressedButton.Equals(AnalyseButton_GaitProfile))
			{	
				// going from normal view to analyse view => save cache masspoints and clear list
				if(this.VisCtrls != null)
				{
					for (int i = 0; i < this.VisCtrls.Length; i++)
					{
						if(this.VisCtrls[i] != null)
						{
							// The history is cached per control index so the gait profile branch
							// below can put it back. Analysis views then start with an empty
							// history drawn with the smaller radius 2.
							MassPointsOnVisCache[i] = this.VisCtrls[i].MasspointHistory.ToArray();
							this.VisCtrls[i].MasspointHistory.Clear();
							this.VisCtrls[i].VisualizeHistoricProgress = true;
							this.VisCtrls[i].MasspointRadius = 2;
						}
					}
				}
				// Remembers whether live COP was on, saves its cache and switches it off. The COP
				// diagram blend-in is then enabled exactly when live COP had been active.
				LiveCopWasActive = ShowLiveCop;
				SaveLiveCopCache();
				ShowLiveCop = false;
				BlendInCOPDiagram = LiveCopWasActive;
				ToggleLiveCopButton();
				LiveCopButtonIsEnabled = true;
			}

			if (pressedButton.Equals(AnalyseButton_GaitProfile))
			{
				// going from analyse view to normal view => restore cache masspoints
				if (this.VisCtrls != null)
				{ 
					for (int i = 0; i < this.VisCtrls.Length; i++)
					{
						if (this.VisCtrls[i] != null)
						{
							// Clear before AddRange keeps the cached points from being appended to
							// whatever history the analysis view left. Radius 8 restores the
							// normal view size.
							this.VisCtrls[i].MasspointHistory.Clear();
							this.VisCtrls[i].MasspointHistory.AddRange(MassPointsOnVisCache[i]);
							this.VisCtrls[i].VisualizeHistoricProgress = true;
							this.VisCtrls[i].MasspointRadius = 8;
						}
					}
				}
				BlendInCOPDiagram = false;
				RestoreLiveCopCache();
				// Live COP is switched back on only if it was active before the analysis view was
				// entered. The blend-in is turned off first.
				ShowLiveCop = LiveCopWasActive;
				ToggleLiveCopButton();
				LiveCopButtonIsEnabled = true;
			}

			return await DoAnalyseToolbarButtonPressed(pressedButton);
		}

		/// <summary>
		/// Updates the toggle state, then runs the routine chosen by the button's Name. The
		/// routine's result replaces the toggle result. If the final value is false, an error
		/// dialog is awaited and false is returned.
		/// </summary>
		private async Task<bool> DoAnalyseToolbarButtonPressed(Button pressedButton)
		{
			if(pressedButton == null)
			{
				return false;
			}

			var bRefreshNeeded = false;
			var pressedButtonName = pressedButton.Name;

			bRefreshNeeded = await ChangeToggleStates(pressedButton);
			
			// Cases match the buttons' names. Any other name, including the gait profile button,
			// takes the default branch, which re-enables playback and shows the normal tared view.
			switch (pressedButtonName)
			{
				case "AnalyseButton_MaxPressureFrame":
					DisablePlayControl();
					IsPlayControlVisible = true;
					bRefreshNeeded = await AnalyseMaxPressureFrame();
					CurrentShownVisualization = StatisticFrameType.MaxPressureFrame;
					// Tag is cleared in the max, average and default cases. The difference and COP
					// cases leave it as it is.
					if (pressedButton.Tag != null)
					{
						pressedButton.Tag = null;
					}
					break;
				case "AnalyseButton_AvgPressureComputed":
					DisablePlayControl();
					IsPlayControlVisible = true;
					bRefreshNeeded = await AnalyseAvgPressureComputed();
					CurrentShownVisualization = StatisticFrameType.AvgPressureFrame;
					if (pressedButton.Tag != null)
					{
						pressedButton.Tag = null;
					}
					break;
				case "AnalyseButton_DiffPressureComputed":
					DisablePlayControl();
					IsPlayControlVisible = true;
					bRefreshNeeded = await AnalyseDiffPressureComputed();
					CurrentShownVisualization = StatisticFrameType.DiffPressureFrame;
					break;
				case "AnalyseButton_COPDiagram":
					DisablePlayControl();
					IsPlayControlVisible = true;
					bRefreshNeeded = await AnalyseCopDiagramComputed();
					// The COP diagram is labelled with the raw frame type, unlike the tared type
					// used by the normal view.
					CurrentShownVisualization = StatisticFrameType.Raw;
					break;
				default:
					EnablePlayControl();
					IsPlayControlVisible = true;
					bRefreshNeeded = await AnalyseNormalView();
					CurrentShownVisualization = StatisticFrameType.Tared;
					if (pressedButton.Tag != null)
					{
						pressedButton.Tag = null;
					}
					break;
			}

			IsNotToggled();

			// A failed analysis shows a localized error dialog. The toggle state set above is kept
			// even though the analysis failed.
			if (!bRefreshNeeded)
			{
				await new Talmevio.AppConstructionKit.AppControls.ErrorMessageDialog(GetPageStringResource("AnalyseFailedDialogText"), GetPageStringResource("AnalyseFailedDialogTitle")).ShowAsync(false, null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Redraws only the max, average or difference view if one is toggled, choosing the tared
		/// or raw frames by ShowTara and skipping frames not yet computed. The max view also
		/// rebuilds its markers. The COP and normal views are left alone. The three analysis
		/// buttons must be keys of the dictionary.
		/// </summary>
		private void RefreshAnalyseVisualisationforNewColorMapping()
		{
			if (m_AnalyseToolBarButtons == null)
			{
				return;
			}
			if (m_AnalyseToolBarButtons.Count == 0)
			{
				return;
			}
			if (m_AnalyseToolBarButtons[AnalyseButton_MaxPressureFrame])
			{
				if (ShowTara)
				{
					if (m_Analyse_MaxPressureFrameTared != null)
					{
						RefreshVisualizationForAnalyse_Frames(ref m_Analyse_MaxPressureFrameTared, VisuPressPlugins.VisualizationImageType.MaxPressureFrame);
					}
				}
				else if (m_Analyse_MaxPressureFrameRaw != null)
				{
					RefreshVisualizationForAnalyse_Frames(ref m_Analyse_MaxPressureFrameRaw, VisuPressPlugins.VisualizationImageType.MaxPressureFrame);
				}
				ShowMaxMarker();
			}
			else if (m_AnalyseToolBarButtons[AnalyseButton_AvgPressureComputed])
			{
				if (ShowTara)
				{
					if (m_Analyse_AvgPressureFrameTared != null)
					{
						RefreshVisualizationForAnalyse_Frames(ref m_Analyse_AvgPressureFrameTared, VisuPressPlugins.VisualizationImageType.Normal);
					}
				}
				else if (m_Analyse_AvgPressureFrameRaw != null)
				{
					RefreshVisualizationForAnalyse_Frames(ref m_Analyse_AvgPressureFrameRaw, VisuPressPlugins.VisualizationImageType.Normal);
				}
			}
			else if (m_AnalyseToolBarButtons[AnalyseButton_DiffPressureComputed])
			{
				if (ShowTara)
				{
					if (m_Analyse_DiffPressureFrameTared != null)
					{
						RefreshVisualizationForAnalyse_Frames(ref m_Analyse_DiffPressureFrameTared, VisuPressPlugins.VisualizationImageType.Normal);
					}
				}
				else if (m_Analyse_DiffPressureFrameRaw != null)
				{
					RefreshVisualizationForAnalyse_Frames(ref m_Analyse_DiffPressureFrameRaw, VisuPressPlugins.VisualizationImageType.Normal);
				}
			}
		}

		/// <summary>
		/// Mirror of EnablePlayControl. Flag mode is switched off first so that no marker placement
		/// stays active while the analysis view has the frame controls hidden and disabled.
		/// </summary>
		private void DisablePlayControl()
		{
			DeactivateSetFlagMode(false);

			SetReferenceMarkerModeButton.IsEnabled = false;
			FlagMarkerCanvasLeft.Visibility = Visibility.Hidden;
			FlagMarkerCanvasRight.Visibility = Visibility.Hidden;
			SetAnalyseMarkerButton.IsEnabled = false;
            CmdBarCuttingPanel.IsEnabled = false;
			ChartPreviewCanvas.IsEnabled = false;
			GaitProfileCanvas.IsEnabled = false;
			MouseReceiverRectangle.Cursor = System.Windows.Input.Cursors.Arrow;
			ChartPreviewCanvas.Cursor = System.Windows.Input.Cursors.Arrow;
			GaitProfileCanvas.Visibility = Visibility.Collapsed;
			FramePosition.Visibility = Visibility.Collapsed;
			PlayPauseButton.Visibility = Visibility.Hidden;
			PlayPauseButton.IsEnabled = false;
		}

		/// <summary>
		/// Restores flag mode and re-enables and shows each control that DisablePlayControl turned
		/// off, using the hand cursor again.
		/// </summary>
		private void EnablePlayControl()
		{
			RestoreSetFlagMode();

			SetReferenceMarkerModeButton.IsEnabled = true;
			FlagMarkerCanvasLeft.Visibility = Visibility.Visible;
			FlagMarkerCanvasRight.Visibility = Visibility.Visible;
			SetAnalyseMarkerButton.IsEnabled = true;
			CmdBarCuttingPanel.IsEnabled = true;
			ChartPreviewCanvas.IsEnabled = true;
			GaitProfileCanvas.IsEnabled = true;
			MouseReceiverRectangle.Cursor = System.Windows.Input.Cursors.Hand;
			ChartPreviewCanvas.Cursor = System.Windows.Input.Cursors.Hand;
			GaitProfileCanvas.Visibility = Visibility.Visible;
			FramePosition.Visibility = Visibility.Visible;
			PlayPauseButton.Visibility = Visibility.Visible;
			PlayPauseButton.IsEnabled = true;
		}

		/// <summary>
		/// Draws analyseFrame[i] for each connected sensor that has recorded data, always into
		/// visualization slot 0 because sensorVisIdx is never changed. analyseFrame needs at least
		/// SensorConnectionCount entries.
		/// </summary>
		private void RefreshVisualizationForAnalyse_Frames(ref MatrixSensorsAnalyseFrame[] analyseFrame, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.Normal)
		{
			if (this.CurrentDataRecord == null)
			{
				return;
			}

			long visualizationCountPerSensor = VizViewSingleton.VisualizationCount / CurrentDeviceSetInfo.SensorConnectionCount;

			int sensorVisIdx = 0;
			for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i += 1)
			{
				// Check if this sensor data was captured
				if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(i))
				{
					RefreshVisualizationForAnalyse_Frame(i, sensorVisIdx, ref analyseFrame[i], imageType);
				}
			}
        }

		/// <summary>
		/// Each guard returns silently, so a missing frame, a missing mass-point set or an
		/// out-of-range index simply leaves the control unchanged.
		/// </summary>
		private void RefreshVisualizationForAnalyse_Frame(int nStreamIdx, int streamVisIndex, ref MatrixSensorsAnalyseFrame analyseFrame, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.Normal)
		{
			if (this.CurrentDataRecord == null)
			{
				return;
			}

			if (!CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(nStreamIdx))
			{
				return;
			}

			if (analyseFrame == null)
			{
				return;
			}

			HorizontalPosition hPosition = CurrentDeviceSetInfo.GetHorizontalPosition(nStreamIdx);

			if (nStreamIdx < 0 || nStreamIdx >= m_arrAnalyseSensorMassPointsRaw.Length)
			{
				return;
			}

			if (streamVisIndex < 0 || streamVisIndex >= m_arrAnalyseSensorMassPointsRaw[nStreamIdx].Length || streamVisIndex >= analyseFrame.SensorValues.Length)
			{
				return;
			}

			if (m_arrAnalyseSensorMassPointsRaw == null || m_arrAnalyseSensorMassPointsRaw[nStreamIdx] == null || m_arrAnalyseSensorMassPointsRaw[nStreamIdx][streamVisIndex] == null)
			{
				return;
			}

			if (analyseFrame == null || analyseFrame.SensorValues[streamVisIndex] == null)
			{
				return;
			}

			// The lock keeps concurrent refreshes from interleaving the history reset, the image
			// display and the buffer writes for one control.
			lock (AsyncLockRefreshVisForAnalyse)
			{
				// The target control is chosen by the sensor's horizontal position, not by the
				// stream index.
				if (GetPositionSpecific_VisCtrl((int)hPosition, out D2DVisualizationCtrlSensor visCtrl))
				{
					if (ShowTara)
					{
						// The history is replaced, not appended, with the mass points matching the
						// current ShowTara setting.
						visCtrl.MasspointHistory.Clear();
						visCtrl.MasspointHistory.AddRange(m_arrAnalyseSensorMassPointsTared[nStreamIdx][streamVisIndex]);
					}
					else
					{
						visCtrl.MasspointHistory.Clear();
						visCtrl.MasspointHistory.AddRange(m_arrAnalyseSensorMassPointsRaw[nStreamIdx][streamVisIndex]);
					}

					BitmapSource bitmap = null;
                    switch (imageType)
					{
						case VisualizationImageType.MaxPressureFrame:
							// Only the max view draws a marker point, using the arguments 15, 3
							// and black. Every other image type uses the plain bitmap.
							bitmap = analyseFrame.GetSensorBitmapImageWithMaxPressureMarkerPoint(streamVisIndex, (int)hPosition, ref VizViewSingleton, 15, 3, Colors.Black, MINSCALE, MAXSCALE, ZoneDraw.Off);
							break;
						default:
							bitmap = analyseFrame.GetSensorBitmapImage(streamVisIndex, (int)hPosition, ref VizViewSingleton, MINSCALE, MAXSCALE, ZoneDraw.Off);
							break;
					}
					visCtrl.ShowImage(bitmap);
                    // The buffered image array is built with zones drawn, unlike the shown bitmap.
                    // Both buffers are indexed by horizontal position.
                    VisImageBuffer[(int)hPosition] = VizViewSingleton.GetVisualizer((int)hPosition).ReturnImageArrayFromSensorValues(analyseFrame.SensorValues[streamVisIndex], MINSCALE, MAXSCALE, ZoneDraw.On);
					SensorValueRecordBuffer[(int)hPosition] = analyseFrame.SensorValues[streamVisIndex];
				}                
			}
		}

		/// <summary>
		/// Builds one MAX marker for the gait profile chart and one for the preview chart per
		/// sensor with data. The preview marker uses a smaller font and a different colour
		/// resource. The key has the form MaxSensor{index}-{translated position}, and assigning by
		/// key overwrites the markers from earlier calls instead of adding new ones.
		/// </summary>
		private void ShowMaxMarker()
		{
			if (CurrentDeviceSetInfo == null)
			{
				return;
			}

			if (VizViewSingleton == null)
			{
				return;
			}

			try
			{
				int SensorCount = (int)CurrentDeviceSetInfo.SensorConnectionCount;

				int[] WindowSensorNumbers = new int[VizViewSingleton.VisualizationCount];
				string[] WindowSensorPositions = new string[VizViewSingleton.VisualizationCount];

				int visualizationCount = 0;
				for (int i = 0; i < SensorCount; i++)
				{
					if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
					{
						HorizontalPosition hPosition = CurrentDeviceSetInfo.GetHorizontalPosition(i);

						string colorResHandle = "ChartPreviewCtrl.Window" + hPosition.Stringified() + "DataColor";
						string colorResHandleGp = "GaitProfileChart." + hPosition.Stringified() + "DataColor";

						string sCurrentStreamPositionTranslation = GetPageStringResource(hPosition.Stringified());
						string text = $"{i}-{sCurrentStreamPositionTranslation}";

						string markerPointKey = $"MaxSensor{text}";

						// visualizationCount stays 0, so the marker index always comes from slot 0
						// of the sensor's max-frame index array, the tared one when ShowTara is
						// set.
						int maxIndex = m_FrameIndexWithMaxPressureSensorRaw[i][visualizationCount];
						if (ShowTara)
						{
							maxIndex = m_FrameIndexWithMaxPressureSensorTared[i][visualizationCount];
						}

						MarkerPoint markerPoint = new MarkerPoint()
						{
							DoRender = true,
							Label = "MAX",
							ToolTip = string.Format("Sensor {0}: {1}", text, GetPageStringResource("MaxMarkerToolTipJumpToPart")),
							Index = maxIndex,
							Color = ((SolidColorBrush)FindResource(colorResHandleGp)).Color,
							Thickness = 2.0f,
							FontFamily = "Segoe UI",
							FontSize = 14
						};

						MarkerPoint markerPtPreview = new MarkerPoint()
						{
							DoRender = true,
							Label = "MAX",
							ToolTip = string.Format("Maximum Sensor {0}: {1}", text, GetPageStringResource("MaxMarkerToolTipJumpToPart")),
							Index = maxIndex,
							Color = ((SolidColorBrush)FindResource(colorResHandle)).Color,
							Thickness = 2.0f,
							FontFamily = "Segoe UI",
							FontSize = 10
						};

						m_dictMaxChartMarkers[markerPointKey] = markerPoint;
						m_dictMaxPreviewChartMarkers[markerPointKey] = markerPtPreview;
					}
				}

				UpdateMaxMarkerInCharts();
			}
			catch(Exception ex)
			{
				// A missing colour resource or index array throws inside the try. The exception is
				// logged and swallowed, and the charts are not updated.
				Logger.LogException("ShowMaxMarker() failed!", ex);
			}
		}

		/// <summary>
		/// Shows one stored analysis frame set: it stops playback, clears the statistic
		/// highlighting of both rows, sets up the chart markers, then computes and shows per-sensor
		/// statistics and redraws. It returns true once at least one sensor with data was handled.
		/// It returns false when no sensor has data, a precondition is missing or an exception is
		/// caught.
		/// </summary>
		private async Task<bool> ShowAnalyseFrame(AnalyseFrameType eAnalyseFrameType, VisuPressPlugins.VisualizationImageType imageType = VisuPressPlugins.VisualizationImageType.Normal)
		{
			bool bRes = false;

			try
			{
				MatrixSensorsAnalyseFrame[] analyseFrame = null;
				
				// Any enum value not listed leaves analyseFrame null. The first sensor with data
				// then throws inside the try, which is logged and returns false.
				switch (eAnalyseFrameType)
				{
					case AnalyseFrameType.CurrentlySelectedFrameRaw:
						analyseFrame = m_Analyse_CurrentlySelectedFrameRaw;
						break;
					case AnalyseFrameType.CurrentlySelectedFrameTared:
						analyseFrame = m_Analyse_CurrentlySelectedFrameTared;
						break;
					case AnalyseFrameType.AvgPressureFrameRaw:
						analyseFrame = m_Analyse_AvgPressureFrameRaw;
						break;
					case AnalyseFrameType.AvgPressureFrameTared:
						analyseFrame = m_Analyse_AvgPressureFrameTared;
						break;
					case AnalyseFrameType.MaxPressureFrameRaw:
						analyseFrame = m_Analyse_MaxPressureFrameRaw;
						break;
					case AnalyseFrameType.MaxPressureFrameTared:
						analyseFrame = m_Analyse_MaxPressureFrameTared;
						break;
					case AnalyseFrameType.DiffPressureFrameRaw:
						analyseFrame = m_Analyse_DiffPressureFrameRaw;
						break;
					case AnalyseFrameType.DiffPressureFrameTared:
						analyseFrame = m_Analyse_DiffPressureFrameTared;
						break;
				}

				if (IsPlaying)
				{
					await this.StopDataPlaying();
				}
				ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
				ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

				if (CurrentDeviceSetInfo == null)
				{
					return false;
				}

				if (ChartPreviewCtrl == null)
				{
					return false;
				}

				int SensorCount = (int)CurrentDeviceSetInfo.SensorConnectionCount;

				int sensorVisIdx = 0;

				ChartPreviewCtrl.ShowPreviewWindow = false;

				// The max view adds its MAX markers. Other views clear the preview markers only
				// when cutting is not possible, so existing cutting markers are kept.
				if (imageType == VisualizationImageType.MaxPressureFrame)
				{
					ShowMaxMarker();
				}
				else if(!this.CanCut)
				{
					ChartPreviewCtrl.ClearMarker();
				}
				ChartPreviewCtrl.ShowMarker = true;
				
				for (int i = 0; i < SensorCount; i++)
				{
					if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
					{
						int totalCellCount = (int)CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(i).MatrixSize;
						uint totalVisualizationSurface = VizViewSingleton.GetVisualizer(i).VisualizationSurfaceAreaInMM2;
						HorizontalPosition hPosition = CurrentDeviceSetInfo.GetHorizontalPosition(i);

						// Statistics are taken from visualization slot 0 with the record's own
						// threshold parameters and the visualizer's surface area. They are then
						// routed to the left or right panel by horizontal position.
						FrameStatistic stat = new FrameStatistic(analyseFrame[i].SensorValues[sensorVisIdx], CurrentDataRecord.SensorThresholdParameters[i], totalVisualizationSurface);
						if (i == 0)
						{
							if (hPosition == HorizontalPosition.Left)
							{
								SetLeftFrameStatisticForFrame(stat);
							}
							else if (hPosition == HorizontalPosition.Right)
							{
								SetRightFrameStatisticForFrame(stat);
							}
						}
						else
						{
							if (hPosition == HorizontalPosition.Left)
							{
								SetLeftFrameStatisticForFrame(stat);
							}
							else if (hPosition == HorizontalPosition.Right)
							{
								SetRightFrameStatisticForFrame(stat);
							}
						}

						// The refresh redraws all sensors and runs once for each sensor with data.
						this.RefreshVisualizationForAnalyse_Frames(ref analyseFrame, imageType);

						bRes = true;
					}
				}
			}
			catch(Exception ex)
			{
				Logger.LogException("ShowAnalyseFrame(...) failed!", ex);
				bRes = false;
			}

			return bRes;
		}

		/// <summary>
		/// Returns to the normal view: it turns off the COP blend-in, shows the preview window and
		/// markers again, and re-seeks the player to CurrentFrame so the recorded frame replaces
		/// the analysis image. Cutting and general markers are redrawn after the seek. Exceptions
		/// are logged asynchronously and give false.
		/// </summary>
		private async Task<bool> AnalyseNormalView()
		{
			bool bRes = false;

			try
			{
				BlendInCOPDiagram = false;
				this.ChartPreviewCtrl.ShowPreviewWindow = true;
				this.ChartPreviewCtrl.ShowMarker = true;
				ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
				ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

				await this.SetPlayerToFrame(CurrentFrame);
				this.UpdateCuttingMarkers();

				this.UpdateGeneralMarkerInCharts();
				this.UpdateGeneralMarkerAreasInCharts();

				bRes = true;
			}
			catch(Exception ex)
			{
				await Logger.LogExceptionAsync("AnalyseNormalView(...) failed!", ex);
				bRes = false;
			}

			return bRes;
		}
	}
}
