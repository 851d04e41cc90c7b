namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Constants shared by the program, its records and its plug-ins: the ids of the device and
    /// sensor properties (keys of the property dictionaries of a device set and of each sensor),
    /// record format versions, and the global byte order and compression switches.
    /// </summary>
    public static class BaseConstants
    {
        #region Device properties (base station / client)

        /// <summary>Serial number of the device (string).</summary>
        public const ushort PROP_DEVICE_SERIALNUMBER = 0x0001;
        /// <summary>Hardware version of the device (string).</summary>
        public const ushort PROP_DEVICE_HWVERSION = 0x0003;
        /// <summary>Firmware version of the communication module (string).</summary>
        public const ushort PROP_DEVICE_FWVERSION_COMMMODULE = 0x0004;
        /// <summary>Firmware version of the microprocessor (string).</summary>
        public const ushort PROP_DEVICE_FWVERSION_MICROPROC = 0x0007;
        /// <summary>Scan frequency asked for by the program (ushort, Hz).</summary>
        public const ushort PROP_DEVICE_DESIREDSCANFREQ = 0x000A;
        /// <summary>Scan frequency the device really uses (ushort, Hz).</summary>
        public const ushort PROP_DEVICE_USEDSCANFREQ = 0x000B;

        #endregion Device properties (base station / client)

        #region Sensor properties

        /// <summary>Serial number of the sensor (string).</summary>
        public const ushort PROP_SENSOR_SERIALNUMBER = 0x0101;
        /// <summary>Raw sensor type (Int16, see <see cref="VisuPressSensorType"/>).</summary>
        public const ushort PROP_SENSOR_TYPE = 0x0102;
        /// <summary>Sensor sub type, e.g. the side (Int16).</summary>
        public const ushort PROP_SENSOR_SUBTYPE = 0x0103;
        /// <summary>Sensor model, e.g. the size variant (Int16, see <see cref="PlantaPressVariants"/>).</summary>
        public const ushort PROP_SENSOR_MODEL = 0x0104;
        /// <summary>Product version of the sensor (string).</summary>
        public const ushort PROP_SENSOR_PRODUCTVERSION = 0x0105;
        /// <summary>Hardware version of the sensor (string).</summary>
        public const ushort PROP_SENSOR_HWVERSION = 0x0106;
        /// <summary>Time stamp of the last calibration (unix time stamp bytes).</summary>
        public const ushort PROP_SENSOR_LASTCALIBRATED = 0x0107;
        /// <summary>Used life time of the sensor (uint).</summary>
        public const ushort PROP_SENSOR_LIFETIMEINFO = 0x0108;
        /// <summary>Life time limit of the sensor (uint).</summary>
        public const ushort PROP_SENSOR_LIFETIMEINFOLIMIT = 0x0109;
        /// <summary>Width of the sensor area in mm (float).</summary>
        public const ushort PROP_SENSOR_WIDTH_IN_MM = 0x010A;
        /// <summary>Height of the sensor area in mm (float).</summary>
        public const ushort PROP_SENSOR_HEIGHT_IN_MM = 0x010B;

        #endregion Sensor properties

        #region Record format

        /// <summary>
        /// First record format version that stores the sensor values and scale limits as 4-byte
        /// floats instead of 8-byte doubles.
        /// </summary>
        public const double RECORDFORMATVERSION_USESFLOAT_SENSORVALUES = 4.0;

        /// <summary>
        /// Whether binary record files are written compressed.
        /// </summary>
        public static bool CompressBinaryRecords { get; set; } = true;

        #endregion Record format

        #region Communication

        /// <summary>
        /// Byte order of the data the devices send and of the binary records; false means little
        /// endian.
        /// </summary>
        public static bool CommunicationIsBigEndian { get; set; } = false;

        #endregion Communication
    }
}
