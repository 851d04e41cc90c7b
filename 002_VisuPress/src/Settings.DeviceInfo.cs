using System;
using System.Linq;
using System.Threading.Tasks;
using FtdiCommunication;
using MasterDataComponents.TackMasterDatabase.TackMDataConfig;
using Talmevio.AppConstructionKit.AppDialog;

namespace VisuPress
{
    public partial class Settings : VisuPressPageBase
    {
        #region Device information

        private bool m_bSyncToClientButtonVisibility = false;
        private bool m_bRefreshBoundSensorVisibility = false;
        private bool m_bSupportPairingAnchor = false;
        private bool m_bShowServiceSensorButton = false;

        private string m_strMasterFWVersion_uC = m_strInfoDefault;

        /// <summary>
        /// Communication firmware version of the client last checked by <see cref="VerBoundSensorUpdateVer"/>
        /// or <see cref="VerAnchorSensorUpdateVer"/>.
        /// </summary>
        private string m_strSensorClientFWVersion = null;

        /// <summary>
        /// Firmware version the client last checked offers for update; null when it offers none.
        /// </summary>
        private string m_strSensorClientUpdateVersion = null;

        /// <summary>
        /// Whether the button that syncs the device time to the client is shown.
        /// </summary>
        public bool SyncToClientButtonVisibility
        {
            get
            {
                return m_bSyncToClientButtonVisibility;
            }
            set
            {
                m_bSyncToClientButtonVisibility = value;
                NotifyPropertyChanged("SyncToClientButtonVisibility");
            }
        }

        /// <summary>
        /// Whether the bound sensor can be refreshed.
        /// </summary>
        public bool RefreshBoundSensorVisibility
        {
            get
            {
                return m_bRefreshBoundSensorVisibility;
            }
            set
            {
                m_bRefreshBoundSensorVisibility = value;
                NotifyPropertyChanged("RefreshBoundSensorVisibility");
            }
        }

        /// <summary>
        /// Whether the master's firmware and the client product can pair an anchor sensor.
        /// </summary>
        public bool SupportPairingAnchor
        {
            get
            {
                return m_bSupportPairingAnchor;
            }
            set
            {
                m_bSupportPairingAnchor = value;
                NotifyPropertyChanged("SupportPairingAnchor");
            }
        }

        /// <summary>
        /// Whether the button that puts the sensors into service mode is shown.
        /// </summary>
        public bool ShowServiceSensorButton
        {
            get
            {
                return m_bShowServiceSensorButton;
            }
            set
            {
                m_bShowServiceSensorButton = value;
                NotifyPropertyChanged("ShowServiceSensorButton");
            }
        }

        /// <summary>
        /// Microcontroller firmware version of the master; a number, or the default text when unknown.
        /// </summary>
        public string MasterFWVersion_uC
        {
            get
            {
                return m_strMasterFWVersion_uC;
            }
            set
            {
                m_strMasterFWVersion_uC = value;
                NotifyPropertyChanged("MasterFWVersion_uC");
            }
        }

        /// <summary>
        /// Number of sensors bound to the clients the master is configured for.
        /// </summary>
        public uint NumberOfSensors
        {
            get
            {
                return (uint)TackMasterDatabase.Instance.instanceMasterConfigurations.TackMDevices.Count(client => client.BHasSensor);
            }
        }

        /// <summary>
        /// Whether the sensors are in service mode; the firmware check is skipped then.
        /// </summary>
        private bool IsSensorService { get; set; }

        /// <summary>
        /// Whether the last reconnect of the client failed, so that it has to be connected again.
        /// </summary>
        private bool IsClientNeedConnect { get; set; }

        /// <summary>
        /// Reads the firmware version the client of the bound sensor (Client0) offers for update.
        /// </summary>
        private void VerBoundSensorUpdateVer()
        {
            ReadSensorClientUpdateVersion(WirelessChannel.Client0, Client0FWVersion_Comm);
        }

        /// <summary>
        /// Reads the firmware version the client of the anchor sensor (Client1) offers for update.
        /// </summary>
        private void VerAnchorSensorUpdateVer()
        {
            ReadSensorClientUpdateVersion(WirelessChannel.Client1, Client1FWVersion_Comm);
        }

        /// <summary>
        /// Keeps the installed firmware version of the client on the channel and asks the client,
        /// at its address, for the version it offers for update.
        /// </summary>
        private void ReadSensorClientUpdateVersion(WirelessChannel eChannel, string strInstalledVersion)
        {
            m_strSensorClientFWVersion = strInstalledVersion;
            m_strSensorClientUpdateVersion = null;

            TackMasterConfiguration.TackMDevicesClient clientDevice = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(eChannel);
            if (clientDevice != null)
            {
                string strVersion;
                if (WebAPIClientCommunication.MessageHandling.GetVersionCheck("http://" + clientDevice.DeviceIpAddress, out strVersion))
                {
                    m_strSensorClientUpdateVersion = strVersion;
                }
            }
        }

        /// <summary>
        /// Returns true when the client last checked runs the firmware version it offers, or offers
        /// none.
        /// </summary>
        private bool FirmwarVersionVerification()
        {
            return (m_strSensorClientUpdateVersion == null) || (m_strSensorClientUpdateVersion == m_strSensorClientFWVersion);
        }

        /// <summary>
        /// The sensor firmware is uploaded through the client's address, so every client with a
        /// bound sensor must have one. Otherwise false is returned with the message to show.
        /// </summary>
        private bool CanUpdateSensor(out string strSensorUpdateErrorMsg)
        {
            foreach (WirelessChannel eChannel in Enum.GetValues(typeof(WirelessChannel)))
            {
                TackMasterConfiguration.TackMDevicesClient clientDevice = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(eChannel);
                if ((clientDevice != null) && clientDevice.BHasSensor && string.IsNullOrEmpty(clientDevice.DeviceIpAddress))
                {
                    strSensorUpdateErrorMsg = GetPageStringResource("ConnectMissingClientFirmwareUpdateDialogText");
                    return false;
                }
            }

            strSensorUpdateErrorMsg = null;
            return true;
        }

        /// <summary>
        /// Connects the client that keeps its time in step with the master again, so it takes the
        /// master's time; IsClientNeedConnect tells whether that failed.
        /// </summary>
        private async Task SyncDeviceTimeTask()
        {
            TackMasterConfiguration.TackMDevicesClient clientDevice = MessageDispatcher.GetDevice<TackMasterConfiguration.TackMDevicesClient>(WirelessChannel.Client0);
            if ((clientDevice != null) && clientDevice.BHasTimeSync)
            {
                var result = await MessageDispatcher.ConnectClient();
                IsClientNeedConnect = (result.resultCode != OperationResult.OK);
            }
        }

        /// <summary>
        /// Reads the device information again after the firmware has changed.
        /// </summary>
        private async Task SyncDevicesInformations()
        {
            await CheckDeviceVersions(asUpdateVerification: true);
        }

        #endregion // Device information
    }
}
