using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents;
using VisuPress.PlantaPress;
using VisuPress.SeatMat;

namespace VisuPress
{
    public partial class VisuPressApp
    {
        #region Fields

        /// <summary>
        /// Number of clients each connection manager serves: the setup and the PlantaPress manager
        /// two (left and right plate), the SeatMat manager one mat.
        /// </summary>
        private const uint SetupConnectionCount = 2;
        private const uint PlantaPressConnectionCount = 2;
        private const uint SeatMatConnectionCount = 1;

        private IMatrixConnectionManager[] m_arrConnectionManager;
        private ConnectionManagerType m_eCurrentConnectionManagerType = ConnectionManagerType.PlantaPress;

        private string m_strActiveConnectionSessionId = "";
        private int m_nActiveConnectionSessionIndex = -1;

        /// <summary>
        /// Per client index: does its firmware support multi file / timer recording
        /// </summary>
        private Dictionary<int, bool> m_dictPlantaPress_MultiFileRecordingSupported = new Dictionary<int, bool>();
        private Dictionary<int, bool> m_dictPlantaPress_TimerRecordingSupported = new Dictionary<int, bool>();
        private Dictionary<int, bool> m_dictSeatMat_MultiFileRecordingSupported = new Dictionary<int, bool>();
        private Dictionary<int, bool> m_dictSeatMat_TimerRecordingSupported = new Dictionary<int, bool>();

        #endregion

        #region Connection managers

        /// <summary>
        /// Creates the connection managers of the device types, indexed by ConnectionManagerType
        /// (0 Setup, 1 PlantaPress, 2 SeatMat, 3 BedMat, which has none), with the port settings of
        /// the general settings.
        /// </summary>
        private void InitConnectionManagers()
        {
            GeneralSettings generalSettings = new GeneralSettings();

            m_arrConnectionManager = new IMatrixConnectionManager[]
            {
                SetupConnectionManager.GetInstance(SetupConnectionCount),
                PlantaPressConnectionManager.GetInstance(PlantaPressConnectionCount),
                SeatMatConnectionManager.GetInstance(SeatMatConnectionCount),
                null
            };

            foreach (IMatrixConnectionManager manager in m_arrConnectionManager.Where(m => m != null))
            {
                manager.DeviceSetup.Master.DefaultPortSettings = generalSettings.GetPortsSettings();
                manager.DeviceSetup.Master.DefaultFT4222Settings = generalSettings.GetFT4222Settings();
            }
        }

        /// <summary>
        /// The connection managers, index = (int)ConnectionManagerType; a device type without
        /// manager holds null.
        /// </summary>
        public IMatrixConnectionManager[] ArrayConnectionManager
        {
            get { return m_arrConnectionManager; }
        }

        /// <summary>
        /// Connection manager of the settings page (device setup).
        /// </summary>
        public MatrixConnectionManager<DeviceSetInfo_Setup> Setup_ConnectionManager
        {
            get { return (MatrixConnectionManager<DeviceSetInfo_Setup>)m_arrConnectionManager[(int)ConnectionManagerType.Setup]; }
        }

        /// <summary>
        /// Connection manager of the PlantaPress foot plates.
        /// </summary>
        public MatrixConnectionManager<DeviceSetInfo_PlantaPress> PlantaPress_ConnectionManager
        {
            get { return (MatrixConnectionManager<DeviceSetInfo_PlantaPress>)m_arrConnectionManager[(int)ConnectionManagerType.PlantaPress]; }
        }

        /// <summary>
        /// Connection manager of the SeatMat seat mat.
        /// </summary>
        public MatrixConnectionManager<DeviceSetInfo_SeatMat> SeatMat_ConnectionManager
        {
            get { return (MatrixConnectionManager<DeviceSetInfo_SeatMat>)m_arrConnectionManager[(int)ConnectionManagerType.SeatMat]; }
        }

        /// <summary>
        /// Device type the user works with.
        /// </summary>
        public ConnectionManagerType CurrentConnectionManagerType
        {
            get { return m_eCurrentConnectionManagerType; }
        }

        /// <summary>
        /// Connection manager of the current device type.
        /// </summary>
        public IMatrixConnectionManager CurrentConnectionManager
        {
            get { return m_arrConnectionManager[(int)m_eCurrentConnectionManagerType]; }
        }

        /// <summary>
        /// Makes the device type current. False, and nothing changes, when the type has no
        /// connection manager.
        /// </summary>
        public Task<bool> SetCurrentConnectionManagerIndex(ConnectionManagerType connectionManagerType)
        {
            if (m_arrConnectionManager[(int)connectionManagerType] == null)
            {
                return Task.FromResult(false);
            }

            m_eCurrentConnectionManagerType = connectionManagerType;
            return Task.FromResult(true);
        }

        #endregion

        #region Connection sessions

        /// <summary>
        /// Master data id the kept connection session belongs to ("" without session).
        /// </summary>
        public string ActiveConnectionSessionId
        {
            get { return m_strActiveConnectionSessionId; }
        }

        /// <summary>
        /// Connection manager index (ConnectionManagerType) of the kept connection session, -1
        /// without session.
        /// </summary>
        public int ActiveConnectionSessionIndex
        {
            get { return m_nActiveConnectionSessionIndex; }
        }

        /// <summary>
        /// Keeps the connection of the current device set as session of the current master data,
        /// so it can be restored when the measurement page is opened again (only with
        /// ConnectionSessionEnabled). Always lets the caller go on.
        /// </summary>
        public Task<bool> HandleSession<T>() where T : MatrixDeviceSetInfo
        {
            if (VisuPress.Properties.Settings.Default.ConnectionSessionEnabled && (CurrentConnectionManager is IConnectionSession<T>))
            {
                m_strActiveConnectionSessionId = CurrentMasterDataId.ToString();
                m_nActiveConnectionSessionIndex = (int)m_eCurrentConnectionManagerType;
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Forgets the kept connection session of the given master data id.
        /// </summary>
        public Task RemoveSession<T>(string sessionId) where T : MatrixDeviceSetInfo
        {
            if (sessionId == m_strActiveConnectionSessionId)
            {
                m_strActiveConnectionSessionId = "";
                m_nActiveConnectionSessionIndex = -1;
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Device features

        /// <summary>
        /// The SeatMat measurement is offered when the settings list SeatMat among the supported
        /// devices.
        /// </summary>
        public bool SeatMatMeasuring_Enabled
        {
            get
            {
                return (VisuPress.Properties.Settings.Default.SupportedVisuPressDevices != null)
                    && VisuPress.Properties.Settings.Default.SupportedVisuPressDevices.Contains(ConnectionManagerType.SeatMat.ToString());
            }
        }

        /// <summary>
        /// Device set configurations may be used with this program.
        /// </summary>
        public bool PlantaPress_DeviceSetConfigFeature_Allowed
        {
            get { return true; }
        }

        /// <summary>
        /// The connected USB master supports device set configurations.
        /// </summary>
        public bool PlantaPress_DeviceSetConfigFeature_Enabled { get; set; }

        /// <summary>
        /// Interpolation of the sensor values chosen for the visualization.
        /// </summary>
        public SensorInterpolationVariant PlantaPress_CurrentSensorInterpolationVariant
        {
            get { return (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant; }
        }

        /// <summary>
        /// Interpolation of the sensor values chosen for the SeatMat visualization.
        /// </summary>
        public SensorInterpolationVariant SeatMat_CurrentSensorInterpolationVariant
        {
            get { return (SensorInterpolationVariant)MeasuringComponents.Properties.Settings.Default.CurrentSensorInterpolationVariant; }
        }

        /// <summary>
        /// Multi file recording is allowed when every connected client supports it.
        /// </summary>
        public bool PlantaPress_MultiFileRecordingAllowed
        {
            get { return m_dictPlantaPress_MultiFileRecordingSupported.Values.All(supported => supported); }
        }

        /// <summary>
        /// Timer recording is allowed when every connected client supports it.
        /// </summary>
        public bool PlantaPress_TimerRecordingAllowed
        {
            get { return m_dictPlantaPress_TimerRecordingSupported.Values.All(supported => supported); }
        }

        /// <summary>
        /// Multi file recording of the seat mat is allowed when every connected client supports it.
        /// </summary>
        public bool SeatMat_MultiFileRecordingAllowed
        {
            get { return m_dictSeatMat_MultiFileRecordingSupported.Values.All(supported => supported); }
        }

        /// <summary>
        /// Timer recording of the seat mat is allowed when every connected client supports it.
        /// </summary>
        public bool SeatMat_TimerRecordingAllowed
        {
            get { return m_dictSeatMat_TimerRecordingSupported.Values.All(supported => supported); }
        }

        /// <summary>
        /// A recording may be saved at once from the live data (without download from the device).
        /// </summary>
        public bool PlantaPress_FastSaveRecordAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// A seat mat recording may be saved at once from the live data.
        /// </summary>
        public bool SeatMat_FastSaveRecordAllowed
        {
            get { return true; }
        }

        /// <summary>
        /// Notes whether the firmware of the client supports multi file recording.
        /// </summary>
        public void PlantaPress_SetMultiFileRecordingSupported(int clientIdx, bool bSupported)
        {
            m_dictPlantaPress_MultiFileRecordingSupported[clientIdx] = bSupported;
        }

        /// <summary>
        /// Notes whether the firmware of the client supports timer recording.
        /// </summary>
        public void PlantaPress_SetTimerRecordingSupported(int clientIdx, bool bSupported)
        {
            m_dictPlantaPress_TimerRecordingSupported[clientIdx] = bSupported;
        }

        /// <summary>
        /// Notes whether the firmware of the seat mat client supports multi file recording.
        /// </summary>
        public void SeatMat_SetMultiFileRecordingSupported(int clientIdx, bool bSupported)
        {
            m_dictSeatMat_MultiFileRecordingSupported[clientIdx] = bSupported;
        }

        /// <summary>
        /// Notes whether the firmware of the seat mat client supports timer recording.
        /// </summary>
        public void SeatMat_SetTimerRecordingSupported(int clientIdx, bool bSupported)
        {
            m_dictSeatMat_TimerRecordingSupported[clientIdx] = bSupported;
        }

        #endregion
    }
}
