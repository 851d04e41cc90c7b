// Stand-in for the device library FtdiCommunication: the connection manager of the matrix sensor
// devices (USB master, wireless clients, sensors). No device is ever found: the USB master list
// is empty and every device operation answers as the driver does with nothing plugged in
// (not found, not connected, false, null). The connection still holds a device set of the
// manager's kind, as it is before any connection, from which the pages take the initial sensor
// data and device parameters (a stored record is opened without a device). The data events are
// declared and never raised, because no device ever sends data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.IMU;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using VisuPress.CoreTypes;

namespace FtdiCommunication
{
    /// <summary>Reports the progress of a file transfer from a device.</summary>
    public delegate Task NotifyFileTransferProgress(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, string filename, int percentDone);

    /// <summary>Delivers the data of a record downloaded from a device.</summary>
    public delegate Task NotifyRecordDownloadFinished(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex,
        SortedDictionary<DateTime, float[]> sensorValuesFramesetRaw, SortedDictionary<DateTime, MatrixIMUData> imuValuesFramesetRaw,
        Dictionary<string, string> recordInfo, Dictionary<ushort, byte[]> sensorProperties, float[] taraValues, bool bSuccess);

    /// <summary>
    /// Base of the connection managers: the shared USB link of all device sets.
    /// </summary>
    public abstract class ConnectionManagerFtdiBase
    {
        /// <summary>Key prefix of client entries.</summary>
        public const string CLIENT_KEY_PREFIX = "Client";

        /// <summary>Key prefix of sensor entries.</summary>
        public const string SENSOR_KEY_PREFIX = "Sensor";

        /// <summary>Creates the base for nConnectionCount connections.</summary>
        protected ConnectionManagerFtdiBase(uint nConnectionCount)
        {
            ConnectionCount = nConnectionCount;
        }

        /// <summary>Number of sensor connections.</summary>
        public uint ConnectionCount { get; }

        /// <summary>Closes the shared USB device; none is ever open.</summary>
        public void DisconnectSharedDevice()
        {
        }
    }
}

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>Reports a handshake result of a master, client or sensor.</summary>
    public delegate Task NotifyHandshakeState(int nIndex, DeviceType deviceType, HandshakeState handshakeState);

    /// <summary>
    /// A stored connection session of a device set.
    /// </summary>
    public class ConnectionSession<T> where T : MatrixDeviceSetInfo
    {
        /// <summary>The device set of the session.</summary>
        public T DeviceSetInfo { get; set; }
    }

    /// <summary>
    /// Access to stored connection sessions.
    /// </summary>
    public interface IConnectionSession<T> where T : MatrixDeviceSetInfo
    {
        /// <summary>The session with the id, null when none is stored.</summary>
        ConnectionSession<T> GetSession(string strSessionId);
    }

    /// <summary>
    /// A connection manager, split into its parts.
    /// </summary>
    public interface IMatrixConnectionManager
    {
        /// <summary>Version of the connection manager.</summary>
        int Version { get; }
        /// <summary>Searching, handshakes and connection state.</summary>
        MatrixConnection Connection { get; }
        /// <summary>Device properties, port settings and firmware update.</summary>
        MatrixDeviceSetup DeviceSetup { get; }
        /// <summary>Live data.</summary>
        MatrixMeasure Measure { get; }
        /// <summary>Recording on the devices.</summary>
        MatrixRecord Record { get; }
        /// <summary>Files on the devices.</summary>
        MatrixFiles Files { get; }
        /// <summary>The stored session with the id, null when none is stored.</summary>
        ConnectionSession<MatrixDeviceSetInfo> GetSession(string strSessionId);
    }

    /// <summary>
    /// Connection manager of the device sets of type T.
    /// </summary>
    public class MatrixConnectionManager<T> : ConnectionManagerFtdiBase, IMatrixConnectionManager, IConnectionSession<T> where T : MatrixDeviceSetInfo
    {
        /// <summary>Creates the manager for nConnectionCount sensor connections.</summary>
        public MatrixConnectionManager(uint nConnectionCount) : base(nConnectionCount)
        {
            Connection = new MatrixConnection(nConnectionCount, () => Activator.CreateInstance<T>());
            DeviceSetup = new MatrixDeviceSetup();
            Measure = new MatrixMeasure(nConnectionCount);
            Record = new MatrixRecord();
            Files = new MatrixFiles();
        }

        /// <summary>Prefix of the record file names the devices write.</summary>
        public string InternalRecordFileNamePrefix { get; set; } = "";

        /// <inheritdoc/>
        public int Version { get; } = 1;
        /// <inheritdoc/>
        public MatrixConnection Connection { get; }
        /// <inheritdoc/>
        public MatrixDeviceSetup DeviceSetup { get; }
        /// <inheritdoc/>
        public MatrixMeasure Measure { get; }
        /// <inheritdoc/>
        public MatrixRecord Record { get; }
        /// <inheritdoc/>
        public MatrixFiles Files { get; }
        /// <inheritdoc/>
        public List<string> SupportedFW_Master_Comm { get; } = new List<string>();
        /// <inheritdoc/>
        public List<int> SupportedFW_Master_Comm_MAJOR { get; } = new List<int>();
        /// <inheritdoc/>
        public List<string> SupportedFW_Client_Comm { get; } = new List<string>();
        /// <inheritdoc/>
        public List<int> SupportedFW_Client_Comm_MAJOR { get; } = new List<int>();
        /// <inheritdoc/>
        public List<string> SupportedFW_Client_uC { get; } = new List<string>();
        /// <inheritdoc/>
        public List<int> SupportedFW_Client_uC_MAJOR { get; } = new List<int>();
        /// <inheritdoc/>
        public List<string> SupportedHW_Client { get; } = new List<string>();
        /// <inheritdoc/>
        public List<int> SupportedHW_Client_MAJOR { get; } = new List<int>();

        /// <summary>
        /// A session is stored when a device set was connected; none ever is, so there is none.
        /// </summary>
        public ConnectionSession<T> GetSession(string strSessionId)
        {
            return null;
        }

        ConnectionSession<MatrixDeviceSetInfo> IMatrixConnectionManager.GetSession(string strSessionId)
        {
            return null;
        }
    }

    #region Parts

    /// <summary>Callbacks the library offers for its own operations.</summary>
    public class MatrixConnectionCallbacks
    {
        /// <summary>Receives the progress of a device search in percent.</summary>
        public Action<int> OnDeviceSearchProggressCallback { get; set; }
    }

    /// <summary>Drives the connection screen control during a connection.</summary>
    public class MatrixConnectionControl
    {
        /// <summary>
        /// Shows a line on the control that shows the connection process, on the control's thread;
        /// null until a control is set. Kept as a delegate, so the part loads without WPF.
        /// </summary>
        private Action<string> m_ShowDescription;

        /// <summary>Sets the control that shows the connection process.</summary>
        public void InitConnectionProcessControl(ConnectionScreenCtrl connectionScreenCtrl)
        {
            m_ShowDescription = strDescription => connectionScreenCtrl.Dispatcher.InvokeAsync(() => connectionScreenCtrl.Description = strDescription);
        }

        /// <summary>Shows a line on the control, if one is set.</summary>
        internal void ShowDescription(string strDescription)
        {
            m_ShowDescription?.Invoke(strDescription);
        }

        /// <summary>Resets the shown topology (master, clients, sensors).</summary>
        public void InitDeviceConnectionTopology(bool isWifiMeasure)
        {
        }
    }

    /// <summary>
    /// Searching, handshakes and state of the connections.
    /// </summary>
    public class MatrixConnection
    {
        /// <summary>
        /// The device set of the manager's kind, made on its first read (its device parameters
        /// need the running application, which is there when the pages first read it).
        /// </summary>
        private readonly Lazy<MatrixDeviceSetInfo> m_CurrentDeviceSet;

        /// <summary>Creates the part for nConnectionCount connections and the device set createDeviceSet makes.</summary>
        public MatrixConnection(uint nConnectionCount, Func<MatrixDeviceSetInfo> createDeviceSet)
        {
            m_CurrentDeviceSet = new Lazy<MatrixDeviceSetInfo>(createDeviceSet, LazyThreadSafetyMode.PublicationOnly);
            Master = new MatrixMaster(ConnectionControl);
            Clients = new MatrixClients(nConnectionCount);
            Sensors = new MatrixSensors(nConnectionCount);
            ComPort = new string[nConnectionCount];
        }

        /// <summary>Raised when the communication with a connection is disturbed.</summary>
        public event NotifyDisturbedCommunication OnDisturbedCommunication;

        /// <summary>The USB master.</summary>
        public MatrixMaster Master { get; }
        /// <summary>The wireless clients.</summary>
        public MatrixClients Clients { get; }
        /// <summary>The sensors.</summary>
        public MatrixSensors Sensors { get; }
        /// <summary>Stored device set configurations.</summary>
        public MatrixClientSets ClientSets { get; } = new MatrixClientSets();
        /// <summary>The library's callbacks.</summary>
        public MatrixConnectionCallbacks Callbacks { get; } = new MatrixConnectionCallbacks();
        /// <summary>Drives the connection screen control.</summary>
        public MatrixConnectionControl ConnectionControl { get; } = new MatrixConnectionControl();
        /// <summary>COM port per connection.</summary>
        public string[] ComPort { get; }
        /// <summary>
        /// The device set of the connection: the manager's kind with its initial sensor data, as
        /// it is before any connection; none is ever connected to it.
        /// </summary>
        public MatrixDeviceSetInfo CurrentConnectedDeviceSet
        {
            get { return m_CurrentDeviceSet.Value; }
        }

        /// <summary>False: no device set is connected.</summary>
        public bool HasCurrentConnectedDeviceSet
        {
            get { return false; }
        }

        /// <summary>False: no client is connected.</summary>
        public bool AreAllCompatibleClientsConnected
        {
            get { return false; }
        }

        /// <summary>False: no connection exists to be disturbed.</summary>
        public bool IsAtLeastOneConnectionDisturbed
        {
            get { return false; }
        }

        /// <summary>False: no client is connected.</summary>
        public bool IsCompatibleClientConnected(int nClientIdx)
        {
            return false;
        }

        /// <summary>False: no client is connected.</summary>
        public bool IsCompatibleClientAndSensorConnected(int nClientIdx)
        {
            return false;
        }

        /// <summary>False: no connection exists.</summary>
        public bool IsConnectionDisturbed(int nClientIdx)
        {
            return false;
        }

        /// <summary>False: the state never changes without a connection.</summary>
        public bool IsDisturbedStateChanged(int nClientIdx, CommunicationInterruptionType eInterruptionType)
        {
            return false;
        }

        /// <summary>False: no device has events subscribed.</summary>
        public bool AreHandshakeEventsSubscribed(ushort nAddress)
        {
            return false;
        }

        /// <summary>Fails: there is no device set to connect.</summary>
        public Task<bool> ConnectCurrentDeviceSet(bool bReconnect)
        {
            return Task.FromResult(false);
        }

        /// <summary>Cancels running connection operations; none run.</summary>
        public void CancelConnectionOperations()
        {
        }

        /// <summary>Forgets the connected device; none is connected.</summary>
        public void CleanupConnectedDevice()
        {
        }
    }

    /// <summary>
    /// The USB master.
    /// </summary>
    public class MatrixMaster
    {
        /// <summary>Time a search for a master takes before it gives up.</summary>
        private const int m_nMasterSearchTimeoutInMs = 1000;

        /// <summary>Shows the search's result on the connection screen control.</summary>
        private readonly MatrixConnectionControl m_ConnectionControl;

        /// <summary>Creates the master part that reports to connectionControl.</summary>
        public MatrixMaster(MatrixConnectionControl connectionControl)
        {
            m_ConnectionControl = connectionControl;
        }

        /// <summary>The USB master in use; null, none is ever found.</summary>
        public FTDI_USBDeviceInfo CurrentUSBMasterInfo
        {
            get { return null; }
        }

        /// <summary>False: no master is set.</summary>
        public bool IsCurrentUSBMasterSet
        {
            get { return false; }
        }

        /// <summary>False: no master is set, so none is blocked.</summary>
        public bool IsCurrentUSBMasterBlocked
        {
            get { return false; }
        }

        /// <summary>The USB masters plugged in: none.</summary>
        public List<FTDI_USBDeviceInfo> GetFTDIUSBDevices()
        {
            return new List<FTDI_USBDeviceInfo>();
        }

        /// <summary>The plugged master with a PnP id: none.</summary>
        public FTDI_USBDeviceInfo GetPluggedUSBDevice(string strPnPDeviceId)
        {
            return null;
        }

        /// <summary>Fails: the device is not plugged in.</summary>
        public Task<bool> SetCurrentUSBMaster(FTDI_USBDeviceInfo usbDevice)
        {
            return Task.FromResult(false);
        }

        /// <summary>Releases the master in use; none is in use.</summary>
        public void DisposeCurrentUSBMaster()
        {
        }

        /// <summary>Finds no device.</summary>
        public Task<bool> SearchDevices(Action<int> onProgress, bool bForceCompleteReconnect)
        {
            return Task.FromResult(false);
        }

        /// <summary>No master answers: no events.</summary>
        public Task<ushort[]> GetEvents(EGetEventsFilter filter)
        {
            return Task.FromResult<ushort[]>(null);
        }

        /// <summary>Fails: no master answers.</summary>
        public Task<bool> SubscribeEvents(ushort[] arrEvents)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Searches for a master for the search time and finds none: shows so on the connection
        /// screen control and returns -1 (no master); otherwise it returns the number of masters
        /// found. A cancel ends the search with an OperationCanceledException.
        /// </summary>
        public async Task<int> HandleMasterHandshake(CancellationToken cancellationToken, NotifyHandshakeState onHandshakeState)
        {
            await Task.Delay(m_nMasterSearchTimeoutInMs, cancellationToken);
            m_ConnectionControl.ShowDescription(VisuPress.Properties.VisuPressMainWindow.ConnectionScreenMsg_NoUsbDeviceFound);
            return FtdiCommunicationGlobals.FDI_RESULT.NO_DEVICE;
        }
    }

    /// <summary>
    /// The wireless clients.
    /// </summary>
    public class MatrixClients
    {
        /// <summary>Creates the part for nConnectionCount clients.</summary>
        public MatrixClients(uint nConnectionCount)
        {
            ConnectionCount = nConnectionCount;
            FoundClientPropertyDictionaries = ResetArrayForAllConnections<Dictionary<ushort, byte[]>>(null).Select(d => new Dictionary<ushort, byte[]>()).ToArray();
        }

        /// <summary>Reports buffer size, signal strength and charge of a client; never raised.</summary>
        public event NotifyNewConnectionStateInfo OnNewConnectionStateInfo;

        /// <summary>Number of client connections.</summary>
        public uint ConnectionCount { get; }
        /// <summary>Properties found per client: none.</summary>
        public Dictionary<ushort, byte[]>[] FoundClientPropertyDictionaries { get; }

        /// <summary>An array with one entry per connection, each set to value.</summary>
        public TValue[] ResetArrayForAllConnections<TValue>(TValue value)
        {
            return Enumerable.Repeat(value, (int)ConnectionCount).ToArray();
        }

        /// <summary>Wireless address of a client (the master has address 0).</summary>
        public byte ClientAddressFromIndex(int nClientIdx)
        {
            return (byte)(nClientIdx + 1);
        }

        /// <summary>Index of a client from its wireless address.</summary>
        public byte ClientIndexFromAddress(ushort nAddress)
        {
            return (byte)(nAddress - 1);
        }

        /// <summary>Signal strength of a client: none received.</summary>
        public sbyte GetRSSI(int nClientIdx)
        {
            return sbyte.MinValue;
        }

        /// <summary>Pauses handshake operations; none run.</summary>
        public void SetHandshakeOperationsPauseState(bool bPause, int nTimeoutInMs)
        {
        }

        /// <summary>Forgets received state infos; none were received.</summary>
        public void ResetConnectionStateInfos()
        {
        }

        /// <summary>No client answers: no events.</summary>
        public Task<ushort[]> GetEvents(ushort nAddress, EGetEventsFilter filter)
        {
            return Task.FromResult<ushort[]>(null);
        }

        /// <summary>Fails: no client answers.</summary>
        public Task<bool> SubscribeEvents(ushort nAddress, ushort[] arrEvents)
        {
            return Task.FromResult(false);
        }

        /// <summary>Finds no client and no sensor.</summary>
        public Task<bool> HandleClientSensorHandshake(CancellationToken cancellationToken, NotifyHandshakeState onClientHandshakeState, NotifyHandshakeState onSensorHandshakeState)
        {
            return Task.FromResult(false);
        }

        /// <summary>False: no client is pairing.</summary>
        public bool IsClientPairing(int nAddress)
        {
            return false;
        }

        /// <summary>False: no client is connected.</summary>
        public Task<bool> IsClientPairedAndPhysicalConnected(string strPnPDeviceId, int nAddress)
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails: no master to pair with.</summary>
        public Task<bool> PairClient(int nClientIdx, ushort nAddress)
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails: no master to pair with; no address.</summary>
        public Task<PhysicalAddress> PairClientEx(byte nClientIdx, ushort nAddress)
        {
            return Task.FromResult<PhysicalAddress>(null);
        }
    }

    /// <summary>
    /// The sensors.
    /// </summary>
    public class MatrixSensors
    {
        /// <summary>Creates the part for nConnectionCount sensors.</summary>
        public MatrixSensors(uint nConnectionCount)
        {
            FoundSensorPropertyDictionaries = Enumerable.Range(0, (int)nConnectionCount).Select(i => new Dictionary<ushort, byte[]>()).ToArray();
        }

        /// <summary>Properties found per sensor: none.</summary>
        public Dictionary<ushort, byte[]>[] FoundSensorPropertyDictionaries { get; }

        /// <summary>Reads type, sub type, variant, size and hardware version from sensor properties.</summary>
        public bool GetSensorIdentifiersFromSensorProperties(ref Dictionary<ushort, byte[]> sensorProperties, ref ushort nSensorType, ref ushort nSensorSubType, ref ushort nSensorVariant, ref ushort nMatrixSize, ref string strSensorHWVersion)
        {
            return MatrixDeviceSetInfo.MatrixSensorData.GetSensorParameters(sensorProperties, ref nSensorType, ref nSensorSubType, ref nSensorVariant, ref nMatrixSize, ref strSensorHWVersion);
        }
    }

    /// <summary>
    /// Device set configurations stored on a USB master.
    /// </summary>
    public class MatrixClientSets
    {
        /// <summary>Ids stored on the master: none, no master answers.</summary>
        public Task<List<string>> GetListOfClientSetCfgs(string strPnPDeviceId)
        {
            return Task.FromResult(new List<string>());
        }

        /// <summary>A stored configuration: none.</summary>
        public Task<DeviceSetConfigCore> GetClientSetCfg(string strPnPDeviceId, string strId)
        {
            return Task.FromResult<DeviceSetConfigCore>(null);
        }

        /// <summary>The active configuration id: none.</summary>
        public Task<string> GetActiveClientSetCfg(string strPnPDeviceId)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>Fails: no master answers.</summary>
        public Task<bool> ActivateClientSetCfg(string strPnPDeviceId, string strId)
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails: no master answers.</summary>
        public Task<bool> DeleteClientSetCfg(string strPnPDeviceId, string strId)
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails: no master answers.</summary>
        public Task<bool> SaveClientSetCfg(string strPnPDeviceId, DeviceSetConfigCore config)
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Live data of the sensors.
    /// </summary>
    public class MatrixMeasure
    {
        /// <summary>Number of clients; an answer per client has this length.</summary>
        private readonly uint m_nConnectionCount;

        /// <summary>Creates the part for nConnectionCount clients.</summary>
        public MatrixMeasure(uint nConnectionCount)
        {
            m_nConnectionCount = nConnectionCount;
        }

        /// <summary>New pressure frame of a sensor; never raised, no device sends data.</summary>
        public event NotifyNewPressureData OnNewPressureData;
        /// <summary>New IMU data of a sensor; never raised, no device sends data.</summary>
        public event NotifyNewIMUData OnNewIMUData;

        /// <summary>False: nothing is listened to.</summary>
        public bool IsListeningForStreamData
        {
            get { return false; }
        }

        /// <summary>False: no stream is started.</summary>
        public bool IsDataStreamingStarted(int nClientIdx)
        {
            return false;
        }

        /// <summary>Starts reading; no device sends anything.</summary>
        public void StartDataReading()
        {
        }

        /// <summary>Fails: no device to stop.</summary>
        public Task<bool> StopDataReading()
        {
            return Task.FromResult(false);
        }

        /// <summary>Cancels listening; nothing is listened to.</summary>
        public void CancelListeningData()
        {
        }

        /// <summary>Pauses listening; nothing is listened to.</summary>
        public void PauseListeningData()
        {
        }

        /// <summary>Pauses streaming; nothing streams.</summary>
        public Task PauseStreamingData()
        {
            return Task.CompletedTask;
        }

        /// <summary>Aborts streaming and listening; nothing runs.</summary>
        public Task AbortStreamingAndListening()
        {
            return Task.CompletedTask;
        }

        /// <summary>Fails: no client to save to.</summary>
        public Task<bool> SaveTaraToClient(int nClientIdx, float[] arrTaraValues)
        {
            return Task.FromResult(false);
        }

        /// <summary>No client answers: no tara info.</summary>
        public Task<KeyValuePair<string, float[]>?> GetTaraInfoFromClient(int nClientIdx)
        {
            return Task.FromResult<KeyValuePair<string, float[]>?>(null);
        }

        /// <summary>Fails for every client: none answers (false for each).</summary>
        public Task<bool[]> SetIMUDataRequest(string strIMUVersion, IMUDataRequest request)
        {
            return Task.FromResult(new bool[m_nConnectionCount]);
        }

        /// <summary>Fails for every client: none answers (false for each).</summary>
        public Task<bool[]> SetScanRate(int nScanRateInHz)
        {
            return Task.FromResult(new bool[m_nConnectionCount]);
        }
    }

    /// <summary>
    /// Recording on the devices.
    /// </summary>
    public class MatrixRecord
    {
        /// <summary>Time stamp of the running record; none.</summary>
        public DateTime? CurrentRecordTimeStampUtc { get; set; }
        /// <summary>Time stamps of the running record per client; none.</summary>
        public string[] CurrentRecordTimestamp
        {
            get { return null; }
        }

        /// <summary>The running record's file; none.</summary>
        public DeviceFileInfo CurrentRecordDeviceFile
        {
            get { return null; }
        }

        /// <summary>Folder of the records on a device.</summary>
        public string RecordsFolderOnDevice { get; } = "";
        /// <summary>Show the connection view while downloading.</summary>
        public bool ShowConnectionViewForRecordDownload { get; set; }
        /// <summary>False: nothing is listened to.</summary>
        public bool IsListeningForStreamData
        {
            get { return false; }
        }

        /// <summary>False: nothing is listened to.</summary>
        public bool IsListeningForDataCancellationRequested
        {
            get { return false; }
        }

        /// <summary>False: nothing is downloaded.</summary>
        public bool IsProcessDownloadDataCancellationRequested
        {
            get { return false; }
        }

        /// <summary>The SD card states cannot be read: null.</summary>
        public Task<FlashStorageStatus[]> CheckSDCardStatusCurrentDeviceSet()
        {
            return Task.FromResult<FlashStorageStatus[]>(null);
        }

        /// <summary>No client answers: no record info.</summary>
        public Task<Dictionary<string, string>> GetRecordInfo(int clientIndex, string strFilePathDevice = null)
        {
            return Task.FromResult<Dictionary<string, string>>(null);
        }

        /// <summary>Fails: no device to synchronize.</summary>
        public Task<bool> SynchronizeTime()
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails with -1: no device records.</summary>
        public Task<int> StartRemoteRecord(Guid masterDataId, TimeSpan? recordTime, string strDescription)
        {
            return Task.FromResult(-1);
        }

        /// <summary>Fails: no record runs.</summary>
        public Task<bool> StopRemoteRecord()
        {
            return Task.FromResult(false);
        }

        /// <summary>Fails: no device holds the record; no callback is called.</summary>
        public Task<bool> DownloadRecordData(DeviceFileInfo deviceFile, NotifyRecordDownloadFinished onFinished, NotifyFileTransferProgress onProgress)
        {
            return Task.FromResult(false);
        }

        /// <summary>Cancels processing of downloaded data; none is processed.</summary>
        public void CancelProcessingDownloadData()
        {
        }
    }

    /// <summary>
    /// Files on the devices.
    /// </summary>
    public class MatrixFiles
    {
        /// <summary>No device answers: no files.</summary>
        public Task<int> GetNumberOfFiles(ushort nAddress, string strFolder)
        {
            return Task.FromResult(0);
        }

        /// <summary>No device answers: no name.</summary>
        public Task<string> GetFilenameByIndex(ushort nAddress, string strFolder, int nFileIdx)
        {
            return Task.FromResult<string>(null);
        }

        /// <summary>No device answers: no data.</summary>
        public Task<byte[]> DownloadFile(ushort nAddress, string strFilePath, NotifyFileTransferProgress onProgress = null)
        {
            return Task.FromResult<byte[]>(null);
        }

        /// <summary>Fails: no device answers.</summary>
        public Task<bool> DeleteFile(ushort nAddress, string strFilePath)
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Device properties and port settings.
    /// </summary>
    public class MatrixDeviceSetup
    {
        /// <summary>Byte order of the device communication.</summary>
        public Endianess CommunicationEndianess
        {
            get { return CommunicationIsBigEndian ? Endianess.BigEndian : Endianess.LittleEndian; }
        }

        /// <summary>True when devices send big-endian data.</summary>
        public bool CommunicationIsBigEndian
        {
            get { return BaseConstants.CommunicationIsBigEndian; }
        }

        /// <summary>The USB master's settings and properties.</summary>
        public MatrixMasterSetup Master { get; } = new MatrixMasterSetup();
        /// <summary>The clients' properties.</summary>
        public MatrixClientsSetup Clients { get; } = new MatrixClientsSetup();
        /// <summary>The sensors' properties.</summary>
        public MatrixSensorsSetup Sensors { get; } = new MatrixSensorsSetup();
    }

    /// <summary>Settings and properties of the USB master.</summary>
    public class MatrixMasterSetup
    {
        /// <summary>Serial port settings used to open a master.</summary>
        public PortSettings DefaultPortSettings { get; set; } = new PortSettings();
        /// <summary>FT4222 settings used to open a master.</summary>
        public FT4222Settings DefaultFT4222Settings { get; set; } = new FT4222Settings();
        /// <summary>No master answers: no property.</summary>
        public Task<byte[]> GetMasterDeviceProperty(string strPnPDeviceId, ushort nPropertyId)
        {
            return Task.FromResult<byte[]>(null);
        }

    }

    /// <summary>Properties of the clients.</summary>
    public class MatrixClientsSetup
    {
        /// <summary>No client answers: no property.</summary>
        public Task<byte[]> GetClientDeviceProperty(string strPnPDeviceId, ushort nAddress, ushort nPropertyId)
        {
            return Task.FromResult<byte[]>(null);
        }

    }

    /// <summary>Properties of the sensors.</summary>
    public class MatrixSensorsSetup
    {
        /// <summary>No sensor answers: no property.</summary>
        public Task<byte[]> GetSensorDeviceProperty(string strPnPDeviceId, ushort nAddress, ushort nPropertyId)
        {
            return Task.FromResult<byte[]>(null);
        }

    }

    #endregion Parts
}
