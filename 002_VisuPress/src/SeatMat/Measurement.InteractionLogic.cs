/*
 * Drives the wait screens of single page elements and the start view of the seat mat measurement
 * page: the device connection screen and two record lists, one of database records and one of
 * records on the device. Showing or changing a wait screen takes m_ElementWaitScreenLock on the UI
 * thread and waits on WaitforFinishShowingElementWaitScreen, so a message stays up for its minimum
 * display time before it is replaced or hidden. InitStartView disables the list buttons, starts
 * the connection view on the dispatcher without waiting for it, and then loads the database record
 * list. Most start view button handlers share one guard: under AsyncStartViewBtnLock they return
 * at once while SeatMat_IsAsyncStartViewBtnClickFinished is false, clear it, and set it back in
 * finally, so overlapping clicks are dropped. Selection changes copy the selected records into
 * SelectedDBRecordItems and recompute button states and singular or plural labels.
 */
using Direct2D;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Talmevio.AppConstructionKit.AppControls;
using VisuPressPlugins;


namespace VisuPress.SeatMat
{
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin,
		ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{

		#region ElementWaitScreen handling

		/// <summary>
		/// Serializes showing against other show calls via m_ElementWaitScreenLock, then blocks
		/// until any earlier minimum display time has elapsed before the control is changed.
		/// As in ChangeElementWaitScreenMessage, the lock is taken on the UI thread inside the
		/// dispatcher call, so a worker never holds it while waiting on the dispatcher.
		/// </summary>
		public async Task ShowElementWaitScreen(WaitScreenCtrl waitScreenCtrl, string msgToDisplay = "", int minimumDisplayTimeInMS = 0, NotifyWaitScreenAbort abortCallback = null)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				lock (m_ElementWaitScreenLock)
				{
					WaitforFinishShowingElementWaitScreen.WaitOne();

					if ((waitScreenCtrl == null) || (waitScreenCtrl == null))
					{
						return;
					}

					waitScreenCtrl.AbortCallback = abortCallback;

					waitScreenCtrl.Visibility = Visibility.Visible;
					waitScreenCtrl.IsActive = true;
					waitScreenCtrl.Message = msgToDisplay;

					WaitUntilElementWaitScreenIsShownLongEnough(minimumDisplayTimeInMS);
				}
			}, System.Windows.Threading.DispatcherPriority.DataBind);

			// Runs after the synchronous dispatcher call has returned, so an awaiting caller on
			// the UI thread gives up the dispatcher for 50 ms, leaving time to render the newly
			// visible wait screen before more work starts.
			await Task.Delay(50);
		}

		/// <summary>
		/// As in ShowElementWaitScreen, the lock is taken on the UI thread inside the dispatcher
		/// call, here at Send priority so it runs ahead of queued work.
		/// </summary>
		public async Task ChangeElementWaitScreenMessage(WaitScreenCtrl waitScreenCtrl, string msgToDisplay, int minimumDisplayTimeInMS = 0, NotifyWaitScreenAbort abortCallback = null)
		{
			await Application.Current.Dispatcher.InvokeAsync(() =>
			{
				lock (m_ElementWaitScreenLock)
				{
					WaitforFinishShowingElementWaitScreen.WaitOne();

					if (waitScreenCtrl != null)
					{
						waitScreenCtrl.Message = msgToDisplay;
						waitScreenCtrl.AbortCallback = abortCallback;
					}

					WaitUntilElementWaitScreenIsShownLongEnough(minimumDisplayTimeInMS);
				}
			}, System.Windows.Threading.DispatcherPriority.Send);
		}

		/// <summary>
		/// A concurrent call for the wait screen already being hidden returns at once instead of
		/// waiting, relying on the running call to hide it; a call for another one hides that one.
		/// </summary>
		public void HideElementWaitScreen(WaitScreenCtrl waitScreenCtrl, bool ignoreMinimumDisplayTime = false)
		{
			// This check runs outside m_HideElementWaitScreenLock, so it only compares against
			// whatever control another call has most recently marked as being hidden.
			if (m_ElementWaitScreenCtrlBeingHidden == waitScreenCtrl)
			{
				// this method was already called in another thread for this wait screen; and will hide it afterwards anyway
				return;
			}

			lock (m_HideElementWaitScreenLock)
			{
				m_ElementWaitScreenCtrlBeingHidden = waitScreenCtrl;
			}
			try
			{
				if (ignoreMinimumDisplayTime == false)
				{
					// With ignoreMinimumDisplayTime set, this wait is skipped and the wait screen
					// is hidden even if its minimum display time has not yet passed.
					WaitforFinishShowingElementWaitScreen.WaitOne();
				}

				Application.Current.Dispatcher.Invoke(() =>
				{
					if (waitScreenCtrl != null)
					{
						waitScreenCtrl.Visibility = Visibility.Hidden;
						waitScreenCtrl.IsActive = false;
						waitScreenCtrl.Message = "";
					}
				}, System.Windows.Threading.DispatcherPriority.DataBind);
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, so callers that hide a wait screen in
				// their own finally blocks cannot be broken by this call.
				Logging.Logger.LogException("HideWaitScreen() failed!", ex);
			}
			finally
			{
				// Cleared even on failure, so a later call for the same control is not mistaken
				// for one already in progress.
				m_ElementWaitScreenCtrlBeingHidden = null;
			}
		}

		#endregion

		#region Start View

		public Visibility CloseRecordButtonVisibility
		{
			get
			{
				// Visible only while the start view is in use and a recording is being played
				// back; in every other state the button is collapsed.
				if ((UseMeasurementStartView == true) &&
					(PlayControlVisibility == Visibility.Visible))
				{
					//data recorded (MP-Etude)
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility CloseLiveViewButtonVisibility
		{
			get
			{
				if (UseMeasurementStartView == true)
				{
					if (StartViewPage_Visibility != Visibility.Visible)
					{
						// With the start page not shown, the close button appears either for a
						// running live view or when no visualization mode is active, so the user
						// can still return to the start page.
						if ((LiveControlVisibility == Visibility.Visible) ||
							((CurrentVisualizationMode == VisualizationMode.None) && (StartViewPage_Visibility != Visibility.Visible)))
						{
							return Visibility.Visible;
						}
					}
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility MoreButtonVisibility
		{
			get
			{
				// Hidden, not Collapsed, so the button keeps its layout space on the start page
				// and the surrounding controls do not shift.
				if ((UseMeasurementStartView == true) &&
					(StartViewPage_Visibility == Visibility.Visible))
				{
					//start overview, connection screen
					return Visibility.Hidden;
				}

				return Visibility.Visible;
			}
		}

		public bool DeviceRecordsLoaded { get; set; }

		private async Task<bool> InitStartView()
		{
			// Every list and connection button starts disabled; selection changes and the device
			// list setter enable them again once there is something to act on.
			CmdCloseLiveViewButton_IsEnabled = false;
			OpenRecordButton.IsEnabled = false;
			DeleteRecordButton.IsEnabled = false;
			ExportRecordButton.IsEnabled = false;

			RemoveRecordButton.IsEnabled = false;
			DownloadRecordButton.IsEnabled = false;
			StartLiveViewButton.IsEnabled = false;
			RefreshDevRecordListButton.IsEnabled = false;

			// Resets the shared click guard so the start view buttons accept clicks again, even if
			// an earlier handler had left it cleared.
			SeatMat_IsAsyncStartViewBtnClickFinished = true;

			StartViewConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
			StartViewConnectionScreen.RSSIFlag_Visibility = Visibility.Visible;
			StartViewConnectionScreen.SOCIFlag_Visibility = Visibility.Visible;

			// The instance showing the reference recording during a comparison skips the start
			// page and goes straight to its record.
			if ((this.VisuPressApp.IsComparisionModeRunning == true) && (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording))
			{
				StartViewPage_Visibility = Visibility.Collapsed;
			}
			else
			{
				StartViewPage_Visibility = Visibility.Visible;
			}

			// Raised by hand because CloseLiveViewButtonVisibility is computed from
			// StartViewPage_Visibility and has no notification of its own.
			NotifyPropertyChanged(nameof(CloseLiveViewButtonVisibility));

			// Stays false until LoadDevRecordList has run; that method sets it in its finally
			// block, so it means a load was attempted, not that it succeeded.
			DeviceRecordsLoaded = false;
			// Started on the dispatcher, the connection searches while the record list is loaded.
			await Dispatcher.InvokeAsync(async () =>
			{
				return await StartConnectionView(false);
			});

			await LoadDBRecordList();

			NotifyPropertyChanged(nameof(DBHeadlineText));

			return true;
		}

		private async Task<bool> LoadDBRecordList()
		{
			// The flag and wait screen passed here route the load through the database list and
			// show progress on that list's own wait screen.
			bool b = await InitRecordList(true, DBRecordListWaitScreen);
			DBRecordSelectionList = (List<RecordInfo>)RecordSelectionInit();

			// The DBRecordSelectionList setter replaces null with an empty list, so after the
			// assignment above the result mostly depends on b.
			return (b && DBRecordSelectionList != null);
		}

		public String DBHeadlineText
		{
			get
			{
				if (CurrentMasterData != null)
				{
					return string.Format(GetPageStringResource("DBHeadlineText"), this.CurrentMasterData.MasterDataFullDisplayString);
				}
				else
				{
					// Without current master data the headline still formats, with "???" in place
					// of the name.
					return string.Format(GetPageStringResource("DBHeadlineText"), "???");
				}

			}
		}

		private async Task<bool> OpenRecordAsync(RecordInfo selectedItem)
		{
			try
			{

				if (selectedItem != null)
				{
					// Shown before the record is loaded and not hidden here, so hiding it is left
					// to the code that finishes opening the record.
					await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"), 0, null);

					// Started on the thread pool and not awaited, so stopping the device
					// connection runs alongside the record load.
					Task.Run(() => VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations());

					// The double await waits first for the dispatcher to run the lambda and then
					// for the Task it returns, so the method returns only after
					// RecordSelectionFinished has finished; its result is discarded and true means
					// a record was handed over.
					await await Dispatcher.InvokeAsync(async () =>
					{
						StartViewPage_Visibility = Visibility.Collapsed;
						return await RecordSelectionFinished(selectedItem, RecordSelectionScreenAction.Open);
					}, System.Windows.Threading.DispatcherPriority.Normal);

					return true;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
			}

			// Reached for a null selection or after a logged exception.
			return false;
		}

		private void DBRecordListGrid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Gives keyboard focus to the first row so key presses reach the list;
			// ContainerFromIndex returns null when that row has no container yet, hence the
			// null-conditional call.
			var item = DBRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
			item?.Focus();
		}

		private bool IsAnyDBRecordSelected
		{
			get
			{
				if (DBRecordListView.SelectedItems == null)
				{
					return false;
				}

				if (DBRecordListView.SelectedItems.Count == 0)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Unlike the button handlers, this handler does not use the shared click guard.
		/// </summary>
		private async void DBRecordListView_KeyDownAsync(object sender, System.Windows.Input.KeyEventArgs e)
		{
			try
			{
				//cannot use a ListViewItem.KeyDown event as it will be called twice and therefore opens the record also twice
				if (e.Key == System.Windows.Input.Key.Return)
				{
					var item = e.OriginalSource as ListViewItem;

					RecordInfo selectedItem = item.Content as RecordInfo;
					await OpenRecordAsync(selectedItem);
				}
				else if (e.Key == System.Windows.Input.Key.A) //select all (or clear all)
				{
					// Ctrl+A toggles: any existing selection is cleared, and an empty selection
					// becomes a full selection.
					if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
					{
						if (IsAnyDBRecordSelected)
						{
							DBRecordListView.SelectedItem = null;
						}
						else
						{
							DBRecordListView.SelectAll();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("DBRecordListView_KeyDownAsync() failed!", ex);
			}
		}

		private async void ItemDoubleClickAsync(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Shared click guard: the flag is tested and cleared under AsyncStartViewBtnLock, so a
			// second click arriving while an open, compare, delete, export, refresh or live view
			// action is still awaiting returns here without doing anything.
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				var item = sender as ListViewItem;

				RecordInfo selectedItem = item.Content as RecordInfo;
				await OpenRecordAsync(selectedItem);
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("ItemDoubleClickAsync() failed!", ex);
			}
			finally
			{
				// Set back in finally so that an exception during opening cannot leave every start
				// view button permanently ignored.
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		private async void OpenRecordButton_ClickAsync(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				if (DBRecordListView.SelectedItem != null)
				{
					var selectedItem = DBRecordListView.SelectedItem as RecordInfo;
					await OpenRecordAsync(selectedItem);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("OpenRecordButton_ClickAsync() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		private async void CompareRecordButton_ClickAsync(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				// Comparison needs exactly two selected records; any other count leaves this click
				// without effect, matching the enabled state set in
				// DBRecordListUpdateButtonEnabledState.
				if ((DBRecordListView.SelectedItems != null) && (DBRecordListView.SelectedItems.Count == 2))
				{
					await CompareRecordsAsync(SelectedDBRecordItems);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("OpenRecordButton_ClickAsync() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		private async Task<bool> CompareRecordsAsync(List<RecordInfo> selectedItems)
		{
			try
			{
				if ((selectedItems != null) && (selectedItems.Count == 2))
				{
					await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"), 0, null);

					this.VisuPressApp.IsComparisionModeStarting = true;

					var firstItem = await RecordInfo.ToCore(selectedItems[0]);
					var secondItem = await RecordInfo.ToCore(selectedItems[1]);

					RecordInfo selectedItem;


					// The newer record is always passed first and is the one opened. For example,
					// if the first selected record is an hour older than the second, the
					// comparison starts with the second record first and the first as reference,
					// and the second is opened. A missing timestamp makes Value throw and lands in
					// the catch below.
					if (firstItem.OriginalTimeStamp.Value < secondItem.OriginalTimeStamp.Value)
					{
						this.VisuPressApp.StartComparision(this.CurrentMasterData.Id, secondItem, firstItem);
						selectedItem = await RecordInfo.FromCore(secondItem);

						await OpenRecordAsync(selectedItem);
					}
					else
					{
						this.VisuPressApp.StartComparision(this.CurrentMasterData.Id, firstItem, secondItem);
						selectedItem = await RecordInfo.FromCore(firstItem);

						await OpenRecordAsync(selectedItem);
					}

					return true;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
				// Only the failure path resets the starting flag and hides the wait screen, so a
				// half-started comparison does not stay marked as starting.
				this.VisuPressApp.IsComparisionModeStarting = false;
				HideWaitScreen();
			}

			return false;
		}

		public string DeleteRecordButtonLabel
		{
			get
			{
				// The plural resource is chosen as soon as more than one record is selected.
				if ((DBRecordListView.SelectedItems != null) && (DBRecordListView.SelectedItems.Count > 1))
				{
					return GetPageStringResource("DeleteRecordsButtonLabel");
				}
				
				return GetPageStringResource("DeleteRecordButtonLabel");
			}
		}

		public string DeleteRecordButtonTooltip
		{
			get
			{
				if ((DBRecordSelectionList != null) && (DBRecordListView.SelectedItems.Count > 1))
				{
					return GetPageStringResource("DeleteRecordsButtonTooltip");
				}

				return GetPageStringResource("DeleteRecordButtonTooltip");
			}
		}


		private async void DeleteRecordButton_ClickAsync(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				await await Dispatcher.InvokeAsync(async () =>
				{
					// Points the shared record list wait screen at the database list before
					// deleting, so progress is shown on that list.
					RecordListWaitScreenCtrl = DBRecordListWaitScreen;
					await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Delete);
					// Reloaded after deletion so the list no longer shows the removed records.
					await LoadDBRecordList();
				}, System.Windows.Threading.DispatcherPriority.Normal);
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("DeleteRecordButton_ClickAsync() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		public string ExportRecordButtonLabel
		{
			get
			{
				if ((DBRecordListView.SelectedItems != null) && (DBRecordListView.SelectedItems.Count > 1))
				{
					return GetPageStringResource("ExportRecordsButtonLabel");
				}

				return GetPageStringResource("ExportRecordButtonLabel");
			}
		}

		public string ExportRecordButtonTooltip
		{
			get
			{
				if ((DBRecordListView.SelectedItems != null) && (DBRecordListView.SelectedItems.Count > 1))
				{
					return GetPageStringResource("ExportRecordsButtonTooltip");
				}

				return GetPageStringResource("ExportRecordButtonTooltip");
			}
		}

		private async void ExportRecordButton_ClickAsync(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				// SelectedItem only gates the export; the export itself covers every record in
				// SelectedDBRecordItems, so several records are exported in one call.
				if (DBRecordListView.SelectedItem != null)
				{
					await await Dispatcher.InvokeAsync(async () =>
					{
						StartViewPage_Visibility = Visibility.Visible;
						await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Export);
					}, System.Windows.Threading.DispatcherPriority.Normal);
				}

			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("ExportRecordButton_ClickAsync() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		private async void RefreshDBRecordListButton_Click(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				await LoadDBRecordList();
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("RefreshDBRecordListButton_Click() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		public List<RecordInfo> SelectedDBRecordItems
		{
			get
			{
				return m_lstSelectedDBRecordItems;
			}
			set
			{
				m_lstSelectedDBRecordItems = value;
				NotifyPropertyChanged(nameof(SelectedDBRecordItems));
			}
		}

		public List<RecordInfo> DBRecordSelectionList
		{
			get
			{
				return m_lstDBRecordSelection;
			}
			set
			{
				// Null is normalized to an empty list, so after any assignment the getter never
				// returns null and ObservableDBRecordSelectionList can always copy it.
				if (value != null)
				{
					m_lstDBRecordSelection = value;
				}
				else
				{
					m_lstDBRecordSelection = new List<RecordInfo>();
				}

				NotifyPropertyChanged(nameof(DBRecordSelectionList));
				// Notified alongside the list because the observable property is derived from it
				// and has no setter of its own.
				NotifyPropertyChanged(nameof(ObservableDBRecordSelectionList));
			}
		}

		public ObservableCollection<RecordInfo> ObservableDBRecordSelectionList
		{
			get
			{
				// A new collection is built on every read, so each notification gives bindings a
				// fresh copy; changes to that copy do not reach the underlying list.
				return new ObservableCollection<RecordInfo>(m_lstDBRecordSelection);
			}
		}

		private void DBRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Clears the selection whenever the list is shown or hidden, so no stale selection
			// remains when the user comes back to it.
			if (DBRecordListView.SelectedItem != null)
			{
				DBRecordListView.SelectedIndex = -1;
			}
		}

		private void DBRecordListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The selection is copied first so that handlers reading SelectedDBRecordItems see the
			// new state; the labels then update for the new count.
			DBRecordListUpdateSelection();
			DBRecordListUpdateButtonEnabledState();

			NotifyPropertyChanged(nameof(DeleteRecordButtonLabel));
			NotifyPropertyChanged(nameof(DeleteRecordButtonTooltip));
			NotifyPropertyChanged(nameof(ExportRecordButtonLabel));
			NotifyPropertyChanged(nameof(ExportRecordButtonTooltip));
		}

		public void DBRecordListUpdateButtonEnabledState()
		{
			// Mapping from selected count to buttons: none disables all four; one enables open,
			// delete and export; two disables open and enables delete, export and compare; three
			// or more enable only delete and export.
			if ((DBRecordListView.SelectedItems == null) || (DBRecordListView.SelectedItems.Count == 0))
			{
				OpenRecordButton.IsEnabled = false;
				DeleteRecordButton.IsEnabled = false;
				ExportRecordButton.IsEnabled = false;
				CompareRecordButton.IsEnabled = false;
			}
			else if (DBRecordListView.SelectedItems.Count == 1)
			{
				OpenRecordButton.IsEnabled = true;
				DeleteRecordButton.IsEnabled = true;
				ExportRecordButton.IsEnabled = true;
				CompareRecordButton.IsEnabled = false;
			}
			else if (DBRecordListView.SelectedItems.Count > 1)
			{
				OpenRecordButton.IsEnabled = false;
				DeleteRecordButton.IsEnabled = true;
				ExportRecordButton.IsEnabled = true;

				if (DBRecordListView.SelectedItems.Count == 2)
				{
					CompareRecordButton.IsEnabled = true;
				}
				else
				{
					CompareRecordButton.IsEnabled = false;
				}
			}
		}

		public void DBRecordListUpdateSelection()
		{
			// Refills the existing list instance in place without using the setter, so no change
			// notification is raised for SelectedDBRecordItems here.
			this.SelectedDBRecordItems.Clear();

			foreach (RecordInfo selRec in DBRecordListView.SelectedItems)
			{
				this.SelectedDBRecordItems.Add(selRec);
			}
		}

		private async void RefreshConnectionButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any running connection is stopped first, then a complete reconnect is forced;
				// this handler bypasses the shared click guard.
				VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();

				await StartConnectionView(true);
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
			}
		}

		private async Task<bool> StartConnectionView(bool bForceCompleteReconnect = false)
		{
			try
			{
				DeviceSetLabel.Visibility = Visibility.Hidden;
				DeviceSetLabel.UpdateLayout();

				// A live view always reconnects and a loaded record never does; in any other mode
				// a reconnect happens only if TryRestoreConnectionSession fails, and because of
				// short-circuiting it is called only in those other modes.
				if ((CurrentVisualizationMode == VisualizationMode.Live) ||
					((CurrentVisualizationMode != VisualizationMode.Record) && (!await TryRestoreConnectionSession())))
				{
					try
					{
						await ShowElementWaitScreen(ConnectionViewWaitScreen, GetPageStringResource("WaitScreenMsg_Connecting"));

						// Invoke with an async lambda returns that lambda's Task, and awaiting it
						// makes the visualization and IMU resets finish before the connection
						// infos are reset.
						await Application.Current?.Dispatcher?.Invoke(async () =>
						{
							await ResetCompleteVisualization(0);
							ResetIMUData();
						});

						ResetClientsConnectionInfos();

						ConnectionManager.Connection.Clients.ResetConnectionStateInfos();

						// The shared device is released from both the PlantaPress and the Setup
						// connection managers before this page connects to it.
						VisuPressApp.PlantaPress_ConnectionManager.DisconnectSharedDevice();
						VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();
					}
					catch (Exception ex)
					{
						// A failed reset is logged and does not stop the connection attempt below.
						await Logging.Logger.LogExceptionAsync("StartConnectionView(): resetting connections failed!", ex);
					}
					finally
					{
						HideElementWaitScreen(ConnectionViewWaitScreen);
					}

					// Removing before adding keeps exactly one subscription however often this
					// method runs.
					StartViewConnectionScreen.OnConnectionStageChanged -= StartViewConnectionScreen_OnConnectionStageChanged;
					StartViewConnectionScreen.OnConnectionStageChanged += StartViewConnectionScreen_OnConnectionStageChanged;

					// As for PlantaPress: a connection still running is stopped first.
					VisuPressMainWindow.SeatMat_StopDeviceConnectionOperations();
					await VisuPressMainWindow.SeatMat_VisuPressConnectMatrixSensor(ConnectionScreenType.Combined, StartViewConnectionScreen, bForceCompleteReconnect);

				}
			}
			catch (Exception ex)
			{
				HideElementWaitScreen(ConnectionViewWaitScreen);

				await Logging.Logger.LogExceptionAsync("StartConnectionView() failed!", ex);
			}
			finally
			{
				// Cleared on every exit, whether or not a reconnect was attempted.
				ReConnectDialogIsOpen = false;
			}

			// Returns false on every path, including a successful connection.
			return false;
		}

		private async void StartLiveViewButton_ClickAsync(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			bool bRes = false;

			try
			{
				StartViewPage_Visibility = Visibility.Collapsed;

				// The device set is read from the connection manager at the index the main window
				// keeps for the seat mat, which holds the currently connected device set.
				MatrixDeviceSetInfo currentDeviceSet = this.VisuPressMainWindow.ArrayConnectionManager[this.VisuPressMainWindow.SeatMat_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;

				await VisuPressMainWindow.SeatMat_DeviceConnectionsFinished(currentDeviceSet);

				HideWaitScreen();

				bRes = await ConnectionSelectionFinishedForLiveViewAsync(currentDeviceSet);
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("StartLiveViewButton_ClickAsync() failed!", ex);
			}
			finally
			{
				HideWaitScreen();

				// Any outcome other than a successful switch to the live view, including an
				// exception, brings the start page back.
				if (bRes == false)
				{
					StartViewPage_Visibility = Visibility.Visible;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		public string DownloadRecordButtonLabel
		{
			get
			{
				// DevRecordSelectionList is null only before its first assignment; until then the
				// singular label is used.
				if (DevRecordSelectionList != null)
				{
					if ((DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
					{
						return GetPageStringResource("DownloadDevRecordsButtonLabel");
					}
				}

				return GetPageStringResource("DownloadDevRecordButtonLabel");
			}
		}

		public string DownloadRecordButtonTooltip
		{
			get
			{
				if (DevRecordSelectionList != null)
				{
					if ((DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
					{
						return GetPageStringResource("DownloadDevRecordsButtonTooltip");
					}
				}

				return GetPageStringResource("DownloadDevRecordButtonTooltip");
			}
		}

		public string RemoveRecordButtonLabel
		{
			get
			{
				if (DevRecordSelectionList != null)
				{
					if ((DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
					{
						return GetPageStringResource("RemoveDevRecordsButtonLabel");
					}
				}

				return GetPageStringResource("RemoveDevRecordButtonLabel");
			}
		}

		public string RemoveRecordButtonTooltip
		{
			get
			{
				if (DevRecordSelectionList != null)
				{
					if ((DevRecordListView.SelectedItems != null) && (DevRecordListView.SelectedItems.Count > 1))
					{
						return GetPageStringResource("RemoveDevRecordsButtonTooltip");
					}
				}

				return GetPageStringResource("RemoveDevRecordButtonTooltip");
			}
		}

		private async void RefreshDevRecordListButton_Click(object sender, RoutedEventArgs e)
		{
			lock (AsyncStartViewBtnLock)
			{
				if (!SeatMat_IsAsyncStartViewBtnClickFinished)
				{
					return;
				}

				SeatMat_IsAsyncStartViewBtnClickFinished = false;
			}
			try
			{
				await LoadDevRecordList();
			}
			catch (Exception ex)
			{
				Logging.Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
			}
			finally
			{
				SeatMat_IsAsyncStartViewBtnClickFinished = true;
			}
		}

		private async Task<bool> LoadDevRecordList()
		{
			// No device list is loaded while stream data is being received, and the call returns
			// false.
			if (ConnectionManager.Measure.IsListeningForStreamData)
			{
				return false;
			}

			// A separate guard from the button guard: a load already running makes overlapping
			// calls return false immediately.
			lock (AsyncLoadDeviceRecordListLock)
			{
				if (!IsAsyncLoadDeviceRecordListFinished)
				{
					return false;
				}

				IsAsyncLoadDeviceRecordListFinished = false;
			}
			try
			{
				DevRecordSelectionList = (List<FtdiCommunication.DeviceFileInfo>)await InitDownloadRecordDataSelection();
			}
			catch (Exception ex)
			{
				await Logging.Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
			}
			finally
			{
				// Set even when the load failed, so DeviceRecordsLoaded means an attempt has
				// finished.
				DeviceRecordsLoaded = true;

				IsAsyncLoadDeviceRecordListFinished = true;
			}

			// False only if the list has never been assigned, since the setter replaces null with
			// an empty list.
			return DevRecordSelectionList != null;
		}

		public List<FtdiCommunication.DeviceFileInfo> SelectedDevRecordItems
		{
			get
			{
				return m_lstSelectedDevRecordItems;
			}
			set
			{
				m_lstSelectedDevRecordItems = value;
				NotifyPropertyChanged(nameof(SelectedDevRecordItems));
			}
		}

		public List<FtdiCommunication.DeviceFileInfo> DevRecordSelectionList
		{
			get
			{
				return m_lstDevRecordsSelection;
			}
			set
			{
				// As with the database list, null becomes an empty list, and the device list
				// buttons are re-evaluated on every assignment.
				if (value != null)
				{
					m_lstDevRecordsSelection = value;
				}
				else
				{
					m_lstDevRecordsSelection = new List<FtdiCommunication.DeviceFileInfo>();
				}

				NotifyPropertyChanged(nameof(DevRecordSelectionList));
				NotifyPropertyChanged(nameof(ObservableDevRecordSelectionList));
				DevRecordListUpdateButtonEnabledState();
			}
		}

		public ObservableCollection<FtdiCommunication.DeviceFileInfo> ObservableDevRecordSelectionList
		{
			get
			{
				// A new copy is built on every read, so bindings see the current list after each
				// notification but edits to the copy are not kept.
				return new ObservableCollection<FtdiCommunication.DeviceFileInfo>(m_lstDevRecordsSelection);
			}
		}

		#endregion StartView
	}
}
