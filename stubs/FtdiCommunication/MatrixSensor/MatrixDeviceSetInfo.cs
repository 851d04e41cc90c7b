// Stand-in for the device library FtdiCommunication: the device set data type. It holds the sensor
// data of each connection and the registered device parameter variants for real; no device is
// ever found, so its data only comes from the program and from loaded records.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;

namespace FtdiCommunication.MatrixSensor.Pressure
{
    /// <summary>
    /// Side on which a sensor sits. The names of a value share its text (Stringified), the one the
    /// resource keys of the pages are built with.
    /// </summary>
    public enum HorizontalPosition
    {
        [Description("Undefined")] Undefined = -1,
        [Description("Undefined")] None = Undefined,
        [Description("Undefined")] NONE = Undefined,
        [Description("Undefined")] NA = Undefined,
        [Description("Undefined")] NotSet = Undefined,
        [Description("Undefined")] Unset = Undefined,
        [Description("Undefined")] ClientUnset = Undefined,
        [Description("Left")] Left = 0,
        [Description("Left")] LeftPosition = Left,
        [Description("Left")] LeftSensor = Left,
        [Description("Left")] LeftMostPress = Left,
        [Description("Left")] HP_Left = Left,
        [Description("Right")] Right = 1,
        [Description("Right")] RightPosition = Right,
        [Description("Right")] RightSensor = Right,
        [Description("Right")] RightMostPress = Right,
        [Description("Right")] HP_Right = Right,
        Center = 2,
        HP_Both = 3
    }

    /// <summary>
    /// A set of sensor connections (one per client) with the sensor data of each and the device
    /// parameter variants a product supports. Products derive from it and register their variants
    /// in SetSupportedDeviceParameters.
    /// </summary>
    [DataContract(Name = "MatrixDeviceSetInfo")]
    [KnownType(typeof(MatrixSensorData))]
    public abstract class MatrixDeviceSetInfo : ICloneable
    {
        #region Nested types

        /// <summary>
        /// Identity, properties and device parameters of the sensor on one connection.
        /// </summary>
        [DataContract(Name = "MatrixSensorData")]
        public class MatrixSensorData
        {
            /// <summary>
            /// Creates empty sensor data.
            /// </summary>
            public MatrixSensorData() : this(0, 0, 0, 0, 0, null)
            {
                IsInitialized = false;
            }

            /// <summary>
            /// Creates the data of a sensor; its properties tell its identity as a sensor reports
            /// it (read back by GetSensorParameters).
            /// </summary>
            public MatrixSensorData(ushort sensorTypeId, ushort sensorSubTypeId, ushort sensorVariantId, int sensorPositionId, ushort matrixSize, string sensorHWVersion)
            {
                SensorProperties[BaseConstants.PROP_SENSOR_TYPE] = TransferData.ConvertToBytesFrom(sensorTypeId, BaseConstants.CommunicationIsBigEndian);
                SensorProperties[BaseConstants.PROP_SENSOR_SUBTYPE] = TransferData.ConvertToBytesFrom(sensorSubTypeId, BaseConstants.CommunicationIsBigEndian);
                SensorProperties[BaseConstants.PROP_SENSOR_MODEL] = TransferData.ConvertToBytesFrom(sensorVariantId, BaseConstants.CommunicationIsBigEndian);
                SensorProperties[PROP_SENSOR_MATRIXSIZE] = TransferData.ConvertToBytesFrom(matrixSize, BaseConstants.CommunicationIsBigEndian);
                SensorProperties[BaseConstants.PROP_SENSOR_HWVERSION] = TransferData.StringToByteArray(sensorHWVersion, IMU.Endianess.LittleEndian);
                SensorTypeId = sensorTypeId;
                SensorSubTypeId = sensorSubTypeId;
                SensorVariantId = sensorVariantId;
                SensorPositionId = sensorPositionId;
                MatrixSize = matrixSize;
                SensorHWVersion = sensorHWVersion;
                SensorThresholdParameters = new SensorThresholdParameters(matrixSize);
                IsInitialized = true;
            }

            /// <summary>Sensor type.</summary>
            [DataMember] public ushort SensorTypeId { get; set; }
            /// <summary>Sensor sub type (0 left, 1 right for insoles).</summary>
            [DataMember] public ushort SensorSubTypeId { get; set; }
            /// <summary>Sensor variant (model, size).</summary>
            [DataMember] public ushort SensorVariantId { get; set; }
            /// <summary>Position of the sensor (0 left, 1 right).</summary>
            [DataMember] public int SensorPositionId { get; set; }
            /// <summary>Number of sensor cells.</summary>
            [DataMember] public uint MatrixSize { get; set; }
            /// <summary>Hardware version of the sensor.</summary>
            [DataMember] public string SensorHWVersion { get; set; }
            /// <summary>Serial number of the sensor.</summary>
            [DataMember] public string SensorSerialNumber { get; set; }
            /// <summary>Serial number of the client the sensor is plugged into.</summary>
            [DataMember] public string DeviceSerialNumber { get; set; }
            /// <summary>Sensor surface in mm²; unless set, the width times the height its properties give.</summary>
            [DataMember]
            public uint SensorSurfaceAreaInMM2
            {
                get
                {
                    float fWidth, fHeight;
                    return (m_nSensorSurfaceAreaInMM2 == 0 && TryGetSizeInMM(out fWidth, out fHeight)) ? (uint)Math.Round(fWidth * fHeight) : m_nSensorSurfaceAreaInMM2;
                }
                set { m_nSensorSurfaceAreaInMM2 = value; }
            }

            private uint m_nSensorSurfaceAreaInMM2;

            /// <summary>Property id under which the sensor reports its number of cells.</summary>
            private const ushort PROP_SENSOR_MATRIXSIZE = 0x010C;

            /// <summary>Properties read from the client.</summary>
            [DataMember] public Dictionary<ushort, byte[]> ClientProperties { get; set; } = new Dictionary<ushort, byte[]>();
            /// <summary>Properties read from the sensor.</summary>
            [DataMember] public Dictionary<ushort, byte[]> SensorProperties { get; set; } = new Dictionary<ushort, byte[]>();
            /// <summary>Tara and neutral thresholds of the sensor.</summary>
            [DataMember] public SensorThresholdParameters SensorThresholdParameters { get; set; }
            /// <summary>Device parameters (icons, render parameters) of the sensor.</summary>
            public MatrixSensorDeviceParametersBase DeviceParameters { get; set; }

            /// <summary>True when the sensor's calibration parameters were read and validated.</summary>
            [DataMember] public bool SensorCalibrationParametersValidated { get; set; }

            /// <summary>True when the data was created with the sensor's identity.</summary>
            [DataMember] public bool IsInitialized { get; private set; }

            /// <summary>
            /// Reads type, sub type, variant, matrix size and hardware version from sensor properties
            /// (the ones a sensor reports, in the communication byte order); false when type or
            /// matrix size are missing.
            /// </summary>
            public static bool GetSensorParameters(Dictionary<ushort, byte[]> sensorProperties, ref ushort nSensorType, ref ushort nSensorSubType, ref ushort nSensorVariant, ref ushort nMatrixSize, ref string strSensorHWVersion)
            {
                ushort nValue;
                byte[] arrHWVersion;
                if (TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_SUBTYPE, out nValue))
                    nSensorSubType = nValue;
                if (TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_MODEL, out nValue))
                    nSensorVariant = nValue;
                if (sensorProperties != null && sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out arrHWVersion))
                    strSensorHWVersion = TransferData.ByteArrayToString(arrHWVersion, false);
                bool bType = TransferData.GetDeviceProperty(sensorProperties, BaseConstants.PROP_SENSOR_TYPE, out nValue);
                if (bType)
                    nSensorType = nValue;
                bool bMatrixSize = TransferData.GetDeviceProperty(sensorProperties, PROP_SENSOR_MATRIXSIZE, out nValue);
                if (bMatrixSize)
                    nMatrixSize = nValue;
                return bType && bMatrixSize;
            }

            /// <summary>Width and height of the sensor area in mm as its properties give them; false without them.</summary>
            internal bool TryGetSizeInMM(out float fWidth, out float fHeight)
            {
                return TransferData.GetDeviceProperty(SensorProperties, BaseConstants.PROP_SENSOR_WIDTH_IN_MM, out fWidth, false) &
                       TransferData.GetDeviceProperty(SensorProperties, BaseConstants.PROP_SENSOR_HEIGHT_IN_MM, out fHeight, false) && fWidth > 0 && fHeight > 0;
            }

            /// <summary>
            /// Copies the data; the device parameters are cloned.
            /// </summary>
            public MatrixSensorData(MatrixSensorData other)
                : this(other.SensorTypeId, other.SensorSubTypeId, other.SensorVariantId, other.SensorPositionId, (ushort)other.MatrixSize, other.SensorHWVersion)
            {
                SensorSerialNumber = other.SensorSerialNumber;
                DeviceSerialNumber = other.DeviceSerialNumber;
                SensorSurfaceAreaInMM2 = other.SensorSurfaceAreaInMM2;
                SensorCalibrationParametersValidated = other.SensorCalibrationParametersValidated;
                ClientProperties = other.ClientProperties == null ? null : new Dictionary<ushort, byte[]>(other.ClientProperties);
                SensorProperties = other.SensorProperties == null ? null : new Dictionary<ushort, byte[]>(other.SensorProperties);
                SensorThresholdParameters = other.SensorThresholdParameters == null ? null : new SensorThresholdParameters(other.SensorThresholdParameters);
                DeviceParameters = other.DeviceParameters == null ? null : (MatrixSensorDeviceParametersBase)other.DeviceParameters.Clone();
            }
        }

        #endregion Nested types

        #region Fields

        /// <summary>Sensor data per connection.</summary>
        [DataMember]
        protected MatrixSensorData[] m_SensorDataArray = new MatrixSensorData[0];

        /// <summary>Visualization position per connection.</summary>
        [DataMember]
        protected int[] m_arrVisualizationPositions = new int[0];

        /// <summary>Registered device parameter variants by sensor type, sub type, variant and hardware version.</summary>
        private Dictionary<string, MatrixSensorDeviceParametersBase> m_dicDeviceParameterVariants = new Dictionary<string, MatrixSensorDeviceParametersBase>();

        /// <summary>Wildcard for type, sub type and variant.</summary>
        private const int m_nWildcard = -1;

        /// <summary>Wildcard for the hardware version.</summary>
        private const string m_strWildcardHWVersion = "Unknown";

        #endregion Fields

        #region Constants

        /// <summary>Sensor type byte of six-byte sensor frames.</summary>
        public static ushort SensorTypeByte_Six
        {
            get { return 6; }
        }

        /// <summary>Sensor type byte of eight-byte sensor frames.</summary>
        public static ushort SensorTypeByte_Eight
        {
            get { return 8; }
        }

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Creates an empty set; derived classes call Init.
        /// </summary>
        protected MatrixDeviceSetInfo()
        {
        }

        /// <summary>
        /// Copies the set: sensor data, positions and registered variants.
        /// </summary>
        protected MatrixDeviceSetInfo(MatrixDeviceSetInfo other)
        {
            Id = other.Id;
            PnPDeviceId = other.PnPDeviceId;
            m_SensorDataArray = other.m_SensorDataArray.Select(d => d == null ? null : new MatrixSensorData(d)).ToArray();
            m_arrVisualizationPositions = (int[])other.m_arrVisualizationPositions.Clone();
            foreach (KeyValuePair<string, MatrixSensorDeviceParametersBase> kv in other.m_dicDeviceParameterVariants)
            {
                m_dicDeviceParameterVariants[kv.Key] = kv.Value;
            }
        }

        /// <summary>
        /// A set read from a stored record is made without constructor: it starts with no
        /// registered variant.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_dicDeviceParameterVariants = new Dictionary<string, MatrixSensorDeviceParametersBase>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>Id of the device set.</summary>
        [DataMember]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>PnP id of the USB master the set was connected with.</summary>
        [DataMember]
        public string PnPDeviceId { get; set; }

        /// <summary>Number of sensor connections.</summary>
        public uint SensorConnectionCount
        {
            get { return (uint)m_SensorDataArray.Length; }
        }

        /// <summary>Sensor data of the defined connections.</summary>
        public IEnumerable<MatrixSensorData> SensorInfos
        {
            get { return m_SensorDataArray.Where(d => d != null); }
        }

        /// <summary>True when every defined sensor was calibrated.</summary>
        public bool SensorThresholdsAreCalibrated
        {
            get { return SensorInfos.Any() && SensorInfos.All(d => d.SensorThresholdParameters != null && d.SensorThresholdParameters.WasCalibrated); }
        }

        /// <summary>Sensor data a connection starts with.</summary>
        public abstract MatrixSensorData InitialSensorData { get; }

        /// <summary>True when left and right use the same parameters.</summary>
        public virtual bool IsHorizontalSymmetric
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Allocates nConnectionCount connections and registers the supported device parameters.
        /// </summary>
        protected void Init(uint nConnectionCount)
        {
            m_SensorDataArray = new MatrixSensorData[nConnectionCount];
            m_arrVisualizationPositions = Enumerable.Range(0, (int)nConnectionCount).ToArray();
            SetSupportedDeviceParameters();
        }

        /// <summary>
        /// Sets the initial sensor data of a connection.
        /// </summary>
        protected void InitSensorDataByIndex(object sender, int nIndex, MatrixSensorData sensorData)
        {
            SetSensorDataByIndex(sender, nIndex, sensorData);
        }

        /// <summary>
        /// Sets the sensor data of a connection and gives it a copy of the device parameters
        /// registered for its sensor, if it has none.
        /// </summary>
        public void SetSensorDataByIndex(object sender, int nIndex, MatrixSensorData sensorData)
        {
            if (sensorData != null && sensorData.DeviceParameters == null)
            {
                MatrixSensorDeviceParametersBase deviceParameters = GetSensorDeviceParameterVariant(sensorData.SensorTypeId, sensorData.SensorSubTypeId, sensorData.SensorVariantId, sensorData.SensorHWVersion);
                sensorData.DeviceParameters = deviceParameters == null ? null : (MatrixSensorDeviceParametersBase)deviceParameters.Clone();
            }
            m_SensorDataArray[nIndex] = sensorData;
        }

        /// <summary>
        /// Sensor data of a connection, null when the index is out of range.
        /// </summary>
        public MatrixSensorData GetSensorDataByIndex(int nIndex)
        {
            return nIndex >= 0 && nIndex < m_SensorDataArray.Length ? m_SensorDataArray[nIndex] : null;
        }

        /// <summary>
        /// True when the connection holds initialized sensor data with device parameters.
        /// </summary>
        public bool IsSensorDataDefined(int nIndex)
        {
            MatrixSensorData sensorData = GetSensorDataByIndex(nIndex);
            return sensorData != null && sensorData.IsInitialized && sensorData.DeviceParameters != null;
        }

        /// <summary>
        /// Side of a connection's sensor from its position id (0 left, 1 right); the pages also use
        /// it as the index of the sensor's visualization (a seat mat's only one is 0).
        /// </summary>
        public HorizontalPosition GetHorizontalPosition(int nIndex)
        {
            MatrixSensorData sensorData = GetSensorDataByIndex(nIndex);
            if (sensorData == null)
            {
                return HorizontalPosition.Undefined;
            }
            switch (sensorData.SensorPositionId)
            {
                case 0:
                    return HorizontalPosition.Left;
                case 1:
                    return HorizontalPosition.Right;
                default:
                    return HorizontalPosition.Undefined;
            }
        }

        /// <summary>
        /// Visualization position of a connection.
        /// </summary>
        public int GetVisualizationPos(int nIndex)
        {
            return nIndex >= 0 && nIndex < m_arrVisualizationPositions.Length ? m_arrVisualizationPositions[nIndex] : -1;
        }

        /// <summary>
        /// Sets the visualization position of a connection.
        /// </summary>
        public void SetVisualizationPosition(int nIndex, int nPosition)
        {
            m_arrVisualizationPositions[nIndex] = nPosition;
        }

        /// <summary>
        /// IMU data version the connection's client supports. This stand-in knows no client
        /// property that names it, so it answers empty (no IMU support).
        /// </summary>
        public string GetIMUDataSupportedVersion(int nIndex)
        {
            return "";
        }

        /// <summary>
        /// True when the sensor properties carry a generic render description. This stand-in knows
        /// no such description, so it answers false.
        /// </summary>
        public bool HasGenericRenderParameterSupport(ref Dictionary<ushort, byte[]> sensorProperties)
        {
            return false;
        }

        /// <summary>
        /// Registers device parameters for a sensor type, sub type, variant and hardware version
        /// (-1 and "Unknown" are wildcards); a later registration with the same key replaces it.
        /// </summary>
        public void AddSensorRenderParameterVariant(MatrixSensorDeviceParametersBase deviceParameters, int nSensorType, int nSensorSubType, int nSensorVariant, string strSensorHWVersion)
        {
            m_dicDeviceParameterVariants[VariantKey(nSensorType, nSensorSubType, nSensorVariant, strSensorHWVersion)] = deviceParameters;
        }

        /// <summary>
        /// The registered device parameters with the largest render size; null when none is
        /// registered.
        /// </summary>
        public MatrixSensorDeviceParametersBase GetSensorDeviceParameterVariant()
        {
            return m_dicDeviceParameterVariants.Values
                .Where(p => p != null && p.Sensor != null && p.Sensor.RenderParameter != null)
                .OrderByDescending(p => p.Sensor.RenderParameter.VisualizationRenderSize.Width * p.Sensor.RenderParameter.VisualizationRenderSize.Height)
                .FirstOrDefault();
        }

        /// <summary>
        /// Device parameters registered for a sensor. Falls back from the exact entry to the
        /// wildcard hardware version, then the wildcard variant, then the wildcard sub type and
        /// at last the fully generic entry; null when nothing is registered.
        /// </summary>
        public MatrixSensorDeviceParametersBase GetSensorDeviceParameterVariant(int nSensorType, int nSensorSubType, int nSensorVariant, string strSensorHWVersion)
        {
            string[] arrKeys = new string[]
            {
                VariantKey(nSensorType, nSensorSubType, nSensorVariant, strSensorHWVersion),
                VariantKey(nSensorType, nSensorSubType, nSensorVariant, m_strWildcardHWVersion),
                VariantKey(nSensorType, nSensorSubType, m_nWildcard, strSensorHWVersion),
                VariantKey(nSensorType, nSensorSubType, m_nWildcard, m_strWildcardHWVersion),
                VariantKey(nSensorType, m_nWildcard, m_nWildcard, strSensorHWVersion),
                VariantKey(nSensorType, m_nWildcard, m_nWildcard, m_strWildcardHWVersion),
                VariantKey(m_nWildcard, m_nWildcard, m_nWildcard, m_strWildcardHWVersion)
            };
            foreach (string strKey in arrKeys)
            {
                MatrixSensorDeviceParametersBase deviceParameters;
                if (m_dicDeviceParameterVariants.TryGetValue(strKey, out deviceParameters))
                {
                    return deviceParameters;
                }
            }
            return null;
        }

        private static string VariantKey(int nSensorType, int nSensorSubType, int nSensorVariant, string strSensorHWVersion)
        {
            return nSensorType + "|" + nSensorSubType + "|" + nSensorVariant + "|" + (strSensorHWVersion ?? m_strWildcardHWVersion);
        }

        /// <summary>Copies the set.</summary>
        public abstract object Clone();

        /// <summary>Sets the generic render parameters of a connected sensor from its properties.</summary>
        public abstract void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties);

        /// <summary>Generic device parameters for a connected sensor.</summary>
        public abstract MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties);

        /// <summary>Registers the device parameter variants the product supports.</summary>
        protected abstract void SetSupportedDeviceParameters();

        /// <summary>Checks a master's properties; returns the text for the user.</summary>
        public abstract string CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult);

        /// <summary>Checks a client's properties; returns the text for the user.</summary>
        public abstract string CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult);

        /// <summary>Checks a sensor's properties; returns the text for the user.</summary>
        public abstract string CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult);

        #endregion Methods
    }
}
