/*
 * Describes a two-client pressure insole device set: it builds starting sensor data, registers
 * rendering parameter variants for each sensor type, hardware version and product version, and
 * checks whether connected master, client and sensor devices are compatible. The usual order is
 * master check, then client check, then sensor check. The client check stores each client's parsed
 * microprocessor firmware version. The sensor check reads that version again for the CC sensor
 * type. Template device parameter objects are registered under many keys, some as clones and some
 * as the same instance, so a change to a template can appear under several keys.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPress.Properties;

namespace VisuPress
{
    /// <summary>
    /// The contract name is set explicitly, so renaming the class does not change the name used in
    /// serialized data.
    /// </summary>
    [DataContract(Name = "DeviceSetInfo_PlantaPress")]
    [KnownType(typeof(MatrixDeviceSetInfo))]
    public class DeviceSetInfo_PlantaPress : MatrixDeviceSetInfo
    {
        /// <summary>
        /// This array has one entry per client and holds the parsed microprocessor firmware
        /// version. CompareForClientCompatibility fills it and CompareForSensorCompatibility reads
        /// it. The constructor sizes it to 2, so clientIdx must be 0 or 1. The copy constructor
        /// copies it, so a clone has its own array.
        /// </summary>
        private Version[] m_arrClientFWMicroProcVersions;

        /// <summary>
        /// Builds a new object on every read, so the constructor's two calls give each client its
        /// own instance. The cell count comes from the V21 left normal-shape render parameters, and
        /// the hardware string is the V21 one; 245 is the same value that
        /// AddDefaultRenderParameterVariants uses as its default model number.
        /// </summary>
        public override MatrixDeviceSetInfo.MatrixSensorData InitialSensorData
        {
            get
            {
                RenderParameter_PlantaPress_NormalShapeV21_Left LeftFootGenericParams = new RenderParameter_PlantaPress_NormalShapeV21_Left();

                return new
                MatrixDeviceSetInfo.MatrixSensorData(2,
                                                     0,
                                                     245,
                                                     0,
                                                     (ushort)LeftFootGenericParams.SensorCellCount,
                                                     PlantaPressHWVersion.v21.Stringified());
            }
        }

        /// <summary>
        /// Init(2) runs first so that both sensor slots exist before InitSensorDataByIndex fills
        /// indices 0 and 1. The firmware array is sized to match those two slots.
        /// </summary>
        public DeviceSetInfo_PlantaPress()
        {
            Init(2);
            m_arrClientFWMicroProcVersions = new Version[2];

            InitSensorDataByIndex(null, 0, InitialSensorData);
            InitSensorDataByIndex(null, 1, InitialSensorData);
        }

        public DeviceSetInfo_PlantaPress(DeviceSetInfo_PlantaPress other)
            : base(other)
        {
            // If the source has no firmware array, the copy gets a new array with two empty slots.
            // Its entries are null until CompareForClientCompatibility fills them.
            m_arrClientFWMicroProcVersions = (Version[])other.m_arrClientFWMicroProcVersions?.Clone() ?? new Version[2];
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so the clone does not share the firmware version
            // array with this instance.
            return new DeviceSetInfo_PlantaPress(this);
        }

        public override void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            try
            {
                // Wraps the raw sensor property dictionary in a generic render parameter object
                // and attaches it to the given client's sensor. The ref dictionary is only read,
                // never replaced.
                GetSensorDataByIndex(clientIndex).DeviceParameters.Sensor.GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(sensorProperties);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad client index, is logged and swallowed, so the caller
                // gets no sign that the render parameter was not set.
                Logger.LogException("SetGenericSensorRenderParameters() failed!", ex);
            }
        }

        public override MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
        {
            // This starting value is only a placeholder, because the out argument overwrites it.
            ushort propValue = 0xFFFF;

            // A missing or unreadable subtype skips this block and falls through to the left-foot
            // default.
            if (TransferData.GetDeviceProperty<ushort>(sensorProperties, BaseConstants.PROP_SENSOR_SUBTYPE, out propValue, false))
            {
                // Subtype 0 selects left. Any other value selects right; for example, subtype 1
                // gives the right-foot generic parameters.
                if (propValue == 0)
                {
                    return new DeviceParameter_PlantaPressCC_Generic_Left();
                }

                return new DeviceParameter_PlantaPressCC_Generic_Right();
            }

            return new DeviceParameter_PlantaPressCC_Generic_Left();
        }

        protected override void SetSupportedDeviceParameters()
        {
            // Three sensor type keys are used here: 2 for the BT, V20, V21 and V30 entries below,
            // the CC enum value for the CC hardware versions, and a legacy value for the first
            // block.
            int plantaPressSensorType = 2;
            int normalSensorTypeCC = (int)VisuPressSensorType.PlantaPressCC;
            int normalSensorType = DownwardCompatibility.VisuPressSensorType_PlantaPressBT;
            MatrixSensorDeviceParametersBase m_DevParamPlantaPressBT_Norm_Left = new DeviceParameter_PlantaPressBT_NormalShape_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPressBT_Norm_Right = new DeviceParameter_PlantaPressBT_NormalShape_Right();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPressBT_Wide_Left = new DeviceParameter_PlantaPressBT_WideShape_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPressBT_Wide_Right = new DeviceParameter_PlantaPressBT_WideShape_Right();

            // Left templates only are passed to the default registration. Left and right then get
            // specific entries under subtypes 0 and 1.
            AddDefaultRenderParameterVariants(m_DevParamPlantaPressBT_Norm_Left, normalSensorType, PlantaPressHWVersion.Unknown.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPressBT_Norm_Left, m_DevParamPlantaPressBT_Wide_Left, null, normalSensorType, 0, "Unknown");
            AddSpecificRenderParameterVariants(m_DevParamPlantaPressBT_Norm_Right, m_DevParamPlantaPressBT_Wide_Right, null, normalSensorType, 1, "Unknown");

            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV20_Left = new DeviceParameter_PlantaPress_NormalShapeV20_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV20_Right = new DeviceParameter_PlantaPress_NormalShapeV20_Right();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV20_Left = new DeviceParameter_PlantaPress_WideShapeV20_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV20_Right = new DeviceParameter_PlantaPress_WideShapeV20_Right();

            // HWVersion V20
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV20_Left, plantaPressSensorType, PlantaPressHWVersion.v20.Stringified());

            // Each hardware block follows the same pattern: defaults from the left normal
            // template, then specific variants for left (subtype 0) and right (subtype 1) under
            // that block's hardware string.
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV20_Left, m_DevParamPlantaPress_WideV20_Left, null, plantaPressSensorType, 0, PlantaPressHWVersion.v20.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV20_Right, m_DevParamPlantaPress_WideV20_Right, null, plantaPressSensorType, 1, PlantaPressHWVersion.v20.Stringified());

            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV21_Left = new DeviceParameter_PlantaPress_NormalShapeV21_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV21_Right = new DeviceParameter_PlantaPress_NormalShapeV21_Right();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV21_Left = new DeviceParameter_PlantaPress_WideShapeV21_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV21_Right = new DeviceParameter_PlantaPress_WideShapeV21_Right();

            // HWVersion V21
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV21_Left, plantaPressSensorType, PlantaPressHWVersion.v21.Stringified());

            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV21_Left, m_DevParamPlantaPress_WideV21_Left, null, plantaPressSensorType, 0, PlantaPressHWVersion.v21.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV21_Right, m_DevParamPlantaPress_WideV21_Right, null, plantaPressSensorType, 1, PlantaPressHWVersion.v21.Stringified());

            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV30_Left = new DeviceParameter_PlantaPress_NormalShapeV30_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_NormV30_Right = new DeviceParameter_PlantaPress_NormalShapeV30_Right();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV30_Left = new DeviceParameter_PlantaPress_WideShapeV30_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_WideV30_Right = new DeviceParameter_PlantaPress_WideShapeV30_Right();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_StumpV30_Left = new DeviceParameter_PlantaPress_StumpShapeV30_Left();
            MatrixSensorDeviceParametersBase m_DevParamPlantaPress_StumpV30_Right = new DeviceParameter_PlantaPress_StumpShapeV30_Right();

            // HWVersion V30
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, plantaPressSensorType, PlantaPressHWVersion.v30.Stringified());

            // These V30 template instances are reused by the three CC blocks below.
            // AddSpecificRenderParameterVariants registers the normal template itself, so the same
            // V30 normal objects end up under several keys.
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, m_DevParamPlantaPress_WideV30_Left, null, plantaPressSensorType, 0, PlantaPressHWVersion.v30.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Right, m_DevParamPlantaPress_WideV30_Right, null, plantaPressSensorType, 1, PlantaPressHWVersion.v30.Stringified());

            // HWVersion CC_V1
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, normalSensorTypeCC, PlantaPressCC_HWVersion.v1.Stringified());
            // Only the CC blocks pass stump templates. In the other blocks the stump argument is
            // null, so stump variants are skipped there.
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, m_DevParamPlantaPress_WideV30_Left, m_DevParamPlantaPress_StumpV30_Left, normalSensorTypeCC, 0, PlantaPressCC_HWVersion.v1.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Right, m_DevParamPlantaPress_WideV30_Right, m_DevParamPlantaPress_StumpV30_Right, normalSensorTypeCC, 1, PlantaPressCC_HWVersion.v1.Stringified());

            // HWVersion CC_V2
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, normalSensorTypeCC, PlantaPressCC_HWVersion.v2.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, m_DevParamPlantaPress_WideV30_Left, m_DevParamPlantaPress_StumpV30_Left, normalSensorTypeCC, 0, PlantaPressCC_HWVersion.v2.Stringified());
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Right, m_DevParamPlantaPress_WideV30_Right, m_DevParamPlantaPress_StumpV30_Right, normalSensorTypeCC, 1, PlantaPressCC_HWVersion.v2.Stringified());

            // HWVersion after workaround for motherboard confusion bug
            AddDefaultRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, normalSensorTypeCC, "v47");
            // The literal "v47" string must match the one CompareForSensorCompatibility accepts
            // for CC sensors.
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Left, m_DevParamPlantaPress_WideV30_Left, m_DevParamPlantaPress_StumpV30_Left, normalSensorTypeCC, 0, "v47");
            AddSpecificRenderParameterVariants(m_DevParamPlantaPress_NormV30_Right, m_DevParamPlantaPress_WideV30_Right, m_DevParamPlantaPress_StumpV30_Right, normalSensorTypeCC, 1, "v47");
        }

        protected void AddDefaultRenderParameterVariants(MatrixSensorDeviceParametersBase devParam, int sensorType, string defaultHWVersion)
        {
            // A value of -1 serves as the wildcard for type, subtype and product version, and
            // "Unknown" as the wildcard hardware version.
            int genericSensorType = -1;
            int genericSensorSubType = -1;
            int defaultSensorSubType = 0;
            int genericProductVersion = -1;
            int defaultMatrixiBoardModelNumber = 245;
            string defaultSensorHWVersion = "Unknown";

            // Generic Device Parameter
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), genericSensorType, genericSensorSubType, genericProductVersion, defaultSensorHWVersion);

            // Default Device Parameter
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), sensorType, genericSensorSubType, genericProductVersion, defaultSensorHWVersion);
            // Every entry here registers its own clone, so later edits to one registered entry do
            // not reach the template or the other entries.
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), sensorType, genericSensorSubType, genericProductVersion, defaultSensorHWVersion);
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), sensorType, genericSensorSubType, genericProductVersion, defaultHWVersion);

            // The last two entries narrow the key to subtype 0 and product version 245, first
            // under the "Unknown" hardware version and then under the given one.
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), sensorType, defaultSensorSubType, defaultMatrixiBoardModelNumber, defaultSensorHWVersion);
            AddSensorRenderParameterVariant((MatrixSensorDeviceParametersBase)devParam.Clone(), sensorType, defaultSensorSubType, defaultMatrixiBoardModelNumber, defaultHWVersion);
        }

        /// <summary>
        /// Registers the normal template under wildcard product versions. It then registers one
        /// clone per PlantaPressVariants value, keyed by that value as the product version.
        /// wideDevParam is cloned without a null check, so callers must always pass a wide
        /// template.
        /// </summary>
        protected void AddSpecificRenderParameterVariants(MatrixSensorDeviceParametersBase normalDevParam,
                                                          MatrixSensorDeviceParametersBase wideDevParam,
                                                          MatrixSensorDeviceParametersBase stumpDevParam,
                                                          int sensorType,
                                                          int sensorSubType,
                                                          string sensorHWVersion)
        {
            // add specific sensor model entries for left and right foot

            int wildCardProdcutVersion = -1;
            // This wildcard hardware string matches the "Unknown" used by
            // AddDefaultRenderParameterVariants.
            string wildCardHWVersion = "Unknown";

            // The first two entries register the template itself, not a clone, under a wildcard
            // product version. The first uses hardware "Unknown" and the second uses the given
            // hardware version. Variant strings are set only on clones, so these entries keep the
            // template's own SensorVariantString.
            AddSensorRenderParameterVariant(normalDevParam, sensorType, sensorSubType, wildCardProdcutVersion, wildCardHWVersion);
            AddSensorRenderParameterVariant(normalDevParam, sensorType, sensorSubType, wildCardProdcutVersion, sensorHWVersion);

            // The numeric value of each enum member chooses the shape: below 1000 is normal, 1001
            // to 1999 is wide, and above 2000 is stump. Values of exactly 1000 or 2000 fall
            // through and are not registered.
            foreach (var e in Enum.GetValues(typeof(PlantaPressVariants)))
            {
                int size = (int)((PlantaPressVariants)e);

                if (size < 1000) // Normal shape variants
                {
                    // Only variants above 200, or above 1200 and 2200 for wide and stump, set the
                    // variant string. The string is written on a clone, not on the shared
                    // template, so the template keeps its own string.
                    MatrixSensorDeviceParametersBase normalVariant = (MatrixSensorDeviceParametersBase)normalDevParam.Clone();
                    // For example, a value of 250 gets the string and a value of 150 does not. The
                    // clone is still registered in both cases.
                    if (size > 200)
                    {
                        // Only render parameters that implement this interface take a variant
                        // string. Others are registered unchanged.
                        if (normalVariant.Sensor.RenderParameter is IGenericContourAndTaxelFile)
                        {
                            normalVariant.Sensor.RenderParameter.SensorVariantString = ((PlantaPressVariants)size).Stringified();
                        }
                    }
                    // Each registered variant is its own clone with its own
                    // SensorVariantString.
                    AddSensorRenderParameterVariant(normalVariant, sensorType, sensorSubType, size, sensorHWVersion);
                }
                else if (size > 1000 && size < 2000) // Wide shape variants
                {
                    MatrixSensorDeviceParametersBase wideVariant = (MatrixSensorDeviceParametersBase)wideDevParam.Clone();
                    // For a value of 1250, this branch clones the wide template and, since 1250 >
                    // 1200, sets its variant string. It then registers the clone under product
                    // version 1250.
                    if (size > 1200)
                    {
                        if (wideVariant.Sensor.RenderParameter is IGenericContourAndTaxelFile)
                        {
                            wideVariant.Sensor.RenderParameter.SensorVariantString = ((PlantaPressVariants)size).Stringified();
                        }
                    }
                    AddSensorRenderParameterVariant(wideVariant, sensorType, sensorSubType, size, sensorHWVersion);
                }
                else if (size > 2000 && stumpDevParam != null) // Stump shape variants
                {
                    MatrixSensorDeviceParametersBase stumpVariant = (MatrixSensorDeviceParametersBase)stumpDevParam.Clone();
                    if (size > 2200)
                    {
                        if (stumpVariant.Sensor.RenderParameter is IGenericContourAndTaxelFile)
                        {
                            stumpVariant.Sensor.RenderParameter.SensorVariantString = ((PlantaPressVariants)size).Stringified();
                        }
                    }
                    AddSensorRenderParameterVariant(stumpVariant, sensorType, sensorSubType, size, sensorHWVersion);
                }

            }
        }

        /// <summary>
        /// Returns a display text and sets compatibilitResult. The text is the error text with
        /// false by default, the unknown text when a property is missing, and the not-compatible
        /// text when no check passes.
        /// </summary>
        public override string CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
        {
            string result = PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;
            byte[] propHWVersion = new byte[0];
            byte[] propFWVersionCommModule = new byte[0];

            try
            {
                // Both the hardware version and the comm firmware version must be present;
                // otherwise the result is the unknown text.
                if (masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out propHWVersion) &&
                    masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out propFWVersionCommModule))
                {
                    // An empty or null comm firmware value leaves the error text in place and the
                    // result false.
                    if (propFWVersionCommModule != null && propFWVersionCommModule.Length > 0)
                    {

                        string masterFWCommStr = TransferData.ByteArrayToString(propFWVersionCommModule, true, false);
                        // The first test is an exact string match against the supported list. If
                        // the application object is not a VisuPressApp, this throws and the catch
                        // returns the error text.
                        bool masterFWCommSupported = (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Master_Comm.Contains(masterFWCommStr);

                        if (Enumerable.SequenceEqual(propHWVersion, propHWVersion) && masterFWCommSupported)
                        {
                            compatibilitResult = true;
                            result = PlantaPressMeasurementPage.MasterIsCompatible_Text;
                            return result;
                        }

                        // If the exact match fails, the check falls back to accepting any version
                        // whose major part is in the supported major list.
                        masterFWCommSupported = VersionCheck.CheckMajorVersion(masterFWCommStr, (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Master_Comm_MAJOR);

                        if (Enumerable.SequenceEqual(propHWVersion, propHWVersion) && masterFWCommSupported)
                        {
                            compatibilitResult = true;
                            result = PlantaPressMeasurementPage.MasterIsCompatible_Text;
                            return result;
                        }

                        // Reached only when both the exact check and the major-version check fail.
                        result = PlantaPressMeasurementPage.MasterIsNotCompatible_Text;
                    }
                }
                else
                {
                    result = PlantaPressMeasurementPage.MasterIsUnknown_Text;
                }
            }
            catch (Exception ex)
            {
                // The out flag has already been set to false above, so an exception always leaves
                // the master not compatible.
                Logger.LogException("CompareForMasterCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }
            return result;
        }

        /// <summary>
        /// Besides deciding compatibility, this method sets per-client recording flags, stores the
        /// parsed microprocessor firmware version, and may relabel the connection screen. All of
        /// this happens before the compatibility decision, so it happens even for a client later
        /// judged not compatible.
        /// </summary>
        public override string CompareForClientCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> clientProperties, ref bool compatibilitResult)
        {
            string result = PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;
            byte[] propHWVersion = new byte[0];
            byte[] propFWVersionUProcModule = new byte[0];
            byte[] propFWVersionCommModule = new byte[0];

            try
            {
                // All three properties must be present, or the result is the unknown text. If any
                // of them is empty, the error text is kept.
                if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out propHWVersion) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out propFWVersionUProcModule) &&
                    clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out propFWVersionCommModule))
                {
                    if (propHWVersion != null && propHWVersion.Length > 0 &&
                        propFWVersionCommModule != null && propFWVersionCommModule.Length > 0 &&
                        propFWVersionUProcModule != null && propFWVersionUProcModule.Length > 0)
                    {
                        string clientHWStr = TransferData.ByteArrayToString(propHWVersion, true, BaseConstants.CommunicationIsBigEndian);
                        bool clientHWSupported = (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedHW_Client.Contains(clientHWStr);

                        string clientFWCommStr = TransferData.ByteArrayToString(propFWVersionCommModule, true, BaseConstants.CommunicationIsBigEndian);
                        bool clientFWCommSupported = (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Client_Comm.Contains(clientFWCommStr);

                        // The microprocessor firmware string also controls the recording flags set
                        // next. A version at or above 2.8.0, by the VersionCheck comparison, turns
                        // on both multi-file and timer recording for this client; anything else
                        // turns both off.
                        string clientFWUProcStr = TransferData.ByteArrayToString(propFWVersionUProcModule, true, BaseConstants.CommunicationIsBigEndian);
                        bool clientFWUProcSupported = (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Client_uC.Contains(clientFWUProcStr);

                        // Set Multi Record Download flag based on client firmware
                        if (VersionCheck.IsNewerOrEqualVersion(clientFWUProcStr, "2.8.0"))
                        {
                            (Application.Current as VisuPressApp).PlantaPress_SetMultiFileRecordingSupported(clientIdx, true);
                            (Application.Current as VisuPressApp).PlantaPress_SetTimerRecordingSupported(clientIdx, true);

                        }
                        else
                        {
                            (Application.Current as VisuPressApp).PlantaPress_SetMultiFileRecordingSupported(clientIdx, false);
                            (Application.Current as VisuPressApp).PlantaPress_SetTimerRecordingSupported(clientIdx, false);
                        }

                        m_arrClientFWMicroProcVersions[clientIdx] = new Version("0.0.0.0");
                        Version parsedFWMicroProcVersion;
                        if (clientFWUProcStr != null && System.Version.TryParse(clientFWUProcStr, out parsedFWMicroProcVersion))
                        {
                            m_arrClientFWMicroProcVersions[clientIdx] = parsedFWMicroProcVersion;
                        }


                        // this device can record files
                        if ((Application.Current as VisuPressApp).MainWindowBusinessLogic.ShowConnectionViewForRecordDownload == true)
                        {
                            (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.CancelButtonLabel = VisuPressMainWindow.DeviceConnectionCloseButton_Content;

                            // This runs only when the connection view is shown for record
                            // download. The multi-file setting picks either the single-download or
                            // the multi-download button labels, tooltip and header.
                            if ((Application.Current as VisuPressApp).PlantaPress_MultiFileRecordingAllowed == false)
                            {
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
                            }
                            else
                            {
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                                (Application.Current as VisuPressApp).MainWindowBusinessLogic.PlantaPress_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
                            }
                        }

                        // First pass: all three strings must appear exactly in their supported
                        // lists.
                        if (clientHWSupported && clientFWCommSupported && clientFWUProcSupported)
                        {
                            compatibilitResult = true;
                            result = PlantaPressMeasurementPage.ClientIsCompatible_Text;
                            return result;
                        }

                        // Second pass: each string only needs its major version to be in the
                        // matching supported major list. All three must still pass.
                        clientHWSupported = VersionCheck.CheckMajorVersion(clientHWStr, (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedHW_Client_MAJOR);
                        clientFWCommSupported = VersionCheck.CheckMajorVersion(clientFWCommStr, (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Client_Comm_MAJOR);
                        clientFWUProcSupported = VersionCheck.CheckMajorVersion(clientFWUProcStr, (Application.Current as VisuPressApp).PlantaPress_ConnectionManager.SupportedFW_Client_uC_MAJOR);

                        if (clientHWSupported && clientFWCommSupported && clientFWUProcSupported)
                        {
                            compatibilitResult = true;
                            result = PlantaPressMeasurementPage.ClientIsCompatible_Text;
                            return result;
                        }

                        result = PlantaPressMeasurementPage.ClientIsNotCompatible_Text;
                    }
                }
                else
                {
                    result = PlantaPressMeasurementPage.ClientIsUnknown_Text;
                }
            }
            catch (Exception ex)
            {
                // The flag was set to false at the start, so after an exception the client counts
                // as not compatible and the error text is returned.
                Logger.LogException("CompareForClientCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }
            return result;
        }

        public override string CompareForSensorCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> sensorProperties, ref bool compatibilitResult)
        {
            // These are compared against Version.Major of the stored client firmware. Together
            // with the sensor hardware string, they decide whether a CC sensor is accepted.
            const int microprocessorVersion3X = 3;
            const int microprocessorVersion22X = 220;
            const int microprocessorVersion221 = 221;
            string result = PlantaPressMeasurementPage.CompatibilitiyCheckError_Text;
            compatibilitResult = false;
            byte[] propSensorType = new byte[0];
            byte[] propSensorModel = new byte[0];
            byte[] propSensorProductVersion = new byte[0];
            byte[] propSensorHWVersion = new byte[0];
            VisuPressSensorType sensorTypeHighInsole = VisuPressSensorType.PlantaPressBT;
            VisuPressSensorType sensorTypeCCHighInsole = VisuPressSensorType.PlantaPressCC;

            try
            {
                // Type, product version and hardware version must all be present, or the result is
                // the unknown text. The model property is optional and is read later.
                if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out propSensorType) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out propSensorProductVersion) &&
                    sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out propSensorHWVersion))
                {
                    // A type property that is not exactly two bytes long leaves the error text in
                    // place and the result false.
                    if (propSensorType.Length == 2)
                    {
                        // The first two bytes are read as a short and reinterpreted as an unsigned
                        // subtype, so a negative short maps to a large ushort value.
                        ushort propSensorSubType = (ushort)TransferData.ConvertBytesTo<short>(propSensorType, 0, false);
                        string sensorHWVersionstr = TransferData.ByteArrayToString(propSensorHWVersion, true, BaseConstants.CommunicationIsBigEndian);
                        // A BT sensor is accepted without reading the firmware array. A CC sensor
                        // needs firmware Major 3 with the v1 hardware string, or Major 220 or 221
                        // with v2 or "v47". The CC branch reads m_arrClientFWMicroProcVersions, so
                        // CompareForClientCompatibility must have run for this client first;
                        // otherwise the null entry throws, and the catch returns the error text.
                        if (propSensorSubType == (ushort)sensorTypeHighInsole || (propSensorSubType == (ushort)sensorTypeCCHighInsole &&
                            ((m_arrClientFWMicroProcVersions[clientIdx].Major == microprocessorVersion3X && sensorHWVersionstr == PlantaPressCC_HWVersion.v1.Stringified()) ||
                            ((m_arrClientFWMicroProcVersions[clientIdx].Major == microprocessorVersion22X || m_arrClientFWMicroProcVersions[clientIdx].Major == microprocessorVersion221) && (sensorHWVersionstr == PlantaPressCC_HWVersion.v2.Stringified() || sensorHWVersionstr == "v47")))))
                        {
                            compatibilitResult = true;

                            // Set ModelName
                            if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out propSensorModel))
                            {
                                // The model bytes are decoded the same way as the type bytes and
                                // turned into a variant name for the sensor icon label.
                                string deviceVariantStr = ((PlantaPressVariants)(ushort)TransferData.ConvertBytesTo<short>(propSensorModel, 0, false)).Stringified();

                                double iconLabelWidth = deviceVariantStr.MeasureString((this.m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelFontSize), "Arial");
                                // The label is placed at a fixed offset of 0 by 13 on this
                                // client's sensor parameters. A missing model property leaves the
                                // label untouched and the sensor still compatible.
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetX = 0.0;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetY = 13.0;
                                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelText = deviceVariantStr;
                            }
                            result = PlantaPressMeasurementPage.SensorIsCompatible_Text;
                        }
                        else
                        {
                            // Returned for any sensor type or hardware and firmware combination
                            // that the condition above does not allow.
                            result = PlantaPressMeasurementPage.SensorIsNotCompatible_Text;
                        }
                    }
                }
                else
                {
                    result = PlantaPressMeasurementPage.SensorIsUnknown_Text;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("CompareForSensorCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
            }

            return result;
        }

        /// <summary>
        /// Always false, so left and right are not treated as mirror images of each other.
        /// </summary>
        public override bool IsHorizontalSymmetric
        {
            get { return false; }
        }
    }
}
