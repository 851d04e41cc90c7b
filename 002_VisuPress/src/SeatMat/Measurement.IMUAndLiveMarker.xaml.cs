/*
 * Backs the seat-mat measurement page with three groups of view-model logic: listing system files
 * on connected devices for the download selection, showing live IMU values, and managing live
 * markers attached to a record. Device file listing asks each compatible client for a file count,
 * then fetches names by index, filters them by extension and wraps them as file entries. IMU data
 * arrives through a callback into a per-sensor list, and every display string reads the first
 * entry of that list and is refreshed by raising change notifications. Live markers are kept in
 * one list sorted newest first, and after each change that list is serialized to one file per
 * device serial number, named after the record start timestamp.
 */
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using Helpers.Extensions;
using Helpers.Space3D;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPressPlugins;
using Settings = VisuPress.Properties.Settings;
using VisuPress.Properties;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin,
        ISupportRecordDataComparisionPlugin
    {
        #region DataVisualization viewmodel specific data
        
        /// <summary>
        /// Collects files from every compatible connected client and returns them as one list. The
        /// optional control picks the wait screen: null shows the page-wide one, otherwise the
        /// overlay sits on that element. Any exception is logged and ends the scan, so the caller
        /// gets the files gathered up to that point, possibly an empty list. The finally block
        /// always removes whichever wait screen was shown and restores the arrow cursor.
        /// </summary>
        protected async Task<List<DeviceFileInfo>> GetDeviceSystemFileList(string filePath, string targetFileExt, WaitScreenCtrl waitScreenCtrl = null)
        {
            var lstResultFiles = new List<DeviceFileInfo>();

            try
            {
                if (waitScreenCtrl == null)
                {
                    await this.ShowWaitScreen(this.GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));
                }
                else
                {
                    await this.ShowElementWaitScreen(waitScreenCtrl,this.GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));
                }

                // Clients are walked by connection index, and that index is stored in each file
                // entry so later calls can tell which device the file came from.
                for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx))
                    {
                        ushort clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);

                        // A count of zero or less skips this client entirely and requests no
                        // names.
                        int fileCount = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);

                        if (fileCount > 0)
                        {
                            // Names are stored by device index, so a slot stays null when the
                            // device returned no name for that index.
                            var arrAllFilenames = new string[fileCount];

                            for (int fileIdx = 0; fileIdx < fileCount; fileIdx++)
                            {
                                var filename = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);

                                arrAllFilenames[fileIdx] = filename;
                            }

                            // Second pass over the same indices: only slots still null are
                            // requested again, and a null answer leaves the slot null.
                            for (int fileIdx = 0; fileIdx < fileCount; fileIdx++)
                            {
                                if (arrAllFilenames[fileIdx] == null)
                                {
                                    var filename = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                                    if (filename != null)
                                    {
                                        arrAllFilenames[fileIdx] = filename;
                                    }
                                }
                            }

                            var lstFilteredNames = new List<string>();
                            
                            // Path.GetExtension keeps the leading dot and the name is lowercased
                            // before comparing, so the extension must be passed in lowercase with
                            // its dot to match anything; for example ".log" matches "A.LOG", while
                            // "LOG" matches nothing.
                            if (targetFileExt != null)
                            {
                                lstFilteredNames = arrAllFilenames.Where(it => it != null && Path.GetExtension(it).ToLower() == targetFileExt).ToList();
                            }
                            else
                            {
                                // With no extension filter every slot is copied, null slots
                                // included; the loop below drops null and empty names.
                                lstFilteredNames.AddRange(arrAllFilenames);
                            }

                            for (int fileIdx = 0; fileIdx < lstFilteredNames.Count; fileIdx++)
                            {
                                var currentFile = lstFilteredNames[fileIdx];

                                //only allow files with matching extensions   
                                if (currentFile != null && currentFile != "" && (targetFileExt == null || Path.GetExtension(currentFile).ToLower() == targetFileExt))
                                {
                                    // The file is tagged with the client index; only entries whose
                                    // constructor marks them as initialized are returned.
                                    SeatMatSystemFile newSFI = new SeatMatSystemFile(currentFile, null, clientIdx);
                                    newSFI.IsFromSupportedSensor = true;

                                    if (newSFI.IsInitialized)
                                    {
                                        lstResultFiles.Add(newSFI);
                                    }

                                }

                            }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("GetDeviceSystemFileList() failed unexpected!", ex);
            }
            finally
            {
                // DoEvents
                await Task.Delay(10);
                // Runs after the short delay, which lets the dispatcher process pending UI work
                // before the cursor and wait screen change.
                this.Cursor = Cursors.Arrow;
                if (waitScreenCtrl == null)
                {
                    this.HideWaitScreen();
                }
                else
                {
                    this.HideElementWaitScreen(waitScreenCtrl);
                }
            }
            return lstResultFiles;
        }

        /// <summary>
        /// Reads the record files of the connected device, plus the hardware log files when they
        /// are shown, for the download selection. Newest files come first.
        /// </summary>
        private async Task<object> InitDownloadRecordDataSelection()
        {
            // With no connection manager the method returns null, not an empty list, so callers
            // must handle both.
            if (ConnectionManager == null)
                return null;

            var lstResultFiles = await GetDeviceFileList(ConnectionManager.Record.RecordsFolderOnDevice, DevRecordListWaitScreen);
            if (Properties.Settings.Default.ShowHardwareLogFiles)
            {
                // System files use the folder and extension from the application settings and
                // share the same wait screen element as the record list.
                lstResultFiles.AddRange(await GetDeviceSystemFileList(Properties.Settings.Default.HardwareLogFilesFolder, Properties.Settings.Default.HardwareLogFilesExtension, DevRecordListWaitScreen));
            }

            // The combined record and system file list is sorted by TimestampUTC descending, so
            // both kinds of file are mixed by time rather than kept in separate blocks.
            return lstResultFiles.OrderByDescending(x => x.TimestampUTC).ToList();
        }

        /// <summary>
        /// The files of the running download.
        /// </summary>
        public List<DeviceFileInfo> DownloadFileList
        {
            get { return m_lstDownloadFiles; }
        }

        /// <summary>
        /// Index of the file in <see cref="DownloadFileList"/> that is downloaded now.
        /// </summary>
        public int CurrentDownloadFileIndex
        {
            get { return m_CurrentDownloadFileIndex; }
        }

        /// <summary>
        /// Cancels the measure listening and the record download processing when the user aborts
        /// the download on the wait screen.
        /// </summary>
        public void FileDownloadAbortedByUser(object sender, string optionalFileTransferId)
        {
            // Both the measure listener and the record download processing are cancelled; without
            // a connection manager the abort does nothing.
            if (ConnectionManager != null)
            {
                ConnectionManager.Measure.CancelListeningData();
                ConnectionManager.Record.CancelProcessingDownloadData();
            }
        }
        #endregion

        #region record- and live visualization viewmodel specific data

        #region IMU-Data
        /// <summary>
        /// Each read builds a new collection from the internal list, so a binding only sees new
        /// values after a change notification for this property.
        /// </summary>
        private ObservableCollection<MatrixIMUData> CurrentIMUData => new ObservableCollection<MatrixIMUData>(m_lstCurrentIMUData);

        /// <summary>
        /// Visible when at least one sensor's IMU entry is visible, so the IMU area is shown as
        /// soon as any single sensor supports it.
        /// </summary>
        public Visibility IMUVisibilityAll
        {
            get
            {
                if (ArrayHelper.IfAny(m_IMUVisibility, Visibility.Visible))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rebuilds the IMU list with one empty data object per sensor connection and collapses
        /// each sensor's IMU visibility. The visibility array must have at least as many slots as
        /// the device set has sensor connections. The method always returns true once the loop
        /// completes, and it raises the display notifications so the UI drops the old values.
        /// </summary>
        private bool ResetIMUData()
        {
            if (m_lstCurrentIMUData == null)
            {
                m_lstCurrentIMUData = new List<MatrixIMUData>();
            }
            else
            {
                m_lstCurrentIMUData.Clear();
            }

            // The new entries are indexed 0 to count-1; the IMU callback writes into them by
            // sensor position id, so that id must stay below this count.
            for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++)
            {
                m_lstCurrentIMUData.Add(new MatrixIMUData());
                m_IMUVisibility[i] = Visibility.Collapsed;
            }

            UpdateIMUData();
            return true;
        }

        /// <summary>
        /// Shows IMU values only for sensors whose defined data reports IMU version exactly "1.0"
        /// and only when IMU support is enabled in the settings. Sensors without defined data keep
        /// whatever visibility they had before.
        /// </summary>
        private void InitializeIMUDataView()
        {
            if (CurrentDeviceSetInfo != null)
            {
                // The loop bound comes from the currently connected device set, while the checks
                // use the page's device set info; both are expected to describe the same sensors.
                for (int i = 0; i < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        if (CurrentDeviceSetInfo.GetIMUDataSupportedVersion(i) == "1.0" && Settings.Default.IMU_Support_Enabled)
                        {
                            m_IMUVisibility[i] = Visibility.Visible;
                        }
                        else
                        {
                            m_IMUVisibility[i] = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every IMU display property is computed on read, so each name must be raised here for the
        /// bound text to refresh; a new display property needs its name added to this list.
        /// </summary>
        private void UpdateIMUData()
        {
            NotifyPropertyChanged("CurrentIMUData");
            NotifyPropertyChanged("IMUVisibilityAll");
            NotifyPropertyChanged("Device0IMUAcceleration");
            NotifyPropertyChanged("Device0IMUMagneticFieldStrength");
            NotifyPropertyChanged("Device0IMUAngularRate");
            NotifyPropertyChanged("Device0IMUEulerAngles");
            NotifyPropertyChanged("Device0IMUQuaternion");
            NotifyPropertyChanged("Device0IMULinearAcceleration");
            NotifyPropertyChanged("Device0IMUGravityVector");
            NotifyPropertyChanged("Device0IMUTemperature");
        }

        /// <summary>
        /// Stores the newest IMU sample and refreshes the display. The sample is placed by the
        /// sensor's position id, not by its connection index, so connection 1 with position id 0
        /// writes into slot 0, which the first-device properties read. Errors are logged and the
        /// callback still reports true.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewIMUData(int nSensorConnectionIndex, MatrixIMUData newValues, DateTime timeStamp)
        {
            try
            {
                // Samples are ignored until the device set info and the IMU list exist and the
                // sensor has defined data, so early callbacks do not throw.
                if (CurrentDeviceSetInfo != null && CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) && m_lstCurrentIMUData != null)
                {
                    int nSensPosInd = CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorPositionId;

                    m_lstCurrentIMUData[nSensPosInd] = newValues;
                    UpdateIMUData();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ConnectionManager_OnNewIMUData(...) failed!", ex);
            }

            return true;
        }
        
        // IMU values for first device
        public string Device0IMUAcceleration
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    // Components are printed in Y / Z / X order, each multiplied by its own
                    // factor; with multipliers (1, -1, 1) and acceleration (0.5, 9.81, 0.2) the
                    // text is "9.8 / -0.2 / 0.5".
                    return $"{(Device0IMUAccelerationMultipliers.Y * m_lstCurrentIMUData[0].Data.Acceleration.Y).ToString("F1")} / {(Device0IMUAccelerationMultipliers.Z * m_lstCurrentIMUData[0].Data.Acceleration.Z).ToString("F1")} / {(Device0IMUAccelerationMultipliers.X * m_lstCurrentIMUData[0].Data.Acceleration.X).ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }

        /// <summary>
        /// Printed in X / Y / Z order without scaling, unlike the acceleration above.
        /// </summary>
        public string Device0IMUMagneticFieldStrength
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.MagneticFieldStrength.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Z.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }
        public string Device0IMUAngularRate
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.AngularRate.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.AngularRate.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.AngularRate.Z.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }
        /// <summary>
        /// Printed in pitch / roll / yaw order.
        /// </summary>
        public string Device0IMUEulerAngles
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.EulerAngles.Pitch.ToString("F1")} / {m_lstCurrentIMUData[0].Data.EulerAngles.Roll.ToString("F1")} / {m_lstCurrentIMUData[0].Data.EulerAngles.Yaw.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }
        /// <summary>
        /// Four components in W / X / Y / Z order, so the placeholder has four zeros.
        /// </summary>
        public string Device0IMUQuaternion
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.Quaternion.W.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.Z.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0 / 0";
                }
            }
        }
        public string Device0IMULinearAcceleration
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.LinearAcceleration.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.LinearAcceleration.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.LinearAcceleration.Z.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }
        public string Device0IMUGravityVector
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.GravityVector.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.GravityVector.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.GravityVector.Z.ToString("F1")}";
                }
                else
                {
                    return $"0 / 0 / 0";
                }
            }
        }
        /// <summary>
        /// A single value, so the placeholder is a single zero.
        /// </summary>
        public string Device0IMUTemperature
        {
            get
            {
                if (ShowDevice0Values && m_lstCurrentIMUData != null && m_lstCurrentIMUData[0] != null)
                {
                    return $"{m_lstCurrentIMUData[0].Data.Temperature.ToString("F1")}";
                }
                else
                {
                    return $"0";
                }
            }
        }

        #endregion

        #region LiveMarker
        /// <summary>
        /// The live marker tools appear only while a record is shown and a record timestamp is
        /// available, either from the connection or stored on the page, because markers are saved
        /// under that timestamp.
        /// </summary>
        public Visibility LiveToolsVisibility
        {
            get
            {
                if (CurrentVisualizationMode == VisualizationMode.Record &&
                    RecordTimestampHexStringForLiveMarker != null)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The list panel is shown exactly when at least one marker exists.
        /// </summary>
        private void UpdateLiveMarkerListVisibility()
        {
            if (LiveMarkerList.Count > 0)
            {
                IsLiveMarkerListVisible = true;
            }
            else
            {
                IsLiveMarkerListVisible = false;
            }
        }

        /// <summary>
        /// Setting this property also refreshes the marker list binding and the hint, then decides
        /// whether the open marker editor and its command menu are visible.
        /// </summary>
        public bool IsLiveMarkerListVisible
        {
            get => m_bIsLiveMarkerListVisible;

            set
            {
                m_bIsLiveMarkerListVisible = value;
                NotifyPropertyChanged("IsLiveMarkerListVisible");
                NotifyPropertyChanged("LiveMarkerList");
                // The hint is updated before the checks below, because the editor state depends on
                // the current hint value.
                UpdateLiveMarkerHintVisibility();

                // While the list is visible the editor and its command menu are always collapsed.
                // With the list hidden and the hint shown, their visibility is left unchanged.
                if (IsLiveMarkerListVisible)
                {
                    LiveMarkerCommandMenuPanel.Visibility = Visibility.Collapsed;
                    OpenLiveMarkerItemView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!IsLiveMarkerHintVisible)
                    {
                        if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
                        {
                            LiveMarkerCommandMenuPanel.Visibility = Visibility.Visible;
                            OpenLiveMarkerItemView.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LiveMarkerCommandMenuPanel.Visibility = Visibility.Collapsed;
                            OpenLiveMarkerItemView.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }


        public bool IsLiveMarkerHintVisible
        {
            get => m_bIsLiveMarkerHintVisible;

            set
            {
                m_bIsLiveMarkerHintVisible = value;
                NotifyPropertyChanged("IsLiveMarkerHintVisible");
            }
        }

        /// <summary>
        /// The hint is the inverse of the list: shown when there are no markers, hidden when at
        /// least one exists.
        /// </summary>
        private void UpdateLiveMarkerHintVisibility()
        {
            if (LiveMarkerList.Count > 0)
            {
                IsLiveMarkerHintVisible = false;
            }
            else
            {
                IsLiveMarkerHintVisible = true;
            }
        }

        /// <summary>
        /// Creates a marker, makes it the active one, saves the list to disk and refreshes the list
        /// visibility.
        /// </summary>
        private async void LiveToolButton_SetLiveMarker_Click(object sender, RoutedEventArgs e)
        {
            // The label number is the marker count plus one, so with two markers already present
            // the new one gets number 3 in the localized label format.
            ActiveLiveMarkerItem = new LiveMarkerItem(string.Format(GetPageStringResource("LiveMarkerLabelFormat"), m_LiveMarkerList.Count + 1), string.Empty);
            m_LiveMarkerList.Add(ActiveLiveMarkerItem);   
            // The list is re-sorted newest first after every addition, so the new marker ends up
            // at the top.
            m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime).ToList();

            await UpdateLiveMarkerList();
            UpdateLiveMarkerListVisibility();
        }
        /// <summary>
        /// A fresh snapshot of the internal marker list on each read; replacing or changing the
        /// internal list only reaches the view after a change notification for this name.
        /// </summary>
        public ObservableCollection<LiveMarkerItem> LiveMarkerList => new ObservableCollection<LiveMarkerItem>(m_LiveMarkerList);

        public ListViewItem ActiveLiveMarkerListViewItem
        {
            get => m_ActiveLiveMarkerListViewItem;

            set
            {               
                m_ActiveLiveMarkerListViewItem = value;
                NotifyPropertyChanged("ActiveLiveMarkerListViewItem");
            }
        }
        public LiveMarkerItem ActiveLiveMarkerItem
        {
            get => m_ActiveLiveMarkerItem;

            set
            {
                m_ActiveLiveMarkerItem = value;
                NotifyPropertyChanged("ActiveLiveMarkerItem");
            }
        }

        /// <summary>
        /// Undo and redo act on the active remark text box and give focus back to it, so the user
        /// can keep typing; with no active box the buttons do nothing.
        /// </summary>
        private void UndoLiveMarkerChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }
            ApplicationCommands.Undo.Execute(null, ActiveRemarkTextBox);
            ActiveRemarkTextBox.Focus();
        }

        private void RedoLiveMarkerChangeButton_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveRemarkTextBox == null)
            {
                return;
            }
            ApplicationCommands.Redo.Execute(null, ActiveRemarkTextBox);
            this.ActiveRemarkTextBox.Focus();
        }

        /// <summary>
        /// Enabled only when there is an active remark box whose undo stack has an entry.
        /// </summary>
        public bool IsLiveMarkerUndoButtonEnabled
        {
            get
            {
                if (ActiveRemarkTextBox == null)
                {
                    return false;
                }
                else
                {
                    return ApplicationCommands.Undo.CanExecute(null, ActiveRemarkTextBox);
                }
            }
        }

        public bool IsLiveMarkerRedoButtonEnabled
        {
            get
            {
                if (ActiveRemarkTextBox == null)
                {
                    return false;
                }
                else
                {
                    return ApplicationCommands.Redo.CanExecute(null, ActiveRemarkTextBox);
                }
            }
        }

        /// <summary>
        /// Remaining characters for the active marker text; for example a limit of 100 with 30
        /// typed characters gives 70. Before any marker text box has been edited it shows the full
        /// limit.
        /// </summary>
        public int LiveMarkerCharacterCounter
        {
            get
            {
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

        /// <summary>
        /// Each edit makes the sender the active marker text box and refreshes the counter and the
        /// undo and redo button states.
        /// </summary>
        private void LiveMarkerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ActiveLiveMarkerTextBox = (TextBox)sender;
            NotifyPropertyChanged("LiveMarkerCharacterCounter");
            NotifyPropertyChanged("IsLiveMarkerUndoButtonEnabled");
            NotifyPropertyChanged("IsLiveMarkerRedoButtonEnabled");
        }

        /// <summary>
        /// Saves the marker list when a text box loses focus while an active marker is open. The
        /// type check is exact, so controls derived from TextBox return early as well.
        /// </summary>
        private async void LiveMarker_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender.GetType().Equals(typeof(TextBox)) == false)
            {
                return;
            }

            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                if (await UpdateLiveMarkerList() == false)
                {
                    Logger.LogError("UpdateLiveMarkerItem(...) failed!");
                }
            }
        }

        /// <summary>
        /// Saves pending edits of an active marker, then closes the open list item and refreshes
        /// the list visibility; closing happens even when no marker is active.
        /// </summary>
        private async void LiveMarkerItemClose_Clicked(object sender, RoutedEventArgs e)
        {
            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                if (await UpdateLiveMarkerList() == false)
                {
                    Logger.LogError("UpdateLiveMarkerItem(...) failed!");
                }
            }

            CloseLiveMarkerItem(ActiveLiveMarkerListViewItem);
            UpdateLiveMarkerListVisibility();
        }

        /// <summary>
        /// Asks for confirmation, naming the marker's creation and last change times, before
        /// removing it. Yes is the default button.
        /// </summary>
        private async void LiveMarkerItemRemove_Clicked(object sender, RoutedEventArgs e)
        {
            if (ActiveLiveMarkerItem != null && ActiveLiveMarkerItem.IsActive)
            {
                if (await new MessageDialog(
                    string.Format(GetPageStringResource("QueryRemoveLiveMarkerDialogText"), ActiveLiveMarkerItem.CreationDateTimeString, ActiveLiveMarkerItem.LastChangedDateTimeString),
                    GetPageStringResource("QueryRemoveLiveMarkerDialogTitle"))
                {
                    DialogButtons = MessageBoxButton.YesNo,
                    DialogIcon = MessageBoxImage.Question,
                    DefaultButton = MessageBoxResult.Yes
                }.ShowAsync() == MessageBoxResult.Yes)
                {
                    // After removal the list is re-sorted and saved, so the file on disk no longer
                    // holds the marker.
                    m_LiveMarkerList.Remove(ActiveLiveMarkerItem);
                    m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime).ToList();

                    await UpdateLiveMarkerList();
                }

                // The item is closed whether the user answered yes or no, but only when an active
                // marker was open.
                CloseLiveMarkerItem(ActiveLiveMarkerListViewItem);
                UpdateLiveMarkerListVisibility();
            }
        }

        /// <summary>
        /// Ensures a per-device subfolder named by serial number exists below the live marker
        /// folder. Returns whether the folder exists afterwards, and false after any exception,
        /// which is logged.
        /// </summary>
        private bool CreateLiveMarkerFolder(string strDeviceSerialnumber)
        {
            try
            {
                var McuLiveTagsPath = Path.Combine(GeneralSettings.GetVisuPressLiveMarkerFolder(), strDeviceSerialnumber);

                if (Directory.Exists(McuLiveTagsPath) == false)
                {
                    Directory.CreateDirectory(McuLiveTagsPath);
                }

                return Directory.Exists(McuLiveTagsPath);
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateLiveMarkerFolder(): failed unexpected!", ex);
            }

            return false;
        }

        /// <summary>
        /// Empties the marker list and deletes each current device's live marker folder with its
        /// contents. Returns true only when every folder that was checked is gone.
        /// </summary>
        private bool ClearLiveMarkerListAndRemoveLiveMarkerFoldersForCurrentDevices()
        {
            try
            {
                m_LiveMarkerList.Clear();
                NotifyPropertyChanged("LiveMarkerList");
                UpdateLiveMarkerListVisibility();

                // The result array starts as true for all connections, so a client without a
                // serial number counts as cleared.
                bool[] arrTagFolderCleared = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(true);

                for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    // The connection index is used as the sensor index of the device set info, so
                    // both must list devices in the same order.
                    var strSn = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).DeviceSerialNumber;
                    if (strSn != null && strSn != "")
                    {
                        var McuLiveTagsPath = Path.Combine(GeneralSettings.GetVisuPressLiveMarkerFolder(), strSn);

                        if (Directory.Exists(McuLiveTagsPath))
                        {
                            Directory.Delete(McuLiveTagsPath, true);
                        }

                        arrTagFolderCleared[clientIdx] = !Directory.Exists(McuLiveTagsPath);
                    }
                }

                return ArrayHelper.IfAll(arrTagFolderCleared, true);
            }
            catch (Exception ex)
            {
                Logger.LogException("CreateLiveMarkerFolder(): failed unexpected!", ex);
            }

            return false;
        }

        /// <summary>
        /// Builds the marker file path inside the device's subfolder. With a timestamp the file is
        /// named after its exact UTC string plus ".tmp"; without one the fixed name
        /// "LiveMarker.tmp" is used. Returns null after any exception.
        /// </summary>
        private string GetLiveMarkerFilepath(string strDeviceSerialnumber, DateTime? dtRecordTimeStamp = null)
        {
            try
            {
                string strFilename = "LiveMarker.tmp";
                if (dtRecordTimeStamp.HasValue)
                {
                    strFilename = dtRecordTimeStamp.AsExactUtcTimestampString(true) + ".tmp";
                }
                
                return Path.Combine(Path.Combine(GeneralSettings.GetVisuPressLiveMarkerFolder(), strDeviceSerialnumber), strFilename);
            }
            catch (Exception ex)
            {
                Logger.LogException("GetLiveMarkerFilepath(): failed unexpected!", ex);
            }

            return null;
        }

        /// <summary>
        /// Prefers the record timestamp of the connection; the value stored on the page is used
        /// only while the connection has none. A value set here is therefore hidden as long as the
        /// connection reports a current record.
        /// </summary>
        public string[] RecordTimestampHexStringForLiveMarker
        {
            get
            {
                if (ConnectionManager.Record.CurrentRecordTimestamp == null && m_arrRecordTimestampHexStringForLiveMarker != null)
                {
                    return m_arrRecordTimestampHexStringForLiveMarker;
                }
                else
                {
                    return ConnectionManager.Record.CurrentRecordTimestamp;
                }
            }

            set
            {
                m_arrRecordTimestampHexStringForLiveMarker = value;
                NotifyPropertyChanged("RecordTimestampHexStringForLiveMarker");
            }
        }

        /// <summary>
        /// Same precedence as the hex string timestamps: the connection's current UTC timestamp
        /// wins and the stored value is only a fallback.
        /// </summary>
        public DateTime? RecordTimestampForLiveMarkerUtc
        {
            get
            {
                if (ConnectionManager.Record.CurrentRecordTimeStampUtc == null && m_dtRecordTimestampForLiveMarkerUtc != null)
                {
                    return m_dtRecordTimestampForLiveMarkerUtc;
                }
                else
                {
                    return ConnectionManager.Record.CurrentRecordTimeStampUtc;
                }
            }

            set
            {
                m_dtRecordTimestampForLiveMarkerUtc = value;
                NotifyPropertyChanged("RecordTimestampForLiveMarkerUtc");
            }
        }

        /// <summary>
        /// Writes the whole marker list to disk once per client that has a record timestamp,
        /// placing the same list in each device's folder. Returns true only when every slot of the
        /// result array ends as saved. In any other visualization mode, or with no timestamp, it
        /// only logs and returns true. An unexpected exception is logged and returns false.
        /// </summary>
        private async Task<bool> UpdateLiveMarkerList()
        {
            bool bReturn = true;
            try
            {
                if (CurrentVisualizationMode == VisualizationMode.Record && RecordTimestampHexStringForLiveMarker != null)
                {
                    // Slots start as false, so a client fails unless its save below succeeds or it
                    // is skipped for having no timestamp.
                    bool[] bArrLMListSaved = ConnectionManager.Connection.Clients.ResetArrayForAllConnections(false);

                    for (int clientIdx = 0; clientIdx < RecordTimestampHexStringForLiveMarker.Length; clientIdx++)
                    {
                        // A client without a record timestamp has nothing to save and counts as
                        // done.
                        if (RecordTimestampHexStringForLiveMarker[clientIdx] == null)
                        {
                            bArrLMListSaved[clientIdx] = true;
                            continue;
                        }

                        // The hex string is turned into bytes and then into a timestamp using the
                        // device's communication endianness; both steps must use the same byte
                        // order.
                        var arrRecTsBytes = TransferData.HexStringToByteArray(RecordTimestampHexStringForLiveMarker[clientIdx], ConnectionManager.DeviceSetup.CommunicationEndianess);
                        if (arrRecTsBytes != null && arrRecTsBytes.Length > 0)
                        {
                            var recordUTCTimestamp = TransferData.GetTimestampFromBytes(arrRecTsBytes, ConnectionManager.DeviceSetup.CommunicationEndianess);

                            // When the bytes give no timestamp, the slot stays false and nothing
                            // is logged.
                            if (recordUTCTimestamp != null)
                            {
                                var recordStartTimeUTC = recordUTCTimestamp.Value;

                                var strDeviceSn = CurrentDeviceSetInfo.GetSensorDataByIndex(clientIdx).DeviceSerialNumber;
                                if (strDeviceSn != null && strDeviceSn != "")
                                {
                                    try
                                    {
                                        // The folder is created first because the serializer
                                        // writes into it; a null path or a failed folder leaves
                                        // the slot false and is logged.
                                        if (CreateLiveMarkerFolder(strDeviceSn))
                                        {
                                            var liveMarkerPath = GetLiveMarkerFilepath(strDeviceSn, recordUTCTimestamp);
                                            if (liveMarkerPath != null)
                                            {
                                                //save taglist to hdd
                                                var updatedLiveMarkerListContainer = new LiveMarkerListContainer(recordStartTimeUTC, m_LiveMarkerList);
                                                // The container holds the record start time next to
                                                // the markers, and the slot takes the serializer's
                                                // own success result.
                                                bArrLMListSaved[clientIdx] = await Serializing.CustomSerializer.SaveToFile(updatedLiveMarkerListContainer, liveMarkerPath);
                                            }
                                            else
                                            {
                                                await Logger.LogErrorAsync($"UpdateLiveMarkerList(): GetLiveMarkerFilepath() failed, for client {clientIdx} with serialNumber:{strDeviceSn}!");
                                            }
                                        }
                                        else
                                        {
                                            await Logger.LogErrorAsync($"UpdateLiveMarkerList(): CreateLiveMarkerFolder() failed, for client {clientIdx} with serialNumber:{strDeviceSn}!");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        await Logger.LogExceptionAsync("UpdateLiveMarkerList(): failed unexpected!", ex);
                                    }
                                }
                                else
                                {
                                    if (strDeviceSn == null)
                                    {
                                        await Logger.LogErrorAsync($"UpdateLiveMarkerList(): DeviceSerialNumber is null for client {clientIdx}!");
                                    }

                                    if (strDeviceSn == "")
                                    {
                                        await Logger.LogErrorAsync($"UpdateLiveMarkerList(): DeviceSerialNumber is empty for client {clientIdx}!");
                                    }
                                }
                            }
                        }
                        else
                        {
                            await Logger.LogErrorAsync($"UpdateLiveMarkerList(): Convert HexStringTimeStamp: {RecordTimestampHexStringForLiveMarker[clientIdx]}for client {clientIdx} to bytearray failed!");
                        }
                    }
                    
                    bReturn = ArrayHelper.IfAll(bArrLMListSaved, true);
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
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("UpdateLiveMarkerList(): failed unexpected!", ex);

                return false;
            }

            return bReturn;
        }

        /// <summary>
        /// After a selection change the surrounding scroll viewer goes to its end and the active
        /// marker is brought into view.
        /// </summary>
        private void LiveMarkerListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LiveMarkerItemListScrollViewer.ScrollToBottom();
            LiveMarkerListView.ScrollIntoView(ActiveLiveMarkerItem);
        }

        /// <summary>
        /// The selected list item and its bound marker become active; the editor is opened only
        /// when no editor is open yet, and a null data context stops here.
        /// </summary>
        private void LiveMarkerListView_OnSelected(object sender, RoutedEventArgs e)
        {
            ActiveLiveMarkerListViewItem = (ListViewItem) e.Source;
            ActiveLiveMarkerItem = (LiveMarkerItem)ActiveLiveMarkerListViewItem.DataContext;

            if (ActiveLiveMarkerItem == null)
            {
                return;
            }

            if (OpenLiveMarkerItemView.Visibility == Visibility.Collapsed)
            {
                OpenLiveMarkerItem(ActiveLiveMarkerListViewItem);
            }
        }
        #endregion

        #endregion



    }
}
