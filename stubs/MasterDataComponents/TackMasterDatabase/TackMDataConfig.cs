// Stand-in for the maker's patient data library MasterDataComponents: the configuration the wireless
// master reports about itself and its clients (device sub types, signal strengths, firmware
// versions). No device is ever connected here, so it holds what a master that never answered
// leaves: no clients, no signal strengths, no firmware features, no known versions.
using System.Collections.Generic;
using System.Threading.Tasks;
using Helpers;
using MasterDataComponents.TackMasterDatabase.TackMDataSensors;

namespace MasterDataComponents.TackMasterDatabase.TackMDataConfig
{
    /// <summary>
    /// Configuration of the devices of the wireless master.
    /// </summary>
    public class TackMasterConfiguration
    {
        /// <summary>
        /// A wireless client of the master.
        /// </summary>
        public class TackMDevicesClient
        {
            #region Properties

            /// <summary>
            /// The client the master last reported; as no master answers, one that reported nothing.
            /// </summary>
            public static TackMDevicesClient Instance { get; } = new TackMDevicesClient();

            /// <summary>
            /// Product sub type of the client; none until the client reports one.
            /// </summary>
            public DeviceSubType eProductSubType { get; set; } = DeviceSubType.eDeviceSubType_None;

            /// <summary>
            /// Whether a sensor is bound to the client.
            /// </summary>
            public bool BHasSensor { get; set; }

            /// <summary>
            /// Whether the client keeps its time in step with the master.
            /// </summary>
            public bool BHasTimeSync { get; set; }

            /// <summary>
            /// Connection id of the sensor bound to the client.
            /// </summary>
            public int BySensorConnectionID { get; set; }

            /// <summary>
            /// Network address of the client.
            /// </summary>
            public string DeviceIpAddress { get; set; }

            #endregion Properties
        }
    }

    /// <summary>
    /// Signal strengths the master reports for its clients.
    /// </summary>
    public class TackDevicesSignalStrength
    {
        #region Fields

        /// <summary>
        /// Signal strength in percent of each client; empty, as no master answers.
        /// </summary>
        public readonly List<uint> m_list_dwSignalStrength = new List<uint>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// The signal strengths of the master.
        /// </summary>
        public static TackDevicesSignalStrength Instance { get; } = new TackDevicesSignalStrength();

        #endregion Properties
    }

    /// <summary>
    /// What the master reports about its firmware and its device configurations.
    /// </summary>
    public class TackMasterDatabase
    {
        #region Properties

        /// <summary>
        /// The master's data; as no master answers, it reports no features.
        /// </summary>
        public static TackMasterDatabase Instance { get; } = new TackMasterDatabase();

        /// <summary>
        /// Whether the master's firmware can pair an anchor sensor.
        /// </summary>
        public bool bFirmware_PairingAnchorEnable { get; set; }

        /// <summary>
        /// Device configurations of the master.
        /// </summary>
        public MasterConfigurations instanceMasterConfigurations { get; } = new MasterConfigurations();

        #endregion Properties
    }

    /// <summary>
    /// Device configurations of the master and the firmware versions that belong to them.
    /// </summary>
    public class MasterConfigurations
    {
        #region Properties

        /// <summary>
        /// Devices the master is configured for; none, as no master answers.
        /// </summary>
        public List<TackMasterConfiguration.TackMDevicesClient> TackMDevices { get; } = new List<TackMasterConfiguration.TackMDevicesClient>();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Text shown for a sensor type of a device sub type: the name of the sensor type.
        /// </summary>
        public static string GetSensorTypeTextLabelFromSensorType(DeviceSubType eDeviceSubType, int nSensorType)
        {
            return ((SensorType)nSensorType).ToString();
        }

        /// <summary>
        /// Firmware version of a client type with a sensor type for a sensor version among the
        /// configured devices; none is configured, so no version is known (empty).
        /// </summary>
        public static void GetClientVersion(int nClientType, int nSensorProductSubType, int nMajor, int nMinor, int nBugFix, List<TackMasterConfiguration.TackMDevicesClient> listDevices, out string strVersion)
        {
            strVersion = "";
        }

        #endregion Methods
    }

    /// <summary>
    /// State of the session with the master.
    /// </summary>
    public static class SessionDetails
    {
        /// <summary>
        /// Resource name of the icon of the sensor type a serial number names; none is known (null).
        /// </summary>
        public static string GetSensorTypeIconFromSn(string strSerialNumber)
        {
            return null;
        }

        /// <summary>
        /// Checks the connections to the master and its clients; there is none to check.
        /// </summary>
        public static Task CheckConnectionsAsync()
        {
            return Task.CompletedTask;
        }
    }
}
