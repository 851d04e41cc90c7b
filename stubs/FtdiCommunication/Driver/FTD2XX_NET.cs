// Stand-in for FTDI's managed D2XX driver wrapper FTD2XX_NET: only the device-info node and the
// device-type list the program uses. The driver calls themselves are never made; no device is found.
using System;

namespace FTD2XX_NET
{
    /// <summary>
    /// Holds the driver's data types the program uses.
    /// </summary>
    public class FTDI
    {
        #region Types

        /// <summary>
        /// Device types as the driver reports them; the program fills it by Enum.Parse from the
        /// type name a device info carries, so every name the driver can report exists here.
        /// </summary>
        public enum FT_DEVICE
        {
            FT_DEVICE_BM = 0,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232,
            FT_DEVICE_232R,
            FT_DEVICE_2232H,
            FT_DEVICE_4232H,
            FT_DEVICE_232H,
            FT_DEVICE_X_SERIES,
            FT_DEVICE_4222H_0,
            FT_DEVICE_4222H_1_2,
            FT_DEVICE_4222H_3,
            FT_DEVICE_4222_PROG,
            FT_DEVICE_900,
            FT_DEVICE_930,
            FT_DEVICE_UMFTPD3A,
            FT_DEVICE_2233HP,
            FT_DEVICE_4233HP,
            FT_DEVICE_2232HP,
            FT_DEVICE_4232HP,
            FT_DEVICE_233HP,
            FT_DEVICE_232HP,
            FT_DEVICE_2232HA,
            FT_DEVICE_4232HA
        }

        /// <summary>
        /// One entry of the driver's device list.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            /// <summary>Device flags (opened, high speed).</summary>
            public uint Flags;
            /// <summary>Chip type.</summary>
            public FT_DEVICE Type;
            /// <summary>Vendor and product id.</summary>
            public uint ID;
            /// <summary>Physical location id.</summary>
            public uint LocId;
            /// <summary>Serial number.</summary>
            public string SerialNumber;
            /// <summary>Description.</summary>
            public string Description;
            /// <summary>Handle of an opened device, IntPtr.Zero otherwise.</summary>
            public IntPtr ftHandle;
        }

        #endregion Types
    }
}
