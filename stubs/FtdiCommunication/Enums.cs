// Stand-in for the device library FtdiCommunication: its enums and delegates. No device is ever
// found, so the values below only ever come from the program itself.
using System;
using System.Threading.Tasks;
using FtdiCommunication.MatrixSensor.IMU;

namespace FtdiCommunication
{
    #region Enums

    /// <summary>State of a client's flash storage (SD card).</summary>
    public enum FlashStorageStatus
    {
        Error = -1,
        Format = 0,
        NoSDCard,
        FileSystemInvalid,
        Recording,
        RecordFound,
        CardIsFull,
        ErrorOrNoCardPresent,
        InvalidCard,
        CommunicationError,
        FLASH_STORAGE_ERROR_FULL = CardIsFull,
        FLASH_STORAGE_NOT_INSERTED = NoSDCard,
        FLASH_STORAGE_ERROR_IO = Error,
        FLASH_STORAGE_ERROR_DISTURBED = CommunicationError
    }

    /// <summary>Steps of a firmware update.</summary>
    public enum UpdateState
    {
        NoActive = 0,
        Init,
        InitProgress,
        PreInitClients,
        InitClients,
        InitClientsProgress,
        PreInitExtended,
        InitExtended,
        UpdateStart,
        Running,
        RunningProgress,
        JobFinished,
        UpdateSuccess,
        UpdateFinished,
        Finished,
        Aborted
    }

    /// <summary>Why the communication with a device was disturbed.</summary>
    public enum CommunicationInterruptionType
    {
        NONE = 0,
        NoError = NONE,
        NoData,
        InvalidData,
        Timeout,
        Master,
        MasterBadSignal,
        MasterAllSensor,
        MasterConnectionError,
        ClientConnectionError,
        CONNECTION_LOST,
        ACCESS_NOT_ALLOWED,
        MEASURING_NOT_ALLOWED,
        IS_CHARGING,
        IS_STATIONARY,
        CHECK_MEDUSA_FAILED
    }

    /// <summary>Wireless channel of a client.</summary>
    public enum WirelessChannel
    {
        Client0 = 0,
        Client1 = 1
    }

    /// <summary>Connection state of a device.</summary>
    public enum ConnectionState
    {
        Error = -1,
        Disconnected = 0,
        Connected = 1
    }

    /// <summary>Which events a device reports when asked for its events.</summary>
    public enum EGetEventsFilter
    {
        All = 0,
        Subscribed
    }

    /// <summary>Parity of the serial port.</summary>
    public enum Parity : uint
    {
        None = 0,
        Odd,
        Even,
        Mark,
        Space
    }

    /// <summary>Stop bits of the serial port, in the order the settings page lists them.</summary>
    public enum StopBits : uint
    {
        One = 0,
        OnePointFive,
        Two
    }

    /// <summary>Handshake of the serial port.</summary>
    public enum Handshake : uint
    {
        None = 0,
        XOnXOff,
        RequestToSend,
        RequestToSendXOnXOff
    }

    #endregion Enums

    #region Constants

    /// <summary>
    /// Addresses on the wireless link.
    /// </summary>
    public static class WifiCommunicationBase
    {
        /// <summary>Address of the USB master.</summary>
        public const ushort ADDR_MASTER = 0;
    }

    #endregion Constants

    #region Delegates

    /// <summary>Reports input buffer size, signal strength and charge of a client.</summary>
    public delegate Task NotifyNewConnectionStateInfo(ConnectionManagerFtdiBase sender, int clientIdx, long inputBufferSize, sbyte rssi, byte soci);

    /// <summary>Reports a disturbed communication with a sensor connection.</summary>
    public delegate Task NotifyDisturbedCommunication(ConnectionManagerFtdiBase sender, int nSensorConnectionIndex, CommunicationInterruptionType eInterruptionType);

    #endregion Delegates
}

namespace FtdiCommunication.MatrixSensor
{
    #region Enums

    /// <summary>Stages of the connection process shown by the connection screens.</summary>
    public enum ConnectionStages
    {
        NONE = 0,
        NOT_STARTED,
        Waiting,
        WaitingForHub,
        WaitingForClient,
        WaitingForSensor,
        ConnectingClients,
        ConnectingSensors,
        SEARCHED_CLIENTS,
        SEARCHED_SENSORS,
        ClientsConnected,
        SensorsConnected,
        Established,
        WriteDataComplete,
        ReadDataComplete,
        CompleteConnectionEstablished,
        CompleteConnectionInterrupted,
        ConnectUi_Retry,
        ConnectionStageStop,
        NoDevice,
        Error,
        ConnectionStagesCount
    }

    /// <summary>Result of a device handshake.</summary>
    public enum HandshakeState
    {
        Disconnected = 0,
        Connected,
        Blocked,
        Resetted,
        HANDSHAKE_DISCONNECTED = Disconnected,
        HANDSHAKE_CONNECTED = Connected
    }

    #endregion Enums

    #region Delegates

    /// <summary>Delivers a new pressure frame of a sensor connection.</summary>
    public delegate Task<bool> NotifyNewPressureData(int nSensorConnectionIndex, float[] arrSensorValues, int nFrameIndex, DateTime timestamp);

    /// <summary>Delivers new IMU data of a sensor connection.</summary>
    public delegate Task<bool> NotifyNewIMUData(int nSensorConnectionIndex, MatrixIMUData imuData, DateTime timestamp);

    /// <summary>Reports a new connection stage.</summary>
    public delegate void ConnectionStageChanged(object sender, ConnectionStages stage, int nClientIndex, int nSensorIndex);

    #endregion Delegates

    #region Constants

    /// <summary>
    /// Result codes of the library.
    /// </summary>
    public static class FtdiCommunicationGlobals
    {
        /// <summary>
        /// Results of the master handshake, which returns the number of masters found.
        /// </summary>
        public static class FDI_RESULT
        {
            /// <summary>Exactly one master was found and set.</summary>
            public const int OK = 1;
            /// <summary>No master was found.</summary>
            public const int NO_DEVICE = -1;
        }
    }

    /// <summary>
    /// Values shared by all matrix sensors.
    /// </summary>
    public static class MatrixBaseConstants
    {
        /// <summary>Offset added to tara values when thresholds are reset to their defaults.</summary>
        public static float DefaultTaraValuesOffset { get; set; } = 0f;
    }

    #endregion Constants
}
