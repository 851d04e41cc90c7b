using FtdiCommunication;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.AppWindow;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Messung.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin
    {
        #region Start View

        private async void CompareRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Only one start-view button action may run at a time; a click that arrives while
            // another is in progress is ignored. The lock guards only the check-and-set of the
            // flag, and the flag is reset in finally once the awaited work ends.
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                // Comparing requires exactly two selected items. Any other count does nothing
                // without a message.
                if (DBRecordListView.SelectedItems != null && DBRecordListView.SelectedItems.Count == 2)
                {
                    await CompareRecordsAsync(SelectedDBRecordItems);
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

        private async Task<bool> CompareRecordsAsync(List<RecordInfo> selectedItems)
        {
            try
            {
                if (selectedItems != null)
                {
                    if (selectedItems.Count == 2)
                    {
                        await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_LoadingRecord"));

                        // This flag is set before the comparison starts; StartComparision resets it,
                        // and the catch below does so on failure.
                        VisuPressApp.IsComparisionModeStarting = true;

                        RecordInfoCore oldRecInfoCore = await RecordInfo.ToCore(selectedItems[0]);
                        RecordInfoCore newRecInfoCore = await RecordInfo.ToCore(selectedItems[1]);
                        // The comparison always receives the record with the later original
                        // timestamp first, and that newer record is the one opened. Both
                        // timestamps must have values, otherwise .Value throws and the method
                        // returns false.
                        if ((oldRecInfoCore.OriginalTimeStamp).Value < newRecInfoCore.OriginalTimeStamp.Value)
                        {
                            VisuPressApp.StartComparision(CurrentMasterData.Id, newRecInfoCore, oldRecInfoCore);

                            RecordInfo recordInfo = await RecordInfo.FromCore(newRecInfoCore);
                            await OpenRecordAsync(recordInfo);
                        }
                        else
                        {
                            VisuPressApp.StartComparision(CurrentMasterData.Id, oldRecInfoCore, newRecInfoCore);

                            RecordInfo recordInfo = await RecordInfo.FromCore(oldRecInfoCore);
                            await OpenRecordAsync(recordInfo);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenSelectedRecordAsync() failed!", ex);
                VisuPressApp.IsComparisionModeStarting = false;
                HideWaitScreen();
            }
            return false;
        }

        public string DeleteRecordButtonLabel
        {
            get
            {
                if (DBRecordListView.SelectedItems != null && DBRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("DeleteRecordsButtonLabel");
                }
                else
                {
                    return GetPageStringResource("DeleteRecordButtonLabel");
                }
            }
        }
        public string DeleteRecordButtonTooltip
        {
            get
            {
                // The count is read without a null check on SelectedItems. The null test here is
                // against the list itself.
                if (DBRecordSelectionList != null && DBRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("DeleteRecordsButtonTooltip");
                }
                else
                {
                    return GetPageStringResource("DeleteRecordButtonTooltip");
                }
            }
        }

        private async void DeleteRecordButton_ClickAsync(object sender, System.Windows.RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await await Dispatcher.InvokeAsync(async () =>
                {
                    // The delete action shows its wait screen on the database-list control.
                    // Afterwards the list is reloaded so that deleted records disappear.
                    RecordListWaitScreenCtrl = DBRecordListWaitScreen;

                    await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Delete);

                    await LoadDBRecordList();
                }, DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                Logger.LogException("DeleteRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        public string ExportRecordButtonLabel
        {
            get
            {
                if (DBRecordListView.SelectedItems != null && DBRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("ExportRecordsButtonLabel");
                }
                else
                {
                    return GetPageStringResource("ExportRecordButtonLabel");
                }
            }
        }
        public string ExportRecordButtonTooltip
        {
            get
            {
                if (DBRecordListView.SelectedItems != null && DBRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("ExportRecordsButtonTooltip");
                }
                else
                {
                    return GetPageStringResource("ExportRecordButtonTooltip");
                }
            }
        }
        private async void ExportRecordButton_ClickAsync(object sender, System.Windows.RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                if (DBRecordListView.SelectedItem != null)
                {
                    await await Dispatcher.InvokeAsync(async () =>
                    {
                        StartViewPage_Visibility = Visibility.Visible;

                        await RecordSelectionFinished(SelectedDBRecordItems, RecordSelectionScreenAction.Export);
                    }, DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ExportRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }


        private async void RefreshDBRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await LoadDBRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("RefreshDBRecordListButton_Click() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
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
                NotifyPropertyChanged("SelectedDBRecordItems");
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
                // A null value is stored as an empty list, so the observable wrapper never
                // receives null.
                if (value != null)
                {
                    m_lstDBRecordSelection = value;
                }
                else
                {
                    m_lstDBRecordSelection = new List<RecordInfo>();
                }
                NotifyPropertyChanged("DBRecordSelectionList");

                NotifyPropertyChanged("ObservableDBRecordSelectionList");
            }
        }
        /// <summary>
        /// A new collection is built on every read, so bindings see a snapshot. They must be
        /// notified after DBRecordSelectionList changes.
        /// </summary>
        public ObservableCollection<RecordInfo> ObservableDBRecordSelectionList => new ObservableCollection<RecordInfo>(m_lstDBRecordSelection);

        private void DBRecordListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DBRecordListView.SelectedItem != null)
            {
                // The selection is cleared whenever visibility changes in either direction, so a
                // returning list starts with nothing selected.
                DBRecordListView.SelectedIndex = -1;
            }
        }

        private void DBRecordListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DBRecordListUpdateSelection();
            DBRecordListUpdateButtonEnabledState();

            NotifyPropertyChanged("DeleteRecordButtonLabel");
            NotifyPropertyChanged("DeleteRecordButtonTooltip");
            NotifyPropertyChanged("ExportRecordButtonLabel");
            NotifyPropertyChanged("ExportRecordButtonTooltip");
        }

        /// <summary>
        /// Open needs exactly one selected item, compare exactly two, and delete and export at
        /// least one.
        /// </summary>
        public void DBRecordListUpdateButtonEnabledState()
        {
            if (DBRecordListView.SelectedItems == null || DBRecordListView.SelectedItems.Count == 0)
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


        /// <summary>
        /// The selected-items list is modified in place, so any holder of the same reference sees
        /// the new selection.
        /// </summary>
        public void DBRecordListUpdateSelection()
        {
            SelectedDBRecordItems.Clear();
            foreach (RecordInfo item in DBRecordListView.SelectedItems)
            {
                SelectedDBRecordItems.Add(item);
            }
        }

        #region Connection

        private async void RefreshConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                await StartConnectionView(true);
            }
            catch (Exception ex)
            {
                Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
            }
        }

        private async Task<bool> StartConnectionView(bool bForceCompleteReconnect = false)
        {
            try
            {
                DeviceSetLabel.Visibility = Visibility.Collapsed;
                DeviceSetLabel.UpdateLayout();
                // The connections are reset and rebuilt in live mode. In any other mode but
                // Record they are reset only when restoring the previous session fails. In Record
                // mode nothing is done.
                if (CurrentVisualizationMode == VisualizationMode.Live ||
                    (CurrentVisualizationMode != VisualizationMode.Record &&
                    !await TryRestoreConnectionSession(false)))
                {
                    try
                    {
                        await ShowElementWaitScreen(
                            ConnectionViewWaitScreen,
                            GetPageStringResource("WaitScreenMsg_Connecting"));

                        await Application.Current?.Dispatcher?.Invoke(async () =>
                        {
                            await ResetCompleteVisualization();

                            ResetIMUData();
                        });

                        ResetClientsConnectionInfos();

                        ConnectionManager.Connection.Clients.ResetConnectionStateInfos();

                        VisuPressApp.SeatMat_ConnectionManager.DisconnectSharedDevice();
                        VisuPressApp.Setup_ConnectionManager.DisconnectSharedDevice();
                    }
                    catch (Exception ex)
                    {
                        await Logger.LogExceptionAsync("StartConnectionView(): resetting connections failed!", ex);
                    }
                    finally
                    {
                        HideElementWaitScreen(ConnectionViewWaitScreen);
                    }

                    // Removing the handler before adding it keeps repeated calls from subscribing
                    // the same handler twice.
                    StartViewConnectionScreen.OnConnectionStageChanged -= StartViewConnectionScreen_OnConnectionStageChanged;
                    StartViewConnectionScreen.OnConnectionStageChanged += StartViewConnectionScreen_OnConnectionStageChanged;

                    // A connection still running (e.g. after a record was opened from the history)
                    // is stopped first; the connection automat starts only on a closed connection.
                    VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                    await VisuPressMainWindow.ShowConnections(ConnectionScreenType.Combined, StartViewConnectionScreen, bForceCompleteReconnect);

                    
                }                
            }
            catch (Exception ex)
            {
                HideElementWaitScreen(ConnectionViewWaitScreen);
                await Logger.LogExceptionAsync("StartConnectionView() failed!", ex);
            }
            finally
            {
                ReConnectDialogIsOpen = false;
            }
            // Every path returns false; the result does not report whether connecting succeeded.
            return false;
        }

        private async void StartViewConnectionScreen_OnConnectionStageChanged(object sender, ConnectionStages eConnectionStage, int nConnectedClients, int nConnectedSensors)
        {
            try
            {
                // In demo mode connection stage changes are ignored.
                if (DemoMode.DemoModeIsActive)
                {
                    return;
                }

                // The stage handling itself runs in the handler without sender.
                StartViewConnectionScreen_OnConnectionStageChanged(eConnectionStage, nConnectedClients, nConnectedSensors);
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("StartViewConnectionScreen_OnConnectionStageChanged() failed! ", ex);
            }
        }
        #endregion

        
        private async void StartLiveViewButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            // If the live view does not start, or the attempt throws, the start view is shown
            // again.
            bool bRes = false;
            try
            {
                StartViewPage_Visibility = Visibility.Collapsed;

                MatrixDeviceSetInfo currentDeviceSet = VisuPressMainWindow.ArrayConnectionManager[VisuPressMainWindow.PlantaPress_ConnectionManagerIdx].Connection.CurrentConnectedDeviceSet;
                await VisuPressMainWindow.PlantaPress_DeviceConnectionsFinished(currentDeviceSet);

                HideWaitScreen(false);

                bRes = await ConnectionSelectionFinishedForLiveViewAsync(currentDeviceSet);
            }
            catch (Exception ex)
            {
                Logger.LogException("StartLiveViewButton_ClickAsync() failed!", ex);
            }
            finally
            {
                HideWaitScreen(false);
                if (bRes == false)
                {
                    StartViewPage_Visibility = Visibility.Visible;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }
        public string DownloadRecordButtonLabel
        {
            get
            {
                if (DevRecordSelectionList != null && DevRecordListView.SelectedItems != null && DevRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("DownloadDevRecordsButtonLabel");
                }
                else
                {
                    return GetPageStringResource("DownloadDevRecordButtonLabel");
                }
            }
        }
        public string DownloadRecordButtonTooltip
        {
            get
            {
                if (DevRecordSelectionList != null && DevRecordListView.SelectedItems != null && DevRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("DownloadDevRecordsButtonTooltip");
                }
                else
                {
                    return GetPageStringResource("DownloadDevRecordButtonTooltip");
                }
            }
        }

        private async void DownloadRecordButton_ClickAsync(object sender, System.Windows.RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            // The busy state is taken only after the guard above, so the early return leaves it
            // alone; the finally block clears it only if this call acquired it.
            bool bStatus = StatusMessageBar.TrySetBusy();
            try
            {
                StartViewPage_Visibility = Visibility.Visible;
                await ShowWaitScreen(Properties.VisuPressMainWindow.WaitScreenMsg_HandleDownload);
                VisuPressMainWindow.PlantaPress_StopDeviceConnectionOperations();
                if (await PrepareForRecordDownloadAsync())
                {
                    await SelectionFinishedForDownload(SelectedDevRecordItems, FileSelectionResultType.Load);
                }
                await LoadDBRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("DownloadRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                if (bStatus)
                {
                    StatusMessageBar.Clear();
                }

                HideWaitScreen(false);

                StartViewPage_Visibility = Visibility.Visible;
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }
        public string RemoveRecordButtonLabel
        {
            get
            {
                if (DevRecordSelectionList != null && DevRecordListView.SelectedItems != null && DevRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("RemoveDevRecordsButtonLabel");
                }
                else
                {
                    return GetPageStringResource("RemoveDevRecordButtonLabel");
                }
            }
        }
        public string RemoveRecordButtonTooltip
        {
            get
            {
                if (DevRecordSelectionList != null && DevRecordListView.SelectedItems != null && DevRecordListView.SelectedItems.Count > 1)
                {
                    return GetPageStringResource("RemoveDevRecordsButtonTooltip");
                }
                else
                {
                    return GetPageStringResource("RemoveDevRecordButtonTooltip");
                }
            }
        }

        private async void RefreshDevRecordListButton_Click(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!PlantaPress_IsAsyncStartViewBtnClickFinished)
                {
                    return;
                }

                PlantaPress_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                await LoadDevRecordList();
            }
            catch (Exception ex)
            {
                Logger.LogException("RemoveRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                PlantaPress_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        private async Task<bool> LoadDevRecordList()
        {
            // The device list is not read while stream data is being received. The list then stays
            // as it was and false is returned.
            if (ConnectionManager.Measure.IsListeningForStreamData)
            {
                return false;
            }
            // Overlapping loads are rejected instead of queued; a second caller gets false at
            // once.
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
                try
                {
                    DevRecordSelectionList = (List<DeviceFileInfo>)await InitDownloadRecordDataSelection();
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("PlayModeButton_ClickAsync(...) failed! ", ex);
                }
            }
            finally
            {
                // The device records count as loaded even when reading them failed.
                DeviceRecordsLoaded = true;
                IsAsyncLoadDeviceRecordListFinished = true;
            }

            // The setter replaces null with an empty list, so this result is true whenever the
            // method gets this far.
            return DevRecordSelectionList != null;
        }

        public List<DeviceFileInfo> SelectedDevRecordItems
        {
            get
            {
                return m_lstSelectedDevRecordItems;
            }
            set
            {
                m_lstSelectedDevRecordItems = value;
                NotifyPropertyChanged("SelectedDevRecordItems");
            }
        }

        public List<DeviceFileInfo> DevRecordSelectionList
        {
            get
            {
                return m_lstDevRecordsSelection;
            }
            set
            {
                if (value != null)
                {
                    m_lstDevRecordsSelection = value;
                }
                else
                {
                    m_lstDevRecordsSelection = new List<DeviceFileInfo>();
                }
                NotifyPropertyChanged("DevRecordSelectionList");

                NotifyPropertyChanged("ObservableDevRecordSelectionList");

                // Set the Button Properties
                DevRecordListUpdateButtonEnabledState();
            }
        }
        public ObservableCollection<DeviceFileInfo> ObservableDevRecordSelectionList => new ObservableCollection<DeviceFileInfo>(m_lstDevRecordsSelection);

        private void DevRecordListView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                NotifyPropertyChanged("SelectedDevRecordItems");
                if (DevRecordListView.SelectedItem != null)
                {
                    DevRecordListView.SelectedIndex = -1;
                }
                if (DevRecordListView.SelectedItems.Count == 0)
                {
                    RemoveRecordButton.IsEnabled = false;
                    DownloadRecordButton.IsEnabled = false;
                }
            }
        }

        private void DevRecordListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DevRecordListUpdateSelection();
            DevRecordListUpdateButtonEnabledState();

            NotifyPropertyChanged("DownloadRecordButtonLabel");
            NotifyPropertyChanged("DownloadRecordButtonTooltip");
            NotifyPropertyChanged("RemoveRecordButtonLabel");
            NotifyPropertyChanged("RemoveRecordButtonTooltip");
        }

        public void DevRecordListUpdateButtonEnabledState()
        {
            string currentMasterDataId = (Application.Current as VisuPressApp).CurrentMasterDataCollection.ActiveDataId.ToString();
            if (DevRecordListView.SelectedItems == null || DevRecordListView.SelectedItems.Count == 0)
            {
                RemoveRecordButton.IsEnabled = false;
                DownloadRecordButton.IsEnabled = false;
            }
            else
            {
                // Download is blocked when any selected file is a seat-mat file, or a plate file
                // whose master-data id does not contain the current one. System files never
                // block it. Remove stays enabled for any selection that is not empty.
                bool bAnyProbandNoMatching = false;
                foreach (var item in DevRecordListView.SelectedItems)
                {
                    if (item is PlantaPressDeviceFile plantaPressDeviceFile)
                    {
                        if (!(item is PlantaPressSystemFile) && !plantaPressDeviceFile.MasterDataId.Contains(currentMasterDataId))
                        {
                            bAnyProbandNoMatching = true;
                        }
                    }
                    else if (item is SeatMatDeviceFile)
                    {
                        bAnyProbandNoMatching = true;
                    }
                }

                if (bAnyProbandNoMatching)
                {
                    RemoveRecordButton.IsEnabled = true;
                    DownloadRecordButton.IsEnabled = false;
                }
                else
                {
                    RemoveRecordButton.IsEnabled = true;
                    DownloadRecordButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Only plate and seat-mat device files are taken into the selection; other item types are
        /// skipped.
        /// </summary>
        public void DevRecordListUpdateSelection()
        {
            SelectedDevRecordItems.Clear();
            foreach (var item in DevRecordListView.SelectedItems)
            {
                if (item is PlantaPressDeviceFile)
                {
                    SelectedDevRecordItems.Add(item as PlantaPressDeviceFile);
                }
                else if (item is SeatMatDeviceFile)
                {
                    SelectedDevRecordItems.Add(item as SeatMatDeviceFile);
                }
            }
        }

        private void DevHeadlineGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the headline moves focus to the first row, if that row has been generated,
            // so that keyboard handling lands in the list.
            if (DevRecordListView.ItemContainerGenerator.ContainerFromIndex(0) is ListViewItem container)
            {
                container.Focus();
            }
        }
        /// <summary>
        /// simulate disabling of SelectAll Event ( <Ctrl> + <A> )
        /// </summary>
        private bool IsAnyDevRecordSelected
        {
            get
            {
                if (DevRecordListView.SelectedItems == null)
                {
                    return false;
                }
                else if (DevRecordListView.SelectedItems.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        private async void DevRecordListView_KeyDownAsync(object sender, KeyEventArgs e)
        {
            try
            {
                // Ctrl+A toggles: with any row selected it clears the selection, otherwise it
                // selects all rows.
                if (e.Key == Key.A && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    if (IsAnyDevRecordSelected)
                    {
                        DevRecordListView.SelectedItem = null;
                    }
                    else
                    {
                        DevRecordListView.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("DevRecordListView_KeyDownAsync() failed!", ex);
            }
        }
        #endregion

        /// <summary>
        /// Builds the raw and tared analysis of the current frame for each sensor connection. A
        /// client already computed is skipped; SetPlayerToFrame resets the cached arrays for every
        /// frame it is given, as loading and closing a record do.
        /// </summary>
        private async Task<bool> CalculateCurrentSelectionStatistic()
        {
            if (CurrentDataRecord == null)
            {
                return false;
            }
            try
            {
                int nFrameIdx = 0;
                // Integer division of the visualization count by the number of sensor connections.
                // Example: 8 views and 2 connections give 4 lines, of which only index 0 holds the
                // frame; the rest stay empty arrays.
                int nLineCapacity = (int)(VizViewSingleton.VisualizationCount / CurrentDataRecord.DeviceSetInfo.SensorConnectionCount);
                #region calculate sensor analysis for current selected frame RAW
                if (m_Analyse_CurrentlySelectedFrameRaw == null)
                {
                    m_Analyse_CurrentlySelectedFrameRaw = new MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameRaw != null && m_Analyse_CurrentlySelectedFrameRaw.Length > 0)
                {
                    for (int nClient = 0; nClient < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; nClient++)
                    {
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(nClient) &&
                            m_Analyse_CurrentlySelectedFrameRaw[nClient] == null &&
                            m_arrClientsFrameSensorValueLine[nClient] != null)
                        {
                            float[] frameValues = m_arrClientsFrameSensorValueLine[nClient][CurrentFrame];

                            float[][] lineValues = ArrayHelper.CreateAndInitArray<float[]>(nLineCapacity, new float[0]);
                            lineValues[nFrameIdx] = frameValues;

                            m_Analyse_CurrentlySelectedFrameRaw[nClient] =
                                new MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame(
                                    lineValues,
                                    CurrentDataRecord.MinNmScale,
                                    CurrentDataRecord.MaxNmScale);
                        }
                    }
                }
                #endregion
                #region calculate sensor analysis for current selected frame TARED
                if (m_Analyse_CurrentlySelectedFrameTared == null)
                {
                    m_Analyse_CurrentlySelectedFrameTared = new MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame[CurrentDataRecord.DeviceSetInfo.SensorConnectionCount];
                }
                if (m_Analyse_CurrentlySelectedFrameTared != null && m_Analyse_CurrentlySelectedFrameTared.Length > 0)
                {
                    for (int nClient = 0; nClient < CurrentDataRecord.DeviceSetInfo.SensorConnectionCount; nClient++)
                    {
                        if (CurrentDeviceSetInfo.IsSensorDataDefined(nClient) &&
                            m_Analyse_CurrentlySelectedFrameTared[nClient] == null &&
                            m_arrClientsFrameSensorValueLine[nClient] != null)
                        {
                            // Negative values are filtered out of both the frame and the tare
                            // thresholds before taring.
                            float[] frameValues = ArrayHelper.FilterNegativeValues<float>(m_arrClientsFrameSensorValueLine[nClient][CurrentFrame]);
                            float[] thresholdValues = ArrayHelper.FilterNegativeValues<float>(CurrentDataRecord.SensorThresholdParameters[nClient].TaraThresholds);

                            // The threshold set is sized from the filtered thresholds, so its
                            // length can differ from the unfiltered sensor count.
                            SensorThresholdParameters sensorThresholdParameters = new SensorThresholdParameters((uint)thresholdValues.Length);
                            sensorThresholdParameters.SetTaraThresholds(thresholdValues, false);

                            float[] taredValues = sensorThresholdParameters.TaraSensorValues(frameValues);

                            float[][] lineValues = ArrayHelper.CreateAndInitArray<float[]>(nLineCapacity, new float[0]);
                            lineValues[nFrameIdx] = taredValues;

                            m_Analyse_CurrentlySelectedFrameTared[nClient] =
                                new MeasuringComponents.Pressure.MatrixSensor.MatrixSensorsAnalyseFrame(
                                    lineValues,
                                    CurrentDataRecord.MinNmScale,
                                    CurrentDataRecord.MaxNmScale);
                        }
                    }
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Error: CalculateCurrentSelectionStatistic() failed!", ex);
            }
            return false;
        }

        MatrixSensorDataRecordBase ISupportRecordDataOperationPlugin.CurrentRecordData => CurrentDataRecord;

        HumanPatientData ISupportMasterDataOperationPlugin.CurrentMasterData => CurrentMasterData;
    }
}
