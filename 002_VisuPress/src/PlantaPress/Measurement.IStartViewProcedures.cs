using Helpers;
using MeasuringComponents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase
    {
        /// <summary>
        /// In order to make the page useful for printing visualizations:
        /// Define it NEVER should react on ui button clicks outside of the page - thus it must be a kind of "inactive" in case of "player", 
        /// Define a callback that is handled in the measurement page only in case it is showing the "start view" mode
        /// </summary>
        public bool UseMeasurementStartView
        {
            get
            {
                return Properties.Settings.Default.UseMeasurementStartView;
            }
        }

        /// <summary>
        /// Getter for dependent UI property
        /// </summary>
        public Visibility CloseRecordButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView && (PlayControlVisibility == Visibility.Visible))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility CloseLiveViewButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView && (StartViewPage_Visibility != Visibility.Visible) && ((LiveControlVisibility == Visibility.Visible) || (CurrentVisualizationMode == VisualizationMode.None && StartViewPage_Visibility != Visibility.Visible)))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility MoreButtonVisibility
        {
            get
            {
                if (UseMeasurementStartView && (StartViewPage_Visibility == Visibility.Visible))
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// True in case all records on the control unit have been loaded successfully after a reconnect
        /// </summary>
        public bool DeviceRecordsLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Managed the start view and the connections dependency
        /// </summary>
        /// <returns></returns>
        private async Task<bool> InitStartView()
        {
            CmdCloseLiveViewButton_IsEnabled = false;

            //Force disable the DB buttons
            OpenRecordButton.IsEnabled = false;
            DeleteRecordButton.IsEnabled = false;
            ExportRecordButton.IsEnabled = false;
            RemoveRecordButton.IsEnabled = false;
            DownloadRecordButton.IsEnabled = false;

            StartLiveViewButton.IsEnabled = false;
            RefreshDevRecordListButton.IsEnabled = false;

            // Clears the busy flag, so start-view clicks are accepted once the view is ready.
            PlantaPress_IsAsyncStartViewBtnClickFinished = true;

            //Prepare for connection start - always set to record mode!
            StartViewConnectionScreen.ScreenHeaderText = Properties.VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
            StartViewConnectionScreen.RSSIFlag_Visibility = Visibility.Visible;
            StartViewConnectionScreen.SOCIFlag_Visibility = Visibility.Visible;

            // In comparison mode, a ReferenceRecording instance does not show the start view;
            // every other instance does.
            if (this.VisuPressApp.IsComparisionModeRunning)
            {
                if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.ReferenceRecording)
                {
                    this.StartViewPage_Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.StartViewPage_Visibility = Visibility.Visible;
                }
            }
            else
            {
                this.StartViewPage_Visibility = Visibility.Visible;
            }
            NotifyPropertyChanged("CloseLiveViewButtonVisibility");

            DeviceRecordsLoaded = false;
            // The connection view is started on the dispatcher; it searches for the devices (until
            // they are found or the search is stopped) while the record list is loaded.
            await Dispatcher.InvokeAsync<Task<bool>>(async () =>
            {
                return await this.StartConnectionView(false);
            });
            await LoadDBRecordList();
            NotifyPropertyChanged("DBHeadlineText");
            return true;
        }

        /// <summary>
        /// Loads the record list of the data base
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadDBRecordList()
        {
            bool bLoadSuccess = await InitRecordList(true, DBRecordListWaitScreen);
            // The list is assigned even when loading failed; only the return value reports that
            // failure.
            this.DBRecordSelectionList = (List<RecordInfo>)RecordSelectionInit();
            return (bLoadSuccess && (DBRecordSelectionList != null));
        }

        /// <summary>
        /// Getter for dependent UI property
        /// </summary>
        public string DBHeadlineText
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return string.Format(this.GetPageStringResource("DBHeadlineText"), CurrentMasterData.MasterDataFullDisplayString);
                }
                // Without master data, "???" fills the placeholder, so the format string always
                // gets an argument.
                return string.Format(this.GetPageStringResource("DBHeadlineText"), "???");
            }
        }

        private async Task<bool> OpenRecordAsync(RecordInfo selectedItem)
        {
            try
            {
                if (selectedItem != null)
                {
                    await ShowWaitScreen(this.GetPageStringResource("WaitScreenMsg_LoadingRecord"));
                    // Device connection operations are stopped in the background and not awaited,
                    // so opening the record can go on at the same time.
                    Task.Run(() =>
                    {
                        this.VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                    });
                    await await Dispatcher.InvokeAsync<Task<bool>>(async () =>
                    {
                        StartViewPage_Visibility = Visibility.Collapsed;
                        return await RecordSelectionFinished(selectedItem, RecordSelectionScreenAction.Open);
                    });
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
            }
            return false;
        }

        /// <summary>
        /// Focuses the first item so that keyboard handling, such as Ctrl+A, works after a click on
        /// the grid.
        /// </summary>
        private void DBRecordListGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DBRecordListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem)?.Focus();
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

        private async void DBRecordListView_KeyDownAsync(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    // Return opens the focused list item the key came from, not the current selection.
                    RecordInfo selectedItem = (e.OriginalSource as ListViewItem).Content as RecordInfo;
                    await OpenRecordAsync(selectedItem);
                }
                else if (e.Key == Key.A)
                {
                    // With any selection present, Ctrl+A clears it; with none, it selects all.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (IsAnyDBRecordSelected)
                        {
                            DBRecordListView.SelectedItem = null;
                            return;
                        }
                        DBRecordListView.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("DBRecordListView_KeyDownAsync() failed!", ex);
            }
        }

        private async void ItemDoubleClickAsync(object sender, MouseButtonEventArgs e)
        {
            // The lock only guards the test-and-set of the busy flag, so a second double-click or
            // button press is ignored while a record is being opened.
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                    return;
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                RecordInfo selectedItem = (sender as ListViewItem).Content as RecordInfo;
                await OpenRecordAsync(selectedItem);
            }
            catch (Exception ex)
            {
                Logger.LogException("ItemDoubleClickAsync() failed!", ex);
            }
            finally
            {
                // The busy flag is reset even when opening fails, so the start view keeps
                // accepting clicks.
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        private async void OpenRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                    return;
                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                if (DBRecordListView.SelectedItem != null)
                {
                    RecordInfo item = DBRecordListView.SelectedItem as RecordInfo;
                    await OpenRecordAsync(item);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }
    }

    public partial class Measurement : PlantaPressPageBase
    {
        /// <summary>
        /// Blocks further changes of the wait screen until the minimum display time has passed
        /// </summary>
        /// <param name="minimumDisplayTimeInMS"></param>
        private void WaitUntilElementWaitScreenIsShownLongEnough(int minimumDisplayTimeInMS = 0)
        {
            // Without a minimum time, the handle is signalled right away, so waiting callers are
            // released.
            if (minimumDisplayTimeInMS <= 0)
            {
                WaitforFinishShowingElementWaitScreen.Set();
                return;
            }
            WaitforFinishShowingElementWaitScreen.Reset();

            //dispatch new task in thread pool which wait until the minimum display time is passed
            Helpers.WaitBeforeSignalEvent waitBeforeSignalTask = new Helpers.WaitBeforeSignalEvent(WaitforFinishShowingElementWaitScreen, minimumDisplayTimeInMS);
            // The handle is signalled again on the thread pool once the minimum time has passed;
            // until then, show, change and hide calls block.
            Task.Run(() => waitBeforeSignalTask.StartWaiting());
        }

        //!HINT: This API call can be done from outside without dispatching (success) or from inside with dispatching (success)
        public async Task ShowElementWaitScreen(Talmevio.AppConstructionKit.AppControls.WaitScreenCtrl waitScreenCtrl, string msgToDisplay = "", int minimumDisplayTimeInMS = 0, Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort abortCallback = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // As in ChangeElementWaitScreenMessage, the lock is taken on the UI thread inside
                // the dispatcher call, so a worker never holds it while waiting on the dispatcher.
                // It blocks until any earlier minimum display time has passed.
                lock (m_ElementWaitScreenLock)
                {
                    WaitforFinishShowingElementWaitScreen.WaitOne();
                    if (waitScreenCtrl != null)
                    {
                        waitScreenCtrl.AbortCallback = abortCallback;
                        waitScreenCtrl.Visibility = Visibility.Visible;
                        waitScreenCtrl.IsActive = true;
                        waitScreenCtrl.Message = msgToDisplay;
                        WaitUntilElementWaitScreenIsShownLongEnough(minimumDisplayTimeInMS);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.DataBind);
            // The short delay gives the dispatcher time to render the overlay before the caller
            // goes on.
            await Task.Delay(50);
        }

        //!HINT: This API call can be done from outside without dispatching (success) or from inside with dispatching (success)
        public async Task ChangeElementWaitScreenMessage(Talmevio.AppConstructionKit.AppControls.WaitScreenCtrl waitScreenCtrl, string msgToDisplay, int minimumDisplayTimeInMS = 0, Talmevio.AppConstructionKit.AppControls.NotifyWaitScreenAbort abortCallback = null)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                lock (m_ElementWaitScreenLock)
                {
                    // This waits on the UI thread, so the UI stays frozen while an earlier minimum
                    // display time is still running.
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
        /// Hides the given wait screen after its minimum display time has passed.
        /// </summary>
        /// <param name="ignoreMinimumDisplayTime">
        /// In some special cases the minimum display time needs to be overwritten, e.g. when the start screen fails on startup and
        /// the User just wants to exit the app but could not because the start screen was not displayed long enough
        /// </param>
        public void HideElementWaitScreen(Talmevio.AppConstructionKit.AppControls.WaitScreenCtrl waitScreenCtrl, bool ignoreMinimumDisplayTime = false)
        {
            // A hide of the same wait screen already under way makes later calls for it return at
            // once, so a hide coming just after a new show can be dropped.
            if (m_ElementWaitScreenCtrlBeingHidden == waitScreenCtrl)
            {
                return;
            }

            lock (m_HideElementWaitScreenLock)
            {
                m_ElementWaitScreenCtrlBeingHidden = waitScreenCtrl;
            }

            try
            {
                if (!ignoreMinimumDisplayTime)
                {
                    //Wait for early minimum display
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
                Logger.LogException("HideWaitScreen() failed!", ex);
            }
            finally
            {
                // The flag is cleared in finally, so a failed hide does not block all later hides.
                m_ElementWaitScreenCtrlBeingHidden = null;
            }
        }

    }
}
