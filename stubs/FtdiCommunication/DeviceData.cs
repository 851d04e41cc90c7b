// Stand-in for the device library FtdiCommunication: device data types (USB device info, device
// files, port and FT4222 settings, the library's settings). They hold their data for real; no
// device is ever found.
using System;
using System.ComponentModel;
using System.IO;
using FTD2XX_NET;
using TT_FTD2XX_NET;

namespace FtdiCommunication
{
    /// <summary>
    /// A USB master as the FTDI driver lists it.
    /// </summary>
    public class FTDI_USBDeviceInfo
    {
        /// <summary>
        /// Creates the info from a driver list entry.
        /// </summary>
        public FTDI_USBDeviceInfo(string strName, FTDI.FT_DEVICE_INFO_NODE deviceInfoNode, string strComPort, bool bIsInUse)
        {
            Name = strName;
            ComPort = strComPort ?? "";
            IsInUse = bIsInUse;
            SerialNumber = deviceInfoNode.SerialNumber;
            Flags = deviceInfoNode.Flags.ToString();
            Type = deviceInfoNode.Type.ToString();
            ID = deviceInfoNode.ID.ToString("X8");
            LocationID = deviceInfoNode.LocId.ToString();
            PnPDeviceId = string.Format("FTDIBUS\\VID_{0:X4}+PID_{1:X4}+{2}\\0000", deviceInfoNode.ID >> 16, deviceInfoNode.ID & 0xFFFF, deviceInfoNode.SerialNumber);
        }

        /// <summary>Display name.</summary>
        public string Name { get; set; }
        /// <summary>Serial number.</summary>
        public string SerialNumber { get; }
        /// <summary>COM port, empty when the device is in use.</summary>
        public string ComPort { get; }
        /// <summary>True when another program has opened the device.</summary>
        public bool IsInUse { get; }
        /// <summary>Driver flags.</summary>
        public string Flags { get; }
        /// <summary>Chip type name (an FTDI.FT_DEVICE name).</summary>
        public string Type { get; }
        /// <summary>Vendor and product id as hex.</summary>
        public string ID { get; }
        /// <summary>Location id.</summary>
        public string LocationID { get; }
        /// <summary>Plug and play id.</summary>
        public string PnPDeviceId { get; }

        /// <summary>The display name, as the USB master selection lists the device.</summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A record file stored on a device. Products derive from it and read their data from the
    /// file name in InitFromFilePathName.
    /// </summary>
    public abstract class DeviceFileInfo : INotifyPropertyChanged
    {
        #region Fields

        private bool m_bRecordExistLocally;
        private readonly bool[] m_arrRecordExistOnClient = new bool[2];

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates the info of the file filePathName on the device, found on client fromClientIdx.
        /// </summary>
        protected DeviceFileInfo(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1)
        {
            FilePathDevice = filePathName;
            FileName = Path.GetFileName(filePathName);
            FileExtension = Path.GetExtension(filePathName);
            FirstFoundOnClientIndex = fromClientIdx;
            if (timestamp != null)
            {
                TimestampUTC = timestamp.Value;
            }
            if (fromClientIdx >= 0)
            {
                SetRecordExistOnClient(fromClientIdx, true);
            }
            IsInitialized = InitFromFilePathName(filePathName, timestamp, fromClientIdx);
        }

        #endregion Constructors

        #region Properties

        /// <summary>Raised when a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Path of the file on the device.</summary>
        public string FilePathDevice { get; }
        /// <summary>Name of the file.</summary>
        public string FileName { get; }
        /// <summary>Extension of the file.</summary>
        public string FileExtension { get; set; }
        /// <summary>Customer prefix read from the file name.</summary>
        public string FileNamePrefix { get; set; } = "";
        /// <summary>Customer suffix read from the file name.</summary>
        public string FileNameSuffix { get; set; } = "";
        /// <summary>Index of the client the file was found on first.</summary>
        public int FirstFoundOnClientIndex { get; }
        /// <summary>Time of the record in UTC.</summary>
        public DateTime TimestampUTC { get; set; }
        /// <summary>True when the record's data could be read from the file name.</summary>
        public bool IsInitialized { get; }

        /// <summary>Time of the record in local time.</summary>
        public DateTime TimestampLocalTime
        {
            get { return TimestampUTC.ToLocalTime(); }
        }

        /// <summary>True when the record was downloaded already.</summary>
        public bool RecordExistLocally
        {
            get { return m_bRecordExistLocally; }
            set { m_bRecordExistLocally = value; NotifyPropertyChanged(nameof(RecordExistLocally)); }
        }

        /// <summary>True when client 0 holds the file.</summary>
        public bool RecordExistOnClient0
        {
            get { return m_arrRecordExistOnClient[0]; }
        }

        /// <summary>True when client 1 holds the file.</summary>
        public bool RecordExistOnClient1
        {
            get { return m_arrRecordExistOnClient[1]; }
        }

        /// <summary>Local file name of the record.</summary>
        public abstract string FileNameLocal { get; }

        #endregion Properties

        #region Methods

        /// <summary>Marks whether a client holds the file.</summary>
        public void SetRecordExistOnClient(int nClientIdx, bool bExists)
        {
            m_arrRecordExistOnClient[nClientIdx] = bExists;
            NotifyPropertyChanged(nClientIdx == 0 ? nameof(RecordExistOnClient0) : nameof(RecordExistOnClient1));
        }

        /// <summary>Reads the record's data from the file name.</summary>
        protected abstract bool InitFromFilePathName(string filePathName, DateTime? timestamp = null, int fromClientIdx = -1);

        /// <summary>Raises PropertyChanged.</summary>
        protected void NotifyPropertyChanged(string strPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }

        /// <summary>The file name, as the download selection lists the file.</summary>
        public override string ToString()
        {
            return FileName;
        }

        #endregion Methods
    }

    /// <summary>
    /// Serial port settings of the USB master.
    /// </summary>
    public class PortSettings
    {
        /// <summary>Baud rate.</summary>
        public int BaudRate { get; set; }
        /// <summary>Parity.</summary>
        public Parity Parity { get; set; }
        /// <summary>Stop bits.</summary>
        public StopBits StopBits { get; set; }
        /// <summary>Data bits.</summary>
        public int DataBits { get; set; }
        /// <summary>Handshake.</summary>
        public Handshake HandshakeMode { get; set; }
        /// <summary>Write timeout of the serial port.</summary>
        public int SerialPortWriteTimeoutInMS { get; set; }
        /// <summary>Read timeout of the serial port.</summary>
        public int SerialPortReadTimeoutInMS { get; set; }
        /// <summary>Write access timeout.</summary>
        public uint WriteAccessTimeoutInMs { get; set; }
        /// <summary>Read access timeout.</summary>
        public uint ReadAccessTimeoutInMs { get; set; }
    }

    /// <summary>
    /// Helpers for device settings.
    /// </summary>
    public static class SettingsHelper
    {
        /// <summary>
        /// Product sub type of a sensor from its serial number; -1 when the serial number names
        /// none this stand-in knows.
        /// </summary>
        public static int GetProductSubTypeBySn(string strSerialNumber)
        {
            return -1;
        }
    }
}

namespace FtdiCommunication.MatrixSensor
{
    /// <summary>
    /// FT4222 SPI bridge settings of the USB master.
    /// </summary>
    public class FT4222Settings
    {
        /// <summary>System clock.</summary>
        public TT_FTDI.FT4222_ClockRate ClockRate { get; set; }
        /// <summary>SPI protocol of the slave.</summary>
        public TT_FTDI.SPI_SlaveProtocol SPI_SlaveProtocol { get; set; }
        /// <summary>Drive strength of the clock line.</summary>
        public TT_FTDI.SPI_DrivingStrength SPI_ClockStrength { get; set; }
        /// <summary>Drive strength of the data lines.</summary>
        public TT_FTDI.SPI_DrivingStrength SPI_IOStrength { get; set; }
        /// <summary>Drive strength of the slave select line.</summary>
        public TT_FTDI.SPI_DrivingStrength SPI_SSOStrength { get; set; }
        /// <summary>Suspend out on GPIO.</summary>
        public bool GPIO_Suspendout { get; set; }
        /// <summary>Direction of each GPIO pin.</summary>
        public TT_FTDI.GPIO_Dir[] GPIO_PinDirections { get; set; }
        /// <summary>GPIO port written to.</summary>
        public TT_FTDI.GPIO_Port GPIO_PortForWrite { get; set; }
        /// <summary>SPI transaction index.</summary>
        public int SPI_TransactionIndex { get; set; }
    }
}

namespace FtdiCommunication.Properties
{
    /// <summary>
    /// Settings of the library: the LED colours of a device while searching and when connected.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>The settings.</summary>
        public static Settings Default { get; } = new Settings();

        /// <summary>LED colour while searching.</summary>
        public System.Drawing.Color DeviceLEDColorSearching { get; set; }

        /// <summary>LED colour when connected.</summary>
        public System.Drawing.Color DeviceLEDColorConnected { get; set; }
    }
}
