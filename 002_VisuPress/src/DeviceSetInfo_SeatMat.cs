/*
 * Describes the seat-mat device set: a single-client matrix setup with its initial sensor data,
 * the sensor variants it accepts, and checks on whether a connected master, client and sensor are
 * compatible. The constructor sets up one client and seeds it with the data from
 * InitialSensorData. The three Compare methods follow one pattern. They start from the check-error
 * text and a false result, read required entries from the property dictionary by key, and return a
 * compatible text with a true result only when a version is accepted. They log exceptions instead
 * of letting them propagate. The client check also writes per-client recording capabilities and
 * connection-screen labels into the running application.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MeasuringComponents;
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
  /// The contract name is fixed as a string, so serialized data is tied to it rather than to the
  /// CLR type name; MatrixDeviceSetInfo is declared as a known type for the serializer.
  /// </summary>
  [DataContract(Name = "DeviceSetInfo_SeatMat")]
  [KnownType(typeof(MatrixDeviceSetInfo))]
  public class DeviceSetInfo_SeatMat : MatrixDeviceSetInfo
  {
    /// <summary>
    /// Built anew on every get. A default RenderParameter_SeatMat supplies the cell count, cast to
    /// ushort, and the version string is that of v0v1; the other numeric arguments are fixed.
    /// </summary>
    public override MatrixDeviceSetInfo.MatrixSensorData InitialSensorData
    {
      get
      {
        RenderParameter_SeatMat renderParameter = new RenderParameter_SeatMat();
        var initialSensorData = new MatrixSensorData(0x14, 0, 0, 0, (ushort)renderParameter.SensorCellCount, SeatMatHWVersions.v0v1.Stringified());
        return initialSensorData;
      }
    }


    public DeviceSetInfo_SeatMat()
    {
      Init(1);  // Init with 1 client
      // Seeds client index 0, the single client set up by Init(1), with the default sensor data.
      InitSensorDataByIndex(null, 0, InitialSensorData);
    }

    /// <summary>
    /// All copying is left to the base copy constructor; Clone uses it so the copy stays a
    /// DeviceSetInfo_SeatMat.
    /// </summary>
    public DeviceSetInfo_SeatMat(DeviceSetInfo_SeatMat other) : base(other) { }

    public override object Clone()
    {
      return new DeviceSetInfo_SeatMat(this);
    }

    public override void SetGenericSensorRenderParametersForConnectedSensor(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
    {
      // The matrix size is fixed at 600 by 600 whatever the sensor reports; the properties are
      // only passed to the new generic render parameter, which replaces the one on this client's
      // sensor.
      var sensorMatrixDimension = new System.Drawing.Size(600, 600);

      GetSensorDataByIndex(clientIndex).DeviceParameters.Sensor.GenericRenderParameter = new GenericMatrixSensorRenderParametersBase(sensorProperties, sensorMatrixDimension);
    }

    /// <summary>
    /// Ignores both arguments and returns a new generic seat-mat device parameter on each call.
    /// </summary>
    public override MatrixSensorDeviceParametersBase GetGenericDeviceParameter(int clientIndex, ref Dictionary<ushort, byte[]> sensorProperties)
    {
      return new DeviceParameter_SeatMat_Generic();
    }

    /// <summary>
    /// Allowed parameter values:
    /// sensorColumnCount = -1 for "don't care" or specify value
    /// sensorRowCount    = -1 for "don't care" or specify value
    /// sensorCellCount   = 0 for "don't care" or specify value/use case from enum
    /// </summary>
    protected override void SetSupportedDeviceParameters()
    {
      // Twenty is the only concrete count used below; the two unknown values match the don't-care
      // values in the summary, -1 for columns and 0 for cells.
      int sensorColumnCount = 20;
      int sensorRowCount = -1;
      int sensorCellCount = 0;
      int unknownSensorColumnCount = -1;
      int unknownSensorCellCount = 0;

      string unknownVersion = "Unknown";

      string SeatMatHWVersionV01 = SeatMatHWVersions.v0v1.Stringified();

      // Serves only as a template: each variant below receives the result of its own Clone call
      // rather than this object.
      var deviceParameters = new DeviceParameter_SeatMat();

      // The broadest variant: every count is -1 and the version is Unknown.
      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(),
        -1, -1,
        -1,
        unknownVersion);

      // Pins only the first count at 20 and leaves the version Unknown.
      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(),
        sensorColumnCount, -1,
        -1,
        unknownVersion);

      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(),
        sensorColumnCount, sensorRowCount,
        unknownSensorColumnCount,
        unknownVersion);

      // Same counts as the previous call, but tied to the v0v1 version string instead of Unknown.
      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(),
        sensorColumnCount, sensorRowCount,
        unknownSensorColumnCount,
        SeatMatHWVersionV01);

      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(),
        sensorColumnCount, sensorRowCount,
        unknownSensorCellCount,
        SeatMatHWVersionV01);

      // From here the second argument is sensorCellCount (0) instead of the row value.
      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(), 
        sensorColumnCount, sensorCellCount, unknownSensorColumnCount, 
        unknownVersion);

      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(), 
        sensorColumnCount, sensorCellCount, unknownSensorCellCount, 
        unknownVersion);

      AddSensorRenderParameterVariant(
        (MatrixSensorDeviceParametersBase)deviceParameters.Clone(), 
        sensorColumnCount, sensorCellCount, unknownSensorCellCount, 
        SeatMatHWVersionV01);

    }

    public override string CompareForMasterCompatibility(int clientIdx, ref Dictionary<ushort, byte[]> masterProperties, ref bool compatibilitResult)
    {
      string returnText = SeatMatMeasurementPage.CompatibilitiyCheckError_Text;

      // Reset first, so every path that does not reach a compatible return reports false through
      // the ref argument.
      compatibilitResult = false;
      byte[] deviceVersion = new byte[] { };
      byte[] firmwareVersionMtr = new byte[] { };

      try
      {
        // Both the hardware-version entry and the communication-module firmware entry must exist;
        // if either is missing, the master is reported as unknown.
        if (masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out deviceVersion) &&
            masterProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out firmwareVersionMtr))
        {
          // A null or empty firmware entry skips all checks, leaving the check-error text and a
          // false result.
          if (firmwareVersionMtr != null && firmwareVersionMtr.Length != 0)
          {
            string firmwareVersionMtrInfo = TransferData.ByteArrayToString(firmwareVersionMtr, true, false);

            // First test: the firmware bytes are converted to a string, and the master is accepted
            // when that string appears verbatim in the application's supported list.
            bool capability_firmwareMtrInfo = ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Master_Comm.Contains(firmwareVersionMtrInfo);

            if (deviceVersion.SequenceEqual(deviceVersion) &&
                capability_firmwareMtrInfo)
            {
              compatibilitResult = true;
              returnText = SeatMatMeasurementPage.MasterIsCompatible_Text;
              return returnText;
            }

            // Fallback for firmware not listed exactly: a version whose major part passes
            // CheckMajorVersion against the supported major is accepted as well.
            capability_firmwareMtrInfo =
              VersionCheck.CheckMajorVersion(firmwareVersionMtrInfo, ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Master_Comm_MAJOR);

            if (deviceVersion.SequenceEqual(deviceVersion) &&
                capability_firmwareMtrInfo)
            {
              compatibilitResult = true;
              returnText = SeatMatMeasurementPage.MasterIsCompatible_Text;
              return returnText;
            }
            // Reached only when neither the exact list nor the major-version test accepts the
            // firmware.
            returnText = SeatMatMeasurementPage.MasterIsNotCompatible_Text;
          }
        }
        else
        {
          returnText = SeatMatMeasurementPage.MasterIsUnknown_Text;
        }
      }
      catch (Exception ex)
      {
        // The exception is swallowed after logging; the result stays false and the returned text
        // is still the check-error text.
        Logger.LogException("CompareForMasterCompatibility() throws unexpected exception! MasterCompatibility is returned as false!", ex);
      }

      return returnText;
    }

    public override string CompareForClientCompatibility(int clientIdx,
                                                         ref Dictionary<ushort, byte[]> clientProperties,
                                                         ref bool compatibilitResult)
    {
      string returnText = SeatMatMeasurementPage.CompatibilitiyCheckError_Text;

      // Reset first, so only the two compatible returns below report true.
      compatibilitResult = false;
      byte[] deviceHWVersion = new byte[] { };
      byte[] firmwareVersion_Engine = new byte[] { };
      byte[] firmwareVersion_CommMod = new byte[] { };

      try
      {
        // The hardware version and both firmware versions must all be present; otherwise the
        // client is reported as unknown.
        if (clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_HWVERSION, out deviceHWVersion) &&
            clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_MICROPROC, out firmwareVersion_Engine) &&
            clientProperties.TryGetValue(BaseConstants.PROP_DEVICE_FWVERSION_COMMMODULE, out firmwareVersion_CommMod))
        {
          // Both firmware arrays must be non-empty; otherwise nothing is checked or set, and the
          // check-error text is returned with a false result.
          if (firmwareVersion_CommMod != null && firmwareVersion_CommMod.Length != 0 &&
              firmwareVersion_Engine != null && firmwareVersion_Engine.Length != 0)
          {
            // We need this for in several places, so it's better to check this only once at first position
            string firmwareVersionCommModInfo = TransferData.ByteArrayToString(firmwareVersion_CommMod, true, false);
            bool capability_firmwareCommModInfo = ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Client_Comm.Contains(firmwareVersionCommModInfo);

            // Identify the plausibility/data set validity for a time stamped file naming 
            string firmwareVersionEngineInfo = TransferData.ByteArrayToString(firmwareVersion_Engine, true, false);
            bool capability_firmwareEngineInfo = ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Client_uC.Contains(firmwareVersionEngineInfo);

            // Recording capabilities are set for this client before compatibility is decided, so
            // they change even for a client later reported as incompatible. Engine firmware 2.8.0
            // or newer (for example 2.8.0 or 3.1.0) enables both multi-file and timer recording,
            // and 2.7.9 disables both.
            if (VersionCheck.IsNewerOrEqualVersion(firmwareVersionEngineInfo, "2.8.0"))
            {
              ((VisuPressApp)Application.Current).SeatMat_SetMultiFileRecordingSupported(clientIdx, true);
              ((VisuPressApp)Application.Current).SeatMat_SetTimerRecordingSupported(clientIdx, true);
            }
            else
            {
              ((VisuPressApp)Application.Current).SeatMat_SetMultiFileRecordingSupported(clientIdx, false);
              ((VisuPressApp)Application.Current).SeatMat_SetTimerRecordingSupported(clientIdx, false);
            }

            // Button labels, tooltip and header are replaced only while the connection view is
            // shown for record download; which set is used follows the application-wide
            // SeatMat_MultiFileRecordingAllowed flag.
            if (((VisuPressApp)Application.Current).MainWindowBusinessLogic.ShowConnectionViewForRecordDownload)
            {
              // Provide specific labels for the okay/cancel buttons depending on multi-recording availability
              ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.CancelButtonLabel = VisuPressMainWindow.DeviceConnectionCloseButton_Content;
              if (!((VisuPressApp)Application.Current).SeatMat_MultiFileRecordingAllowed)
              {
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionRecordDownloadOkayButton_Content;
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayRecordDownloadButtonToolTip_Content;
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderRecordDownload_Text;
              }
              else
              {
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonLabel = VisuPressMainWindow.DeviceConnectionMultiRecordDownloadOkayButton_Content;
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.OkayButtonTooltip = VisuPressMainWindow.DeviceConnectionOkayMultiRecordDownloadButtonToolTip_Content;
                ((VisuPressApp)Application.Current).MainWindowBusinessLogic.SeatMat_ConnectionScreen.ScreenHeaderText = VisuPressMainWindow.ConnectionScreenHeaderMultiRecordDownload_Text;
              }
            }

            // The exact test needs both firmware strings in their respective supported lists.
            if (deviceHWVersion.SequenceEqual(deviceHWVersion) &&
                capability_firmwareCommModInfo &&
                capability_firmwareEngineInfo)
            {
              compatibilitResult = true;
              returnText = SeatMatMeasurementPage.ClientIsCompatible_Text;
              return returnText;
            }

            // Fallback: each firmware string is tested again against its own supported major
            // version, and both must pass for the client to be accepted.
            capability_firmwareCommModInfo =
              VersionCheck.CheckMajorVersion(firmwareVersionCommModInfo, ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Client_Comm_MAJOR);
            capability_firmwareEngineInfo =
              VersionCheck.CheckMajorVersion(firmwareVersionEngineInfo, ((VisuPressApp)Application.Current).SeatMat_ConnectionManager.SupportedFW_Client_uC_MAJOR);

            if (deviceHWVersion.SequenceEqual(deviceHWVersion) &&
                capability_firmwareCommModInfo &&
                capability_firmwareEngineInfo)
            {
              compatibilitResult = true;
              returnText = SeatMatMeasurementPage.ClientIsCompatible_Text;
              return returnText;
            }
            // Reached only when neither the exact lists nor the major-version tests accept both
            // firmware strings.
            returnText = SeatMatMeasurementPage.ClientIsNotCompatible_Text;
          }
        }
        else
        {
          returnText = SeatMatMeasurementPage.ClientIsUnknown_Text;
        }
      }
      catch (Exception ex)
      {
        // Logged and swallowed; compatibilitResult stays false, although capabilities or labels
        // set before the throw remain.
        Logger.LogException("CompareForClientCompatibility() throws unexpected exception! ClientCompatibility is returned as false!", ex);
      }

      return returnText;
    }

    public override string CompareForSensorCompatibility(int clientIdx,
                                                         ref Dictionary<ushort, byte[]> sensorProperties,
                                                         ref bool compatibilitResult)
    {
      string returnText = SeatMatMeasurementPage.CompatibilitiyCheckError_Text;

      compatibilitResult = false;
      byte[] sensorTypeInfo = new byte[] { };
      byte[] sensorModelInfo = new byte[] { };
      byte[] sensorProductVersionInfo = new byte[] { };
      byte[] sensorHWVersionInfo = new byte[] { };
      VisuPressSensorType sensorTypeId = VisuPressSensorType.SeatMat;

      try
      {
        // Type, product version and hardware version must all be present; the model entry is
        // optional and is only read later for the icon label.
        if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_TYPE, out sensorTypeInfo) &&
            sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_PRODUCTVERSION, out sensorProductVersionInfo) &&
            sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_HWVERSION, out sensorHWVersionInfo))
        {
          // A type entry of any length other than a 16-bit value skips the check, leaving the
          // check-error text and a false result.
          if (sensorTypeInfo.Length == CommonConstants._UINT16_ARRAY_LEN)
          {
            // The bytes are read as Int16 and compared, as ushort, with the SeatMat enum value;
            // the product and hardware version entries are required above but are not compared.
            if ((ushort)TransferData.ConvertBytesTo<Int16>(sensorTypeInfo) == (ushort)sensorTypeId)
            {
              // The result is set to true before the optional model step below runs.
              compatibilitResult = true;
              if (sensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_MODEL, out sensorModelInfo))
              {
                // The model number is cast to SeatMatVariants, and its Stringified name becomes
                // this client's icon label, placed at the fixed offsets -15 and 13.
                string sensorName = ((SeatMatVariants)TransferData.ConvertBytesTo<Int16>(sensorModelInfo)).Stringified();
                var labelDims = sensorName.MeasureString(m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelFontSize, CommonConstants.FONT_NAME_DEFAULT);
                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetX = -15;
                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelOffsetY = 13;
                m_SensorDataArray[clientIdx].DeviceParameters.Sensor.IconLabelText = sensorName;
              }
              returnText = SeatMatMeasurementPage.SensorIsCompatible_Text;
            }
            else
            {
              returnText = SeatMatMeasurementPage.SensorIsNotCompatible_Text;
            }
          }
        }
        else
        {
          returnText = SeatMatMeasurementPage.SensorIsUnknown_Text;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged and swallowed, and the text last assigned before the throw is
        // returned.
        Logger.LogException("CompareForSensorCompatibility() throws unexpected exception! SensorCompatibility is returned as false!", ex);
      }

      return returnText;
    }
  }


}
