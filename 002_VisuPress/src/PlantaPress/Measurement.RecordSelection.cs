/*
 * Turns pointer input on the gait profile preview chart into frame positions, and handles the two
 * selection dialogs shown around recordings. Preview mouse handlers forward events to
 * ChartPreviewCtrl, then map a click or drag to a frame index through FramePosToValue, or jump to
 * a remark marker, and move the current frame. SetFramePositionMarker redraws the main chart in
 * the matching update mode and moves the position slider. After a recording, the
 * choose-record-handling dialog keeps the fast-read record, starts a device download or returns to
 * live mode. The record selection list shows parent records newest first with their children
 * beneath, and its finish handler opens, deletes or exports the chosen records, leaving the
 * outcome in m_RecordSelected and m_RecordSelectionCanceled.
 */
using Direct2D.Controls.Charts;
using FtdiCommunication;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using MeasuringComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;


namespace VisuPress.PlantaPress
{
	public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ISupportGeneralStatisticData2Plugin
	{
		#region ChartPreviewNavi

		#region ChartPreview Methods

		/// <summary>
		/// Maps an x pixel position to a frame index clamped to 0..FrameCount-1; only the x
		/// coordinate is used. With posAtPreviewCtrl the whole record spans the preview render
		/// area; otherwise the main chart is scaled by GetMaxChartFrameIndex and shifted by the
		/// first frame on screen. Returns -1, unclamped, while the gait profile canvas is disabled.
		/// Example for the preview: margin, legend and border 40, render width 800, 1001 frames,
		/// click at x 440 gives 1000*400/800 = 500.
		/// </summary>
		private int FramePosToValue(Point pos, bool posAtPreviewCtrl = false)
		{
			if (!GaitProfileCanvas.IsEnabled)
				return -1;

			int ptx = Convert.ToInt32(pos.X);
			int pty = Convert.ToInt32(pos.Y);
			int xMargin = 0;
			int xOffset = 0;
			int basePos = 0;
			int maxValue = (CurrentDataRecord.FrameCount - 1);
			int maxChartIndex = maxValue;
			int framePos = CurrentFrame;
			if (posAtPreviewCtrl)
			{
				xMargin = (int)(ChartPreviewCtrl.Margin + ChartPreviewCtrl.YLegendWidth + ChartPreviewCtrl.BorderWith);
				xOffset = (int)ChartPreviewCtrl.RenderAreaWidth;

				// The product is formed before the integer division so small offsets are not
				// truncated to zero; a click left of the render area gives a negative value that
				// the clamp below raises to 0.
				framePos = (maxValue * ((ptx - xMargin)) / xOffset);
			}
			else
			{
				xMargin = (int)(GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
				xOffset = (int)GaitProfileChartCtrl.RenderAreaWidth;
				int yOffset = (int)GaitProfileChartCtrl.RenderAreaHeight;

				maxChartIndex = GetMaxChartFrameIndex();

				switch (UpdateMode)
				{
					case ChartUpdateMode.StripMode:
						int iStartChartIndex = StartChartIndex;
						// In strip mode the visible window starts at StartChartIndex, so the click
						// offset is added to that start.
						framePos = iStartChartIndex + (maxChartIndex * ((ptx - xMargin)) / xOffset);
						break;

					case ChartUpdateMode.CompleteMode:
					case ChartUpdateMode.ScopeMode:
					case ChartUpdateMode.ExtentMode:
					default:
						// In complete, scope and extent mode the chart is paged: the page number
						// times the page size gives the first frame on screen.
						basePos = (m_ChartItemsSize * m_ChartPage);
						// Example: page size 500 on page 2 gives basePos 1000; with maxChartIndex
						// 499, render width 500 and a click 250 px into the area the result is
						// 1000 + 124750/500 = 1000 + 249 = 1249.
						framePos = basePos + (maxChartIndex * ((ptx - xMargin)) / xOffset);
						break;
				}
			}

			// Clamping keeps clicks in the margins or past the right edge inside the record.
			if (framePos < 0)
				framePos = 0;
			if (framePos > maxValue)
				framePos = maxValue;

			return framePos;
		}

		/// <summary>
		/// Redraws the main gait profile chart around frameIndex and then moves the frame slider on
		/// the UI thread. Returns false without drawing when the canvas, chart or record is
		/// missing, the canvas has no height yet, or frameIndex lies past the last frame. Otherwise
		/// it returns true, also when the update throws, because the catch discards the exception.
		/// </summary>
		private async Task<bool> SetFramePositionMarker(int frameIndex)
		{
			if (GaitProfileCanvas == null)
				return false;

			if (GaitProfileCanvas.ActualHeight == 0)
				return false;

			if (GaitProfileChartCtrl == null)
				return false;

			if (CurrentDataRecord == null)
				return false;

			if (frameIndex > (CurrentDataRecord.FrameCount - 1))
				return false;

			try
			{
				ChartUpdateMode chartUpdateMode = UpdateMode;					//	default mode is scope!

				if (m_ChartItemsSize == CurrentDataRecord.FrameCount)
				{
					chartUpdateMode = ChartUpdateMode.CompleteMode;				//	special mode: Because we would have to replace all "current dataset portions", we instead replace all the "current dataset" = full length
				}

				switch (chartUpdateMode)
				{
					case ChartUpdateMode.CompleteMode:
						await UpdateChart_CompleteMode(frameIndex);
						break;

					case ChartUpdateMode.StripMode:
						await UpdateChart_StripMode(frameIndex);
						break;

					// ExtentMode and any other mode fall through to the scope update.
					case ChartUpdateMode.ScopeMode:
					default:
						await UpdateChart_ScopeMode(frameIndex);
						break;
				}

				// Slider and label are updated through the dispatcher at Render priority; the
				// record is checked again because it may have changed while the chart update was
				// awaited. The slider moves to m_ChartItemIndex, not to frameIndex.
				await CurrentAppDispatcher.InvokeAsync(async () =>
					{
						if (CurrentDataRecord != null)
						{
							FramePositionValues.Visibility = Visibility.Visible;
							await MoveFramePositionSlider(m_ChartItemIndex);

							NotifyPropertyChanged("TimeKeyLabelText");
						}
					},
					DispatcherPriority.Render);

			}
			catch (Exception) { }

			return true;
		}

		/// <summary>
		/// Each handler is removed before it is added, so a repeated Loaded event, which WPF raises
		/// whenever the element is loaded again, does not attach the handlers twice and make them
		/// fire twice per event.
		/// </summary>
		private void ChartPreview_Loaded(object sender, RoutedEventArgs e)
		{
			if (ChartPreviewCanvas != null)
			{
				ChartPreviewCanvas.MouseEnter -= ChartPreview_MouseEntered;
				ChartPreviewCanvas.MouseLeave -= ChartPreview_MouseLeave;
				ChartPreviewCanvas.PreviewMouseLeftButtonDown -= ChartPreview_MouseLeftButtonDown;
				ChartPreviewCanvas.PreviewMouseLeftButtonUp -= ChartPreview_MouseLeftButtonUp;
				ChartPreviewCanvas.MouseMove -= ChartPreview_MouseMove;

				ChartPreviewCanvas.MouseEnter += ChartPreview_MouseEntered;
				ChartPreviewCanvas.MouseLeave += ChartPreview_MouseLeave;
				ChartPreviewCanvas.PreviewMouseLeftButtonDown += ChartPreview_MouseLeftButtonDown;
				ChartPreviewCanvas.PreviewMouseLeftButtonUp += ChartPreview_MouseLeftButtonUp;
				ChartPreviewCanvas.MouseMove += ChartPreview_MouseMove;
			}
		}

		/// <summary>
		/// Forwards the release to ChartPreviewCtrl so it can end a drag begun in the press
		/// handler; ignored while the canvas is disabled.
		/// </summary>
		private void ChartPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerReleased(sender, e);
		}

		/// <summary>
		/// With the preview window shown, a click pauses playback and moves the current frame
		/// either to a remark marker under the pointer or to the frame under the x position.
		/// Without it, a click on a marker point stores that point's index in m_CurrentFrame
		/// directly, without the SetCurrentFrameAsync call used on the other path, and opens the
		/// gait profile analysis.
		/// </summary>
		private async void ChartPreview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			if (ChartPreviewCtrl.ShowPreviewWindow)
			{
				ChartPreviewCtrl.OnPointerPressed(sender, e);

				if (ShallPlayingData)
					Pause_PlayView();

				Point clickedPosition = e.GetPosition(ChartPreviewCanvas);
				int framePos = -1;

				// A hit marker with a non-empty Id is looked up in RemarkList; the remark is
				// selected and focused in the list whether or not it is a marker, but only marker
				// remarks supply a frame index.
				MarkerPoint clickedMarkerPoint = ChartPreviewCtrl.TryGetMarkerPoint(clickedPosition);
				if (clickedMarkerPoint != null && clickedMarkerPoint.Id != Guid.Empty)
				{
					RemarkItem remarkClicked = RemarkList.FirstOrDefault(it => it.Id == clickedMarkerPoint.Id);
					if (remarkClicked != null)
					{
						if (remarkClicked.IsMarker)
						{
							framePos = GetFrameIndexFromMarker(remarkClicked);
						}

						// Select Current Remk in Remarklist
						RemarkListView.SelectedItem = remarkClicked;
						RemarkListView.ScrollIntoView(remarkClicked);

						ListViewItem listViewItem = (ListViewItem)RemarkListView.ItemContainerGenerator.ContainerFromItem(remarkClicked);
						if (listViewItem != null)
						{
							listViewItem.Focus();
						}
						else
						{
							// Due to the asynchronous nature the container might not be generated immidiately if not yet in view.
							// So retry with a dispatcher action.
							RemarkListView.Dispatcher.BeginInvoke(new Action(() =>
							{
								listViewItem = (ListViewItem)RemarkListView.ItemContainerGenerator.ContainerFromItem(remarkClicked);
								if (listViewItem != null)
								{
									listViewItem.Focus();
								}
							}), DispatcherPriority.Background);
						}
					}
				}

				// framePos is still -1 when no marker remark supplied a frame, so the click x is
				// mapped over the whole record instead.
				if (framePos == -1)
				{
					await SetCurrentFrameAsync(FramePosToValue(clickedPosition, true));
				}
				else
				{
					await SetCurrentFrameAsync(framePos);
				}
			}
			else
			{
				Point clickedPosition = e.GetPosition(ChartPreviewCanvas);

				MarkerPoint clickedMarkerPoint = ChartPreviewCtrl.TryGetMarkerPoint(clickedPosition);
				if (clickedMarkerPoint != null)
				{
					m_CurrentFrame = clickedMarkerPoint.Index;
					await AnalyseToolbarButtonPressed(AnalyseButton_GaitProfile);
				}
			}
		}

		/// <summary>
		/// Every move is forwarded so the control can track hover and dragging; only while it
		/// reports IsDragging does the current frame follow the pointer across the whole record.
		/// </summary>
		private async void ChartPreview_MouseMove(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerMove(sender, e);

			if (ChartPreviewCtrl.IsDragging)
			{
				Point movePosition = e.GetPosition(ChartPreviewCanvas);
				await SetCurrentFrameAsync(FramePosToValue(movePosition, true));
			}
		}

		private void ChartPreview_MouseEntered(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerEntered(sender, e);
		}

		private void ChartPreview_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!ChartPreviewCanvas.IsEnabled)
				return;

			ChartPreviewCtrl.OnPointerExited(sender, e);
		}
        #endregion // ChartPreview Methods

        #region ChartPreview Assistance Methods

        private void ClearGaitProfilePreview()
		{
			ChartPreviewCtrl.ClearPreview();
		}

		/// <summary>
		/// Hands ChartPreviewCtrl one value line per gauge slot, placed by each sensor's horizontal
		/// position, using tared or raw lines as ShowTara says and always group 0. Nothing is
		/// calculated when the record or either value line array is missing; errors are logged, not
		/// thrown.
		/// </summary>
		private void SetGaitProfilePreview(int previewWindowItemSize)
		{
			try
			{
				if (CurrentDataRecord == null)
					return;

				if (m_arrClientFrameGaitProfileTaredValuesLine == null)
					return;

				if (m_arrClientFrameGaitProfileRawValuesLine == null)
					return;

				int frameCount = CurrentDataRecord.FrameCount;
				int sensorCount = (int)CurrentDataRecord.DeviceSetInfo.SensorConnectionCount;

				// The slot count is VisualizationCount rounded down to a multiple of the sensor
				// count: 8 visualizations and 2 sensors give sizeShowed 4 and 8 slots. Slots that
				// no defined sensor maps to stay null.
				int sizeShowed = VizViewSingleton.VisualizationCount / sensorCount;

				float[][] arrValues = new float[sensorCount * sizeShowed][];

				for (int iSensorIndex = 0; iSensorIndex < sensorCount; iSensorIndex++)
				{
					if (!CurrentDeviceSetInfo.IsSensorDataDefined(iSensorIndex))
						continue;

					int group = 0;      // only one group
					int iGaugeIndex = (int)CurrentDeviceSetInfo.GetHorizontalPosition(iSensorIndex);

					arrValues[iGaugeIndex] = new float[frameCount];
					if (ShowTara)
						arrValues[iGaugeIndex] = m_arrClientFrameGaitProfileTaredValuesLine[iSensorIndex][group];
					else
						arrValues[iGaugeIndex] = m_arrClientFrameGaitProfileRawValuesLine[iSensorIndex][group];
				}

				ChartPreviewCtrl.CalculatePreview(arrValues, previewWindowItemSize);
			}
			catch (Exception exc)
			{
				Logger.LogException("Error: SetGaitProfilePreview(...) failed!", exc);
			}
		}
        #endregion ChartPreview Assistance Methods

        #endregion ChartPreviewNavi

        #region Choose Record Handling Methods

        /// <summary>
        /// Both dialog variants share the same finish handler; only the init callback differs,
        /// returning false normally and true when canDownloadOnly is set.
        /// </summary>
        private void StartChooseRecordHandlingDialog(bool canDownloadOnly)
		{
			if (canDownloadOnly == false)
			{
				ShowChooseRecordHandlingDialog(ChooseRecordHandlingInit, ChooseRecordHandlingFinishedAsync);
			}
			else
			{
				ShowChooseRecordHandlingDialog(ChooseDownloadHandlingInit, ChooseRecordHandlingFinishedAsync);
			}
		}

		private object ChooseRecordHandlingInit()
		{
			return false;
		}

		private object ChooseDownloadHandlingInit()
		{
			return true;
		}

		/// <summary>
		/// Runs the choice made in the record handling dialog. A null result skips the switch and
		/// returns false; any handled choice returns true even when its own work failed, such as a
		/// refused download. The finally block always closes the dialog, sets
		/// SignalEvent_ChooseRecordHandlingFinished and hides the wait screen, also after an
		/// exception.
		/// </summary>
		private async Task<bool> ChooseRecordHandlingFinishedAsync(object selectionResult)
		{
			bool bRes = false;
			try
			{
				if (selectionResult != null)
				{
					CloseChooseRecordHandlingDialog();

					switch ((ChooseRecordHandlingResult)selectionResult)
					{
						case ChooseRecordHandlingResult.FastSave:
							// first check if there is a Fast Restore Fallback Record
							if (this.IsFastDataRecordInitialized == false)
							{
								// there was no data readed in fast mode -> switch to live mode
								HideWaitScreen();

								await SetCurrentMode(VisualizationMode.Live);
							}
							else
							{
								// The fast-read record becomes the current record, and a missing
								// OriginalTimeStamp is taken from its own TimeStamp. The used and
								// desired scan frequency client properties are then removed from
								// each defined sensor before play mode starts.
								CurrentDataRecord = CurrentFastDataRecord;
								CurrentDataRecord.RecordDescription = CurrentLoadedRecordDescription;

								if (CurrentDataRecord.OriginalTimeStamp == null)
								{
									CurrentDataRecord.OriginalTimeStamp = CurrentFastDataRecord.TimeStamp;
								}

								for (int iStreamIndex = 0; iStreamIndex < CurrentDataRecord.StreamCount; iStreamIndex++)
								{
									if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(iStreamIndex) && CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iStreamIndex).ClientProperties != null)
									{
										if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iStreamIndex).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_USEDSCANFREQ))
											CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iStreamIndex).ClientProperties.Remove(BaseConstants.PROP_DEVICE_USEDSCANFREQ);
										if (CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iStreamIndex).ClientProperties.ContainsKey(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ))
											CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(iStreamIndex).ClientProperties.Remove(BaseConstants.PROP_DEVICE_DESIREDSCANFREQ);
									}
								}

								await SetCurrentMode(VisualizationMode.Play);
							}

							break;

						case ChooseRecordHandlingResult.DownloadAndSave:
							// Before the download starts, the per-connection frame counters, the
							// end and finish flags and the download state collections are reset,
							// so values from an earlier transfer are not carried into this one.
							await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadRecordData"), 0));

							m_OnEndRecordTransferData_RecordDescriptionFromRecordHeader = "";
							m_OnEndRecordTransferData_OriginalTimeStamp = null;
							m_OnEndRecordTransferData_RecordGuid = null;

							m_arrReadCountRecordDataFramesSensor = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<long>(0);

							StreamRecordEnded = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);      // used for OnEndRecordTransferData()
							StreamRecordFinishResult = ConnectionManager.Connection.Clients.ResetArrayForAllConnections<bool>(false);

							DownloadingRecordsSuccessStates.Clear();
							DownloadingRecordsHandleStates.Clear();

							DownloadingRecord = true;

							ProgressMessages = null;

							ProcessRecordData.Start();
							// A false result from DownloadRecordData only shows an error dialog on
							// the UI thread; the case still ends with bRes true.
							if (await ConnectionManager.Record.DownloadRecordData(null, OnDownloadRecordFinished, OnDownloadRecordProgress) == false)
							{
								await CurrentAppDispatcher.InvokeAsync(async () =>
									{
										await new MessageDialog(GetPageStringResource("DownloadRecord_FailDialogText"), GetPageStringResource("DownloadRecord_FailDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Error).ShowAsync();
									});
							}
							break;

						// Cancel and any unknown result go back to live mode.
						case ChooseRecordHandlingResult.Cancel:
						default:
							HideWaitScreen();
							await SetCurrentMode(VisualizationMode.Live);
							break;
					}

					bRes = true;
				}
			}
			catch (Exception exc)
			{
				await Logger.LogExceptionAsync("Aufnahme konnte nicht gespeichert werden!", exc);
			}
			finally
			{
				CloseChooseRecordHandlingDialog();
				SignalEvent_ChooseRecordHandlingFinished.Set();
				HideWaitScreen();													// added this here so that the screen will surely be hidden somewhen!
			}

			return bRes;
		}

		#endregion // Choose Record Handling Methods

		#region Record Selection Methods

		/// <summary>
		/// Outcome of the last record selection: RecordSelectionInit clears both flags, and
		/// RecordSelectionFinished sets them when a record is opened or the screen is cancelled.
		/// </summary>
		public bool IsRecordSelected { get { return m_RecordSelected; } }

		public bool IsRecordSelectionCanceled { get { return m_RecordSelectionCanceled; } }

		private void StartRecordSelection()
		{
			ShowRecordSelection(RecordSelectionInit, RecordSelectionFinished);
		}

		/// <summary>
		/// Builds the list for the selection screen: non-child records newest first by RecordStart,
		/// each followed by its child records, also newest first. Children are matched by
		/// ParentRecordId against the parent's Id ignoring case, so a child record appears only
		/// under a non-child record whose Id matches. Example: parent A older than parent B, A with
		/// child C, gives B, A, C.
		/// </summary>
		private object RecordSelectionInit()
		{
			m_RecordSelected = false;
			m_RecordSelectionCanceled = false;

			List<RecordInfo> parentRecords = new List<RecordInfo>();
			List<RecordInfo> listToShow = new List<RecordInfo>();
			Dictionary<RecordInfo, List<RecordInfo>> dicChildRecordsToParentRecords = new Dictionary<RecordInfo, List<RecordInfo>>();

			for (int i = 0; i < RecordList.Count; i++)
			{
				RecordInfo record = RecordList[i];
				if (record.IsChildRecord == false)
				{
					parentRecords.Add(record);

					List<RecordInfo> childRecords = RecordList.Where(x => x.ParentRecordId != null && record.Id != null && x.ParentRecordId.ToLower() == record.Id.ToLower()).ToList();
					if (childRecords != null && childRecords.Count > 0)
					{
						dicChildRecordsToParentRecords.Add(record, childRecords.OrderByDescending(x => x.RecordStart.ConvertToDateTimeEx()).ToList());
					}
				}
			}

			parentRecords = parentRecords.OrderByDescending(x => x.RecordStart.ConvertToDateTimeEx()).ToList();
			foreach (var item in parentRecords)
			{
				listToShow.Add(item);
				if (dicChildRecordsToParentRecords.ContainsKey(item))
				{
					listToShow.AddRange(dicChildRecordsToParentRecords[item]);
				}
			}
			return listToShow;
		}

		/// <summary>
		/// Acts on the selection screen's result. A null result means cancel: the flags record
		/// that, and live data reading restarts if live mode is running. Otherwise
		/// selectionActionParameter picks Open, the default when it is null, Delete or Export. From
		/// a list only the first record is opened, while delete and export take all of them. The
		/// finally block closes the selection screen again.
		/// </summary>
		private async Task<bool> RecordSelectionFinished(object selectionResult, object selectionActionParameter)
		{
			bool bRes = false;
			try
			{
				bool deletedSelected = false;

				CloseRecordSelection();

				if (selectionResult != null)
				{
					RecordSelectionScreenAction eAction = RecordSelectionScreenAction.Open;

					if (selectionActionParameter != null)
						eAction = (RecordSelectionScreenAction)selectionActionParameter;

					switch (eAction)
					{
						case RecordSelectionScreenAction.Open:
							{
								if (this.VisuPressApp.UseDataBaseServer)
								{
									if (this.VisuPressApp.IsDataBaseServerFound)
									{
										string strFilePath = null;
										// With the database server the record Id is the key,
										// loaded below as account/Id. BaseType checks also accept
										// direct subclasses. In file mode RecordFile is the path.
										if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
										{
											strFilePath = ((RecordInfo)selectionResult).Id;
										}
										else if (selectionResult.GetType() == typeof(List<RecordInfo>) || selectionResult.GetType().BaseType == typeof(List<RecordInfo>))
										{
											List<RecordInfo> recordSelection = (List<RecordInfo>)selectionResult;
											if (recordSelection != null && recordSelection.Count > 0)
											{
												strFilePath = recordSelection.First().Id;
											}
										}

										if (strFilePath != null)
										{
											m_strCurrentLoadedRecordFile = strFilePath;
											m_RecordSelectionCanceled = false;
											m_RecordSelected = true;
											var acct = CurrentMasterData.AccountNumber;
											// The database key is the account number, a slash and
											// the record Id, so account A and Id R load "A/R".
											// When the database server is not found nothing is
											// loaded and bRes stays false.
											bRes = await LoadRecordFileAsync(acct + "/" + strFilePath);
										}
									}
								}
								else
								{
									string strFilePath = null;
									if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
									{
										strFilePath = ((RecordInfo)selectionResult).RecordFile;
									}
									else if (selectionResult.GetType() == typeof(List<RecordInfo>))
									{
										List<RecordInfo> recordSelection = (List<RecordInfo>)selectionResult;
										if (recordSelection != null && recordSelection.Count > 0)
										{
											strFilePath = recordSelection.First().RecordFile;
										}
									}

									if (strFilePath != null)
									{
										m_strCurrentLoadedRecordFile = strFilePath;
										m_RecordSelectionCanceled = false;
										m_RecordSelected = true;
										bRes = await LoadRecordFileAsync(strFilePath);
									}
								}

								// The setting is cleared after every open attempt, whether the
								// load succeeded or not.
								Properties.Settings.Default.DontShowAgain_SwitchToNewChildRecord = false;

								if (bRes)
								{
									// A loaded record counts as empty when it has no frame sets, a
									// stream's entry is null, or the first stream's frame set has
									// no frames. The user is warned, but nothing here unloads the
									// record and bRes stays true.
									bool bIsEmpty = false;
									if (CurrentDataRecord.SensorValuesFramesets == null || CurrentDataRecord.SensorValuesFramesets.Length == 0)
										bIsEmpty = true;
									else
									{
										for (int iStreamIndex = 0; iStreamIndex < CurrentDataRecord.StreamCount; iStreamIndex++)
										{
											if (CurrentDataRecord.SensorValuesFramesets[iStreamIndex] == null || CurrentDataRecord.SensorValuesFramesets[0].Count == 0)
											{
												bIsEmpty = true;
												break;
											}
										}
									}

									if (bIsEmpty)
									{
										await new MessageDialog(GetPageStringResource("LoadedRecordIsEmptyDialogText"), GetPageStringResource("LoadedRecordIsEmptyDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Warning).ShowAsync();
										break;
									}
								}

								break;
							}

						// Each selected RecordInfo is converted with RecordInfo.ToCore and null
						// results are dropped. In the start view the records are deleted directly,
						// with progress in RecordListWaitScreenCtrl when one exists and a database
						// cleanup after a successful delete on the server; otherwise a delete
						// dialog is opened. A successful delete reloads the master data and
						// refreshes the has-record state, and the mode is reset to None unless an
						// exception skips it.
						case RecordSelectionScreenAction.Delete:
							try
							{
								deletedSelected = false;

								List<RecordInfoCore> lstRecordsToDelete = null;
								if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
								{
									var recToDelete = await RecordInfo.ToCore((RecordInfo)selectionResult);
									if (recToDelete != null)
										lstRecordsToDelete = new List<RecordInfoCore>() { recToDelete };
								}
								else if (selectionResult.GetType() == typeof(List<RecordInfo>))
								{
									List<RecordInfo> recordSelection = (List<RecordInfo>)selectionResult;
									if (recordSelection != null && recordSelection.Count > 0)
									{
										lstRecordsToDelete = new List<RecordInfoCore>();
										foreach (RecordInfo recInfo in recordSelection)
										{
											var rec = await RecordInfo.ToCore(recInfo);
											if (rec != null)
												lstRecordsToDelete.Add(rec);
										}
									}
								}

								if (lstRecordsToDelete != null)
								{
									if (UseMeasurementStartView)
									{
										bool showProgressInRecordListWaitScreenCtrl = (this.RecordListWaitScreenCtrl != null);
										deletedSelected = await DeleteSelectedRecords(lstRecordsToDelete, showProgressInRecordListWaitScreenCtrl, this.RecordListWaitScreenCtrl);
										if (this.VisuPressApp.UseDataBaseServer && deletedSelected)
										{
											await CleanUpDataBase(true, true);
										}
									}
									else
									{
										deletedSelected = await OpenDeleteDialog(lstRecordsToDelete);
									}

									if (deletedSelected == true)
									{
										await CurrentMasterDataCollection.ReloadOriginalData(CurrentMasterData.Id);
										await RefreshHasRecordState();
									}
								}

								await SetCurrentMode(VisualizationMode.None);
								bRes = deletedSelected;
							}
							catch (Exception exc)
							{
								await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", exc);
							}
							break;

						// Converts the selection as for Delete and exports the resulting list,
						// held here in lstRecordsToDelete, with progress in
						// RecordListWaitScreenCtrl. bRes is the export result, and the mode
						// returns to None afterwards.
						case RecordSelectionScreenAction.Export:
							try
							{
								deletedSelected = false;

								List<RecordInfoCore> lstRecordsToDelete = null;
								if (selectionResult.GetType() == typeof(RecordInfo) || selectionResult.GetType().BaseType == typeof(RecordInfo))
								{
									var recToDelete = await RecordInfo.ToCore((RecordInfo)selectionResult);
									if (recToDelete != null)
										lstRecordsToDelete = new List<RecordInfoCore>() { recToDelete };
								}
								else if (selectionResult.GetType() == typeof(List<RecordInfo>))
								{
									List<RecordInfo> recordSelection = (List<RecordInfo>)selectionResult;
									if (recordSelection != null && recordSelection.Count > 0)
									{
										lstRecordsToDelete = new List<RecordInfoCore>();
										foreach (RecordInfo recInfo in recordSelection)
										{
											var rec = await RecordInfo.ToCore(recInfo);
											if (rec != null)
												lstRecordsToDelete.Add(rec);
										}
									}
								}

								if (lstRecordsToDelete != null)
								{
									deletedSelected = await ExportRecRecordData(lstRecordsToDelete, this.RecordListWaitScreenCtrl);
								}

								await SetCurrentMode(VisualizationMode.None);
								bRes = deletedSelected;
							}
							catch (Exception exc)
							{
								await Logger.LogExceptionAsync("RemoveRecordButton_Click() failed!", exc);
							}
							break;

						default:
							break;
					}
				}
				else
				{
					m_RecordSelectionCanceled = true;
					m_RecordSelected = false;
					if (IsLiveModeRunning == true)
						StartDataReading();
				}

				return bRes;
			}
			catch (Exception exc)
			{
				// An exception outside the per-action catches is logged and the mode is reset to
				// None; bRes keeps any value it had before the failure.
				Logger.LogException("RecordSelectionFinished(...) failed!", exc);
				await SetCurrentMode(VisualizationMode.None);
			}
			finally
			{
				CloseRecordSelection();
			}

			return bRes;
		}

		#endregion // Record Selection Methods
	}
}
