/*
 * Holds the latest IMU reading for each sensor position and formats readings from positions 0 and
 * 1 as display strings for data binding. It also controls when the live tools and live-marker
 * panels are shown, and reads record and system file lists from every compatible connected client.
 * The IMU flow has three steps: ResetIMUData sizes m_lstCurrentIMUData to one empty entry per
 * sensor connection, ConnectionManager_OnNewIMUData overwrites an entry by sensor position, and
 * UpdateIMUData raises change notifications so the bound strings are read again. GetDeviceFileList
 * groups record files by their UTC timestamp, so recordings made at the same time on different
 * clients become one entry. When every file name was read, it deletes the device files it could
 * not match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.IMU;
using Helpers;
using Microsoft.Win32;
using System.Windows.Media.Media3D;
using VisuPress.CoreTypes;
using MeasuringComponents;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        #region Properties and functions for IMU data

        /// <summary>
        /// get the property used as data binding.
        /// Implements a get operation for the <see cref="CurrentIMUData"/> property, creating a new
        /// ObservableCollection of <see cref="MatrixIMUData"/> items based on the contents of the backing field <see
        /// cref="m_lstCurrentIMUData"/>.
        /// </summary>
        private ObservableCollection<MatrixIMUData> CurrentIMUData { get { return new ObservableCollection<MatrixIMUData>(m_lstCurrentIMUData); } }

        /// <summary>
        /// Visible when at least one slot in m_IMUVisibility is Visible, otherwise Collapsed, so
        /// the IMU area appears as soon as one sensor supports IMU data.
        /// </summary>
        public Visibility IMUVisibilityAll
        {
            get
            {
                // IfAny is given the Visible value, so one visible slot is enough for the whole
                // area.
                if (m_IMUVisibility.IfAny(Visibility.Visible))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds m_lstCurrentIMUData with one default MatrixIMUData per sensor connection and
        /// hides every slot. With a SensorConnectionCount of 2, the list ends as two empty readings
        /// and slots 0 and 1 become Collapsed. Always returns true.
        /// </summary>
        private bool ResetIMUData()
        {
            // The list is created on first use and cleared afterwards, so the same list instance
            // is kept once it exists.
            if (m_lstCurrentIMUData == null)
            {
                m_lstCurrentIMUData = new List<MatrixIMUData>();
            }
            else
            {
                m_lstCurrentIMUData.Clear();
            }
            // m_IMUVisibility is indexed with the same counter, so it must hold at least
            // SensorConnectionCount slots. The Left and Right properties read entries 0 and 1, so
            // they need at least two entries here.
            for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++)
            {
                m_lstCurrentIMUData.Add(new MatrixIMUData());
                // Every slot is hidden here. InitializeIMUDataView is what shows the slots for
                // sensors that support IMU data.
                m_IMUVisibility[i] = Visibility.Collapsed;
            }
            // Notifies the bindings so the view shows the empty readings and the collapsed state
            // immediately.
            UpdateIMUData();

            return true;
        }

        /// <summary>
        /// Sets each slot's visibility from what the current device set reports about IMU support.
        /// Slots whose sensor data is not defined keep their previous value, which is Collapsed
        /// after ResetIMUData.
        /// </summary>
        private void InitializeIMUDataView()
        {
            // The loop bound comes from the device set held by ConnectionManager, while the
            // per-sensor checks use CurrentDeviceSetInfo.
            if (CurrentDeviceSetInfo != null)
            {
                for (int i = 0; i < ConnectionManager.Connection.CurrentConnectedDeviceSet.SensorConnectionCount; i++)
                {
                    if (CurrentDeviceSetInfo.IsSensorDataDefined(i))
                    {
                        // A slot becomes visible only when the sensor reports IMU version exactly
                        // "1.0" and the IMU_Support_Enabled setting is on. Any other version
                        // string, or a disabled setting, collapses the slot.
                        if (CurrentDeviceSetInfo.GetIMUDataSupportedVersion(i) == "1.0" && Properties.Settings.Default.IMU_Support_Enabled)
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
        /// Raises PropertyChanged for the IMU collection, the overall IMU visibility and every
        /// Left/Right formatted value. Each getter then runs again and rebuilds its string from the
        /// current list.
        /// </summary>
        private void UpdateIMUData()
        {
            // CurrentIMUData returns a new ObservableCollection on each get, so this notification
            // hands the binding a fresh snapshot of the list.
            NotifyPropertyChanged(nameof(CurrentIMUData));
            NotifyPropertyChanged(nameof(IMUVisibilityAll));
            NotifyPropertyChanged(nameof(LeftIMUAcceleration));
            NotifyPropertyChanged(nameof(RightIMUAcceleration));
            NotifyPropertyChanged(nameof(LeftIMUMagneticFieldStrength));
            NotifyPropertyChanged(nameof(RightIMUMagneticFieldStrength));
            NotifyPropertyChanged(nameof(LeftIMUAngularRate));
            NotifyPropertyChanged(nameof(RightIMUAngularRate));
            NotifyPropertyChanged(nameof(LeftIMUEulerAngles));
            NotifyPropertyChanged(nameof(RightIMUEulerAngles));
            NotifyPropertyChanged(nameof(LeftIMUQuaternion));
            NotifyPropertyChanged(nameof(RightIMUQuaternion));
            NotifyPropertyChanged(nameof(LeftIMULinearAcceleration));
            NotifyPropertyChanged(nameof(RightIMULinearAcceleration));
            NotifyPropertyChanged(nameof(LeftIMUGravityVector));
            NotifyPropertyChanged(nameof(RightIMUGravityVector));
            NotifyPropertyChanged(nameof(LeftIMUTemperature));
            NotifyPropertyChanged(nameof(RightIMUTemperature));
        }

        /// <summary>
        /// Handler for new IMU readings. It stores newValues in the slot of the sensor's position
        /// and refreshes the bound values. timeStamp is not used here, and the method always
        /// reports true.
        /// </summary>
        private async Task<bool> ConnectionManager_OnNewIMUData(int nSensorConnectionIndex, MatrixIMUData newValues, DateTime timeStamp)
        {
            try
            {
                // Readings are dropped when no device set is known, when the connection index has
                // no sensor data defined, or before ResetIMUData has created the list.
                if ((CurrentDeviceSetInfo != null) && CurrentDeviceSetInfo.IsSensorDataDefined(nSensorConnectionIndex) && (m_lstCurrentIMUData != null))
                {
                    // The list is indexed by SensorPositionId, not by connection index. A reading
                    // from connection 1 whose sensor has position 0 lands in entry 0, which the
                    // Left properties read.
                    int index = CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex).SensorPositionId;
                    // Assigning by index needs the position to be inside the list created by
                    // ResetIMUData. An out-of-range position throws and ends up in the catch block
                    // below.
                    m_lstCurrentIMUData[index] = newValues;
                    UpdateIMUData();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so one bad reading does not stop later readings from
                // being processed.
                await Logger.LogExceptionAsync("ConnectionManager_OnNewIMUData(...) failed!", ex);
            }
            return true;
        }

        /// <summary>
        /// Acceleration of entry 0 as "Y / Z / X", each axis scaled by its factor in
        /// LeftIMUAccelerationMultipliers and shown with one decimal. For example, Y=9.81 with a
        /// factor of -1 gives "-9.8" as the first value.
        /// </summary>
        public string LeftIMUAcceleration
        {
            get
            {
                // ShowLeftValues and a non-null entry 0 are both needed. Otherwise a zero
                // placeholder is shown, and reading entry 0 needs the list to have at least one
                // element.
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{(LeftIMUAccelerationMultipliers.Y * m_lstCurrentIMUData[0].Data.Acceleration.Y).ToString("F1")} / {(LeftIMUAccelerationMultipliers.Z * m_lstCurrentIMUData[0].Data.Acceleration.Z).ToString("F1")} / {(LeftIMUAccelerationMultipliers.X * m_lstCurrentIMUData[0].Data.Acceleration.X).ToString("F1")}";
                }
                // Placeholder with the same three-part layout as the real value, so the display
                // keeps its shape.
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Same as LeftIMUAcceleration, but for entry 1 with RightIMUAccelerationMultipliers. The
        /// axis order is also Y, Z, X.
        /// </summary>
        public string RightIMUAcceleration
        {
            get
            {
                // Entry 1 is read, so the list must hold at least two readings for this check to
                // succeed.
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{(RightIMUAccelerationMultipliers.Y * m_lstCurrentIMUData[1].Data.Acceleration.Y).ToString("F1")} / {(RightIMUAccelerationMultipliers.Z * m_lstCurrentIMUData[1].Data.Acceleration.Z).ToString("F1")} / {(RightIMUAccelerationMultipliers.X * m_lstCurrentIMUData[1].Data.Acceleration.X).ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Magnetic field strength of entry 0 as "X / Y / Z" with one decimal. Unlike acceleration,
        /// no multipliers are applied and the axes are not reordered.
        /// </summary>
        public string LeftIMUMagneticFieldStrength
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.MagneticFieldStrength.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.MagneticFieldStrength.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Magnetic field strength of entry 1 as "X / Y / Z", unscaled, with one decimal.
        /// </summary>
        public string RightIMUMagneticFieldStrength
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.MagneticFieldStrength.X.ToString("F1")} / {m_lstCurrentIMUData[1].Data.MagneticFieldStrength.Y.ToString("F1")} / {m_lstCurrentIMUData[1].Data.MagneticFieldStrength.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Angular rate of entry 0 in X, Y, Z order with one decimal. For example, X=12.345 is
        /// shown as "12.3".
        /// </summary>
        public string LeftIMUAngularRate
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.AngularRate.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.AngularRate.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.AngularRate.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Angular rate of entry 1 in X, Y, Z order with one decimal.
        /// </summary>
        public string RightIMUAngularRate
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.AngularRate.X.ToString("F1")} / {m_lstCurrentIMUData[1].Data.AngularRate.Y.ToString("F1")} / {m_lstCurrentIMUData[1].Data.AngularRate.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Euler angles of entry 0 in the order pitch, roll, yaw, each with one decimal.
        /// </summary>
        public string LeftIMUEulerAngles
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.EulerAngles.Pitch.ToString("F1")} / {m_lstCurrentIMUData[0].Data.EulerAngles.Roll.ToString("F1")} / {m_lstCurrentIMUData[0].Data.EulerAngles.Yaw.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Euler angles of entry 1 in the order pitch, roll, yaw, each with one decimal.
        /// </summary>
        public string RightIMUEulerAngles
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.EulerAngles.Pitch.ToString("F1")} / {m_lstCurrentIMUData[1].Data.EulerAngles.Roll.ToString("F1")} / {m_lstCurrentIMUData[1].Data.EulerAngles.Yaw.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Quaternion of entry 0 as four parts, W first and then X, Y, Z. The fallback therefore
        /// has four zeros instead of three.
        /// </summary>
        public string LeftIMUQuaternion
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    // One decimal keeps little of a unit quaternion. For example, components 0.707
                    // and 0.05 show as "0.7" and "0.1".
                    return $"{m_lstCurrentIMUData[0].Data.Quaternion.W.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.Quaternion.Z.ToString("F1")}";
                }
                return "0 / 0 / 0 / 0";
            }
        }

        /// <summary>
        /// Quaternion of entry 1 as W / X / Y / Z with one decimal, and a four-part zero fallback.
        /// </summary>
        public string RightIMUQuaternion
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.Quaternion.W.ToString("F1")} / {m_lstCurrentIMUData[1].Data.Quaternion.X.ToString("F1")} / {m_lstCurrentIMUData[1].Data.Quaternion.Y.ToString("F1")} / {m_lstCurrentIMUData[1].Data.Quaternion.Z.ToString("F1")}";
                }
                return "0 / 0 / 0 / 0";
            }
        }

        /// <summary>
        /// Linear acceleration of entry 0 in X, Y, Z order with one decimal. No multipliers are
        /// applied, unlike LeftIMUAcceleration.
        /// </summary>
        public string LeftIMULinearAcceleration
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.LinearAcceleration.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.LinearAcceleration.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.LinearAcceleration.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Linear acceleration of entry 1 in X, Y, Z order with one decimal and no multipliers.
        /// </summary>
        public string RightIMULinearAcceleration
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.LinearAcceleration.X.ToString("F1")} / {m_lstCurrentIMUData[1].Data.LinearAcceleration.Y.ToString("F1")} / {m_lstCurrentIMUData[1].Data.LinearAcceleration.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Gravity vector of entry 0 in X, Y, Z order with one decimal.
        /// </summary>
        public string LeftIMUGravityVector
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.GravityVector.X.ToString("F1")} / {m_lstCurrentIMUData[0].Data.GravityVector.Y.ToString("F1")} / {m_lstCurrentIMUData[0].Data.GravityVector.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Gravity vector of entry 1 in X, Y, Z order with one decimal.
        /// </summary>
        public string RightIMUGravityVector
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.GravityVector.X.ToString("F1")} / {m_lstCurrentIMUData[1].Data.GravityVector.Y.ToString("F1")} / {m_lstCurrentIMUData[1].Data.GravityVector.Z.ToString("F1")}";
                }
                return "0 / 0 / 0";
            }
        }

        /// <summary>
        /// Temperature of entry 0 as a single value with one decimal. The fallback is a single "0".
        /// </summary>
        public string LeftIMUTemperature
        {
            get
            {
                if (ShowLeftValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[0] != null))
                {
                    return $"{m_lstCurrentIMUData[0].Data.Temperature.ToString("F1")}";
                }
                return "0";
            }
        }

        /// <summary>
        /// Temperature of entry 1 as a single value with one decimal, or "0" when the right side is
        /// hidden or has no reading.
        /// </summary>
        public string RightIMUTemperature
        {
            get
            {
                if (ShowRightValues && (m_lstCurrentIMUData != null) && (m_lstCurrentIMUData[1] != null))
                {
                    return $"{m_lstCurrentIMUData[1].Data.Temperature.ToString("F1")}";
                }
                return "0";
            }
        }

        #endregion // Properties and functions for IMU data

        #region Properties and functions for Tools

        /// <summary>
        /// The live tools are shown only while a record is displayed and
        /// RecordTimestampHexStringForLiveMarker has a value. In live mode, or while that string is
        /// null, they stay collapsed.
        /// </summary>
        public System.Windows.Visibility LiveToolsVisibility
        {
            get
            {
                if ((CurrentVisualizationMode == VisualizationMode.Record) && (RecordTimestampHexStringForLiveMarker != null))
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion // Properties and functions for Tools

        #region ILiveMarkerControl properties and functions

        /// <summary>
        /// Derives list visibility from the marker count: any marker shows the list, none hides it.
        /// The setter then updates the hint and the menu panels as well.
        /// </summary>
        private void UpdateLiveMarkerListVisibility()
        {
            if (LiveMarkerList.Count > 0)
                IsLiveMarkerListVisible = true;
            else
                IsLiveMarkerListVisible = false;
        }
        /// <summary>
        /// Setting this property always notifies the view, even when the value does not change. It
        /// also recomputes the hint and decides whether the live-marker command panel and item view
        /// are shown.
        /// </summary>
        public bool IsLiveMarkerListVisible
        {
            get
            {
                return m_bIsLiveMarkerListVisible;
            }

            set
            {
                m_bIsLiveMarkerListVisible = value;
                NotifyPropertyChanged(nameof(IsLiveMarkerListVisible));

                // LiveMarkerList is announced too, so the bound list is read again whenever its
                // visibility is set.
                NotifyPropertyChanged(nameof(LiveMarkerList));

                // The hint must be updated before the branch below, because the hidden-list case
                // reads IsLiveMarkerHintVisible.
                UpdateLiveMarkerHintVisibility();

                // An open list takes precedence and hides the command panel and the single-item
                // view.
                if (IsLiveMarkerListVisible == true)
                {
                    LiveMarkerCommandMenuPanel.Visibility = Visibility.Collapsed;
                    OpenLiveMarkerItemView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // While the hint is shown, the panels keep whatever visibility they had. When
                    // the list is set from the marker count, a count of 0 makes the hint visible,
                    // so this branch is skipped.
                    if (IsLiveMarkerHintVisible == false)
                    {
                        // Panels open only when an active marker item exists and is flagged
                        // active. Otherwise both are collapsed.
                        if ((ActiveLiveMarkerItem != null) && ActiveLiveMarkerItem.IsActive == true)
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

        /// <summary>
        /// Hint flag with change notification. It is written from the live marker count in
        /// UpdateLiveMarkerHintVisibility.
        /// </summary>
        public bool IsLiveMarkerHintVisible
        {
            get
            {
                return m_bIsLiveMarkerHintVisible;
            }

            set
            {
                m_bIsLiveMarkerHintVisible = value;
                NotifyPropertyChanged(nameof(IsLiveMarkerHintVisible));
            }
        }

        /// <summary>
        /// The hint is the inverse of the list state: visible only when LiveMarkerList is empty.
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
        #endregion

        #region File access

        /// <summary>
        /// Collects record files from every compatible connected client under filePath and returns
        /// one DeviceFileInfo per distinct UTC timestamp. When no name read failed, it deletes the
        /// device files it could not use. Progress is shown on the page-wide wait screen, or on
        /// waitScreenCtrl when one is passed.
        /// </summary>
        protected async Task<List<DeviceFileInfo>> GetDeviceFileList(string filePath, WaitScreenCtrl waitScreenCtrl = null)
        {
            // Keyed by TimestampUTC, so a recording stored on two clients with the same timestamp
            // becomes one entry marked as existing on both.
            Dictionary<DateTime, DeviceFileInfo> tmpDictRecFiles = null;
            try
            {
                if (waitScreenCtrl == null)
                {
                    // A null waitScreenCtrl selects the page-wide wait screen. The same choice is
                    // made for progress updates and for hiding it in the finally block.
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                }
                else
                {
                    await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceRecordList"));
                }
                Cursor = Cursors.Wait;

                tmpDictRecFiles = new Dictionary<DateTime, DeviceFileInfo>();

                // Values from the settings. In this method only strFileDelimeter is used, to
                // compute its length.
                int nPrefixLength = Properties.Settings.Default.CustomRecordFileNamePrefixLength;
                int nSuffixLength = Properties.Settings.Default.CustomRecordFileNameSuffixLength;
                string strFileDelimeter = Properties.Settings.Default.CustomPrefixAndSuffixDelimeter;
                int nFileDelimeterLength = strFileDelimeter.Length;
                // Extensions are compared against the lower-cased extension of each name, so they
                // have to stay lower-case.
                string strRecordFileExt = ".bin"; // Binary
                string strInfoFileExt = ".info"; // Informationsdatei
                string strTaraInfoFileExt = ".tara"; // TaraInformationsdatei

                // Clients are walked by index, but file calls use the client address and record
                // calls use the index. Both must come from the same clientIdx.
                for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                    {
                        ushort clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
                        // Zero or fewer files skips the whole client, and nothing is deleted
                        // there.
                        int nNumberOfFiles = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);
                        if (nNumberOfFiles > 0)
                        {
                            string[] arrAllFilenames = new string[nNumberOfFiles];

                            // First pass reads every name by index. A failed read leaves null in
                            // its slot.
                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                arrAllFilenames[fileIdx] = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                            }

                            // Second pass retries only the slots that are still null, once each.
                            // Names that fail twice stay null.
                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                if (arrAllFilenames[fileIdx] == null)
                                {
                                    string sfileName = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                                    if (sfileName != null)
                                    {
                                        arrAllFilenames[fileIdx] = sfileName;
                                    }
                                }
                            }


                            // determine if file list can be cleanup
                            bool bCleanUpPossible = !arrAllFilenames.IfAny(null);

                            // Null names are filtered out of all three lists. Each list keeps its
                            // own positions, which are later set to null to mark files as handled.
                            List<string> lstRecFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strRecordFileExt))).ToList();
                            List<string> lstInfoFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strInfoFileExt))).ToList();
                            List<string> lstTaraFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == strTaraInfoFileExt))).ToList();

                            // perc holds the last progress percentage shown, so the wait-screen
                            // text changes only when the value rises.
                            int perc = 0;
                            for (int fileIdx = 0; fileIdx < lstRecFiles.Count; fileIdx++)
                            {
                                string sFileName = lstRecFiles[fileIdx];
                                // Repeats the .bin check already done by the filter, and also
                                // excludes empty names.
                                if ((sFileName != null) && (sFileName != "") && (Path.GetExtension(sFileName).ToLower() == ".bin"))
                                {
                                    // Partner names are built by swapping the extension text, for
                                    // example "R_01.bin" becomes "R_01.info" and "R_01.tara".
                                    // IndexOf then needs an exact, case-sensitive match in the
                                    // partner lists.
                                    string sInfoFileName = sFileName.Replace(Path.GetExtension(sFileName), strInfoFileExt);
                                    string sTaraFileName = sFileName.Replace(Path.GetExtension(sFileName), strTaraInfoFileExt);
                                    var infoIdx = lstInfoFiles.IndexOf(sInfoFileName);
                                    var taraIdx = lstTaraFiles.IndexOf(sTaraFileName);

                                    // A record is processed only when its .info partner exists. A
                                    // .bin without one stays in lstRecFiles and is deleted if
                                    // cleanup is possible.
                                    if (infoIdx != -1)
                                    {
                                        // es gibt ein Record und ein Info file
                                        try
                                        {
                                            // The file-name prefix selects the parser. Names
                                            // matching neither prefix fall through to the marking
                                            // below, so they are kept on the device without being
                                            // listed.
                                            if (Path.GetFileName(sFileName).StartsWith(ThisPage.InternalRecordFileNamePrefix))
                                            {
                                                // A newly listed record stays false unless the check
                                                // below reports that it already exists.
                                                bool recordExist = false;
                                                PlantaPressDeviceFile currFileInfoEntry = new PlantaPressDeviceFile(sFileName, null, clientIdx);
                                                currFileInfoEntry.IsFromSupportedSensor = true;
                                                // A file that could not be parsed is skipped with
                                                // continue before it is marked. Its .bin and .info
                                                // stay in the lists, so cleanup deletes them.
                                                if (currFileInfoEntry.IsInitialized == true)
                                                {
                                                    // A record already listed from another client gets
                                                    // this client added to its entry. GetRecordInfo and
                                                    // the existence check are skipped for it.
                                                    if (tmpDictRecFiles.ContainsKey(currFileInfoEntry.TimestampUTC))
                                                    {
                                                        // this is a second recording from second client, add it to the first one!
                                                        tmpDictRecFiles[currFileInfoEntry.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                    }
                                                    else
                                                    {
                                                        // The record info must contain both RecordGuid and
                                                        // PatientId, and both the master data id and the
                                                        // record GUID must parse as GUIDs. Otherwise
                                                        // recordExist stays false.
                                                        var recInfo = await ConnectionManager.Record.GetRecordInfo(clientIdx, sFileName);
                                                        string strRecordGuid = null;
                                                        string strPatientId = null;
                                                        if (recInfo != null && recInfo.TryGetValue("RecordGuid", out strRecordGuid) && recInfo.TryGetValue("PatientId", out strPatientId))
                                                        {
                                                            var masterdataGuid = Guid.Empty;
                                                            var recGuid = Guid.Empty;
                                                            if (Guid.TryParse(currFileInfoEntry.MasterDataId, out masterdataGuid) && Guid.TryParse(strRecordGuid, out recGuid))
                                                            {
                                                                // With a database server the lookup uses a record id
                                                                // built from timestamp and record GUID. Without one
                                                                // it uses the local file name, passed in the third
                                                                // argument.
                                                                if (VisuPressApp.UseDataBaseServer)
                                                                {
                                                                    string strPayLoad = RecordInfo.CreateRecordId(currFileInfoEntry.TimestampUTC, recGuid);
                                                                    recordExist = await RecordAlreadyExist(masterdataGuid, strPayLoad, null);
                                                                }
                                                                else
                                                                {
                                                                    var fileName = currFileInfoEntry.FileNameLocal;
                                                                    recordExist = await RecordAlreadyExist(masterdataGuid, null, fileName);
                                                                }
                                                            }
                                                        }

                                                        // Set only on new entries. A duplicate from another
                                                        // client keeps the value of the first entry.
                                                        currFileInfoEntry.RecordExistLocally = recordExist;
                                                        tmpDictRecFiles.Add(currFileInfoEntry.TimestampUTC, currFileInfoEntry);
                                                    }
                                                }
                                                else
                                                {
                                                    continue;
                                                }

                                            }
                                            else if (Path.GetFileName(sFileName).StartsWith(Properties.Settings.Default.SeatMat_InternalRecordFileNamePrefix))
                                            {
                                                // Seat-mat files are checked for existence before
                                                // IsInitialized is tested, unlike the PlantaPress
                                                // branch, which checks initialization first.
                                                SeatMatDeviceFile currFileInfoEntry = new SeatMatDeviceFile(sFileName, null, clientIdx);
                                                var masterdataGuid = Guid.Empty;
                                                bool isExisting = false;
                                                if (Guid.TryParse(currFileInfoEntry.MasterDataId, out masterdataGuid))
                                                {
                                                    if (VisuPressApp.UseDataBaseServer)
                                                    {
                                                        var fileName = currFileInfoEntry.FileNameLocal;
                                                        // In the database-server branch the local file name
                                                        // is passed in the second argument, the position the
                                                        // PlantaPress branch uses for the record id.
                                                        isExisting = await RecordAlreadyExist(masterdataGuid, fileName, null);
                                                    }
                                                    else
                                                    {
                                                        var fileName = currFileInfoEntry.FileNameLocal;
                                                        isExisting = await RecordAlreadyExist(masterdataGuid, null, fileName);
                                                    }
                                                }

                                                currFileInfoEntry.RecordExistLocally = isExisting;

                                                // Uninitialized seat-mat files are skipped with
                                                // continue as well, so they remain cleanup
                                                // candidates.
                                                if (currFileInfoEntry.IsInitialized == true)
                                                {
                                                    if (tmpDictRecFiles.ContainsKey(currFileInfoEntry.TimestampUTC))
                                                    {
                                                        // this is a second recording from second client, add it to the first one!
                                                        tmpDictRecFiles[currFileInfoEntry.TimestampUTC].SetRecordExistOnClient(clientIdx, true);
                                                    }
                                                    else
                                                    {
                                                        tmpDictRecFiles.Add(currFileInfoEntry.TimestampUTC, currFileInfoEntry);
                                                    }
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }

                                            // Setting entries to null removes them from the
                                            // cleanup lists, so a listed record and its partners
                                            // stay on the device.
                                            lstRecFiles[fileIdx] = null; // -> delete entries
                                            lstInfoFiles[infoIdx] = null; // -> delete entries
                                            if (taraIdx != -1)
                                            {
                                                lstTaraFiles[taraIdx] = null; // -> delete entries
                                            }
                                            // Integer percentage of records handled on this
                                            // client. With 4 records, fileIdx 0 to 3 gives 0, 25,
                                            // 50 and 75, so 100 is never shown. The value is also
                                            // computed per client and starts again for the next
                                            // one.
                                            int percNew = (100 * fileIdx / lstRecFiles.Count);
                                            if (percNew > perc)
                                            {
                                                if (waitScreenCtrl == null)
                                                {
                                                    await ChangeWaitScreenMessage(string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew), 0, null);
                                                }
                                                else
                                                {
                                                    await ChangeElementWaitScreenMessage(waitScreenCtrl, string.Format(GetPageStringResource("WaitScreenMsg_ReadDeviceRecordListProgress"), percNew), 0, null);
                                                }
                                            }
                                            perc = percNew;
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception while building one entry is logged and
                                            // that record is skipped. Its files are marked as
                                            // handled so cleanup does not delete them.
                                            await Logger.LogExceptionAsync($"GetDeviceFileList() Create FileInfo failed unexpected!", ex);
                                            lstRecFiles[fileIdx] = null; // -> keep files on device
                                            lstInfoFiles[infoIdx] = null; // -> keep files on device
                                            if (taraIdx != -1)
                                            {
                                                lstTaraFiles[taraIdx] = null; // -> keep files on device
                                            }
                                        }
                                    }

                                }
                            }

                            // Whatever is still non-null at this point was not matched or could
                            // not be used, and is deleted from this client.
                            if (bCleanUpPossible == true)
                            {
                                foreach (var fileRec in lstRecFiles)
                                {
                                    if (fileRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileRec);
                                    }
                                }
                                foreach (var fileInfoRec in lstInfoFiles)
                                {
                                    if (fileInfoRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileInfoRec);
                                    }
                                }
                                foreach (var fileTaraInfoRec in lstTaraFiles)
                                {
                                    if (fileTaraInfoRec != null)
                                    {
                                        await ConnectionManager.Files.DeleteFile(clientAddr, fileTaraInfoRec);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure ends the scan early. Entries gathered until then are still
                // returned.
                await Logger.LogExceptionAsync($"GetDeviceFileList() failed unexpected!", ex);
            }
            finally
            {
                // A short awaited pause of 10 ms before the cursor is restored and the wait screen
                // is hidden, whichever path led here.
                await Task.Delay(10);
                Cursor = Cursors.Arrow;
                if (waitScreenCtrl == null)
                {
                    HideWaitScreen(false);
                }
                else
                {
                    HideElementWaitScreen(waitScreenCtrl, false);
                }
            }
            // The dictionary's value order is returned as is, so callers get no particular sort
            // order.
            return tmpDictRecFiles.Values.ToList();
        }

        /// <summary>
        /// Lists system files under filePath on every compatible connected client. It keeps names
        /// with extension targetFileExt, or all names when targetFileExt is null. Nothing is
        /// deleted, and an empty list is returned when nothing matches or an error occurs.
        /// </summary>
        protected async Task<List<DeviceFileInfo>> GetDeviceSystemFileList(string filePath, string targetFileExt, WaitScreenCtrl waitScreenCtrl = null)
        {
            List<DeviceFileInfo> lstResultFiles = new List<DeviceFileInfo>();
            try
            {
                if (waitScreenCtrl == null)
                {
                    await ShowWaitScreen(GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));
                }
                else
                {
                    await ShowElementWaitScreen(waitScreenCtrl, GetPageStringResource("WaitScreenMsg_ReadDeviceFileList"));
                }

                for (int clientIdx = 0; clientIdx < ConnectionManager.Connection.Clients.ConnectionCount; clientIdx++)
                {
                    if (ConnectionManager.Connection.IsCompatibleClientConnected(clientIdx) == true)
                    {
                        ushort clientAddr = ConnectionManager.Connection.Clients.ClientAddressFromIndex(clientIdx);
                        int nNumberOfFiles = await ConnectionManager.Files.GetNumberOfFiles(clientAddr, filePath);
                        if (nNumberOfFiles > 0)
                        {
                            string[] arrAllFilenames = new string[nNumberOfFiles];

                            // Same two-pass name read as GetDeviceFileList: a full pass, then one
                            // retry for each name that came back null.
                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                arrAllFilenames[fileIdx] = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                            }

                            for (int fileIdx = 0; fileIdx < nNumberOfFiles; fileIdx++)
                            {
                                if (arrAllFilenames[fileIdx] == null)
                                {
                                    string sfileName = await ConnectionManager.Files.GetFilenameByIndex(clientAddr, filePath, fileIdx);
                                    if (sfileName != null)
                                    {
                                        arrAllFilenames[fileIdx] = sfileName;
                                    }
                                }
                            }

                            List<string> filteredFiles = new List<string>();
                            // targetFileExt must be lower-case and include the dot, because it is
                            // compared with the lower-cased result of Path.GetExtension.
                            if (targetFileExt != null)
                            {
                                // filter config files only
                                filteredFiles = arrAllFilenames.Where(it => ((it != null) && (Path.GetExtension(it).ToLower() == targetFileExt))).ToList();
                            }
                            else
                            {
                                // add all files to array
                                filteredFiles.AddRange(arrAllFilenames);
                            }

                            // The check inside the loop skips the null names that the unfiltered
                            // branch can let through, as well as empty names.
                            for (int i = 0; i < filteredFiles.Count; i++)
                            {
                                string sFileName = filteredFiles[i];
                                if ((sFileName != null) && (sFileName != "") && ((targetFileExt == null) || (Path.GetExtension(sFileName).ToLower() == targetFileExt)))
                                {
                                    // Files from all clients go into one list without merging. The
                                    // same name on two clients gives two entries with different
                                    // client indices.
                                    PlantaPressSystemFile currFileInfoEntry = new PlantaPressSystemFile(sFileName, null, clientIdx);
                                    currFileInfoEntry.IsFromSupportedSensor = true;
                                    // Only entries that PlantaPressSystemFile could parse are
                                    // returned. Others are dropped silently.
                                    if (currFileInfoEntry.IsInitialized == true)
                                    {
                                        lstResultFiles.Add(currFileInfoEntry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the files collected before the failure are still
                // returned.
                await Logger.LogExceptionAsync($"GetDeviceSystemFileList() failed unexpected!", ex);
            }
            finally
            {
                await Task.Delay(10);
                // This method never sets the wait cursor itself, yet the cursor is reset to Arrow
                // here on every path.
                Cursor = Cursors.Arrow;
                if (waitScreenCtrl == null)
                {
                    HideWaitScreen(false);
                }
                else
                {
                    HideElementWaitScreen(waitScreenCtrl, false);
                }
            }
            return lstResultFiles;
        }

        #endregion // File access

        /// <summary>
        /// Adds a new live marker, keeps the list sorted newest first, and then refreshes the list
        /// and its visibility.
        /// </summary>
        private async void LiveToolButton_SetLiveMarker_Click(object sender, RoutedEventArgs e)
        {
            // The label number is the marker count plus one, so with 3 markers the new one is
            // formatted with 4. The second argument is an empty string.
            ActiveLiveMarkerItem = new LiveMarkerItem(string.Format(GetPageStringResource("LiveMarkerLabelFormat"), m_LiveMarkerList.Count + 1), "");
            m_LiveMarkerList.Add(ActiveLiveMarkerItem);
            // OrderByDescending produces a new list that replaces the field, so references to the
            // old list no longer see later changes.
            m_LiveMarkerList = m_LiveMarkerList.OrderByDescending(x => x.CreationDateTime).ToList();
            // The list is updated before its visibility is recalculated, so the visibility logic
            // sees the new marker count.
            await UpdateLiveMarkerList();
            UpdateLiveMarkerListVisibility();
        }
    }
}
