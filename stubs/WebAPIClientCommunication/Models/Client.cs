// Stand-in for the device calls of the web-API client library WebAPIClientCommunication: the
// client model a device answers with. No device is ever reached, so its metaData stays null.
namespace WebAPIClientCommunication.Models
{
    /// <summary>
    /// Metadata a wireless client reports about itself.
    /// </summary>
    public class ClientMetaData
    {
        /// <summary>Wireless channel of the client.</summary>
        public int Channel { get; set; }
        /// <summary>Connection state (a FtdiCommunication.ConnectionState value).</summary>
        public int ConnectionState { get; set; }
        /// <summary>Product sub type.</summary>
        public int ProductSubType { get; set; }
        /// <summary>Hardware version.</summary>
        public string HardwareVersion { get; set; }
        /// <summary>Communication firmware version.</summary>
        public string FirmwareVersion { get; set; }
        /// <summary>Microcontroller firmware version.</summary>
        public string uCFirmwareVersion { get; set; }
        /// <summary>Serial number.</summary>
        public string SerialNumber { get; set; }
        /// <summary>Commit hash of the communication firmware.</summary>
        public string FirmwareCommitHash { get; set; }
        /// <summary>Commit description of the communication firmware.</summary>
        public string FirmwareCommitDescription { get; set; }
        /// <summary>Commit hash of the microcontroller firmware.</summary>
        public string uCFirmwareCommitHash { get; set; }
        /// <summary>Commit description of the microcontroller firmware.</summary>
        public string uCFirmwareCommitDescription { get; set; }
    }

    /// <summary>
    /// Answer of a client to a metadata request.
    /// </summary>
    public class Client
    {
        /// <summary>The client's metadata, null when no client answered.</summary>
        public ClientMetaData metaData { get; set; }

        /// <summary>Channel and serial number of the client, or that none answered.</summary>
        public override string ToString()
        {
            return metaData == null ? "no client" : "client " + metaData.Channel + " " + metaData.SerialNumber;
        }
    }
}
