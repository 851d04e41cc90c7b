// Stand-in for the device calls of the web-API client library WebAPIClientCommunication: version
// check and firmware upload to a client over the network. No device is ever reached.
using System;
using System.Threading.Tasks;

namespace WebAPIClientCommunication
{
    /// <summary>
    /// Firmware operations on a client at a URI; none is ever reached.
    /// </summary>
    public static class MessageHandling
    {
        /// <summary>Result of a firmware upload that reached no device.</summary>
        private const int m_nResultNoDevice = -1;

        /// <summary>Reads the client's firmware version: no client answers, false.</summary>
        public static bool GetVersionCheck(string strURI, out string strVersion)
        {
            strVersion = null;
            return false;
        }

        /// <summary>Uploads firmware to a client: no client answers, returns -1 (0 is success).</summary>
        public static int UploadFirmware(string strURI, Func<int, Task> onProgress, bool bClient0, out string strMessage, int nUpdateMode)
        {
            strMessage = "No device answered at " + strURI;
            return m_nResultNoDevice;
        }

        /// <summary>Uploads firmware to the sensor bound to a client: no client answers.</summary>
        public static void UploadFirmwareToBoundSensor(string strURI, int nSensorType, int nSensorConnectionId)
        {
        }
    }
}
