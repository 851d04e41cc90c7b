/*
 * Lets the user open, edit, close and remove live markers for a measurement, and writes them to
 * and reads them from per-device files. Selecting a list entry runs a height animation and opens
 * that item for editing. When the item loses focus, is closed or is removed, UpdateLiveMarkerList
 * writes the in-memory list to one file per connected device, named after that device's record
 * timestamp. RestoreLiveMarker later reads those files for a loaded record and merges the entries
 * into its remark list as live markers. ActiveLiveMarkerItem, ActiveLiveMarkerListViewItem and the
 * two storyboards are state shared by these steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Threading.Tasks;
using Helpers;
using Helpers.Extensions;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPress.Serializing;

namespace VisuPress.PlantaPress
{
    public partial class Measurement
    {
        #region Properties

        public ObservableCollection<LiveMarkerItem> LiveMarkerList
        {
            // Each read returns a new collection copied from m_LiveMarkerList, so changes made to
            // the returned collection never reach the backing list; callers raise
            // NotifyPropertyChanged("LiveMarkerList") so that bindings read it again.
            get { return new ObservableCollection<LiveMarkerItem>(m_LiveMarkerList); }
        }

        public ListViewItem ActiveLiveMarkerListViewItem
        {
            get { return m_ActiveLiveMarkerListViewItem; }
            set
            {
                m_ActiveLiveMarkerListViewItem = value;
                NotifyPropertyChanged("ActiveLiveMarkerListViewItem");
            }
        }

        public LiveMarkerItem ActiveLiveMarkerItem
        {
            get { return m_ActiveLiveMarkerItem; }
            set
            {
                m_ActiveLiveMarkerItem = value;
                NotifyPropertyChanged("ActiveLiveMarkerItem");
            }
        }

        private void UndoLiveMarkerChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo act on ActiveRemarkTextBox, not on ActiveLiveMarkerTextBox; with no
            // remark text box set, the click does nothing.
            if (ActiveRemarkTextBox != null)
            {
                // Focus goes back to the text box after the command, so further typing goes on in
                // the same editor.
                ApplicationCommands.Undo.Execute(null, ActiveRemarkTextBox);
                ActiveRemarkTextBox.Focus();
            }
        }

        private void RedoLiveMarkerChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox != null)
            {
                ApplicationCommands.Redo.Execute(null, ActiveRemarkTextBox);
                ActiveRemarkTextBox.Focus();
            }
        }

        public bool IsLiveMarkerUndoButtonEnabled
        {
            get
            {
                // Both enabled checks need the same ActiveRemarkTextBox as the click handlers, so
                // a button is never enabled for a box its click would skip.
                return ActiveRemarkTextBox != null && ApplicationCommands.Undo.CanExecute(null, ActiveRemarkTextBox);
            }
        }

        public bool IsLiveMarkerRedoButtonEnabled
        {
            get
            {
                return ActiveRemarkTextBox != null && ApplicationCommands.Redo.CanExecute(null, ActiveRemarkTextBox);
            }
        }

        public int LiveMarkerCharacterCounter
        {
            get
            {
                // Gives the number of characters still left. For example, with a limit of 200 and
                // 35 typed characters the counter shows 165; with no live marker text box yet it
                // shows the full limit.
                if (ActiveLiveMarkerTextBox != null)
                {
                    return MarkerCharacterLimit - ActiveLiveMarkerTextBox.Text.Length;
                }
                else
                {
                    return MarkerCharacterLimit;
                }
            }
        }

        #endregion

        #region EventHandler

        #region ListView

        private void LiveMarkerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The box that raised the event becomes the active one, so the counter and the
            // undo/redo state below are read from the box the user is typing in.
            ActiveLiveMarkerTextBox = (TextBox) sender;
            NotifyPropertyChanged("LiveMarkerCharacterCounter");
            NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");
        }

        private async void LiveMarker_LostFocus(object sender, RoutedEventArgs e)
        {
            // The exact type is compared, so LostFocus events bubbling up from other controls,
            // including TextBox subclasses, are ignored.
            if (!sender.GetType().Equals(typeof(TextBox))) return;

            // Saves only while an item is open for editing; a failed save is only logged and the
            // focus change goes on.
            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                if (!await UpdateLiveMarkerList())
                {
                    Logger.LogError("UpdateLiveMarkerItem(...) failed!");
                }
            }
        }

        private async void LiveMarkerItemClose_Clicked(object sender, RoutedEventArgs e)
        {
            // The open item is saved before it is closed, so text typed just before closing is
            // kept. The close still runs if the save fails.
            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                if (!await UpdateLiveMarkerList())
                {
                    Logger.LogError("UpdateLiveMarkerItem(...) failed!");
                }
            }

            CloseLiveMarkerItem(ActiveLiveMarkerListViewItem);
            UpdateLiveMarkerListVisibility();
        }

        private async void LiveMarkerItemRemove_Clicked(object sender, RoutedEventArgs e)
        {
            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                // The object initializer runs after the constructor, so the dialog shows Yes/No
                // with a question icon and Yes as the default, not the OK button passed in.
                MessageDialog msgBoxOverwrite = new MessageDialog(
                    String.Format(
                        GetPageStringResource("QueryRemoveLiveMarkerDialogText"),
                        ActiveLiveMarkerItem.CreationDateTimeString,
                        ActiveLiveMarkerItem.LastChangedDateTimeString),
                    GetPageStringResource("QueryRemoveLiveMarkerDialogTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    MessageBoxResult.None)
                {
                    DialogButtons = MessageBoxButton.YesNo,
                    DialogIcon = MessageBoxImage.Question,
                    DefaultButton = MessageBoxResult.Yes
                };


                if (await msgBoxOverwrite.ShowAsync(false) == MessageBoxResult.Yes)
                {
                    // After the removal the list is sorted again with the newest CreationDateTime
                    // first, then saved for every device. The save result is not checked here.
                    m_LiveMarkerList.Remove(ActiveLiveMarkerItem);
                    m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime).ToList();

                    await UpdateLiveMarkerList();
                }

                // The item is closed whether the user answered Yes or No.
                CloseLiveMarkerItem(ActiveLiveMarkerListViewItem);
                UpdateLiveMarkerListVisibility();
            }
        }

        #endregion

        #region Methods

        private bool CreateLiveMarkerFolder(string strDeviceSerialnumber)
        {
            try
            {
                // The folder is <live marker root>/<serial number>; the method reports success
                // only if the folder exists once the call is done.
                string strFolder = Path.Combine(
                    this.GeneralSettings.GetVisuPressLiveMarkerFolder(), strDeviceSerialnumber);

                if (!Directory.Exists(strFolder))
                {
                    Directory.CreateDirectory(strFolder);
                }

                return(Directory.Exists(strFolder));
            }
            catch (Exception e)
            {
                // Any exception, such as a bad path or missing rights, is logged and turned into
                // false.
                Logger.LogException("CreateLiveMarkerFolder(): failed unexpected!", e);
            }

            return false;
        }

        private bool ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices()
        {
            try
            {
                // The in-memory list is emptied and the view refreshed before any folder is
                // deleted, so the UI is cleared even if a deletion throws.
                m_LiveMarkerList.Clear();
                NotifyPropertyChanged("LiveMarkerList");
                UpdateLiveMarkerListVisibility();

                // Every entry starts as true, so connections with no serial number count as done;
                // only a folder that still exists after Delete sets its entry to false.
                bool[] arrRetval = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(true);

                for (int i = 0; i < ConnectionManager.Connection.Clients.ConnectionCount; i++)
                {
                    // Connection index i is also used as the sensor index in CurrentDeviceSetInfo,
                    // so the two lists are expected to share one order.
                    string strSn = CurrentDeviceSetInfo.GetSensorDataByIndex(i).DeviceSerialNumber;
                    if (strSn != null && strSn != "")
                    {
                        string strFolder = Path.Combine(
                            this.GeneralSettings.GetVisuPressLiveMarkerFolder(), strSn);

                        if (Directory.Exists(strFolder))
                        {
                            // The recursive delete removes every timestamped marker file for this
                            // device along with the folder.
                            Directory.Delete(strFolder, true);
                        }

                        arrRetval[i] = !Directory.Exists(strFolder);
                    }
                }

                // True only if every connection's folder is gone or was never needed.
                return (ArrayHelper.IfAll(arrRetval, true));
            }
            catch (Exception e)
            {
                Logger.LogException("CreateLiveMarkerFolder(): failed unexpected!", e);
            }

            return false;
        }

        private string GetLiveMarkerFilepath(string strDeviceSerialnumber, DateTime? dtRecordTimeStamp = null)
        {
            try
            {
                // Without a timestamp the fixed name LiveMarker.tmp is used; with one, the file is
                // named after the timestamp string, so each record of a device gets its own file
                // in that device's folder.
                string strFileName = "LiveMarker.tmp";
                if (dtRecordTimeStamp != null)
                {
                    strFileName = dtRecordTimeStamp.AsExactUtcTimestampString(true) + ".tmp";
                }
                
                return  Path.Combine(
                        Path.Combine(
                            this.GeneralSettings.GetVisuPressLiveMarkerFolder(),
                            strDeviceSerialnumber),
                        strFileName);
            }
            catch (Exception e)
            {
                Logger.LogException("GetLiveMarkerFilepath(): failed unexpected!", e);
            }

            return null;
        }

        public string[] RecordTimestampHexStringForLiveMarker
        {
            get
            {
                // While the connection has a current record timestamp, that value wins; the value
                // stored through the setter is only returned once the current timestamp is null,
                // such as after recording has stopped.
                if (ConnectionManager.Record.CurrentRecordTimestamp == null && m_arrRecordTimestampHexStringForLiveMarker != null)
                {
                    return m_arrRecordTimestampHexStringForLiveMarker;
                }

                return ConnectionManager.Record.CurrentRecordTimestamp;
            }
            set
            {
                // Setting this stores only the fallback; it does not replace the live record
                // timestamp while one exists.
                m_arrRecordTimestampHexStringForLiveMarker = value;
                NotifyPropertyChanged("RecordTimestampHexStringForLiveMarker");
            }
        }

        public DateTime? RecordTimestampForLiveMarkerUtc
        {
            get
            {
                // Same rule as the hex-string property: the current UTC record timestamp wins, and
                // the stored value is only a fallback for when it is null.
                if (ConnectionManager.Record.CurrentRecordTimeStampUtc == null && m_dtRecordTimestampForLiveMarkerUtc != null)
                {
                    return m_dtRecordTimestampForLiveMarkerUtc;
                }

                return ConnectionManager.Record.CurrentRecordTimeStampUtc;
            }
            set
            {
                m_dtRecordTimestampForLiveMarkerUtc = value;
                NotifyPropertyChanged("RecordTimestampForLiveMarkerUtc");
            }
        }

        /// <summary>
        /// Returns true only when every entry of the per-connection result array is true. Outside
        /// Record mode, or with no timestamps, the method only logs; res keeps its starting value
        /// true, so the caller still gets true.
        /// </summary>
        private async Task<bool> UpdateLiveMarkerList()
        {
            bool res = true;
            try
            {
                if (CurrentVisualizationMode == VisualizationMode.Record &&
                    RecordTimestampHexStringForLiveMarker != null)
                {
                    // Every entry starts false and only becomes true for a client that has no
                    // timestamp or whose file was written.
                    bool[] bArrLMListSaved = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);

                    int clientIdx = 0;
                    while (clientIdx < RecordTimestampHexStringForLiveMarker.Length)
                    {
                        // A client with no record timestamp has nothing to save and counts as
                        // done. For example, timestamps [null, "…"] give entry 0 true, and entry 1
                        // is the result of its file save.
                        if (RecordTimestampHexStringForLiveMarker[clientIdx] == null)
                        {
                            bArrLMListSaved[clientIdx] = true;
                            clientIdx++;
                            continue;
                        }

                        // The hex string is read with the device's byte order, both when it
                        // becomes bytes and when those bytes become a DateTime; a null or empty
                        // byte array is logged and leaves this client's entry false.
                        byte[] byteArrTimeStamp = TransferData.HexStringToByteArray(
                            RecordTimestampHexStringForLiveMarker[clientIdx],
                            ConnectionManager.DeviceSetup.CommunicationEndianess);

                        if (byteArrTimeStamp != null && byteArrTimeStamp.Length > 0)
                        {
                            DateTime? dtCurrentTimeStamp = TransferData.GetTimestampFromBytes(
                                byteArrTimeStamp, ConnectionManager.DeviceSetup.CommunicationEndianess);

                            if (dtCurrentTimeStamp != null)
                            {
                                // If the timestamp cannot be decoded, or the serial number is null
                                // or empty, the entry stays false, so the whole update reports
                                // failure.
                                string strDeviceSn = CurrentDeviceSetInfo.GetSensorDataByIndex(
                                        clientIdx).DeviceSerialNumber;

                                if (strDeviceSn != null && strDeviceSn != "")
                                {
                                    try
                                    {
                                        if (CreateLiveMarkerFolder(strDeviceSn))
                                        {
                                            string strMarkerListFilepath =
                                                GetLiveMarkerFilepath(strDeviceSn, dtCurrentTimeStamp);

                                            if (strMarkerListFilepath != null)
                                            {
                                                // Every device gets the full shared
                                                // m_LiveMarkerList, tagged with that device's own
                                                // record timestamp, which RestoreLiveMarker later
                                                // checks.
                                                LiveMarkerListContainer markerContainer =
                                                    new LiveMarkerListContainer(
                                                        (DateTime) dtCurrentTimeStamp, m_LiveMarkerList);

                                                // This client's result is the result of the save, so
                                                // a failed write for any one device makes the whole
                                                // method return false.
                                                bArrLMListSaved[clientIdx] = await CustomSerializer.SaveToFile(
                                                    markerContainer, strMarkerListFilepath, false,
                                                    false, true);
                                            }
                                            else
                                            {
                                                await Logger.LogErrorAsync(
                                                    "UpdateLiveMarkerList(): GetLiveMarkerFilepath() failed, for client "
                                                    + clientIdx + " with serialNumber:" + strDeviceSn + "!");
                                            }
                                        }
                                        else
                                        {
                                            await Logger.LogErrorAsync(
                                                "UpdateLiveMarkerList(): CreateLiveMarkerFolder() failed, for client "
                                                + clientIdx + " with serialNumber:" + strDeviceSn + "!");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // An exception for one client is logged here and the loop
                                        // goes on with the next client, whose entry is not
                                        // affected.
                                        await Logger.LogExceptionAsync("UpdateLiveMarkerList(): failed unexpected!", e);
                                    }
                                }
                                else if (strDeviceSn == null)
                                {
                                    await Logger.LogErrorAsync(
                                        "UpdateLiveMarkerList(): DeviceSerialNumber is null for client " +
                                        clientIdx + "!");
                                }
                                else if (strDeviceSn == "")
                                {
                                    await Logger.LogErrorAsync(
                                        "UpdateLiveMarkerList(): DeviceSerialNumber is empty for client " +
                                        clientIdx + "!");
                                }
                            }
                        }
                        else
                        {
                            await Logger.LogErrorAsync("UpdateLiveMarkerList(): Convert HexStringTimeStamp: " +
                                                     RecordTimestampHexStringForLiveMarker[clientIdx] + "for client " +
                                                     clientIdx +
                                                     " to bytearray failed!");
                        }

                        // The index is advanced here for clients that did not skip with continue
                        // above.
                        clientIdx++;
                    }

                    res = ArrayHelper.IfAll(bArrLMListSaved, true);
                }
                else
                {
                    if (CurrentVisualizationMode != VisualizationMode.Record)
                    {
                        await Logger.LogErrorAsync("UpdateLiveMarkerList(): CurrentViewMode is not VisualizationMode.Record!");
                    }

                    if (RecordTimestampHexStringForLiveMarker == null)
                    {
                        await Logger.LogErrorAsync("UpdateLiveMarkerList(): RecordTimestampForLiveMarker is null!");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions outside the per-client block, such as a failing property read, end
                // the whole update with false.
                await Logger.LogExceptionAsync("UpdateLiveMarkerList(): failed unexpected!", e);
                return false;
            }

            return res;
        }

        #endregion

        #region ListView

        private void LiveMarkerListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scrolls to the bottom first and then brings the active item into view, so the list
            // ends up showing the selected item.
            LiveMarkerItemListScrollViewer.ScrollToBottom();
            LiveMarkerListView.ScrollIntoView(ActiveLiveMarkerItem);
        }

        private void LiveMarkerListView_OnSelected(object sender, RoutedEventArgs e)
        {
            // The event source is the ListViewItem container and its DataContext is the bound
            // LiveMarkerItem; both are kept because the animations target the container and the
            // editing state lives on the item.
            ActiveLiveMarkerListViewItem = (ListViewItem) e.Source;
            ActiveLiveMarkerItem = (LiveMarkerItem) ActiveLiveMarkerListViewItem.DataContext;

            if (ActiveLiveMarkerItem == null)
            {
                return;
            }

            // An item is only opened when no item view is open, so selecting while editing does
            // not start a second animation.
            if (OpenLiveMarkerItemView.Visibility == Visibility.Collapsed)
            {
                OpenLiveMarkerItem(ActiveLiveMarkerListViewItem);
            }
        }

        private void SetLiveMarkerControlElementsToDefaults()
        {
            // In WPF, turning IsUndoEnabled off clears the text box's undo stack; turning it on
            // again leaves an empty history, so undo cannot return to the text of an earlier item.
            ActiveLiveMarkerTextBox.IsUndoEnabled = false;
            ActiveLiveMarkerTextBox.IsUndoEnabled = true;
            NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");

            IsLiveMarkerListVisible = true;

            if (ActiveLiveMarkerItem != null)
            {
                // The item leaves edit mode; handlers that check IsActive, such as save on focus
                // loss and the mouse wheel block, then skip it.
                ActiveLiveMarkerItem.IsActive = false;
                
            }

            // Clearing the selection lets the same item raise Selected again when the user clicks
            // it next.
            LiveMarkerListView.UnselectAll();
        }

        #endregion

        #region Properties

        public ScrollViewer LiveMarkerItemListScrollViewer
        {
            get
            {
                // Get ScrollViewer
                if (m_LiveMarkerItemListScrollViewer == null)
                {
                    m_LiveMarkerItemListScrollViewer = GetScrollViewer(LiveMarkerListView) as ScrollViewer;
                    if (m_LiveMarkerItemListScrollViewer != null)
                    {
                        m_LiveMarkerItemListScrollViewer.PreviewMouseWheel += HandleLiveMarkerPreviewMouseWheel;
                    }
                }

                return m_LiveMarkerItemListScrollViewer;
            }
        }

        public string RemarkLabelText
        {
            get
            {
                // With a loaded record, the label is the extended text plus the record info. The
                // description is only added in quotes when it differs from the info string, so the
                // same text is not shown twice.
                if(CurrentDataRecord != null)
                {
                    string retVal = GetPageStringResource("RemarkLabelExt_Text");
                    if(CurrentLoadedRecordDescription == CurrentDataRecord.GetRecordInfoString())
                    {
                        return $"{retVal} {CurrentDataRecord.GetRecordInfoString()}";
                    }
                    else
                    {
                        return $"{retVal} '{CurrentLoadedRecordDescription}' {CurrentDataRecord.GetRecordInfoString()}";
                    }
                }
                else
                {
                    return GetPageStringResource("RemarkLabel_Text");
                }
            }
        }

        #endregion

        #region Methods

        private void HandleLiveMarkerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ActiveLiveMarkerItem != null)
            {
                // While an item is open for editing the wheel event is marked handled, which stops
                // the list from scrolling away from it.
                e.Handled = ActiveLiveMarkerItem.IsActive;
            }
        }

        private void OpenLiveMarkerItem(FrameworkElement selectedItem)
        {
            // New storyboards are made on each open, so InitializeLiveMarkerAnimation always
            // builds both animations for the newly selected container. CloseLiveMarkerItem uses
            // the close storyboard made here, so an item must be opened before it can be closed.
            OpenLiveMarkerItemStoryboard = new Storyboard();
            CloseLiveMarkerItemStoryboard = new Storyboard();
                
            InitializeLiveMarkerAnimation(selectedItem);

            // Clears the undo history in the same way as SetLiveMarkerControlElementsToDefaults,
            // so a newly opened item starts with no undo steps.
            ActiveLiveMarkerTextBox.IsUndoEnabled = false;
            ActiveLiveMarkerTextBox.IsUndoEnabled = true;
            NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");

            RemoveLiveMarkerButton.IsEnabled = true;

            // Removing before adding makes sure the handler is attached only once to this
            // storyboard.
            OpenLiveMarkerItemStoryboard.Completed -= OpenLiveMarkerItemStoryboard_Completed;
            OpenLiveMarkerItemStoryboard.Completed += OpenLiveMarkerItemStoryboard_Completed;
            OpenLiveMarkerItemStoryboard.Begin(selectedItem);
        }

        private void OpenLiveMarkerItemStoryboard_Completed(object sender, EventArgs e)
        {
            // The async lambda returns to Invoke at its first await. The list is hidden and the
            // item activated at once; the 20 ms delay lets the dispatcher apply those changes
            // before Focus is called on the text box.
            Application.Current?.Dispatcher?.Invoke(async () =>
            {
                IsLiveMarkerListVisible = false;
                ActiveLiveMarkerItem.IsActive = true;
                await Task.Delay(20);
                ActiveLiveMarkerTextBox.Focus();
            });
        }

        private void CloseLiveMarkerItem(FrameworkElement selectedItem)
        {
            // Resetting first clears undo, shows the list and ends edit mode before the collapse
            // animation starts, so the item shrinks back into a visible list.
            SetLiveMarkerControlElementsToDefaults();
            LiveMarkerItemListScrollViewer.ScrollToBottom();
            LiveMarkerListView.ScrollIntoView(ActiveLiveMarkerItem);

            CloseLiveMarkerItemStoryboard.Begin(selectedItem);
        }

        private void InitializeLiveMarkerAnimation(FrameworkElement selectedItem)
        {
            // The selected container's DataContext must be a LiveMarkerItem, because its default
            // height is where collapsing ends and expanding starts.
            LiveMarkerItem lmi = (LiveMarkerItem) selectedItem.DataContext;

            if (OpenLiveMarkerItemStoryboard.Children.Count == 0)
            {
                // Expanding grows the container from its default item height to the current height
                // of RemarkListView in 60 ms; RemarkListView's height is read now, at open time.
                DoubleAnimation expandLiveMarkerHeightAnimation = new DoubleAnimation();
                expandLiveMarkerHeightAnimation.From = lmi.ItemHeightDefault;
                expandLiveMarkerHeightAnimation.To = RemarkListView.ActualHeight;
                expandLiveMarkerHeightAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                Storyboard.SetTarget(expandLiveMarkerHeightAnimation, selectedItem);
                Storyboard.SetTargetProperty(expandLiveMarkerHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                OpenLiveMarkerItemStoryboard.Children.Add(expandLiveMarkerHeightAnimation);
            }

            if (CloseLiveMarkerItemStoryboard.Children.Count == 0)
            {
                // Collapsing is the reverse: from the RemarkListView height back to the item's
                // default height, also in 60 ms, on the same container.
                DoubleAnimation collapseLiveMarkerHeightAnimation = new DoubleAnimation();
                collapseLiveMarkerHeightAnimation.To = lmi.ItemHeightDefault;
                collapseLiveMarkerHeightAnimation.From = RemarkListView.ActualHeight;
                collapseLiveMarkerHeightAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(60));
                Storyboard.SetTarget(collapseLiveMarkerHeightAnimation, selectedItem);
                Storyboard.SetTargetProperty(collapseLiveMarkerHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                CloseLiveMarkerItemStoryboard.Children.Add(collapseLiveMarkerHeightAnimation);
            }
        }

        /// <summary>
        /// Returns true unless an exception occurs; missing files, bad serial numbers and rejected
        /// containers are only logged and skipped.
        /// </summary>
        private async Task<bool> RestoreLiveMarker()
        {
            bool bRes = false;

            try
            {
                // Streams with no sensor data defined are skipped without a log entry.
                for (int clientIdx = 0; clientIdx < CurrentDataRecord.StreamCount; clientIdx++)
                {
                    if (CurrentDataRecord.DeviceSetInfo.IsSensorDataDefined(clientIdx))
                    {
                        string strDeviceSerialNumber = CurrentDataRecord.DeviceSetInfo.GetSensorDataByIndex(clientIdx).DeviceSerialNumber;
                        if (strDeviceSerialNumber == null)
                        {
                            await Logger.LogErrorAsync("RestoreLiveMarker(): DeviceSerialNumber is null for client " + clientIdx + "!");
                            continue;
                        }
                        else if (strDeviceSerialNumber == "")
                        {
                            await Logger.LogErrorAsync("RestoreLiveMarker(): DeviceSerialNumber is empty for client " + clientIdx + "!");
                            continue;
                        }

                        // The record's OriginalTimeStamp selects the file, so it must match the
                        // timestamp UpdateLiveMarkerList used when it wrote the file.
                        DateTime? dtTimeStamp = CurrentDataRecord.OriginalTimeStamp;
                        string strLMFilepath = GetLiveMarkerFilepath(strDeviceSerialNumber, dtTimeStamp);
                        if (!File.Exists(strLMFilepath))
                        {
                            // A missing file is the normal case for a record with no live markers,
                            // so it is logged as info, not as an error.
                            await Logger.LogInfoAsync("RestoreLiveMarker(): Could not find LiveMarker path: '" + strLMFilepath + "' for client " + clientIdx + " with DeviceSerialNumber: " + strDeviceSerialNumber + "!");
                            continue;
                        }

                        int validTimeWindowInSec = Properties.Settings.Default.MaxTimeOffsetForLiveMarkerInSeconds;

                        LiveMarkerListContainer markerContainer = await CustomSerializer.LoadFromFile<LiveMarkerListContainer>(strLMFilepath, false, false, true);

                        if (markerContainer != null && markerContainer.LiveMarkerList.Count > 0)
                        {
                            bool bCheckRes = false;
                            // A container time later than the record time plus the window is set
                            // to null and accepted. For example, with a 10 s window and a record
                            // at 12:00:00, 12:00:30 is accepted this way.
                            if (markerContainer.TimeStamp != null)
                            {
                                if (markerContainer.TimeStamp > (CurrentDataRecord.TimeStamp + TimeSpan.FromSeconds(validTimeWindowInSec)))
                                {
                                    markerContainer.TimeStamp = null;
                                    bCheckRes = true;
                                }
                            }
                            
                            // Accepted are a null time and any time within the window on either
                            // side; with the same numbers 11:59:55 passes. Only a time earlier
                            // than the record time minus the window, such as 11:59:40, is
                            // rejected.
                            if (markerContainer.TimeStamp == null || ((CurrentDataRecord.TimeStamp - TimeSpan.FromSeconds(validTimeWindowInSec)) <= markerContainer.TimeStamp && markerContainer.TimeStamp <= (CurrentDataRecord.TimeStamp + TimeSpan.FromSeconds(validTimeWindowInSec))))
                            {
                                bCheckRes = true;
                            }

                            if (bCheckRes)
                            {
                                foreach (LiveMarkerItem lmItem in markerContainer.LiveMarkerList)
                                {
                                    // Each stored live marker becomes a RemarkItem flagged as a
                                    // live marker, keeping its label, text, symbol and creation
                                    // time.
                                    RemarkItem rm = new RemarkItem(lmItem.Label, lmItem.Text);
                                    rm.SymbolText = lmItem.SymbolText;
                                    rm.CreationDateTime = lmItem.CreationDateTime;
                                    rm.IsMarker = true;
                                    rm.MarkerType = MarkerType.Live;

                                    // Creation time is the duplicate key; it is checked against
                                    // remarks already present and those added in this loop, so
                                    // markers saved in several device files are added once.
                                    if (!CurrentDataRecord.RemarkList.Exists(it => { return it.CreationDateTime == rm.CreationDateTime;}))
                                    {
                                        CurrentDataRecord.RemarkList.Add(rm);
                                    }
                                }
                            }
                            else
                            {
                                // Containers that fail the time-window check are logged and their
                                // markers are not added.
                                await Logger.LogErrorAsync("RestoreLiveMarker(): restored LiveMarkerListContainer from: '" + strLMFilepath + "' was not created at the beginning of this record: " + CurrentDataRecord.TimeStamp + " +/- " + validTimeWindowInSec + " seconds!");
                            }
                        }
                        else
                        {
                            // An empty container counts as a load failure, the same as one that
                            // could not be read.
                            await Logger.LogErrorAsync("RestoreLiveMarker(): Could not load LiveMarker file: '" + strLMFilepath + "' for client " + clientIdx + " with DeviceSerialNumber: " + strDeviceSerialNumber + "!");
                        }
                    }
                }

                bRes = true;

            }
            catch (Exception e)
            {
                await Logger.LogExceptionAsync("RestoreLiveMarker() failed unexpected!", e);
            }

            return bRes;
        }

        private void ClearGeneralMarkerDictionary()
        {
            // Clears the live, analysis, reference and cutting marker dictionaries, one after the
            // other.
            ClearLiveMarkerDictionary();
            ClearAnalysisMarkerDictionary();
            ClearReferenceMarkerDictionary();
            ClearCuttingMarkerDictionary();
        }

        private void ClearGeneralMarkerAreasDictionary()
        {
            // Clears the marker-area dictionaries of the same four marker kinds, in the same
            // order.
            ClearLiveMarkerAreasDictionary();
            ClearAnalysisMarkerAreasDictionary();
            ClearReferenceMarkerAreasDictionary();
            ClearCuttingMarkerAreasDictionary();
        }

        #endregion
        #endregion
    }
}
