/*
 * Defines the seat-mat device, sensor and render parameter types, a setup device-set description
 * that judges master, client and sensor compatibility from property dictionaries, and a singleton
 * connection manager for that description. The parameter classes load resource icons in their
 * default constructors and build new Master, Client and Sensor parts in their copy constructors,
 * which Clone calls. Each compatibility method starts from an error text with the flag false. It
 * replaces both only as far as the lookups and version checks succeed, and it logs any exception
 * and returns the text reached so far. SetupConnectionManager is generic over DeviceSetInfo_Setup,
 * which ties the manager to these checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using FtdiCommunication;
using FtdiCommunication.MatrixSensor.Pressure;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using Helpers.Extensions;
using Helpers;
using System.Linq;
using System.Windows;
using VisuPress.Logging;
using FtdiCommunication.MatrixSensor;
using System.Runtime.Serialization;

namespace VisuPress
{
    /// <summary>
    /// Generic seat-mat device parameters whose default constructor fills the inherited Sensor in
    /// place rather than replacing it.
    /// </summary>
    public class DeviceParameter_SeatMat_Generic : MatrixSensorDeviceParametersBase
    {
        /// <summary>
        /// Filled from the running application during construction and used only to locate icon
        /// resources.
        /// </summary>
        private string AssemblyName = "";

        public DeviceParameter_SeatMat_Generic()
        {
            // Casts Application.Current to VisuPressApp, so constructing this outside that
            // application throws: InvalidCastException for another application type,
            // NullReferenceException when there is no current application.
            AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;
            // Writes into the Sensor left by the base constructor, so that Sensor must already be
            // non-null; icons are loaded by resource name, and the as BitmapSource cast yields
            // null for a resource that is not a bitmap.
            this.Sensor.RenderParameter = new RenderParameter_SeatMat();
            this.Sensor.Icon = ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName) as BitmapSource;
            this.Sensor.IconUnknown = ImageUtil.GetImageSourceFromResource("sensor_seatmat_unknown.png", AssemblyName) as BitmapSource;
            this.Sensor.IconCompatible = ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName) as BitmapSource;
        }

        /// <summary>
        /// Copy constructor: builds new Master, Client and Sensor objects through their copy
        /// constructors, plus a new generic render parameter built from the other's.
        /// </summary>
        public DeviceParameter_SeatMat_Generic(DeviceParameter_SeatMat_Generic other)
        {
            this.Master = new MasterParameterBase(other.Master);
            this.Client = new ClientParameterBase(other.Client);
            this.Sensor = new SensorParameterBase_SeatMat(other.Sensor) { GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(other.Sensor.GenericRenderParameter) };
        }

        /// <summary>
        /// Clone goes through the copy constructor, so that constructor decides what a clone
        /// carries over.
        /// </summary>
        public override object Clone()
        {
            return new DeviceParameter_SeatMat_Generic(this);
        }
    }

    /// <summary>
    /// Seat-mat sensor parameters; the default constructor loads the seat-mat icons, while the copy
    /// constructor leaves copying to the base copy constructor.
    /// </summary>
    public class SensorParameterBase_SeatMat : SensorParameterBase
    {
        private string AssemblyName = "";

        public SensorParameterBase_SeatMat() : base()
        {
            // Needs the running VisuPressApp, with the same failure cases as in
            // DeviceParameter_SeatMat_Generic.
            AssemblyName = ((VisuPressApp)Application.Current).VisuPressAssemblyName;
            this.Icon = ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName) as BitmapSource;
            this.IconUnknown = ImageUtil.GetImageSourceFromResource("sensor_seatmat_unknown.png", AssemblyName) as BitmapSource;
            this.IconCompatible = ImageUtil.GetImageSourceFromResource("sensor_seatmat.png", AssemblyName) as BitmapSource;
        }

        public SensorParameterBase_SeatMat(SensorParameterBase other) : base(other) { }
    }

    public class DeviceParameter_SeatMat : MatrixSensorDeviceParametersBase
    {
        /// <summary>
        /// Replaces the Sensor made by the base constructor with a seat-mat sensor carrying its own
        /// seat-mat render parameter.
        /// </summary>
        public DeviceParameter_SeatMat() : base()
        {
            this.Sensor = new SensorParameterBase_SeatMat() { RenderParameter = new RenderParameter_SeatMat() };
        }

        public DeviceParameter_SeatMat(DeviceParameter_SeatMat other)
        {
            this.Master = new MasterParameterBase(other.Master);
            this.Client = new ClientParameterBase(other.Client);
            this.Sensor = new SensorParameterBase_SeatMat((SensorParameterBase_SeatMat)other.Sensor);
            // The cast requires the other's RenderParameter to be a RenderParameter_SeatMat;
            // another type throws InvalidCastException, and null fails inside the render parameter
            // copy constructor.
            this.Sensor = new SensorParameterBase_SeatMat(other.Sensor) { RenderParameter = new RenderParameter_SeatMat((RenderParameter_SeatMat)other.Sensor.RenderParameter) };
        }

        public override object Clone()
        {
            return new DeviceParameter_SeatMat(this);
        }
    }

    /// <summary>
    /// Render parameters for the seat mat: fixed file-name pieces, horizontal mirroring on by
    /// default, and no contour or taxel-position file.
    /// </summary>
    public class RenderParameter_SeatMat : MatrixSensorRenderParametersBase
    {
        /// <summary>
        /// FilePrefix, FileSuffix and FileExtension return constant strings that do not depend on
        /// instance state.
        /// </summary>
        public override string FilePrefix
        {
            get { return "Sitzmatte370x370_0v1_VisShape_"; }
        }

        public override string FileSuffix
        {
            get { return "_x600_y600_n256_m257_q289"; }
        }

        public override string FileExtension
        {
            get { return ".txt"; }
        }
        /// <summary>
        /// Defaults to true, while MirrorVertical defaults to false.
        /// </summary>
        public override bool MirrorHorizontal { get; set; } = true;
        public override bool MirrorVertical { get; set; }
        public override string SensorTypeString { get; set; }
        public override string SensorSubTypeString { get; set; }
        public override string SensorVariantString { get; set; }
        /// <summary>
        /// Both file properties return null, so callers get no contour file and no taxel-position
        /// file for this sensor.
        /// </summary>
        public override string ContourFile
        {
            get
            {
                return null;
            }
        }
        public override string TaxelPositionsFile
        {
            get
            {
                return null;
            }
        }

        public RenderParameter_SeatMat() : base() { }

        /// <summary>
        /// Copies x, y, n, m, q and the three sensor strings; the mirror flags are not copied, so a
        /// copy starts from the initializer defaults (true and false).
        /// </summary>
        public RenderParameter_SeatMat(RenderParameter_SeatMat other)
        {
            this.x = other.x;
            this.y = other.y;
            this.n = other.n;
            this.m = other.m;
            this.q = other.q;
            this.SensorTypeString = other.SensorTypeString;
            this.SensorSubTypeString = other.SensorSubTypeString;
            this.SensorVariantString = other.SensorVariantString;
        }

        public override object Clone()
        {
            return new RenderParameter_SeatMat(this);
        }
    }

    /// <summary>
    /// The DataContract name fixes the serialized type name, and KnownType declares
    /// MatrixDeviceSetInfo as a known type for the data contract serializer.
    /// </summary>
    [DataContract(Name = "DeviceSetInfo_Setup")]
    [KnownType(typeof(MatrixDeviceSetInfo))]
    public class DeviceSetInfo_Setup : MatrixDeviceSetInfo
    {
        /// <summary>
        /// Get-only and initialized to null, so the constructor below passes null as the sensor
        /// data for index 0 after calling Init with 2.
        /// </summary>
        public override MatrixDeviceSetInfo.MatrixSensorData InitialSensorData
        {
            get;
        } = null;

        public DeviceSetInfo_Setup() : base()
        {
            Init(2u);

            InitSensorDataByIndex(null, 0, InitialSensorData);
        }

        /// <summary>
        /// Copying is left entirely to the base copy constructor.
        /// </summary>
        public DeviceSetInfo_Setup(DeviceSetInfo_Setup other) : base(other) { }

        public override object Clone()
        {
            return new DeviceSetInfo_Setup(this);
        }

        /// <summary>
        /// Does nothing for this set, so sensorProperties is left unchanged.
        /// </summary>
        public override void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
        }

        /// <summary>
        /// Returns a new DeviceParameter_PlantaPressCC_Generic_Left whatever client index and
        /// properties are passed.
        /// </summary>
        public override MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            return new DeviceParameter_PlantaPressCC_Generic_Left();
        }

        /// <summary>
        /// Empty override, so this set registers no supported device parameters here.
        /// </summary>
        protected override void SetSupportedDeviceParameters()
        {
        }

        /// <summary>
        /// Master check: the hardware version and the communication-module firmware version must
        /// both be present, or the text becomes MasterIsUnknown. The firmware string is matched
        /// first exactly against SupportedFW_Master_Comm and then by major version against
        /// SupportedFW_Master_Comm_MAJOR, and either match yields compatible.
        /// </summary>
        public override string CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
        {
            string strResult = Properties.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;

            byte[] hwVersionBytes = new byte[0];
            byte[] fwVersionBytesComm = new byte[0];

            try
            {
                // The || short-circuits, so when the hardware version is missing the firmware
                // lookup is skipped; either way the result is the unknown text.
                if (!masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out hwVersionBytes) || !masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out fwVersionBytesComm))
                {
                    strResult = Properties.PlantaPressMeasurementPage.MasterIsUnknown_Text;
                }
                else
                {
                    // A null or empty firmware value skips every check and leaves the error text
                    // with a false flag.
                    if (fwVersionBytesComm != null && fwVersionBytesComm.Length > 0)
                    {
                        string strFwVersionComm = TransferData.ByteArrayToString(fwVersionBytesComm, true);

                        bool isFwVersionMasterMatching = ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Master_Comm.Contains(strFwVersionComm);

                        if (hwVersionBytes.SequenceEqual(hwVersionBytes) && isFwVersionMasterMatching)
                        {
                            compatibilitResult = true;
                            strResult = Properties.PlantaPressMeasurementPage.MasterIsCompatible_Text;
                        }
                        else
                        {
                            /* Use Version Compare */
                            isFwVersionMasterMatching = VersionCheck.CheckMajorVersion(strFwVersionComm, ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Master_Comm_MAJOR);

                            if (hwVersionBytes.SequenceEqual(hwVersionBytes) && isFwVersionMasterMatching)
                            {
                                compatibilitResult = true;
                                strResult = Properties.PlantaPressMeasurementPage.MasterIsCompatible_Text;
                            }
                            else
                            {
                                // Reached only when neither the exact match nor the major-version
                                // match succeeded.
                                strResult = Properties.PlantaPressMeasurementPage.MasterIsNotCompatible_Text;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the flag is still false at any point that
                // can throw, and the returned text is whatever was assigned before the throw.
                Logger.LogException("CompareForMasterCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }
            return strResult;
        }

        /// <summary>
        /// Client check: the hardware version and both the microcontroller and communication-module
        /// firmware versions must be present. Both firmware strings must first match their exact
        /// supported lists. If either fails, both are checked again by major version, so an exact
        /// match for one does not carry over into the fallback, and one failing gives
        /// ClientIsNotCompatible.
        /// </summary>
        public override string CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult)
        {
            string strResult = Properties.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;

            byte[] hwVersionBytes = new byte[0];
            byte[] fwVersionBytesGun = new byte[0];
            byte[] fwVersionBytesComm = new byte[0];

            try
            {
                if (!clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out hwVersionBytes) || !clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out fwVersionBytesGun) || !clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out fwVersionBytesComm))
                {
                    strResult = Properties.PlantaPressMeasurementPage.ClientIsUnknown_Text;
                }
                else
                {
                    // Both firmware values must be non-empty; otherwise no check runs and the
                    // error text is returned with the flag false.
                    if (fwVersionBytesComm != null && fwVersionBytesComm.Length > 0 && fwVersionBytesGun != null && fwVersionBytesGun.Length > 0)
                    {
                        string strFwVersionComm = TransferData.ByteArrayToString(fwVersionBytesComm, true);
                        bool isFwVersionClientCommMatching = ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Client_Comm.Contains(strFwVersionComm);

                        string strFwVersionGun = TransferData.ByteArrayToString(fwVersionBytesGun, true);
                        bool isFwVersionSensorGunMatching = ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Client_uC.Contains(strFwVersionGun);

                        if (hwVersionBytes.SequenceEqual(hwVersionBytes) && isFwVersionClientCommMatching && isFwVersionSensorGunMatching)
                        {
                            compatibilitResult = true;
                            strResult = Properties.PlantaPressMeasurementPage.ClientIsCompatible_Text;
                        }
                        else
                        {
                            /* Use Version Compare */
                            isFwVersionClientCommMatching = VersionCheck.CheckMajorVersion(strFwVersionComm, ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Client_Comm_MAJOR);
                            isFwVersionSensorGunMatching = VersionCheck.CheckMajorVersion(strFwVersionGun, ((VisuPressApp)Application.Current).Setup_ConnectionManager.SupportedFW_Client_uC_MAJOR);

                            if (hwVersionBytes.SequenceEqual(hwVersionBytes) && isFwVersionClientCommMatching && isFwVersionSensorGunMatching)
                            {
                                compatibilitResult = true;
                                strResult = Properties.PlantaPressMeasurementPage.ClientIsCompatible_Text;
                            }
                            else
                            {
                                strResult = Properties.PlantaPressMeasurementPage.ClientIsNotCompatible_Text;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CompareForClientCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }
            return strResult;
        }

        /// <summary>
        /// Sensor check: the type, product version and hardware version must all be present. The
        /// type must be exactly two bytes and one of four accepted types. If a model property also
        /// exists, the model text becomes the icon label of this client's sensor parameters.
        /// </summary>
        public override string CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult)
        {
            string strResult = Properties.PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;

            byte[] sensorTypeBytes = new byte[0];
            byte[] sensorModelBytes = new byte[0];
            byte[] productVersionBytes = new byte[0];
            byte[] hwVersionBytes = new byte[0];

            // Local copies of the accepted sensor types, compared below as ushort values.
            VisuPressSensorType pinnMatrix = VisuPressSensorType.VPSTYPE_PRESSReinforcementMat;
            VisuPressSensorType pinItMatrix = VisuPressSensorType.VPSTYPE_PRESSTMatrix;
            VisuPressSensorType seatMat = VisuPressSensorType.VPSTYPE_SEATMAT;
            VisuPressSensorType socketMat = VisuPressSensorType.VPSTYPE_SOCKETMAT;

            try
            {
                if (!sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out sensorTypeBytes) || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out productVersionBytes) || !sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out hwVersionBytes))
                {
                    strResult = Properties.PlantaPressMeasurementPage.SensorIsUnknown_Text;
                }
                else
                {
                    // A type value of any other length leaves the error text and a false flag.
                    if (sensorTypeBytes.Length == 2)
                    {
                        // The bytes are read as Int16 and reinterpreted as ushort without overflow
                        // checking, so for example -1 becomes 65535 before it is compared with the
                        // enum values.
                        ushort sensorType = unchecked((ushort)TransferData.ConvertBytesTo<Int16>(sensorTypeBytes, 0));
                        if (sensorType == (ushort)pinnMatrix || sensorType == (ushort)pinItMatrix || sensorType == (ushort)seatMat || sensorType == (ushort)socketMat)
                        {
                            // The flag is set as soon as the type matches, before the optional
                            // model handling.
                            compatibilitResult = true;

                            // The model is optional: without it the sensor still counts as
                            // compatible, but the icon label is left untouched.
                            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out sensorModelBytes))
                            {
                                ushort sensorModel = unchecked((ushort)TransferData.ConvertBytesTo<Int16>(sensorModelBytes, 0));
                                string stringifiedSensorModel = "";
                                // The two pressure matrix types stringify through
                                // PlantaPressVariants, the seat mat through SeatMatVariants, and
                                // the socket mat gets an empty label.
                                if (sensorType == (ushort)pinnMatrix || sensorType == (ushort)pinItMatrix)
                                {
                                    stringifiedSensorModel = ((PlantaPressVariants)sensorModel).Stringified();
                                }
                                else if (sensorType == (ushort)seatMat)
                                {
                                    stringifiedSensorModel = ((SeatMatVariants)sensorModel).Stringified();
                                }
                                else if (sensorType == (ushort)socketMat)
                                {
                                    stringifiedSensorModel = "";
                                }

                                stringifiedSensorModel.MeasureString(m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelFontSize, "Arial");
                                // Writes the label offsets (-15, 13) and the label text into the
                                // sensor parameters stored at clientIdx in m_SensorDataArray; an
                                // index outside that array throws and ends in the catch below.
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetX = -15;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetY = 13;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelText = stringifiedSensorModel;
                            }

                            strResult = Properties.PlantaPressMeasurementPage.SensorIsCompatible_Text;
                        }
                        else
                        {
                            strResult = Properties.PlantaPressMeasurementPage.SensorIsNotCompatible_Text;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Same handling as the other checks: log the exception, then return the text
                // assigned so far.
                Logger.LogException("CompareForSensorCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }
            return strResult;
        }
    }

    /// <summary>
    /// Process-wide connection manager for the setup device set, reached through GetInstance.
    /// </summary>
    public class SetupConnectionManager : MatrixConnectionManager<DeviceSetInfo_Setup>
    {
        /// <summary>
        /// Volatile so that a thread doing the unlocked first check sees a fully published
        /// instance.
        /// </summary>
        private static volatile SetupConnectionManager m_instance;
        private static object syncRoot = new object();

        public SetupConnectionManager(uint nConnectionCount) : base(nConnectionCount)
        { }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and the second
        /// check stops two racing threads from both constructing one. nConnectionCount is used only
        /// by the call that creates the instance; later calls get the existing one whatever count
        /// they pass.
        /// </summary>
        public static MatrixConnectionManager<DeviceSetInfo_Setup> GetInstance(uint nConnectionCount)
        {
            if (m_instance == null)
            {
                lock (syncRoot)
                {
                    if (m_instance == null)
                    {
                        m_instance = new SetupConnectionManager(nConnectionCount);
                    }
                }
            }
            return m_instance;
        }
    }
}
